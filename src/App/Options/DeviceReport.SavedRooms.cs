/*
 * Returns movable objects to their original rooms, prunes the dirty and pending object lists,
 * saves, and then rebuilds and merges a small dictionary of saved-room keys. It also loads that
 * dictionary from a gzip-compressed serialized file, falling back to defaults, and resets trees of
 * held objects. The methods share dataSource, dirtyObjects, pendingObjects, lastSaveTime and the
 * instance's isReady and isLoading flags. RemoveRoomObjects ends by calling WriteStateKeys and
 * then MergeSavedRooms, so the merge runs over freshly written default values.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using BriroVia;

namespace App.Options {
	internal partial class DeviceReport {

		public void RemoveRoomObjects(string roomName, DictionaryTypes.PlistDictionary settings) {
			GetInstance().isReady = false;
			GetInstance().isLoading = true;
			ClearHandlers();
			// Base objects and everything they hold are gathered into a separate list first, so
			// the enumeration of rooms is kept apart from the moves made below.
			List<DHObject> candidates = new List<DHObject>();
			foreach (object entry in rooms) {
				foreach (DHObject baseObject in ((Vehicles.Room2)entry).GetBaseObjects()) {
					candidates.Add(baseObject);
					foreach (DHObject held in baseObject.AllHeldObjects()) {
						candidates.Add(held);
					}
				}
			}
			// A candidate is moved back only if it is movable, its flag is false, its original
			// room's type equals roomName, and its current room's type differs. For example, an
			// object from a roomName room that now sits in another room is re-added to its
			// original room.
			foreach (DHObject candidate in candidates) {
				if (!candidate.Movable) {
					continue;
				}
				if (candidate.Bool(Resources.ResourceDecoder.ReadResourceString(5866))) {
					continue;
				}
				if (ExtensionMethods.MyExtensions.IsEqualToString(candidate.GetOriginalRoom().GetRoomType(), roomName) == false) {
					continue;
				}
				if (ExtensionMethods.MyExtensions.IsEqualToString(candidate.Room.GetRoomType(), roomName)) {
					continue;
				}
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(35972) + candidate.Name + Resources.ResourceDecoder.ReadResourceString(35998) + candidate.GetOriginalRoom().GetBackgroundName());
				candidate.GetOriginalRoom().AddObject(candidate);
			}
			// Each of the four passes takes a fresh snapshot of both lists, so items can be
			// removed from dirtyObjects and pendingObjects while iterating. A match is removed
			// from both lists.
			List<DHObject> tracked = new List<DHObject>(dirtyObjects);
			tracked.AddRange(pendingObjects);
			foreach (DHObject item in tracked) {
				if (item.GetOriginalRoom().Level == 1) {
					Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36024) + item.Name);
					dirtyObjects.Remove(item);
					pendingObjects.Remove(item);
				}
			}
			tracked = new List<DHObject>(dirtyObjects);
			tracked.AddRange(pendingObjects);
			foreach (DHObject item in tracked) {
				if (item.Held && item.Held_by.IsType(Resources.ResourceDecoder.ReadResourceString(5042))) {
					Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36054) + item.Name);
					dirtyObjects.Remove(item);
					pendingObjects.Remove(item);
				}
			}
			tracked = new List<DHObject>(dirtyObjects);
			tracked.AddRange(pendingObjects);
			foreach (DHObject item in tracked) {
				// Items whose ObjectId is zero or negative are kept by this pass even when their
				// original room matches.
				if (ExtensionMethods.MyExtensions.IsEqualToString(item.GetOriginalRoom().GetRoomType(), roomName) && item.ObjectId > 0) {
					Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36084) + item.Name);
					dirtyObjects.Remove(item);
					pendingObjects.Remove(item);
				}
			}
			tracked = new List<DHObject>(dirtyObjects);
			tracked.AddRange(pendingObjects);
			foreach (DHObject item in tracked) {
				// A current room with a null type is treated like a match and removed.
				if (ExtensionMethods.MyExtensions.IsEqualToString(item.Room.GetRoomType(), roomName) || item.Room.GetRoomType() == null) {
					Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36114) + item.Name);
					dirtyObjects.Remove(item);
					pendingObjects.Remove(item);
				}
			}
			// Any comparison against lastSaveTime will see the last save as at least a minute old.
			lastSaveTime = DateTime.Now.Subtract(new TimeSpan(0, 1, 0));
			// The flags are restored before SaveToDisk, the settings resets and the key rewrite.
			GetInstance().isReady = true;
			GetInstance().isLoading = false;
			SaveToDisk();
			Utilities.PlatformHelper.SetIntSetting(Resources.ResourceDecoder.ReadResourceString(6664), 0);
			Utilities.PlatformHelper.SetIntSetting(Resources.ResourceDecoder.ReadResourceString(6644), 0);
			WriteStateKeys();
			MergeSavedRooms();
		}
		/// <summary>
		/// Held objects whose first flag is false are left untouched. Of the rest, those whose
		/// second flag is true are destroyed and the others reset. The root is reset last.
		/// </summary>
		public void ResetObjectTree(DHObject root) {
			foreach (DHObject held in root.AllHeldObjects()) {
				if (held.BoolValue(Resources.ResourceDecoder.ReadResourceString(23062)) == false) {
					continue;
				}
				if (held.BoolValue(Resources.ResourceDecoder.ReadResourceString(5866))) {
					held.Destroy();
				} else {
					held.Reset();
				}
			}
			root.Reset();
		}
		public void LoadState() {
			dataSource = new DictionaryTypes.PlistDictionary();
			// A null entry name becomes empty, so a path is still built and an open attempt is
			// made.
			string entryName = GetLatestEntry(0).Item1 ?? "";
			string path = Resources.ResourceDecoder.ReadResourceString(35404) + entryName + Resources.ResourceDecoder.ReadResourceString(36144);
			Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36202) + path);
			string content = null;

			// Any failure while opening, decompressing or reading is only logged. In that case
			// content stays null and the deserialize step is skipped.
			try {
				Android.Net.Uri uri = Android.Net.Uri.Parse(path);
				using (Stream s = CurrentActivity.ContentResolver.OpenInputStream(uri)) {
					using (GZipStream gZipStream = new GZipStream(s, CompressionMode.Decompress))
					using (StreamReader streamReader = new StreamReader(gZipStream))
						content = streamReader.ReadToEnd();
				}
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36236) + content.Length.ToString());
			} catch (System.Exception) {
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36276));
			}
			dataSource = new DictionaryTypes.PlistDictionary();
			DictionaryTypes.PlistDictionary loaded = null;
			try {
				if (content != null) {
					// The text is turned back into bytes with ASCII before binary deserialization.
					byte[] data = System.Text.Encoding.ASCII.GetBytes(content);
					Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36332));
					loaded = (DictionaryTypes.PlistDictionary)SerializerHost.BinarySerializer.Deserialize(data);
					Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36354));
				}
			} catch {
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(36382));
			}
			// Only a dictionary with exactly five entries is accepted, matching the five keys
			// WriteStateKeys writes. Otherwise the defaults are written instead.
			if (loaded != null && loaded.Count == 5) {
				dataSource = loaded;
			} else {
				WriteStateKeys();
			}
		}
		public void WriteStateKeys() {
			dataSource = new DictionaryTypes.PlistDictionary();
			ExtensionMethods.MyExtensions.SetObjectForKey(dataSource, Resources.ResourceDecoder.ReadResourceString(36438), Resources.ResourceDecoder.ReadResourceString(24648));
			ExtensionMethods.MyExtensions.SetObjectForKey(dataSource, Resources.ResourceDecoder.ReadResourceString(36454), Resources.ResourceDecoder.ReadResourceString(24634));
			ExtensionMethods.MyExtensions.SetObjectForKey(dataSource, Resources.ResourceDecoder.ReadResourceString(36470), Resources.ResourceDecoder.ReadResourceString(13400));
			ExtensionMethods.MyExtensions.SetObjectForKey(dataSource, Resources.ResourceDecoder.ReadResourceString(36484), Resources.ResourceDecoder.ReadResourceString(13390));
			ExtensionMethods.MyExtensions.SetObjectForKey(dataSource, Resources.ResourceDecoder.ReadResourceString(36496), Resources.ResourceDecoder.ReadResourceString(16086));
		}
		/// <summary>
		/// For each key, a value equal to key plus the suffix means nothing was saved. Otherwise
		/// the first object with that name is used, unless its room already has a background name.
		/// In that case, held objects are exchanged between its room and the placeholder's room,
		/// and the placeholder's center is copied. An object named placeholderName is expected to
		/// exist.
		/// </summary>
		public void MergeSavedRooms() {
			foreach (string key in dataSource.Keys) {
				string placeholderName = key + Resources.ResourceDecoder.ReadResourceString(11708);
				if (ExtensionMethods.MyExtensions.IsEqualToString(placeholderName, dataSource[key].ToString())) {
					continue;
				}
				Collections2.ObjectList matches = FindObjectsByName(dataSource[key].ToString());
				if (matches.Count > 0) {
					DHObject saved = (DHObject)(object)matches[0];
					if (saved.Room.GetBackgroundName() != null) {
						continue;
					}
					DHObject placeholder = (DHObject)(object)FindObjectsByName(placeholderName)[0];
					// The saved object's room is captured before the first restore, so the second
					// call targets the room that object was in at the start.
					Vehicles.Room2 savedRoom = saved.Room;
					savedRoom.RestoreHeldObjects(saved, placeholder.Room);
					placeholder.Room.RestoreHeldObjects(placeholder, savedRoom);
					saved.Center = placeholder.Center;
				}
			}
		}
	}
}
