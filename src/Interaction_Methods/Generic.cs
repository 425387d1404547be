/*
 * Static interaction handlers that each take two views, check preconditions in order and return
 * false at the first failed check, or act and return true. Most successful handlers move one
 * object into a named holding slot of another with Drop and Hold, then set its Center and call
 * UpdatePosition. Put_over_plate and Put_over_plate_stop share the "moved" flag, setting it true
 * and false after a 0.2 delay. Hold_tray stacks trays under "TrayStack", and Hold_on_tray follows
 * that stack to the top tray before placing an item.
 */
using System;
using CocosSharp;
using ExtensionMethods;

namespace BriroVia
{
	internal partial class Interactions
	{
		public static bool Food_on_plate(ObjectView plate, ObjectView spatula)
		{
			// Stays null unless the slot loop below finds a free slot, so null afterwards means
			// every slot is taken.
			string fork_size = null;
			ObjectView food;

			if (spatula.GetSubviewList ().Count == 0) {
				return false;
			}

			if (!plate.Object.IsType("food")) {
				return false;
			}

			if (plate.Object.Position_state.IsEqualToString("fork"))
			{
				return false;
			}

			DictionaryTypes.PlistDictionary holding = plate.Object.Holding;
			// A plate that already holds anything under the "food" key rejects more food.
			Collections2.ObjectList foods = holding != null ? holding ["food"] as Collections2.ObjectList : null;

			if (foods != null && foods.Count > 0) {
				return false;
			}

			// pick the first free place on the plate
			foreach (string size in new string[] { "XTRA", "MED", "L", "RED" }) {
				holding = plate.Object.Holding;
				Collections2.ObjectList things = holding != null ? holding.ObjectForKey (size) as Collections2.ObjectList : null;

				if (things == null || things.Count == 0) {
					fork_size = size;
					break;
				}
			}

			if (fork_size == null) {
				return false;
			}

			if (!plate.IsTouchEnabled()) {
				return false;
			}

			// check if adding food
			if (plate.GetSubviewList ().Count > 3) {
				return false;
			}

			// The spatula is refused if its speed is above 200 or its Vector_y is below 1.
			if (spatula.Object.MovingSpeed () > 200) {
				return false;
			}

			if (spatula.Object.Vector_y < 1f) {
				return false;
			}

			food = spatula.GetSubviewList () [0] as ObjectView;

			// check plate position
			if (plate.GetParentNode().ConvertPointBetween (plate.GetLogicalPosition(), plate.RoomView).Y < food.GetParentNode().ConvertPointBetween (food.GetLogicalPosition(), plate.RoomView).Y)
			{
				return false;
			}

			if (!food.IntersectsWith (plate))
			{
				return false;
			}

			// Computed before Drop and Hold run, using the food's parent node as it is at this
			// point.
			var food_position = plate.ConvertPointTo(food.GetLogicalPosition(), food.GetParentNode());

			spatula.Drop(food);
			plate.Hold(food, fork_size);

			// Each slot has its own offset on the plate; for a 100 by 60 plate: XTRA (50, 33), MED
			// (25, 24), L (75, 23), RED (50, 13).
			if (fork_size.IsEqualToString ("XTRA"))
			{
				food.Object.Center = new CCPoint (plate.Object.Width / 2, plate.Object.Height / 2 + 3);
			}
			else if (fork_size.IsEqualToString ("MED"))
			{
				food.Object.Center = new CCPoint (plate.Object.Width / 4, plate.Object.Height / 3 + 4);
			}
			else if (fork_size.IsEqualToString ("L"))
			{
				food.Object.Center = new CCPoint (plate.Object.Width / 4 * 3, plate.Object.Height / 3 + 3);
			}
			else if (fork_size.IsEqualToString ("RED"))
			{
				food.Object.Center = new CCPoint (plate.Object.Width / 2, plate.Object.Height / 4 -2);
			}

			food.StopPositionAction();
			// Any running position action is stopped first, then the position captured before the
			// transfer is applied.
			food.SetLogicalPosition (food_position);
			food.UpdatePosition();

			if (plate.Object.GetHolderOfType ("RTindicator") != null) {
				plate.Object.GetHolderOfType ("RTindicator").NeedsFetcherUpdate = true;
			}

			spatula.Object.BoolValue ("right_tool_size", false);
			plate.RoomView.GetSound ("anim_right_tool", false);

			return true;
		}

