using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;
using static BriroVia.Tests.AppRun;

namespace BriroVia.Tests
{
	// Effects, physics and the TV in the lab (506,101 in Assets/house.plist). Its objects and the handlers they name: a smoke
	// machine (Smoke_init: an emitter of Effects.Fading.FadingParticle), a sink (Sinkinit, tap Sink: Drop.DroppingParticle),
	// a stove (Stoveinit, tap Stove: StreakEffects.StreakParticle), a fish tank (TankBubbles: DropParticles.ShrinkingDropParticle),
	// a shower that is on (Showerinit: BriroVia.ParticleView), an ATM (Ps_atm_init: a TextLabel; tap Atm: the next digit), a
	// blackboard (Blackboard_init: a RenderNode's texture; custom drag Draw: chalk strokes), a cup (animator Ic_slurpee_cup:
	// its fill, a PolygonNode), a ball with a Box2D body (physics_body; custom drag Physics: a mouse joint; its collision
	// interaction Cradle_ball plays its sound on an impact) and a TV (Tv_init, animator Tv_android, tap Tv: on and off) that
	// plays Assets/videos/tv.mp4, an H.264 stream of 160x90 pictures.
	public class EffectTests
	{
		private const string Lab = "\"lab.png\" at (0, 0) size 1024x768 visible=yes";
		private const string Tv = "tap 860 190";
		private const string Sink = "tap 300 470";
		private const string Stove = "tap 660 620";
		private const string Atm = "tap 85 230";

		// Starts the app and, from its menu, follows a link to the lab; waits until the room fills the screen.
		private static Driver EnterLab()
		{
			return Enter("room/506/101", Lab);
		}

		// Runs the frames and answers the screen.
		private static string After(Driver app, int frames)
		{
			if (frames > 0)
				app.Run("frames " + frames);
			return app.Run("dump");
		}

		// The lab's part of the screen: its room layer, from its background on (other rooms may stay loaded beside it).
		private static string InLab(string dump)
		{
			int start = dump.IndexOf(Lab, StringComparison.Ordinal);
			Assert.True(start >= 0, "the lab is not on screen");
			int end = dump.IndexOf("Game.Levels.PlayLayer", start, StringComparison.Ordinal);
			int gallery = dump.IndexOf("PageGallery.PageGalleryView", start, StringComparison.Ordinal);
			if (end < 0 || (gallery >= 0 && gallery < end))
				end = gallery;
			return end < 0 ? dump.Substring(start) : dump.Substring(start, end - start);
		}

		// The sprites of the given type (or showing the given image) in the lab, in the order of the dump.
		private static Match[] Sprites(string dump, string typeOrImage)
		{
			return InLab(dump).Split('\n').Select(l => SpriteLine.Match(l))
				.Where(m => m.Success && (m.Groups[1].Value == typeOrImage || m.Groups[2].Value == typeOrImage)).ToArray();
		}

		// The emitters the handlers make send out their particles, which move and fade as their classes compute; the
		// ATM's text label shows the next digit on a tap, the cup's fill is a polygon, and a chalk stroke stays on the
		// blackboard's render texture.
		[Fact]
		public void TheLabsEffectsRunFromTheirHandlers()
		{
			Driver app = EnterLab();
			app.Run(Sink);
			app.Run(Stove);
			string before = After(app, 20);

			// a smoke puff fades in as it drifts off: the youngest one is still faint
			Match[] puffs = Sprites(before, "Effects.Fading.FadingParticle");
			Assert.NotEmpty(puffs);
			Assert.All(puffs, p => Assert.Equal("smoke.png", p.Groups[2].Value));
			int young = Array.FindLastIndex(puffs, p => Number(p, 8) < 200);
			Assert.True(young >= 0, "no puff is fading in");
			string after = After(app, 10);
			Match puff = Sprites(after, "Effects.Fading.FadingParticle")[young];
			Assert.True(Number(puff, 8) > Number(puffs[young], 8), "the puff does not fade in");
			Assert.True(Number(puff, 3) + Number(puff, 5) / 2 > Number(puffs[young], 3) + Number(puffs[young], 5) / 2, "the puff does not drift");

			// the other emitters' particles: drops in the sink, flames on the stove, bubbles in the tank, the shower's drops
			Assert.NotEmpty(Sprites(after, "Drop.DroppingParticle"));
			Assert.NotEmpty(Sprites(after, "StreakEffects.StreakParticle"));
			Assert.NotEmpty(Sprites(after, "DropParticles.ShrinkingDropParticle"));
			Assert.NotEmpty(Sprites(after, "BriroVia.ParticleView"));

			Assert.Matches(@"Shapes\.PolygonNode[^\n]*\n[^\n]*\n\s*CocosSharp\.CCDrawNode[^\n]*\n\s*- polygon \(-6,18\) \(8,18\)", InLab(after));
			Assert.Contains("CocosSharp.CCLabel \"0\"", InLab(after));
			Assert.Contains("CocosSharp.CCLabel \"2\"", InLab(Do(app, Atm, 10)));

			string board = InLab(Do(app, "drag 260 130 400 230 2", 2));
			Assert.Contains("- segment (80,60)-(220,160) radius 3 colour (1,1,1,0.7)", board);
			Assert.DoesNotContain("error report", app.Run("log"));
		}

