/*
 * Static drop handlers decide whether one scene object may be placed onto or into another
 * (clothing into a bag, fruit into baskets and a juicer, products onto a scanner, trolley, rollers
 * and conveyor) and carry the placement out. Most come in pairs: a "_test" method on DHObject
 * models only answers yes or no, and a method on ObjectView views repeats those checks, reparents
 * the item with Hold under a named slot, clamps its Center inside the target and sets scale, depth
 * or layer. Some handlers start eased animations through SceneNode.RunAnimationCore, passing
 * callbacks of a small state object built for that call. False rejects the drop.
 */
using System;
using CocosSharp;
using Scheduling;
using Scene;
using App.Options;
using Collections2;
using Utilities;
using Easing;
using Resources;
using ExtensionMethods;

namespace BriroVia
{
	partial class Interactions
	{
		public static bool Cs_put_in_bag(ObjectView item, ObjectView bag)
		{
			// The state object is built before any check so it can later carry the bag into the
			// animation callbacks.
			BagState bag_state = new BagState();
			bag_state.nameplate = bag;

			//   Clothing
			if (!item.Object.IsType("Cs_clothing"))
			{
				return false;
			}

			// A bag held by the Room refuses items; an unheld bag, or one held by anything else,
			// accepts them.
			if (bag.Object.Held)
			{
				if (bag.Object.Held_by.IsType("Room"))
				{
					return false;
				}
			}

			CCPoint position = item.GetLogicalPosition();

			// The drop point is converted into the bag's coordinates and must lie in its lower
			// half; with bag height 200, a point at Y 120 exceeds 100 and is rejected.
			if (item.GetParentNode().ConvertPointBetween(position, bag).Y > bag.Object.Height / 2f)
			{
				return false;
			}

			bag.Hold(item, "interacted");

			item.ScaleY = 0.6f;

			// Keeps the right edge 5 units inside the bag: with bag width 300, item width 60 and
			// center 290, 320 > 295, so center becomes 300 - 30 - 5 = 265. Y set here is
			// overwritten below.
			if (item.Object.Center.X + item.Object.Width / 2f > bag.Object.Width - 5f)
			{
				item.Object.Center = new CCPoint(bag.Object.Width - item.Object.Width / 2f - 5f, 0);
			}

			// Left clamp: with item width 60 and center 30, 30 < 35, so center moves to 40.
			if (item.Object.Center.X < item.Object.Width / 2f + 5f)
			{
				item.Object.Center = new CCPoint(item.Object.Width / 2f + 10f, 0);
			}

			item.RoomView.GetSound("schrank1_gbln", false);

			// Y is height × 0.3 − 32 plus NextRandom() % 6; for height 100 that is −2 plus the
			// offset.
			item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Height * 0.6f / 2f - 32f + PlatformHelper.NextRandom() % 6);
			item.UpdateImage();
			item.UpdatePosition();

			// If the bag's "interacted" contents are not an ObjectList, the item stays placed and
			// no further step runs.
			ObjectList objects_on = bag.Object.GetObjectsOn("interacted") as ObjectList;

			if (objects_on == null)
			{
				return true;
			}

