using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Host;
using Xunit;

namespace BriroVia.Tests
{
	/// <summary>A run of the app through the host's driver, on a device storage folder of its own.</summary>
	internal static class AppRun
	{
		// The menu's play button (GameScene), and the start room, the reception (500,101), filling the screen.
		internal const string Play = "tap 300 420";
		internal const string Reception = "\"reception.png\" at (0, 0) size 1024x768 visible=yes";

		// A sprite's line of the dump: its node type (1), image (2), top-left (3, 4), size (5, 6), visibility (7) and opacity (8).
		internal static readonly Regex SpriteLine = new Regex(@"^\s*(\S+) ""([^""]+)"" at \((-?[\d.]+), (-?[\d.]+)\) size (-?[\d.]+)x(-?[\d.]+) visible=(\w+) opacity=(\d+)");

		internal static string NewDataFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "brirovia-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Starts the app on the given device folder (a fresh one if none) and runs its first frames; then, as the house loads on
		/// the app's own thread in real time, more frames until a room's layer stands in the world (for at most 30 s), which it asserts.
		/// sdkInt: the device's Build.VERSION.SdkInt (0: the host's default).
		/// </summary>
		internal static Driver Start(string dataFolder = null, int sdkInt = 0)
		{
			var driver = new Driver(dataFolder ?? NewDataFolder(), sdkInt);
			driver.Start();
			driver.Run("frames 120");
			var watch = System.Diagnostics.Stopwatch.StartNew();
			string dump = driver.Run("dump");
			while (!dump.Contains("Game.Levels.PlayLayer") && watch.Elapsed.TotalSeconds < 30)
			{
				System.Threading.Thread.Sleep(10);
				driver.Run("frames 6");
				dump = driver.Run("dump");
			}
			Assert.Contains("Game.Levels.PlayLayer", dump);
			return driver;
		}

		/// <summary>
		/// Starts the app (on the folder and SDK level, as Start) and plays once the house has loaded and the progress indicator
		/// has gone (it takes the touches while it is up), then waits until the room it enters fills the screen.
		/// </summary>
		internal static Driver StartAndPlay(string folder = null, string room = Reception, int sdk = 0)
		{
			Driver app = Start(folder, sdk);
			app.Run("frames 60");
			app.Run(Play);
			WaitFor(app, room);
			return app;
		}

		/// <summary>The host command that gives the running app an intent with the link (its extra, e.g. room/x/y).</summary>
		internal static string Link(string extra)
		{
			return "intent android.intent.action.MAIN deep_link=" + extra;
		}

		/// <summary>
		/// Starts the app and follows a link (its extra room/x/y) into a room; waits until the screen shows the room's text.
		/// </summary>
		internal static Driver Enter(string link, string room)
		{
			Driver app = Start();
			app.Run(Link(link));
			WaitFor(app, room);
			return app;
		}

		/// <summary>Runs a command, lets its animations finish (40 frames by default), and answers the screen.</summary>
		internal static string Do(Driver app, string command, int frames = 40)
		{
			app.Run(command);
			app.Run("frames " + frames);
			return app.Run("dump");
		}

		/// <summary>
		/// The house loads and links are read on the app's own threads, in real time: runs frames, a few milliseconds apart,
		/// until the screen shows the text (3 s at most), and returns that screen.
		/// </summary>
		internal static string WaitFor(Driver app, string text)
		{
			string dump = app.Run("dump");
			for (int i = 0; i < 300 && !dump.Contains(text); i++)
			{
				System.Threading.Thread.Sleep(10);
				app.Run("frames 10");
				dump = app.Run("dump");
			}
			Assert.Contains(text, dump);
			return dump;
		}

		/// <summary>A number of a sprite's line (a group of SpriteLine).</summary>
		internal static float Number(Match sprite, int group)
		{
			return float.Parse(sprite.Groups[group].Value, CultureInfo.InvariantCulture);
		}

		/// <summary>The indent of a line of the dump (its leading white space).</summary>
		internal static int Indent(string line)
		{
			return line.Length - line.TrimStart().Length;
		}

		/// <summary>The host clock after a command that ran frames ("...; clock 12.350 s").</summary>
		internal static double Clock(string answer)
		{
			return double.Parse(Regex.Match(answer, @"clock ([\d.]+) s").Groups[1].Value, CultureInfo.InvariantCulture);
		}
	}
}
