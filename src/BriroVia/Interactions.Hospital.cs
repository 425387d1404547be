/*
 * Holds static drop handlers for hospital props. Each takes the dragged view and the target view
 * and returns whether the drop is accepted. An accepted drop usually calls Hold on the receiving
 * view with a named slot, then sets the item's Center in that view's coordinates, refreshes its
 * image and position, and plays a sound. Some handlers also start timed animations or delayed
 * destruction. Stethoscope and Hospital_bed_hover each have a matching *_stop method that undoes
 * their effect.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using Scheduling;
using Utilities;

namespace BriroVia
{
    partial class Interactions
    {
        /// <summary>
        /// All rejection checks run before anything is changed, so a false result leaves both views
        /// untouched. The last check converts the item's position into bag coordinates and refuses
        /// drops above half the bag's height.
        /// </summary>
        public static bool Fs_put_in_bag(ObjectView item, ObjectView bag)
        {
            var subject = (ObjectView)bag;
            if (!item.Object.IsType(ResourceDecoder.ReadResourceString(13504)) &&
                !item.Object.IsType(ResourceDecoder.ReadResourceString(27568)))
            {
                return false;
            }
            if (item.Object.Bool(ResourceDecoder.ReadResourceString(10802)))
            {
                return false;
            }
            if (subject.Object.Held && subject.Object.Held_by.IsType(ResourceDecoder.ReadResourceString(16394)))
            {
                return false;
            }
            var pos = item.GetLogicalPosition();
            if (item.GetParentNode().ConvertPointBetween(pos, subject).Y > subject.Object.Height / 2)
            {
                return false;
            }
            subject.Hold(item, "bag");
            // The X clamps below use unequal margins. With bag width 100 and item width 20, a
            // Center.X of 95 gives 95+10 > 95, so it moves to 100-10-5 = 85. A Center.X of 8 is
            // below 10+5, so it moves to 20.
            item.ApplyUniformScale(0.8f);
            if (item.Object.Center.X + item.Object.Width / 2 > subject.Object.Width - 5)
            {
                item.Object.Center = new CCPoint(subject.Object.Width - item.Object.Width / 2 - 5, 0);
            }
            if (item.Object.Center.X < item.Object.Width / 2 + 5)
            {
                item.Object.Center = new CCPoint(item.Object.Width / 2 + 10, 0);
            }
            item.RoomView.GetSound(ResourceDecoder.ReadResourceString(27682), false);
            // Puts the item's upper edge near 25, plus a small random offset. For a height of 40,
            // Y becomes 5 plus the offset.
            item.Object.Center = new CCPoint(item.Object.Center.X, 25 - item.Object.Height / 2 + PlatformHelper.NextRandom() % 6);
            // Tall items would sink too far. For a height of 90, Y is about -20, so the bottom
            // edge is about -65, which is below -15. Y is then recomputed from the displayed
            // height instead.
            if (item.Object.Center.Y - item.Object.Height / 2 < -15)
            {
                item.Object.Center = new CCPoint(item.Object.Center.X, item.GetDisplayRect().Size.Height / 2 - 12 + PlatformHelper.NextRandom() % 6);
            }
            if (item.Object.Height > 100)
            {
                item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Center.Y - 15f);
            }
            if (item.Object.Height < 20)
            {
                item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Center.Y - 5f);
            }
            item.UpdatePosition();

            // A full bag starts a 1.5 s shake animation that ends with a drop, but only if it is
            // held by the checked type and not moving. Full means the count on "bag" reached
            // max_capacity. Touch is disabled first so the bag cannot be grabbed mid-animation.
            if ((subject.Object.GetObjectsOn("bag") as Collections2.ObjectList).Count >= subject.Object.Value("max_capacity") &&
                !subject.Object.Moving &&
                subject.Object.Held &&
                subject.Object.Held_by.IsType(ResourceDecoder.ReadResourceString(5042)))
            {
                var holder = new FloatingLabel();
                holder.view = subject;
                var state = new DropContext();
                state.label = holder;
                subject.SetTouchEnabled(false);
                state.target = subject.RoomView.FindViewForObject(subject.Object.Held_by);
                SceneNode.RunAnimationCore(1.5, 0, Easing.EaseType.Shake, holder.RaiseAboveTarget, state.PlaceAndDrop);
            }
            return true;
        }

        /// <summary>
        /// Accepts unconditionally. The money view is destroyed before the dispense animation runs
        /// on the gumball machine.
        /// </summary>
        public static bool Gumball(ObjectView money, ObjectView gumball)
        {
            money.Destroy();
            Animations.Ps_gumball_dispense(gumball);
            return true;
        }

        public static bool Fs_put_in_bucket(ObjectView flower, ObjectView bucket) 
        {           

            if (flower.Object.IsType("flower"))
            {
                // A count above 2 is rejected, so the bucket takes at most three flowers.
                if (((Collections2.ObjectList)bucket.Object.Holding.Get("bucket")).Count > 2)
                {
                    return false;
                }

                bucket.Hold(flower, "bucket");

                flower.Object.StopMoving();
                // Clearing Position_state before UpdateImage makes the flower drop whatever state
                // image it had while dragged.
                flower.Object.Position_state = "";
                flower.UpdateImage();
                flower.UpdatePosition();
                bucket.PlaySound();
                flower.layoutController.SetLayerIndex(1);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty bag to the dispenser. The vertical distance must be within the
        /// dispenser's click_tolerance, and the horizontal distance within a third of the bag's
        /// width. For a 60-wide bag that is 20.
        /// </summary>
        public static bool Fs_put_bag_back(ObjectView bag, ObjectView dispenser)
        {
            var subject = (ObjectView)bag;
            var holder = (ObjectView)dispenser;
            var state = new BagReturnState();
            state.View = subject;
            state.Source = holder;

            if ((subject.Object.GetObjectsOn("bag") as Collections2.ObjectList).Count > 0)
            {
                return false;
            }

            if (Math.Abs(subject.GetLogicalPosition().Y - holder.GetLogicalPosition().Y) > holder.Object.Value("click_tolerance"))
            {
                return false;
            }

            if (Math.Abs(subject.GetLogicalPosition().X - holder.GetLogicalPosition().X) > subject.Object.Width/3)
            {
                return false;
            }

            // After 0.3 s of state.Run, state.DestroyView removes the bag. The state object is
            // built earlier but used only here.
            SceneNode.RunAnimationWithCallback(0.3, state.Run, state.DestroyView);

            return true;
        }
        /// <summary>
        /// Accepts any item and places it so its upper edge sits at 18 in the scales' coordinates.
        /// </summary>
        public static bool Fs_put_on_scales(ObjectView item, ObjectView scales)
        {
            var subject = (ObjectView) scales;

            subject.Hold(item,"scales");
            item.RoomView.GetSound(ResourceDecoder.ReadResourceString(30952), false);
            item.Object.Center = new CCPoint(item.Object.Center.X, 18 - item.Object.Height / 2);
            item.Object.Position_state = "";
            item.UpdateImage();
            item.UpdatePosition();
            return true;

        }

        public static bool Hold_money(ObjectView Object, ObjectView subject)
        {
            // The money is refused when the register is in the checked position state.
            if (Object.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(23214)))
            {
                return false;
            }

            // The register holds at most one item in its "cash_register" slot.
            if (((Collections2.ObjectList)Object.Object.GetObjectsOn("cash_register")).Count > 0)
            {
                return false;
            }

            Object.Hold(subject, "cash_register");
            // Centers the money in its own bounds with a random jitter of a few units on each
            // axis.
            subject.Object.Center = new CCPoint((subject.Object.Width / 2) + 3 - PlatformHelper.NextRandom() % 6,
                (subject.Object.Height / 2) + 3 - PlatformHelper.NextRandom() % 6);
            subject.SetLogicalPosition(subject.Object.Center);

            return true;
        }

        /// <summary>
        /// The drop is refused when the x-ray's X, converted into holder coordinates, falls outside
        /// 0 to the holder's width.
        /// </summary>
        public static bool Hold_xray(ObjectView xray, ObjectView holder)
        {
            var subject = (ObjectView)xray;
            CCPoint pos = subject.GetParentNode().ConvertPointBetween(subject.GetLogicalPosition(), holder);
            if ((pos.X < 0) || (pos.X > holder.Object.Width))
            {
                return false;
            }

            holder.Hold(xray,"xray_holder");


            subject.RoomView.GetSound(ResourceDecoder.ReadResourceString(30996), false);
            // Marks the hung x-ray as not cleanable.
            subject.Object.BoolValue("cleanable", false);

            // This snaps the x-ray inside the holder with a 3-unit left margin and a 5-unit right
            // margin. Y is always fixed at half the x-ray's height plus 1.
            if (subject.Object.Center.X < subject.Object.Width/2 - 3)
            {
                subject.Object.Center = new CCPoint(subject.Object.Width / 2 + 3,
                    subject.Object.Height / 2 + 1);
            } else if (subject.Object.Center.X + subject.Object.Width/2 + 5 > holder.Object.Width)
            {
                subject.Object.Center = new CCPoint(holder.Object.Width - subject.Object.Width/2 - 5,
                    subject.Object.Height/2 + 1);
            }
            else
            {
                subject.Object.Center = new CCPoint(subject.Object.Center.X, subject.Object.Height / 2 + 1);
            }

            subject.UpdatePosition();
            return true;

        }

        public static bool Return_phone(ObjectView phone, ObjectView view)
        {
            // The phone goes to a view looked up by name in the room, not to the view passed in.
            // Both the phone's sound and a room-wide sound are then stopped.
            view.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(23680)).Hold(phone, ResourceDecoder.ReadResourceString(31016));

            view.RoomView.GetSound(ResourceDecoder.ReadResourceString(31044), false);
            phone.StopSound();
            view.RoomView.StopSound(ResourceDecoder.ReadResourceString(23754));
            return true;
        }

        /// <summary>
        /// Like Return_phone, except the drop target itself holds the handset.
        /// </summary>
        public static bool Return_payphone(ObjectView phone, ObjectView holder)
        {
            holder.Hold(phone, "payphone_holder");

            phone.RoomView.GetSound(ResourceDecoder.ReadResourceString(31092), false);
            phone.StopSound();
            phone.RoomView.StopSound(ResourceDecoder.ReadResourceString(23754));

            return true;
        }
        public static bool Return_balloon(ObjectView balloon, ObjectView holder)
        {
            // A matching balloon is held directly.
            if (balloon.Object.IsType(ResourceDecoder.ReadResourceString(18160)))
            {
                holder.Hold(balloon, "balloons");
                return true;
            }

            // Dropping a party hat makes the holder take the view named by the hat's "family"
            // string, not the hat.
            if (balloon.Object.IsType("partyhat"))
            {
                holder.Hold(balloon.RoomView.FindViewByName(balloon.Object.String("family")), "balloons");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts any item into the "flat_holder" slot.
        /// </summary>
        public static bool Return_stethoscope(ObjectView phone, ObjectView holder)
        {
            holder.Hold(phone, "flat_holder");

            return true;
        }

        /// <summary>
        /// Accepts any item into a slot named by a resource string.
        /// </summary>
        public static bool Return_oxygen_mask(ObjectView phone, ObjectView holder)
        {
            holder.Hold(phone, ResourceDecoder.ReadResourceString(23390));

            return true;
        }
        public static bool Replace_iv_bag(ObjectView bag, ObjectView holder)
        {
            // The holder's first subview is taken as the current bag. It is dropped before the new
            // bag is held so it no longer occupies the slot.
            ObjectView replace = holder.GetSubviewList()[0] as ObjectView;

            if (replace != null)
            {
                holder.Drop(replace);
            }
            holder.Hold(bag, ResourceDecoder.ReadResourceString(23390));

            if (replace != null)
            {
                // The old bag is set down at the holder's position, and its Center is synced to
                // that position before PutDownAtMinZ.
                replace.SetLogicalPosition(holder.GetLogicalPosition());
                replace.Object.Center = replace.GetLogicalPosition();
                replace.PutDownAtMinZ(0);
            }

            return true;
        }

        public static bool Stethoscope(ObjectView person, ObjectView stethoscope)
        {

            if (stethoscope.IsHidden())
            {
                return false;
            }

            // The stethoscope's position is converted into the person's coordinates for the hit
            // boxes below.
            var bp = person.ConvertPointTo(stethoscope.GetLogicalPosition(), stethoscope.GetParentNode());

            // The chest box is 40×40, centered horizontally, and spans Y 90–130.
            if (CGRect.ContainsPoint(CGRect.Make((person.Object.Width / 2) - 20, 90, 40, 40), bp))
            {
                stethoscope.RoomView.GetSound(ResourceDecoder.ReadResourceString(31162), true);
                return true;
            }

            // Only for humans whose shirt has Unbuttoned set, a second box at Y 120–160 also
            // counts.
            if ((person.Object.PersonType.IsEqualToString("human")) &&
                ((DHObject)person.Object.Wearing["shirt"]).BoolValue("Unbuttoned"))
            {
                if (CGRect.ContainsPoint(CGRect.Make((person.Object.Width / 2) - 20, 120, 40, 40), bp))
                {
                    stethoscope.RoomView.GetSound(ResourceDecoder.ReadResourceString(31162), true);
                    return true;
                }
            }

            return false;
        }

        public static void Stethoscope_stop(ObjectView stethoscope)
        {
            // Looks up the same sound Stethoscope started, using the same key and flag, and stops
            // it.
            stethoscope.RoomView.GetSound(ResourceDecoder.ReadResourceString(31162), true).Stop();
            return;
        }

        /// <summary>
        /// Checks only that the first object is an "iv_box"; the second argument is ignored. This
        /// is the same type check Return_syringe makes before doing anything.
        /// </summary>
        public static bool Return_syringe_test(DHObject Object, DHObject subject)
        {
            if (!Object.IsType("iv_box"))
            {
                return false;
            }

            return true;
        }

        public static bool Return_syringe(ObjectView syringe, ObjectView box)
        {
            if (!syringe.Object.IsType("iv_box"))
            {
                return false;
            }

            syringe.Object.Position_state = "idle";
            syringe.UpdateImage();
            // Places the item 10 units above the box and one depth step behind it. Layer index is
            // depth×200, so a box at depth 4 gives depth 3 and layer 600.
            syringe.Object.Center = new CCPoint(box.GetLogicalPosition().X, box.GetLogicalPosition().Y + 10);
            syringe.Object.Depth = box.Object.Depth - 1;
            syringe.layoutController.SetLayerIndex((int)syringe.Object.Depth * 200);

            // Items wider than 50 are scaled down to 50 wide and half faded. For example, width 80
            // gives scale 0.625.
            if (syringe.Object.Width > 50)
            {
                var scale = 50f / syringe.Object.Width;
                syringe.ApplyUniformScale(scale);
                syringe.SetOpacityValue(0.5f);
            }

            box.PlaySound();
            // The item is destroyed after 0.25 s, so the shrink and fade show only briefly.
            new DelayedInvoker<ObjectView>(syringe.Destroy, 0.25f);

            return true;
        }
        public static bool Hospital_bed_hover(ObjectView person, ObjectView bed)
        {
            var state = new BedHoverState();
            state.View = person;
            var oldperson = state.View;
            // Held persons and customers are never laid on the bed.
            if (oldperson.Object.Held)
            {
                return false;
            }
            if (oldperson.Object.IsType("customer"))
            {
                return false;
            }

            // The person's position is converted into bed coordinates and must fall inside the
            // bed's content rect.
            var bedpos = bed.ConvertPointTo(oldperson.GetLogicalPosition(), oldperson.GetParentNode());
            if (!CGRect.ContainsPoint(bed.GetContentRect(), bedpos))
            {
                return false;
            }

            // Sets reclining before the 0.3 s animation starts. Hospital_bed_hover_stop clears it.
            oldperson.Object.BoolValue("reclining", true);

            SceneNode.RunAnimation(0.3, state.Run);

            return true;
        }
        public static void Hospital_bed_hover_stop(ObjectView person)
        {
            // Applies a 1.1 scale only while the person is still moving, then clears reclining in
            // every case.
            if (person.Object.Moving)
            {
                person.ApplyUniformScale(1.1f);
            }

            person.Object.BoolValue("reclining", false);

        }
    }
}
