using System;
using System.Linq;
using Host;
using Xunit;
using static BriroVia.Tests.AppRun;

namespace BriroVia.Tests
{
	// Holders, the built-in drop branches and the page gallery, in the nursery (504,101) of Assets/house.plist: a bucket holding
	// two tulips (slot "bucket") and a rose to grow more from (slot "stash"); a girl and a mum; a cap and a bib (clothes; the bib
	// is for children only); a chair for children; a bandage that belongs to the room; a doorway whose leaf opens on a tap,
	// leading to the activity room (505,101) on the right. The gallery on the right holds the people of the storage room.
	// Things under 100 px high ride 45 px above the finger while dragged (DragController's ScaleForDrag), so a drag that puts
	// one on a target ends 45 px + half its height below it.
	public class HolderTests
	{
		private const string Nursery = "\"nursery.png\" at (0, 0) size 1024x768 visible=yes";
		private const string GalleryPage = "tap 994 40";

		// The nursery's things, where they stand on the screen at the start.
		private const string TakeTulip = "drag 93 510 250 650";
		private const string TulipBackToBucket = "drag 250 590 90 610";
		private const string TapBucket = "tap 70 570";
		private const string CapOnGirl = "drag 200 550 330 550";
		private const string BibOnMum = "drag 250 555 435 520";
		private const string BandageOnLeftArm = "drag 635 567 312 533";
		private const string BandageOnRightArm = "drag 635 567 350 533";
		private const string GirlOnChair = "drag 330 495 560 470";
		private const string MumOnChair = "drag 435 460 560 450";
		private const string GirlOnDoorway = "drag 330 495 750 450";
		private const string GirlFromChairOnDoorway = "drag 560 470 750 450";
		private const string OpenDoor = "tap 750 437";

		// Starts the app and opens the nursery through a link.
		private static Driver EnterNursery()
		{
			Driver app = Enter("room/504/101", Nursery);
			app.Run("frames 30");
			return app;
		}

		// The lines of the view whose sprite shows the image: the view's own line and everything drawn under it (its held
		// things); empty when no view shows it.
		private static string View(string dump, string image)
		{
			string[] lines = dump.Split('\n');
			int sprite = Array.FindIndex(lines, l => l.Contains("\"" + image + "\" at") || l.EndsWith("- image \"" + image + "\""));
			if (sprite < 0)
				return "";
			int view = sprite;
			while (view > 0 && !lines[view].TrimStart().StartsWith("BriroVia.ObjectView"))
				view--;
			int indent = Indent(lines[view]);
			int end = view + 1;
			while (end < lines.Length && lines[end].Length > 0 && Indent(lines[end]) > indent)
				end++;
			return string.Join("\n", lines.Skip(view).Take(end - view));
		}

		private static int Count(string text, string part)
		{
			return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
		}

		// Whether the view that shows the image stands in the room itself (not held by another view).
		private static bool StandsInRoom(string dump, string image)
		{
			string view = View(dump, image);
			string layer = dump.Split('\n').FirstOrDefault(l => l.Contains("Game.Levels.PlayLayer"));
			return view.Length > 0 && layer != null && Indent(view) == Indent(layer) + 2;
		}

		// The room's part of the screen (the room layer), without the gallery.
		private static string Room(string dump)
		{
			int gallery = dump.IndexOf("PageGallery.PageGalleryView", StringComparison.Ordinal);
			return gallery < 0 ? dump : dump.Substring(0, gallery);
		}

		// The bucket lays out its tulips on first draw (Holders.Bucket) and hides the rose it grows more from
		// (Holders.Stash); a tulip taken out stands in the room, and dropped on the bucket goes back in (Fs_put_in_bucket, Hold);
		// a tap destroys the tulips and holds three roses instead (Flower_bucket: Destroy and Hold). A bandage that belongs to
		// the room is dropped from its wearer (ObjectView.Drop, Holders.Bandages) when she goes into the gallery, and stays.
		[Fact]
		public void HeldThingsAreLaidOutInTheirSlotsAndFollowTakeHoldDestroyAndDrop()
		{
			Driver app = EnterNursery();
			string bucket = View(app.Run("dump"), "flower_bucket.png");
			Assert.Equal(2, Count(bucket, "\"tulip.png\" at (83, 495) size 20x50 visible=yes"));
			Assert.Contains("visible=no", View(bucket, "rose.png").Split('\n')[0]);

			string taken = Do(app, TakeTulip);
			Assert.Equal(1, Count(View(taken, "flower_bucket.png"), "\"tulip.png\""));
			Assert.Equal(2, Count(Room(taken), "\"tulip.png\""));

			string back = Do(app, TulipBackToBucket);
			Assert.Equal(2, Count(View(back, "flower_bucket.png"), "\"tulip.png\" at (83, 495) size 20x50 visible=yes"));

			string grown = Do(app, TapBucket);
			bucket = View(grown, "flower_bucket.png");
			Assert.Equal(3, Count(bucket, "\"rose.png\" at (83, 495) size 20x50 visible=yes"));
			Assert.DoesNotContain("tulip.png", grown);

			string bandaged = Do(app, BandageOnLeftArm);
			Assert.Contains("\"bandage_arm.png\"", View(bandaged, "girl.png"));
			string gone = Room(Do(app, "drag 330 495 800 100", 60));
			Assert.DoesNotContain("\"girl.png\"", gone);
			Assert.True(StandsInRoom(gone, "bandage.png"));
			// at its place in the room, where she left it (DetachObjectView), not at its place on her arm
			Assert.Contains("\"bandage.png\" at (794.1, 152.2)", gone);
		}

