/*
 * Handles drag-and-drop interactions in a hospital scene. Each handler takes the dragged object's
 * view and a target view, checks whether the drop or hover applies, and if it does, attaches the
 * item to the target with Hold and updates its state, image, position or sound; returning false
 * means the interaction did not happen. Hover and drop share the person's "interaction_drop_on"
 * flag: the bed hover sets it, hover-stop clears it, and the hospital bed drop handlers accept a
 * person only while it is set. Methods ending in _test take bare DHObject models and only decide
 * whether the matching placement is allowed. Progress such as "inject_value" lives in the object's
 * value store, so it carries over between repeated calls.
 */
using ExtensionMethods;
using System;

using CocosSharp;
using System.Numerics;

using App.Options;
using BoxingTypes;
using Collections2;
using DictionaryTypes;
using Resources;
using Scene;
using Scheduling;
using Utilities;

namespace BriroVia
{
    partial class Interactions
    {
        #region Interactions

        #region Person interactions
        /// <summary>
        /// Converts the person's position from its parent node's space into the bed's space, then
        /// tests that point against the bed's content rect.
        /// </summary>
        public static bool Hospital_room_bed_hover(ObjectView person, ObjectView bed)
        {
            // A person that is already held never counts as hovering.
            if (person.Object.Held) { return false; }

            var v = bed.ConvertPointTo(person.GetLogicalPosition(), person.GetParentNode());

            if (!CGRect.ContainsPoint(bed.GetContentRect(), v)) { return false; }

            //propogateing back bool value
            person.Object.BoolValue("interaction_drop_on", true);

            // A "boy" person gets no hover animation, but the flag is still set and true is still
            // returned.
            if (!person.Object.PersonType.IsEqualToString("boy"))
            {
                SceneNode.RunAnimation(0.3, new BedHoverState { View = person }.Run);
            }

            return true;
        }

        /// <summary>
        /// Clears the hover flag, so Put_in_hospital_bed and Put_in_hospital_room_bed then refuse
        /// this person; a person still moving is scaled to 1.1.
        /// </summary>
        public static void Hospital_room_bed_hover_stop (ObjectView person)
        {
            if (person.Object.Moving)
            {
                person.ApplyUniformScale(1.1f);
            }

            person.Object.BoolValue("interaction_drop_on", false);
        }

        /// <summary>
        /// Accepts the mask when its position, in the person's coordinates, is within 40
        /// horizontally and 20 vertically of the middle of the person's "mask" rect. For example,
        /// with a middle of (60,100), a mask at (95,115) fits and one at (101,100) does not.
        /// </summary>
        public static bool Mask(ObjectView person, ObjectView mask)
        {
            if (person.Object.PersonType.IsEqualToString("boy")) { return false; }
            if (person.Object.IsType("left_adult_1")) { return false; }
            var v = person.ConvertPointTo(mask.GetLogicalPosition(), mask.GetParentNode());

            var v2 = person.Object.GetRectFor("mask").GetRect();


            if (Math.Abs(CGRect.GetMidY(v2) - v.Y) > 20)
            {
                return false;
            }
            if (Math.Abs(CGRect.GetMidX(v2) - v.X) > 40)
            {
                return false;
            }

            // Position_state is cleared before Hold so the image update uses the empty state, and
            // cleared again after Hold before the position update.
            mask.Object.Position_state = "";
            mask.UpdateImage();

            person.Hold(mask, "mask");

            mask.Object.Position_state = "";
            mask.UpdatePosition();

            return true;
        }

        /// <summary>
        /// Uses a fixed window rather than a named rect: x must be within 10 of half the person's
        /// width, and y must be between 20 and 90 inclusive. For example, a width of 100 accepts x
        /// from 40 to 60.
        /// </summary>
        public static bool Oxygen_mask(ObjectView person, ObjectView mask)
        {
            var v = person.ConvertPointTo(mask.GetLogicalPosition(), mask.GetParentNode());

            if (v.X < person.Object.Width / 2 - 10) { return false; }
            if (v.X > person.Object.Width / 2 + 10) { return false; }
            if (v.Y > 90)
            {
                return false;
            }
            if (v.Y < 20)
            {
                return false;
            }

            // Unlike Mask, this holds first and then clears the state and refreshes the image and
            // position.
            person.Hold(mask, "mask");
            mask.Object.Position_state = "";
            mask.UpdateImage();
            mask.UpdatePosition();

            return true;
        }