			// Once the contents reach the bag's threshold value and the bag rests in an a2_product
			// holder, touch is disabled and a 1.5 s sine animation runs RaiseNameplate, then
			// OccupySeat, with item_state linking the holder's view.
			if (objects_on.Count >= bag.Object.Value(ResourceDecoder.ReadResourceString(27702)))
			{
				if (!bag.Object.Moving && bag.Object.Held)
				{
					if (bag.Object.Held_by.IsType("a2_product"))
					{
						ItemState item_state = new ItemState();
						item_state.nameplateController = bag_state;

						bag.SetTouchEnabled(false);

						item_state.item = bag.RoomView.FindViewForObject(bag.Object.Held_by);

						SceneNode.RunAnimationCore(1.5, 0, EaseType.SineInOut, bag_state.RaiseNameplate, item_state.OccupySeat);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Only the fruit's type is checked; the basket is ignored.
		/// </summary>
		public static bool Fs_place_in_basket_test(DHObject fruit, DHObject basket)
		{
			if (fruit.IsType("a0_fruit"))
			{
				return true;
			}

			return false;
		}

		public static bool Fs_place_in_basket(ObjectView fruit, ObjectView basket)
		{
			// The basket's first subview names the fruit it accepts.
			string basket_name = ((ObjectView)basket.GetSubviewList()[0]).Object.Name;

			if (!fruit.Object.IsType("a0_fruit"))
			{
				return false;
			}

			// A matching fruit is centred at the basket's lower edge, drawn one depth below it,
			// halved in scale and destroyed after 0.25 s.
			if (basket_name.IsEqualToString(fruit.Object.Name))
			{
				fruit.Object.Center = new CCPoint(basket.GetLogicalPosition().X, basket.GetLogicalPosition().Y - basket.Object.Height / 2f);
				fruit.Object.Depth = basket.Object.Depth - 1;

				fruit.ApplyUniformScale(0.5f);

				new DelayedInvoker<ObjectView>(fruit.Destroy, 0.25f);

				return true;
			}

			// A non-matching fruit is still accepted, scaled to 0.8 and drawn two depths above the
			// basket.
			fruit.ApplyUniformScale(0.8f);
			fruit.Object.Depth = basket.Object.Depth + 2;

			return true;
		}

		public static bool Fs_put_in_juicer_test(DHObject fruit, DHObject bag)
		{
			if (!fruit.IsType("a0_fruit"))
			{
				return false;
			}

			// Fruit without a value under this resource key cannot be juiced.
			if (fruit.String(ResourceDecoder.ReadResourceString(17166)) == null)
			{
				return false;
			}

			return true;
		}

		public static bool Fs_put_in_juicer(ObjectView fruit, ObjectView juicer)
		{
			JuicerState juicer_state = new JuicerState();
			juicer_state.label = fruit;
			juicer_state.target = juicer;

			if (!fruit.Object.IsType("a0_fruit"))
			{
				return false;
			}

			if (fruit.Object.String(ResourceDecoder.ReadResourceString(17166)) == null)
			{
				return false;
			}

			Animations.Bother_dog(juicer);

			// The anchor is the juicer's bottom centre, 10 units below, converted through the
			// fruit's parent node relative to the juicer.
			juicer_state.anchorPoint = fruit.GetParentNode().ConvertPointTo(new CCPoint(juicer.Object.Width / 2f, -10), juicer);

			// Depth and layer are zeroed so the fruit draws beneath other objects during the 0.15
			// s ApplyAnchor then DriftUp animation.
			fruit.Animating = true;
			fruit.Object.Depth = 0;
			fruit.Object.Position_state = "fruit";
			fruit.layoutController.SetLayerIndex(0);

			SceneNode.RunAnimationCore(0.15, 0, EaseType.CubicInOut, juicer_state.ApplyAnchor, juicer_state.DriftUp);
		
			return true;
		}

		public static bool Sm_scan(ObjectView item, ObjectView beep)
		{
			ScanInitializer scan = new ScanInitializer();

			if (!item.Object.IsType("a2_product"))
			{
				return false;
			}

			// A product moving left is not scanned.
			if (item.Object.Vector_x < 0)
			{
				return false;
			}

			DateTime initial_time = DateTime.UtcNow;

			// While the beep flag is set, further scans return true without restarting;
			// Sm_scan_stop clears it.
			if (beep.Object.Bool("beep_sound_on"))
			{
				return true;
			}

			beep.Object.BoolValue("beep_sound_on", true);
			beep.Object.ObjectValue("beep_sound_time", initial_time);

			// The scanner view is found via the object named "beep", stopped and reset to full
			// opacity before the 0.2 s DimScanner then StartScan animation.
			DHObject set = DeviceReport.GetObjectsByName()["beep"];

			scan.scanner = item.RoomView.FindViewForObject(set);
			scan.scanner.StopAllActions();
			scan.scanner.SetOpacityValue(1f);

			SceneNode.RunAnimationCore(0.2, 0, EaseType.LinearInOut, scan.DimScanner, scan.StartScan);

			beep.PlaySound();

			return true;
		}

		public static void Sm_scan_stop(ObjectView Object)
		{
			Object.InteractingWith.Object.BoolValue("beep_sound_on", false);
		}

		public static bool Sm_put_in_trolley_test(DHObject item, DHObject bag)
		{
			// Items taller than 100 must be products and nothing above 255 fits: a 120-high
			// non-product fails, a 120-high product passes.
			if (item.Height > 100)
			{
				if (!item.IsType("a2_product"))
				{
					return false;
				}
			}

			if (item.Height > 255)
			{
				return false;
			}

			if (!bag.Held)
			{
				return true;
			}

			if (bag.Held_by.IsType("Room"))
			{
				return false;
			}

			return true;
		}

		public static bool Sm_put_in_trolley(ObjectView item, ObjectView bag)
		{
			if (item.Object.Height > 100)
			{
				if (!item.Object.IsType("a2_product"))
				{
					return false;
				}
			}

			if (item.Object.Height > 255)
			{
				return false;
			}

			if (bag.Object.Held)
			{
				if (bag.Object.Held_by.IsType("Room"))
				{
					return false;
				}
			}

			// Products need X between 20 and the trolley width; other items need their left edge
			// at 35 or more; all need their top edge at most 150, so height 80 at Y 120 (top 160)
			// is rejected.
			var intersection_point = item.GetParentNode().ConvertPointBetween(item.GetLogicalPosition(), bag);

			if (item.Object.IsType("a2_product"))
			{
				if (intersection_point.X < 20)
				{
					return false;
				}

				if (intersection_point.X > bag.Object.Width)
				{
					return false;
				}
			}
			else
			{
				if (intersection_point.X - item.Object.Width / 2f < 35)
				{
					return false;
				}
			}

			if (intersection_point.Y + item.Object.Height / 2f > 150)
			{
				return false;
			}

			bag.Hold(item, "inside");

			if (item.Object.IsType("Cs_clothing"))
			{
				// Clearing Position_state makes clothing switch to its default image.
				item.Object.Position_state = "";
				item.UpdateImage();
			}

			item.ApplyUniformScale(0.95f);

			if (item.Object.IsType("a2_product"))
			{
				// Products stay between 65 and width − 35; other items keep edges 35 from the left
				// and 25 from the right.
				if (item.Object.Center.X > bag.Object.Width - 35)
				{
					item.Object.Center = new CCPoint(bag.Object.Width - 35, 0);
				}

				if (item.Object.Center.X < 65)
				{
					item.Object.Center = new CCPoint(65, 0);
				}
			}
			else
			{
				if (item.Object.Center.X + item.Object.Width / 2f > bag.Object.Width - 25f)
				{
					item.Object.Center = new CCPoint(bag.Object.Width - item.Object.Width / 2f - 25f, 0);
				}

				if (item.Object.Center.X < item.Object.Width / 2f + 35)
				{
					item.Object.Center = new CCPoint(item.Object.Width / 2f + 35, 0);
				}
			}

			item.PlayDropSound();

			// The drop sound's name comes from a string on the bag, played at 0.6 volume.
			item.RoomView.GetSound(bag.Object.String(ResourceDecoder.ReadResourceString(13664)), false).Volume = 0.6f;

			// The same random value offsets Y and becomes the layer index, so items set higher are
			// also layered higher.
			float rand = PlatformHelper.NextRandom() % 21;

			item.Object.Center = new CCPoint(item.Object.Center.X, -item.Object.Height / 2f + 105f + rand);
			item.layoutController.SetLayerIndex((int)rand);
			item.UpdatePosition();

			return true;
		}

		public static bool Sm_rollers_place_test(DHObject item, DHObject bag)
		{
			if (item.IsType("a2_product"))
			{
				if (item.Height > 140)
				{
					return false;
				}
			}

			return true;
		}

		public static bool Sm_rollers_place(ObjectView item, ObjectView bag)
		{
			if (item.Object.IsType("a2_product"))
			{
				// A too-tall product is nudged up 2 units before the drop is rejected.
				if (item.Object.Height > 140)
				{
					item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Center.Y + 2);
					return false;
				}
			}

			// Horizontal motion is zeroed before holding; Y = −height/2 aligns the item's bottom
			// with the rollers.
			item.Object.Vector_x = 0;
			bag.Hold(item, "on_rollers");
			item.Object.Position_state = "";
			item.UpdateImage();
			item.PlayDropSound();
			item.Object.Center = new CCPoint(item.Object.Center.X, -item.Object.Height / 2f);
			return true;
		}

		public static bool Sm_conveyer_place_test(DHObject item, DHObject bag)
		{
			if (item.IsType("a2_product"))
			{
				if (item.Height > 140)
				{
					return false;
				}
			}

			return true;
		}

		public static bool Sm_conveyer_place(ObjectView item, ObjectView bag)
		{
			if (item.Object.IsType("a2_product"))
			{
				if (item.Object.Height > 140)
				{
					item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Center.Y + 2);
					return false;
				}
			}

			Console.WriteLine("on_conveyer");

			item.Object.Vector_x = 0;
			bag.Hold(item, "on_conveyer");
			item.Object.Position_state = "";
			item.UpdateImage();
			item.PlayDropSound();
			// As in the trolley, one random value sets both Y offset and layer.
			float rand = PlatformHelper.NextRandom() % 20;
			item.Object.Center = new CCPoint(item.Object.Center.X, -item.Object.Height / 2f + rand);
			item.UpdatePosition();
			item.layoutController.SetLayerIndex((int)rand);

			return true;
		}

		public static bool Fs_put_in_bag_test(DHObject item, DHObject bag)
		{
			// Only bunny baskets or fruit go in; the same Room-holder rule as the other bags
			// applies.
			if (!(item.IsType("a0_bunny_basket") || item.IsType("a0_fruit")))
			{
				return false;
			}

			if (!bag.Held)
			{
				return true;
			}

			if (bag.Held_by.IsType("Room"))
			{
				return false;
			}

			return true;
		}
	}

}
