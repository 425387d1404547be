/*
 * Touch handlers for draggable scene objects: each takes a TouchTracker, branches on
 * touch.Phase(), and acts on the touched ObjectView and its model object (view.Object), keeping
 * the model centre and the on-screen logical position in step. Hanger_rail slides an item sideways
 * along its parent's rail and lifts it into the room as a free moving object once the finger
 * strays too far. Toiletpaper dispenses a timestamped copy from a hanger's counter and trims older
 * copies. Doll_hack and Doll pick up a doll, and Doll derives its depth, state and layer from its
 * height while it is dragged.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Scene;
using Easing;
using ExtensionMethods;
using Collections2;
using App.Input;
using HomeLayout.Scenes;
using static Resources.ResourceDecoder;

namespace BriroVia
{
    partial class CustomDrags
    {
        /// <summary>
        /// Returns false when the target has no ObjectView parent or the parent holds nothing on
        /// "hanger_rail"; otherwise it claims the touch (returns true) in every phase.
        /// </summary>
        public static bool Hanger_rail(TouchTracker touch)
        {
            // The context holds this view so the ScaleUp animation run after a detach acts on it.
            DragContext2 context = new DragContext2();
            context.scaleView = (ObjectView)touch.Target;
            ObjectView rail_view = context.scaleView;

            if (!(rail_view.GetParentNode() is ObjectView))
                return false;

            ObjectList rail_items = (ObjectList)((ObjectView)rail_view.GetParentNode()).Object.GetObjectsOn("hanger_rail");
            if (rail_items.Count == 0)
                return false;

            RoomLayer room = (RoomLayer)rail_view.RoomView.GetParentNode();

            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                CCPoint grab_location = touch.ConvertLocation(room);
                // Stores the vertical gap between the grip point and the object centre, so Moved
                // measures drift from the original grip; e.g. grab at y=510 with centre 500 stores
                // 10.
                rail_view.Object.ValueValue(ReadResourceString(33712), grab_location.Y - rail_view.Object.Center.Y);
                return true;
            }

            if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                CCPoint touch_location = touch.ConvertLocation(room);
                CCPoint previous_location = touch.ConvertPreviousLocation(room);
                // Only horizontal motion is applied; Y is reset from the logical position so the
                // item stays on the rail line.
                float delta_x = (touch_location.X - previous_location.X)/1;
                int rail_index = rail_view.GetParentNode().GetSubviewList().FastIndexOf(rail_view);

                rail_view.Object.Center = new CCPoint(rail_view.Object.Center.X + delta_x,
                    rail_view.GetLogicalPosition().Y);
                // The helper gets the tentative move and the item's index among its siblings, and
                // the value it returns is added as a second shift.
                delta_x = Hanger_rail_helper((ObjectView)rail_view.GetParentNode(),
                    rail_index, delta_x);
                rail_view.Object.Center = new CCPoint(rail_view.Object.Center.X + delta_x,
                    rail_view.GetLogicalPosition().Y);
                // After both shifts the object is placed on the rail, rescaled from its stored
                // scale value, and the view is synced to the new centre.
                rail_view.Object.SetPositionOnRail();
                rail_view.ApplyUniformScale(rail_view.Object.Value(ReadResourceString(8224)));
                rail_view.SetLogicalPosition(rail_view.Object.Center);

                // Detach when the finger leaves the original grip height by more than 40; e.g.
                // stored 10, centre 500, touch y 555 gives |555-10-500| = 45, so it detaches.
                bool detach = Math.Abs(touch_location.Y - rail_view.Object.Value(ReadResourceString(33712)) - rail_view.Object.Center.Y) > 40;
                if (!detach)
                {
                    // Horizontally, measured in the item's own space, the finger may go up to 40
                    // past either edge of its width before detaching.
                    CCPoint local_location = touch.ConvertLocation(rail_view);
                    if (local_location.X > rail_view.Object.Width + 40)
                        detach = true;
                    if (local_location.X < -40)
                        detach = true;
                }

                if (detach)
                {
                    // The scale value is reset to 1 and the transform cleared, then the view is
                    // raised by half its height before it is reparented.
                    rail_view.Object.ValueValue(ReadResourceString(8224), 1);
                    rail_view.ResetTransform();
                    rail_view.SetLogicalPosition(new CCPoint(rail_view.GetLogicalPosition().X,
                        rail_view.GetLogicalPosition().Y + rail_view.Object.Height / 2));
                    // Order matters: release from the holder's rail, start moving, reparent into
                    // the room, then put it on layer 200000 with a centred pivot so it draws above
                    // the scene.
                    rail_view.Object.Held_by.DropFrom(rail_view.Object, "hanger_rail");
                    rail_view.Object.StartMoving();
                    rail_view.RoomView.AddView(rail_view);
                    rail_view.layoutController.SetLayerIndex(200000);
                    rail_view.layoutController.SetPivot(new CCPoint(0.5f, 0.5f));
                    // The new centre sits 30 below the touch, converted from the new parent's
                    // space into room coordinates.
                    rail_view.Object.Center = rail_view.GetParentNode().ConvertPointTo(
                        new CCPoint(touch_location.X, touch_location.Y - 30), room);
                    rail_view.SetLogicalPosition(rail_view.Object.Center);

                    SceneNode.RunAnimationCore(0.2, 0, EaseType.EaseOut, context.ScaleUp, null);

                    // Holder references are cleared only after DropFrom has used Held_by.
                    rail_view.Object.StringValue("Held_by", null);
                    rail_view.Object.StringValue(ReadResourceString(11402), null);
                    rail_view.RoomView.GetSound(ReadResourceString(31384), true);
                }
            }
            if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
            {
                // On Ended or Cancelled the view snaps to the model centre; the touch is still
                // claimed.
                rail_view.SetLogicalPosition(new CCPoint(rail_view.Object.Center.X, rail_view.Object.Center.Y));
            }
            return true;
        }

        /// <summary>
        /// Acts only on a non-moving paper whose holder's name is "hanger_rail"; returns true only
        /// when the hanger count is already zero, and false otherwise, including after dispensing.
        /// </summary>
        public static bool Toiletpaper(TouchTracker touch)
        {
            ObjectView view = (ObjectView)touch.Target;

            if (view.Object.Moving)
                return false;

            ObjectView hanger = view.GetParentNode() as ObjectView;
            if (hanger == null)
                return false;

            if (!view.Object.Held_by.Name.IsEqualToString("hanger_rail"))
                return false;

            // The counter is stored as a value on the hanger and truncated to int.
            int count = (int)hanger.Object.Value(ReadResourceString(29408));
            if (count == 0)
                return true;

            if (touch.Phase() != TouchPhase.TouchPhase.Began)
                return false;

            count--;
            hanger.Object.ValueValue(ReadResourceString(29408), count);
            // Images change at exactly 0 and 10; e.g. a count of 11 decremented to 10 triggers the
            // second state.
            if (count == 0)
            {
                hanger.Object.State = ReadResourceString(24450);
                hanger.UpdateImage();
            }
            if (count == 10)
            {
                hanger.Object.State = ReadResourceString(33788);
                hanger.UpdateImage();
            }

            DHObject added = view.Object.Copy();
            // The copy is stamped with the current UTC time, which the later date sort orders by.
            added.ObjectValue(ReadResourceString(12386), DateTime.UtcNow);

            ObjectView added_view = new ObjectView(added);
            hanger.RoomView.AddView(added_view);
            hanger.RoomView.Level.AddObject(added);
            // The copy joins the room view and the level before the hanger holds it, then the
            // hanger plays its sound.
            hanger.Hold(added_view, ".");
            hanger.PlaySound();

            // The search is by name across the whole level, so every object sharing this name
            // counts towards the limit.
            List<DHObject> toilet_papers_on_the_same_hanger = view.RoomView.Level.FindObjectsByName(view.Object.Name);
            toilet_papers_on_the_same_hanger.Sort(DateValueComparer.Default.CompareDHObjects);
            // Above seven copies, the element at index 1 of the date-sorted list is removed:
            // animated over 0.5 seconds when it has a view, destroyed directly when it has none.
            if (toilet_papers_on_the_same_hanger.Count > 7)
            {
                DHObject first_paper = toilet_papers_on_the_same_hanger[1];
                ObjectRemover remover = new ObjectRemover();
                remover.destroyView = view.RoomView.FindViewForObject(first_paper);
                if (remover.destroyView != null)
                {
                    SceneNode.RunAnimationWithCallback(0.5, remover.MarkDestroyed, remover.RemoveFromScene);
                }
                else
                {
                    first_paper.Destroy();
                }
            }
            return false;
        }

        /// <summary>
        /// On Began, picks the doll up only when the point half its display height above its
        /// logical position lies inside the "Crate" view's content rect, and then returns true;
        /// every other case returns false.
        /// </summary>
        public static bool Doll_hack(TouchTracker touch)
        {
            ObjectView view = (ObjectView)touch.Target;

            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                ObjectView crate = view.RoomView.FindViewByName("Crate");
                if (crate != null )
                {
                    // The probe point is converted from the doll's parent space into the crate's
                    // space before the rect test.
                    CCPoint crate_touch_location = view.GetParentNode().ConvertPointBetween(
                        new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y+view.GetDisplayRect().Size.Height / 2), crate);
                    if (CGRect.ContainsPoint(crate.GetContentRect(), crate_touch_location))
                    {
                        view.StartMoving();
                        view.Object.Drop_position_state = "";
                        view.Object.Center = view.GetLogicalPosition();
                        view.Object.Center = new CCPoint( view.Object.Center.X, view.Object.Center.Y-20);
                        view.UpdatePosition();
                        return true;
                    }
                }

                // Outside the crate, holder and state are cleared and the touch is left unclaimed.
                view.Object.StringValue("Held_by", null);
                view.Object.State = "";
                view.UpdateImage();
            }
            return false;
        }
        public static bool Doll(TouchTracker touch)
        {
            ObjectView view = (ObjectView)touch.Target;


            if (touch.Phase() == TouchPhase.TouchPhase.Began)
            {
                view.StartMoving();
                view.Object.Center = view.GetLogicalPosition();
                // On Began the centre is offset by -20 in Y from the logical position before the
                // view updates.
                view.Object.Center = new CCPoint(view.Object.Center.X, view.Object.Center.Y - 20);
                view.UpdatePosition();
                return true;
            }
            if (touch.Phase() == TouchPhase.TouchPhase.Moved)
            {
                RoomLayer room_layer = (RoomLayer)view.RoomView.GetParentNode();
                CCPoint touch_position = touch.ConvertLocation(room_layer);
                CCPoint touch_previous_position = touch.ConvertPreviousLocation(room_layer);

                // Full 2D deltas move the view and are kept as the object's vector.
                float delta_x = touch_position.X - touch_previous_position.X;
                float delta_y = touch_position.Y - touch_previous_position.Y;

                view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X + delta_x, view.GetLogicalPosition().Y + delta_y));
                view.Object.Center = view.GetLogicalPosition();

                view.Object.Vector_x = delta_x;
                view.Object.Vector_y = delta_y;

                // Example: centre Y 400 with height 100 gives 100, so the depth becomes
                // 100+100+200 = 400; 170 stays 170; anything above 200 is pinned to 1200.
                float distance_to_floor = view.Object.Center.Y + view.Object.Height / 2 - 350;

                view.Object.Depth = distance_to_floor;
                if (distance_to_floor < 160)
                {
                    view.Object.Depth += 100;
                }
                if (distance_to_floor < 110)
                {
                    view.Object.Depth += 200;
                }
                if (distance_to_floor > 200)
                {
                    view.Object.Depth = 1200;
                }

                // Damaged needs X > 865 and distance < 90; X < 840 gives waiting; every other case
                // clears the state.
                if (view.Object.Center.X > 865 && distance_to_floor < 90)
                {
                    view.Object.State = "damaged";
                }
                else if (view.Object.Center.X < 840)
                {
                    view.Object.State = "waiting";
                }
                else
                {
                    view.Object.State = "";
                }

                view.UpdateImage();
                // Layer index is 200 times depth, truncated; depth 400 gives 80000.
                view.layoutController.SetLayerIndex((int)(200 * view.Object.Depth));
                return true;
            }
            return false;
        }
    }
}
