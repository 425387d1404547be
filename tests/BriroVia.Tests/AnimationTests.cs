using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;
using static BriroVia.Tests.AppRun;

namespace BriroVia.Tests
{
	// Object animations in the activity room (505,101 in Assets/house.plist): the handlers its objects name run from
	// AnimationPlayback.AnimationPlayer — an init (animation_name) on an object's first draw, a per-frame handler (animator)
	// every frame while its room is the active one, a tap handler (method) on a tap. The room's objects: a clock whose
	// Clock_init takes the three hands (animators Hour_hand, Minute_hand, Second_hand) into it; a flag (animator Flag: a new
	// colour every 16 frames); bed1, whose Blanket_init takes the blanket into it, and a lamp (tap Bed_light: bed1's light);
	// a light switch that is on (init Lightswitch_init, tap Lightswitch: the lever shows when it is off); a keyboard (tap
	// Keyboard: its click sound); a calendar whose handler names no Animations method has.
	public class AnimationTests
	{
		private const string Activity = "\"activity.png\" at (0, 0) size 1024x768 visible=yes";
		private const string Nursery = "\"nursery.png\" at (0, 0) size 1024x768 visible=yes";
		private const string Left = "tap 29 300";
		private const string Right = "tap 993 300";
		private const string Lamp = "tap 120 500";
		private const string Switch = "tap 575 325";
		private const string Keyboard = "tap 840 520";
		private const string Calendar = "tap 430 160";

		// Starts the app and, from its menu, follows a link to the activity room; waits until the room fills the screen.
		private static Driver EnterActivity()
		{
			return Enter("room/505/101", Activity);
		}

		// The dump's line of the sprite showing the image (null if none).
		private static Match Sprite(string dump, string image)
		{
			return dump.Split('\n').Select(l => SpriteLine.Match(l)).FirstOrDefault(m => m.Success && m.Groups[2].Value == image);
		}

		// The images shown in the sprites of the object view that shows the image, and in the views nested in it.
		private static List<string> Nested(string dump, string image)
		{
			string[] lines = dump.Split('\n');
			int at = Array.FindIndex(lines, l => l.Contains("\"" + image + "\""));
			Assert.True(at > 0, image + " is not on screen");
			int owner = Indent(lines[at - 1]);
			var images = new List<string>();
			for (int i = at; i < lines.Length && Indent(lines[i]) > owner; i++)
			{
				Match m = SpriteLine.Match(lines[i]);
				if (m.Success)
					images.Add(m.Groups[2].Value);
			}
			return images;
		}

		// The flag's image in each of the dumps taken every 3 frames for 36 frames.
		private static List<string> FlagImages(Driver app)
		{
			var images = new List<string>();
			for (int i = 0; i < 12; i++)
			{
				app.Run("frames 3");
				string dump = app.Run("dump");
				string shown = new[] { "flag0.png", "flag1.png", "flag2.png", "flag3.png" }.FirstOrDefault(f => Sprite(dump, f) != null);
				Assert.True(shown != null, "the flag is not on screen");
				images.Add(shown);
			}
			return images;
		}

		// Init: on the first draw of the room Clock_init has taken the hands into the clock (their per-frame handlers turn
		// them to the local time), Blanket_init the blanket into the bed, and Lightswitch_init hidden the lever, the switch being on.
		[Fact]
		public void TheInitHandlersRunWhenTheRoomIsFirstDrawn()
		{
			Driver app = EnterActivity();
			string room = app.Run("dump");

			Assert.Equal(new[] { "clock.png", "hour_hand.png", "minute_hand.png", "second_hand.png" }, Nested(room, "clock.png"));
			// the 10x40 hour hand turned by 30 degrees an hour: the width of its box on screen
			DateTime now = DateTime.Now;
			double hour = 30 * (now.Hour % 12 + now.Minute / 60d) * Math.PI / 180;
			double width = 10 * Math.Abs(Math.Cos(hour)) + 40 * Math.Abs(Math.Sin(hour));
			Assert.InRange(Number(Sprite(room, "hour_hand.png"), 5), width - 0.6, width + 0.6);

			Assert.Equal(new[] { "bed.png", "blanket.png" }, Nested(room, "bed.png"));
			Assert.Contains("\"blanket.png\" at (360, 460) size 100x50 visible=yes opacity=255", room);

			Assert.Contains("\"lever.png\" at (620, 313) size 10x24 visible=yes opacity=0", room);
		}

