/*
 * Persists and restores the report's room data and answers a few device questions for the rest of
 * the partial class. SaveToDisk turns the shared instance's data into an XML property list, gzips
 * it into a temporary file and then moves that over the saved file. LoadData does the reverse, but
 * reads from content URIs: GetLatestEntry ranks candidate packages, and LoadData tries up to five
 * of them in turn. GrantFilePermissions gives those same packages read and write access to URIs
 * under this app's own authority. The save and load steps both work on the instance returned by
 * GetInstance, using its isReady, isLoading, rooms, caches and lastSaveTime fields.
 */
namespace App.Options
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using Android.App;
    using Android.Content;
    using Android.Util;
    using CocosSharp;
    using Microsoft.AppCenter.Analytics;
    using Resources;
    using Utilities;

    internal partial class DeviceReport
    {
        private static DeviceReport cachedInstance = null;
        private static int[] SampleRates = new[] { 44100, 48000, 22050, 11025, 8000 };

        public static bool SaveToDisk()
        {
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38518));
            DeviceReport instance = GetInstance();
            // Refuses to save an instance that is not ready or has no rooms, so a half-finished or
            // failed load never overwrites good data with an empty file.
            if (!instance.GetIsReady() || instance.rooms == null || instance.rooms.Count == 0)
            {
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38544));
                return false;
            }

            DateTime now = DateTime.Now;
            TimeSpan sinceLastSave = now.Subtract(instance.lastSaveTime);
            // Saves are throttled. Calls less than 15 seconds after the last successful save
            // return false without writing anything.
            if (sinceLastSave.TotalSeconds < 15.0)
            {
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38606));
                return false;
            }

            DateTime savedAt = DateTime.Now;
            // The append argument is false, so this small marker file is rewritten on each save
            // and holds only the save time and one fixed line.
            using (StreamWriter writer = new StreamWriter(PlatformHelper.GetFilesDirectory() + ResourceDecoder.ReadResourceString(38656), false))
            {
                writer.WriteLine(savedAt.ToString());
                writer.WriteLine(ResourceDecoder.ReadResourceString(35740));
            }

            DictionaryTypes.PlistDictionary plist = BuildPlist();
            // The XML text is encoded as ASCII, so any non-ASCII characters in the plist come out
            // as '?' in the bytes.
            byte[] data = Encoding.ASCII.GetBytes(plist.ToXmlPropertyList());
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38696) + data.Length.ToString() + ResourceDecoder.ReadResourceString(38726));
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38742));
            string directory = PlatformHelper.GetFilesDirectory() + ResourceDecoder.ReadResourceString(7030);
            System.IO.Directory.CreateDirectory(directory);
            string tempPath = Path.Combine(directory, ResourceDecoder.ReadResourceString(38776));
            // Compressing into a temporary file first means a failure here leaves the previously
            // saved file untouched.
            using (FileStream fileStream = new FileStream(tempPath, FileMode.Create))
            using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Compress, false))
            {
                gzipStream.Write(data, 0, data.Length);
            }

            string targetPath = Path.Combine(directory, ResourceDecoder.ReadResourceString(38808));
            // File.Delete does not throw when the target does not exist, so a first save reaches
            // the Move and does not fail here.
            System.IO.File.Delete(targetPath);
            System.IO.File.Move(tempPath, targetPath);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38830) + new FileInfo(targetPath).Length.ToString());
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10056));
            // lastSaveTime is only set after the file has been replaced, so a save that throws
            // does not start the 15-second throttle.
            instance.lastSaveTime = DateTime.Now;
            return true;
        }

        public static bool LoadData()
        {
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38888));
            DeviceReport instance = GetInstance();
            // The instance is marked not ready and loading before anything is read, so SaveToDisk
            // refuses to run during a load or after a failed one.
            instance.isReady = false;
            instance.isLoading = true;
            instance.imageCache.Clear();
            instance.SetTimestamp(1L);
            string content = null;
            int index = 0;
            // Tries candidates in rank order and stops at the first one whose stream decompresses
            // and reads fully. After five attempts it stops anyway, even if GetLatestEntry has
            // more entries.
            do
            {
                Tuple<string, int> entry = GetLatestEntry(index);
                string source = entry.Item1;
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36794) + source);
                if (source != null)
                {
                    // The URI combines the candidate's package name and its version number from
                    // GetLatestEntry with fixed resource text.
                    string uriText = ResourceDecoder.ReadResourceString(35404) + source + ResourceDecoder.ReadResourceString(36820) + entry.Item2.ToString() + ResourceDecoder.ReadResourceString(36856);
                    IsCacheExpired(source);
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36872) + uriText);
                    try
                    {
                        Android.Net.Uri uri = Android.Net.Uri.Parse(uriText);
                        using (Stream input = CurrentActivity.ContentResolver.OpenInputStream(uri))
                        using (Stream gzipStream = new GZipStream(input, CompressionMode.Decompress))
                        using (StreamReader reader = new StreamReader(gzipStream))
                        {
                            content = reader.ReadToEnd();
                        }

                        PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36910) + content.Length.ToString());
                    }
                    catch (Exception)
                    {
                        content = null;
                        PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36946));
                    }
                }

                // The index advances even when the source is null, and a null source means every
                // later index is also past the end, so the loop just runs out its five tries.
                index++;
            }
            while (content == null && index < 5);

            if (content == null)
            {
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38918));
                instance.isLoading = false;
                return false;
            }

            byte[] bytes = Encoding.ASCII.GetBytes(content);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36332));
            DictionaryTypes.PlistDictionary plist = (DictionaryTypes.PlistDictionary)SerializerHost.BinarySerializer.ParseBytes(bytes);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36354));
            // The caches are cleared only once parsing has succeeded. If parsing throws, the image
            // cache, which was already cleared above, is the only one that has been emptied.
            instance.imageCache.Clear();
            instance.sceneCache.Clear();
            instance.dataCache.Clear();
            instance.LoadRoomsFromDictionary(plist);
            plist.Clear();
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38960) + instance.rooms.Count.ToString());
            // Fewer than 4 rooms counts as a failed load. The rooms that were loaded stay in
            // place, but isReady stays false, so SaveToDisk will not save them.
            if (instance.rooms.Count < 4)
            {
                instance.isLoading = false;
                return false;
            }

            instance.isReady = true;
            instance.isLoading = false;
            return true;
        }

        public static BriroVia.DHObject GetCachedObject(string name)
        {
            BriroVia.DHObject result = null;
            // TryGetValue leaves result null when the name is missing, so unknown names return
            // null instead of throwing.
            GetObjectsByName().TryGetValue(name, out result);
            return result;
        }

        public static CCSize GetScreenSize()
        {
            Android.Views.Display display = CurrentActivity.WindowManager.DefaultDisplay;
            DisplayMetrics metrics = new DisplayMetrics();
            // Real metrics, which include system bar areas, are used only on API levels 19 through
            // 27 and only when the device lacks the queried feature. In all other cases the
            // app-usable size is used.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat
                && Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.P
                && !CurrentActivity.PackageManager.HasSystemFeature(ResourceDecoder.ReadResourceString(34272)))
            {
                display.GetRealMetrics(metrics);
            }
            else
            {
                display.GetMetrics(metrics);
            }

            float width = metrics.WidthPixels;
            float height = metrics.HeightPixels;
            // The size is always reported landscape. For example, a 1080x1920 portrait reading
            // becomes 1920x1080.
            if (width < height)
            {
                width = height;
                height = metrics.WidthPixels;
            }

            return new CCSize(width, height);
        }

        public static bool IsTablet()
        {
            DisplayMetrics metrics = new DisplayMetrics();
            CurrentActivity.WindowManager.DefaultDisplay.GetRealMetrics(metrics);
            // Pixels divided by dpi gives the physical size in inches. The test compares the
            // squared diagonal with 36, which means a diagonal over 6 inches. For example,
            // 1080x1920 at 420 dpi gives about 2.57² + 4.57² ≈ 27.5, so the device is not a
            // tablet.
            double widthSquared = Math.Pow(metrics.WidthPixels / metrics.Xdpi, 2.0);
            double heightSquared = Math.Pow(metrics.HeightPixels / metrics.Ydpi, 2.0);
            return widthSquared + heightSquared > 36.0;
        }

        public static Tuple<string, int> GetLatestEntry(int index = 0)
        {
            // Only the count of labels is used, to bound the loop. The package name list must have
            // at least as many entries.
            List<string> labels = new List<string>
            {
                ResourceDecoder.ReadResourceString(7052), ResourceDecoder.ReadResourceString(5534), ResourceDecoder.ReadResourceString(6412), ResourceDecoder.ReadResourceString(5138), ResourceDecoder.ReadResourceString(9516)
            };
            List<string> packageNames = new List<string>
            {
                ResourceDecoder.ReadResourceString(7086), ResourceDecoder.ReadResourceString(7114),
                ResourceDecoder.ReadResourceString(7156), ResourceDecoder.ReadResourceString(7198), ResourceDecoder.ReadResourceString(38980)
            };
            List<Tuple<string, DateTime, int>> entries = new List<Tuple<string, DateTime, int>>();
            for (int i = 0; i < labels.Count; i++)
            {
                var versionInfo = ReadVersionInfo(packageNames[i]);
                DateTime? modified = versionInfo.Item1;
                // Packages for which ReadVersionInfo returns no modification time are left out
                // entirely, so the indexes refer to the filtered list.
                if (modified.HasValue)
                {
                    entries.Add(new Tuple<string, DateTime, int>(packageNames[i], modified.Value, versionInfo.Item2));
                }
            }

            if (entries.Count == 0)
            {
                return new Tuple<string, int>(null, 0);
            }

            // An index past the available entries returns a null name, which LoadData treats as
            // nothing to read.
            if (index >= entries.Count)
            {
                return new Tuple<string, int>(null, 0);
            }

            // Entries are ranked by version number, highest first, with the newer modification
            // time breaking ties. For example, (A, v3, Jan) and (B, v3, Mar) put B first, and a v4
            // entry would come before both.
            Tuple<string, DateTime, int>[] sorted = entries.OrderByDescending(entry => entry.Item3).ThenByDescending(entry => entry.Item2).ToArray();
            return new Tuple<string, int>(sorted[index].Item1, sorted[index].Item3);
        }

        public static void GrantFilePermissions()
        {
            Analytics.TrackEvent(ResourceDecoder.ReadResourceString(39018));
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39018));
            Activity activity = CurrentActivity;
            // Creates the same subdirectory that SaveToDisk writes into before access to it is
            // granted.
            System.IO.Directory.CreateDirectory(activity.FilesDir.AbsolutePath + ResourceDecoder.ReadResourceString(7030));
            string[] packageNames = { ResourceDecoder.ReadResourceString(7086), ResourceDecoder.ReadResourceString(7156), ResourceDecoder.ReadResourceString(7114), ResourceDecoder.ReadResourceString(7198), ResourceDecoder.ReadResourceString(39050) };
            int index = 0;
            while (index < packageNames.Length)
            {
                // A null package name becomes an empty string before it is passed to
                // GrantUriPermission.
                string packageName = packageNames[index] ?? "";
                string uriText;
                Android.Net.Uri uri;
                // Each package gets both read and write access on four URIs under this app's own
                // package authority.
                const ActivityFlags flags = ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission;

                uriText = ResourceDecoder.ReadResourceString(35404) + activity.PackageName + ResourceDecoder.ReadResourceString(35428);
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39088) + packageName + ResourceDecoder.ReadResourceString(39138) + uriText);
                uri = Android.Net.Uri.Parse(uriText);
                activity.GrantUriPermission(packageName, uri, flags);

                uriText = ResourceDecoder.ReadResourceString(35404) + activity.PackageName + ResourceDecoder.ReadResourceString(38218);
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39088) + packageName + ResourceDecoder.ReadResourceString(39138) + uriText);
                uri = Android.Net.Uri.Parse(uriText);
                activity.GrantUriPermission(packageName, uri, flags);

                uriText = ResourceDecoder.ReadResourceString(35404) + activity.PackageName + ResourceDecoder.ReadResourceString(36144);
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39088) + packageName + ResourceDecoder.ReadResourceString(39138) + uriText);
                uri = Android.Net.Uri.Parse(uriText);
                activity.GrantUriPermission(packageName, uri, flags);

                uriText = ResourceDecoder.ReadResourceString(35404) + activity.PackageName + ResourceDecoder.ReadResourceString(35612);
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39088) + packageName + ResourceDecoder.ReadResourceString(39138) + uriText);
                uri = Android.Net.Uri.Parse(uriText);
                activity.GrantUriPermission(packageName, uri, flags);

                index += 1;
            }
        }
    }
}
