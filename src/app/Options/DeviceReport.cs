using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Media;
using Android.OS;
using BoxingTypes;
using CocosSharp;
using Collections2;
using DictionaryTypes;
using ExtensionMethods;
using Microsoft.AppCenter.Analytics;
using BriroVia;
using Resources;
using TimeStamps;
using Utilities;
using Vehicles;

namespace App.Options
{
    internal partial class DeviceReport
    {
        private string fallbackText = ResourceDecoder.ReadResourceString(35222);

        private DeviceReport()
        {
            refreshInterval = 10f;
            screenSizes = new Dictionary<string, CCSize>();
            SetIsDebugMode(true);
            SetIsFullscreen(false);
            SetIsOnline(false);
            SetMasterVolume(0f);
            RefreshVersionFlags();
            imageCache = new Dictionary<string, WeakReference>();
            sceneCache = new Dictionary<string, WeakReference>();
            dataCache = new Dictionary<string, WeakReference>();
            SetTimestamp(1L);
            Console.WriteLine(ResourceDecoder.ReadResourceString(35330));
            StreamReader reader = new StreamReader(PlatformHelper.OpenAsset(ResourceDecoder.ReadResourceString(35372)));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] parts = line.Split(',');
                screenSizes[parts[0]] = new CCSize(int.Parse(parts[1]), int.Parse(parts[2]));
            }
        }

        private static AudioRecord CreateAudioRecorder()
        {
            foreach (int rate in SampleRates)
            {
                foreach (Encoding format in new Encoding[] { Encoding.Pcm16bit, Encoding.Pcm8bit })
                {
                    foreach (ChannelIn channel in new ChannelIn[] { ChannelIn.Mono, ChannelIn.Stereo })
                    {
                        try
                        {
                            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35086) + rate.ToString() + ResourceDecoder.ReadResourceString(35122) + format.ToString() + ResourceDecoder.ReadResourceString(35146) + channel.ToString());
                            int bufferSize = AudioRecord.GetMinBufferSize(rate, channel, format);
                            if (bufferSize != 0)
                            {
                                AudioRecord recorder = new AudioRecord(AudioSource.Default, rate, channel, format, bufferSize);
                                if (recorder.State == State.Initialized)
                                {
                                    recorder.StartRecording();
                                    if (recorder.RecordingState == RecordState.Recording)
                                    {
                                        return recorder;
                                    }
                                    recorder.Release();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            PlatformHelper.LogMessage(rate.ToString() + ResourceDecoder.ReadResourceString(35172) + ex.ToString());
                        }
                    }
                }
            }
            return null;
        }

        public static void DoNothing(object sender)
        {
        }

        public static void UnregisterObject(object item)
        {
            DHObject obj = (DHObject)item;
            if (obj == null || obj.Uuid == null)
            {
                return;
            }
            if (FindRegisteredObject(obj.Uuid) != (object)obj)
            {
                return;
            }
            string uuid = obj.Uuid;
            GetInstance().imageCache.Remove(uuid);
        }

        public static object FindRegisteredObject(string uuid)
        {
            if (uuid == null)
            {
                return null;
            }
            WeakReference reference;
            if (!GetInstance().imageCache.TryGetValue(uuid, out reference))
            {
                return null;
            }
            return reference.Target;
        }

        public static bool FileExists(string name)
        {
            string uriText = ResourceDecoder.ReadResourceString(35404) + name + ResourceDecoder.ReadResourceString(35428);
            Android.Net.Uri uri = Android.Net.Uri.Parse(uriText);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35480) + uriText);
            ParcelFileDescriptor descriptor = null;
            try
            {
                descriptor = CurrentActivity.ContentResolver.OpenFileDescriptor(uri, ResourceDecoder.ReadResourceString(12606));
                descriptor.Close();
            }
            catch (Exception ex)
            {
                if (ex is Java.IO.FileNotFoundException)
                {
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35526));
                }
                else
                {
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35576) + name);
                    return false;
                }
            }
            try
            {
                descriptor.Close();
            }
            catch (Exception)
            {
            }
            return true;
        }

        public static Tuple<DateTime?, int> ReadVersionInfo(string name)
        {
            string uriText = ResourceDecoder.ReadResourceString(35404) + name + ResourceDecoder.ReadResourceString(35612);
            Android.Net.Uri uri = Android.Net.Uri.Parse(uriText);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35662) + uriText);
            DateTime? date = null;
            int version = 29;
            try
            {
                ParcelFileDescriptor descriptor = CurrentActivity.ContentResolver.OpenFileDescriptor(uri, ResourceDecoder.ReadResourceString(12606));
                Java.IO.FileReader fileReader = new Java.IO.FileReader(descriptor.FileDescriptor);
                Java.IO.BufferedReader reader = new Java.IO.BufferedReader(fileReader);
                string dateLine = reader.ReadLine();
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35710) + dateLine);
                date = DateTime.Parse(dateLine);
                string versionLine = reader.ReadLine();
                if (versionLine != null)
                {
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35728) + versionLine);
                    version = int.Parse(versionLine);
                }
                reader.Close();
                fileReader.Close();
                descriptor.Close();
            }
            catch (Exception ex)
            {
                PlatformHelper.LogMessage(ex.Message);
            }
            if (version > int.Parse(ResourceDecoder.ReadResourceString(35740)))
            {
                return new Tuple<DateTime?, int>(null, version);
            }
            return new Tuple<DateTime?, int>(date, version);
        }

        private string GetPackageVersion(string suffix)
        {
            if (suffix.Length > 0)
            {
                suffix = ResourceDecoder.ReadResourceString(848) + suffix;
            }
            string version = "";
            try
            {
                version = CurrentActivity.PackageManager.GetPackageInfo(ResourceDecoder.ReadResourceString(7086) + suffix, 0).VersionName;
            }
            catch
            {
            }
            return version;
        }

        private string GetPackageFilesDir(string suffix)
        {
            if (suffix.Length > 0)
            {
                suffix = ResourceDecoder.ReadResourceString(848) + suffix;
            }
            string path = "";
            try
            {
                path = CurrentActivity.CreatePackageContext(ResourceDecoder.ReadResourceString(7086) + suffix, PackageContextFlags.IgnoreSecurity).FilesDir.AbsolutePath;
            }
            catch
            {
            }
            return path;
        }

        public void RefreshVersionFlags()
        {
            flagsByKey = new Dictionary<string, bool>();
            matchFlags = new Dictionary<string, bool>();
            string expectedVersion = ResourceDecoder.ReadResourceString(35740);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35748) + expectedVersion);

            string ownVersion = GetPackageVersion("");
            string[] parts = ownVersion.Split('.');
            ownVersion = parts.Length > 3 ? parts[3] : "";

            string firstVersion = "";
            try
            {
                firstVersion = GetPackageVersion(ResourceDecoder.ReadResourceString(35778));
                parts = firstVersion.Split('.');
                firstVersion = parts[3];
            }
            catch
            {
                firstVersion = "";
            }

            string secondVersion = GetPackageVersion(ResourceDecoder.ReadResourceString(35794));
            parts = secondVersion.Split('.');
            secondVersion = parts.Length > 3 ? parts[3] : "";

            string thirdVersion = GetPackageVersion(ResourceDecoder.ReadResourceString(35810));
            parts = thirdVersion.Split('.');
            thirdVersion = parts.Length > 3 ? parts[3] : "";

            string ownFiles = GetPackageFilesDir("");
            string firstFiles = GetPackageFilesDir(ResourceDecoder.ReadResourceString(35778));
            string secondFiles = GetPackageFilesDir(ResourceDecoder.ReadResourceString(35794));
            string thirdFiles = GetPackageFilesDir(ResourceDecoder.ReadResourceString(35810));
            string fourthFiles = GetPackageFilesDir(ResourceDecoder.ReadResourceString(35830));

            flagsByKey[ResourceDecoder.ReadResourceString(7052)] = !MyExtensions.IsEqualToString(ownFiles, "");
            matchFlags[ResourceDecoder.ReadResourceString(7052)] = MyExtensions.IsEqualToString(ownVersion, expectedVersion);
            flagsByKey[ResourceDecoder.ReadResourceString(6412)] = !MyExtensions.IsEqualToString(firstFiles, "");
            matchFlags[ResourceDecoder.ReadResourceString(6412)] = MyExtensions.IsEqualToString(firstVersion, expectedVersion);
            flagsByKey[ResourceDecoder.ReadResourceString(5534)] = !MyExtensions.IsEqualToString(secondFiles, "");
            matchFlags[ResourceDecoder.ReadResourceString(5534)] = MyExtensions.IsEqualToString(secondVersion, expectedVersion);
            flagsByKey[ResourceDecoder.ReadResourceString(5138)] = !MyExtensions.IsEqualToString(thirdFiles, "");
            matchFlags[ResourceDecoder.ReadResourceString(5138)] = MyExtensions.IsEqualToString(thirdVersion, expectedVersion);
            flagsByKey[ResourceDecoder.ReadResourceString(9548)] = !MyExtensions.IsEqualToString(fourthFiles, "");
            matchFlags[ResourceDecoder.ReadResourceString(9548)] = true;

            isDirty = false;
            foreach (string key in flagsByKey.Keys)
            {
                if (flagsByKey[key] != matchFlags[key])
                {
                    isDirty = true;
                }
            }
        }

        public static bool IsSynced()
        {
            return !GetInstance().isDirty;
        }

        public static bool IsFlagSet(string key)
        {
            return GetFlag(key, false);
        }

        public static bool GetFlag(string key, bool matchOnly)
        {
            if (matchOnly)
            {
                return GetInstance().matchFlags[key];
            }
            if (!GetInstance().flagsByKey.ContainsKey(key))
            {
                return false;
            }
            return GetInstance().flagsByKey[key];
        }

        public void LoadRoomsFromDictionary(PlistDictionary dict)
        {
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(35842));
            Analytics.TrackEvent(ResourceDecoder.ReadResourceString(35890), null);
            isLoading = true;
            isReady = false;
            SetObjectsByName(new Dictionary<string, DHObject>());
            int objectCount = MyExtensions.IntValue(dict[ResourceDecoder.ReadResourceString(35940)]);
            entries = new CCRawList<Room2>(false);
            objectItems = new CCRawList<DHObject>(false);
            dirtyObjects = new List<DHObject>();
            pendingObjects = new List<DHObject>();
            for (int i = 0; i < objectCount; i++)
            {
                objectItems.Add(null);
            }
            rooms = new ObjectList(Array.Empty<ValueBoxer>());
            int maxLevel = 0;
            foreach (object roomData in (ObjectList)dict.ObjectForKey(ResourceDecoder.ReadResourceString(35958)))
            {
                Room2 room = new Room2((PlistDictionary)roomData, this);
                rooms.Add(room);
                if (room.Level > maxLevel)
                {
                    maxLevel = room.Level;
                }
            }
            for (int i = 0; i <= maxLevel; i++)
            {
                entries.Add(null);
            }
            foreach (object item in rooms)
            {
                Room2 room = (Room2)item;
                entries[room.Level] = room;
            }
            SetLoader(new TimeStamp(default(DateTime)));
            LoadState();
            MergeSavedRooms();
            isLoading = false;
            isReady = true;
        }

        public static void ClearHandlers()
        {
        }
    }
}
