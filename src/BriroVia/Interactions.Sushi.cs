/*
 * Static drop-and-touch handlers for the sushi scene: each one receives the views involved and
 * returns false to reject the interaction or true once it has been handled. Most of them check the
 * dragged object's type, name or state, then attach it to a slot on the target with Hold, copy the
 * view's logical position into the model's Center and play a sound. Some run a timed animation
 * through Scene.SceneNode. The soy and wheelchair handlers only set a bool flag on the object, and
 * their _stop counterparts clear it again.
 */
using CocosSharp;
using ExtensionMethods;

namespace BriroVia {
partial class Interactions
	{
		/// <summary>
		/// Snaps the bottle to -90 degrees only while its object is moving. It returns true either
		/// way, so the stop is never rejected.
		/// </summary>
		public static bool Ketchup_on_fries_stop(ObjectView bottle)
		{
			if (bottle.Object.Moving)
				bottle.SetRotationDegrees (-90);

			return true;
		}

		public static bool Mustard_on_hotdog_stop(ObjectView bottle)
		{
			if (bottle.Object.Moving)
				bottle.SetRotationDegrees (-90);

			return true;
		}

		public static bool Mall_return_cake(ObjectView cake, ObjectView basket)
		{
		    // The cake is accepted only when its name matches the basket's "red" string value.
		    if (!cake.Object.Name.IsEqualToString(basket.Object.String("red")))
			return false;

		    BounceAnimation bounce = new BounceAnimation ();
		    bounce.View = cake;
		    Scene.SceneNode.RunAnimation (0.25, bounce.Run);
		    // The destroy is scheduled at 0.25 s, the same length as the bounce animation, so the
		    // cake vanishes as the bounce ends.
		    cake.ScheduleOnce(cake.Destroy, 0.25f);

		    return true;
		}

		/// <summary>
		/// Accepts only objects in state "white" that are of type "noodle", and holds them in the
		/// "noodle1" slot.
		/// </summary>
		public static bool Return_bowl(ObjectView carton, ObjectView holder) {
			if(carton.Object.State.IsEqualToString("white")) {
				if (carton.Object.IsType("noodle"))
				holder.Hold(carton, "noodle1");
				else {
				    return false;
				}
			} else {
				return false;
			}

			// Copies the view's logical position into the model so that both agree after Hold.
			carton.Object.Center = carton.GetLogicalPosition ();
			holder.PlaySound ();
			return true;
		}

		public static bool Return_carton(ObjectView carton, ObjectView holder)
		{
			// Same flow as Return_bowl, but it takes "bowls"-type objects into the "bowl1" slot.
			if (carton.Object.State.IsEqualToString ("white")) {
				if (carton.Object.IsType("bowls")) {
					holder.Hold (carton, "bowl1");
				}
				else {
				    return false;
				}
			} else {
				return false;
			}

			carton.Object.Center = carton.GetLogicalPosition (); 
			holder.PlaySound ();
			return true;
		}
		public static bool Return_paper_cup(ObjectView cup, ObjectView holder)
		{
			if (cup.Object.IsType ("pouringbottle"))
				holder.Hold (cup, "bottle1");
			else {
			    return false;
			}

			cup.Object.Center = cup.GetLogicalPosition ();
			
			holder.PlaySound ();
			return true;
		}

		public static bool Return_sushi(ObjectView sushi, ObjectView holder)
		{
			if (sushi.Object.IsType("fish")) {
				Collections2.ObjectList children = holder.Object.GetObjectsOn ("plateholderback") as Collections2.ObjectList;
                for (int i = 0; i < children.Count; i++) {
                    // If the plate already holds a fish with the same "fish" value, the dropped
                    // sushi shrinks and is destroyed instead of being added, and true is returned
                    // before HoldOn.
                    if (((DHObject)children[i]).Value("fish") == sushi.Object.Value("fish")) {
                        ShrinkAnimation shrink = new ShrinkAnimation ();
                        shrink.View = sushi;
                        Scene.SceneNode.RunAnimationCore (0.3, 0, Easing.EaseType.EaseOut, shrink.Run, shrink.DestroyView);
                        return true;
                    }
                }
				holder.Object.HoldOn (sushi.Object, "plateholderback");
			} else {
			    return false;
			}

			holder.AddSubview(sushi);
			// Runs only for a newly added fish, so the plate is re-laid out after the subview
			// joins it.
			Animations.Arrange_sushi (holder);

			return true;
		}

		public static bool Chopstick_return(ObjectView sticks, ObjectView box)
		{
			// Sticks that still carry any subview are rejected.
			if (sticks.GetSubviewList().Count > 0)
				return false;

			sticks.Object.Position_state = "dining";
			sticks.UpdateImage();
			sticks.SetRotationDegrees (-90);

			ChopstickReturnContext context = new ChopstickReturnContext ();
			context.View = sticks;
			context.Source = box;
			// context.Finish runs when the 0.3 s ease-out animation ends.
			Scene.SceneNode.RunAnimationCore (0.3, 0, Easing.EaseType.EaseOut, context.Run, context.Finish);
			box.PlaySound ();
			
			return true;
		}

		public static bool Return_sushitray(ObjectView tray, ObjectView holder) {
			if (!tray.Object.Name.IsEqualToString ("black")) {
			    return false;
			}

			holder.Hold(tray, "saucer");
            tray.Object.Center = tray.GetLogicalPosition();
			tray.PlayDropSound ();
			return true;
		}

