/*
 * Static interaction handlers decide whether one object view may act on another and, when they
 * accept, move, reparent, animate, sound or remove views. Each returns false to reject, after
 * checks on flags read through resource-keyed Bool lookups, sizes, touch state and positions
 * converted into a shared coordinate space, and returns true once its effects are applied.
 * Serve_egg reuses Hold_on_plate for one egg type, and Break_egg_place stops the egg's motion
 * before handing off to Break_egg.
 */
using System;
using AnimationPlayback;
using CocosSharp;
using Collections2;
using ExtensionMethods;
using Resources;
using Utilities;

namespace BriroVia
{
    partial class Interactions
    {

        #region add water to cup

        /// <summary>
        /// Accepts only when the tap's flag is set and the cup's State is empty. The tap must also
        /// lie horizontally between one sixteenth and three quarters of the cup's width. For a cup
        /// 64 wide, X from 4 to 48 is accepted and starts the fill animation.
        /// </summary>
        public static bool Fillcup(ObjectView subject, ObjectView sinktap)
        {
            if (!sinktap.Object.Bool(ResourceDecoder.ReadResourceString(12150))) { return false; }
            if (!MyExtensions.IsEqualToString(subject.Object.State, ""))
            {
                return false;
            }
            CCPoint tapPoint = sinktap.GetLogicalPosition();
            // The tap position is converted into the cup's own space, so X is measured from the
            // cup's origin rather than from the shared parent.
            CCPoint direction = sinktap.GetParentNode().ConvertPointBetween(tapPoint, subject);
            if (direction.X < subject.Object.Width / 16) { return false; }
            if (direction.X > 3 * subject.Object.Width/4) { return false; }
            Animations.Ic_slurpee_fillFrom(subject, sinktap);
            return true;
        }
        #endregion

        #region bin test

        /// <summary>
        /// Passes when Object carries the flag and every object held by subject carries it too. If
        /// subject holds nothing, only Object's flag decides.
        /// </summary>
        public static bool Bin_test(DHObject Object, DHObject subject)
        {
            if (!Object.Bool(ResourceDecoder.ReadResourceString(5866)))
            {
                return false;
            }
            foreach (DHObject DH_Object in subject.AllHeldObjects())
            {
                if (DH_Object.Bool(ResourceDecoder.ReadResourceString(5866)))
                {
                    continue;
                }
                return false;
                
            }
            return true;
        }
        #endregion

        #region place in bin

        /// <summary>
        /// Applies the same flag test to the dragged object and everything it holds. It then
        /// detaches the object from the animation player, centres it on the bin one depth below it,
        /// shrinks wide objects, plays the bin's sound, and after 0.25 seconds resets or destroys
        /// it.
        /// </summary>
        public static bool Bin(ObjectView Object, ObjectView bin)
        {
            if (!Object.Object.Bool(ResourceDecoder.ReadResourceString(5866)))
            {
                return false;
            }

            foreach (DHObject DH_Object in Object.Object.AllHeldObjects())
            {
                if (DH_Object.Bool(ResourceDecoder.ReadResourceString(5866)))
                {
                    continue;
                }
                return false;
            }

            AnimationPlayer.Instance.RemoveView(Object);

            Object.Object.Center = bin.GetLogicalPosition();
            Object.Object.Depth = bin.Object.Depth - 1;

            // Only objects wider than 50 are scaled, by 50 divided by their width.
            if (Object.Object.Width > 50)
            {
                float scale = 50 / Object.Object.Width;
                Object.ApplyUniformScale(scale);
            }
            bin.PlaySound();

            // The setting is read on every drop, so a change takes effect on the next one.
            bool resetAllowed = PlatformHelper.GetBoolSetting(ResourceDecoder.ReadResourceString(6482));

            // Reset happens only when the object lacks the second flag and the setting allows it.
            // Every other case destroys the view.
            if (!Object.Object.Bool(ResourceDecoder.ReadResourceString(28486)) && resetAllowed)
            {
                Object.ScheduleOnce(Object.Reset, 0.25f);
            }
            else
            {
                Object.ScheduleOnce(Object.Destroy, 0.25f);
            }
            return true;

        }
        #endregion

        #region ignite

