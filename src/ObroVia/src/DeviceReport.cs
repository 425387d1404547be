using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading;
using CocosSharp;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Text.Format;
using Android.Net;
using Android.Preferences;
using Android.Media;
using Java.IO;
using RectangleF = CocosSharp.CCRect;
using SizeF = CocosSharp.CCSize;
using BriroVia;
using Vehicles;
using DictionaryTypes;
using Collections2;
using BoxingTypes;
using Resources;

namespace App.Options {
partial class DeviceReport {

   static PlistDictionary BuildPlist () {
      DeviceReport report = GetInstance();
      PlistDictionary result = new PlistDictionary();
      ObjectList changedObjects = new ObjectList(10000);
      ObjectList addedObjects = new ObjectList(10000);
      int nextTempId = 1;
      List<DHObject> dirty = new List<DHObject>(report.dirtyObjects);
      foreach (DHObject o in dirty) {
         if (o.ObjectId != 0) {
            continue;
         }
         o.Tempid = nextTempId;
         nextTempId++;
         if (o.Copyofid > 0) {
            addedObjects.Add(new ObjectList(new ValueBoxer[] {ValueBoxer.WrapInt(o.Tempid), ValueBoxer.WrapInt(o.Copyofid), ValueBoxer.WrapString(o.Uuid)}));
            continue;
         }
         ObjectList entry = new ObjectList(Array.Empty<ValueBoxer>()) {ValueBoxer.WrapInt(o.Tempid), o.GetStartValues()};
         entry.AddObject(o.Uuid);
         addedObjects.Add(entry);
      }
      foreach (DHObject o in dirty) {
         changedObjects.Add(o.DiffSave());
      }
      result[ResourceDecoder.ReadResourceString(13900)] = changedObjects;
      result[ResourceDecoder.ReadResourceString(8824)] = addedObjects;
      ObjectList pendingIds = new ObjectList(report.pendingObjects.Count);
      foreach (DHObject o in new List<DHObject>(report.pendingObjects)) {
         pendingIds.Add(ValueBoxer.WrapInt(o.ObjectId));
      }
      result[ResourceDecoder.ReadResourceString(13888)] = pendingIds;
      result[ResourceDecoder.ReadResourceString(37140)] = ValueBoxer.WrapBool(GetIsDebugMode());
      result[ResourceDecoder.ReadResourceString(12612)] = ValueBoxer.WrapBool(GetIsFullscreen());
      result[ResourceDecoder.ReadResourceString(36652)] = ValueBoxer.WrapBool(GetIsOnline());
      result[ResourceDecoder.ReadResourceString(37150)] = ValueBoxer.WrapDouble(GetBrightness());
      return result;
   }

   public static void StartBackgroundThread () {
      if (!isInitialized) {
         ThreadStart start = ReportScheduler.SaveThread;
         if (start == null) {
            start = new ThreadStart(ReportScheduler.Default.Run);
            ReportScheduler.SaveThread = start;
         }
         new System.Threading.Thread(start).Start();
      }
   }