		// An emitter that is turned off sends out no more particles, and takes away each one that falls
		// out of its rect until none is left.
		[Fact]
		public void AnEmitterTurnedOffLetsItsLastParticlesFallAway()
		{
			Driver app = EnterLab();
			Assert.Empty(Sprites(app.Run("dump"), "Drop.DroppingParticle"));
			Assert.Equal(10, Sprites(Do(app, Sink, 30), "Drop.DroppingParticle").Length);

			app.Run(Sink);
			int[] left = Enumerable.Range(0, 4).Select(i => Sprites(After(app, 2), "Drop.DroppingParticle").Length).ToArray();
			Assert.True(left[3] < 10 && left.Zip(left.Skip(1), (a, b) => b <= a).All(b => b), string.Join(",", left));
			Assert.Empty(Sprites(After(app, 30), "Drop.DroppingParticle"));
		}

		// The ball's Box2D body falls from where the house puts it, lands on the room's floor and stays; dragged, it
		// follows the finger through a mouse joint; let go, it falls again, and the impact runs its collision interaction
		// (Cradle_ball: the ball's sound, as loud as the impact is hard).
		[Fact]
		public void ABallFallsLandsAndFollowsAFingerThroughAMouseJoint()
		{
			Driver app = EnterLab();
			List<float> first = TopsOfTheBallUntilItLies(app);
			Assert.Equal(735.5f, first[first.Count - 1]);
			app.Run("log");

			Match carried = Sprites(Do(app, "drag 500 750 500 300 60", 0), "ball.png")[0];
			Assert.Equal(new[] { 480f, 285.5f }, new[] { Number(carried, 3), Number(carried, 4) });
			List<float> again = TopsOfTheBallUntilItLies(app);
			Assert.Equal(735.5f, again[again.Count - 1]);
			Assert.Contains(again, top => top > 300f && top < 700f);
			Assert.Contains(Regex.Matches(app.Run("log"), @"sound start \(0\.3 s, volume ([\d.]+)\)"),
				m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) > 0f);
		}

		// The game steps its physics by the wall clock: the tops of the ball, 10 frames apart, until it has lain still for 20
		// frames (5 s at most).
		private static List<float> TopsOfTheBallUntilItLies(Driver app)
		{
			var tops = new List<float>();
			while (tops.Count < 30 && (tops.Count < 3 || tops.Skip(tops.Count - 3).Distinct().Count() > 1))
				tops.Add(Number(Sprites(After(app, 10), "ball.png")[0], 4));
			return tops;
		}

		// A tap turns the TV on: its picture (the flattened texture it shows) holds the video's frames, of the stream's
		// size (160x90); another tap turns it off and the picture keeps only the TV.
		[Fact]
		public void TheTvShowsFramesOfTheStreamsSizeWhileItIsOn()
		{
			Driver app = EnterLab();
			const string Picture = @"""\(render texture\)"" at \(660, 50\) size 200x140 visible=yes[^\n]*\n";
			Assert.Matches(Picture + @"\s*- image ""tv\.png""\n", InLab(app.Run("dump")));

			string on = InLab(Do(app, Tv, 30));
			Assert.Matches(Picture + @"\s*- image ""\(160x90 pixels\)""\n\s*- image ""tv\.png""\n", on);
			Assert.Contains("CocosSharp.CCSprite \"(160x90 pixels)\" at (760, 120) size 200x140", on);

			Assert.Matches(Picture + @"\s*- image ""tv\.png""\n", InLab(Do(app, Tv, 10)));
		}
	}
}
