/*
 * Runs one frame of a hand-rolled physics step for an ObjectView and holds two setup routines that
 * attach a named child view to a blanket view. Gravity first gives objects of type "Frisbee" extra
 * setup: it poses the attached figure and arm subviews, mirrored by the sign of Vector_x, and lets
 * tall perchable views overlapping it change its horizontal speed. It then finds the surface below
 * by moving the object's Center for a moment, lands, bounces or falls, applies drag and friction,
 * and may pass the object to an adjacent tile. Screen Y grows downward: gravity adds to Vector_y,
 * and landing means Center.Y + Vector_y reaching the surface.
 */
using System;
using Actions;
using AnimationPlayback;
using App.Options;
using App.Playback;
using CocosSharp;
using Easing;
using Scene;
using Utilities;

namespace BriroVia
{
    internal partial class Animations
    {
        /// <summary>
        /// Called once per frame per object view. It reads and writes velocity, depth, scale and
        /// the "is_being_held" flag on objectView.Object, and it may hand the view to a
        /// neighbouring room tile.
        /// </summary>
        public static void Gravity(ObjectView objectView)
        {
            // The pair supplies the SlideIn/SlideOut and RemoveView/RemoveAfterSlide callbacks
            // used when the object leaves through a room edge.
            ObjectViewPair pair = new ObjectViewPair();
            pair.SlidingView = objectView;
            pair.ParentObject = objectView.Object;
            ObjectView throw_arms_view = null;
            ObjectView throw_bottom_arm = null;
            bool throwing = false;
            // Set only while a perchable view above pushes the object along; a room-edge transfer
            // happens only when this is true.
            bool pushed_by_top = false;
            ObjectView throw_state = null;

            if (objectView.Object.IsType("Frisbee"))
            {
                throw_state = objectView;
                throwing = true;
                // The object held in the "position" slot is matched by reference against the
                // subviews below to find its view.
                DHObject throw_on = throw_state.Object.GetObjectOn("position");

                ObjectView throw_view = null;
                foreach (ObjectView v in throw_state.GetSubviewList())
                {
                    if (v == null) { continue; }
                    if (v.Object == throw_on)
                    {
                        throw_view = v;
                    }
                    else if (v.Object.Name.Equals("ThrowArm"))
                    {
                        throw_arms_view = v;
                    }
                    else if (v.Object.Name.Equals("ThrowArmBottom"))
                    {
                        throw_bottom_arm = v;
                    }
                }
                if (throw_view != null)
                {
                    // The figure's image state becomes "throwing" followed by the current
                    // "position" string, so the image is picked from the side it held before this
                    // frame's re-mirroring.
                    throw_view.Object.Position_state = "throwing" + throw_state.Object.StringValue("position");
                    throw_view.UpdateImage();
                }
                // A Vector_x of exactly zero leaves State as it was, so a stopped object keeps its
                // last facing.
                if (throw_state.Object.Vector_x < 0)
                {
                    throw_state.Object.State = "left";
                }
                if (throw_state.Object.Vector_x > 0)
                {
                    throw_state.Object.State = "";
                }
                // An empty State means facing right. The right-facing pose uses fixed offsets, and
                // the mirrored branch below subtracts the same offsets from Width.
                if (throw_state.Object.State.Equals(""))
                {
                    throw_state.Object.StringValue("position", "right");
                    throw_state.Object.NumberValue("mid_x", 99);
                    if (throw_on != null)
                    {
                        throw_on.Position_state = "standing";
                        throw_view.SetRotationDegrees(-12);
                        if (throw_view.Object.PersonType.Equals("Nurse") || throw_view.Object.PersonType.Equals("Janitor"))
                        {
                            // For these two person types the figure sits at 124 instead of 99. On
                            // a 300-wide object facing left this gives mid_x 176 instead of 201.
                            throw_state.Object.NumberValue("mid_x", 124);
                        }
                    }
                    throw_arms_view.Object.Center = new CCPoint(55, 131);
                    throw_bottom_arm.Object.Center = new CCPoint(89, 102);
                }
                else
                {
                    objectView.Object.StringValue("position", "left");
                    objectView.Object.NumberValue("mid_x", (double)(objectView.Object.Width - 99));
                    if (throw_on != null)
                    {
                        throw_on.Position_state = "standing_mirror";
                        if (throw_view.Object.PersonType.Equals("Nurse") || throw_view.Object.PersonType.Equals("Janitor"))
                        {
                            objectView.Object.NumberValue("mid_x", (double)(objectView.Object.Width - 124));
                        }
                        throw_view.SetRotationDegrees(12);
                    }
                    throw_arms_view.Object.Center = new CCPoint(objectView.Object.Width - 55, 131);
                    throw_bottom_arm.Object.Center = new CCPoint(objectView.Object.Width - 89, 102);
                }
                if (throw_view != null)
                {
                    // The figure keeps its Y, and its X moves to mid_x, which was just chosen for
                    // the facing side.
                    throw_view.Object.Center = new CCPoint((float)objectView.Object.NumberValue("mid_x"), throw_view.Object.Center.Y);
                    throw_view.SetLogicalPosition(throw_view.Object.Center);
                    throw_view.UpdateImage();
                    throw_view.layoutController.SetLayerIndex(0);
                }
                objectView.UpdateImage();
                throw_arms_view.SetLogicalPosition(throw_arms_view.Object.Center);
                throw_bottom_arm.SetLogicalPosition(throw_bottom_arm.Object.Center);

                // Layer order puts the lower arm behind (-10), the figure at 0 and the upper arm
                // in front (1000).
                throw_bottom_arm.ApplyUniformScale(0.85f);
                throw_bottom_arm.layoutController.SetLayerIndex(-10);
                throw_arms_view.layoutController.SetLayerIndex(1000);

                // Scans sibling views for a perchable view taller than 100 that overlaps this
                // object, other "Frisbee" objects excepted, and lets it push this object sideways.
                foreach (ObjectView view in objectView.GetSceneParent().GetSubviewList())
                {
                    if (view == objectView)
                    {
                        continue;
                    }
                    else if (view.Object.Height > 100 && view.Object.IsType("Perchable"))
                    {
                        if (view.Object.IsType("Frisbee"))
                        {
                            continue;
                        }
                        else if (!view.IntersectsWith(objectView))
                        {
                            continue;
                        }
                        // Both values are origin.Y plus height, so the test below compares the two
                        // bottom edges.
                        float this_bottom = objectView.GetDisplayRect().origin.Y + objectView.GetDisplayRect().size.Height;
                        float that_top = view.GetDisplayRect().origin.Y + (float)view.GetDisplayRect().size.Height;
                        int offset = (int)view.Object.NumberValue("y_offset");
                        int range = 80;
                        if (offset == 0)
                        {
                            offset = 27;
                        }
                        // The gap must lie between -offset and 80. For example, this_bottom 500
                        // and that_top 450 gives 50 < 80 and -50 < 27, so the push rules run.
                        if (
                        ((this_bottom - that_top) < range)
                        &&
                        ((that_top - this_bottom) < offset))
                        {
                            if (throw_state.Object.State.Equals(""))
                            {
                                // Facing right, the push applies only when this object's left edge
                                // is past the other view's horizontal midpoint.
                                if (objectView.GetDisplayRect().origin.X > view.GetDisplayRect().origin.X + view.GetDisplayRect().size.Width / 2)
                                {
                                    if (!view.Object.Movable && objectView.Object.Vector_x < 0)
                                    {
                                        // An immovable view reverses and halves leftward motion:
                                        // -4 becomes 2. Later rules then see the new value.
                                        objectView.Object.Vector_x = -.5f * objectView.Object.Vector_x;
                                    }
                                    if (view.Object.Vector_x >= 0 && objectView.Object.Vector_x >= 0 && objectView.Object.Vector_x < (view.Object.Vector_x * .9))
                                    {
                                        // Both moving right and this object slower than 90% of the
                                        // view: it jumps to 1.5 times the view's speed. A view at
                                        // 10 and object at 5 gives 15.
                                        objectView.Object.Vector_x = view.Object.Vector_x * 1.5f;
                                        pushed_by_top = true;
                                    }
                                    if (view.Object.Vector_x >= 0 && objectView.Object.Vector_x < 0)
                                    {
                                        // Leftward motion is blended 4:1 toward the view's speed.
                                        // An object at -5 and view at 10 gives (-20 + 10) / 5 =
                                        // -2.
                                        objectView.Object.Vector_x = ((4 * objectView.Object.Vector_x) + view.Object.Vector_x) / 5;
                                    }
                                }
                            }
                            // Mirror of the right-facing rules for the left side. Here the
                            // immovable-view reversal runs last, so it acts on the already blended
                            // value.
                            if (throw_state.Object.State.Equals("left"))
                            {
                                if (objectView.GetDisplayRect().origin.X + objectView.GetDisplayRect().size.Width / 2 < view.GetDisplayRect().origin.X)
                                {
                                    if (view.Object.Vector_x <= 0 && objectView.Object.Vector_x <= 0 && objectView.Object.Vector_x > (view.Object.Vector_x * .9))
                                    {
                                        objectView.Object.Vector_x = view.Object.Vector_x * 1.5f;
                                        pushed_by_top = true;
                                    }
                                    if (view.Object.Vector_x <= 0 && objectView.Object.Vector_x > 0)
                                    {
                                        objectView.Object.Vector_x = ((4 * objectView.Object.Vector_x) + view.Object.Vector_x) / 5;
                                    }
                                    if (!view.Object.Movable && objectView.Object.Vector_x > 0)
                                    {
                                        objectView.Object.Vector_x = -.5f * objectView.Object.Vector_x;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Moving, held or hidden objects skip the physics, but the throw pose above has
            // already been applied for this frame.
            if (objectView.Object.Moving || objectView.Object.IsHeld || objectView.Object.Hidden)
            {
                return;
            }
            // Converts the frame delta into frames of roughly 1/60 s, so a 33 ms frame gives about
            // 2. Every per-frame factor below is scaled by it.
            double elapsed_time = AnimationPlayer.ComputeFrameDelta() / 0.01666666753590107;
            if (throwing)
            {
                // Arm rotation follows the object's logical X position, so rolling sideways spins
                // the arms. The int cast comes before % 360, so a negative X gives a negative
                // angle.
                throw_arms_view.SetRotationDegrees((int)throw_state.GetLogicalPosition().X % 360);
                throw_bottom_arm.SetRotationDegrees((int)throw_state.GetLogicalPosition().X % 360);
            }
            // MoveToSurface and the depth probe below write Center directly. old_center keeps the
            // real position, which is put back before integration.
            CCPoint old_center = objectView.Object.Center;
            if (throwing)
            {
                // For throwing objects the surface is probed from 30 units higher, and the 30 is
                // added back right after.
                objectView.Object.Center = new CCPoint(objectView.Object.Center.X, (objectView.Object.Center.Y - 30));
            }
            DHObject surface_under = objectView.Object.MoveToSurface();
            if (throwing)
            {
                objectView.Object.Center = new CCPoint(objectView.Object.Center.X, (objectView.Object.Center.Y + 30));
            }
            // The surface Y is read from the Center that MoveToSurface just set.
            float surface = objectView.Object.Center.Y;
            float object_on_top = (float)objectView.Object.NumberValue("ObjectOnTop");

            // A resting "Body" is not snapped up onto a surface that is above its current
            // position. The Center is restored and the frame ends.
            if (surface < old_center.Y && objectView.Object.BoolValue("is_being_held") && objectView.Object.IsType("Body"))
            {
                objectView.Object.Center = old_center;
                return;
            }
            float new_sy = 1f;
            // Depth from the room at this position. Zero means no depth value there, and then the
            // depth step is skipped.
            int effective_sy = objectView.RoomView.GetDepthAt(objectView.GetLogicalPosition());

            // While "is_being_held" is set, the depth-map adjustment is skipped. Landing sets the
            // flag and falling clears it.
            if (objectView.Object.BoolValue("is_being_held"))
            {

            }
            else if (effective_sy != 0 && objectView.Object.Depth < (effective_sy + 2))
            {
                if (throwing)
                {
                    objectView.Object.Center = new CCPoint(objectView.Object.Center.X, (objectView.Object.Center.Y - 30));
                }

                objectView.Object.MoveToSurface((float)effective_sy);

                if (throwing)
                {
                    objectView.Object.Center = new CCPoint(objectView.Object.Center.X, (objectView.Object.Center.Y + 30));
                }
                // The surface is put 3 below the depth-map position, and Depth is raised to
                // effective_sy + 2, so this branch won't run again at the same depth.
                surface = objectView.Object.Center.Y + 3;
                objectView.Object.Depth = effective_sy + 2;

                // Layer index is depth times 200, so a depth of 5 draws at layer 1000.
                objectView.layoutController.SetLayerIndex((int)(objectView.Object.Depth * 200));
            }

            if (surface_under != null && surface_under.NumberValue("scale_y") != 0)
            {
                float bottom_sy = (float)surface_under.NumberValue("scale_y");
                float top_sy = (float)surface_under.NumberValue("top_scale");
                float surface_height = surface_under.Center.Y - surface_under.Height / 2f;
                // Scale is interpolated linearly across the surface's height from scale_y at its
                // edge toward top_scale. With scale_y 1, top_scale 0.8, Center.Y 300, Height 200
                // and Depth 300: 1 + (300 - 200) / 200 * -0.2 = 0.9.
                new_sy = bottom_sy + (objectView.Object.Depth - surface_height) / surface_under.Height * (top_sy - bottom_sy);
            }

            objectView.ApplyUniformScale(new_sy);
            objectView.Object.NumberValue("scale_x", new_sy);
            if (surface_under == null)
            {
                // With no surface found, a positive "ObjectOnTop" value below the probed surface
                // (larger Y) becomes the floor and the depth.
                if (object_on_top > 0 && object_on_top > surface)
                {
                    surface = object_on_top;
                    objectView.Object.Depth = surface;
                }
            }
            if (surface_under != null && surface_under.Movable)
            {
                // On a movable surface the object is drawn one depth step above it.
                objectView.Object.Depth = surface_under.Depth + 1;
            }
            objectView.Object.Center = old_center;
            // Air drag applies every frame: 0.95 per frame unit, so two frame units give 0.9025.
            // Speeds within 0.1 of zero are then cleared.
            objectView.Object.Vector_x = (float)(objectView.Object.Vector_x * Math.Pow(.95, elapsed_time));
            if (objectView.Object.Vector_x < .1 && objectView.Object.Vector_x > -.1)
            {
                objectView.Object.Vector_x = 0;
            }
            // A slow downward drift (0 to 2) whose next position lands within 2 units above the
            // surface snaps onto it. Surface 400, Y 398.5 and Vy 1 gives 399.5, so the object
            // snaps to 400.
            if ((objectView.Object.Vector_y >= 0) && objectView.Object.Vector_y < 2 && (objectView.Object.Center.Y + objectView.Object.Vector_y) < surface && (objectView.Object.Center.Y + objectView.Object.Vector_y) > surface - 2)
            {
                objectView.Object.Vector_y = 0;
                objectView.Object.Center = new CCPoint(objectView.Object.Center.X, surface);
            }
            if ((objectView.Object.Center.Y + objectView.Object.Vector_y) >= surface)
            {
                // A fast fall (Vy > 13) onto a surface flagged "check_fall_left" bounces instead
                // of landing. Bounce defaults to 0.9 when unset, so 20 becomes -18.
                if (surface_under != null && surface_under.BoolValue("check_fall_left") && objectView.Object.Vector_y > 13)
                {
                    float bounce = (float)surface_under.NumberValue("bounce");
                    if (bounce == 0)
                    {
                        bounce = 0.9f;
                    }
                    objectView.Object.Vector_y = -objectView.Object.Vector_y * bounce;
                    // Gives a random horizontal kick. If NextRandom is non-negative it ranges from
                    // -5 to 4.
                    objectView.Object.Vector_x = PlatformHelper.NextRandom() % 10 - 5;
                    //if fallen off desk, play fall sound
                    AudioPlayer audio = objectView.RoomView.GetSound("Thud2", false);
                    // Volume grows with the square root of Vector_squared, read after the bounce
                    // has changed the velocity.
                    audio.Volume = (float)Math.Sqrt(objectView.Object.Vector_squared) / 50;
                    audio.Position = 0.85f + (float)((PlatformHelper.NextRandom() % 10) / 200.0);
                    foreach (SpriteConfig interaction in surface_under.Interactions)
                    {
                        if (interaction.GetIsHidden())
                        {
                            // Each hidden interaction names a public static method on
                            // Interactions, its identifier with the first letter capitalized. It
                            // is called with this view and the surface's view. Its return value is
                            // ignored here.
                            System.Reflection.MethodInfo method = typeof(Interactions).GetMethod(
                                interaction.GetIdentifier().Substring(0, 1).ToUpper() +
                                interaction.GetIdentifier().Substring(1));
                            if (method != null)
                            {
                                object[] parameters = new object[] { objectView, objectView.RoomView.FindViewForObject(surface_under) };
                                method.Invoke(null, parameters);
                            }
                        }
                    }
                    objectView.Object.OnSurface = surface_under;
                }
                else
                {
                    // Normal landing: snap to the surface and stop vertical motion. The speed is
                    // kept first so the drop sound can depend on it.
                    float landing_speed = objectView.Object.Vector_y;
                    objectView.Object.Center = new CCPoint(objectView.Object.Center.X, surface);
                    objectView.Object.Vector_y = 0;
                    // The sound, flag and interaction calls happen only on the first frame of
                    // contact, because the flag stays set until the object falls again.
                    if (!objectView.Object.BoolValue("is_being_held"))
                    {
                        if (objectView.Object.StringValue("sound") != null && Math.Abs(landing_speed) > 5)
                        {
                            objectView.PlayDropSound();
                        }
                        objectView.Object.BoolValue("is_being_held", true);
                        if (surface_under != null)
                        {
                            foreach (SpriteConfig interaction in surface_under.Interactions)
                            {
                                if (interaction.GetIsHidden())
                                {
                                    System.Reflection.MethodInfo method = typeof(Interactions).GetMethod(
                                                     interaction.GetIdentifier().Substring(0, 1).ToUpper() +
                                                     interaction.GetIdentifier().Substring(1));
                                    if (method != null)
                                    {
                                        object[] parameters = new object[] { objectView, objectView.RoomView.FindViewForObject(surface_under) };
                                        // If an interaction returns true and has left the object
                                        // held, the frame ends at once. OnSurface and friction are
                                        // then not updated.
                                        if ((bool)method.Invoke(null, parameters))
                                        {
                                            if (objectView.Object.IsHeld)
                                            {
                                                if (objectView.Object.Surface)
                                                {
                                                    objectView.Object.Room.NotifyObjectMoved(objectView.Object);
                                                }
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            objectView.Object.OnSurface = surface_under;
                        }
                        else
                        {
                            objectView.Object.OnSurface = null;
                        }
                    }
                }
                // Ground friction is applied on top of the air drag above. With the default 0.8
                // and one frame unit, 10 becomes 9.5 from drag and then 7.6.
                float friction = 0.8f;
                if (throwing)
                {
                    friction = 0.98f;
                }
                // A non-zero per-object "friction" value replaces both the 0.8 and the 0.98
                // throwing defaults.
                if (objectView.Object.NumberValue("friction") != 0)
                {
                    friction = (float)objectView.Object.NumberValue("friction");
                }
                objectView.Object.Vector_x = (float)(objectView.Object.Vector_x * Math.Pow(friction, elapsed_time));
            }
            else
            {
                // Gravity: Vy grows by 1.3 to the power of the elapsed frames, so 1.3 at one frame
                // unit and 1.69 at two. Contact state is cleared so the next landing counts as
                // new.
                objectView.Object.Vector_y += (float)Math.Pow(1.3f, elapsed_time);
                objectView.Object.BoolValue("is_being_held", false);
                objectView.Object.OnSurface = null;
            }
            // GetScaleFactor serves as the room's right boundary here. Going past it hands the
            // object to the right-hand tile, but only when pushed this frame, moving right and
            // such a tile exists.
            if (objectView.Object.Center.X + (objectView.Object.Width / 2) > objectView.Object.Room.GetScaleFactor())
            {
                if (pushed_by_top)
                {
                    // The tile offset is the scale factor divided by 1024, so a factor of 2048
                    // looks up the tile 2 steps away.
                    if (objectView.Object.Vector_x > 0 && DeviceReport.GetInstance().GetAdjacentTile(objectView.Object.Room, (int)(objectView.Object.Room.GetScaleFactor() / 1024), 0) != null)
                    {
                        objectView.SetTouchEnabled(false);
                        // The view leaves the animation player, so Gravity stops running for it.
                        // The slide animation's completion callback removes it, and the object and
                        // its held objects move into the adjacent room.
                        AnimationPlayer.Instance.RemoveView(objectView);
                        SceneNode.RunAnimationCore(1, 0, EaseType.Linear, new Action(pair.SlideIn), new Action<bool>(pair.RemoveView));
                        objectView.Object.Room.RestoreHeldObjects(objectView.Object, DeviceReport.GetInstance().GetAdjacentTile(objectView.Object.Room, (int)(objectView.Object.Room.GetScaleFactor() / 1024), 0));
                        // Places the object one width in from the new room's left edge.
                        objectView.Object.Center = new CCPoint(objectView.Object.Width, objectView.Object.Center.Y);
                        return;
                    }
                }
                if (objectView.Object.Center.X > objectView.Object.Room.GetScaleFactor() + 1)
                {
                    // Without a transfer, an object past the right edge is pushed back by 3 each
                    // frame. This push is not scaled by elapsed time.
                    objectView.Object.Vector_x -= 3;
                }
            }
            if (objectView.Object.Center.X < objectView.Object.Width / 2)
            {
                if (pushed_by_top)
                {
                    // Leftward version of the transfer. It uses the tile at -1 and places the
                    // object one width in from the new room's right edge.
                    if (objectView.Object.Vector_x < 0 && DeviceReport.GetInstance().GetAdjacentTile(objectView.Object.Room, -1, 0) != null)
                    {
                        objectView.SetTouchEnabled(false);
                        AnimationPlayer.Instance.RemoveView(objectView);
                        SceneNode.RunAnimationCore(1, 0, EaseType.Linear, new Action(pair.SlideOut), new Action<bool>(pair.RemoveAfterSlide));
                        objectView.Object.Room.RestoreHeldObjects(objectView.Object, DeviceReport.GetInstance().GetAdjacentTile(objectView.Object.Room, -1, 0));
                        objectView.Object.Center = new CCPoint(objectView.Object.Room.GetScaleFactor() - objectView.Object.Width, objectView.Object.Center.Y);
                        return;
                    }
                }
                if (objectView.Object.Center.X < 1)
                {
                    objectView.Object.Vector_x += 3;
                }
            }

            if (objectView.Object.Center.Y > objectView.Object.Room.GetViewHeight())
            {
                // Below the view's bottom, Vy is reduced by 2 each frame to lift the object back
                // up.
                objectView.Object.Vector_y -= 2;
            }
            // Objects flagged "flip_x" face their direction of travel. At zero speed the facing is
            // kept.
            if (objectView.Object.BoolValue("flip_x"))
            {
                if (objectView.Object.Vector_x < 0)
                {
                    objectView.ScaleX = -Math.Abs(objectView.ScaleX);
                }
                else if (objectView.Object.Vector_x != 0)
                {
                    objectView.ScaleX = Math.Abs(objectView.ScaleX);
                }
            }
            float oldX = objectView.Object.Center.X;
            // Position moves by velocity times elapsed frame units.
            objectView.Object.Center = new CCPoint((float)(objectView.Object.Center.X + objectView.Object.Vector_x * elapsed_time), (float)(objectView.Object.Center.Y + objectView.Object.Vector_y * elapsed_time));
            // A NaN X, from a bad velocity, is replaced by the previous X. Y is not checked.
            if (float.IsNaN(objectView.Object.Center.X))
            {
                objectView.Object.Center = new CCPoint(oldX, objectView.Object.Center.Y);
            }
            // At rest the center snaps to whole pixels, plus 0.5 on odd sizes so the edges land on
            // whole pixels. Width 31 at X 100.7 becomes 100.5, with edges at 85 and 116.
            if (objectView.Object.Vector_squared == 0)
            {
                float subtract_x = 0f;
                float subtract_y = 0f;
                if ((int)objectView.Object.Width % 2 == 1)
                {
                    subtract_x = 0.5f;
                }
                if ((int)objectView.Object.Height % 2 == 1)
                {
                    subtract_y = 0.5f;
                }
                objectView.Object.Center = new CCPoint((float)Math.Floor(objectView.Object.Center.X) + subtract_x, (float)Math.Floor(objectView.Object.Center.Y) + subtract_y);
            }
            // The layer index is left alone while this object or any object it holds is being
            // moved. The loop visits every held object.
            bool heldObjectMoving = objectView.Object.Moving;
            if (!heldObjectMoving)
            {
                foreach (DHObject heldObject in objectView.Object.AllHeldObjects())
                {
                    if (!heldObject.Moving)
                    {
                        continue;
                    }
                    heldObjectMoving = true;
                }
            }
            if (!heldObjectMoving)
            {
                objectView.layoutController.SetLayerIndex((int)(objectView.Object.Depth * 200));
            }
            // The view is drawn offset below the physics center by the object's "actual_height"
            // value.
            objectView.SetLogicalPosition(new CCPoint(objectView.Object.Center.X, objectView.Object.Center.Y + objectView.Object.Value("actual_height")));
            // After a real move, the room is told about this object and about the objects in its
            // "bottom" and "middle" slots, each only if it is a Surface. This object's own notice
            // is skipped while something is being moved.
            if (!objectView.Object.Center.Equals(old_center))
            {
                if (!heldObjectMoving)
                {
                    if (objectView.Object.Surface)
                    {
                        objectView.Object.Room.NotifyObjectMoved(objectView.Object);
                    }
                }
                if (objectView.Object.GetObjectOn("bottom") != null)
                {
                    if (objectView.Object.GetObjectOn("bottom").Surface)
                    {
                        objectView.Object.Room.NotifyObjectMoved(objectView.Object.GetObjectOn("bottom"));
                    }
                }
                if (objectView.Object.GetObjectOn("middle") != null)
                {
                    if (objectView.Object.GetObjectOn("middle").Surface)
                    {
                        objectView.Object.Room.NotifyObjectMoved(objectView.Object.GetObjectOn("middle"));
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the view named "Bobby0" as a child of the blanket view, and does nothing if no
        /// view has that name. With a 200x100 content rect and a 40-wide child, the child sits at
        /// (180, 50).
        /// </summary>
        public static void Blanket_init_purple(ObjectView view)
        {
            ObjectView object_view = view.RoomView.GetViewByName("Bobby0");
            if (object_view == null)
            {
                return;
            }
            view.AddSubview(object_view);
            object_view.SetLogicalPosition(new CCPoint(view.GetContentRect().size.Width - object_view.GetDisplayRect().size.Width / 2, view.GetContentRect().size.Height / 2));
            // The pivot moves to the top middle, and the view's logical Y grows by half its
            // content height.
            view.layoutController.SetPivot(new CCPoint(0.5f, 1));
            view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y + view.GetContentRect().size.Height / 2));
        }

        /// <summary>
        /// Same steps as Blanket_init_purple, using the view named "Bobby1".
        /// </summary>
        public static void Blanket_init_blue(ObjectView view)
        {
            ObjectView object_view = view.RoomView.GetViewByName("Bobby1");
            if (object_view == null)
            {
                return;
            }
            view.AddSubview(object_view);
            object_view.SetLogicalPosition(new CCPoint(view.GetContentRect().size.Width - object_view.GetDisplayRect().size.Width / 2, view.GetContentRect().size.Height / 2));
            view.layoutController.SetPivot(new CCPoint(0.5f, 1));
            view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y + view.GetContentRect().size.Height / 2));
        }
    }
}
