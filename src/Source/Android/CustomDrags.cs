/*
 * Touch-drag handlers for room objects, picked by name and driven phase by phase by a
 * TouchTracker. DoDrag turns an action string into a delegate to a matching static method here and
 * caches it per action. Each handler casts the touch target to an ObjectView and branches on
 * Began, Moved and Ended or Cancelled. Physics pulls a Box2D body with a mouse joint, Draw paints
 * strokes into a render node, Snowball leaves a copy behind, Globe turns horizontal motion into
 * stored values and Blinds slides a layer vertically. Each handler's bool result is what DoDrag
 * returns.
 */
using Box2D.Common;
using Box2D.Dynamics.Joints;
using Box2D.Dynamics;
using CocosSharp;
using App.Input;
using App.Options;
using Engine;
using ExtensionMethods;
using Rendering;
using Resources;
using Utilities;
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;

namespace BriroVia
{
    partial class CustomDrags
    {
        /// <summary>
        /// The action must have at least one character, since Substring(0, 1) throws otherwise. Its
        /// first letter is upper-cased to form the method name, so "physics" resolves to Physics.
        /// </summary>
        public static bool DoDrag(string action, TouchTracker touch)
        {
            Func<TouchTracker, bool> dragFunc;

            if (CustomDrags.DelegateCache.TryGetValue(key: action, value: out dragFunc) == false)
            {
                // GetMethod with only a name and parameter types searches public members, so only
                // public handlers taking a single TouchTracker can be resolved.
                var method = typeof(CustomDrags).GetMethod(action.Substring(0, 1).ToUpper() + action.Substring(1),
                                                         new Type[] { typeof(TouchTracker) });
                if (method != null)
                    dragFunc = (Func<TouchTracker, bool>)Delegate.CreateDelegate(type: typeof(Func<TouchTracker, bool>), method);
                // A null delegate is cached too, so an unknown action is looked up by reflection
                // only once and then always returns false.
                CustomDrags.DelegateCache[action] = dragFunc;
            }

            if (dragFunc != null)
                return dragFunc(touch);

            return false;
        }

        /// <summary>
        /// The mouse joint made on Began is stored on the object under a resource key, and the
        /// Moved and Ended phases fetch it back under that same key. Began must therefore come
        /// first.
        /// </summary>
        public static bool Physics(TouchTracker touch)
        {
            ObjectView NodeSender = (ObjectView)touch.Target;
            b2Body body = NodeSender.B2Body;
            var world = body.World;
            var t = touch.ConvertLocation(NodeSender.RoomView);

            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                if (body != null)
                {
                    // The joint needs a second body to anchor to, so a default-defined body is
                    // created for each drag.
                    var groundBody = world.CreateBody(new b2BodyDef());
                    var md = new b2MouseJointDef();
                    md.BodyA = groundBody;
                    md.BodyB = body;
                    // Screen points are scaled to world units by dividing by 90, and y is flipped
                    // against the room's content height. For example, a height of 900 and a touch
                    // at (270, 180) give a target of (3, 8).
                    md.target.Set(t.X / 90f,
                                  (NodeSender.RoomView.GetContentRect().size.Height - t.Y) / 90f);
                    md.maxForce = 300.0f;
                    md.frequencyHz = 60;
                    b2MouseJoint mouseJoint = (b2MouseJoint)world.CreateJoint(md);
                    NodeSender.Object.TempObject(ResourceDecoder.ReadResourceString(15310), mouseJoint);
                }

                // StartMoving happens only when an ObjectActions instance exists and is enabled,
                // while StopMoving on release runs either way.
                ObjectActions actions = ObjectActions.GetInstance();
                if (actions != null && actions.IsEnabled)
                    NodeSender.Object.StartMoving();
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                b2MouseJoint mouseJoint = (b2MouseJoint)NodeSender.Object.TempObject(ResourceDecoder.ReadResourceString(15310));
                float x = t.X / 90f;
                float y = (NodeSender.RoomView.GetContentRect().size.Height - t.Y) / 90f;
                b2Vec2 n = new b2Vec2(x, y);
                // Retargeting the joint lets the physics step drag the body toward the finger
                // rather than placing it directly.
                mouseJoint.SetTarget(n);
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
            {
                b2MouseJoint mouseJoint = (b2MouseJoint)NodeSender.Object.TempObject(ResourceDecoder.ReadResourceString(15310));
                // Destroying the joint at release or cancel stops the pull. The stored value under
                // that key is then set to null.
                world.DestroyJoint(mouseJoint);
                NodeSender.Object.ObjectValue(ResourceDecoder.ReadResourceString(15310), null);
                NodeSender.Object.StopMoving();
            }
            return true;
        }

        public static bool Draw(TouchTracker touch)
        {
            ObjectView NodeSender = (ObjectView)touch.Target;

            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                // The sound name gets a suffix of 1, 2 or 3 when NextRandom returns a non-negative
                // value, so one of three variants plays.
                string n = ResourceDecoder.ReadResourceString(14264) + (PlatformHelper.NextRandom() % 3 + 1).ToString();
                NodeSender.RoomView.GetSound(n, false);
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                // Both points are in the view's own coordinates, so the stroke joins the previous
                // touch location to the current one.
                CCPoint a = touch.ConvertLocation(NodeSender);
                CCPoint b = touch.ConvertPreviousLocation(NodeSender);

                RenderNode f = NodeSender.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278)) as RenderNode;
                f.DrawHighlightSegment(b.X, b.Y, a.X, a.Y);

