using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;
using static BriroVia.Tests.AppRun;

namespace BriroVia.Tests
{
	// The house: the menu and the start room, the shipped house data, the room entered at a start, walking the grid with the
	// arrows, links to a room, and the mode tiles of an outdoor room (Assets/house.plist: reception (500,101) is the start
	// room, the garden (499,101) left of it is outdoors, the ward (501,101) right of it is two screens wide).
	public class HouseTests
	{
		// Screen points (pixels, y down) of the controls (the play button is AppRun.Play): DragController.CreateControls' arrows
		// and home button, the gallery's page button, and the mode tile (BuildHintBubble) with the selector opened below it.
		private const string Left = "tap 29 300";
		private const string Right = "tap 993 300";
		private const string Home = "tap 40 40";
		private const string GalleryPage = "tap 994 40";
		private const string Tile = "tap 230 40";
		private const string CupOffTile = "tap 380 107";

		private const string Garden = "\"garden.png\" at (0, 0) size 1024x768 visible=yes";

		// The launch shows the menu with the house as its thumbnail; play opens the room, home goes back.
		[Fact]
		public void PlayOpensTheStartRoomFromTheMenuAndHomeGoesBack()
		{
			Driver app = AppRun.Start();
			string menu = WaitFor(app, "\"reception.png\" at (569.2, 84) size 391.6x304 visible=yes");
			app.Run("frames 60");
			Assert.Contains("\"arrowright.png\" at (260, 380) size 80x80 visible=yes opacity=255", menu);

			string room = Do(app, Play, 60);
			Assert.Contains(Reception, room);
			Assert.Contains("\"arrowright.png\" at (260, 380) size 80x80 visible=yes opacity=0", room);

			string back = Do(app, Home, 60);
			Assert.Contains("\"reception.png\" at (569.2, 84) size 391.6x304 visible=yes", back);
			Assert.Contains("\"arrowright.png\" at (260, 380) size 80x80 visible=yes opacity=255", back);
		}

		// The house data loads: the start room stands with its objects, and the gallery finds its people by name.
		[Fact]
		public void TheHouseLoadsWithTheObjectsOfTheRoomsAndThePeopleOfTheGallery()
		{
			Driver app = StartAndPlay();
			string room = app.Run("dump");
			Assert.Contains("\"desk.png\" at (380, 520) size 300x120 visible=yes", room);
			Assert.Contains("\"chair.png\" at (180, 520) size 80x120 visible=yes", room);
			Assert.Contains("\"plant.png\" at (820, 540) size 60x100 visible=yes", room);
			// the cup falls onto the desk
			Assert.Contains("\"cup.png\" at (500, 490) size 30x30 visible=yes", room);
			// the family page: the stand-ins of the five person types
			Assert.Equal(5, Regex.Matches(room, "\"\\(render texture\\)\" at \\([\\d.]+, [\\d.]+\\) size [\\d.]+x[\\d.]+ visible=yes opacity=255").Count);

			string people = Do(app, GalleryPage, 60);
			Assert.Contains("\"people.png\" at (964, 10) size 60x60", people);
			Assert.Contains("\"(render texture)\" at (870, 5.5) size 54x135 visible=yes opacity=255", people);
			Assert.DoesNotContain("the app stopped", app.Run("log"));
		}

		// Each image the house data names ships, at the size that the size table gives it.
		[Fact]
		public void EveryImageTheHouseNamesShipsAtTheSizeOfTheSizeTable()
		{
			string assets = Path.Combine(AppContext.BaseDirectory, "Assets");
			Dictionary<string, string> files = Directory.GetFiles(Path.Combine(assets, "Content"), "*.png", SearchOption.AllDirectories)
				.ToDictionary(Path.GetFileName);
			Dictionary<string, int[]> sizes = File.ReadAllLines(Path.Combine(assets, "screens.csv"))
				.Select(line => line.Split(','))
				.ToDictionary(parts => parts[0], parts => new[] { int.Parse(parts[1]), int.Parse(parts[2]) });
			string house = File.ReadAllText(Path.Combine(assets, "house.plist"));
			List<string> named = Regex.Matches(house, "<key>(?:image|min_image)</key><string>([^<]+)</string>")
				.Select(m => m.Groups[1].Value).Distinct().ToList();

			Assert.NotEmpty(named);
			foreach (string image in named)
			{
				Assert.True(sizes.ContainsKey(image), image + " is not in screens.csv");
			}
			foreach (KeyValuePair<string, int[]> size in sizes)
			{
				Assert.True(files.ContainsKey(size.Key), size.Key + " does not ship");
				byte[] png = File.ReadAllBytes(files[size.Key]);
				int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
				int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
				Assert.Equal(size.Value, new[] { width, height });
			}
		}

		// The room played last is the one entered at the next start.
		[Fact]
		public void TheNextStartEntersTheRoomPlayedLast()
		{
			string folder = AppRun.NewDataFolder();
			Driver first = StartAndPlay(folder);
			Assert.Contains(Garden, Do(first, Left, 60));

			Driver second = StartAndPlay(folder, Garden);
			Assert.Contains(Garden, second.Run("dump"));
		}

		// A place that names no room (here given by a link) falls back to the start room.
		[Fact]
		public void APlaceThatNamesNoRoomOpensTheStartRoom()
		{
			Driver app = StartAndPlay();
			Assert.Contains(Garden, Do(app, Left, 60));
			app.Run(Link("room/7/7"));
			WaitFor(app, Reception);
		}

