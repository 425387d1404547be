/*
 * Static animation handlers, each taking the view of the object that triggers it. Soak, Keyboard
 * and Change_monitor act only on the triggering room. The lift handlers share state through a
 * controller object, which they fetch from DeviceReport's cache using a string read from the
 * triggering object (or receive directly). Call_lift and Lift_change_floor set flags and schedule
 * Lift_move through DelayedInvoker. Lift_move carries objects to the other floor's room and
 * schedules Lift_open_door. Init_lift lays out the door views, and Lift_doors eases them toward
 * open or closed on each call.
 */
using System;
using System.Collections.Generic;
using AnimationPlayback;
using App.Options;
using Engine;
using ExtensionMethods;
using PageGallery;
using Scheduling;
using Utilities;


namespace BriroVia
{
    partial class Animations
    {
        public static void Soak(ObjectView shower)
        {
            // Nothing happens unless a flag on the shower object is set.
            if (!shower.Object.Bool(""))
            {
                return;
            }
            foreach (var roomItem in shower.RoomView.GetSubviewList())
            {
                // Only a top-level subview equal to the shower is skipped, which also skips the
                // shower's own descendants.
                if (shower != roomItem)
                {
                    foreach (var child in roomItem.CollectDescendants())
                    {
                        // Descendants that are not ObjectView give null from the cast and are
                        // ignored.
                        var roomObject = child as ObjectView;
                        if (roomObject != null)
                        {
                            if (roomObject.Object.IsType(""))
                            {
                                roomObject.Object.ValueValue("", 100);
                            }
                            if (roomObject.Object.Name.IsEqualToString(""))
                            {
                                roomObject.Object.BoolValue("", false);
                                roomObject.Object.GetObjectOn("").BoolValue("", false);
                            }
                        }
                    }
                }
            }
        }

        public static void Keyboard(ObjectView keyboard)
        {
            var keySound = keyboard.PlaySound();
            // The cast makes the division a float one. A remainder of 0 to 9 gives a volume of
            // 0.25 to 0.7 in steps of 0.05; for example, 4 gives 4/20 + 0.25 = 0.45.
            keySound.Volume = (float)(PlatformHelper.NextRandom() % 10) / 20 + 0.25f;
            // Same scheme with a different scale: a remainder of 6 gives 6/200 + 1 = 1.03.
            keySound.Position = (float)(PlatformHelper.NextRandom() % 10) / 200 + 1;
        }

        public static void Change_monitor(ObjectView view)
        {
            ObjectView parentView;
            // The tapped object is either the one whose state cycles or a control for it, in which
            // case the target is looked up by name in the room.
            if (view.Object.Name.IsEqualToString(""))
            {
                parentView = view;
            }
            else
            {
                parentView = view.RoomView.FindViewByName("");
            }
            if (parentView.Object.State.IsEqualToString(""))
            {
                parentView.Object.State = "";
            }
            else
            {
                // The else-if chain makes at most one assignment per call; a state matching no
                // branch is left unchanged, yet the image is still refreshed below.
                if (parentView.Object.State.IsEqualToString(""))
                {
                    parentView.Object.State = "";
                }
                else if (parentView.Object.State.IsEqualToString(""))
                {
                    parentView.Object.State = "";
                }
                else if (parentView.Object.State.IsEqualToString(""))
                {
                    parentView.Object.State = "";
                }
            }
            parentView.UpdateImage();
        }


        public static void Init_lift(ObjectView view)
        {
            var liftController = DeviceReport.GetCachedObject(view.Object.String(""));
            view.Object.Value("");
            var liftView = view.RoomView.FindViewByName("");
            var doorLeft = view.RoomView.FindViewByName("");
            var doorRight = view.RoomView.FindViewByName("");
            // The doors become subviews of the lift view before being placed. The left door's left
            // edge sits at x 0 and the right door follows it; for example, widths 40 and 40 give
            // centers 20 and 60.
            liftView.AddSubview(doorLeft);
            liftView.AddSubview(doorRight);
            doorLeft.Object.Center = new CocosSharp.CCPoint(doorLeft.Object.Width / 2, doorLeft.Object.Height / 2);
            doorRight.Object.Center = new CocosSharp.CCPoint(doorRight.Object.Width / 2 + doorLeft.Object.Width, doorRight.Object.Height / 2);
            var open = liftController.Bool("");
            if (open)
            {
                var liftFloor = (int)liftController.Value("");
                var floor = DeviceReport.GetInstance().FindRoomByPosition((int)liftController.Value(""), (int)liftController.Value(""));
                // This room counts as floor 0 when its level is the room found at the controller's
                // stored position, otherwise as floor 1. The doors start open only if that matches
                // the controller's floor value.
                var currentFloor = view.RoomView.Level == floor ? 0 : 1;
                if (liftFloor != currentFloor)
                {
                    open = false;
                }
            }
            if (open)
            {
                // Opening shifts each door outward by its own width, so centers 20 and 60 become
                // -20 and 100.
                doorLeft.Object.Center = new CocosSharp.CCPoint(doorLeft.Object.Center.X - doorLeft.Object.Width, doorLeft.Object.Center.Y);
                doorRight.Object.Center = new CocosSharp.CCPoint(doorRight.Object.Center.X + doorRight.Object.Width, doorRight.Object.Center.Y);
            }
            // The logical position is updated after Center so both agree.
            doorLeft.SetLogicalPosition(doorLeft.Object.Center);
            doorRight.SetLogicalPosition(doorRight.Object.Center);
        }


