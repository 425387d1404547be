// Stand-in for Xamarin.Android's Android.Content.ContentResolver: content://<package>/<path> is <path> in that package's files folder.
using System.IO;
using StandIns;

namespace Android.Content
{
    /// <summary>
    /// Opens content://&lt;package&gt;/&lt;path&gt; as the file &lt;path&gt; under that package's files folder. An app reads its own
    /// content freely and another installed app's content once that app granted it a URI (GrantUriPermission), as with a
    /// FileProvider: otherwise Java.Lang.SecurityException. No installed package or no such file: Java.IO.FileNotFoundException.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        ContentResolver()
        {
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = Resolve(uri);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri + ": open failed: ENOENT (No such file or directory)");
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        /// <summary>Mode "r" reads an existing file; a mode with "w" creates it (and its folder) if needed.</summary>
        public Android.OS.ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            string path = Resolve(uri);
            if (mode.Contains("w"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                }
            }
            else if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri + ": open failed: ENOENT (No such file or directory)");
            return new Android.OS.ParcelFileDescriptor(new Java.IO.FileDescriptor(path));
        }

        static string Resolve(Android.Net.Uri uri)
        {
            string package = uri.Scheme == "content" ? AndroidSystem.PackageOfAuthority(uri.Authority) : null;
            if (package == null)
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            string caller = HostEnvironment.CurrentPackage;
            if (package != caller && !AndroidSystem.IsGranted(package, caller))
                throw new Java.Lang.SecurityException("Permission Denial: opening provider of " + package + " from " + caller + " requires a URI grant: " + uri);
            return Path.Combine(HostEnvironment.FilesDir(package), uri.Path.TrimStart('/'));
        }
    }
}