        #endregion


        /// <summary>
        /// Accepts every drop and puts the file in the bed's "file" slot.
        /// </summary>
        public static bool Put_file_on_bed(ObjectView file, ObjectView bed)
        {
            bed.Hold(file, "file");

            file.PlayDropSound();

            return true;
        }

        /// <summary>
        /// Only succeeds when the hover handler has set the flag. Any current occupant of the
        /// "BABY" slot is dropped and moved 50 to the right before the new person is held.
        /// </summary>
        public static bool Put_in_hospital_bed(ObjectView person, ObjectView bed)
        {

            if (person.Object.Bool("interaction_drop_on"))
            {
                DHObject obj = ((ObjectList)bed.Object.GetObjectsOn("BABY"))[0] as DHObject;
                if (obj != null)
                {
                    ObjectView o = bed.FindObjectView(obj);
                    bed.Drop(o);
                    o.Object.Center = new CCPoint(o.Object.Center.X + 50, o.Object.Center.Y);
                }

                bed.Hold(person, "BABY");

                // bed_y is 45 plus NextRandom() modulo 20; for example, a random value of 107
                // gives 7 + 45 = 52.
                bed.Object.ValueValue("bed_y", PlatformHelper.NextRandom() % 20 + 45);
                return true;

            }
            return false;


        }

        /// <summary>
        /// Follows the same steps as Put_in_hospital_bed: flag check, moving out the current
        /// occupant, holding the person, then a random bed_y.
        /// </summary>
        public static bool Put_in_hospital_room_bed(ObjectView person, ObjectView bed)
        {
            if (person.Object.Bool("interaction_drop_on"))
            {

                DHObject obj = ((ObjectList)bed.Object.GetObjectsOn("BABY"))[0] as DHObject;
                if (obj != null)
                {
                    ObjectView o = bed.FindObjectView(obj);
                    bed.Drop(o);
                    o.Object.Center = new CCPoint(o.Object.Center.X + 50, o.Object.Center.Y);
                }

                bed.Hold(person, "BABY");

                bed.Object.ValueValue("bed_y", PlatformHelper.NextRandom() % 20 + 45);
                return true;

            }
            return false;
        }

        public static bool Hold_patient_file(ObjectView file, ObjectView holder)
        {
            //only place clipboard if holder has empty hand
            if (holder.Object.GetObjectOn("clipboard") != null) { return false; }

            // The file goes into the "clipboard" slot, which the check above needs to be empty.
            holder.Hold(file, "clipboard");
            file.PlayDropSound();

            return true;
        }

        /// <summary>
        /// Stamps only paper whose Position_state is empty, and only when the stamp's Vector_y is
        /// at least 5; the paper's State then becomes "stamped".
        /// </summary>
        public static bool Stamp_prescription(ObjectView paper, ObjectView stamp)
        {
            if (!paper.Object.Position_state.IsEqualToString(""))
            {
                return false;
            }

            if (stamp.Object.Vector_y < 5) { return false; }
            stamp.RoomView.GetSound("stamped", true);

            paper.Object.State = "stamped";
            paper.UpdateImage();

            return true;
        }

