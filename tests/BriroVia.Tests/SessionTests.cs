using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Host;
using Xunit;

namespace BriroVia.Tests
{
	// The session: saves on pause and back, restores on resume and start, safe mode, the sibling apps of the series,
	// the install report, the log and the crash report. The app's loads and saves run on its own threads in real time,
	// so the tests run frames until the app shows the state they wait for (bounded), never a fixed number of frames.
	public class SessionTests
	{
		[Fact]
		public void TheBackButtonLeavesTheGameAfterStartingTheSave()
		{
			var device = new SessionDevice();
			device.Start();
			device.EnterRoom();
			int saves = device.CountInLog("Clearing the lock");

			Assert.Equal("pressed back", device.App.Run("back"));
			Assert.Contains("the app goes to the background", device.App.Run("log"));
			device.WaitUntil(() => device.CountInLog("Clearing the lock") > saves, "the background save");

			string log = device.AppLog();
			int back = log.LastIndexOf("Back button pressed", StringComparison.Ordinal);
			Assert.True(back >= 0, "no back press in the app's log");
			int background = log.IndexOf("App entered background", back, StringComparison.Ordinal);
			int save = log.IndexOf("SaveToDisk", back, StringComparison.Ordinal);
			Assert.True(background > back && save > background, "the back press did not go through the background save");
			Assert.Equal("the app is in the background (resume it first)", device.App.Run("tap 512 384"));
		}

		[Fact]
		public void AfterThreeStartsThatNeverFinishedLoadingTheFourthLoadsTheShippedHouse()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			var item = House.Movable(room);
			device.WriteSave(SessionDevice.Hospital, DateTime.Now.AddMinutes(-1), 29, SessionDevice.Moved(item, 700, 600));

			// Each start is left within 5 s of its load, before the app counts it as a start that finished.
			for (int start = 1; start <= 3; start++)
			{
				device.Start();
				device.EnterRoom();
				Sprite saved = device.WaitForItem(room, item, true);
				Assert.True(device.Clock() < 5.0, "start " + start + " ran past 5 s of app time");
				Assert.Equal(start, device.IntSetting("load_tries"));
				Assert.Equal(start == 3, device.BoolSetting("safe_mode"));
				Assert.Equal(700, saved.CenterX);
			}

			// The fourth start falls back to the shipped house and clears the count.
			device.Start();
			device.EnterRoom();
			Sprite shipped = device.WaitForItem(room, item, true);
			Assert.Equal((long)item["x"], (long)shipped.X);
			Assert.Equal((long)item["y"], (long)shipped.Y);
			Assert.DoesNotContain("Opening diff", device.AppLog());
			Assert.Equal(0, device.IntSetting("load_tries"));
			Assert.False(device.BoolSetting("safe_mode"));
		}

		[Fact]
		public void OnResumeTheAppAsksAnInstalledSiblingForItsSaveAndRestoresItsNewerHouse()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			var item = House.Movable(room);
			device.Start("install com.brirovia.stores 1.0.0.29");
			string log = device.App.Run("log");
			Assert.Contains("activity started: ProviderSetup.SetupProviderActivity (com.brirovia.stores), intent com.brirovia.stores.SETUP_PROVIDER_ACTIVITY {deep_link=relay/com.brirovia.hospital}", log);
			Assert.Contains("activity finished: ProviderSetup.SetupProviderActivity (com.brirovia.stores)", log);
			device.EnterRoom();
			device.WaitUntil(() => File.Exists(Path.Combine(device.Files(), "version.txt")), "the first save");

			// The sibling saved after this app did: its save is the newest of the series. A resume that comes while this app's
			// own background save is still ending waits for it and keeps the house; the next resume reads the sibling's.
			device.WriteSave("com.brirovia.stores", device.LastSaveTime().AddSeconds(1), 29, SessionDevice.Moved(item, 700, 600));
			device.WaitUntil(() =>
			{
				device.PauseAndWaitForTheSave();
				device.App.Run("resume");
				device.WaitUntilIdle();
				return device.AppLog().Contains("Opening diff: content://com.brirovia.stores/shared/save29.gz");
			}, "a resume to read the sibling's save", 0);
			Sprite restored = device.WaitForItem(room, item, true, s => s.CenterX == 700);

