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
		public List<List<DHObject>> GetObjectGroups()
		{
			List<List<DHObject>> list = new List<List<DHObject>>(5);
			List<DHObject> item = new List<DHObject>(5)
			{
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(36438)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37218)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37234)]
			};
			list.Add(item);
			if (this.IsFlagSet(ResourceDecoder.ReadResourceString(5534)))
			{
				item = new List<DHObject>(5)
				{
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37250)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37266)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37282)]
				};
				list.Add(item);
			}
			item = new List<DHObject>(5)
			{
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(36454)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37298)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37314)]
			};
			list.Add(item);
			if (this.IsFlagSet(ResourceDecoder.ReadResourceString(5534)))
			{
				item = new List<DHObject>(5)
				{
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37330)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37346)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37362)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37378)]
				};
				list.Add(item);
			}
			if (this.IsFlagSet(ResourceDecoder.ReadResourceString(5138)))
			{
				item = new List<DHObject>(5)
				{
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37394)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37410)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37426)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37442)]
				};
				list.Add(item);
			}
			item = new List<DHObject>(5)
			{
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(36470)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37458)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37472)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37486)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37500)]
			};
			list.Add(item);
			item = new List<DHObject>(5)
			{
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(36484)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37514)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37526)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37538)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37550)]
			};
			list.Add(item);
			if (this.IsFlagSet(ResourceDecoder.ReadResourceString(9516)))
			{
				item = new List<DHObject>(5)
				{
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37562)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37582)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37602)],
					this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37622)]
				};
				list.Add(item);
			}
			item = new List<DHObject>(5)
			{
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37642)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37656)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37670)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(36496)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37684)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37698)]
			};
			list.Add(item);
			item = new List<DHObject>(6)
			{
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37712)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37734)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37754)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37776)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37796)],
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37818)]
			};
			list.Add(item);
			item = new List<DHObject>(1)
			{
				this.GetObjectsByName()[ResourceDecoder.ReadResourceString(37838)]
			};
			list.Add(item);
			return list;
		}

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
			if (this.IsFlagSet(ResourceDecoder.ReadResourceString(5534)))
			{
				list.Insert(1, ResourceDecoder.ReadResourceString(37866));
				list.Insert(3, ResourceDecoder.ReadResourceString(37882));
			}
			if (this.IsFlagSet(ResourceDecoder.ReadResourceString(5138)))
			{
				list.Insert(list.Count - 5, ResourceDecoder.ReadResourceString(37866));
			}
			if (this.IsFlagSet(ResourceDecoder.ReadResourceString(5138)))
			{
				list.Insert(list.Count - 3, ResourceDecoder.ReadResourceString(37866));
			}
			return list;
		}

		/// <summary>Get objects by their type.</summary>
		/// <param name="type">Object type.</param>
		/// <returns>List with objects of specified  type.</returns>
		public ObjectList FindObjectsByType(string type)
		{
			ObjectList objectList = new ObjectList();
			using (IEnumerator<ValueBoxer> enumerator = this.rooms.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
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
			DeviceReport instance = DeviceReport.GetInstance();
			instance.dataSource.RemoveAllObjects();
			foreach (DHObject item in list)
			{
				instance.dataSource.SetObjectForKey(item.Uid, item.PersonType);
			}
		}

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
