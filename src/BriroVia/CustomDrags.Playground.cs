/*
 * Custom touch handlers for a few room objects, each taking a TouchTracker and branching on its
 * phase: Began, Moved, and Ended or Cancelled. State that must last between phases is kept on the
 * touched object's DHObject under string keys, such as the drawer's startdrag flag, the seesaw's
 * mouse joint and the tray's saved value. The drawer and the tray move the object's Center
 * directly and copy it into the view, while the seesaw drags a Box2D body through a mouse joint.
 * The seesaw and the tray can detach their object from its holder, move it into the room view on a
 * high layer and animate it.
 */
using System;
using CocosSharp;
using Box2D.Common;
using Box2D.Dynamics;
using Box2D.Dynamics.Joints;
using App.Input;
using Scene;
using ExtensionMethods;

namespace BriroVia
{
    /// <summary>
    /// Methods that specify custom dragging behaviour for quirky objects
    /// e.g bathtub, drink fountain
    /// </summary>
    partial class CustomDrags
    {
        /// <summary>
        /// Drawer slides between its closed and open position when dragged, a tap toggles it
        /// </summary>
        /// <param name="touch"></param>
        /// <returns></returns>
        public static bool Po_drawer(TouchTracker touch)
        {
            ObjectView poDrawer =  (ObjectView)touch.Target; 
            // If the touched view is not on layer 0, the loop swaps in a sibling that is. If
            // several siblings are on layer 0 the last one wins, and if none is, the touched view
            // is kept.
            if (poDrawer.layoutController.GetLayerIndex() != 0)
            {
                foreach (ObjectView v in poDrawer.GetParentNode().GetSubviewList())
                {
                    if (v.layoutController.GetLayerIndex() != 0)
                        continue;
                     poDrawer = v;
                } 
            }
            // Current and previous touch points in room coordinates; their Y difference is the
            // drag step for one Moved event.
            CCPoint original = touch.ConvertLocation(poDrawer.RoomView);
            CCPoint previousPosition = touch.ConvertPreviousLocation(poDrawer.RoomView);
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                poDrawer.Object.StartMoving();
                // startdrag marks a touch that has not moved yet. Any Moved event clears it, so on
                // release it tells a tap from a drag.
                poDrawer.Object.BoolValue("startdrag", true);
                return true;
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                poDrawer.Object.BoolValue("startdrag", false);
                // The drawer moves along a diagonal: each point the finger rises moves the drawer
                // up one point and left one point.
                float dragDegree = original.Y - previousPosition.Y;
                float newY = poDrawer.Object.Center.Y + dragDegree;
                float newX = poDrawer.Object.Center.X - dragDegree;
                // poDrawerY is the closed centre Y: the stored image Y plus half the height,
                // truncated to int. The open position is 18 points higher and 18 points further
                // left, so imagey 100 and height 40 give closed Y 120 and open Y 138.
                int poDrawerY = (int)(poDrawer.Object.Value("imagey") + (poDrawer.Object.Height / 2f));
                // Clamping also snaps X to the matching end, which keeps the drawer on the segment
                // between its closed and open ends.
                if (newY < poDrawerY)
                {
                    newY = poDrawerY;
                    newX = poDrawer.Object.Value("imagex") + (poDrawer.Object.Width / 2f);
                }
                if (newY > poDrawerY + 18)
                {
                    newY = poDrawerY + 18;
                    newX = poDrawer.Object.Value("imagex") + (poDrawer.Object.Width / 2f) - 18f;
                }
                poDrawer.Object.Center = new CCPoint(newX, newY);
                poDrawer.SetLogicalPosition(poDrawer.Object.Center);
                return true;
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
            {
                // A drag has already left the drawer where the finger put it, so only a tap
                // toggles it.
                if (!poDrawer.Object.Bool("startdrag"))
                    return false;
                int poDrawerY = (int)(poDrawer.Object.Value("imagey") + (poDrawer.Object.Height / 2f));
                int newX;
                int newY;
                // Within 7 points of closed counts as closed and opens the drawer; anything higher
                // closes it. With closed Y 120, a centre at 125 opens to 138 and one at 130 snaps
                // back to 120.
                if (poDrawer.Object.Center.Y - poDrawerY < 7f)
                {
                    newY = poDrawerY + 18;
                    newX = (int)(poDrawer.Object.Value("imagex") + (poDrawer.Object.Width / 2f)) - 18;
                }
                else
                {
                    newY = poDrawerY;
                    newX = (int)(poDrawer.Object.Value("imagex") + (poDrawer.Object.Width / 2f));
                }
                poDrawer.Object.Center = new CCPoint(newX, newY);
                poDrawer.UpdatePosition();
            }
            return false;
        }