		public static bool Return_saucer(ObjectView tray, ObjectView holder) {
			if (!tray.Object.IsType ("saucerholder"))
				return false;

			holder.Hold (tray, "saucer");
			tray.Object.Center = tray.GetLogicalPosition ();
			// The count is taken after Hold. Up to two objects on "saucer" give the drop sound;
			// from three on, the "saucer" sound plays instead.
			if (((Collections2.ObjectList)holder.Object.GetObjectsOn ("saucer")).Count <= 2) 
				tray.PlayDropSound ();
			else
				tray.RoomView.GetSound ("saucer", false);
			
			return true;
		}

		public static bool Hold_on_saucer(ObjectView thing, ObjectView plateView)
		{
			if (!plateView.IsTouchEnabled ())
				return false;

			// Only an empty saucer accepts an item, and the plate must be touch-enabled.
			if(((Collections2.ObjectList)plateView.Object.GetObjectsOn ("saucer")).Count > 0) 
				return false;

			if (!thing.Object.IsType ("pouringscoop"))
				return false;

			plateView.Hold (thing, "saucer");
			// Items that are also of type "hashi" or "teabag" get the saucer sound in place of the
			// drop sound.
			if (thing.Object.IsType ("hashi") || thing.Object.IsType ("teabag")) {
				thing.RoomView.GetSound ("saucer", false);
				return true;
			}

			thing.PlayDropSound ();
			return true;
		}

		public static bool Hold_on_sushitray(ObjectView thing, ObjectView plateView)
		{
			if (!thing.Object.IsType ("fish"))
				return false;

			if (!plateView.IsTouchEnabled ())
				return false;

			// Six or more fish on the plate means it is full.
			if (((Collections2.ObjectList)plateView.Object.GetObjectsOn ("plate")).Count > 5)
				return false;

			bool[] columns = new bool[6];
			for (int i = 0; i < 6; i++)
				columns[i] = false;

			// Maps each held fish back to one of six slots. The front row sits at y=4, x=18/36/54,
			// giving 18/18-1=0 up to 54/18-1=2. The back row sits at y=8, x=13/31/49, which
			// becomes 72/90/108 after adding 59, giving slots 3 to 5.
			foreach (DHObject a in (Collections2.ObjectList)plateView.Object.GetObjectsOn ("plate")) {
				int b = (int)a.Center.X;
				if (a.Center.Y > 4)
					b+=59;

				columns[b / 18-1] = true;
			}

			plateView.Hold(thing, "plate");

			for (int c = 0; c < 6; c++) {
				if (!columns [c]) {
					// Places the fish in the first free slot. For example, c=4 gives x=4*18-41=31
					// and y=8, which is the inverse of the mapping above.
					thing.Object.Center = new CCPoint (c*18 + (c<3?18:-41), c<3?4:8);
					break;
				}
			}

			thing.UpdatePosition ();
			thing.PlayDropSound ();
			return true;
		}

		public static bool Fill_noodle_box (ObjectView box, ObjectView spatula)
		{
			// Rejects a spatula moving faster than 90 or whose Vector_y is not positive.
			if(spatula.Object.MovingSpeed() > 90)
				return false;

			if (spatula.Object.Vector_y <= 0)
				return false;

			if (box.Object.Held)
			{
				// A held box in state "0" cannot be filled.
				if (box.Object.State.IsEqualToString ("0"))
					return false;
			}

			if (box.Object.State.IsEqualToString ("full"))
				return false;

			DHObject noodle;
			if ((noodle = spatula.Object.GetObjectOn ("noodle1")) == null)
				return false;

			// Takes the spatula's first subview as the noodle's view.
			ObjectView noodleView = spatula.GetSubviewList () [0] as ObjectView;
			CCPoint point;

			point = new CCPoint(noodleView.Object.Width/2, noodleView.Object.Height/2);

			CCPoint globalPoint = box.ConvertPointTo (point, noodleView);

			// Filling succeeds only if the noodle's centre, converted through box.ConvertPointTo,
			// lies in a band 20 units high starting at y=5 that spans the box's width.
			if (CGRect.ContainsPoint(CGRect.Make(0, 5, box.GetContentRect().Size.Width, 20), globalPoint))
			{
				spatula.Object.DropFrom (noodle, "noodle1");
				noodleView.RemoveFromSuperview ();
				spatula.Object.BoolValue ("noodle", false);
				box.Object.State = "full";
				box.UpdateImage ();
				box.RoomView.GetSound ("noodleholder", false);
				return true;
			}

			return false;
		}

		public static bool Sushi_in_soy (ObjectView soy, ObjectView sushi) {
			// Rejects sushi moving faster than 50 or with a negative Vector_y.
			if (sushi.Object.MovingSpeed() > 50)
				return false;

			if (sushi.Object.Vector_y < 0)
				return false;

			// The flag is set only once, so the soy sound plays on entry and not again until
			// Sushi_in_soy_stop clears it.
			if (!sushi.Object.Bool ("sushi_in_soy")) {
				sushi.Object.BoolValue ("sushi_in_soy", true);
				sushi.RoomView.GetSound ("soy", true);
			}

			return true;
		}

		public static bool Sushi_in_soy_stop (ObjectView sushi) 
		{
			sushi.Object.BoolValue ("sushi_in_soy", false);
			return true;
		}

		public static bool Wheelchair_in_front_of_vehicle(ObjectView car, ObjectView chair)
		{
			// Sets the flag whenever the interaction fires. Wheelchair_in_front_of_vehicle_stop
			// clears it.
			chair.Object.BoolValue ("wheelchair_in_front", true);
			return true;
		}

		public static bool Wheelchair_in_front_of_vehicle_stop (ObjectView chair)
		{
			chair.Object.BoolValue ("wheelchair_in_front", false);
			return true;
		}
	}
}
