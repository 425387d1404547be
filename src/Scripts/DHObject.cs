/*
 * Part of a game object class that loads its state from a plist dictionary, copies itself along
 * with the objects it holds, tears itself down, and reads or writes typed entries in its values
 * dictionary. Most setters follow one order: return early if the value is unchanged, call
 * StoreState, write the value, then call ObjectActions.ActivateObject and add the key to
 * DirtyValues. Copy and Destroy both walk the holding tree, recursing through each held object.
 * Updated increments a wrapping sync counter and passes the update up the held_by chain.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using App.Options;
using BoxingTypes;
using Collections2;
using TimeStamps;
using DictionaryTypes;
using Engine;
using ExtensionMethods;
using Rendering;
using Resources;
using ManagedValues;
using Vehicles;

namespace BriroVia
{
	internal partial class DHObject : ValueBoxer
	{
		#region Initialization
		public void UpdateWithDictionary(PlistDictionary obDict)
		{
			// LastStateDictionary is reset first, and ClearState runs last, so the whole load is
			// bracketed by a fresh state record.
			LastStateDictionary = new PlistDictionary();
			if (obDict["position_state"] != null)
			{
				Position_state = obDict["position_state"]?.ToString() ?? null;
			}
			if (obDict["drop_position_state"] != null)
			{
				Drop_position_state = obDict["drop_position_state"]?.ToString() ?? null;
			}
			if (obDict["state"] != null)
			{
				State = obDict["state"]?.ToString() ?? null;
			}
			// Runs after the state strings are read; if a position entry follows, it overwrites
			// the Center shift that UpdateImage applies.
			UpdateImage(CurrentImageFile());
			if (obDict[ResourceDecoder.ReadResourceString(13882)] != null)
			{
				PlistDictionary position = (PlistDictionary)obDict[ResourceDecoder.ReadResourceString(13882)];
				Center = new CCPoint(MyExtensions.FloatValue(position["x"]), MyExtensions.FloatValue(position["y"]));
			}
			if (obDict["z"] != null)
			{
				Depth = MyExtensions.FloatValue(obDict["z"]);
			}
			if (obDict["moving"] != null)
			{
				moving = MyExtensions.BoolValue(obDict["moving"]);
			}
			if (obDict["over_fetcher"] != null)
			{
				OverFetcher = MyExtensions.BoolValue(obDict["over_fetcher"]);
			}
			if (obDict[ResourceDecoder.ReadResourceString(40254)] != null)
			{
				Vector_x = MyExtensions.FloatValue(obDict[ResourceDecoder.ReadResourceString(40254)]);
			}
			if (obDict[ResourceDecoder.ReadResourceString(40262)] != null)
			{
				Vector_y = MyExtensions.FloatValue(obDict[ResourceDecoder.ReadResourceString(40262)]);
			}
			if (obDict[ResourceDecoder.ReadResourceString(40270)] != null)
			{
				ObjectSyncVal = MyExtensions.IntValue(obDict[ResourceDecoder.ReadResourceString(40270)]);
			}
			// If the "values" entry does not convert to a PlistDictionary, newoVals is null and
			// the whole merge is skipped.
			PlistDictionary newoVals = DeviceReport.FromPlistObject(obDict["values"]) as PlistDictionary;
			if (newoVals != null)
			{
				if (newoVals["iw"] != null)
				{
					width = MyExtensions.FloatValue(newoVals["iw"]);
				}
				if (newoVals["ih"] != null)
				{
					height = MyExtensions.FloatValue(newoVals["ih"]);
					// NumberValue reads values before the merge at the AddEntriesFromDictionary
					// call, so this tests the previous "iw". When that is zero or absent, x and y
					// are treated as a corner: x=10, y=20, Width=40, Height=30 gives a center of
					// (30, 35).
					if ((float)NumberValue("iw") == 0)
					{
						Center = new CCPoint((float)NumberValue("x") + Width / 2, (float)NumberValue("y") + Height / 2);
						originalCenter = Center;
					}
				}
				// After the merge, any key whose incoming value's string form equals "beds" is
				// removed from values again.
				MyExtensions.AddEntriesFromDictionary(values, newoVals);
				foreach (string key in newoVals.Keys)
				{
					string newVal = null;
					if (newoVals[key] != null)
					{
						newVal = newoVals[key].ToString();
					}
					if (newVal != null && MyExtensions.IsEqualToString(newVal, "beds"))
					{
						values.Remove(key);
					}
				}
			}
			// This branch runs only when "open" is true, so a false entry never closes the object.
			// On a change, the room caches are cleared and Room.Objects is read, with the result
			// discarded.
			if (MyExtensions.BoolValue(obDict["open"]))
			{
				bool open = MyExtensions.BoolValue(obDict["open"]);
				if (open != Open)
				{
					Open = open;
					Room.ClearCaches();
					_ = Room.Objects;
				}
			}
			ClearState();
		}
		public DHObject Copy()
		{
			return CopyWithChildren(true);
		}
		public DHObject CopyWithChildren(bool children)
		{
			Room2 room = Room;
			if (room == null)
			{
				room = GetOriginalRoom();
			}
			PlistDictionary newValues;
			// startValues takes priority over values whenever it is set.
			if (startValues == null)
			{
				newValues = MyExtensions.Copy(values);
			} else
			{
				newValues = MyExtensions.Copy(startValues);
			}
			// The copy starts without parent_id, and it keeps "scene" only if this object is of
			// the type named by the decoded resource string.
			newValues.Remove("parent_id");
			if (newValues["scene"] != null && !IsType(ResourceDecoder.ReadResourceString(27664)))
			{
				newValues.Remove("scene");
			}
			DHObject copy = new DHObject(newValues, room);
			// A copy of a copy inherits the same Copyofid, so a whole chain of copies refers to
			// the first object's ObjectId.
			copy.Copyofid = ObjectId;
			if (Copyofid > 0)
			{
				copy.Copyofid = Copyofid;
			}
			// The copy is added to the room before any children are attached to it.
			room.AddObject(copy);
			if (children)
			{
				if (holding != null)
				{
					foreach (string key in holding.Keys)
					{
						if (copy.holding == null)
						{
							copy.holding = new PlistDictionary();
						}
						// Each holding key gets a new empty list, then every item is copied
						// through Copy, which recurses into grandchildren.
						copy.Holding[key] = new ObjectList(Array.Empty<ValueBoxer>());
						foreach (DHObject item in (ObjectList)holding[key])
						{
							DHObject child = item.Copy();
							copy.HoldOn(child, key);
						}
					}
				}
			}
			copy.originalRoomId = originalRoomId;
			return copy;
		}
		public void Destroy()
		{
			// The _destroyed flag makes repeated calls no-ops and stops the recursion through held
			// objects from revisiting this object.
			if (_destroyed)
			{
				return;
			}
			_destroyed = true;
			foreach (DHObject obj in AllHeldObjects())
			{
				// Held objects flagged "destroyoncopy" are destroyed with this object; all others
				// are dropped from their holder instead.
				if (obj.Bool("destroyoncopy"))
				{
					obj.Destroy();
				}
				else
				{
					string location = obj.held_by.WhereHolding(obj);
					if (location != null)
					{
						obj.held_by.DropFrom(obj, location);
					}
				}
			}
			if (IsHeld)
			{
				string location = held_by.WhereHolding(this);
				held_by.DropFrom(this, location);
			}
			Room.RemoveObject(this);
			DeviceReport.Persist(this);
			ObjectActions.LoadScene(Uuid);
		}

		public void Updated()
		{
			StoreState();
			ObjectSyncVal += 1;
			// The loop body runs at most once: any value above 32765 resets to 0, so the counter
			// cycles through 0 to 32765.
			while (ObjectSyncVal > 32765)
			{
				ObjectSyncVal = 0;
			}
			// The self check keeps an object that lists itself as its holder from recursing
			// without end.
			if (IsHeld && this != held_by)
			{
				held_by.Updated();
			}
			ObjectActions.ActivateObject(this);
		}

		public DHObject GetHolderOfType(string type)
		{
			DHObject checkObj = held_by;
			while (checkObj != null)
			{
				if (checkObj.IsType(type))
				{
					return checkObj;
				}
				checkObj = checkObj.held_by;
			}
			return null;
		}
		public void UpdateImage(string newImageFile)
		{
			if (newImageFile == null)
			{
				return;
			}
			if (MyExtensions.IsEqualToString(newImageFile, ImageFile))
			{
				return;
			}
			// The old height is captured before the resize so the center can shift by half the
			// difference. For example, going from a height of 100 to 60 raises Y by 20. A zero
			// width or height is clamped to 1.
			StoreState();
			float origHeight = Height;
			imageFile = MyExtensions.Copy(newImageFile);
			CCSize newWidth = DeviceReport.SizeOfImage(imageFile);
			width = newWidth.Width;
			float newHeight = newWidth.Height;
			height = newHeight;
			if (height == 0)
			{
				height = 1;
			}
			if (width == 0)
			{
				width = 1;
			}
			ObjectActions.ActivateObject(this);
			Center = new CCPoint(Center.X, Center.Y + ((origHeight - Height) / 2));
		}

		public object TempObject(string key)
		{
			object val;
			tempvalues.TryGetValue(key, out val);
			return val;
		}

		/// <summary>
		/// A null val deletes the key; otherwise any existing entry is replaced.
		/// </summary>
		public void TempObject(string key, object val)
		{
			if (val == null)
			{
				tempvalues.Remove(key);
				return;
			} else if (tempvalues.ContainsKey(key))
			{
				tempvalues.Remove(key);
			}
			tempvalues.Add(key, val);
		}

		public ValueBoxer ObjectValue(string key)
		{
			return values.ObjectForKey(key);
		}

		public void ObjectValue(string key, object val)
		{
			if (val == null)
			{
				values.Remove(key);
				return;
			}
			MyExtensions.SetObjectForKey(values, val, key);
			// Only these value types trigger activation, StoreObjectState and dirty marking; other
			// types are stored silently.
			if (val is ManagedValue || val is TimeStamp || val is RenderNode || val is ObjectList)
			{
				ObjectActions.ActivateObject(this);
				DeviceReport.StoreObjectState(this);
				DirtyValues.Add(key);
			}
		}

		public string String(string key)
		{
			return StringValue(key);
		}

		public string StringValue(string key)
		{
			return MyExtensions.StringValue(values.ObjectForKey(key));
		}

		public void StringValue(string key, string val)
		{
			// The comparison uses the stored value's string form, so writing an equal string does
			// nothing.
			if (MyExtensions.IsEqualToString(val, values[key]?.ToString()))
			{
				return;
			}
			StoreState();
			if (val == null)
			{
				values.Remove(key);
			} else
			{
				values.SetStringForKey(key, val);
			}
			ObjectActions.ActivateObject(this);
			DirtyValues.Add(key);
			return;
		}

		public bool Bool(string key)
		{
			return BoolValue(key);
		}

		public bool BoolValue(string key)
		{
			return MyExtensions.BoolValue(values.ObjectForKey(key));
		}

		public void Bool(string key, bool val)
		{
			BoolValue(key, val);
		}

		public void BoolValue(string key, bool val)
		{
			if (val == BoolValue(key))
			{
				return;
			}
			StoreState();
			values.SetBoolForKey(key, val);
			// The "surface" key is also mirrored into the surface field.
			if (MyExtensions.IsEqualToString(key, "surface"))
			{
				surface = val;
			}
			ObjectActions.ActivateObject(this);
			DirtyValues.Add(key);
		}

		public float Value(string key)
		{
			return MyExtensions.FloatValue(values.ObjectForKey(key));
		}

		public float ValueValue(string key)
		{
			return MyExtensions.FloatValue(values.ObjectForKey(key));
		}

		public double NumberValue(string key)
		{
			return MyExtensions.DoubleValue(values.ObjectForKey(key));
		}

		/// <summary>
		/// Delegates to the NumberValue setter, which keeps its own change handling.
		/// </summary>
		public void ValueValue(string key, double val)
		{
			NumberValue(key, val);
		}
		#endregion
	}
}
