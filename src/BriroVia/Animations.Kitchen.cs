/*
 * Static handlers for kitchen-room objects, each given an ObjectView. The init handlers hide the
 * photocopier's printout area, attach clock hands under the clock, and fill tray, saucer, plate,
 * cup and fork stacks with copies of the first stacked object. The photocopier handler copies the
 * paper lying on it into a new view held in the "Printouts" slot and schedules two animations that
 * share one PhotocopierState. Clock-hand handlers set rotation from local time, the fork handlers
 * switch a fork between upright and fallen poses, and the spatula handler moves its first subview
 * to stored coordinates.
 */
using System;
using CocosSharp;
using System.Collections.Generic;
using ExtensionMethods;

namespace BriroVia
{
	partial class Animations
	{
		public static void Photocopier_init(ObjectView view)
		{
			var printouts = view.RoomView.FindViewByName("Printouts");

			// Printouts are hidden before the paper checks, so they stay hidden even when no paper
			// lies on the copier.
			printouts.SetHidden(true);

			var papers = view.Object.GetObjectsOn ("Paper") as Collections2.ObjectList;

			if (papers == null)
				return;

			if (papers.Count == 0) 
				return;

			var paper = view.FindObjectView ((DHObject)papers [0]);

			if (paper == null) {
				Utilities.PlatformHelper.LogMessage ("Photocopier paper view not found");
				return;
			}

			paper.SetHidden (true);
			// The paper stays on the copier in the model but is hidden and placed far off-screen;
			// Photocopier later shows a copy of it instead.
			paper.Object.Center = new CCPoint (-1000, -1000);
		}

		public static void Photocopier(ObjectView view)
		{
			// The state object carries the printouts view and the copied label between the
			// scheduled animation callbacks.
			var state = new PhotocopierState ();
			state.View = view.RoomView.FindViewByName ("Printouts");

			var papers = view.Object.GetObjectsOn ("Paper") as Collections2.ObjectList;

			if (papers == null || papers.Count == 0)
				return;

			var paper_view = papers [0] as DHObject;

			if (paper_view == null)
				return;

			// A copy already in progress, with its sound still playing, is not restarted.
			if (view.SoundPlaying)
				return;
			
			view.PlaySound();

			state.View.SetLogicalPosition (new CCPoint (765, 350));
			state.View.SetHidden (false);
			// Opacity starts at 0, so the printouts become visible only as the fade-in animation
			// raises it.
			state.View.SetOpacityValue (0);



			// A copy of the paper is displayed; the original stays hidden on the copier.
			state.Reference = paper_view.Copy ();

			ObjectView paper = new ObjectView (state.Reference);

			state.LabelView = paper;
			state.LabelView.SetHidden (true);
			view.Hold (state.LabelView, "Printouts");

			// The view is placed using (70,30) first; the model centre is then changed to (124,18)
			// without moving the view again.
			state.Reference.Center = new CCPoint (70, 30);
			state.LabelView.SetLogicalPosition (state.Reference.Center);
			state.Reference.Position_state = "000";
			state.LabelView.UpdateImage ();

			state.Reference.Center = new CCPoint (124, 18);
			state.LabelView.SetTouchEnabled (false);

			state.LabelView.ApplyUniformScale (0.88f);

			Scene.SceneNode.RunAnimationCore (0.2, 0.3, Easing.EaseType.Bounce, state.FadeInLabel, SortKeyCache.Default.OnCancel);
			// Scheduled at 2.7 versus 0.2 for the fade-in, with StartRowAnimation passed where the
			// first call passes a cancel handler.
			Scene.SceneNode.RunAnimationCore (2.7, 0.3, Easing.EaseType.Bounce, state.ShiftRight, state.StartRowAnimation);
		}

		public static void Clock_init(ObjectView clock)
		{
			// Each hand is optional; a found hand is moved under the clock and its animators
			// initialised.
			var hour_hand = clock.RoomView.FindViewByName ("Hour_hand");

			if (hour_hand != null) {
				clock.AddSubview (hour_hand);
				hour_hand.initialiseAnimators ();
			}

			var minute_hand = clock.RoomView.FindViewByName ("Minute_hand");

			if (minute_hand != null) {
				clock.AddSubview (minute_hand);
				minute_hand.initialiseAnimators ();
			}

			var second_hand = clock.RoomView.FindViewByName ("Second_hand");

			if (second_hand != null) {
				clock.AddSubview (second_hand);
				second_hand.initialiseAnimators ();
			}
		}