        /// <summary>
        /// The drop sound plays before any check. The stove is chosen by the subject's name, and
        /// one named object returns early without touching it. Otherwise the stove animation runs
        /// exactly when the stove's flag and the object's type test disagree. Every path returns
        /// true.
        /// </summary>
        public static bool Ignite(ObjectView Object, ObjectView subject)
        {
            Object.PlayDropSound();

            ObjectView stove;
            if (MyExtensions.IsEqualToString(subject.Object.Name, ResourceDecoder.ReadResourceString(28520)))
            {
                stove = Object.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(28554));
            }
            else
            {
                stove = Object.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(28570));
            }

            if (MyExtensions.IsEqualToString(Object.Object.Name, ResourceDecoder.ReadResourceString(28586)))
            {
                return true;
            }

            if (stove.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
            {
                if (!Object.Object.IsType(ResourceDecoder.ReadResourceString(28596)))
                {
                    Animations.Stove(stove);
                }
            }
            else if (Object.Object.IsType(ResourceDecoder.ReadResourceString(28596)))
            {
                Animations.Stove(stove);
            }
            return true;
        }
        #endregion

        #region Hold_on_plate
        /// <summary>
        /// Rejects when the plate is not touchable, is in the tested position state, or already
        /// holds more than 8 objects in its slot. It also rejects a flagged thing, a thing taller
        /// or wider than 100, or one whose room Y exceeds the plate's. On acceptance the thing is
        /// reparented, clamped inside the plate's width and set near its top edge.
        /// </summary>
        public static bool Hold_on_plate(ObjectView thing, ObjectView plateView)
        {
            if (!plateView.IsTouchEnabled())
            {
                return false;
            }
            if (MyExtensions.IsEqualToString(plateView.Object.Position_state, ResourceDecoder.ReadResourceString(28616)))
            {
                return false;
            }
            if (thing.Object.Bool(ResourceDecoder.ReadResourceString(5700)))
            {
                return false;
            }
            if (thing.Object.Height > 100){return false;}
            if (thing.Object.Width > 100){return false;}
            // A count of exactly 8 still passes, so the slot can end up holding 9 objects.
            if (((ObjectList)(object)plateView.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(28630))).Count > 8)
            {
                return false;
            }

            // Both positions are converted into the room view's space so the Y comparison below
            // uses one coordinate system.
            CCPoint plateLMComp = plateView.RoomView.ConvertPointTo(plateView.GetLogicalPosition(), plateView.GetParentNode());
            CCPoint objectLMComp = plateView.RoomView.ConvertPointTo(thing.GetLogicalPosition(), thing.GetParentNode());
            if (plateLMComp.Y < objectLMComp.Y)
            {
                return false;
            }

            plateView.Hold(thing, ResourceDecoder.ReadResourceString(28630));
            thing.Object.Position_state = "";

            thing.UpdateImage();

            // Together with the next check, this clamps the centre so the thing stays within 0 to
            // the plate width. For plate width 120, thing width 40 and centre X 110, the right
            // edge 130 is too far, so X becomes 100. The Y of 0 is replaced further down.
            if (thing.Object.Center.X + thing.Object.Width / 2 > plateView.Object.Width)
            {
                thing.Object.Center = new CCPoint(plateView.Object.Width - thing.Object.Width/2, 0);
            }

            if (thing.Object.Center.X < thing.Object.Width / 2)
            {
                thing.Object.Center = new CCPoint(thing.Object.Width / 2, 0);
            }

            // Leaves the thing's top 8 units below the plate's height: plate height 60 and thing
            // height 20 give a centre Y of 42.
            thing.Object.Center = new CCPoint(thing.Object.Center.X, plateView.Object.Height - thing.Object.Height / 2 - 8);

            // Things of this type are rotated, switched to another state and passed to
            // Holders.Fork. Their Y is then reset to the plate height minus 15, overriding the
            // value just set.
            if (thing.Object.IsType(ResourceDecoder.ReadResourceString(27922)))
            {
                thing.SetRotationDegrees(-90);
                thing.Object.State = ResourceDecoder.ReadResourceString(20130);

                thing.UpdateImage();
                Holders.Fork(thing);
                thing.Object.Center = new CCPoint(thing.Object.Center.X, plateView.Object.Height - 15);
            }

            thing.UpdatePosition();
            thing.PlayDropSound();

