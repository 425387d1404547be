using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Assets;
using BoxingTypes;
using BriroVia;
using TimeStamps;
using CocosSharp;
using Collections2;
using DictionaryTypes;
using GameOverlays;
using PageGallery;
using Vehicles;

namespace App.Options
{
    // The house and the session: the running activity, the director, the rooms and objects loaded from the house data,
    // what the next save writes, and the settings of the tile selector.
    internal partial class DeviceReport
    {
        private float refreshInterval;

        // Image sizes listed by the shipped size table (asset R(35372)): name -> width, height.
        private Dictionary<string, CCSize> screenSizes;

        // Objects by their uuid (weakly held), and two more caches that a load empties.
        private Dictionary<string, WeakReference> imageCache;
        private Dictionary<string, WeakReference> sceneCache;
        private Dictionary<string, WeakReference> dataCache;

        // Per app of the series: installed (flagsByKey) and at the expected data version (matchFlags).
        private Dictionary<string, bool> flagsByKey;
        private Dictionary<string, bool> matchFlags;
        private bool isDirty;

        // Rooms by their level, objects by their id, and the list of all rooms.
        private CCRawList<Room2> entries;
        private CCRawList<DHObject> objectItems;
        private ObjectList rooms;

        // What the next save writes: changed and new objects, and the destroyed ones.
        private List<DHObject> dirtyObjects;
        private List<DHObject> pendingObjects;

        // The chosen variants (WriteStateKeys), the house data as shipped, and the objects a diff adds, by temp id.
        private PlistDictionary dataSource;
        private PlistDictionary backupRoot;
        private Dictionary<string, DHObject> objectsByKey;

        private DateTime lastSaveTime;
        private bool isReady;
        private bool isLoading;

        // The serial that new uuids are numbered with, and when the house was last loaded or drawn.
        private long timestamp;
        private TimeStamp loader;

        // True while the background save thread runs; true while the save lock file is held.
        private static bool isInitialized;
        private static bool isCacheValid;

        private static Dictionary<string, DHObject> objectsByName;
        private static DHObject selectedObject;

        // The height of the room that the screen shows (700 when it crops the room, 768 when it shows it all).
        private static float defaultZoom;
        private static bool isMuted;

        // The three tile flags (saved under "pin", "tape" and "cup"), the "dimmer" level and the light level.
        private static bool isDebugMode;
        private static bool isFullscreen;
        private static bool isOnline;
        private static float brightness;
        private static float masterVolume;

        public static Activity CurrentActivity { get; set; }

        public static DeviceReport GetInstance()
        {
            if (cachedInstance == null)
            {
                cachedInstance = new DeviceReport();
            }
            return cachedInstance;
        }

        public static DragController GetCurrentConfig()
        {
            return DragController.Instance;
        }

        public static void SetCurrentConfig(DragController director)
        {
            DragController.Instance = director;
        }

        public static void SetSession(PageGalleryView gallery)
        {
            PageGalleryView.Current = gallery;
        }

        public bool GetIsReady()
        {
            return isReady;
        }

        public bool GetIsLoading()
        {
            return isLoading;
        }

        public bool GetIsInitialized()
        {
            return isInitialized;
        }

        public void SetTimestamp(long value)
        {
            timestamp = value;
        }

        public long GetTimestamp()
        {
            return timestamp;
        }

        // What new uuids begin with: the app's package, so that the apps of the series that share a house don't collide.
        public string GetLabel()
        {
            return CurrentActivity.PackageName;
        }

        public void SetLoader(TimeStamp value)
        {
            loader = value;
        }

        public static Room2 GetEntry(int level)
        {
            CCRawList<Room2> list = GetInstance().entries;
            if (level < 0 || level >= list.Count)
            {
                return null;
            }
            return list[level];
        }

        public static DHObject GetObjectAt(int id)
        {
            CCRawList<DHObject> list = GetInstance().objectItems;
            if (id < 0 || id >= list.Count)
            {
                return null;
            }
            return list[id];
        }

        public static void IndexObject(DHObject obj)
        {
            GetInstance().objectItems[obj.ObjectId] = obj;
        }

        // An object that the house data doesn't have (ObjectId 0): the save writes it as an added object.
        public static void RegisterNewObject(DHObject obj)
        {
            MarkDirty(obj, true);
        }

