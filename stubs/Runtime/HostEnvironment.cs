// Stand-in support (no real counterpart): what the stand-ins share with the host that plays Android — its clock, its log, its folders and settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIns
{
    /// <summary>What a person would have seen or heard, as the stand-ins record it; the host prints it on `log`.</summary>
    public static class HostLog
    {
        static readonly List<string> lines = new List<string>();

        public static void Write(string line)
        {
            lock (lines)
                lines.Add(line);
        }

        /// <summary>Returns the lines recorded since the last call and forgets them.</summary>
        public static List<string> Drain()
        {
            lock (lines)
            {
                var copy = new List<string>(lines);
                lines.Clear();
                return copy;
            }
        }
    }

    /// <summary>The host's clock: seconds of app time, advanced by the frames that the host runs.</summary>
    public static class HostClock
    {
        static double now;

        public static double Now
        {
            get { lock (typeof(HostClock)) return now; }
        }

        public static void Advance(double seconds)
        {
            lock (typeof(HostClock))
                now += seconds;
        }
    }

    /// <summary>The device as the host sets it up: folders, SDK level, installed packages.</summary>
    public static class HostEnvironment
    {
        /// <summary>The app's own package.</summary>
        public const string AppPackage = "com.brirovia.hospital";

        /// <summary>Folder under which each package keeps its files/, cache/ and shared_prefs/.</summary>
        public static string DataRoot = Path.Combine(Path.GetTempPath(), "brirovia-host");

        /// <summary>The app's Android assets (the Assets/ folder copied next to the game assembly).</summary>
        public static string AssetsRoot = Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>Build.VERSION.SdkInt.</summary>
        public static int SdkInt = 28;

        /// <summary>
        /// The package that the running activity belongs to (a sibling's name when the host runs this app under it). A thread
        /// that the app starts keeps the package of the call that started it, as an app's threads stay in its own process.
        /// </summary>
        public static string CurrentPackage
        {
            get { return currentPackage.Value ?? AppPackage; }
            set { currentPackage.Value = value; }
        }

        static readonly System.Threading.AsyncLocal<string> currentPackage = new System.Threading.AsyncLocal<string>();

        /// <summary>Installed packages and their version codes: the app itself and any sibling that `install` adds.</summary>
        public static readonly Dictionary<string, int> InstalledPackages = new Dictionary<string, int> { { AppPackage, 1 } };

        public static string PackageFolder(string package)
        {
            string dir = Path.Combine(DataRoot, package);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string FilesDir(string package)
        {
            string dir = Path.Combine(PackageFolder(package), "files");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string CacheDir(string package)
        {
            string dir = Path.Combine(PackageFolder(package), "cache");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

namespace StandIns
{
    /// <summary>Phase of a finger that the host feeds to the engine stand-in.</summary>
    public enum HostTouchPhase
    {
        Began,
        Moved,
        Ended
    }

    /// <summary>The host's screen: landscape, in pixels.</summary>
    public static class HostScreen
    {
        public static int Width = 1024;
        public static int Height = 768;
    }
}