        /// <summary>
        /// Works as a fill counter: each call with the syringe moving under speed 100, and with its
        /// tip (0, syringe height in syringe space) over a non-transparent pixel of the person,
        /// adds one to "inject_value". Moving too fast or leaving the person resets it to 0. Once
        /// 50 is stored, the next call computes 51, sets "injected" and stores nothing more. Any
        /// non-empty State, "injected" included, makes later calls return false.
        /// </summary>
        public static bool Inject(ObjectView person, ObjectView syringe)
        {
            if (!syringe.Object.State.IsEqualToString("")) { return false; }

            var v = person.ConvertPointTo(new CCPoint(0, syringe.Object.Height), syringe);
            if (syringe.Object.MovingSpeed() >= 100 || person.IsTransparentAtXAndY((int)v.X, (int)v.Y))
            {
                syringe.Object.ValueValue("inject_value", 0);
                return false;
            }

            int value = (int)syringe.Object.Value("inject_value") + 1;
            if (value > 50)
            {
                syringe.Object.State = "injected";
                syringe.UpdateImage();
            }
            else
            {
                syringe.Object.ValueValue("inject_value", value);
            }

            return true;
        }

        /// <summary>
        /// Puts the item in the target's "file" slot and sets its center Y to half the target's
        /// height.
        /// </summary>
        public static bool Hold_balloon(ObjectView file, ObjectView bed)
        {
            bed.Hold(file, "file");
            file.Object.Center = new CCPoint(file.Object.Center.X, bed.Object.Height / 2);

            return true;
        }