   public static void SaveGzipFile () {
      string content = GetInstance().dataSource.ToXmlPropertyList();
      Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38084));
      string directory = CurrentActivity.FilesDir.AbsolutePath + ResourceDecoder.ReadResourceString(7030);
      Directory.CreateDirectory(directory);
      string filePath = Path.Combine(directory, ResourceDecoder.ReadResourceString(38132));
      byte[] bytes = System.Text.Encoding.ASCII.GetBytes(content);
      using (FileStream fileStream = new FileStream(filePath, FileMode.Create)) {
         using (GZipStream gzipStream = new GZipStream((System.IO.Stream)fileStream, CompressionMode.Compress, false)) {
            ((System.IO.Stream)gzipStream).Write(bytes, 0, bytes.Length);
         }
      }
   }

   public Room2 GetAdjacentTile (Room2 room, int dx, int dy) {
      if (dx >= 1 && room.GetIsOpaque() && dy == 0) {
         return null;
      }
      if (dx == -1 && room.GetIsVisible()) {
         return null;
      }
      if (dy == 1 && room.GetIsInteractive()) {
         return null;
      }
      if (dy == -1 && room.GetIsLocked()) {
         return null;
      }
      Room2 neighbour = FindRoomByPosition(room.GetOriginX() + dx, room.GetOriginY() + dy);
      if (neighbour != null) {
         return neighbour;
      }
      if (dx < 0) {
         neighbour = FindRoomByPosition(room.GetOriginX() + dx - 1, room.GetOriginY() + dy);
         if (neighbour != null && neighbour.GetScaleFactor() == 1024f) {
            return null;
         }
         return neighbour;
      }
      if (dx > 0 && dy != 0) {
         neighbour = FindRoomByPosition(room.GetOriginX(), room.GetOriginY() + dy);
         if (neighbour != null && neighbour.GetScaleFactor() == 1024f) {
            return null;
         }
         return neighbour;
      }
      return null;
   }

   public static void Noop () {
   }

   public static void RunAsync () {
      AsyncRunState state = default(AsyncRunState);
      state.Builder = AsyncVoidMethodBuilder.Create();
      state.State = -1;
      state.Builder.Start(ref state);
   }

   public static string GetEmptyString () {
      return "";
   }

   public static bool IsCacheExpired (string name) {
      System.DateTime now = System.DateTime.Now;
      Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38160) + name + ResourceDecoder.ReadResourceString(38182) + now.ToString());
      Android.Net.Uri uri = Android.Net.Uri.Parse(ResourceDecoder.ReadResourceString(35404) + name + ResourceDecoder.ReadResourceString(38218));
      System.DateTime? lastSaved = new System.DateTime?();
      try {
         System.IO.Stream input = CurrentActivity.ContentResolver.OpenInputStream(uri);
         Java.IO.ByteArrayOutputStream output = new Java.IO.ByteArrayOutputStream();
         byte[] buffer = new byte[1024];
         int read;
         while ((read = input.Read(buffer, 0, 1024)) > 0) {
            output.Write(buffer, 0, read);
         }
         string text = output.ToString(ResourceDecoder.ReadResourceString(3750));
         Utilities.PlatformHelper.LogMessage(text);
         lastSaved = new System.DateTime?(System.DateTime.Parse(text));
      }
      catch {}
      Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38260) + lastSaved.ToString());
      int attempts = 100;
      while (attempts > 0 && lastSaved.HasValue) {
         now = System.DateTime.Now;
         if (System.DateTime.Compare(now.AddSeconds(-15), lastSaved.Value) >= 0) {
            return true;
         }
         Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38288) + lastSaved.ToString());
         System.Threading.Thread.Sleep(250);
         lastSaved = new System.DateTime?();
         try {
            System.IO.Stream input = CurrentActivity.ContentResolver.OpenInputStream(uri);
            Java.IO.ByteArrayOutputStream output = new Java.IO.ByteArrayOutputStream();
            byte[] buffer = new byte[1024];
            int read;
            while ((read = input.Read(buffer, 0, 1024)) > 0) {
               output.Write(buffer, 0, read);
            }
            string text = output.ToString(ResourceDecoder.ReadResourceString(3750));
            Utilities.PlatformHelper.LogMessage(text);
            lastSaved = new System.DateTime?(System.DateTime.Parse(text));
         }
         catch {}
         attempts--;
      }
      return true;
   }

   public static bool TryWriteTimestamp () {
      if (isCacheValid) {
         Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38306));
         return false;
      }
      isCacheValid = true;
      System.DateTime now = System.DateTime.Now;
      Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38360) + now.ToString());
      try {
         now = System.DateTime.Now;
         using (System.IO.StreamWriter writer = new System.IO.StreamWriter(CurrentActivity.FilesDir.AbsolutePath + ResourceDecoder.ReadResourceString(38404), false)) {
            writer.WriteLine(now.ToString());
         }
      }
      catch (System.Exception) {
         Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38436));
         return false;
      }
      return true;
   }

   public static void ClearCacheFile () {
      Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(38478));
      if (System.IO.File.Exists(CurrentActivity.FilesDir.AbsolutePath + ResourceDecoder.ReadResourceString(38404))) {
         System.IO.File.Delete(CurrentActivity.FilesDir.AbsolutePath + ResourceDecoder.ReadResourceString(38404));
      }
      isCacheValid = false;
   }

   object EnumerateDictKeys (object argument) {
      if (argument is PlistDictionary) {
         foreach (string key in (IEnumerable<string>)((PlistDictionary)argument).Keys) {}
      }
      return null;
   }

}
}