        public static void RegisterObject(DHObject obj)
        {
            if (obj.Uuid == null)
            {
                return;
            }
            GetInstance().imageCache[obj.Uuid] = new WeakReference(obj);
        }

        public static void MarkDirty(DHObject obj, bool dirty)
        {
            List<DHObject> list = GetInstance().dirtyObjects;
            if (!list.Contains(obj))
            {
                list.Add(obj);
            }
        }

        // An object is about to change: the next save writes it (not while the house is being loaded).
        public static void StoreObjectState(DHObject obj)
        {
            if (GetInstance().isLoading)
            {
                return;
            }
            MarkDirty(obj, true);
        }

        // A destroyed object: the next save no longer writes it, and destroys it again on restore if the house data has it.
        public static void Persist(DHObject obj)
        {
            DeviceReport report = GetInstance();
            report.dirtyObjects.Remove(obj);
            if (obj.ObjectId > 0 && !report.pendingObjects.Contains(obj))
            {
                report.pendingObjects.Add(obj);
            }
        }

        public static Dictionary<string, DHObject> GetObjectsByName()
        {
            return objectsByName;
        }

        public static void SetObjectsByName(Dictionary<string, DHObject> value)
        {
            objectsByName = value;
        }

        public static void SetSelectedObject(DHObject obj)
        {
            selectedObject = obj;
        }

        // A value read from saved data, as the live object keeps it: a copy that shares nothing with the data.
        public static ValueBoxer FromPlistObject(ValueBoxer value)
        {
            return value == null ? null : value.DeepCopy();
        }

        // A live value, as a save writes it: a copy that later changes of the object don't reach.
        public static ValueBoxer Plist(ValueBoxer value)
        {
            return value == null ? null : value.DeepCopy();
        }

        public static TextureSprite LoadImageInfo(string imageFile)
        {
            return TextureSprite.FromTextureName(imageFile);
        }

        // The size of an image: from the shipped size table, else from the image itself.
        public static CCSize SizeOfImage(string imageFile)
        {
            CCSize size;
            if (imageFile != null && GetInstance().screenSizes.TryGetValue(imageFile, out size))
            {
                return size;
            }
            TextureSprite image = LoadImageInfo(imageFile);
            return image == null ? new CCSize(0f, 0f) : image.GetContentSize();
        }

        public static float GetDefaultZoom()
        {
            return defaultZoom;
        }

        public static void SetDefaultZoom(float value)
        {
            defaultZoom = value;
        }

        // The screen crops the room (ScaleRootToFit kept the 700 zoom).
        public static void MuteAll()
        {
            isMuted = true;
        }

        public static bool GetIsMuted()
        {
            return isMuted;
        }

        public static bool GetIsDebugMode()
        {
            return isDebugMode;
        }

        public static void SetIsDebugMode(bool value)
        {
            isDebugMode = value;
        }

        public static bool GetIsFullscreen()
        {
            return isFullscreen;
        }

        public static void SetIsFullscreen(bool value)
        {
            isFullscreen = value;
        }

        public static bool GetIsOnline()
        {
            return isOnline;
        }

        public static void SetIsOnline(bool value)
        {
            isOnline = value;
        }

        public static float GetBrightness()
        {
            return brightness;
        }

        public static void SetBrightness(float value)
        {
            brightness = value;
        }

        public static float GetMasterVolume()
        {
            return masterVolume;
        }

        public static void SetMasterVolume(float value)
        {
            masterVolume = value;
        }

        // The tilt that rolling objects follow; no sensor feeds the app, so the house stands level.
        public double GetGravity()
        {
            return 0d;
        }

        // The microphone that the oscilloscope and the announcement mic show; no recorder is opened in this version
        // (CreateAudioRecorder has no caller), so nothing records: no samples, and silence.
        public bool GetIsRecording()
        {
            return false;
        }

        public float[] GetSamples()
        {
            return null;
        }

        public int GetSampleLength()
        {
            return 0;
        }

        public int GetChannels()
        {
            return 0;
        }

        public float GetAmplitude()
        {
            return 0f;
        }

        public static bool AlwaysTrue()
        {
            return true;
        }

        public static int ReturnOne()
        {
            return 1;
        }

        public static float ZeroScale()
        {
            return 0f;
        }

        private sealed partial class ReportScheduler
        {
            internal static readonly ReportScheduler Default = new ReportScheduler();
            internal static ThreadStart SaveThread;
        }
    }
}