        public static void Call_lift(ObjectView cv)
        {
            var liftController = DeviceReport.GetCachedObject(cv.Object.String(""));
            // A busy flag on the controller makes repeated calls do nothing.
            if (liftController.Bool(""))
            {
                return;
            }
            // When the controller's floor equals the button's value the lift is already here, so
            // flags and state are reset and the lift sound restarts instead of a move.
            if ((int)liftController.Value("") == cv.Object.Value(""))
            {
                liftController.BoolValue("", false);
                liftController.StringValue("", "");
                liftController.BoolValue("", false);
                if (!liftController.Bool(""))
                {
                    cv.RoomView.GetSound("", false);
                    var liftView = cv.RoomView.FindViewByName("");
                    liftView.StopSound();
                    liftView.PlaySound();
                }
                liftController.BoolValue("", true);
            }
            else
            {
                if (liftController.Bool(""))
                {
                    return;
                }
                liftController.BoolValue("", true);
                liftController.BoolValue("", false);
                if (cv.Object.Value("") != 0)
                {
                    liftController.StringValue("", "");
                }
                else
                {
                    liftController.StringValue("", "");
                }
                // The move runs later through DelayedInvoker with a delay of 2, not during this
                // call.
                new DelayedInvoker<DHObject>(Lift_move, liftController, 2);
            }
        }


        public static void Lift_doors(ObjectView v)
        {
            var liftController = DeviceReport.GetCachedObject(v.Object.String(""));
            var move = liftController.Bool("");
            var liftDoors = v.RoomView.FindViewByName("");
            if (move)
            {
                var liftFloor = (int)liftController.Value("");
                var floor = DeviceReport.GetInstance().FindRoomByPosition((int)liftController.Value(""), (int)liftController.Value(""));
                var currentFloor = v.RoomView.Level == floor ? 0 : 1;
                if (liftFloor != currentFloor)
                {
                    move = false;
                }
            }
            var liftDoor = v.RoomView.FindViewByName("");
            var goalPos = 0f;
            if (move)
            {
                // The goals match Init_lift's layout. For width 40, the open goal is -20 and the
                // closed goal is 20.
                goalPos = -liftDoor.Object.Width / 2;
            }
            else
            {
                goalPos = liftDoor.Object.Width / 2;
            }
            var currentPos = liftDoor.Object.Center.X;
            // Each call covers 1/80 of the remaining distance. Steps under 1 are quadrupled so the
            // final stretch does not crawl. For example, from 20 toward -20: -40/80 = -0.5, which
            // becomes -2.
            var speed = (goalPos - currentPos) / 80;
            if (Math.Abs(speed) < 1.0)
            {
                speed *= 4;
            }

            // The non-short-circuit | evaluates both operands. Touches are swallowed while a door
            // still has distance to cover or the doors are meant to be open.
            liftDoors.SetTouchSwallowed(speed != 0 | move);
            // The frame delta is scaled to units of 0.02, so a 0.02 frame applies exactly one step
            // of speed.
            var deltaTime = (float)AnimationPlayer.ComputeFrameDelta() / 0.02f;
            currentPos += speed * deltaTime;
            liftDoor.Object.Center = new CocosSharp.CCPoint(currentPos, liftDoor.Object.Center.Y);
            liftDoor.SetLogicalPosition(liftDoor.Object.Center);

            var otherDoor = liftDoor.RoomView.FindViewByName("");
            if (move)
            {
                // With both widths 40, the second door aims for 100 when open and 60 when closed,
                // mirroring Init_lift.
                goalPos = liftDoor.Object.Width + 1.5f * otherDoor.Object.Width;
            }
            else
            {
                goalPos = liftDoor.Object.Width + otherDoor.Object.Width / 2;
            }
            currentPos = otherDoor.Object.Center.X;
            speed = (goalPos - currentPos) / 80;
            if (Math.Abs(speed) < 1.0)
            {
                speed *= 4;
            }
            deltaTime = (float)AnimationPlayer.ComputeFrameDelta() / 0.02f;
            currentPos += speed * deltaTime;
            otherDoor.Object.Center = new CocosSharp.CCPoint(currentPos, otherDoor.Object.Center.Y);
            otherDoor.SetLogicalPosition(otherDoor.Object.Center);
        }