		public static void Hour_hand(ObjectView hand)
		{
			// The pivot sits near one end of the hand, and the logical position puts that pivot at
			// the centre of the parent's content rect, so the hand turns about the clock centre.
			hand.layoutController.SetPivot (new CCPoint (0.5f, 0.9f));
			hand.SetLogicalPosition (new CCPoint (hand.GetParentNode().GetContentRect().Size.Width / 2, hand.GetParentNode().GetContentRect().Size.Height / 2));

			// 30 degrees per hour plus the minute fraction, e.g. 15:30 local gives (3 + 0.5) * 30
			// = 105 degrees.
			hand.SetRotationDegrees ((float)(30 * ((System.DateTime.UtcNow.ToLocalTime ().Hour % 12) + System.DateTime.UtcNow.ToLocalTime ().Minute / 60d)));
		}

		public static void Minute_hand(ObjectView hand)
		{
			hand.layoutController.SetPivot (new CCPoint (0.5f, 0.9f));
			hand.SetLogicalPosition (new CCPoint (hand.GetParentNode().GetContentRect().Size.Width / 2, hand.GetParentNode().GetContentRect().Size.Height / 2));

			// 6 degrees per whole minute, e.g. minute 45 gives 270; seconds are ignored, so the
			// hand moves in one-minute steps.
			hand.SetRotationDegrees (6 * System.DateTime.UtcNow.ToLocalTime ().Minute);
		}

		public static void Second_hand(ObjectView hand)
		{
			hand.layoutController.SetPivot (new CCPoint (0.5f, 0.7f));
			hand.SetLogicalPosition (new CCPoint (hand.GetParentNode().GetContentRect().Size.Width / 2, hand.GetParentNode().GetContentRect().Size.Height / 2));

			// 6 degrees per whole second, e.g. second 10 gives 60.
			hand.SetRotationDegrees (6 * System.DateTime.UtcNow.ToLocalTime ().Second);
		}

		public static void Init_tray_stack(ObjectView view)
		{
			Engine.ObjectActions.GetInstance ();
			var stack = view.Object.GetObjectsOn ("Tray") as Collections2.ObjectList;
			
			// The stack must hold at least one tray; the first one is the template, hidden and
			// made untouchable.
			var orig = (DHObject)stack [0];

			var orig_view = view.FindObjectView (orig);
			orig_view.SetHidden(true);
			orig_view.SetTouchEnabled(false);
			// A max_objects value of 0 falls back to 10.
			int max = (int)view.Object.Value ("max_objects");
			if (max == 0)
				max = 10;

            int added = stack.Count;

			// Runs while added <= max, adding max - count + 1 copies: with one tray and max 10,
			// ten copies are added.
			while (added <= max) {
				ObjectView new_view = new ObjectView (orig.Copy ());
				view.Hold (new_view, "Tray");
                added++;
			}
        }

		public static void Init_saucer_stack(ObjectView view)
		{
            Engine.ObjectActions.GetInstance();
            var stack = view.Object.GetObjectsOn("Saucer") as Collections2.ObjectList;

			var orig = (DHObject)stack [0];

            var orig_view = view.FindObjectView(orig);
            orig_view.SetHidden(true);
            orig_view.SetTouchEnabled(false);
            int max = (int)view.Object.Value ("max_objects");
			if (max == 0)
				max = 20;

            int added = stack.Count;

            // Same bound as the tray loop: one saucer and the default 20 give twenty copies.
            for (int i = added; i <= max; i++){
				ObjectView new_view = new ObjectView (orig.Copy ());
				view.Hold (new_view, "Saucer");
            }
		}

		public static void Init_plate_stack(ObjectView view)
		{
            Engine.ObjectActions.GetInstance();
            var stack = view.Object.GetObjectsOn("Plate") as Collections2.ObjectList;

			var orig = (DHObject)stack [0];

            var orig_view = view.FindObjectView(orig);
            orig_view.SetHidden(true);
            orig_view.SetTouchEnabled(false);
            int max = (int)view.Object.Value ("max_objects");
			if (max == 0)
				max = 10;

            int added = stack.Count;

            // One plate and the default 10 give ten copies.
            for (int i = added; i <= max; i++) {
                ObjectView new_view = new ObjectView (orig.Copy ());
				view.Hold (new_view, "Plate");
            }
		}

		public static void Init_cup_stack(ObjectView view)
		{
            Engine.ObjectActions.GetInstance();
            var stack = view.Object.GetObjectsOn("Cup") as Collections2.ObjectList;

			var orig = (DHObject)stack [0];
            var orig_view = view.FindObjectView(orig);
            orig_view.SetHidden(true);
            orig_view.SetTouchEnabled(false);
            // A fixed cap of 20 with a strict bound: one cup gives nineteen copies, each set to
            // position state "010" with its image refreshed.
            for (int i = stack.Count; i < 20; i++){
				ObjectView new_view = new ObjectView (orig.Copy ());
				view.Hold (new_view, "Cup");
				new_view.Object.Position_state = "010";
				new_view.UpdateImage ();
			}
		}

