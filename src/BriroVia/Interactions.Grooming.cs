/*
 * Static interaction handlers for scene objects. Most take the moving object and the object it
 * touches, test position, speed or state, and return true after changing state, sound, image,
 * layer or scale; false means the interaction did not apply. Start handlers such as Shave,
 * Poster_hover, Drag_doll and Over_makeup have one-argument stop partners that undo them. Shared
 * state lives on each Object model as named bool, value and string entries. The subview checks
 * take a point in the container's space and decide whether it falls in the container's opening
 * band.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CocosSharp;
using Microsoft.Xna.Framework;

using ExtensionMethods;
using Scene;
using Utilities;
using App.Options;


namespace BriroVia
{
	internal partial class Interactions
	{
		/// <summary>
		/// The razor position is mapped into the subject's space and must lie in a narrow band: Y
		/// from Height/2-80 to Height/2-55 and X in the middle half. For a 200×400 subject, that is
		/// Y 120..145 and X 50..150.
		/// </summary>
		public static bool Shave(ObjectView Object, ObjectView subject)
		{
			CCPoint p = Object.GetLogicalPosition();
			CCPoint r = Object.GetParentNode().ConvertPointBetween(p,subject);
			if (r.Y < subject.Object.Height / 2 - 80)
				return false;
			if (r.Y > subject.Object.Height / 2 - 55)
				return false;
			if (r.X < subject.Object.Width / 4)
				return false;
			if (r.X > 3 * subject.Object.Width / 4)
				return false;
			subject.PlayBackgroundSound("shaving");
			// The sound call repeats on every accepted contact, but the volume swap, state change
			// and image update run only on the first one, while was_shaving is unset.
			if (Object.Object.Bool("was_shaving"))
				return true;
			// Turns the subject's background sound up and mutes the razor's own; Shave_stop
			// reverses both.
			subject.BackgroundSound.SetVolume(1f);
			if (Object.BackgroundSound != null)
				Object.BackgroundSound.SetVolume(0f);
			Object.Object.BoolValue ("was_shaving", true);
			Object.Object.State = "was_shaving";

			Object.UpdateImage();
			return true;
		}
		/// <summary>
		/// Reaches the subject through InteractingWith rather than a parameter, then clears the
		/// flag and state so the next Shave starts fresh.
		/// </summary>
		public static bool Shave_stop (ObjectView Object)
		{
			Object.InteractingWith.BackgroundSound.SetVolume(0f);
			if (Object.BackgroundSound != null)
				Object.BackgroundSound.SetVolume(1f);
			Object.Object.BoolValue ("was_shaving", false);

			Object.Object.State = "";
			Object.UpdateImage();
			return true;
		}
		public static bool Toothpaste(ObjectView brush, ObjectView paste)
		{
			// An already loaded brush is rejected, so the paste sound does not repeat.
			if (brush.Object.State.IsEqualToString("Brushing_position"))
				return false;

			// The brush-local point (1,5) is mapped into paste space and accepted when Y ≤ 10 and
			// 0 ≤ X ≤ 20. The paste must also move no faster than 50; for example, (12,4) at speed
			// 30 passes.
			CCPoint p = brush.ConvertPointTo (new CCPoint (1, 5), paste);


			if (p.Y>10)
				return false;
			if (p.X<0)
				return false;
			if (p.X>20)
				return false;

			if (paste.Object.MovingSpeed () > 50)
				return false;

			brush.Object.State = "Brushing_position";
			brush.UpdateImage();
			paste.PlaySound ();
			
			return true;
		}
		public static bool Towel(ObjectView person, ObjectView towel)
		{
			// Contact is ignored while the person holds this towel.
			if (towel.Object.Held && towel.Object.Held_by == person.Object)
				return false;

			// Each contact lowers towel_temperature and towel_adry by one, and any result under 1
			// becomes 0. So 5 becomes 4, and 1.5 becomes 0.
			float temperature = person.Object.Value ("towel_temperature");
			temperature--;
			if (temperature < 1)
				temperature = 0;
			person.Object.ValueValue ("towel_temperature", temperature);

			float adry = person.Object.Value ("towel_adry");
			adry--;
			if (adry < 1)
				adry = 0;
			person.Object.ValueValue ("towel_adry", adry);

			// The sound plays only for speeds strictly between 520 and 1000.
			if (towel.Object.MovingSpeed () > 520 && towel.Object.MovingSpeed () < 1000)
				towel.PlaySound ();

			return true;
		}

		public static bool Brush(ObjectView person, ObjectView brush)
		{
			// A brush slower than 320 counts as resting, not brushing.
			if (brush.Object.MovingSpeed()<320)
				return false;
			
			CCPoint p = person.GetLogicalPosition ();
			p = person.GetParentNode().ConvertPointBetween(p,brush);
			if (p.Y < person.Object.Height / 2 - 80)
				return false;

			brush.PlaySound ();
			// Clearing the state lets the next Toothpaste contact load the brush again.
			brush.Object.State = "";
			return true;
		}
		public static bool Lather(ObjectView Object, ObjectView subject)
		{
			CCPoint p = Object.GetLogicalPosition ();
			p = Object.GetParentNode().ConvertPointBetween(p,subject);
			// The vertical limit uses the first argument's height, and the horizontal limits use
			// the subject's width.
			if (p.Y < Object.Object.Height / 2 - 90)
				return false;
			if (p.X < subject.Object.Width / 4)
				return false;
			if (p.X > 3 * subject.Object.Width / 4)
				return false;

			// Sets towel_adry to 100 on the first argument, the value Towel later counts down.
			Object.Object.ValueValue ("towel_adry", 100);
			subject.PlaySound ();
			return true;
		}
		public static bool Replace_toilet_roll(ObjectView roll, ObjectView holder)
		{
			if (!PlatformHelper.GetBoolSetting ("replace_toilet_roll"))
				roll.Destroy ();
			else
				roll.Reset ();
			// Stores roll_left as last_state before the state switches.
			holder.Object.ValueValue ("last_state", holder.Object.Value ("roll_left"));
			holder.Object.State = "toilet_roll_replaced";
			holder.UpdateImage ();
			return true;
		}
		public static bool Poster_hover(ObjectView poster, ObjectView wall)
		{
			// A held poster cannot hover. The wallhung flag is what lets Poster_hang proceed, and
			// the 1.1 scale enlarges the poster.
			if (poster.Object.Held)
				return false;
			poster.Object.Position_state = "poster_hover";
			poster.Object.BoolValue ("wallhung", true);
			poster.UpdateImage();
			poster.ApplyUniformScale (1.1f);
			return true;
		}
		public static bool Poster_hover_stop(ObjectView poster)
		{
			// Acts only while the poster is still moving. Clearing wallhung means a later drop
			// elsewhere will not hang it.
			if (!poster.Object.Moving)
				return false;
			poster.Object.Position_state = "poster_hover_stop";
			poster.Object.BoolValue ("wallhung", false);
			poster.UpdateImage();
			return true;
		}
		public static bool Poster_hang(ObjectView poster, ObjectView wall)
		{
			if (!poster.Object.Bool ("wallhung"))
				return false;
			wall.Hold (poster, "poster_hang");
			poster.Object.BoolValue ("wallhung", false);
			// The center is clamped so the poster rectangle stays inside the wall. For a 500-wide
			// wall and a 100-wide poster at X 470, the right edge is 520, so X becomes 450. If the
			// poster is wider than the wall, the right clamp runs last and wins.
			if (poster.Object.Center.X - poster.Object.Width / 2 < 0)
				poster.Object.Center = new CCPoint (poster.Object.Width / 2, poster.Object.Center.Y);
			if (poster.Object.Center.X + poster.Object.Width / 2 > wall.Object.Width)
				poster.Object.Center = new CCPoint (wall.Object.Width - poster.Object.Width / 2, poster.Object.Center.Y);
			if (poster.Object.Center.Y - poster.Object.Height / 2 < 0)
				poster.Object.Center = new CCPoint (poster.Object.Center.X, poster.Object.Height / 2);
			if (poster.Object.Center.Y + poster.Object.Height / 2 > wall.Object.Height)
				poster.Object.Center = new CCPoint (poster.Object.Center.X, wall.Object.Height - poster.Object.Height / 2);
			poster.UpdatePosition ();
			poster.PlayDropSound ();
			return true;
		}
		public static bool Open_book(ObjectView Object, ObjectView subject)
		{
			// Any object that is not a book holder just plays its drop sound and succeeds.
			if (!Object.Object.IsType("book_subview_holder")) {
				Object.PlayDropSound ();
				return true;
			}
			// Reads the subject's Position_state and sets the first argument's. Every state except
			// closed_book leads to closing_book.
			if (subject.Object.String("Position_state").IsEqualToString ("closed_book"))
				Object.Object.Position_state = "opening_book";
			else if (subject.Object.String("Position_state").IsEqualToString ("opening_book"))
				Object.Object.Position_state = "closing_book";
			else
				Object.Object.Position_state = "closing_book";
			Object.UpdateImage();
			return true;
		}
		public static bool Null(ObjectView ob1, ObjectView ob2)
		{
			return true;
		}
		public static bool Drag_doll(ObjectView doll, ObjectView floor)
		{
			// The test point is the doll's top center, Y plus half its display height, mapped into
			// floor space and required inside the floor's content rectangle.
			CCPoint p = doll.GetParentNode().ConvertPointBetween(new CCPoint(doll.GetLogicalPosition().X,doll.GetLogicalPosition().Y + doll.GetDisplayRect().Size.Height / 2),floor);
			if (!CGRect.ContainsPoint(floor.GetContentRect(),p))
				return false;
			doll.Object.StringValue("doll","drag");
			doll.ApplyUniformScale(1);
			return true;
		}
		public static bool Drag_doll_stop(ObjectView Object)
		{
			// A doll still moving on release is reset. Otherwise it is marked dead_doll, and
			// either way it is lifted to layer 200000.
			if (Object.Object.Moving)
			{
				Object.Object.State = "";
				Object.UpdateImage();
				Object.Object.StringValue ("doll", null);
			}
			else
				Object.Object.StringValue("doll", "dead_doll");
			Object.layoutController.SetLayerIndex(200000);
			return true;
		}
		public static bool Place_doll(ObjectView doll, ObjectView house)
		{
			CCPoint p = doll.GetParentNode().ConvertPointBetween(new CCPoint(doll.GetLogicalPosition().X,doll.GetLogicalPosition().Y + doll.GetDisplayRect().Size.Height / 2),house);
			if (!CGRect.ContainsPoint(house.GetContentRect(),p))
				return false;
			// The layer follows depth: 200 × Depth, so a depth of 1.5 gives layer 300.
			doll.layoutController.SetLayerIndex((int)(200 * doll.Object.Depth));
			doll.Object.Position_state = "sleeping_doll";
			doll.ApplyUniformScale(1);
			return true;
		}
		
		public static bool Locker_surface(ObjectView thing, ObjectView surface)
		{
			// Clothes, locker parts, base-flagged things and things with a physics body never go
			// on a shelf.
			if (thing.Object.IsType ("clothes") || thing.Object.IsType ("locker_surface") || thing.Object.IsType ("locker_base"))
				return false;
			if (thing.Object.Bool ("base"))
				return false;
			if (thing.B2Body != null)
				return false;

			// Position_state is cleared for the checks and restored if the thing is rejected.
			string old_state = thing.Object.Position_state.Copy ();
			thing.Object.Position_state = "";
			thing.UpdateImage();

			bool putting_thing_on_shelf = true;
			CCPoint p = surface.ConvertPointTo (thing.GetLogicalPosition (), thing.GetParentNode ());

			if (p.X > surface.Object.Width)
				putting_thing_on_shelf = false;
			if (p.X < 0)
				putting_thing_on_shelf = false;

			// The size allowance works like this: for a surface 100 high, a thing 130 high passes
			// (117 ≤ 120), but one 140 high fails (126).
			if (thing.Object.Height * 0.9 > surface.Object.Height + 20f)
				putting_thing_on_shelf = false;

			if (thing.Object.Width * 0.81 > surface.Object.Width)
				putting_thing_on_shelf = false;


			if (!putting_thing_on_shelf) {
				thing.Object.Position_state = old_state;
				thing.UpdateImage();
				return false;
			}

			surface.Hold (thing, "left_shelf");
			thing.PlayDropSound ();
			return true;
		}
		public static bool Over_makeup(ObjectView makeup, ObjectView brush)
		{
			var capture = new BrushCapture();
			capture.target = brush;
			if (!capture.target.Object.Moving)
				return false;
			// Rotation starts only from 0 degrees, so repeated calls do not restart the half turn.
			if (capture.target.GetRotationDegrees() == 0)
				SceneNode.RunAnimation(0.2, capture.RotateHalfTurn);
			return true;
		}
		public static void Over_makeup_stop(ObjectView subject)
		{
			var handler = new ResetRotationHandler();
			handler.target = subject;
			SceneNode.RunAnimation(0.2, handler.ResetRotation);
		}
		public static bool Drawer_subview_check(ObjectView drawer, CCPoint p)
		{
			// drawer_height is the height value plus half the object's height. With Center.Y 120,
			// a value of 50 and a Height of 60, that is 80, leaving an opening of 40.
			int drawer_height = (int)(drawer.Object.Value("height") + drawer.Object.Height / 2);
			// A drawer open less than 5 accepts nothing. Points under Y 15 are accepted once the
			// drawer is open.
			if (drawer.Object.Center.Y - drawer_height < 5)
				return false;
			if (p.Y < 15)
				return true;
			// When this returns true, the drawer accepts points under Y 40 only if the opening
			// exceeds 10; otherwise the limit is 60.
			if (DeviceReport.AlwaysTrue())
			{
				if (drawer.Object.Center.Y - drawer_height > 10 && p.Y < 40)
					return true;
				return false;
			}
			if (drawer.Object.Center.Y - drawer_height > 10 && p.Y < 60)
				return true;
			return false;
		}
		public static bool Bag_subview_check(ObjectView bag, CCPoint p)
		{
			// Bag, plate and toaster accept points below fixed heights of 40, 20 and 25.
			if (p.Y < 40)
				return true;
			return false;
		}
		public static bool Plate_subview_check(ObjectView bag, CCPoint p)
		{
			if (p.Y < 20)
				return true;
			return false;
		}
		public static bool Toaster_subview_check(ObjectView bag, CCPoint p)
		{
			if (p.Y < 25)
				return true;
			return false;
		}
		public static bool Bread_subview_check(ObjectView bag, CCPoint p)
		{
			// Bread refuses drops while hovering or buttered, and otherwise accepts points right
			// of X 50.
			if (bag.Object.Position_state.IsEqualToString("poster_hover_stop"))
				return false;
			if (bag.Object.Position_state.IsEqualToString("butter_bread"))
				return false;
			if (p.X > 50)
				return true;
			return false;
		}
		public static bool Wheelchair_subview_check(ObjectView chair, CCPoint p)
		{
			// The wheelchair band is 80 high, and the car band is 120.
			return p.Y < 80;
		}
		public static bool Car_subview_check(ObjectView chair, CCPoint p)
		{
			return p.Y < 120;
		}
		public static bool Bumpercar_subview_check(ObjectView chair, CCPoint p)
		{
			// The bumpercar needs both Y < 20 and X < 167; the negated test also rejects a NaN Y.
			if (!(p.Y < 20))
				return false;
			return p.X < 167;
		}
	}
}