            return true;
        }
        #endregion

        #region Serve_egg
        /// <summary>
        /// Rejects unless the pan holds a subview and the plate has the right type, is touchable,
        /// is not in the tested position state and holds nothing under its type key. The pan must
        /// move no faster than 200 with non-negative Vector_y. The plate must also not sit lower
        /// than the egg, and the egg must intersect it.
        /// </summary>
        public static bool Serve_egg(ObjectView plate, ObjectView pan)
        {
            if (pan.GetSubviewList().Count == 0) { return false; }

            if (!plate.Object.IsType(ResourceDecoder.ReadResourceString(27972)))
            {
                return false;
            }
            if (MyExtensions.IsEqualToString(plate.Object.Position_state, ResourceDecoder.ReadResourceString(28616)))
            {
                return false;
            }

            // Holding may be null, and the key may map to something other than an ObjectList; both
            // count as empty.
            object platesHeld = null;
            if (plate.Object.Holding != null)
            {
                platesHeld = plate.Object.Holding[ResourceDecoder.ReadResourceString(27972)];
            }
            if (platesHeld is ObjectList && ((ObjectList)platesHeld).Count > 0)
            {
                return false;
            }

            if (!plate.IsTouchEnabled())
            {
                return false;
            }
            if (pan.Object.MovingSpeed() > 200)
            {
                return false;
            }
            if (pan.Object.Vector_y < 0)
            {
                return false;
            }

            // Only the pan's first subview is considered the egg.
            ObjectView egg = (ObjectView)pan.GetSubviewList()[0];

            if (plate.GetParentNode().ConvertPointBetween(plate.GetLogicalPosition(), plate.RoomView).Y < egg.GetParentNode().ConvertPointBetween(egg.GetLogicalPosition(), plate.RoomView).Y)
            {
                return false;
            }
            if (!egg.IntersectsWith(plate))
            {
                return false;
            }

            // This egg type takes the general plate path, and its scale returns to 1 only if that
            // path accepts it.
            if (egg.Object.IsType(ResourceDecoder.ReadResourceString(28648)))
            {
                bool held = Hold_on_plate(egg, plate);
                if (held)
                {
                    egg.ApplyUniformScale(1);
                }
                return held;
            }

            // STRING stays null unless the egg slot is missing or empty, so a plate that already
            // holds an egg rejects another.
            string STRING = null;

            object eggsHeld = null;
            if (plate.Object.Holding != null)
            {
                eggsHeld = plate.Object.Holding.ValueForKey(ResourceDecoder.ReadResourceString(28666));
            }
            if (eggsHeld == null || (eggsHeld is ObjectList && ((ObjectList)eggsHeld).Count == 0))
            {
                STRING = ResourceDecoder.ReadResourceString(28666);
            }
            if (STRING == null)
            {
                return false;
            }

            // The egg's position is taken in the plate's space before Drop and Hold change its
            // parent. It is applied again after Center is set.
            CCPoint eggPosition = plate.ConvertPointTo(egg.GetLogicalPosition(), egg.GetParentNode());
            pan.Drop(egg);
            plate.Hold(egg, STRING);
            egg.StopPositionAction();
            egg.Object.Center = new CCPoint(plate.Object.Width / 2, plate.Object.Height / 2);
            egg.SetLogicalPosition(eggPosition);
            egg.UpdatePosition();

            // Any holder of the tested type on the plate is marked as needing a fetcher update.
            if (plate.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042)) != null)
            {
                plate.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042)).NeedsFetcherUpdate = true;
            }
            plate.RoomView.GetSound(ResourceDecoder.ReadResourceString(28684), false);

            // The pan's string value is changed and its looping background sound stopped once the
            // egg leaves it.
            pan.Object.StringValue(ResourceDecoder.ReadResourceString(13826), ResourceDecoder.ReadResourceString(19674));
            pan.StopBackgroundSound();

            return true;
        }

        /// <summary>
        /// Reparents with no checks, clears Position_state and refreshes the image; it returns true
        /// in every case.
        /// </summary>
        public static bool Hold_in_pan(ObjectView food, ObjectView pan)
        {

            pan.Hold(food, ResourceDecoder.ReadResourceString(28706));
            food.Object.Position_state = "";

            food.UpdateImage();

            return true;
        }

        #endregion

        /// <summary>
        /// The egg's motion stops before Break_egg runs, with the arguments passed pan first.
        /// </summary>
        public static bool Break_egg_place(ObjectView egg, ObjectView pan)
        {

            egg.Object.StopMoving();
            return Break_egg(pan, egg);
        }
    }

    
}