			Assert.Equal(600, restored.CenterY);
			Assert.Contains("Opening diff: content://com.brirovia.stores/shared/save29.gz", device.AppLog());
		}

		[Fact]
		public void ARoomThatBelongsToASiblingOpensThatApp()
		{
			var device = new SessionDevice();
			var target = House.Rooms().FirstOrDefault(r => (string)r["app"] != SessionDevice.Edition);
			Assert.True(target != null, "the house data has no room of a sibling app");
			string package = SessionDevice.PackageOf((string)target["app"]);
			device.Start("install " + package + " 1.0.0.29");
			device.EnterRoom();

			// Walk the grid from the start room: columns first, then rows (a lower row is through the down arrow).
			var here = House.StartRoom();
			while (true)
			{
				int dx = Math.Sign(House.Column(target) - House.Column(here));
				var next = dx != 0 ? House.At(House.Column(here) + dx, House.Row(here)) : House.At(House.Column(here), House.Row(here) + Math.Sign(House.Row(target) - House.Row(here)));
				Assert.True(next != null, "no room next to " + here["image"] + " on the way to " + target["image"]);
				string arrow = dx > 0 ? "arrowright.png" : dx < 0 ? "arrowleft.png" : House.Row(next) < House.Row(here) ? "arrowdn.png" : "arrowup.png";
				if ((long)next["id"] == (long)target["id"])
				{
					// the sibling is asked for the room at the place that app gives it (after the room's half-second pulse)
					var position = target.ContainsKey((string)target["app"]) ? (Dictionary<string, object>)target[(string)target["app"]] : target;
					string opened = "activity started: Startup.MainActivity (" + package + "), intent launch " + package + " {deep_link=room/" + position["grid_column"] + "/" + position["grid_row"] + "/0}";
					device.TapUntil(arrow, () => device.HostLog().Contains(opened), 45);
					return;
				}
				var from = here;
				device.TapUntil(arrow, () => !device.FillsTheScreen(from), 5);
				device.WaitForRoom(next);
				here = next;
			}
		}

		[Fact]
		public void ASetupProviderIntentFromAnotherAppGetsThisAppsAnswer()
		{
			var device = new SessionDevice();
			device.Start();
			device.App.Run("log");

			Assert.Equal("started ProviderSetup.SetupProviderActivity (com.brirovia.hospital)", device.App.Run("intent com.brirovia.hospital.SETUP_PROVIDER_ACTIVITY deep_link=relay/com.brirovia.stores"));
			string log = device.App.Run("log");
			Assert.Contains("analytics event: GrantFiles", log);
			Assert.Contains("analytics event: RedirectDone:com.brirovia.stores", log);
			Assert.Contains("result for the app that sent the intent: Ok, data brirovia://provider-ready", log);
			Assert.Contains("Redirect from com.brirovia.hospital", device.AppLog());

			// an intent with no link only gets the answer
			Assert.Equal("started ProviderSetup.SetupProviderActivity (com.brirovia.hospital)", device.App.Run("intent com.brirovia.hospital.SETUP_PROVIDER_ACTIVITY"));
			Assert.Contains("result for the app that sent the intent: Ok, data brirovia://provider-ready", device.App.Run("log"));

			// a relay that names a sibling and a place goes on to that sibling
			device.App.Run("install com.brirovia.stores 1.0.0.29");
			device.App.Run("intent com.brirovia.hospital.SETUP_PROVIDER_ACTIVITY deep_link=relay/com.brirovia.stores/com.brirovia.hospital");
			Assert.Contains("activity started: ProviderSetup.SetupProviderActivity (com.brirovia.stores), intent com.brirovia.stores.SETUP_PROVIDER_ACTIVITY {deep_link=relay/com.brirovia.hospital}", device.App.Run("log"));
		}

		[Fact]
		public void TheAppLogsToItsCacheFolderAndAfterACrashTheNextStartSendsTheReportWithTheLastLog()
		{
			var device = new SessionDevice();
			device.Start();
			string events = device.App.Run("log");
			Assert.Contains("analytics event: AppStarted", events);
			Assert.Contains("analytics event: OnResume", events);
			Assert.Contains("Activity created", device.AppLog());

			// A deep link whose room position is not a number stops the app (when the resume reads it).
			device.App.Run(AppRun.Link("room/one/two"));
			device.WaitUntil(() => device.HostLog().Contains("the app stopped: System.FormatException"), "the crash");
			Assert.Equal("the app has crashed; start the host again", device.App.Run("frames 1"));
			device.WaitUntil(() => !File.Exists(Path.Combine(device.Files(), "saving.lock")), "the crashed run's save");

			device.Start();
			string sent = device.App.Run("log");
			Assert.Matches(new Regex(@"AppCenter crash report sent: System\.FormatException: [^\n]*; lastlog\.txt \(\d+ chars\)"), sent);
			Assert.Contains("analytics event: CrashLogAttached", sent);
			Assert.Contains("analytics event: CrashSent", sent);
			Assert.Contains("New intent", File.ReadAllText(Path.Combine(device.Folder, SessionDevice.Hospital, "cache", "lastlog.txt")));
		}

		[Fact]
		public void ATapOnABlockedEntranceShowsTheAlertAndTheDialogCommandClosesIt()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			var item = House.Movable(room);
			// a save in which the object became an entrance (its "method") that is blocked
			device.WriteSave(SessionDevice.Hospital, DateTime.Now.AddMinutes(-1), 29, "<dict><key>oid</key><integer>" + item["id"] + "</integer><key>state</key><string>blocked</string>"
				+ "<key>values</key><dict><key>method</key><string>entrance</string></dict></dict>");
			device.Start();
			device.EnterRoom();
			device.App.Run("log");

			device.Tap(device.WaitForItem(room, item, true));
			const string alert = "'This entrance is closed for now': Something is blocking the way in. Please come back later.";
			device.WaitUntil(() => device.HostLog().Contains("dialog shown: " + alert), "the alert");
			// it has no button: the dialog command closes it as a touch outside it does
			Assert.Equal("closed the dialog " + alert, device.App.Run("dialog"));
			Assert.Equal("no dialog is shown", device.App.Run("dialog"));
		}

		// Rules the jobs rest on.

		[Fact]
		public void RestoreReappliesTheSavedChangesToTheShippedHouse()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			var item = House.Movable(room);
			var gone = House.Objects(room).First(o => o != item && House.IsUnique(room, o));
			device.WriteSave(SessionDevice.Hospital, DateTime.Now.AddMinutes(-1), 29, SessionDevice.Moved(item, 700, 600), gone["id"]);

			device.Start();
			device.EnterRoom();
			Sprite moved = device.WaitForItem(room, item, true);

			Assert.Equal(700, moved.CenterX);
			Assert.Equal(600, moved.CenterY);
			Assert.DoesNotContain(device.RoomSprites(room), s => s.Image == (string)gone["image"]);
		}

		[Fact]
		public void AnOwnSaveNewerThanASiblingsStaysAndASaveOfALaterDataVersionIsIgnored()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			var item = House.Movable(room);
			device.WriteSave(SessionDevice.Hospital, DateTime.Now.AddSeconds(-10), 29, SessionDevice.Moved(item, 700, 600));
			device.WriteSave("com.brirovia.stores", DateTime.Now.AddMinutes(-1), 29, SessionDevice.Moved(item, 300, 600));
			device.WriteSave("com.brirovia.school", DateTime.Now, 30, SessionDevice.Moved(item, 500, 600));
			device.Start("install com.brirovia.stores 1.0.0.29", "install com.brirovia.school 1.0.0.29");
			// both siblings let this app read their saves, one per resume (the launch's, then the one after the first answer)
			string log = device.HostLog();
			Assert.Contains("activity finished: ProviderSetup.SetupProviderActivity (com.brirovia.school)", log);
			Assert.Contains("activity finished: ProviderSetup.SetupProviderActivity (com.brirovia.stores)", log);
			device.EnterRoom();
			Assert.Equal(700, device.WaitForItem(room, item, true).CenterX);

			// A resume compares the saves of the series (it reads the later version too, and passes it over); one that comes
			// while this app's own background save is still ending waits for it instead, and the next one compares.
			device.WaitUntil(() =>
			{
				int compared = device.CountInLog("Ver 30");
				device.PauseAndWaitForTheSave();
				device.App.Run("resume");
				device.WaitUntilIdle();
				return device.CountInLog("Ver 30") > compared;
			}, "a resume that compares the saves", 0);
			Assert.Equal(700, device.WaitForItem(room, item, true).CenterX);
			Assert.DoesNotContain("Opening diff: content://com.brirovia.s", device.AppLog());
		}

		[Fact]
		public void ARestoreWaitsWhileTheSaveLockIsYoungerThan15SecondsByTheTimeWrittenInIt()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			var item = House.Movable(room);
			device.WriteSave(SessionDevice.Hospital, DateTime.Now.AddMinutes(-1), 29, SessionDevice.Moved(item, 700, 600));

			// A lock that says it was taken 13 s ago: the restore polls it until it is 15 s old (2 s less the start), then reads the save.
			device.WriteLock(DateTime.Now.AddSeconds(-13));
			device.Start();
			device.WaitUntil(() => device.AppLog().Contains("Diff size"), "the restore");
			string log = device.AppLog();
			Assert.InRange(log.IndexOf("Wait: ", StringComparison.Ordinal), 0, log.IndexOf("Opening diff", StringComparison.Ordinal));
			device.WaitForItem(room, item, false);

			// A lock file written now that says it was taken a minute ago does not hold the restore.
			device.WriteLock(DateTime.Now.AddMinutes(-1));
			device.Start();
			device.WaitUntil(() => device.AppLog().Contains("Diff size"), "the restore");
			log = device.AppLog();
			Assert.Contains("Lock time: ", log);
			Assert.DoesNotContain("Wait: ", log);
		}

		[Fact]
		public void AStartThatRunsFiveSecondsPastItsLoadClearsTheStartCount()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			device.Start();
			device.WaitForItem(room, House.Movable(room), false);
			Assert.Equal(1, device.IntSetting("load_tries"));

			device.App.Run("frames 330");
			Assert.Equal(0, device.IntSetting("load_tries"));
			Assert.Contains("Resetting safe mode", device.AppLog());
		}
	}

	// Saving waits out the game's save throttle (SaveToDisk skips a save within 15 s of the last save or load, on the wall
	// clock): its own class, so that it runs beside the others.
	public class SessionSaveTests
	{
		[Fact]
		public void PauseSavesTheHouseAndAnObjectMovedBeforeStandsWhereItWasPutAfterResumeAndAfterARestart()
		{
			var device = new SessionDevice();
			var room = House.StartRoom();
			var item = House.Movable(room);
			device.Start();
			device.EnterRoom();
			Sprite before = device.WaitForItem(room, item, true);
			// towards the nearer wall and down the floor, away from the room's middle
			float x = before.CenterX, y = before.CenterY, dx = x < 512 ? -120 : 120;
			device.App.Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", x, y, x + dx, y + 60));
			Sprite moved = device.Settled(room, item);
			Assert.NotEqual(before.ToString(), moved.ToString());

			// Pause and resume: the room comes back with the object where it was put.
			device.PauseAndWaitForTheSave();
			Assert.True(File.Exists(Path.Combine(device.Files(), "shared", "state.gz")));
			device.App.Run("resume");
			Assert.Equal(moved.ToString(), device.WaitForItem(room, item, true, s => s.ToString() == moved.ToString()).ToString());

			// The house was saved at the start; a pause 15 s later saves the moved object in the files folder.
			TimeSpan wait = File.GetLastWriteTimeUtc(Path.Combine(device.Files(), "version.txt")).AddSeconds(15.5) - DateTime.UtcNow;
			if (wait > TimeSpan.Zero)
			{
				Thread.Sleep(wait);
			}
			int written = device.CountInLog("Saved file size");
			device.PauseAndWaitForTheSave();
			Assert.Equal(written + 1, device.CountInLog("Saved file size"));
			// the save holds the changed objects ("c", the moved one with its new center), the added ("n") and destroyed ("d")
			// ones, and the three tile flags and the dimmer
			XElement save = device.Save(SessionDevice.Hospital, 29);
			Assert.Equal(new[] { "c", "cup", "d", "dimmer", "n", "pin", "tape" }, save.Elements("key").Select(k => k.Value).OrderBy(k => k, StringComparer.Ordinal));
			XElement saved = SessionDevice.Entry(save, "c").Elements("dict").Single(c => SessionDevice.Value(c, "oid") == item["id"].ToString());
			Assert.Equal(moved.CenterX.ToString(CultureInfo.InvariantCulture), SessionDevice.Value(saved, "center_x"));

			// Quit and start again: the object stands where it was put.
			device.Start();
			device.EnterRoom();
			Assert.Equal(moved.ToString(), device.WaitForItem(room, item, true, s => s.ToString() == moved.ToString()).ToString());
		}
	}

	[CollectionDefinition("install report", DisableParallelization = true)]
	public class InstallReportCollection
	{
	}

	// The report stand-in records what it receives in the host log of the run started last, so this test runs alone (in its
	// collection) and on an SDK level of its own. It listens in the first host process of the machine: when another one
	// (a test run beside this one) has the port, that process answers and logs the report, and only the flag is seen here.
	[Collection("install report")]
	public class InstallReportTests
	{
		[Fact]
		public void TheFirstStartReportsTheInstallOnceAndTheAnsweredReportIsNotSentAgain()
		{
			var device = new SessionDevice(26);
			device.Start();
			device.WaitUntil(() => device.BoolSetting("reportsent"), "the answered install report");
			if (StandIns.ReportServer.Listening)
			{
				device.WaitUntil(() => device.HostLog().Contains("install report received, answered 200 OK: GET /install-report?model=Stand-in Tablet&sdk=26&version=3.2.2.29&installer=manual"), "the report in the host log");
			}

			device.Start();
			device.WaitForItem(House.StartRoom(), House.Movable(House.StartRoom()), false);
			// the report goes out at launch and is answered in milliseconds; give a second one time to show up
			Thread.Sleep(500);
			Assert.DoesNotContain("sdk=26", device.HostLog());
		}
	}

	/// <summary>A sprite as the host's dump shows it: texture, top-left on screen, size.</summary>
	internal struct Sprite
	{
		public string Image;
		public float X, Y, W, H;

		public float CenterX
		{
			get { return X + W / 2; }
		}

		public float CenterY
		{
			get { return Y + H / 2; }
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} at ({1}, {2}) size {3}x{4}", Image, X, Y, W, H);
		}
	}

	/// <summary>The shipped house data (Assets/house.plist), read as the tests need it.</summary>
	internal static class House
	{
		static object Read(XElement e)
		{
			switch (e.Name.LocalName)
			{
				case "dict":
					var dict = new Dictionary<string, object>();
					var items = e.Elements().ToList();
					for (int i = 0; i + 1 < items.Count; i += 2)
					{
						dict[items[i].Value] = Read(items[i + 1]);
					}
					return dict;
				case "array":
					return e.Elements().Select(Read).ToList();
				case "integer":
					return long.Parse(e.Value, CultureInfo.InvariantCulture);
				case "real":
					return double.Parse(e.Value, CultureInfo.InvariantCulture);
				case "true":
					return true;
				case "false":
					return false;
				default:
					return e.Value;
			}
		}

		internal static List<Dictionary<string, object>> Rooms()
		{
			var root = (Dictionary<string, object>)Read(XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Assets", "house.plist")).Root.Elements().First());
			return ((List<object>)root["rooms"]).Cast<Dictionary<string, object>>().ToList();
		}

		// Where this app shows a room: its own place in the grid (a room of a sibling has one per app, under the app's label).
		internal static long Column(Dictionary<string, object> room)
		{
			return (long)Place(room)["grid_column"];
		}

		internal static long Row(Dictionary<string, object> room)
		{
			return (long)Place(room)["grid_row"];
		}

		static Dictionary<string, object> Place(Dictionary<string, object> room)
		{
			return room.ContainsKey(SessionDevice.Edition) ? (Dictionary<string, object>)room[SessionDevice.Edition] : room;
		}

		internal static Dictionary<string, object> At(long column, long row)
		{
			return Rooms().FirstOrDefault(r => Column(r) == column && Row(r) == row);
		}

		/// <summary>The room that a first start enters (DragController.AttachDirector's 500, 101).</summary>
		internal static Dictionary<string, object> StartRoom()
		{
			return At(500, 101);
		}

		internal static List<Dictionary<string, object>> Objects(Dictionary<string, object> room)
		{
			return ((List<object>)room["objects"]).Cast<Dictionary<string, object>>().ToList();
		}

		internal static bool IsUnique(Dictionary<string, object> room, Dictionary<string, object> item)
		{
			return Objects(room).Count(o => (string)o["image"] == (string)item["image"]) == 1;
		}

		/// <summary>The room's first movable object whose image no other object of the room has.</summary>
		internal static Dictionary<string, object> Movable(Dictionary<string, object> room)
		{
			var item = Objects(room).FirstOrDefault(o => o.ContainsKey("movable") && (bool)o["movable"] && IsUnique(room, o));
			Assert.True(item != null, "the room " + room["image"] + " has no movable object with an image of its own");
			return item;
		}
	}

	/// <summary>A device folder and the app runs on it (a new run is the host quit and started again), with what the tests read.</summary>
	internal sealed class SessionDevice
	{
		internal const string Hospital = "com.brirovia.hospital";
		internal const string Edition = "IsFirstTimeToHouse";

		// The culture the app sets at start (R(34258)), in which it writes and reads its save times.
		static readonly CultureInfo AppCulture = new CultureInfo("en-US");
		static readonly Regex SpriteLine = new Regex(@"^(\s*)\S+ ""([^""]+)"" at \((-?[\d.]+), (-?[\d.]+)\) size (-?[\d.]+)x(-?[\d.]+) visible=yes");

		internal readonly string Folder = AppRun.NewDataFolder();
		readonly int sdk;
		readonly StringBuilder hostLog = new StringBuilder();
		internal Driver App;

		internal SessionDevice(int sdk = 0)
		{
			this.sdk = sdk;
		}

		internal static string PackageOf(string label)
		{
			switch (label)
			{
				case "IsFirstTimeHome":
					return "com.brirovia";
				case "IsFirstTimeClass":
					return "com.brirovia.school";
				case "IsFirstTimeStore":
					return "com.brirovia.stores";
				default:
					return Hospital;
			}
		}

		/// <summary>Starts a run of the app on the folder, after the given host commands (e.g. installs).</summary>
		internal void Start(params string[] before)
		{
			App = new Driver(Folder, sdk);
			foreach (string command in before)
			{
				App.Run(command);
			}
			App.Start();
			hostLog.Clear();
		}

		/// <summary>What the host log recorded in this run (the `log` command's lines are kept).</summary>
		internal string HostLog()
		{
			string lines = App.Run("log");
			if (lines != "(no new log lines)")
			{
				hostLog.Append(lines).Append('\n');
			}
			return hostLog.ToString();
		}

		internal double Clock()
		{
			return AppRun.Clock(App.Run("frames 0"));
		}

		/// <summary>Runs frames (and gives the app's threads real time) until done, for at most 30 s.</summary>
		internal void WaitUntil(Func<bool> done, string what, int framesPerStep = 6)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out waiting for " + what);
				App.Run("frames " + framesPerStep);
				Thread.Sleep(10);
			}
		}

		internal string Files(string package = Hospital)
		{
			return Path.Combine(Folder, package, "files");
		}

		/// <summary>The app's own log file (Serilog, in its cache folder).</summary>
		internal string AppLog()
		{
			string file = Path.Combine(Folder, Hospital, "cache", "log.txt");
			if (!File.Exists(file))
			{
				return "";
			}
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		internal int CountInLog(string text)
		{
			return Regex.Matches(AppLog(), Regex.Escape(text)).Count;
		}

		XElement Setting(string name)
		{
			string file = Path.Combine(Folder, Hospital, "shared_prefs", "settings.xml");
			return File.Exists(file) ? XDocument.Load(file).Root.Elements().FirstOrDefault(e => (string)e.Attribute("name") == name) : null;
		}

		internal int IntSetting(string name)
		{
			XElement e = Setting(name);
			return e == null ? 0 : (int)e.Attribute("value");
		}

		internal bool BoolSetting(string name)
		{
			XElement e = Setting(name);
			return e != null && (bool)e.Attribute("value");
		}

		/// <summary>A change of a save ("c" entry) that puts an object of the house data at a center in its room.</summary>
		internal static string Moved(Dictionary<string, object> item, int x, int y)
		{
			return "<dict><key>oid</key><integer>" + item["id"] + "</integer><key>center_x</key><real>" + x + "</real><key>center_y</key><real>" + y + "</real></dict>";
		}

		/// <summary>Writes a save of a package as the app writes it: version.txt (time, data version) and shared/save&lt;version&gt;.gz.</summary>
		internal void WriteSave(string package, DateTime savedAt, int version, string changes, params object[] destroyed)
		{
			string files = Files(package);
			Directory.CreateDirectory(Path.Combine(files, "shared"));
			File.WriteAllText(Path.Combine(files, "version.txt"), savedAt.ToString(AppCulture) + "\n" + version + "\n");
			string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>"
				+ "<key>c</key><array>" + changes + "</array><key>n</key><array/>"
				+ "<key>d</key><array>" + string.Concat(destroyed.Select(id => "<integer>" + id + "</integer>")) + "</array>"
				+ "<key>pin</key><true/><key>tape</key><false/><key>cup</key><false/><key>dimmer</key><real>0</real></dict></plist>";
			using (var file = File.Create(Path.Combine(files, "shared", "save" + version + ".gz")))
			using (var gzip = new GZipStream(file, CompressionMode.Compress))
			{
				byte[] bytes = Encoding.ASCII.GetBytes(xml);
				gzip.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>The app's "save in progress" lock, holding the time it was taken (to the millisecond: the app reads any date).</summary>
		internal void WriteLock(DateTime takenAt)
		{
			Directory.CreateDirectory(Files());
			File.WriteAllText(Path.Combine(Files(), "saving.lock"), takenAt.ToString("M/d/yyyy h:mm:ss.fff tt", AppCulture) + "\n");
		}

		/// <summary>When this app last saved, as its version.txt says.</summary>
		internal DateTime LastSaveTime()
		{
			return DateTime.Parse(File.ReadAllLines(Path.Combine(Files(), "version.txt"))[0], AppCulture);
		}

		/// <summary>A package's save (its top dict).</summary>
		internal XElement Save(string package, int version)
		{
			using (var file = File.OpenRead(Path.Combine(Files(package), "shared", "save" + version + ".gz")))
			using (var gzip = new GZipStream(file, CompressionMode.Decompress))
			{
				return XDocument.Load(gzip).Root.Element("dict");
			}
		}

		internal static XElement Entry(XElement dict, string key)
		{
			XElement k = dict.Elements("key").FirstOrDefault(e => e.Value == key);
			return k == null ? null : k.ElementsAfterSelf().First();
		}

		internal static string Value(XElement dict, string key)
		{
			XElement value = Entry(dict, key);
			return value == null ? null : value.Value;
		}

		/// <summary>
		/// Waits until no load or resume is under way: the menu scene's progress indicator is gone and the room (the tests that
		/// wait for this play in the start room) has come in and fills the screen, at two looks 6 frames apart. A resume hides
		/// the indicator at once, while the room that it puts back comes in for 1.4 s more (its entrance ends 3 frames after
		/// it fills the screen); a load that ends before then finds the director busy and shows the house it had (the game's
		/// own race, which a user steers clear of by waiting for the room).
		/// </summary>
		internal void WaitUntilIdle()
		{
			var room = House.StartRoom();
			int looks = 0;
			WaitUntil(() =>
			{
				bool idle = !App.Run("dump").Contains("TouchInput.TouchSprite at (765, 236) size 0x0 visible=yes") && FillsTheScreen(room);
				looks = idle ? looks + 1 : 0;
				return looks == 2;
			}, "the load or resume to end");
		}

		/// <summary>
		/// Waits until no load or resume is under way (a resume that waited for a save goes on in a later frame), then pauses
		/// the app and waits until its background save has run to the end (the lock cleared).
		/// </summary>
		internal void PauseAndWaitForTheSave()
		{
			WaitUntilIdle();
			int saves = CountInLog("Clearing the lock");
			Assert.StartsWith("paused", App.Run("pause"));
			WaitUntil(() => CountInLog("Clearing the lock") > saves && !File.Exists(Path.Combine(Files(), "saving.lock")), "the background save");
		}

		/// <summary>The sprites of the room's layer, its background first; empty while the room is not shown.</summary>
		internal List<Sprite> RoomSprites(Dictionary<string, object> room)
		{
			string[] lines = App.Run("dump").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				if (!lines[i].TrimStart().StartsWith("Game.Levels.PlayLayer", StringComparison.Ordinal))
				{
					continue;
				}
				int indent = AppRun.Indent(lines[i]);
				var sprites = new List<Sprite>();
				for (int j = i + 1; j < lines.Length && AppRun.Indent(lines[j]) > indent; j++)
				{
					Match m = SpriteLine.Match(lines[j]);
					if (m.Success)
					{
						sprites.Add(SpriteOf(m));
					}
				}
				if (sprites.Count > 0 && sprites[0].Image == (string)room["image"])
				{
					return sprites;
				}
			}
			return new List<Sprite>();
		}

		/// <summary>The sprite of a SpriteLine match: its image (group 2), top-left (3, 4) and size (5, 6).</summary>
		static Sprite SpriteOf(Match m)
		{
			return new Sprite { Image = m.Groups[2].Value, X = AppRun.Number(m, 3), Y = AppRun.Number(m, 4), W = AppRun.Number(m, 5), H = AppRun.Number(m, 6) };
		}

		static bool FillsTheScreen(List<Sprite> sprites)
		{
			return sprites.Count > 0 && sprites[0].X == 0 && sprites[0].Y == 0 && sprites[0].W == 1024 && sprites[0].H == 768;
		}

		internal bool FillsTheScreen(Dictionary<string, object> room)
		{
			return FillsTheScreen(RoomSprites(room));
		}

		/// <summary>Waits until the room shows the object (full screen, or as the menu's thumbnail) and returns its sprite.</summary>
		internal Sprite WaitForItem(Dictionary<string, object> room, Dictionary<string, object> item, bool fullScreen, Func<Sprite, bool> matches = null)
		{
			Sprite found = default(Sprite);
			WaitUntil(() =>
			{
				List<Sprite> sprites = RoomSprites(room);
				if (sprites.Count == 0 || fullScreen && !FillsTheScreen(sprites))
				{
					return false;
				}
				found = sprites.FirstOrDefault(s => s.Image == (string)item["image"]);
				return found.Image != null && (matches == null || matches(found));
			}, "the object " + item["name"] + " in the room " + room["image"]);
			return found;
		}

		internal void WaitForRoom(Dictionary<string, object> room)
		{
			WaitUntil(() => FillsTheScreen(RoomSprites(room)), "the room " + room["image"]);
		}

		/// <summary>The object's sprite once two dumps a second apart agree.</summary>
		internal Sprite Settled(Dictionary<string, object> room, Dictionary<string, object> item)
		{
			string last = null;
			Sprite now = default(Sprite);
			WaitUntil(() =>
			{
				App.Run("frames 60");
				now = RoomSprites(room).First(s => s.Image == (string)item["image"]);
				bool same = now.ToString() == last;
				last = now.ToString();
				return same;
			}, "the object " + item["name"] + " to come to rest", 0);
			return now;
		}

		/// <summary>
		/// Waits for the house to load, then plays: the menu's play button, until the start room fills the screen. The button
		/// takes no touch while the room is being put in place after the load, so it is pressed again until the menu goes.
		/// </summary>
		internal void EnterRoom()
		{
			var room = House.StartRoom();
			WaitUntil(() => RoomSprites(room).Count > 0, "the house to load");
			WaitUntil(() =>
			{
				App.Run("tap 300 420");
				App.Run("frames 5");
				// the menu fades as it goes
				return !App.Run("dump").Contains("\"arrowright.png\" at (260, 380) size 80x80 visible=yes opacity=255 ");
			}, "the play button to open the room", 0);
			WaitForRoom(room);
		}

		/// <summary>The center of a shown arrow button, by its texture.</summary>
		internal Sprite Arrow(string image)
		{
			Sprite found = default(Sprite);
			WaitUntil(() =>
			{
				string[] lines = App.Run("dump").Split('\n');
				for (int i = 1; i < lines.Length; i++)
				{
					string line = lines[i];
					Match m = SpriteLine.Match(line);
					if (m.Success && m.Groups[2].Value == image && !line.Contains("opacity=0 ") && lines[i - 1].Contains("visible=yes"))
					{
						found = SpriteOf(m);
						return true;
					}
				}
				return false;
			}, "the arrow " + image);
			return found;
		}

		/// <summary>
		/// Taps a shown arrow until done (checked after the given frames): an arrow takes no touch while the room it leads
		/// from is still being put in place.
		/// </summary>
		internal void TapUntil(string arrow, Func<bool> done, int frames)
		{
			WaitUntil(() =>
			{
				Tap(Arrow(arrow));
				App.Run("frames " + frames);
				return done();
			}, "the arrow " + arrow + " to take the tap", 0);
		}

		internal void Tap(Sprite sprite)
		{
			App.Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", Math.Round(sprite.CenterX), Math.Round(sprite.CenterY)));
		}
	}
}