		// Per frame: Flag gives the flag a new image every 16 frames while its room is the active one; once the arrow
		// has made the room next door the active one, the flag keeps its image while its room slides away.
		[Fact]
		public void PerFrameHandlersRunOnlyInTheActiveRoom()
		{
			Driver app = EnterActivity();
			Assert.True(FlagImages(app).Distinct().Count() >= 2, "the flag did not change in its room");

			app.Run(Left);
			app.Run("frames 2");
			List<string> leaving = FlagImages(app);
			Assert.Single(leaving.Distinct());
			WaitFor(app, Nursery);
		}

		// Tap: the lamp switches bed1's light (its image) on and off, the light switch shows and hides the lever, the
		// keyboard clicks.
		[Fact]
		public void TapHandlersRunOnATap()
		{
			Driver app = EnterActivity();
			app.Run("log");

			Assert.Contains("\"bed_lit.png\" at (200, 430) size 260x110 visible=yes", Do(app, Lamp, 10));
			Assert.Contains("\"bed.png\" at (200, 430) size 260x110 visible=yes", Do(app, Lamp, 10));
			Assert.Contains("\"lever.png\" at (620, 313) size 10x24 visible=yes opacity=255", Do(app, Switch, 10));
			Assert.Contains("\"lever.png\" at (620, 313) size 10x24 visible=yes opacity=0", Do(app, Switch, 10));
			Assert.DoesNotContain("sound start", app.Run("log"));
			Do(app, Keyboard, 10);
			Assert.Contains("sound start", app.Run("log"));
		}

		// A handler name that no Animations method has (the calendar's init, animator and tap) is
		// skipped: nothing is reported, a tap does nothing, and the other objects go on animating.
		[Fact]
		public void AHandlerNameWithoutAMethodIsSkipped()
		{
			Driver app = EnterActivity();
			string room = app.Run("dump");
			Assert.Contains("\"calendar.png\" at (400, 120) size 60x80 visible=yes opacity=255", room);

			Assert.Contains("\"calendar.png\" at (400, 120) size 60x80 visible=yes opacity=255", Do(app, Calendar, 10));
			Assert.DoesNotContain("error report", app.Run("log"));
			Assert.True(FlagImages(app).Distinct().Count() >= 2, "the flag stopped after the calendar");
		}

		// An init runs once for each view. Leaving the room disposes of its views; coming back builds new
		// ones, and their inits run again: the hands are in the new clock, the blanket in the new bed, the lever hidden again.
		[Fact]
		public void TheViewsBuiltOnComingBackRunTheirInitsAgain()
		{
			Driver app = EnterActivity();
			// the arrows change no room while the switch into this one is still finishing (RoomLayer.IsDragging)
			app.Run("frames 30");
			app.Run(Left);
			WaitFor(app, Nursery);
			Assert.DoesNotContain("activity.png", Do(app, "frames 30", 10));

			app.Run(Right);
			string room = WaitFor(app, Activity);
			Assert.Equal(new[] { "clock.png", "hour_hand.png", "minute_hand.png", "second_hand.png" }, Nested(room, "clock.png"));
			Assert.Equal(new[] { "bed.png", "blanket.png" }, Nested(room, "bed.png"));
			Assert.Contains("\"lever.png\" at (620, 313) size 10x24 visible=yes opacity=0", room);
		}
	}
}
