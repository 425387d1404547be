/*
 * Collision and hover handlers for slides, holders and cleaning tools, each taking one or two
 * ObjectView (or DHObject) arguments and returning a bool. The slide handlers share one gate: the
 * person must have an animator method, must not be wet, and must be within 25 units horizontally
 * and 45 vertically of the slide. After that they disable touch, restyle the person and hand the
 * rest of the motion to controller objects whose methods are passed to SceneNode animation calls.
 * The other handlers attach objects to named slots through Hold, or keep per-object counters in
 * keyed values such as "amount", "turned_on" and "wet_count".
 */
using System;
using CocosSharp;
using App.Options;
using Collections2;
using DictionaryTypes;
using Easing;
using ExtensionMethods;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
	partial class Interactions
	{
		public static bool Yellow_slide(ObjectView person, ObjectView slide)
		{
			// The controller is created before the early returns and bound to the person, so every
			// callback scheduled below works on this person and the anchor set later.
			SeatingController seating = new SeatingController();
			seating.seat = person;

			if (person.Object.Animator_method == null)
			{
				return false;
			}

			// Check if not already wet
            if (person.Object.Bool(@"wet"))
            {
                return false;
            }

            // The distance gate is a box, not a circle: a person 20 units right and 40 units above
            // the slide passes, while one 26 units right fails whatever the vertical gap.
            if (Math.Abs(slide.GetLogicalPosition().X - person.GetLogicalPosition().X) > 25)
            {
                return false;
            }
            if (Math.Abs(slide.GetLogicalPosition().Y - person.GetLogicalPosition().Y) > 45)
            {
                return false;
            }

            person.Object.StartMoving();
            person.ClearRotationAction();
            person.SetTouchEnabled(false);
            person.Object.Position_state = @"Slide";
            person.UpdateImage();
            // Layer index scales with the slide's depth, so a slide at depth 3 puts the person on
            // layer 600.
            person.layoutController.SetLayerIndex((int)slide.Object.Depth * 200);
            slide.PlaySound();

            // Add acceleration
            person.SetRotationDegrees(-35);
            person.ApplyUniformScale(0.8f);

            // A wet-suit person is set upright and gets a single 1.4-long eased animation; anyone
            // else keeps the -35 degree tilt and gets a 0.7/0.7 unease animation.
            if (person.Object.IsType(@"Wet_suit"))
            {
                person.SetRotationDegrees(0);
                SceneNode.RunAnimationCore(1.4, 0, EaseType.EaseInOut, new Action(seating.TurnSeatAside), null);
            }
            else
            {
                SceneNode.RunAnimationCore(0.7, 0.7, EaseType.None, new Action(seating.ResetSeatRotation), null);
            }

            // The anchor is a new room object whose completion callbacks below seat the guest, so
            // it must exist before the two animations are started.
            seating.anchor = person.RoomView.AddObject(DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(30314)));
            seating.anchor.SetLogicalPosition(new CCPoint(0, 0));

            // Two animations are queued on the same controller, each with its own step action and
            // completion callback; the second uses easing only for wet-suit persons.
            SceneNode.RunAnimationCore(0.1, 0.7, EaseType.None, new Action(seating.MoveAnchorToOrigin), new Action<bool>(seating.SitOnNearestSeat));
            SceneNode.RunAnimationCore(1.4, 0, person.Object.IsType(@"Wet_suit") ? EaseType.EaseInOut : EaseType.None, new Action(seating.MoveAnchorAside), new Action<bool>(seating.SeatGuest));

            // Returns false even when the slide sequence has started.
            return false;
		}

		/// <summary>
		/// Previews the tube ride while the person hovers near the tube, using the same 25 by 45
		/// box as Tube_slide, and returns true only when the preview was applied.
		/// </summary>
		public static bool Tube_slide_hover(ObjectView person, ObjectView slide)
        {
            
            if (person.Object.Held)
            {
                return false;
            }
            if (Math.Abs(slide.GetLogicalPosition().X - person.GetLogicalPosition().X) > 25)
            {
                return false;
            }
            if (Math.Abs(slide.GetLogicalPosition().Y - person.GetLogicalPosition().Y) > 45)
            {
                return false;
            }

            person.Object.Position_state = ResourceDecoder.ReadResourceString(13412);

            person.UpdateImage();

            person.ApplyUniformScale(0.8f);
            person.layoutController.SetLayerIndex(19800);
            person.SetRotationDegrees(65);
            // Height follows a slope of one half from 215: a person 20 units right of the slide is
            // placed at Y 205, one 20 units left at Y 225.
            person.SetLogicalPosition(new CCPoint(person.GetLogicalPosition().X, 215 - (person.GetLogicalPosition().X - slide.GetLogicalPosition().X) / 2));
            return true;
		}


		/// <summary>
		/// Undoes the hover preview, returning true on every path.
		/// </summary>
		public static bool Tube_slide_hover_stop(ObjectView person)
        {
            // Touch is disabled once Tube_slide has started a ride, so the preview state is left
            // alone during the ride.
            if (!person.IsTouchEnabled())
            {
                return true;
            }

            person.Object.Position_state = @"";
            person.UpdateImage();

            person.layoutController.SetLayerIndex(200000);
            person.SetRotationDegrees(0);
            // A held person keeps its current position; only a released one is dropped to Y 160.
            if (person.Object.Held)
            {
                return true;
            }
            person.SetLogicalPosition(new CCPoint(person.GetLogicalPosition().X, 160));
            return true;
		}


		/// <summary>
		/// Starts the tube ride with the same gates as Yellow_slide and the same pose and height
		/// formula as Tube_slide_hover, then lets the cue controller move the person to a rest
		/// point and run phased animation on completion.
		/// </summary>
		public static bool Tube_slide(ObjectView person, ObjectView slide)
        {
            PositionCueController cue = new PositionCueController();
            cue.subject = person;

            if (person.Object.Animator_method == null)
            {
                return false;
            }

            // Check if not already wet
            if (person.Object.Bool(@"wet"))
            {
                return false;
            }
            if (Math.Abs(slide.GetLogicalPosition().X - person.GetLogicalPosition().X) > 25)
            {
                return false;
            }
            
            if (Math.Abs(slide.GetLogicalPosition().Y - person.GetLogicalPosition().Y) > 45)
            {
                return false;
            }

            person.Object.StartMoving();
            person.SetTouchEnabled(false);
            person.Object.Position_state = ResourceDecoder.ReadResourceString(13412);
            person.ClearRotationAction();
            person.UpdateImage();
            slide.PlaySound();

            person.layoutController.SetLayerIndex(19800);
            person.SetRotationDegrees(65);
            person.ApplyUniformScale(0.8f);
            person.SetLogicalPosition(new CCPoint(person.GetLogicalPosition().X, 215 - ((person.GetLogicalPosition().X - slide.GetLogicalPosition().X) / 2.0f)));

            // The person is bound to the cue controller, which drives both the 0.7-long eased move
            // and the completion callback.
            SceneNode.RunAnimationCore(0.7, 0, EaseType.EaseInOut, new Action(cue.MoveToRestPoint), new Action<bool>(cue.StartPhasedAnimation));

            return false;
		}




		public static bool Hold_hat(ObjectView subject, ObjectView Object)
		{
			// Anything already in the "Hat" slot is moved out first, so the hat holds at most one
			// new subject at a time.
			ObjectList contents = Object.Object.GetObjectsOn(@"Hat") as ObjectList;
			if (contents != null)
            {
                if (contents.Count > 0)
                {
                    // The item dropped is the first subview of the holder, placed at the holder's
                    // own position at the lowest z.
                    ObjectView item = Object.GetSubviewList()[0] as ObjectView;
                    Object.Drop(item);
                    item.SetLogicalPosition(Object.GetLogicalPosition());
                    item.PutDownAtMinZ(0);
                }
            }
                
            Object.Hold(subject, @"Hat");

            // Centres the subject on the holder: a 60 by 40 holder gives centre (30, 20).
            subject.Object.Center = new CCPoint(Object.Object.Width / 2f, Object.Object.Height / 2f);
            subject.UpdatePosition();

            return true;
		}

        public static bool Hold_mop(ObjectView mop, ObjectView bucket)
        {
            // The test point is near the mop head, 15 units in and 20 below the top of the mop's
            // height; a 100-high mop gives (15, 80). The bucket takes the mop only if that point,
            // converted by the bucket, lies inside the bucket's content rect.
            CCPoint tip = new CCPoint(15, mop.Object.Height - 20);
            CCPoint NSR = bucket.ConvertPointTo(tip, mop);

            if (CGRect.ContainsPoint(bucket.GetContentRect(), NSR))
            {
                bucket.Hold(mop, @"Mop");
                bucket.RoomView.GetSound(@"Running_water", false);
                return true;
            }
            else
            {
                return false;
            }
        }


        public static bool Clean_footprint(ObjectView footprint, ObjectView mop)
        {
            // The test point is the middle of the mop at 10 below its height, converted into the
            // footprint's frame.
            CCPoint NSR = footprint.ConvertPointTo(new CCPoint(mop.Object.Width / 2f, mop.Object.Height - 10f), mop);

            if (CGRect.ContainsPoint(footprint.GetContentRect(), NSR))
            {
                // Each touching call fades the footprint by 0.01, so one starting at full opacity
                // needs about 99 calls before it drops under 0.02 and is destroyed. The opacity is
                // also stored as "wet_count".
                footprint.SetOpacityValue(footprint.GetOpacityValue() - 0.01f);

                footprint.Object.ValueValue(@"wet_count", footprint.GetOpacityValue());

                if (footprint.GetOpacityValue() < 0.02)
                {
                    footprint.Destroy();
                }
            }

            return true;
        }



        /// <summary>
        /// Always returns false, whatever the spray's state.
        /// </summary>
        public static bool Spray_clean_stop(ObjectView spray)
        {
            return false;
        }

        public static bool Spray_clean(ObjectView spray, ObjectView glass)
        {
            ScaleFadeController shot = new ScaleFadeController();

            // When the spray is not turned on, "amount" works as a countdown of calls: moving
            // faster than 800, or a count under 1, resets it to 30 with no shot.
            if (!spray.Object.Bool(@"turned_on"))
            {
                spray.Object.StoreMovingPosition(spray.GetLogicalPosition());

                int val = (int)(spray.Object.Value(@"amount"));
                if (spray.Object.MovingSpeed() > 800 || val < 1)
                {
                    spray.Object.ValueValue(@"amount", 30);
                    return true;
                }

                val = val - 1;
				
                spray.Object.ValueValue(@"amount", val);

                // From 30, the 29th call brings the count to 1 and falls through to fire; a count
                // of 0 after decrement also fires.
                if (val > 1)
                {
                    return true;
                }
            }

            // Shots stop once the glass has more than 3 subviews.
            if (glass.GetSubviewList().Count > 3)
            {
                return true;
            }

            if (!spray.Object.Bool(@"turned_on"))
            {
                spray.PlaySound();
            }
            // After a shot the countdown restarts from 100, so the next shot needs 99 more calls
            // at speeds of 800 or less.
            spray.Object.ValueValue(@"amount", 100);
            spray.Object.BoolValue(@"turned_on", false);

            DHObject ps = Animations.CreateSmokePuff(spray);
            spray.RoomView.AddObject(ps).SetOpacityValue(0.85f);

            ps.StringValue(@"overlay", ResourceDecoder.ReadResourceString(21442));
            PlistDictionary Deft = new PlistDictionary();
            CCPoint newPos = glass.ConvertPointTo(spray.GetLogicalPosition(), spray.GetParentNode());
            // The shot starts 50 units toward the side the spray faces and 30 units lower, and the
            // puff drifts that way with Vector_x of 5 or -5.
            if (spray.Object.Position_state.IsEqualToString(@"Left"))
            {
                ps.Vector_x = 5;
                newPos.X += 50;
            }
            else
            {
                ps.Vector_x = -5;
                newPos.X -= 50;
            }
            newPos.Y -= 30;

            Deft.SetObjectForKey(@"", @"Object_parent");
            Deft.SetObjectForKey(@"", @"Cloned_from");
            Deft.SetObjectForKey(@"Dirt_spray_shot", @"name");
            Deft.SetObjectForKey(System.DateTime.UtcNow, @"CreatedDate");
            // Each shot is built from a fresh dictionary with an empty parent and clone source, so
            // every shot is a separate object added to the glass.
            DHObject object2 = new DHObject(Deft, glass.Object.Room);

            //We want every shot to be a new object
            shot.target = new ObjectView(object2);
            glass.AddSubview(shot.target);
            shot.target.SetOpacityValue(0.1f);
            object2.Center = newPos;
            shot.target.SetLogicalPosition(newPos);
            shot.target.ApplyUniformScale(0.5f);
            shot.target.SetRotationDegrees(PlatformHelper.NextRandom() % 360);
            // The shot starts at 0.1 opacity, half scale and a random rotation, and the
            // controller's FadeAndRaise is run on it.
            SceneNode.RunAnimation(0.1, new Action(shot.FadeAndRaise));

            return true;
        }


        public static bool Put_in_closet(ObjectView thing, ObjectView surface)
        {
            // If item is taller than the closet
            if (thing.Object.Height > surface.Object.Height)
            {
                return false;
            }

            // If item sticks out above the closet
            if (CGRect.GetMaxY(surface.GetDisplayRect()) < CGRect.GetMaxY(thing.GetDisplayRect()))
            {
                return false;
            }

            if (thing.Object.Bool(@"parent_exeption"))
            {
                return false;
            }

            // The item's position is converted into the closet's frame; it is accepted only when
            // its X lies between 0 and the closet's width inclusive.
            CocosSharp.CCPoint NSR = surface.ConvertPointTo(thing.GetLogicalPosition(), thing.GetParentNode());

            if (NSR.X > surface.Object.Width)
            {
                return false;
            }
            if (NSR.X < 0)
            {
                return false;
            }

            surface.Hold(thing, @"Behind_Closet");

            thing.PlayDropSound();
            return true;
        }

        /// <summary>
        /// Accepts only fruit of one resource-named type, and only when the surface has nothing in
        /// its "Fruit" slot, with a null list counted as empty.
        /// </summary>
        public static bool Put_in_microwave_test(DHObject fruit, DHObject surface)
        {
            if (fruit.IsType(ResourceDecoder.ReadResourceString(27972)))
            {
                ObjectList contents = surface.GetObjectsOn(@"Fruit") as ObjectList;
                if (contents == null || contents.Count == 0)
                {
                    return true;
                }
                return false;
            }
			
            return false;
        }

        public static bool Put_in_microwave(ObjectView thing, ObjectView surface)
        {
            surface.Hold(thing, @"Fruit");
            thing.PlayDropSound();

            // Centres the fruit horizontally at the bottom of the microwave: a width of 80 gives
            // (40, 0).
            thing.Object.Center = new CCPoint((surface.Object.Width) / 2.0f, 0);

            return true;
        }

        public static bool Toy_box(ObjectView Object, ObjectView subject)
        {
            Object.PlayDropSound();

            // Objects with no animator method, null or empty, are never boxed and return true.
            if (Object.Object.Animator_method == null)
            {
                return true;
            }
            if (Object.Object.Animator_method.IsEqualToString(@""))
            {
                return true;
            }

            //We will let block spread out before
            //storing it in the box
            if (!(Object.Object.Vector_squared < 100))
            {
                return true;
            }
            if (!(Math.Abs(Object.Object.Vector_x) < 10))
            {
                return true;
            }

            subject.Hold(Object, @"Box");
            // The stored block sits half its height below the box origin, so a 40-high block goes
            // to Y -20 at its old centre X, and its vertical speed is cleared.
            Object.SetLogicalPosition(new CocosSharp.CCPoint(Object.Object.Center.X, -Object.Object.Height / 2f));

            Object.Object.Center = Object.GetLogicalPosition();

            Object.Object.Vector_y = 0;
            return false;
        }

        /// <summary>
        /// The cup argument is the holder and receives the straw; it refuses when its
        /// resource-named slot already holds something or when the cup itself is held by an object
        /// named "Straw".
        /// </summary>
        public static bool Ic_straw_in_cup(ObjectView cup, ObjectView straw)
        {
            // Skip if something is already inside
            if (((ObjectList)cup.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27896))).Count > 0)
            {
                return false;
            }

            // Check if not held by another straw
            if (cup.Object.Held && cup.Object.Held_by.Name.IsEqualToString(@"Straw"))
            {
                return false;
            }

            cup.Hold(straw, ResourceDecoder.ReadResourceString(27896));
            straw.Object.BoolValue(@"insert_object", true);

            // The straw is flagged as an inserted object before Holders.Straw is run on the cup.
            Holders.Straw(cup);
            return true;
        }

        /// <summary>
        /// Accepts only an object with the resource-named straw name and only onto a cup whose slot
        /// of that name is empty, the same slot check that Ic_straw_in_cup makes.
        /// </summary>
        public static bool Ic_straw_on_cup_test(DHObject straw, DHObject cup)
        {
            if (!straw.Name.IsEqualToString(ResourceDecoder.ReadResourceString(27896)))
            {
                return false;
            }

            // Skip if something is already inside
            if (((ObjectList)cup.GetObjectsOn(ResourceDecoder.ReadResourceString(27896))).Count > 0)
            {
                return false;
            }

            return true;
        }
	}
}