        public static void Lift_change_floor(ObjectView button)
        {
            var liftController = DeviceReport.GetCachedObject(button.Object.String(""));
            if (liftController.Bool(""))
            {
                return;
            }
            liftController.BoolValue("", true);
            liftController.BoolValue("", false);
            if (button.Object.Value("") == 1)
            {
                liftController.StringValue("", "");
            }
            else
            {
                liftController.StringValue("", "");
            }
            // The controller records whether the touch came from the local player, for use when
            // the move runs.
            liftController.BoolValue("", button.MPCisLocalTouch);
            // This delay of 4 is longer than the 2 that Call_lift uses.
            new DelayedInvoker<DHObject>(Lift_move, liftController, 4);
            var liftView = button.RoomView.FindViewByName("");
            liftView.StopSound();
            liftView.PlaySound();
        }


        public static void Lift_move(DHObject liftController)
        {
            // A flag that is cleared cancels a move that was scheduled earlier.
            if (!liftController.Bool(""))
            {
                return;
            }
            liftController.BoolValue("", true);
            var room = DeviceReport.GetInstance();
            var firstDoors = room.FindRoomByPosition((int)liftController.Value(""), (int)liftController.Value(""));
            var secondDoors = room.FindRoomByPosition((int)liftController.Value(""), (int)liftController.Value(""));
            var value = (int)liftController.Value("");
            // The floor value selects the source room, then is flipped with 1 - value. For
            // example, 0 takes firstDoors as the source, stores 1 and targets secondDoors. The
            // flip only alternates for 0 and 1.
            var doors = value == 0 ? firstDoors : secondDoors;
            value = 1 - value;
            liftController.ValueValue("", value);
            var target = value == 0 ? firstDoors : secondDoors;
            var liftShaft = liftController.Room.FindObjectByName("");
            // The shaft bounds come from its center plus or minus half its size. A center x of 100
            // with width 60 spans x 70 to 130.
            var left = liftShaft.Center.X - liftShaft.Width / 2;
            var right = liftShaft.Center.X + liftShaft.Width / 2;
            var bottom = liftShaft.Center.Y + liftShaft.Height / 2;
            // A copy is enumerated, so the loop is unaffected if moving objects changes
            // doors.Objects.
            foreach (var roomObject in new List<DHObject>(doors.Objects))
            {
                // Only movable objects with Depth at most the shaft's bottom and a center inside
                // the shaft's x range, inclusive, are carried to the target room.
                if (roomObject.Movable && roomObject.Depth <= bottom && roomObject.Center.X >= left && roomObject.Center.X <= right)
                {
                    doors.RestoreHeldObjects(roomObject, target);
                }
            }
            // A viewer already on the target room gets a layout refresh so the arriving objects
            // show.
            if (DeviceReport.GetCurrentConfig().LoadedView.Level == target)
            {
                DeviceReport.GetCurrentConfig().LoadedView.MarkLayoutDirty();
                PageGalleryView.Current.MarkLayoutPending();
            }
            // A viewer on the source room is switched to the target page and so rides along with
            // the lift.
            if (DeviceReport.GetCurrentConfig().LoadedView.Level == doors)
            {
                ObjectActions.GetInstance();
                DeviceReport.GetCurrentConfig().SwitchToPage(target, 0, false);
            }
            liftController.BoolValue("", false);
            // The doors open after a delay of 2 through Lift_open_door.
            new DelayedInvoker<DHObject>(Lift_open_door, liftController, 2);
        }


        public static void Lift_open_door(DHObject liftController)
        {
            // The controller's state is updated before the view lookup, so it changes even when
            // the current page has no lift view.
            liftController.BoolValue("", true);
            liftController.StringValue("", "");
            liftController.BoolValue("", false);
            DeviceReport.GetCurrentConfig().LoadedView.GetSound("", false);
            var liftView = DeviceReport.GetCurrentConfig().LoadedView.FindViewByName("");
            // If the loaded page has no lift view, the sound is skipped.
            if (liftView == null)
            {
                return;
            }
            liftView.StopSound();
            liftView.PlaySound();
        }
    }
}