		public static void Init_fork_stack(ObjectView view)
		{
            Engine.ObjectActions.GetInstance();
            var stack = view.Object.GetObjectsOn("Fork") as Collections2.ObjectList;

			var orig = (DHObject)stack [0];

            var orig_view = view.FindObjectView(orig);
            orig_view.SetHidden(true);
            orig_view.SetTouchEnabled(false);
            // One fork gives nine copies, for ten in all.
            for (int i = stack.Count; i < 10; i++){
				ObjectView new_view = new ObjectView (orig.Copy ());
				view.Hold (new_view, "Fork");
			}
		}

		public static void Fork_fall(ObjectView fork)
		{
			// A moving fork, or one held by a character or by Fork_stack, is left unchanged.
			if (fork.Object.Moving) {
				return;
			} else if (fork.Object.Held && fork.Object.Held_by.IsType ("Character")) {
				return;
			} else if (fork.Object.Held && fork.Object.Held_by.Name.IsEqualToString ("Fork_stack")) {
				return;
			} else if (fork.Object.Position_state.IsEqualToString ("011")) {
				fork.SetRotationDegrees (0);
				fork.Object.State = "";
				return;
			} else if (!fork.Object.Position_state.IsEqualToString ("")) {
				fork.Object.State = "";
				fork.SetRotationDegrees (0);
				return;
			}

			// A fork that already has a state and sits at -90 degrees has already fallen, so the
			// fall is not repeated.
			if (!fork.Object.State.IsEqualToString ("") && fork.GetRotationDegrees () == -90f)
				return;

			// The view is raised by half the fork's height before it is rotated to -90 degrees.
			fork.SetLogicalPosition (new CCPoint (fork.Object.Center.X, fork.Object.Center.Y + (fork.Object.Height)/2f));

			fork.Object.State = "fall_fork";
			fork.UpdateImage ();

			fork.SetRotationDegrees (-90f);

			Holders.Fork (fork);
        }

        public static void Spatula(ObjectView spatula)
        {
            var num = spatula.GetSubviewList().Count;
            // Without subviews there is nothing to move.
            if(num == 0)
            {
                return;
            }
            // The first subview is treated as the wok.
            var wok = (ObjectView)spatula.GetSubviewList()[0];
            float xValue;
            float yValue;
            // An empty position state selects the pos_x0/pos_y0 pair; any other state selects
            // pos_x/pos_y.
            if (spatula.Object.Position_state.Equals(""))
            {
                xValue = spatula.Object.Value("pos_x0");
                yValue = spatula.Object.Value("pos_y0");
            }
            else {
                xValue = spatula.Object.Value("pos_x");
                yValue = spatula.Object.Value("pos_y");
            }
            // The wok is repositioned only when its X or Y differs from the chosen coordinates.
            if (xValue != wok.GetLogicalPosition().X)
            {
                wok.Object.Center = new CocosSharp.CCPoint(xValue, yValue);
                wok.SetLogicalPosition(wok.Object.Center);
            }
            else if (yValue != wok.GetLogicalPosition().Y)
            {
                wok.Object.Center = new CocosSharp.CCPoint(xValue, yValue);
                wok.SetLogicalPosition(wok.Object.Center);
            }
        }

		public static void Take_fork(ObjectView fork)
		{
			// The fork is made upright and unfallen before Holders.Fork runs.
			fork.SetRotationDegrees (0);
            fork.Object.State = "";
            fork.UpdateImage ();

            Holders.Fork(fork);

            // The rest runs only when the fork ends up held and its parent view is Fork_stack.
            if (!fork.Object.Held)
                return;

            var parent = (ObjectView)fork.GetParentNode();
            if (!parent.Object.Name.IsEqualToString("Fork_stack"))
                return;

            fork.layoutController.SetPivot (new CCPoint (0.5f, 0.5f));
            fork.RoomView.SetViewVisible("Fork_stack_room_view", false);

            var _fork = parent.Object;
            // The clone lets moving forks be removed without changing the list being iterated.
            var objects = ((Collections2.ObjectList)_fork.GetObjectsOn("Fork")).Clone();
            foreach (object item in (Collections2.ObjectList)_fork.GetObjectsOn("Fork"))
            {
                var other = (DHObject)item;
                if (other.Moving)
                    objects.Remove(other);
            }

            // Stops when every fork on the stack is moving.
            if (objects.Count <= 0)
                return;

            var first = (DHObject)objects[0];
            // The first fork that is not moving is looked up within the stack's view.
            var _var = ((ObjectView)fork.GetParentNode()).FindObjectView(first);
            _var.IsHidden();
        }
    }
}