                // After each segment the whole node is rendered to a texture again and set on the
                // first subview, which must exist.
                NodeSender.GetSubviewList()[0].layoutController.SetContent(f.RenderToTexture());
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
            {
                CCPoint a = touch.ConvertLocation(NodeSender);
                CCPoint b = touch.ConvertPreviousLocation(NodeSender);

                RenderNode f = (RenderNode)NodeSender.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278));
                f.DrawHighlightSegment(b.X, b.Y, a.X, a.Y);

                NodeSender.GetSubviewList()[0].layoutController.SetContent(f.RenderToTexture());
            }

            return true;
        }

        // Function does nothing
        static Boolean Nusll(TouchTracker touch)
        {
            return true;
        }

        public static bool Snowball(TouchTracker touch)
        {
            ObjectView NodeSender = (ObjectView)touch.Target;

            // Once a copy has been made the object's state is set to the checked string, so every
            // later touch is refused here.
            if (NodeSender.Object.Moving || NodeSender.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(16634)))
            {
                return false;
            }

            // Cloning happens only on Began and only when the device brightness reported is above
            // 0.8.
            if (DeviceReport.GetBrightness() > 0.8 && touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                DHObject copy = NodeSender.Object.Copy();
                copy.Center = NodeSender.Object.Center;
                // The copy stays at the old spot while the original jumps to the finger. The
                // original is flagged and gets its new state first, then UpdateImage runs.
                ObjectView image2 = new ObjectView(copy);

                NodeSender.RoomView.AddView(image2);

                image2.SetLogicalPosition(NodeSender.GetLogicalPosition());

                NodeSender.Object.Bool(ResourceDecoder.ReadResourceString(33512), true);
                NodeSender.Object.State = ResourceDecoder.ReadResourceString(16634);

                NodeSender.UpdateImage();

                NodeSender.SetLogicalPosition(touch.ConvertLocation(NodeSender.RoomView));

                return false;
            }

            return true;
        }

        public static bool Globe(TouchTracker touch)
        {
            ObjectView NodeSender = (ObjectView)touch.Target;
            DHObject physics = NodeSender.Object;

            // The background sound is created on first use and muted on every call, whatever the
            // phase.
            var backgroundSound = NodeSender.BackgroundSound;
            if (backgroundSound == null)
                backgroundSound = NodeSender.PlayBackgroundSound(ResourceDecoder.ReadResourceString(14528));
            backgroundSound.SetVolume(0f);

            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                physics.ValueValue(ResourceDecoder.ReadResourceString(11002), 0.0);
                physics.ValueValue(ResourceDecoder.ReadResourceString(14508), 0.0);
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                CCPoint point2 = touch.ConvertLocation(NodeSender.RoomView);
                CCPoint point = touch.ConvertPreviousLocation(NodeSender.RoomView);

                // Only the horizontal delta counts. A move from x 100 to 112 stores 12 and adds 12
                // to the running total.
                double x = (point2.X - point.X);
                physics.ValueValue(ResourceDecoder.ReadResourceString(11002), x);
                physics.ValueValue(ResourceDecoder.ReadResourceString(14492), physics.Value(ResourceDecoder.ReadResourceString(14492)) + x);
                physics.ValueValue(ResourceDecoder.ReadResourceString(14508), 0.02);
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
            {
                // On release the last delta is copied into the value that held 0.02 while
                // dragging.
                physics.ValueValue(ResourceDecoder.ReadResourceString(14508), (double)physics.Value(ResourceDecoder.ReadResourceString(11002)));
            }

            return true;
        }

        public static bool Blinds(TouchTracker touch)
        {
            ObjectView NodeSender = (ObjectView)touch.Target;

            // When the touched view is not on layer 0, the handler works on a sibling that is. If
            // several siblings qualify, the last one in the loop wins.
            if (NodeSender.layoutController.GetLayerIndex() != 0)
            {
                foreach (ObjectView TempNode in NodeSender.GetParentNode().GetSubviewList())
                {
                    if (TempNode.layoutController.GetLayerIndex() == 0)
                    {
                        NodeSender = TempNode;
                    }
                }
            }

            float n;
            CCPoint t = touch.ConvertLocation(NodeSender.RoomView);
            CCPoint a = touch.ConvertPreviousLocation(NodeSender.RoomView);

            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                NodeSender.Object.StartMoving();
                NodeSender.RoomView.GetSound(ResourceDecoder.ReadResourceString(14642), false);
                return true;
            }
            else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                // The new y is the current center plus the touch's vertical delta. It is clamped
                // to 20 at the low end and to the parent's content height at the high end, so a
                // center of 50 with a delta of -40 gives 10, which becomes 20.
                n = NodeSender.Object.Center.Y + (t.Y - a.Y);

                if (n < 20)
                {
                    n = 20;
                }
                else if (n > NodeSender.GetParentNode().GetContentRect().Size.Height)
                {
                    n = NodeSender.GetParentNode().GetContentRect().Size.Height;
                }
                
                NodeSender.Object.Center = new CCPoint(NodeSender.Object.Center.X, n);
                NodeSender.SetLogicalPosition(NodeSender.Object.Center);
                return true;
            }

            // Phases other than Began and Moved, including Ended and Cancelled, return false.
            return false;
        }
    }
}
