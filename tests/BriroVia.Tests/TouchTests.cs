using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;
using static BriroVia.Tests.AppRun;

namespace BriroVia.Tests
{
	// Touch, drag and drop in the playroom (Assets/house.plist, room 503/101): objects put down on the surface below them,
	// interactions run when one object is dropped on another (Interactions.X(dropped or other, owner of the entry)), a surface's
	// _test and on-drop entries, a continuous interaction with its _stop handler, and a custom drag (CustomDrags.Mop).
	// An object less than 100 px high is lifted while it is dragged: its bottom stays 45 px above the finger.
	public class TouchTests
	{
		private const string Playroom = "\"playroom.png\" at (0, 0) size 1024x768 visible=yes";

		// Starts the app and follows a link into the playroom (no menu or progress indicator is left over it).
		private static Driver EnterPlayroom()
		{
			Driver app = Enter("room/503/101", Playroom);
			app.Run("frames 30");
			app.Run("log");
			return app;
		}

		private static string Sprite(string image, string at)
		{
			return "\"" + image + "\" at " + at;
		}

		// The z-order of the object view whose sprite shows the image at the place (the first such line of the dump).
		private static int ZOf(string dump, string sprite)
		{
			string[] lines = dump.Split('\n');
			int i = System.Array.FindIndex(lines, l => l.Contains(sprite));
			Assert.True(i > 0, sprite + " is not on the screen");
			string view = lines.Take(i).Last(l => l.Contains("BriroVia.ObjectView"));
			return int.Parse(Regex.Match(view, "z=(-?\\d+)").Groups[1].Value);
		}

		// The objects stand at their data places; movable ones fall onto the surface below (the table top, or stay in
		// the floor band), fixed ones stay where they are; the views are layered by depth (bottom edge, or the surface's depth).
		[Fact]
		public void ObjectsStandOnTheSurfaceBelowTheirDataPlacesLayeredByDepth()
		{
			Driver app = EnterPlayroom();
			string room = app.Run("dump");
			Assert.Contains(Sprite("table.png", "(80, 440) size 200x100"), room);
			// the hanger (data y 300) and the crayon (y 300) fall onto the table top (y 440), beside block_a, which stands there;
			// block_b (y 600) stands in the floor band
			Assert.Contains(Sprite("block.png", "(140, 400) size 40x40"), room);
			Assert.Contains(Sprite("hanger.png", "(190, 420) size 40x20"), room);
			Assert.Contains(Sprite("crayon.png", "(240, 400) size 10x40"), room);
			Assert.Contains(Sprite("block.png", "(240, 600) size 40x40"), room);
			// the hook on the wall is not movable: it stays
			Assert.Contains(Sprite("hook.png", "(700, 250) size 30x20"), room);

			int hook = ZOf(room, Sprite("hook.png", "(700, 250)"));
			int table = ZOf(room, Sprite("table.png", "(80, 440)"));
			int onTable = ZOf(room, Sprite("block.png", "(140, 400)"));
			int front = ZOf(room, Sprite("block.png", "(240, 600)"));
			Assert.True(hook < table && table < onTable && onTable < front, string.Join(" ", hook, table, onTable, front));
		}

		// A dragged object follows the finger (lifted above it, a little larger); let go, it is put down on the surface
		// below: block_b lands on block_a (a stackable surface), which stands on the table.
		[Fact]
		public void ADraggedObjectFollowsTheFingerAndIsPutDownOnTheSurfaceBelow()
		{
			Driver app = EnterPlayroom();
			app.Run("down 260 620");
			app.Run("move 160 395 6");
			Assert.Contains(Sprite("block.png", "(136, 306) size 48x48"), app.Run("dump"));

			string dropped = Do(app, "up");
			Assert.Contains(Sprite("block.png", "(140, 360) size 40x40"), dropped);
			Assert.Contains(Sprite("block.png", "(140, 400) size 40x40"), dropped);
			Assert.DoesNotContain("the app stopped", app.Run("log"));
		}

		// An interaction from the data: the towel dropped on the hook runs Interactions.Hang_towel(towel, hook) (the hook's entry, reverse):
		// the towel hangs centred under the hook with its "hanged" image, and is not put down on the floor.
		[Fact]
		public void DroppingOnAnotherObjectRunsTheInteractionItsDataNames()
		{
			Driver app = EnterPlayroom();
			string hung = Do(app, "drag 785 500 715 345");
			Assert.Contains(Sprite("towel_hanged.png", "(690, 250) size 50x80"), hung);
		}

