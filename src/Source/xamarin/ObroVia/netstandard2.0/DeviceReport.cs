/*
 * Answers queries over the shared set of rooms and the objects they hold, and builds lists and a
 * diagnostics text from the same instance. The lookup methods walk `rooms`, cast each entry to
 * `Room2`, and match objects by type or by name, or rooms by two integer properties or by origin.
 * `GetObjectGroups` and `GetRoomNames` build fixed-order lists whose extra entries depend on the
 * flags read through `IsFlagSet`. The static methods reach the state through `GetInstance`:
 * `ReplaceStoredObjects` rewrites `dataSource`, and `BuildDiagnosticsReport` reads `flagsByKey`
 * and the current activity.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content.PM;
using BoxingTypes;
using Collections2;
using ExtensionMethods;
using BriroVia;
using Resources;
using Utilities;
using Vehicles;

namespace App.Options
{
	internal partial class DeviceReport
	{
		/// <summary>
		/// Builds groups of objects, each looked up by decoded name through `GetObjectsByName`, in
		/// a fixed order. Seven groups are always added, and four more depend on flags. With no
		/// flag set the result has 7 groups; with all three flags set it has 11.
		/// </summary>
		public List<List<DHObject>> GetObjectGroups()
		{
			// The capacity of 5 is only a starting size; the outer list grows to as many as 11
			// groups.
			List<List<DHObject>> list = new List<List<DHObject>>(5);
			List<DHObject> item = new List<DHObject>(5)
			{
				GetObjectsByName()[ResourceDecoder.ReadResourceString(36438)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37218)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37234)]
			};
			list.Add(item);
			// The same flag is tested again before the fourth block of lookups, so either both of
			// its groups appear or neither does.
			if (IsFlagSet(ResourceDecoder.ReadResourceString(5534)))
			{
				item = new List<DHObject>(5)
				{
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37250)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37266)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37282)]
				};
				list.Add(item);
			}
			item = new List<DHObject>(5)
			{
				GetObjectsByName()[ResourceDecoder.ReadResourceString(36454)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37298)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37314)]
			};
			list.Add(item);
			if (IsFlagSet(ResourceDecoder.ReadResourceString(5534)))
			{
				item = new List<DHObject>(5)
				{
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37330)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37346)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37362)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37378)]
				};
				list.Add(item);
			}
			if (IsFlagSet(ResourceDecoder.ReadResourceString(5138)))
			{
				item = new List<DHObject>(5)
				{
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37394)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37410)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37426)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37442)]
				};
				list.Add(item);
			}
			item = new List<DHObject>(5)
			{
				GetObjectsByName()[ResourceDecoder.ReadResourceString(36470)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37458)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37472)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37486)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37500)]
			};
			list.Add(item);
			item = new List<DHObject>(5)
			{
				GetObjectsByName()[ResourceDecoder.ReadResourceString(36484)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37514)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37526)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37538)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37550)]
			};
			list.Add(item);
			if (IsFlagSet(ResourceDecoder.ReadResourceString(9516)))
			{
				item = new List<DHObject>(5)
				{
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37562)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37582)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37602)],
					GetObjectsByName()[ResourceDecoder.ReadResourceString(37622)]
				};
				list.Add(item);
			}
			item = new List<DHObject>(5)
			{
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37642)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37656)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37670)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(36496)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37684)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37698)]
			};
			list.Add(item);
			item = new List<DHObject>(6)
			{
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37712)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37734)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37754)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37776)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37796)],
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37818)]
			};
			list.Add(item);
			// The final group holds a single object and always closes the list.
			item = new List<DHObject>(1)
			{
				GetObjectsByName()[ResourceDecoder.ReadResourceString(37838)]
			};
			list.Add(item);
			return list;
		}

		/// <summary>
		/// Starts from eight decoded names and inserts more when flags are set. Some inserted
		/// values are the same decoded strings as existing entries, so the result can hold
		/// duplicates.
		/// </summary>
		public List<string> GetRoomNames()
		{
			List<string> list = new List<string>
			{
				ResourceDecoder.ReadResourceString(37850),
				ResourceDecoder.ReadResourceString(37866),
				ResourceDecoder.ReadResourceString(37882),
				ResourceDecoder.ReadResourceString(37898),
				ResourceDecoder.ReadResourceString(37912),
				ResourceDecoder.ReadResourceString(37924),
				ResourceDecoder.ReadResourceString(37940),
				ResourceDecoder.ReadResourceString(37968)
			};
			if (IsFlagSet(ResourceDecoder.ReadResourceString(5534)))
			{
				// The second insert at index 3 counts the entry just inserted at index 1. With
				// only this flag set, the list goes from 8 to 10 entries.
				list.Insert(1, ResourceDecoder.ReadResourceString(37866));
				list.Insert(3, ResourceDecoder.ReadResourceString(37882));
			}
			if (IsFlagSet(ResourceDecoder.ReadResourceString(5138)))
			{
				// The position is counted back from the end, so it moves with earlier inserts.
				// With all flags set: 10 entries after the first flag, so this insert lands at 5
				// and gives 11.
				list.Insert(list.Count - 5, ResourceDecoder.ReadResourceString(37866));
			}
			if (IsFlagSet(ResourceDecoder.ReadResourceString(9516)))
			{
				// Continuing that trace, 11 - 3 puts the insert at index 8 and leaves 12 entries.
				// Reordering these flag blocks would change every position.
				list.Insert(list.Count - 3, ResourceDecoder.ReadResourceString(37866));
			}
			return list;
		}

		/// <summary>Get objects by their type.</summary>
		/// <param name="type">Object type.</param>
		/// <returns>List with objects of specified  type.</returns>
		public ObjectList FindObjectsByType(string type)
		{
			// Only each room's top-level objects are tested, not the objects they hold, unlike
			// `FindObjectsByName`. Results follow room order, then object order.
			ObjectList objectList = new ObjectList();
			using (IEnumerator<ValueBoxer> enumerator = this.rooms.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					// The cast through object throws `InvalidCastException` if an entry in `rooms`
					// is not a `Room2`.
					foreach (DHObject objects in ((Room2)(object)enumerator.Current).Objects)
					{
						if (objects.IsType(type))
						{
							objectList.Add(objects);
						}
					}
				}
			}
			return objectList;
		}

		/// <summary>Get objects by name, also among the objects they hold.</summary>
		/// <param name="name">Object name.</param>
		/// <returns>Objects with specified name.</returns>
		public ObjectList FindObjectsByName(string name)
		{
			ObjectList objectList = new ObjectList();
			using (IEnumerator<ValueBoxer> enumerator = this.rooms.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					foreach (DHObject objects in ((Room2)(object)enumerator.Current).Objects)
					{
						if (objects.Name.IsEqualToString(name))
						{
							objectList.Add(objects);
						}
						else
						{
							// Held objects are searched only when the top-level object's own name
							// does not match. So a matching object's held objects are never added,
							// even if their names match too.
							foreach (DHObject allHeldObjects in objects.AllHeldObjects())
							{
								if (allHeldObjects.Name.IsEqualToString(name))
								{
									objectList.Add(allHeldObjects);
								}
							}
						}
					}
				}
			}
			return objectList;
		}

		/// <summary>Get the room whose two key properties have the given values.</summary>
		/// <param name="firstKey">Value of the first key property.</param>
		/// <param name="secondKey">Value of the second key property.</param>
		/// <returns>Matching room, or null.</returns>
		public Room2 FindRoomByKeys(int firstKey, int secondKey)
		{
			// Returns the first room that matches both properties. The second property is read
			// only after the first one matches. Unlike `FindRoomByPosition`, this does not check
			// `rooms` for null first.
			using (IEnumerator<ValueBoxer> enumerator = this.rooms.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Room2 room = (Room2)(object)enumerator.Current;
					if (room.GetProperties()[ResourceDecoder.ReadResourceString(5606)].IntValue() == firstKey)
					{
						if (room.GetProperties()[ResourceDecoder.ReadResourceString(5632)].IntValue() == secondKey)
						{
							return room;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first room whose origin X and Y both equal the arguments. It returns null
		/// when `rooms` is null or no room matches.
		/// </summary>
		public Room2 FindRoomByPosition(int originX, int originY)
		{
			if (this.rooms == null)
			{
				return null;
			}
			using (IEnumerator<ValueBoxer> enumerator = this.rooms.GetEnumerator())
			{
				Room2 room;
				while (true)
				{
					if (enumerator.MoveNext())
					{
						room = (Room2)(object)enumerator.Current;
						// A different X skips the room at once; a matching X with a different Y
						// also moves on. Only a match on both reaches the break, and the break
						// returns `room`.
						if (room.GetOriginX() != originX)
						{
							continue;
						}
						if (room.GetOriginY() == originY)
						{
							break;
						}
						continue;
					}
					return null;
				}
				return room;
			}
		}

		/// <summary>Replaces the stored entries with the person type of each given object, keyed by its uid.</summary>
		/// <param name="list">Objects to store.</param>
		public static void ReplaceStoredObjects(List<DHObject> list)
		{
			// Works on the shared instance, so every caller sees the replaced contents.
			DeviceReport instance = DeviceReport.GetInstance();
			// Clearing first means the store ends up holding only the entries from this list. An
			// empty list leaves it empty.
			instance.dataSource.RemoveAllObjects();
			foreach (DHObject item in list)
			{
				instance.dataSource.SetObjectForKey(item.Uid, item.PersonType);
			}
		}

		/// <summary>
		/// Concatenates several parts in order: the UI culture, a separator and key for each flag
		/// whose value is true, the package version code, and the device model. The model is added
		/// only when the manufacturer equals one decoded string. The same text is logged and
		/// returned.
		/// </summary>
		public static string BuildDiagnosticsReport()
		{
			DeviceReport instance = DeviceReport.GetInstance();
			string text = ResourceDecoder.ReadResourceString(37980) + Thread.CurrentThread.CurrentUICulture;
			foreach (string current in instance.flagsByKey.Keys)
			{
				if (instance.flagsByKey[current])
				{
					text = text + ResourceDecoder.ReadResourceString(38006) + current;
				}
			}
			// Flags 0 asks Android for the basic package info only. `CurrentActivity` must be set
			// here, since its `PackageManager` and `PackageName` are read directly.
			PackageInfo packageInfo = DeviceReport.CurrentActivity.PackageManager.GetPackageInfo(DeviceReport.CurrentActivity.PackageName, 0);
			text = text + ResourceDecoder.ReadResourceString(38026) + packageInfo.VersionCode;
			if (Android.OS.Build.Manufacturer.IsEqualToString(ResourceDecoder.ReadResourceString(38048)))
			{
				text = text + ResourceDecoder.ReadResourceString(38064) + Android.OS.Build.Model;
			}
			PlatformHelper.LogMessage(text);
			return text;
		}
	}
}