		public static void Put_over_plate_stop(ObjectView subject)
		{
			// Objects in the "on_tray" state keep their "moved" flag.
			if (subject.Object.State.IsEqualToString("on_tray"))
				return;

			// Clears the "moved" flag that Put_over_plate sets, after the same 0.2 delay.
			Scene.SceneNode.RunAnimation(0.2, () =>
				{
					subject.Object.BoolValue("moved", false);
				});
		}

		public static bool Put_over_plate(ObjectView plate, ObjectView fork)
		{
			ObjectView the_fork = fork;

			if (!fork.Object.Moving) {
				return false;
			}

			if (!plate.IsTouchEnabled()) {
				return false;
			}

			// don't pick up fork if it has food on it

			if (fork.GetSubviewList ().Count > 0) {
				return false;
			}

			// Needs at least one subview on the plate, while the fork must have none.
			if (plate.GetSubviewList ().Count == 0) {
				return false;
			}

			Scene.SceneNode.RunAnimation(0.2, () =>
				{
					the_fork.Object.BoolValue("moved", true);
				});

			return true;
		}

		public static bool Fork_food(ObjectView food, ObjectView fork)
		{
			if (fork.GetSubviewList ().Count > 0) {
				return false;
			}
			
			if (!fork.Object.Moving) {
				return false;
			}

			if (!food.IsTouchEnabled()) {
				return false;
			}

			if (!food.Object.IsHeld) {
				return false;
			}

			if (!food.Object.Held_by.IsType ("food")) {
				return false;
			}

			// A fixed point (10, 20) in the fork's space is converted into the food's space and
			// must fall inside the food's content rectangle.
			CCPoint forkPosition = new CCPoint(10,20);

			CCPoint foodPosition = food.ConvertPointTo(forkPosition, fork);

			if (!CGRect.ContainsPoint(food.GetContentRect(), foodPosition)) {
				return false;
			}

			// The food leaves its current holder before the fork holds it in the "MED" slot.
			food.Object.Held_by.Drop(food.Object);
			fork.Hold(food, "MED");

			return true;
		}

		public static bool Hold_tray(ObjectView trayView, ObjectView holder) {

			if (trayView == null || holder == null) {
				return false;
			}

			if (holder.GetSubviewList ().Count > 0) {
				return false;
			}

			if (!trayView.Object.IsType ("tray_holder")) {
				return false;
			}

			// The tray is centred in the holder and gets position state "tray_stack" before its
			// image is refreshed.
			holder.Hold(trayView, "TrayStack");
			trayView.Object.Center = new CCPoint(holder.Object.Width/2, holder.Object.Height/2);
			trayView.UpdatePosition();
			trayView.Object.Position_state = "tray_stack";
			trayView.UpdateImage();

			return true;
		}


