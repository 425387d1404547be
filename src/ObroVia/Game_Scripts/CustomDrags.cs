/*
 * Touch-drag handlers for several room objects; each receives one touch event and returns a bool.
 * Phone, balloon, balloon holder and stethoscope drive a Box2D mouse joint stored on the object
 * under "mouse_joint". On Began the handler wakes the body, gives the joint a max force and aims
 * it at the touch; Moved only retargets it; Ended or Cancelled sets the force to zero so physics
 * takes over. The wheelchair handler has no joint and instead shifts the view by each touch delta.
 * Balloon and stethoscope also share state with a holder object looked up through their
 * "parent_object" string.
 */
using CocosSharp;
using Box2D.Common;
using Box2D.Collision.Shapes;
using Box2D.Dynamics.Joints;
using App.Input;
using Scene;
using HomeLayout.Scenes;
using ExtensionMethods;


namespace BriroVia
{
    partial class CustomDrags
    {
        public static bool Phone(TouchTracker touch)
        {
            var touch_object = (ObjectView)touch.Target;
            var b2body = touch_object.B2Body;
            // Without a physics body there is no joint to drive, so the touch is refused.
            if (b2body == null)
                return false;
            var location = touch.ConvertLocation(touch_object.RoomView);
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                touch_object.Object.ValueValue("grab_x", 0);
                // The sound plays only when a drag begins on a phone currently held by an object
                // of type "patient".
                if (touch_object.Object.Held && touch_object.Object.Held_by.IsType("patient"))
                    touch_object.PlaySound();
                touch_object.Object.StartMoving();
                if (touch_object.Object.Held)
                    touch_object.StartMoving();
                b2body.SetAwake(true);
                var m_joint = (b2MouseJoint)touch_object.Object.TempObject("mouse_joint");
                m_joint.SetMaxForce(300);
                float x = location.X / 90f;
                // Touch points become physics units by dividing by 90, with Y flipped against the
                // room content height and raised by 40; e.g. height 768 and touch (450, 300) give
                // x = 5, y = 508 / 90 ≈ 5.64.
                float y = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 pos = new b2Vec2(x, y);
                m_joint.SetTarget(pos);
                // Fixing rotation and resetting the angle to 0 keeps the phone upright for the
                // whole drag; it is released again on Ended.
                b2body.SetFixedRotation(true);
                b2body.SetTransform(b2body.Position, 0);
                return true;
            }
            if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                float x = location.X / 90f;
                float y = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 pos = new b2Vec2(x, y);
                ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetTarget(pos);
                return true;
            }
            // Any phase other than Began, Moved, Ended or Cancelled returns true and changes
            // nothing.
            if (touch.Phase() != TouchPhase.TouchPhase.Ended && touch.Phase() != TouchPhase.TouchPhase.Cancelled)
                return true;

            ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetMaxForce(0);
            b2body.SetFixedRotation(false);
            // A release with logical Y below 500 makes the phone and every object named with its
            // name plus "to_secondary" solid: sensor flags are cleared on all fixtures and each
            // gets depth 450, so layer index 200 * 450 = 90000.
            if (touch_object.GetLogicalPosition().Y < 500)
            {
                var objects = touch_object.Object.Room.FindObjectsByName(touch_object.Object.Name + "to_secondary");
                objects.Add(touch_object.Object);
                foreach (var obj2 in objects)
                {
                    ObjectView obj2view = touch_object.RoomView.FindViewForObject(obj2);
                    var f = obj2view.B2Body.FixtureList;
                    while (f != null)
                    {
                        f.IsSensor = false;
                        f = f.Next;
                    }
                    obj2.Depth = 450;
                    obj2view.layoutController.SetLayerIndex(200 * (int)obj2.Depth);
                }
            }
            touch_object.Object.StopMoving();
            return false;
        }

        /// <summary>
        /// Moves the view directly from touch deltas rather than through physics; every phase
        /// except Began and Moved returns false.
        /// </summary>
        public static bool Wheelchair(TouchTracker touch)
        {
            var ucObj = (ObjectView)touch.Target;
            var room = (RoomLayer)ucObj.RoomView.GetParentNode();
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                ucObj.StartMoving();
                return true;
            }
            if (touch.Phase() != TouchPhase.TouchPhase.Moved)
                return false;

            var targetLocation = touch.ConvertLocation(room);
            var startLocation = touch.ConvertPreviousLocation(room);
            // Deltas come from the previous and current touch locations in the parent room layer;
            // e.g. a move from (100, 200) to (112, 195) adds (12, -5) to the logical position and
            // stores it as the object's vector.
            var x_diff = targetLocation.X - startLocation.X;
            var y_diff = targetLocation.Y - startLocation.Y;
            ucObj.SetLogicalPosition(new CCPoint(ucObj.GetLogicalPosition().X + x_diff, ucObj.GetLogicalPosition().Y + y_diff));
            ucObj.Object.Center = ucObj.GetLogicalPosition();
            ucObj.Object.Vector_x = x_diff;
            ucObj.Object.Vector_y = y_diff;
            // An object flagged "attached_to_wheelchair" goes to a fixed layer index of 400000 and
            // skips surface snapping and wheel turning.
            if (ucObj.Object.Bool("attached_to_wheelchair"))
                ucObj.layoutController.SetLayerIndex(400000);
            else
            {
                ucObj.Object.MoveToSurface(0);
                // Center was just set to the logical position, so this compares the Center that
                // MoveToSurface(0) leaves against it; wheels turn only when that Center is less
                // than 5 units above the logical Y.
                if (ucObj.Object.Center.Y - 5 < ucObj.GetLogicalPosition().Y)
                {
                    foreach (var subview in ucObj.GetSubviewList())
                    {
                        var obj = subview as ObjectView;
                        if (obj == null)
                            continue;
                        // Both wheels get the same angle, the integer X position modulo 360; e.g.
                        // X = 725.4 gives 5 degrees.
                        if (obj.Object.Name.IsEqualToString("wheel1"))
                            obj.SetRotationDegrees((int)ucObj.GetLogicalPosition().X % 360);
                        else if (obj.Object.Name.IsEqualToString("wheel2"))
                            obj.SetRotationDegrees((int)ucObj.GetLogicalPosition().X % 360);
                    }
                }
                // Layer order follows the bottom edge, 200 per unit of Center.Y plus half the
                // height; e.g. Center.Y 300 and height 100 give 70000.
                ucObj.layoutController.SetLayerIndex(200 * (int)(ucObj.Object.Center.Y + ucObj.Object.Height / 2));
            }
            // Center is reset to the logical position after layering, so it ends matching the view
            // whichever branch ran.
            ucObj.Object.Center = ucObj.GetLogicalPosition();
            return true;
        }

        public static bool Balloon(TouchTracker touch)
        {
            var touch_object = (ObjectView)touch.Target;
            var b2body = touch_object.B2Body;
            if (b2body == null)
                return false;
            var location = touch.ConvertLocation(touch_object.RoomView);
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                touch_object.Object.StartMoving();
                if (touch_object.Object.Held)
                    touch_object.StartMoving();
                var holder_object = touch_object.RoomView.FindViewByName(touch_object.Object.String("parent_object"));
                // When the holder is itself being held, its joint is boosted to 4400, the balloon
                // is marked not moving or held and its rotation is freed.
                if (holder_object != null && holder_object.Object.Held)
                {
                    ((b2MouseJoint)holder_object.Object.TempObject("mouse_joint")).SetMaxForce(4400);
                    touch_object.Object.BoolValue("is_moving_or_held", false);
                    b2body.SetFixedRotation(false);
                }
                b2body.SetAwake(true);
                var m_joint = (b2MouseJoint)touch_object.Object.TempObject("mouse_joint");
                // The balloon joint gets 200, weaker than the 300 used for phone and holder drags.
                m_joint.SetMaxForce(200);
                float x = location.X / 90f;
                float y = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 pos = new b2Vec2(x, y);
                m_joint.SetTarget(pos);
                b2body.SetTransform(b2body.Position, 0);
                return true;
            }
            if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                float x = location.X / 90f;
                float y = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 pos = new b2Vec2(x, y);
                ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetTarget(pos);
                // Unlike the phone handler, Moved returns false here after retargeting.
                return false;
            }
            if (touch.Phase() != TouchPhase.TouchPhase.Ended && touch.Phase() != TouchPhase.TouchPhase.Cancelled)
                return true;

            ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetMaxForce(0);
            // Release marks the balloon as moving or held again, the opposite of the false set on
            // Began.
            touch_object.Object.BoolValue("is_moving_or_held", true);
            var released_holder = touch_object.RoomView.FindViewByName(touch_object.Object.String("parent_object"));
            if (released_holder != null)
            {
                // On release the holder requests the "balloon_balloon" sound and resets its
                // "arm1down_f1Sound" value to 0.
                released_holder.RoomView.GetSound("balloon_balloon", false);
                released_holder.Object.ValueValue("arm1down_f1Sound", 0);
            }
            b2body.SetFixedRotation(false);
            touch_object.Object.StopMoving();
            return false;
        }

        public static bool Balloon_holder(TouchTracker touch)
        {
            var touch_object = (ObjectView)touch.Target;
            var b2body = touch_object.B2Body;
            if (b2body == null)
                return false;
            var location = touch.ConvertLocation(touch_object.RoomView);
            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                touch_object.Object.StartMoving();
                if (touch_object.Object.Held)
                    touch_object.StartMoving();
                b2body.SetAwake(true);
                var m_joint = (b2MouseJoint)touch_object.Object.TempObject("mouse_joint");
                // If the object has no mouse joint, Began returns after waking the body, leaving
                // rotation and joint target unchanged.
                if (m_joint == null)
                    return true;
                m_joint.SetMaxForce(300);
                float x = location.X / 90f;
                var y1 = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 position = new b2Vec2(x, y1);
                m_joint.SetTarget(position);
                b2body.SetFixedRotation(true);
                b2body.SetTransform(b2body.Position, 0);
                return true;
            }
            if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                float x = location.X / 90f;
                float y = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 pos = new b2Vec2(x, y);
                ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetTarget(pos);
                return false;
            }
            if (touch.Phase() != TouchPhase.TouchPhase.Ended && touch.Phase() != TouchPhase.TouchPhase.Cancelled)
                return true;

            ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetMaxForce(0);
            b2body.SetFixedRotation(false);
            touch_object.Object.StopMoving();
            return false;
        }

        public static bool Stethoscope(TouchTracker touch)
        {
            var touch_object = (ObjectView)touch.Target;
            var b2body = touch_object.B2Body;
            if (b2body == null)
                return false;
            var location = touch.ConvertLocation(touch_object.RoomView);

            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                touch_object.Object.StartMoving();
                touch_object.RoomView.FindViewByName(touch_object.Object.String("parent_object"));
                b2body.SetAwake(true);
                var m_joint = (b2MouseJoint)touch_object.Object.TempObject("mouse_joint");
                // The stethoscope drag uses force 200 and, unlike the phone, does not fix
                // rotation.
                m_joint.SetMaxForce(200);
                float x = location.X / 90f;
                float y = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 pos = new b2Vec2(x, y);
                m_joint.SetTarget(pos);
                b2body.SetTransform(b2body.Position, 0);
                return true;
            }
            if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                float x = location.X / 90f;
                float y = (touch_object.RoomView.GetContentRect().Size.Height - location.Y + 40) / 90f;
                b2Vec2 pos = new b2Vec2(x, y);
                ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetTarget(pos);
                return false;
            }
            if (touch.Phase() != TouchPhase.TouchPhase.Ended && touch.Phase() != TouchPhase.TouchPhase.Cancelled)
                return true;

            ((b2MouseJoint)touch_object.Object.TempObject("mouse_joint")).SetMaxForce(0);
            // Release mirrors the balloon: the flag is set, the holder requests its own sound and
            // its "arm1down_f1Sound" value is reset.
            touch_object.Object.BoolValue("is_moving_or_held", true);
            var holder_object = touch_object.RoomView.FindViewByName(touch_object.Object.String("parent_object"));
            if (holder_object != null)
            {
                holder_object.RoomView.GetSound("stetho_stethoscope", false);
                holder_object.Object.ValueValue("arm1down_f1Sound", 0);
            }
            touch_object.Object.StopMoving();

            // Only when the holder is itself held does the release pick a chest piece; otherwise
            // the handler ends here.
            if (!touch_object.Object.held_by.IsHeld)
                return false;
            // The rects named "disc" and "diaph" are read from the holder's holder, and the touch
            // is converted into the stethoscope view's grandparent node to compare against them.
            var disc_mid = touch_object.Object.Held_by.Held_by.GetRectFor("disc").GetRect();
            var diaph_mid = touch_object.Object.Held_by.Held_by.GetRectFor("diaph").GetRect();
            var targetTempLoca = touch.ConvertLocation(touch_object.GetParentNode().GetParentNode());
            // Squared distances suffice since only their order matters; e.g. touch (10, 0), disc
            // mid (12, 0) and diaph mid (0, 0) give 4 against 100.
            float discDist = (float)System.Math.Pow(targetTempLoca.X - CGRect.GetMidX(disc_mid), 2)
                    + (float)System.Math.Pow(targetTempLoca.Y - CGRect.GetMidY(disc_mid), 2);
            float diaphDist = (float)System.Math.Pow(targetTempLoca.X - CGRect.GetMidX(diaph_mid), 2)
                + (float)System.Math.Pow(targetTempLoca.Y - CGRect.GetMidY(diaph_mid), 2);
            // The holder's "disc" flag is true only when the touch is strictly nearer the disc; a
            // tie stores false.
            touch_object.Object.Held_by.BoolValue("disc", discDist < diaphDist);
            return false;
        }
    }
}