        /// <summary>
        /// Only a "boy" person can go in the crib, and only when its position lies inside the bed's
        /// display rect converted into room coordinates.
        /// </summary>
        public static bool Put_baby_in_crib(ObjectView person, ObjectView bed)
        {

            //if it's a tiny person and over the bed


            if (person.Object.PersonType.IsEqualToString("boy"))
            {
                CGRect bedRect = bed.RoomView.ConvertRectFrom(bed.GetDisplayRect(), bed.GetParentNode());

                if (!CGRect.ContainsPoint(bedRect, person.GetLogicalPosition())) { return false; }

                DHObject obj = ((ObjectList)bed.Object.GetObjectsOn("BABY"))[0] as DHObject;
                if (obj != null)
                {
                    ObjectView o = bed.FindObjectView(obj);
                    // The current occupant's Position_state is cleared before it is dropped and
                    // moved 50 to the right.
                    o.Object.Position_state = "";
                    bed.Drop(o);
                    o.Object.Center = new CCPoint(o.Object.Center.X + 50, o.Object.Center.Y);
                }

                bed.Hold(person, "BABY");

                // The new occupant is shown in its "hold" state.
                person.Object.Position_state = "hold";
                person.UpdateImage();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only saline or tube items can be hung. The hook keeps both kinds in its "saline" slot,
        /// and any item of the same kind already there is taken off first, while an item of the
        /// other kind stays.
        /// </summary>
        public static bool Hang_on_hook(ObjectView Object, ObjectView hook)
        {
            if (!Object.Object.IsType("saline") && !Object.Object.IsType("tube")) { return false; }

            var items = hook.Object.GetObjectsOn("saline") as ObjectList;
            if (items != null && items.Count > 0)
            {
                foreach (var item in new ObjectList(new ValueBoxer[] { items }))
                {
                    if (!(item is DHObject)) { continue; }
                    DHObject obj = item as DHObject;

                    bool sameTube = obj.IsType("tube") && Object.Object.IsType("tube");
                    bool sameSaline = obj.IsType("saline") && Object.Object.IsType("saline");
                    if (!sameTube && !sameSaline) { continue; }

                    ObjectView o = hook.FindObjectView(obj);
                    // The removed item's position is converted into room coordinates before Drop,
                    // then PlaceAtMinz places it at that position with 0.
                    o.SetLogicalPosition(o.RoomView.ConvertPointTo(o.GetLogicalPosition(), o.GetParentNode()));

                    hook.Drop(o);

                    o.Object.PlaceAtMinz(o.GetLogicalPosition(), 0);
                    o.UpdatePosition();
                }
            }

            hook.Hold(Object, "saline");

            hook.RoomView.GetSound("baby_tube", false);

            return true;
        }

        /// <summary>
        /// Refuses only "tray_empty"; every other item may go on the tray.
        /// </summary>
        public static bool Hospital_bed_tray_place_test(DHObject item, DHObject bag)
        {
            if (item.IsType("tray_empty")) { return false; }
            return true;
        }

        /// <summary>
        /// Clears Vector_x, holds the item in the "snack" slot, and sets its center Y to 35 minus
        /// half its height plus its own "tray_offset". For example, a height of 40 and an offset of
        /// 5 give -20 + 35 + 5 = 20.
        /// </summary>
        public static bool Hospital_bed_tray_place(ObjectView item, ObjectView bag)
        {
            item.Object.Vector_x = 0f;
            bag.Hold(item, "snack");

            item.Object.Position_state = "";

            item.UpdateImage();
            item.PlayDropSound();
            item.Object.Center = new CCPoint(item.Object.Center.X, -item.Object.Height / 2 + 35 + item.Object.Value("tray_offset"));
            item.UpdatePosition();

            return true;
        }

        /// <summary>
        /// Accepts only fruit whose Name equals the basket's "test_fruit" string.
        /// </summary>
        public static bool Hospital_place_in_basket_test(DHObject fruit, DHObject basket)
        {
            if (fruit.Name.IsEqualToString((string)basket.String("test_fruit")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Repeats the name check, then puts the fruit at the basket's center X and at its Y minus
        /// half the basket's height, one depth below the basket.
        /// </summary>
        public static bool Hospital_place_in_basket(ObjectView fruit, ObjectView basket)
        {
            if (fruit.Object.Name.IsEqualToString((string)basket.Object.String("test_fruit")))
            {
                fruit.Object.Center = new CCPoint(basket.GetLogicalPosition().X, basket.GetLogicalPosition().Y - basket.Object.Height / 2);
                fruit.Object.Depth = basket.Object.Depth - 1;
            }
            else
            {
                return false;
            }
            fruit.ApplyUniformScale(.85f);

            fruit.PlayDropSound();
            // The fruit view is destroyed by a DelayedInvoker set to .25, after the scale and the
            // drop sound.
            new DelayedInvoker<ObjectView>(fruit.Destroy, .25f);

            return true;
        }

        public static bool Hold_coffee_vend_cup(ObjectView cup, ObjectView vend)
        {
            // Besides "paper_cup", one more cup type, read from resource string 24160, is
            // accepted, and only while the "coffee" slot is empty.
            string shiftedCupType = ResourceDecoder.ReadResourceString(24160);
            if (!cup.Object.IsType("paper_cup") && !cup.Object.IsType(shiftedCupType))
            {
                return false;
            }
            if (vend.Object.GetObjectOn("coffee") != null)
            {
                return false;
            }
            vend.Hold(cup, "coffee");
            if (cup.Object.IsType(shiftedCupType))
            {
                // Only the second cup type is moved +4 on Y, and its view's logical position is
                // set to match.
                cup.Object.Center = new CCPoint(cup.Object.Center.X, cup.Object.Center.Y + 4f);
                cup.SetLogicalPosition(cup.Object.Center);
            }
            cup.PlayDropSound();

            return true;
        }

        //reset trays by putting them back on their spot on the holder
        public static bool Return_tray(ObjectView tray, ObjectView holder)
        {
            // Only "tray" items are taken; after Hold, the model center is set from the view's
            // logical position.
            if (tray.Object.IsType("tray"))
            {
                holder.Hold(tray, "tray");
                tray.PlayDropSound();
                tray.Object.Center = tray.GetLogicalPosition();
                return true;
            }
            return false;
        }

        public static bool Sit_in_ride_test(DHObject person, DHObject surface)
        {
            // Finds the ride through the surface's "director_person" string. If the ride has an
            // "interaction_done" dictionary, the entry for the person's PersonType decides, so
            // {"boy": false} turns away a boy; without that dictionary, sitting is allowed.
            DHObject ride = DeviceReport.GetCachedObject(surface.String("director_person"));
            bool canSit = true;
            var seating = ride.ObjectValue("interaction_done") as PlistDictionary;
            if (seating != null)
            {
                canSit = ExtensionMethods.MyExtensions.BoolValue(seating.ObjectForKey(person.PersonType));
            }
            return canSit;
        }

        #endregion

    }
}
