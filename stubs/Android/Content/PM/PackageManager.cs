// Stand-in for Xamarin.Android's Android.Content.PM: the package manager over the host's installed packages, and the manifest enums.
using System;
using StandIns;

namespace Android.Content.PM
{
    /// <summary>Answers from StandIns.HostEnvironment.InstalledPackages (version codes) and StandIns.AndroidSystem.VersionNames.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        PackageManager()
        {
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            int code;
            if (!HostEnvironment.InstalledPackages.TryGetValue(packageName, out code))
                throw new NameNotFoundException(packageName);
            string name;
            AndroidSystem.VersionNames.TryGetValue(packageName, out name);
            return new PackageInfo { VersionCode = code, VersionName = name ?? code.ToString() };
        }

        /// <summary>The store an installed package came from: none here, the host installs them itself (null, as for a sideloaded app).</summary>
        public string GetInstallerPackageName(string packageName)
        {
            if (!HostEnvironment.InstalledPackages.ContainsKey(packageName))
                throw new ArgumentException("Unknown package: " + packageName);
            return null;
        }

        /// <summary>The host's device has none of the optional features (e.g. it is not a Chromebook).</summary>
        public bool HasSystemFeature(string name)
        {
            return false;
        }

        /// <summary>An intent that starts the package's launcher activity, or null if the package is not installed.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (!HostEnvironment.InstalledPackages.ContainsKey(packageName) || AndroidSystem.Launcher == null)
                return null;
            return new Intent(AndroidSystem.ActionMain) { LauncherOf = packageName };
        }

        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode;
        public string VersionName;
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum LaunchMode
    {
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        SensorLandscape = 6
    }
}
