/*
 * Static handlers that each take an ObjectView, read or flip per-object flags and values ("on",
 * "frame", "hand_frame"), set the State string that drives the view's image, and then refresh
 * images or sounds. Several reach sibling views in the same room by name, such as "bed1" and the
 * two light switches, so one action keeps linked objects in step. Fireplace counts down a stored
 * value on each call.
 */
using System;
using App.Options;
using CocosSharp;
using ExtensionMethods;
using HomeLayout.Scenes;
using Scene;
using Utilities;

namespace BriroVia
{
	partial class Animations
    {
		public static void Hat_holder(ObjectView objectView)
		{
            if (objectView.GetSubviewList().Count == 0)
                return;
            // Each subview that is not currently moving is snapped to the horizontal middle and
            // top edge of the holder's "hat_position" rect, and its position state is cleared.
            // Moving items are left where they are.
            foreach (ObjectView item in objectView.GetSubviewList())
            {
                if (item.Object.Moving)
                    continue;
                CGRect rect = objectView.Object.GetRectForFetcher("hat_position", false).GetRect();
                item.Object.Center = new CCPoint(CGRect.GetMidX(rect), CGRect.GetMinY(rect));
                item.SetLogicalPosition(item.Object.Center);
                item.Object.Position_state = "";
                item.UpdateImage();
            }
		}

		public static void Bed_light(ObjectView objectView)
		{
			var view = objectView.RoomView.FindViewByName("bed1");
			// This flips "on" first, so the State below follows the new value: "0" when on, empty
			// when off.
			view.Object.BoolValue("on", !view.Object.Bool("on"));
			if (!view.Object.Bool("on"))
				view.Object.State = "";
			else
				view.Object.State = "0";
			view.UpdateImage();
		}

		public static void Alarm_blink(ObjectView view)
		{
            // Millisecond / 100 gives 0–9, so the overlay is visible for the first half of each
            // second. For example, 730 ms gives 7, which hides it.
            int index = DateTime.UtcNow.Millisecond / 100;
            view.Overlaysprite.Visible = (index < 5);
		}

		public static void Alarm_toggle(ObjectView view) {
			// The first call creates and starts the clip. Later calls stop or resume that same
			// clip.
			if (view.BackgroundSound == null) {
                view.PlayBackgroundSound("alarm_clock_2.ogg");
			} else if (view.BackgroundSound.GetIsPlaying()) {
				view.BackgroundSound.StopClip();
			} else {
				view.BackgroundSound.PlayClip();
			}
			Bother_dog(view);
		}
        public static void Hospital_alarm_toggle(ObjectView view)
        {
            if (view.SoundPlaying)
            {
                view.StopSound();
                return;
            }
            view.PlaySound();
            Bother_dog(view);
        }

		public static void Blanket_init(ObjectView view)
		{
			var blanket = view.RoomView.FindViewByName("blanket");
			if (blanket == null)
				return;
			view.AddSubview(blanket);
			// The blanket's right edge lines up with the content's right edge, and it is centred
			// vertically. A width of 200 and a blanket width of 60 give x = 170.
			blanket.SetLogicalPosition(new CCPoint(view.GetContentRect().Size.Width - blanket.GetDisplayRect().Size.Width / 2f, view.GetContentRect().Size.Height / 2f));
		}

		public static void Shaver(ObjectView shaver)
		{
			// The sound stops once the shaver stops moving, and it starts only while the shaver
			// moves and nothing is playing.
			if (shaver.BackgroundSound != null && shaver.BackgroundSound.GetIsPlaying())
			{
				if (!shaver.Object.Moving)
					shaver.BackgroundSound.StopClip();
				return;
			}
			if (!shaver.Object.Moving)
				return;
			shaver.PlayBackgroundSound("m170_shaver_m_start.ogg").SetVolume(1f);
		}

		public static void Fireplace(ObjectView fire)
		{
			var on = fire.Object.Bool("on");
			if (!on)
			{
				fire.Object.State = "";
				fire.UpdateImage();
				fire.StopBackgroundSound();
				return;
			}
			fire.PlayBackgroundSound("fire.ogg");
			fire.BackgroundSound.SetVolume(0.47f);
			fire.SetHidden(false);
			// Below 1, a new frame from 0–3 is drawn, with repeats of the current one re-drawn,
			// and the countdown resets to 5. Otherwise it drops by 1, so the frame changes on
			// every sixth call.
			if (fire.Object.Value("time_to_change") < 1f)
			{
				var val = (int)fire.Object.Value("frame");
				var num = PlatformHelper.NextRandom() % 4;
				while (num == val)
					num = PlatformHelper.NextRandom() % 4;
				fire.Object.ValueValue("frame", num);
				fire.Object.ValueValue("time_to_change", 5d);
				fire.Object.State = num.ToString();
				fire.UpdateImage();
				return;
			}
			fire.Object.ValueValue("time_to_change", fire.Object.Value("time_to_change") - 1f);
		}

		public static void Toggle_fireplace(ObjectView fireView) {
			fireView.Object.BoolValue("on", !fireView.Object.Bool("on"));
			var bed = fireView.RoomView.FindViewByName("bed1");
			bed.Object.BoolValue("on", !bed.Object.Bool("on"));
			Lightswitch_back(fireView.RoomView.FindViewByName("lightswitch_back"));
		}

		public static void Tv_switch(ObjectView s) {
			var tv = s.RoomView.FindViewByName("tv");
			tv.ToggleVideo();
			Tv(tv);
		}

		public static void Lightswitch_parents(ObjectView objectView) {
			var b = objectView.RoomView.FindViewByName("bed1");
			ObjectView sw = objectView;
			b.Object.BoolValue("on", !b.Object.Bool("on"));
			if (b.Object.Bool("on"))
			{
				b.Object.State = "0";
				sw.Object.State = "on";
			}
			else
			{
				b.Object.State = "";
				sw.Object.State = "";
			}
			sw.UpdateImage();
			b.UpdateImage();
			// Whichever of the two switches was used, the other one copies its State.
			var p = sw.RoomView.FindViewByName(sw.Object.Name.IsEqualToString("lightswitch_back") ? "lightswitch" : "lightswitch_back");
			p.Object.State = sw.Object.State;
			p.UpdateImage();
		}

		public static void Changemusic(ObjectView v) {
			var index = (int)v.Object.Value ("hand_frame");
			// The index cycles 0→1→2→3→0. Boysroommusic reads the stored new value, so it must be
			// written first.
			index = (index + 1) % 4;
			v.Object.ValueValue ("hand_frame", index);
			Boysroommusic (v);
			v.Object.State = "" + index;
		}

		public static void Boysroommusic(ObjectView v) {
			string fn;
			int music_data = (int)v.Object.Value ("hand_frame");
			// Values 1 and 3 share a track, and 0 or any other value falls back to the default.
			if (music_data == 1)
				fn = "25.mp3";
			else if (music_data == 2)
				fn = "28.mp3";
			else if (music_data == 3)
				fn = "25.mp3";
			else
				fn = "24.mp3";
			// The parent node is cast to RoomLayer, and its active plot is cleared before the
			// chosen track is played.
			DHObject oven_electro = DeviceReport.GetCachedObject ("play_music_oven");
			((RoomLayer)v.RoomView.GetParentNode ()).ClearActivePlot ();
			Ps_stores_background (fn, oven_electro, (RoomLayer)v.RoomView.GetParentNode ());
		}
	}
}
