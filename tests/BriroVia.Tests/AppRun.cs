using System;
using System.IO;
using Host;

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
	}
}