		// The pencil's entry is continuous: held still on the paper, Interactions.Scribble runs every frame (the page count
		// grows until the pencil's sound plays); moved off the paper, Scribble_stop stops the sound and the frames run it no more.
		[Fact]
		public void AContinuousInteractionRunsEveryFrameWhileTheyTouchAndItsStopHandlerWhenTheyPart()
		{
			Driver app = EnterPlayroom();
			app.Run("down 565 510");
			app.Run("move 470 545 5");
			app.Run("log");
			app.Run("frames 40");
			Assert.Contains("sound start", app.Run("log"));

			app.Run("move 470 660 3");
			// Scribble_stop stopped the pencil's sound: no sound it started is left playing.
			Assert.EndsWith("sound stop", app.Run("log").TrimEnd());
			app.Run("frames 30");
			Assert.Equal("(no new log lines)", app.Run("log"));
			app.Run("up");
		}

		// The pencil box takes what its return_pencil_test accepts (class Pencil_box): the crayon goes in (Return_pencil: its
		// "pencil_case" image, then it is gone); the block is refused and falls past the box onto the floor.
		[Fact]
		public void DroppingOnASurfaceRunsItsTestAndItsOnDropInteraction()
		{
			Driver app = EnterPlayroom();
			string refused = Do(app, "drag 260 620 650 515");
			Assert.Contains(Sprite("block.png", "(630, 500) size 40x40"), refused);

			string boxed = Do(app, "drag 245 420 650 515", 5);
			Assert.Contains("\"crayon_boxed.png\"", boxed);
			Assert.DoesNotContain("crayon", Do(app, "frames 1", 30));
		}

		// A custom drag from the data: the mop's custom drag (CustomDrags.Mop) turns it to the side it is pushed and plays its sound (the
		// touch itself is silent); it returns false, so the mop also moves with the finger and is put down when let go.
		[Fact]
		public void ACustomDragRunsAsTheObjectIsTouchedMovedAndReleased()
		{
			Driver app = EnterPlayroom();
			app.Run("down 960 480");
			Assert.Equal("(no new log lines)", app.Run("log"));
			app.Run("move 800 480 5");
			Assert.Contains("\"mop_left.png\"", app.Run("dump"));
			Assert.Contains("sound start", app.Run("log"));

			Assert.Contains(Sprite("mop.png", "(780, 425) size 40x120"), Do(app, "up"));
		}

		// The drop rules: the hook's entries are tried in their order and the first that returns true wins. On the towel hook
		// (hang_towel only) the ball is refused (not a Towel) and put down on the floor; on the coat hook (hang_towel, then null)
		// the ball falls through to null, which takes it where it was let go; the towel is hung by hang_towel, the first.
		[Fact]
		public void TheFirstInteractionThatReturnsTrueWinsAndNoneLeavesThePutDown()
		{
			Driver app = EnterPlayroom();
			Assert.Contains(Sprite("ball.png", "(695, 500) size 40x40"), Do(app, "drag 350 520 715 325"));
			Assert.Contains(Sprite("ball.png", "(845, 240) size 40x40"), Do(app, "drag 715 520 865 325"));
			Assert.Contains(Sprite("towel_hanged.png", "(840, 250) size 50x80"), Do(app, "drag 785 500 865 345"));
		}

		// The roles: an entry without reverse belongs to the dragged object, one with reverse to the object it is dropped on; the
		// handler gets (the other object, the owner). The towel dropped on the hanger runs nothing (the hanger's entry is not
		// reverse) and falls to the floor; the hanger dropped on the towel runs Hang_towel(towel, hanger): the towel hangs from it.
		[Fact]
		public void ReverseDecidesWhetherTheDroppedOrTheOtherObjectOwnsTheEntry()
		{
			Driver app = EnterPlayroom();
			Assert.Contains(Sprite("towel.png", "(185, 465) size 50x80"), Do(app, "drag 785 500 210 515"));

			string hung = Do(app, "drag 210 430 210 515");
			Assert.Contains(Sprite("hanger.png", "(190, 450) size 40x20"), hung);
			Assert.Contains(Sprite("towel.png", "(185, 450) size 50x80"), hung);
		}
	}
}