		// A cap dropped on the girl is worn (drawn into her picture); a bandage dropped on her left arm is held there
		// (Holders.Bandage); she sits on the chair (held by it at its seat point); a tap opens the door's leaf, and dropped on the
		// doorway she goes through it (Interactions.Entrance) to the room on the right, with what she wears and holds.
		[Fact]
		public void PeopleWearSitTakeBandagesAndGoThroughTheDoor()
		{
			Driver app = EnterNursery();
			string worn = Do(app, CapOnGirl);
			Assert.Contains("- image \"cap_girl.png\"", View(worn, "girl.png"));
			Assert.DoesNotContain("\"cap.png\"", worn);

			string bandaged = Do(app, BandageOnLeftArm);
			Assert.Contains("\"bandage_arm.png\" at (328, 543) size 20x12 visible=yes", View(bandaged, "girl.png"));

			string seated = Do(app, GirlOnChair);
			string chair = View(seated, "chair.png");
			Assert.Contains("BriroVia.ObjectView at (560, 470)", chair);
			Assert.Contains("- image \"girl.png\"", chair);

			Assert.Contains("\"door_leaf.png\" at (695, 312) size 44x250 visible=yes", Do(app, OpenDoor));
			app.Run(GirlFromChairOnDoorway);
			string next = WaitFor(app, "\"activity.png\" at (0, 0) size 1024x768 visible=yes");
			string girl = View(Room(next), "girl.png");
			Assert.Contains("- image \"cap_girl.png\"", girl);
			Assert.Contains("\"bandage_arm.png\"", girl);
		}

		// The gallery's button flips to the next page (the first group: three girls); a girl dragged out of it stands in
		// the room and her picture in the gallery fades; dragged back over the gallery she leaves the room and her picture is
		// full again; flipping on through all the pages comes back to the first.
		[Fact]
		public void TheGalleryGivesAPersonOutTakesHerBackAndFlipsThroughItsPages()
		{
			Driver app = EnterNursery();
			string page = Do(app, GalleryPage, 30);
			Assert.Contains("\"people.png\" at (964, 10) size 60x60 visible=yes", page);
			Assert.Contains("BriroVia.ObjectView at (897, 73) size 0x0 visible=yes opacity=255", page);

			string taken = Do(app, "drag 897 73 500 450", 60);
			Assert.Contains("BriroVia.ObjectView at (500, 465) size 0x0 visible=yes opacity=255", Room(taken));
			Assert.Contains("BriroVia.ObjectView at (897, 73) size 0x0 visible=yes opacity=51", taken);

			string back = Do(app, "drag 500 465 800 100", 60);
			Assert.DoesNotContain("BriroVia.ObjectView at (500, 465)", Room(back));
			Assert.Contains("BriroVia.ObjectView at (897, 73) size 0x0 visible=yes opacity=255", back);

			for (int i = 1; i < 8; i++)
				Do(app, GalleryPage, 2);
			// the last page, after the groups of the flags that the house sets
			Assert.Contains("\"misc.png\" at (964, 10) size 60x60 visible=yes", Do(app, "frames 10", 0));
			Do(app, GalleryPage, 2);
			string first = Do(app, "frames 10", 0);
			Assert.Contains("\"family.png\" at (964, 10) size 60x60 visible=yes", first);
			Assert.Contains("BriroVia.ObjectView at (909, 47.5) size 0x0 visible=yes opacity=255", first);
		}

		// Which slot a held thing goes to: a bandage goes to the arm it is dropped on (the left arm in the test above; here the
		// right), and takes that arm's place and picture (Holders.Bandage: "<type>_bandage_right").
		[Fact]
		public void ABandageGoesToTheArmItIsDroppedOn()
		{
			Driver app = EnterNursery();
			string girl = View(Do(app, BandageOnRightArm), "girl.png");
			Assert.Contains("BriroVia.ObjectView at (452, 547)", girl);
			Assert.Contains("\"bandage_arm.png\" at (442, 541) size 20x12 visible=yes", girl);
		}

		// What a refused wear, seat or door does: the bib (cannot_wear) dropped on the mum (grownup) is put down where it was
		// let go, full again after its try-on look; the mum dropped on the children's chair (seatmap) stands where she was let
		// go; the girl dropped on the doorway while its leaf is shut stays in the room.
		[Fact]
		public void ARefusedWearSeatOrDoorLeavesThePersonAndTheThingInTheRoom()
		{
			Driver app = EnterNursery();
			string bib = Do(app, BibOnMum);
			Assert.True(StandsInRoom(bib, "bib.png"));
			Assert.Contains("\"bib.png\" at (415, 535) size 40x30 visible=yes opacity=255", bib);
			Assert.DoesNotContain("bib_mum.png", bib);

			string mum = Do(app, MumOnChair);
			Assert.True(StandsInRoom(mum, "mum.png"));
			Assert.Contains("BriroVia.ObjectView at (560, 450)", View(mum, "mum.png"));
			Assert.DoesNotContain("mum.png", View(mum, "chair.png"));

			string girl = Do(app, GirlOnDoorway);
			Assert.Contains(Nursery, girl);
			Assert.True(StandsInRoom(girl, "girl.png"));
		}

		// What the bucket's interaction rests on: it takes no more than three flowers; a fourth dropped on it is put down.
		[Fact]
		public void TheBucketTakesNoMoreThanThreeFlowers()
		{
			Driver app = EnterNursery();
			Do(app, TakeTulip);
			Assert.Equal(3, Count(View(Do(app, TapBucket), "flower_bucket.png"), "\"rose.png\" at (83, 495)"));
			string full = Do(app, TulipBackToBucket);
			Assert.Equal(3, Count(View(full, "flower_bucket.png"), "\"rose.png\" at (83, 495)"));
			Assert.DoesNotContain("tulip.png", View(full, "flower_bucket.png"));
			Assert.True(StandsInRoom(full, "tulip.png"));
		}
	}
}