		public static bool Hold_on_tray(ObjectView thing, ObjectView trayView)
		{
			if (trayView == null) {
				return false;
			}

			if (!trayView.IsTouchEnabled()) {
				return false;
			}

			if (thing == null) {
				return false;
			}

			if (thing.Object.IsType ("tray_holder")) {
				return false;
			}

			// Anything over 100 in height or width cannot go on a tray.
			if (thing.Object.Height > 100) {
				return false;
			}

			if (thing.Object.Width > 100) {
				return false;
			}

			DHObject holder = trayView.Object;

			DictionaryTypes.PlistDictionary holding = holder.Holding;

			Collections2.ObjectList things;

			if (holding != null) {
				things = holding.ObjectForKey ("TrayStack") as Collections2.ObjectList;
			} else {
				things = null;
			}

			// Follows the TrayStack chain to the topmost tray: if A holds B and B's TrayStack slot
			// is empty, holder ends as B.
			while (things != null && things.Count > 0) {
				holder = things [0] as DHObject;
				things = holder.GetObjectsOn ("TrayStack") as Collections2.ObjectList;
			}

			// Switches to the top tray's view so the geometry checks and Hold below use it.
			if (!ReferenceEquals (holder, trayView.Object)) {
				trayView = trayView.FindObjectView (holder);
			}

			CCPoint trayPosition = trayView.RoomView.ConvertPointTo(trayView.GetLogicalPosition(), trayView.GetParentNode());
			CCPoint thingPosition = trayView.RoomView.ConvertPointTo(thing.GetLogicalPosition(), thing.GetParentNode());

			if (trayPosition.Y < thingPosition.Y) {
				return false;
			}

			// The thing's left and right edges must lie within the tray's: a tray at x 200 with
			// width 100 spans 150 to 250, so a thing at 240 with width 40 (220 to 260) is refused.
			if (trayPosition.X + trayView.GetDisplayRect ().Size.Width / 2 < thingPosition.X + thing.GetDisplayRect ().Size.Width / 2) {
				return false;
			}

			if (trayPosition.X - trayView.GetDisplayRect ().Size.Width / 2 > thingPosition.X - thing.GetDisplayRect ().Size.Width / 2) {
				return false;
			}

			trayView.Hold(thing, "tray_holder");

			// Clamps X so the thing stays within the tray's width; the Y of 0 here is replaced on
			// the next assignment.
			if (thing.Object.Center.X + thing.Object.Width / 2 > trayView.Object.Width) {
				thing.Object.Center = new CCPoint (trayView.Object.Width - thing.Object.Width/2, 0); 
			}

			if (thing.Object.Center.X < thing.Object.Width / 2) {
				thing.Object.Center = new CCPoint (thing.Object.Width / 2, 0);
			}

			// Sits the thing 11 units below the tray's height, offset by half its own height.
			thing.Object.Center = new CCPoint (thing.Object.Center.X, trayView.Object.Height - 11 - thing.Object.Height / 2);

			// Cake boxes are turned -90 degrees, put in the "on_tray" state and given a fixed Y of
			// tray height minus 15.
			if (thing.Object.IsType ("cake_box")) {
				thing.SetRotationDegrees (-90);
				thing.Object.State = "on_tray";
				thing.UpdateImage (); 
				Holders.Fork (thing);
				thing.Object.Center = new CCPoint (thing.Object.Center.X, trayView.Object.Height - 15);
			}

			if (thing.Object.IsType ("dish_on_counter")) {
				thing.Object.Center = new CCPoint (thing.Object.Center.X, 2);
			}

			if (thing.Object.IsType ("grabby_object")) {
				thing.Object.Center = new CCPoint (thing.Object.Center.X, thing.Object.Center.Y - 10);
			}

			thing.UpdatePosition ();
			thing.PlayDropSound();

			return true;
		}

		public static bool Tray_on_counter(ObjectView tray, ObjectView counter) {

			tray.PlayDropSound();

			// Non-tray objects are accepted with only the drop sound and are not held.
			if (!tray.Object.IsType ("tray_holder")) {
				return true;
			}

			counter.Hold (tray, "tray_holder");
			tray.Object.Center = new CCPoint (tray.Object.Center.X, -10);
			tray.UpdatePosition ();

			return true;
		}

		public static bool Canteen_place_in_basket(ObjectView fruit, ObjectView basket)
		{
			// The fruit is moved to the basket's position less half the basket's height, drawn 10
			// below the basket's depth, scaled to 0.7 and destroyed after 0.25 seconds.
			fruit.Object.Center = new CCPoint (basket.GetLogicalPosition().X, basket.GetLogicalPosition().Y - basket.Object.Height / 2f);
			fruit.Object.Depth = basket.Object.Depth - 10;

			fruit.ApplyUniformScale (0.7f);
			fruit.ScheduleOnce (fruit.Destroy, 0.25f);

			return true;
		}

		public static bool Canteen_place_in_basket_test(DHObject fruit, DHObject basket)
		{
			if (!fruit.IsType ("scalable_food")) {
				return false;
			}

			return true;
		}

		public static bool Prioritise_placement(ObjectView thing, ObjectView surface)
		{
			int z = 0;

			if (!thing.Object.Stackable) 
			{
				return false;
			}

			// A nonzero z_index sets the layer index to z times 200 (z 3 gives 600); PutDownAtMinZ
			// gets z even when it is 0.
			z = (int)surface.Object.Value ("z_index");

			if (z != 0) 
			{
				thing.layoutController.SetLayerIndex(z * 200);
			}

			thing.PutDownAtMinZ (z);

			return true;
		}
	}
}
