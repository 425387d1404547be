// Stand-in for Xamarin.Android's Android.Content.Context and ContextWrapper: an app's folders, settings, assets and services.
using System.IO;
using StandIns;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public abstract string PackageName { get; }

        public abstract Android.Content.Res.AssetManager Assets { get; }

        public abstract Java.IO.File FilesDir { get; }

        public abstract Java.IO.File CacheDir { get; }

        public abstract Android.Content.PM.PackageManager PackageManager { get; }

        public abstract ContentResolver ContentResolver { get; }

        public abstract Android.Content.Res.Resources Resources { get; }

        public abstract void StartActivity(Intent intent);

        public abstract Context CreatePackageContext(string packageName, PackageContextFlags flags);

        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);

        public abstract void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags);
    }

    public class ContextWrapper : Context
    {
        readonly Context baseContext;

        public ContextWrapper(Context b)
        {
            baseContext = b;
        }

        public override string PackageName
        {
            get { return baseContext.PackageName; }
        }

        public override Android.Content.Res.AssetManager Assets
        {
            get { return baseContext.Assets; }
        }

        public override Java.IO.File FilesDir
        {
            get { return baseContext.FilesDir; }
        }

        public override Java.IO.File CacheDir
        {
            get { return baseContext.CacheDir; }
        }

        public override Android.Content.PM.PackageManager PackageManager
        {
            get { return baseContext.PackageManager; }
        }

        public override ContentResolver ContentResolver
        {
            get { return baseContext.ContentResolver; }
        }

        public override Android.Content.Res.Resources Resources
        {
            get { return baseContext.Resources; }
        }

        public override void StartActivity(Intent intent)
        {
            baseContext.StartActivity(intent);
        }

        public override Context CreatePackageContext(string packageName, PackageContextFlags flags)
        {
            return baseContext.CreatePackageContext(packageName, flags);
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return baseContext.GetSharedPreferences(name, mode);
        }

        public override void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            baseContext.GrantUriPermission(toPackage, uri, modeFlags);
        }
    }

    /// <summary>
    /// The context of a package. With no package given it is the context of the app that is running now
    /// (StandIns.HostEnvironment.CurrentPackage): the host runs sibling apps of the series in this one process,
    /// so "which app am I" is the package of the activity the host is running.
    /// </summary>
    internal sealed class PackageContext : Context
    {
        readonly string package;

        internal PackageContext(string package)
        {
            this.package = package;
        }

        public override string PackageName
        {
            get { return package ?? HostEnvironment.CurrentPackage; }
        }

        public override Android.Content.Res.AssetManager Assets
        {
            get { return Android.Content.Res.AssetManager.Instance; }
        }

        public override Java.IO.File FilesDir
        {
            get { return new Java.IO.File(HostEnvironment.FilesDir(PackageName)); }
        }

        public override Java.IO.File CacheDir
        {
            get { return new Java.IO.File(HostEnvironment.CacheDir(PackageName)); }
        }

        public override Android.Content.PM.PackageManager PackageManager
        {
            get { return Android.Content.PM.PackageManager.Instance; }
        }

        public override ContentResolver ContentResolver
        {
            get { return ContentResolver.Instance; }
        }

        public override Android.Content.Res.Resources Resources
        {
            get { return Android.Content.Res.Resources.Instance; }
        }

        public override void StartActivity(Intent intent)
        {
            AndroidSystem.StartActivity(null, intent, -1);
        }

        public override Context CreatePackageContext(string packageName, PackageContextFlags flags)
        {
            if (!HostEnvironment.InstalledPackages.ContainsKey(packageName))
                throw new Android.Content.PM.PackageManager.NameNotFoundException(packageName);
            return new PackageContext(packageName);
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Open(Path.Combine(HostEnvironment.PackageFolder(PackageName), "shared_prefs", name + ".xml"));
        }

        public override void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            AndroidSystem.GrantUriPermission(PackageName, toPackage, uri);
        }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public enum PackageContextFlags
    {
        IgnoreSecurity = 2
    }
}