        /// <summary>
        /// Touching the fountain starts the water, letting go stops it
        /// </summary>
        /// <param name="touch"></param>
        /// <returns></returns>
        public static bool Drinking_fountain(TouchTracker touch)
        {
            ObjectView poDrawer = (ObjectView)touch.Target;
              ParticleEmitter water = null;
              // Looks for the emitter among the children of the room node named water.particles;
              // if several children are emitters, the last one is used.
              foreach (SceneNode pe in poDrawer.RoomView.FindViewByName("water.particles").GetSubviewList())
              {
                 if (pe is ParticleEmitter)
                     water = (ParticleEmitter)pe;
              }
            // The water runs only while the finger is down; every phase returns true.
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                water.Start();
            }
            if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
                water.Stop();
            return true;
        }

        /// <summary>
        /// Teeter Totters can teeter
        /// </summary>
        /// <param name="touch"></param>
        /// <returns></returns>
        public static bool Seesaw(TouchTracker touch)
        {
            PointMover mover = new PointMover();
            mover.pointView = (ObjectView)touch.Target;
            ObjectView thisSeesaw = mover.pointView;
            // The seesaw reacts only when its grandparent view is an object named balance.
            // Otherwise the touch keys are cleared and the handler declines the touch.
            ObjectView balance = thisSeesaw.GetParentNode().GetParentNode() as ObjectView;
            if (balance == null || !balance.Object.Name.IsEqualToString("balance"))
            {
                thisSeesaw.Object.Drop_position_state = "";
                thisSeesaw.Object.ObjectValue("touchJoint", null);
                thisSeesaw.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(10754), null);
                return false;
            }
            // The body that gets dragged belongs to the balance, not the touched view, so the
            // touch moves the whole balance body.
            b2Body seesawBody = balance.B2Body;
            b2World continueWorld = seesawBody.World;
            // The finger position in room coordinates is stored on mover as the point that
            // MovePoint uses if the seesaw is pulled loose.
            mover.targetPoint = touch.ConvertLocation(thisSeesaw.RoomView);
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                thisSeesaw.Object.StartMoving();
                thisSeesaw.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(13300) + ((ObjectView)thisSeesaw.GetParentNode()).Object.String(Resources.ResourceDecoder.ReadResourceString(10790));
                thisSeesaw.UpdateImage();
                // A new body built from a default body definition serves as BodyA, the anchor of
                // the mouse joint.
                b2BodyDef bd = new b2BodyDef();
                b2Body ground = continueWorld.CreateBody(bd);
                b2MouseJointDef md = new b2MouseJointDef();
                md.BodyA = ground;
                md.BodyB = seesawBody;
                // Room points become physics coordinates by flipping Y against the room's content
                // height and dividing by 90. With a height of 500, a touch at (180, 100) gives the
                // target (2, 4.44).
                md.target.Set(mover.targetPoint.X / 90f, (thisSeesaw.RoomView.GetContentRect().Size.Height - mover.targetPoint.Y) / 90f);
                md.maxForce = 350f;
                md.frequencyHz = 60f;
                b2MouseJoint touchJoint = (b2MouseJoint)continueWorld.CreateJoint(md);
                // The joint is kept on the object under touchJoint so the later phases can move
                // and destroy it.
                thisSeesaw.Object.TempObject("touchJoint", touchJoint);
                return true;
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                b2MouseJoint touchJoint = (b2MouseJoint)thisSeesaw.Object.TempObject("touchJoint");
                b2Vec2 touchLocation = new b2Vec2(mover.targetPoint.X / 90f, (thisSeesaw.RoomView.GetContentRect().Size.Height - mover.targetPoint.Y) / 90f);
                touchJoint.SetTarget(touchLocation);
                // The seesaw's position is mapped from its parent's space into room coordinates so
                // it can be compared with the finger.
                CCPoint update = thisSeesaw.GetParentNode().ConvertPointBetween(thisSeesaw.GetLogicalPosition(), thisSeesaw.RoomView);
                float distanceX = update.X - mover.targetPoint.X;
                float distanceY = update.Y - mover.targetPoint.Y;
                // Comparing squared distances avoids a square root; 20000 means the finger is more
                // than about 141 points from the seesaw.
                if (distanceX * distanceX + distanceY * distanceY > 20000f)
                {
                    // Past that distance the seesaw is pulled loose. The joint is destroyed, the
                    // holder drops it, and the view is moved into the room view with its position
                    // converted between the two spaces.
                    continueWorld.DestroyJoint(touchJoint);
                    thisSeesaw.Object.Held_by.Drop(thisSeesaw.Object);
                    thisSeesaw.Object.StartMoving();
                    thisSeesaw.SetLogicalPosition(thisSeesaw.RoomView.ConvertPointTo(thisSeesaw.GetLogicalPosition(), thisSeesaw.GetParentNode()));
                    thisSeesaw.RoomView.AddView(thisSeesaw);
                    // Layer 200000 places the loose seesaw above the rest of the room while a 0.3
                    // second animation runs mover.MovePoint.
                    thisSeesaw.layoutController.SetLayerIndex(200000);
                    SceneNode.RunAnimation(0.3, mover.MovePoint);
                    thisSeesaw.Object.Drop_position_state = "";
                    thisSeesaw.Object.ObjectValue("touchJoint", null);
                    thisSeesaw.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(10754), null);
                }
                return true;
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
            {
                b2MouseJoint touchJoint = (b2MouseJoint)thisSeesaw.Object.TempObject("touchJoint");
                continueWorld.DestroyJoint(touchJoint);
                thisSeesaw.Object.ObjectValue("touchJoint", null);
                thisSeesaw.Object.StopMoving();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Slides the tray sideways along its holder and picks one of five states from how far
        /// across the room it is. Pulling the finger too far from the tray detaches it.
        /// </summary>
        public static bool Tray(TouchTracker touch)
        {
            PointPulser pulser = new PointPulser();
            pulser.pulseView = (ObjectView)touch.Target;
            ObjectView tray = pulser.pulseView;
            DHObject holder = tray.Object.Held_by;
            // Only a tray held by an object with one particular name reacts; any other tray
            // declines the touch.
            if (holder == null || !holder.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(20286)))
                return false;
            pulser.pulsePoint = touch.ConvertLocation(tray.RoomView);
            CCPoint lastPosition = touch.ConvertPreviousLocation(tray.RoomView);
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                // Began copies a string property under a second key, and Ended copies it back and
                // then clears the copy, so the property is restored to its value at Began.
                string tmpChallenge = tray.Object.String(Resources.ResourceDecoder.ReadResourceString(34026));
                if (tmpChallenge != null)
                    tray.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(13664), tmpChallenge);
                tray.Object.StartMoving();
                return true;
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                // Only horizontal finger movement is applied; Y stays fixed.
                float dragDegree = pulser.pulsePoint.X - lastPosition.X;
                tray.Object.Center = new CCPoint(tray.Object.Center.X + dragDegree, tray.Object.Center.Y);
                tray.SetLogicalPosition(tray.Object.Center);
                // The tray detaches when the finger strays more than 50 points vertically from it
                // in the holder's space, or when the tray's X leaves the range from 0 to the
                // holder's width.
                if (System.Math.Abs(tray.GetLogicalPosition().Y - touch.ConvertLocation(tray.GetParentNode()).Y) > 50
                    || tray.GetLogicalPosition().X < 0
                    || tray.GetLogicalPosition().X > holder.Width)
                {
                    tray.Object.Held_by.Drop(tray.Object);
                    tray.SetLogicalPosition(tray.RoomView.ConvertPointTo(tray.GetLogicalPosition(), tray.GetParentNode()));
                    tray.RoomView.AddView(tray);
                    tray.layoutController.SetLayerIndex(200000);
                    SceneNode.RunAnimation(0.3, pulser.MoveAndPulse);
                    return false;
                }
                // moveDegree is the tray's room X as a fraction of the room's display width. For
                // example, X 300 in a width of 1000 gives 0.3, which falls in the second of five
                // equal bands, and the middle band uses an empty state.
                float moveDegree = tray.GetParentNode().ConvertPointBetween(tray.GetLogicalPosition(), tray.RoomView).X / tray.RoomView.GetDisplayRect().Size.Width;
                if (moveDegree < 0.2)
                    tray.Object.State = Resources.ResourceDecoder.ReadResourceString(20342);
                else if (moveDegree < 0.4)
                    tray.Object.State = Resources.ResourceDecoder.ReadResourceString(13320);
                else if (moveDegree < 0.6)
                    tray.Object.State = "";
                else if (moveDegree < 0.8)
                    tray.Object.State = Resources.ResourceDecoder.ReadResourceString(13332);
                else
                    tray.Object.State = Resources.ResourceDecoder.ReadResourceString(20358);
                tray.UpdateImage();
                return true;
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
            {
                string OriginalChallenge = tray.Object.String(Resources.ResourceDecoder.ReadResourceString(13664));
                if (OriginalChallenge != null)
                    tray.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(34026), OriginalChallenge);
                // The copy is cleared after it is restored, so the next Began saves the value as
                // it is then.
                tray.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(13664), null);
                return false;
            }
            return false;
        }

    }
}