		// The arrows walk to the rooms next door, and scroll a wide room half a screen at a time.
		[Fact]
		public void TheArrowsSwitchRoomsAndScrollTheWideRoom()
		{
			Driver app = StartAndPlay();
			Assert.Contains("\"ward.png\" at (0, 0) size 2048x768 visible=yes", Do(app, Right, 60));
			Assert.Contains("\"ward.png\" at (-512, 0) size 2048x768 visible=yes", Do(app, Right, 60));
			Assert.Contains("\"ward.png\" at (0, 0) size 2048x768 visible=yes", Do(app, Left, 60));
			Assert.Contains(Reception, Do(app, Left, 60));
			Assert.Contains(Garden, Do(app, Left, 60));
		}

		// At the end of a wide room and where no room is next door there is no arrow, and its place does nothing.
		[Fact]
		public void NoArrowLeadsWhereNoRoomIsNextDoor()
		{
			Driver app = StartAndPlay();
			Do(app, Right, 60);
			Do(app, Right, 60);
			string end = Do(app, Right, 60);
			Assert.Contains("\"ward.png\" at (-1024, 0) size 2048x768 visible=yes", end);
			Assert.Contains("\"arrowright.png\" at (954, 260) size 79x80 visible=yes opacity=255", end);
			Assert.Contains("\"playroom.png\" at (0, 0) size 1024x768 visible=yes", Do(app, Right, 60));

			Do(app, Left, 60);
			Do(app, Left, 60);
			Do(app, Left, 60);
			Do(app, Left, 60);
			string garden = Do(app, Left, 60);
			Assert.Contains(Garden, garden);
			Assert.Contains("\"arrowleft.png\" at (-10, 260) size 79x80 visible=yes opacity=0", garden);
			Assert.Contains(Garden, Do(app, Left, 60));
		}

		// A link room/x/y/slot given to the running app opens that room at that slot, straight from the menu.
		[Fact]
		public void ALinkToTheRunningAppOpensItsRoom()
		{
			Driver app = AppRun.Start();
			app.Run(Link("room/501/101/2"));
			string linked = WaitFor(app, "\"ward.png\" at (-1024, 0) size 2048x768 visible=yes");
			Assert.Contains("\"arrowright.png\" at (260, 380) size 80x80 visible=yes opacity=0", linked);
		}

		// A launch whose intent carries the link opens that room at that slot, straight from the menu.
		[Fact]
		public void ALaunchWithALinkOpensItsRoom()
		{
			var app = new Driver(AppRun.NewDataFolder());
			app.Start("deep_link=room/501/101/2");
			Assert.Contains("\"ward.png\" at (-1024, 0) size 2048x768 visible=yes", WaitFor(app, "\"ward.png\" at (-1024, 0)"));
		}

		// An object put down slowly past the room's edge goes to the room next door, and the room with it.
		[Fact]
		public void AnObjectDraggedOffTheEdgeTakesThePlayerNextDoor()
		{
			Driver app = StartAndPlay();
			app.Run("down 220 580");
			app.Run("move 990 560 30");
			app.Run("move 1018 560 10");
			app.Run("up");
			string ward = WaitFor(app, "\"ward.png\" at (0, 0) size 2048x768 visible=yes");
			Assert.Contains("\"chair.png\" at (0, 520) size 80x120 visible=yes", ward);
		}

		// The slot is optional, and an extra that is not a room link changes nothing.
		[Fact]
		public void OnlyARoomLinkMovesThePlayer()
		{
			Driver app = StartAndPlay();
			// the pause before the new intent takes the room away; the resume, which reads the link, brings it back
			app.Run(Link("shop/499/101"));
			WaitFor(app, Reception);
			Assert.Contains(Reception, Do(app, "frames 120", 60));
			app.Run(Link("room/499/101"));
			WaitFor(app, Garden);
		}

		// In an outdoor room the mode tile opens the 3x2 selector; the tile chosen there stays chosen.
		[Fact]
		public void TheModeTilesToggleAndKeepTheirFlags()
		{
			Driver app = StartAndPlay();
			// indoors the tiles don't stand
			Assert.Contains("Scene.SceneNode at (230, 37) size 0x0 visible=no opacity=0", app.Run("dump"));
			string garden = Do(app, Left, 60);
			Assert.Contains("\"pin.png\" at (200, 10) size 60x60 visible=yes opacity=255", garden);

			string selector = Do(app, Tile, 60);
			Assert.Contains("\"pin_cup.png\" at (353, 12.7) size 54x54 visible=yes opacity=255", selector);
			Assert.Contains("\"cup_off.png\" at (353, 80.2) size 54x54 visible=yes opacity=255", selector);

			string chosen = Do(app, CupOffTile, 60);
			Assert.Contains("\"cup_off.png\" at (200, 10) size 60x60 visible=yes opacity=255", chosen);
			Assert.Contains("\"pin.png\" at (200, 10) size 60x60 visible=yes opacity=0", chosen);

			Do(app, Right, 60);
			string again = Do(app, Left, 60);
			Assert.Contains("\"cup_off.png\" at (200, 10) size 60x60 visible=yes opacity=255", again);
			Assert.Contains("\"pin.png\" at (200, 10) size 60x60 visible=yes opacity=0", again);
		}
	}
}
