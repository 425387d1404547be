/*
 * Rebuilds the scene's object state from a bundled base dictionary plus the first readable saved
 * diff, and supplies a fixed set of default objects. RestoreHouseFromDiff clears the caches, loads
 * the base rooms, then tries up to five saved entries. Once one of them reads, it applies the diff
 * in three passes (destroy, create or copy, patch) and then the global settings. The shared flags
 * isReady and isLoading stay false and true for the whole rebuild.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Android.Content;
using CocosSharp;
using System.Collections.Generic;
using Serilog;
using Android.Widget;
using BriroVia;
using Resources;
using DictionaryTypes;
using Collections2;
using SerializerHost;
using AttributeValues;

namespace App.Options
{
    internal partial class DeviceReport
    {
        /// <summary>
        /// Returns true on every path that finishes. If no diff can be read, the scene is left at
        /// the base state only.
        /// </summary>
        public static bool RestoreHouseFromDiff()
		{
			// Analyse
			Microsoft.AppCenter.Analytics.Analytics.TrackEvent("RestoreHouseFromDiff");
			Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36708));
			DeviceReport helper = GetInstance();
			helper.isReady = false;
			helper.isLoading = true;
			helper.imageCache.Clear();
			helper.sceneCache.Clear();
			helper.dataCache.Clear();
			helper.SetTimestamp(1L);
			string asset = ResourceDecoder.ReadResourceString(10030);
			Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10056));
			// The base dictionary is parsed once and kept in backupRoot, so later restores reuse
			// it and do not reopen the asset.
			if (helper.backupRoot == null)
			{
				helper.backupRoot = (PlistDictionary)BinarySerializer.ParseStream(Utilities.PlatformHelper.OpenAsset(asset));
			}
			Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36758));
			// The base rooms must exist before the diff is applied, because every later pass finds
			// objects by id through GetObjectAt.
			GetInstance().LoadRoomsFromDictionary(helper.backupRoot);
			// The flags are set again so the rest of the restore runs with isLoading true,
			// whatever LoadRoomsFromDictionary left in them.
			helper.isReady = false;
			helper.isLoading = true;

			string data = null;
			// Candidates 0 to 4 are tried in order until one reads. For example, if entry 0 has no
			// name and entry 1 throws while reading, entry 2 is tried next.
			for (int n = 0; n < 5; n++)
			{
				Tuple<string, int> vd = GetLatestEntry(n);
				string restore = vd.Item1;
				Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36794) + restore);
				if (restore != null)
				{
					// The URI is built from the entry's name and its integer.
					string uri = ResourceDecoder.ReadResourceString(35404) + restore + ResourceDecoder.ReadResourceString(36820) + vd.Item2.ToString() + ResourceDecoder.ReadResourceString(36856);
					IsCacheExpired(restore);
					Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36872) + uri);
					try
					{
						Android.Net.Uri fileUri = Android.Net.Uri.Parse(uri);
						using (Stream input = CurrentActivity.ContentResolver.OpenInputStream(fileUri))
						using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
						using (StreamReader reader = new StreamReader(gzip))
						{
							data = reader.ReadToEnd();
						}
						Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36910) + data.Length.ToString());
					}
					catch (Exception e)
					{
						// A failed read is reset to null so the loop moves on to the next
						// candidate.
						data = null;
						Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36946));
						Utilities.PlatformHelper.LogMessage(e.Message);
					}
				}
				if (data != null)
				{
					break;
				}
			}

			// No candidate could be read, so the flags are restored and the base state is kept.
			if (data == null)
			{
				helper.isReady = true;
				helper.isLoading = false;
				return true;
			}

			// The decompressed text is turned back into bytes because the parser reads from a byte
			// array.
			byte[] bytes = Encoding.ASCII.GetBytes(data);
			Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36332));
			PlistDictionary itemDict = (PlistDictionary)BinarySerializer.ParseBytes(bytes);
			Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36354));

			// The first pass takes a list of object ids and destroys each one; ids that resolve to
			// no object are skipped.
			ObjectList list = itemDict[ResourceDecoder.ReadResourceString(13888)] as ObjectList;
			if (list != null)
			{
				foreach (AttributeValue item in list)
				{
					DHObject obj = GetObjectAt(ExtensionMethods.MyExtensions.IntValue(item));
					if (obj == null)
					{
						continue;
					}
					if (obj.Copyofid > 0)
					{
						Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(37006) + obj.Name);
					}
					obj.Destroy();
				}
			}

			// Rebuilt fresh on each restore and keyed by Tempid as a string. A later entry with
			// the same id overwrites an earlier one.
			helper.objectsByKey = new Dictionary<string, DHObject>();
			list = itemDict[ResourceDecoder.ReadResourceString(8824)] as ObjectList;
			if (list != null)
			{
				// In each entry, [0] is the temp id and [1] is either a dictionary for a new
				// object or the id of an object to copy. An optional [2] holds the uuid.
				foreach (ObjectList entry in list)
				{
					var o = entry[1] as PlistDictionary;
					DHObject o2;
					if (o != null)
					{
						o2 = new DHObject(o, null);
						o2.Tempid = ExtensionMethods.MyExtensions.IntValue(entry[0]);
						helper.objectsByKey[o2.Tempid.ToString()] = o2;
					}
					else
					{
						o2 = GetObjectAt(ExtensionMethods.MyExtensions.IntValue(entry[1]));
						if (o2 == null)
						{
							Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(37048) + entry[0]?.ToString() + ResourceDecoder.ReadResourceString(37104) + entry[1]?.ToString());
							continue;
						}
						o2 = o2.Copy();
						o2.Tempid = ExtensionMethods.MyExtensions.IntValue(entry[0]);
						if (o2.Tempid == 0)
						{
							Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(37038));
						}
						helper.objectsByKey[o2.Tempid.ToString()] = o2;
					}
					if (entry.Count > 2)
					{
						o2.Uuid = ExtensionMethods.MyExtensions.StringValue(entry[2]);
					}
				}
			}

			// The third pass applies patches. One record can patch two objects, the one under the
			// first key and the one under the second. Objects destroyed in the first pass are
			// skipped for the second key.
			list = itemDict[ResourceDecoder.ReadResourceString(13900)] as ObjectList;
			if (list != null)
			{
				foreach (PlistDictionary v in list)
				{
					if (ExtensionMethods.MyExtensions.IntValue(v[ResourceDecoder.ReadResourceString(37130)]) > 0)
					{
						var potToCopy = GetObjectAt(ExtensionMethods.MyExtensions.IntValue(v[ResourceDecoder.ReadResourceString(37130)]));
						if (potToCopy != null)
						{
							potToCopy.DiffLoad(v);
						}
					}
					if (ExtensionMethods.MyExtensions.IntValue(v[ResourceDecoder.ReadResourceString(5230)]) <= 0)
					{
						continue;
					}
					DHObject obj = GetObjectAt(ExtensionMethods.MyExtensions.IntValue(v[ResourceDecoder.ReadResourceString(5230)]));
					if (obj == null || obj.Destroyed)
					{
						continue;
					}
					obj.DiffLoad(v);
				}
			}

			// The temporary key map is dropped once the object passes are done, before the
			// settings are applied.
			helper.isLoading = false;
			helper.objectsByKey = null;
			SetIsDebugMode(ExtensionMethods.MyExtensions.BoolValue(itemDict[ResourceDecoder.ReadResourceString(37140)]));
			SetIsFullscreen(ExtensionMethods.MyExtensions.BoolValue(itemDict[ResourceDecoder.ReadResourceString(12612)]));
			SetIsOnline(ExtensionMethods.MyExtensions.BoolValue(itemDict[ResourceDecoder.ReadResourceString(36652)]));
			SetBrightness(ExtensionMethods.MyExtensions.FloatValue(itemDict[ResourceDecoder.ReadResourceString(37150)]));
			helper.isReady = true;
			// Only set when a diff was actually applied.
			helper.lastSaveTime = DateTime.Now;
			return true;
		}

		private DeviceReport(Hosting.HostContext context)
		{

		}

		/// <summary>
		/// Returns these five named objects in this fixed order.
		/// </summary>
		public List<DHObject> GetDefaultRooms()
		{
			List<DHObject> dhObjectList = new List<DHObject>(5);
			Utilities.PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(37170));
			dhObjectList.Add(GetDefaultObject("Table25"));
			dhObjectList.Add(GetDefaultObject("Edesk"));
			dhObjectList.Add(GetDefaultObject("Edesk2"));
			dhObjectList.Add(GetDefaultObject("DoctorChairB"));
			dhObjectList.Add(GetDefaultObject("Bookshelf4"));

			return dhObjectList;
		}

		private DHObject GetDefaultObject(string p)
		{
			// The name is mapped through dataSource. If the mapping is null or missing from the
			// name index, the suffixed fallback name is returned without a further check.
			string p2 = dataSource[p].ToString();
			if (p2 == null || GetObjectsByName()[p2] == null)
			{
				Utilities.PlatformHelper.LogMessage(p + ".pObj=null");
				p2 = p + ResourceDecoder.ReadResourceString(11708);
			}
			return GetObjectsByName()[p2];
		}
	}

}
