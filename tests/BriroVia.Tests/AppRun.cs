using System;
using System.IO;
using Host;
using Xunit;

namespace BriroVia.Tests
{
	/// <summary>A run of the app through the host's driver, on a device storage folder of its own.</summary>
	internal static class AppRun
	{
		internal static string NewDataFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "brirovia-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Starts the app on the given device folder (a fresh one if none) and runs its first frames; then, as the house loads on
		/// the app's own thread in real time, more frames until a room's layer stands in the world (for at most 30 s).
		/// sdkInt: the device's Build.VERSION.SdkInt (0: the host's default).
		/// </summary>
		internal static Driver Start(string dataFolder = null, int frames = 120, int sdkInt = 0)
		{
			var driver = new Driver(dataFolder ?? NewDataFolder(), sdkInt);
			driver.Start();
			driver.Run("frames " + frames);
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!driver.Run("dump").Contains("Game.Levels.PlayLayer") && watch.Elapsed.TotalSeconds < 30)
			{
				System.Threading.Thread.Sleep(10);
				driver.Run("frames 6");
			}
			return driver;
		}

		/// <summary>
		/// Starts the app and follows a link (its extra room/x/y) into a room; waits until the screen shows the room's text.
		/// </summary>
		internal static Driver Enter(string link, string room)
		{
			Driver app = Start();
			app.Run("intent android.intent.action.MAIN deep_link=" + link);
			WaitFor(app, room);
			return app;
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
	}
}
