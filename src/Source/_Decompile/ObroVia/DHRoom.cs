/*
 * Models a room loaded from a property-list dictionary: it reads the room's settings, builds its
 * object list, and keeps three lazily built caches derived from that list. Objects hides things
 * that sit behind closed doors, and GetFlatSurfaces and GetStackableSurfaces turn objects and
 * extra rectangles into landing areas that FindSurfaceBelow searches to place a dropped object.
 * The caches are null until first read, and AddObject, ClearCaches and door removal reset them.
 * Plist writes the room's properties and objects into a dictionary that InitWithPlist reads back;
 * both setup paths must load properties before adding objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Actions;
using App.Options;
using BoxingTypes;
using TimeStamps;
using CocosSharp;
using Collections2;
using DictionaryTypes;
using Engine;
using GridPositions;
using ExtensionMethods;
using Hitboxes;
using BinaryBuffers;
using BriroVia;
using Resources;
using Utilities;

namespace Vehicles
{
	internal partial class Room2 : ValueBoxer
	{
		/// <summary>
		/// Master list of every object placed in the room, visible or not; only AddObject and
		/// RemoveObject change it, and Plist saves it.
		/// </summary>
		protected List<DHObject> allObjects;

		/// <summary>
		/// Cache behind Objects; null means the door check is rerun on the next read.
		/// </summary>
		protected List<DHObject> visibleObjects;

		/// <summary>
		/// Cache built by GetFlatSurfaces: rectangle and owning object pairs, with a null owner for
		/// CustomRects entries.
		/// </summary>
		protected List<Tuple<RectShape, DHObject>> FlatSurfaces;

		/// <summary>
		/// Cache built by GetStackableSurfaces, in the same form; RemoveObject and
		/// PositionHeldObject patch it in place.
		/// </summary>
		protected List<Tuple<RectShape, DHObject>> StackableSurfaces;

		/// <summary>
		/// Ownerless rectangles read from the properties, appended to the end of both surface
		/// lists.
		/// </summary>
		protected List<RectShape> CustomRects;

		protected string backgroundName;

		/// <summary>
		/// Copies taken in the constructor of flagged, unheld objects; Plist saves them and
		/// ReloadHeldObjects copies them again.
		/// </summary>
		protected ObjectList heldObjects;

		protected DeviceReport factory;

		/// <summary>
		/// When true, Objects skips the door check and shows every object; LoadProperties resets it
		/// to false.
		/// </summary>
		public bool ForceShowAll;

		/// <summary>
		/// Read from the properties, set to 1024 when zero, then divided by density.
		/// </summary>
		protected float scaleFactor;

		/// <summary>
		/// Starts at 768 and is divided by density; FindSurfaceBelow's fallback landing height is
		/// based on it.
		/// </summary>
		protected float viewHeight;

		/// <summary>
		/// Read from the properties and may be forced to 750; GetDefaultMargin computes a value
		/// when it is not positive.
		/// </summary>
		private int margin;

		public int Level;

		private int originX;

		private int originY;

		private int depth;

		private string roomType;

		private string description;

		private TimeStamp theme;

		private int layoutMode;

		private PlistDictionary properties;

		/// <summary>
		/// Ratio of 768 to the design height read from the properties, so 1 when no design height
		/// is given.
		/// </summary>
		private double density;

		private bool isLocked;

		private bool isVisible;

		private bool isOpaque;

		private bool isInteractive;

		private bool isScrollable;

		private bool isDark;

		private bool isSilent;

		private bool isEnabled;

		public int GetMargin()
		{
			return margin;
		}

		private void SetMargin(int value)
		{
			margin = value;
		}

		/// <summary>
		/// Builds the visible object list once and caches it until ClearCaches runs. As a side
		/// effect, it sets every object's Hidden flag to match whether it is listed.
		/// </summary>
		public List<DHObject> Objects
		{
			get
			{
				if (visibleObjects != null)
				{
					return visibleObjects;
				}
				// Only doors that are not open can hide anything, so an open door never removes an
				// object.
				ObjectList closedDoors = new ObjectList();
				foreach (DHObject candidate in allObjects)
				{
					if (candidate.door && !candidate.open)
					{
						closedDoors.Add(candidate);
					}
				}
				// With no closed doors, or when showing is forced, every object is listed and
				// un-hidden without testing geometry.
				if (closedDoors.Count == 0 || ForceShowAll)
				{
					visibleObjects = new List<DHObject>(allObjects);
					foreach (DHObject shown in visibleObjects)
					{
						shown.Hidden = false;
					}
					return visibleObjects;
				}
				visibleObjects = new List<DHObject>();
				foreach (DHObject obj in allObjects)
				{
					bool visible = true;
					foreach (DHObject door in closedDoors)
					{
						// Only a free object can be hidden. It must not be held, not be a door or
						// the door itself, have a lower Depth than the door, not be of one type,
						// and not carry one flag.
						if (!obj.IsHeld && !obj.door && obj != door && obj.Depth < door.Depth && !obj.IsType(ResourceDecoder.ReadResourceString(5042)) && !obj.BoolValue(ResourceDecoder.ReadResourceString(5058)))
						{
							CGRect footprint;
							// A surface tests a strip 1 unit tall along the top of its full width.
							// Any other object tests a strip a quarter of its width wide, centred,
							// set a per-object amount above its bottom edge. For example, a rect
							// at x 100 with width 80 gives midX 140 and a strip from x 130 to 150.
							if (obj.Surface)
							{
								footprint = new CGRect(CGRect.GetMinX(obj.Rect), CGRect.GetMinY(obj.Rect), obj.Width, 1f);
							}
							else
							{
								footprint = new CGRect(CGRect.GetMidX(obj.Rect) - obj.Width / 8f, (float)(CGRect.GetMaxY(obj.Rect) - obj.NumberValue(ResourceDecoder.ReadResourceString(5072))), obj.Width / 4f, 1f);
							}
							// An object is hidden when that strip overlaps any closed door's rect,
							// unless a second flag on the object exempts it.
							if (CGRect.IntersectsRect(door.Rect, footprint) && !obj.Bool(ResourceDecoder.ReadResourceString(5090)))
							{
								visible = false;
							}
						}
					}
					// Moving objects stay listed even when a door covers them.
					if (visible || obj.Moving)
					{
						visibleObjects.Add(obj);
						obj.Hidden = false;
					}
					else
					{
						obj.Hidden = true;
					}
				}
				return visibleObjects;
			}
		}

		public List<RectShape> GetCustomRects()
		{
			return CustomRects;
		}

		public DeviceReport GetFactory()
		{
			return factory;
		}

		public int GetOriginX()
		{
			return originX;
		}

		private void SetOriginX(int value)
		{
			originX = value;
		}

		public int GetOriginY()
		{
			return originY;
		}

		private void SetOriginY(int value)
		{
			originY = value;
		}

		public int GetDepth()
		{
			return depth;
		}

		private void SetDepth(int value)
		{
			depth = value;
		}

		public string GetRoomType()
		{
			return roomType;
		}

		private void SetRoomType(string value)
		{
			roomType = value;
		}

		public string GetDescription()
		{
			return description;
		}

		private void SetDescription(string value)
		{
			description = value;
		}

		public string GetBackgroundName()
		{
			return backgroundName;
		}

		public float GetScaleFactor()
		{
			return scaleFactor;
		}

		public float GetViewHeight()
		{
			return viewHeight;
		}

		public TimeStamp GetTheme()
		{
			return theme;
		}

		public void SetTheme(TimeStamp value)
		{
			theme = value;
		}

		public int GetLayoutMode()
		{
			return layoutMode;
		}

		private void SetLayoutMode(int value)
		{
			layoutMode = value;
		}

		public PlistDictionary GetProperties()
		{
			return properties;
		}

		private void SetProperties(PlistDictionary value)
		{
			properties = value;
		}

		public double GetDensity()
		{
			return density;
		}

		private void SetDensity(double value)
		{
			density = value;
		}

		public bool GetIsLocked()
		{
			return isLocked;
		}

		public void SetIsLocked(bool value)
		{
			isLocked = value;
		}

		public bool GetIsVisible()
		{
			return isVisible;
		}

		public void SetIsVisible(bool value)
		{
			isVisible = value;
		}

		public bool GetIsOpaque()
		{
			return isOpaque;
		}

		public void SetIsOpaque(bool value)
		{
			isOpaque = value;
		}

		public bool GetIsInteractive()
		{
			return isInteractive;
		}

		public void SetIsInteractive(bool value)
		{
			isInteractive = value;
		}

		public bool GetIsScrollable()
		{
			return isScrollable;
		}

		private void SetIsScrollable(bool value)
		{
			isScrollable = value;
		}

		public bool GetIsDark()
		{
			return isDark;
		}

		private void SetIsDark(bool value)
		{
			isDark = value;
		}

		public bool GetIsSilent()
		{
			return isSilent;
		}

		private void SetIsSilent(bool value)
		{
			isSilent = value;
		}

		public bool GetIsEnabled()
		{
			return isEnabled;
		}

		public void SetIsEnabled(bool value)
		{
			isEnabled = value;
		}

		public Room2()
		{
		}

		/// <summary>
		/// Order matters here: the properties must be stored before LoadProperties reads them.
		/// Objects are created through AddObject, which sets their Room, before initHeldObjects
		/// runs on them.
		/// </summary>
		public Room2(PlistDictionary roomProperties, DeviceReport deviceReport)
		{
			SetProperties(roomProperties);
			factory = deviceReport;
			LoadProperties();
			allObjects = new List<DHObject>();
			foreach (PlistDictionary objectProperties in (ObjectList)roomProperties.ObjectForKey(ResourceDecoder.ReadResourceString(5108)))
			{
				AddObject(new DHObject(objectProperties, this));
			}
			// Loops over a snapshot, so changes to allObjects inside the loop cannot break the
			// enumeration.
			foreach (DHObject obj in new List<DHObject>(GetBaseObjects()))
			{
				obj.initHeldObjects();
			}
			heldObjects = new ObjectList();
			// The snapshot matters here, because removing objects from the live list during a
			// foreach over it would throw.
			foreach (DHObject current in new List<DHObject>(GetBaseObjects()))
			{
				if (!current.BoolValue(ResourceDecoder.ReadResourceString(5126)))
				{
					continue;
				}
				if (current.IsHeld)
				{
					continue;
				}
				// Each flagged object that is not held is copied. The copy is kept in heldObjects
				// and removed from its room's object list.
				DHObject copy = current.Copy();
				heldObjects.Add(copy);
				copy.Room.RemoveObject(copy);
			}
			// All caches are reset after construction so they rebuild from the final object set.
			visibleObjects = null;
			StackableSurfaces = null;
			FlatSurfaces = null;
		}

		private void LoadProperties()
		{
			PlistDictionary props = GetProperties();
			// Resets the transient display state each time properties are loaded, including on
			// InitWithPlist.
			ForceShowAll = false;
			SetTheme(null);
			GridPosition position = FindPosition(ResourceDecoder.ReadResourceString(5138));
			SetOriginX(position.X);
			SetOriginY(position.Y);
			SetDepth(MyExtensions.IntValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5178))));
			SetRoomType(GetProperties().ObjectForKey(ResourceDecoder.ReadResourceString(5184)).ToString());
			SetDescription(GetProperties().ObjectForKey(ResourceDecoder.ReadResourceString(5194)).ToString());
			backgroundName = props.ObjectForKey(ResourceDecoder.ReadResourceString(5210)).ToString();
			scaleFactor = MyExtensions.FloatValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5224)));
			Level = MyExtensions.IntValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5230)));
			// A missing or zero scale falls back to 1024 before the density adjustment.
			if (GetScaleFactor() == 0f)
			{
				scaleFactor = 1024f;
			}
			viewHeight = 768f;
			// Worked example: a design height of 384 gives density 768 / 384 = 2, then scaleFactor
			// 1024 / 2 = 512 and viewHeight 768 / 2 = 384. A zero design height gives density 1
			// and leaves both unchanged.
			double designHeight = MyExtensions.FloatValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5238)));
			if (designHeight == 0.0)
			{
				designHeight = GetViewHeight();
			}
			SetDensity(GetViewHeight() / designHeight);
			scaleFactor = (float)(GetScaleFactor() / GetDensity());
			viewHeight = (float)(GetViewHeight() / GetDensity());
			CustomRects = new List<RectShape>();
			// Each custom rect entry supplies x, y, width and height, and becomes an ownerless
			// surface in both surface lists.
			foreach (PlistDictionary item in (ObjectList)props.ObjectForKey(ResourceDecoder.ReadResourceString(5268)))
			{
				float x = MyExtensions.FloatValue(item.ObjectForKey(ResourceDecoder.ReadResourceString(5294)));
				float y = MyExtensions.FloatValue(item.ObjectForKey(ResourceDecoder.ReadResourceString(5300)));
				float width = MyExtensions.FloatValue(item.ObjectForKey(ResourceDecoder.ReadResourceString(5224)));
				float height = MyExtensions.FloatValue(item.ObjectForKey(ResourceDecoder.ReadResourceString(5306)));
				CGRect rect = CGRect.Make(x, y, width, height);
				CustomRects.Add(new RectShape(rect));
			}
			SetIsInteractive(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5312))));
			SetIsVisible(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5330))));
			SetIsLocked(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5352))));
			SetIsOpaque(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5374))));
			SetIsSilent(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5398))));
			SetIsEnabled(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5424))));
			SetLayoutMode(MyExtensions.IntValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5460))));
			SetMargin(MyExtensions.IntValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5486))));
			// The margin becomes 750 only when the flag is set, the density-adjusted scale is at
			// most 1024, and no margin was given.
			if (MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5516))) && GetScaleFactor() <= 1024f && GetMargin() == 0)
			{
				SetMargin(750);
			}
			// For two room types, the silent setting is replaced by the inverse of that same flag,
			// overriding the value read above.
			if (GetRoomType() != null && (GetRoomType().Equals(ResourceDecoder.ReadResourceString(5534)) || GetRoomType().Equals(ResourceDecoder.ReadResourceString(5138))))
			{
				SetIsSilent(!MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5516))));
			}
			SetIsScrollable(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5570))));
			SetIsDark(MyExtensions.BoolValue(props.ObjectForKey(ResourceDecoder.ReadResourceString(5586))));
		}

		/// <summary>
		/// Reads X and Y from a nested dictionary under the given key when it exists, and otherwise
		/// from the room's top-level properties.
		/// </summary>
		public GridPosition FindPosition(string key)
		{
			GridPosition result = default(GridPosition);
			PlistDictionary positionProperties = (PlistDictionary)GetProperties().ObjectForKey(key).DeepCopy();
			if (positionProperties != null)
			{
				result.X = MyExtensions.IntValue(positionProperties.ObjectForKey(ResourceDecoder.ReadResourceString(5606)));
				result.Y = MyExtensions.IntValue(positionProperties.ObjectForKey(ResourceDecoder.ReadResourceString(5632)));
			}
			else
			{
				result.X = MyExtensions.IntValue(GetProperties().ObjectForKey(ResourceDecoder.ReadResourceString(5606)));
				result.Y = MyExtensions.IntValue(GetProperties().ObjectForKey(ResourceDecoder.ReadResourceString(5632)));
			}
			return result;
		}

		/// <summary>
		/// Copies every room property except the object list into a nested dictionary. It saves all
		/// objects, not just visible ones, and adds heldObjects only when present; InitWithPlist
		/// reads this layout back.
		/// </summary>
		public PlistDictionary Plist()
		{
			PlistDictionary roomProperties = new PlistDictionary();
			foreach (string current in GetProperties().Keys)
			{
				if (!MyExtensions.IsEqualToString(current, ResourceDecoder.ReadResourceString(5108)))
				{
					MyExtensions.SetObjectForKey(roomProperties, GetProperties().ObjectForKey(current).DeepCopy(), current);
				}
			}
			PlistDictionary result = new PlistDictionary();
			result[ResourceDecoder.ReadResourceString(5662)] = roomProperties;
			result[ResourceDecoder.ReadResourceString(5108)] = new ObjectList(allObjects.ToArray());
			if (heldObjects != null)
			{
				result[ResourceDecoder.ReadResourceString(5674)] = heldObjects;
			}
			return result;
		}

		/// <summary>
		/// Searches only the visible list and returns the first match that is not destroyed, or
		/// null if there is none.
		/// </summary>
		public DHObject FindObjectByName(string name)
		{
			foreach (DHObject current in Objects)
			{
				if (MyExtensions.IsEqualToString(current.Name, name) && !current.Destroyed)
				{
					return current;
				}
			}
			return null;
		}

		/// <summary>
		/// Also checks the objects placed on each visible object, so nested matches are found;
		/// objects hidden by doors are still skipped.
		/// </summary>
		public List<DHObject> FindObjectsByName(string name)
		{
			List<DHObject> list = new List<DHObject>();
			foreach (DHObject item in Objects)
			{
				if (MyExtensions.IsEqualToString(item.Name, name) && !item.Destroyed)
				{
					list.Add(item);
				}
				foreach (DHObject onItem in item.GetObjectsOn(ResourceDecoder.ReadResourceString(5700)) as ObjectList)
				{
					if (MyExtensions.IsEqualToString(onItem.Name, name) && !onItem.Destroyed)
					{
						list.Add(onItem);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Like FindObjectsByName, but it extends the search into everything each visible object
		/// holds, through AllHeldObjects.
		/// </summary>
		public List<DHObject> FindObjectsByType(string type)
		{
			List<DHObject> list = new List<DHObject>();
			foreach (DHObject item in Objects)
			{
				if (item.IsType(type) && !item.Destroyed)
				{
					list.Add(item);
				}
				foreach (DHObject heldItem in item.AllHeldObjects())
				{
					if (heldItem.IsType(type) && !heldItem.Destroyed)
					{
						list.Add(heldItem);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Matches only directly visible objects, without looking at held or placed objects.
		/// </summary>
		public List<DHObject> FindTopLevelObjectsByType(string type)
		{
			List<DHObject> list = new List<DHObject>();
			foreach (DHObject item in Objects)
			{
				if (item.IsType(type) && !item.Destroyed)
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Moves the object into targetRoom, then stops any held object that is still moving and
		/// re-holds it in the same slot.
		/// </summary>
		public void RestoreHeldObjects(DHObject obj, Room2 targetRoom)
		{
			RemoveObject(obj);
			targetRoom.AddObject(obj);
			if (obj.Holding == null)
			{
				return;
			}
			foreach (string current in obj.Holding.Keys)
			{
				ValueBoxer held = obj.Holding[current];
				if (held is DHObject && ((DHObject)held).Moving)
				{
					((DHObject)held).StopMoving();
					obj.HoldOn((DHObject)held, current);
				}
			}
		}

		/// <summary>
		/// Removes the object from the master list and from whichever caches exist. Removing a door
		/// clears every cache, because it can change which objects the door hides.
		/// </summary>
		public void RemoveObject(DHObject obj)
		{
			allObjects.Remove(obj);
			if (obj.door)
			{
				ClearCaches();
			}
			if (visibleObjects != null)
			{
				visibleObjects.Remove(obj);
			}
			for (int i = 0; StackableSurfaces != null && i < StackableSurfaces.Count; i++)
			{
				Tuple<RectShape, DHObject> entry = StackableSurfaces[i];
				if (entry.Item2 == obj)
				{
					StackableSurfaces.Remove(entry);
				}
			}
			for (int j = 0; FlatSurfaces != null && j < FlatSurfaces.Count; j++)
			{
				Tuple<RectShape, DHObject> entry = FlatSurfaces[j];
				if (entry.Item2 == obj)
				{
					FlatSurfaces.Remove(entry);
				}
			}
		}

		/// <summary>
		/// Null is ignored. A held object is first dropped by its holder and taken out of its
		/// previous room. The object, its held objects and its worn objects then all point to this
		/// room, and the caches are rebuilt lazily.
		/// </summary>
		public void AddObject(DHObject obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj.IsHeld)
			{
				obj.held_by.Drop(obj);
			}
			Room2 room = obj.Room;
			if (room != null)
			{
				room.RemoveObject(obj);
			}
			allObjects.Add(obj);
			obj.Room = this;
			foreach (DHObject held in obj.AllHeldObjects())
			{
				held.Room = this;
			}
			foreach (DHObject worn in obj.AllWornObjects())
			{
				worn.Room = this;
			}
			ClearCaches();
			ObjectActions.DeactivateObject(obj);
		}

		public void ClearCaches()
		{
			visibleObjects = null;
			StackableSurfaces = null;
			FlatSurfaces = null;
		}

		public List<DHObject> GetBaseObjects()
		{
			return allObjects;
		}

		/// <summary>
		/// Same as FindSurfaceBelow with no lower bound on Y.
		/// </summary>
		public Tuple<CCPoint, DHObject> FindSurfaceAt(DHObject obj, CCPoint point)
		{
			return FindSurfaceBelow(obj, point, 0f);
		}

		/// <summary>
		/// Returns where the object lands when released at point, together with the surface owner,
		/// or null for ownerless or fallback results. It makes three passes: an immediate match, a
		/// candidate whose span contains point.Y, and the candidate with the smallest top beyond
		/// point.Y. Y never ends up less than minY where clamping applies.
		/// </summary>
		public Tuple<CCPoint, DHObject> FindSurfaceBelow(DHObject obj, CCPoint point, float minY)
		{
			CGRect candidateRect = default(CGRect);
			bool matchesType = obj.IsType(ResourceDecoder.ReadResourceString(5718));
			List<Tuple<RectShape, DHObject>> surfaces;
			// Stackable objects search the stackable surface list; every other object uses the
			// flat list.
			if (obj.Stackable)
			{
				surfaces = GetStackableSurfaces();
			}
			else
			{
				surfaces = GetFlatSurfaces();
			}
			List<Tuple<RectShape, DHObject>> candidates = new List<Tuple<RectShape, DHObject>>();
			foreach (Tuple<RectShape, DHObject> entry in surfaces)
			{
				CGRect rect = entry.Item1.GetRect();
				DHObject owner = entry.Item2;
				float left = rect.origin.X;
				float top = rect.origin.Y;
				float ownerDepth = 0f;
				if (owner != null)
				{
					ownerDepth = (float)owner.Depth;
				}
				// An owner with zero Depth is compared against minY using the rect's top instead.
				if (ownerDepth == 0f)
				{
					ownerDepth = top;
				}
				// An ownerless rect only needs to span point.X and have its bottom at or beyond
				// minY to become a candidate; it is never returned in this loop.
				if (owner == null)
				{
					if (rect.origin.X <= point.X && rect.origin.X + rect.size.Width >= point.X && rect.origin.Y + rect.size.Height >= minY)
					{
						candidates.Add(entry);
					}
					continue;
				}
				if (owner == obj)
				{
					continue;
				}
				int maxHeight = (int)owner.NumberValue(ResourceDecoder.ReadResourceString(5728));
				// An owned surface is rejected when it misses point.X, or its depth is below minY,
				// or its bottom is before point.Y. It is also rejected when the object exceeds the
				// owner's nonzero height limit, or when an object of one type with Depth under
				// 2000 sits beyond the surface's top.
				if (!(left <= point.X) || !(left + rect.size.Width >= point.X) || !(ownerDepth >= minY) || !(top + rect.size.Height >= point.Y) || (maxHeight != 0 && obj.Height > maxHeight) || (matchesType && obj.Depth < 2000f && top < point.Y))
				{
					continue;
				}
				bool accepted = false;
				bool hasCheck = false;
				// Each hidden interaction on the owner names a static method on Interactions: the
				// identifier plus a suffix, with its first letter upper-cased. If any such method
				// exists, at least one must return true for the surface to be accepted. Checks
				// stop being invoked once one has accepted.
				foreach (SpriteConfig interaction in owner.Interactions)
				{
					if (!interaction.GetIsHidden())
					{
						continue;
					}
					string methodName = interaction.GetIdentifier() + ResourceDecoder.ReadResourceString(5752);
					MethodInfo method = typeof(Interactions).GetMethod(methodName.Substring(0, 1).ToUpper() + methodName.Substring(1));
					if (!(method != null))
					{
						continue;
					}
					hasCheck = true;
					if (!accepted)
					{
						object[] parameters = new DHObject[2] { obj, owner };
						accepted = (bool)method.Invoke(null, parameters);
					}
				}
				if (hasCheck && !accepted)
				{
					continue;
				}
				// The first accepted surface whose top is at or before point.Y wins at once, so
				// list order sets priority. Flagged owners keep the point's Y, clamped to minY;
				// others snap Y to the surface top.
				if (top <= point.Y)
				{
					if (owner.BoolValue(ResourceDecoder.ReadResourceString(5058)))
					{
						if (point.Y < minY)
						{
							point = new CCPoint(point.X, minY);
						}
						return new Tuple<CCPoint, DHObject>(point, owner);
					}
					return new Tuple<CCPoint, DHObject>(new CCPoint(point.X, top), owner);
				}
				candidates.Add(entry);
			}
			foreach (Tuple<RectShape, DHObject> candidate in candidates)
			{
				// The second pass returns the point unchanged, clamped to minY, with a null owner,
				// for the first candidate whose vertical span contains point.Y.
				candidateRect = candidate.Item1.GetRect();
				if (CGRect.GetMinY(candidateRect) <= point.Y && CGRect.GetMaxY(candidateRect) >= point.Y && CGRect.GetMaxY(candidateRect) >= minY)
				{
					if (point.Y < minY)
					{
						point = new CCPoint(point.X, minY);
					}
					return new Tuple<CCPoint, DHObject>(point, null);
				}
			}
			float nearest = -1f;
			DHObject nearestOwner = null;
			foreach (Tuple<RectShape, DHObject> candidate in candidates)
			{
				candidateRect = candidate.Item1.GetRect();
				// Keeps the candidate with the smallest top that is still beyond point.Y. For
				// example, with point.Y 300 and tops of 350 and 420, 350 is chosen.
				if (!(nearest < 0f) && !(CGRect.GetMinY(candidateRect) < nearest) || !(CGRect.GetMinY(candidateRect) > point.Y))
				{
					continue;
				}
				nearest = CGRect.GetMinY(candidateRect);
				nearestOwner = candidate.Item2;
			}
			if (nearest > -1f)
			{
				// The chosen top is raised to minY when there is no owner or the owner is flagged;
				// otherwise it is kept even if it is below minY.
				if (nearestOwner == null && minY > nearest)
				{
					nearest = minY;
				}
				else if (minY > nearest && nearestOwner != null && nearestOwner.BoolValue(ResourceDecoder.ReadResourceString(5058)))
				{
					nearest = minY;
				}
				return new Tuple<CCPoint, DHObject>(new CCPoint(point.X, nearest), nearestOwner);
			}
			// With no candidate at all, the object lands 18 units short of viewHeight with no
			// owner.
			return new Tuple<CCPoint, DHObject>(new CCPoint(point.X, GetViewHeight() - 18f), null);
		}

		/// <summary>
		/// Built once and cached until ClearCaches runs. Flagged surfaces are added first, then
		/// other surfaces and the surfaces held by non-surface objects, then custom rects. Because
		/// FindSurfaceBelow takes the first match, earlier entries win.
		/// </summary>
		public List<Tuple<RectShape, DHObject>> GetStackableSurfaces()
		{
			if (StackableSurfaces != null)
			{
				return StackableSurfaces;
			}
			List<Tuple<RectShape, DHObject>> list = new List<Tuple<RectShape, DHObject>>();
			foreach (DHObject item in Objects)
			{
				if (item.Surface && item.BoolValue(ResourceDecoder.ReadResourceString(5766)))
				{
					float x = (float)((double)item.Center.X - (double)item.Width / 2.0);
					float y = (float)((double)item.Center.Y - (double)item.Height / 2.0);
					// The rectangle height is at least 20 and becomes the object's Height when
					// that is larger, and a positive per-object number overrides both. For
					// example, Height 12 gives 20, Height 35 gives 35, and an override of 8 gives
					// 8.
					float width = 20f;
					if ((double)item.Height > 20.0)
					{
						width = (float)item.Height;
					}
					if (item.NumberValue(ResourceDecoder.ReadResourceString(5788)) > 0.0)
					{
						width = (float)item.NumberValue(ResourceDecoder.ReadResourceString(5788));
					}
					CGRect rect = CGRect.Make(x, y, item.Width, width);
					list.Add(new Tuple<RectShape, DHObject>(new RectShape(rect), item));
				}
			}
			foreach (DHObject item in Objects)
			{
				if (item.Surface && !item.BoolValue(ResourceDecoder.ReadResourceString(5766)))
				{
					// Unflagged surfaces are shifted along Y by a per-object offset before their
					// rectangle is made.
					float offset = (float)item.NumberValue(ResourceDecoder.ReadResourceString(5818));
					float x3 = (float)((double)item.Center.X - (double)item.Width / 2.0);
					float y3 = (float)((double)item.Center.Y - (double)item.Height / 2.0) + offset;
					float width3 = 20f;
					if ((double)item.Height > 20.0)
					{
						width3 = (float)item.Height;
					}
					if (item.NumberValue(ResourceDecoder.ReadResourceString(5788)) > 0.0)
					{
						width3 = (float)item.NumberValue(ResourceDecoder.ReadResourceString(5788));
					}
					CGRect rect3 = CGRect.Make(x3, y3, item.Width, width3);
					list.Add(new Tuple<RectShape, DHObject>(new RectShape(rect3), item));
				}
				else if (item.Holding != null && item.Holding.Count > 0)
				{
					foreach (string key in item.Holding.Keys)
					{
						object held = item.Holding.ObjectForKey(key);
						if (!(held is DHObject))
						{
							continue;
						}
						DHObject heldObject = (DHObject)held;
						if (!heldObject.Surface || heldObject.BoolValue(ResourceDecoder.ReadResourceString(5766)))
						{
							continue;
						}
						// A held surface's local position is turned into room coordinates by
						// adding its holder's top-left corner.
						float x2 = (float)((double)heldObject.Center.X - (double)heldObject.Width / 2.0) + item.Center.X - item.Width / 2f;
						float y2 = (float)((double)heldObject.Center.Y - (double)heldObject.Height / 2.0) + item.Center.Y - item.Height / 2f;
						float width2 = 20f;
						if ((double)heldObject.Height > 20.0)
						{
							width2 = (float)heldObject.Height;
						}
						if (heldObject.NumberValue(ResourceDecoder.ReadResourceString(5788)) > 0.0)
						{
							width2 = (float)heldObject.NumberValue(ResourceDecoder.ReadResourceString(5788));
						}
						CGRect rect2 = CGRect.Make(x2, y2, heldObject.Width, width2);
						list.Add(new Tuple<RectShape, DHObject>(new RectShape(rect2), heldObject));
					}
				}
			}
			for (int i = 0; i < CustomRects.Count; i++)
			{
				CGRect value = CustomRects[i].GetRect();
				list.Add(new Tuple<RectShape, DHObject>(new RectShape(value), null));
			}
			StackableSurfaces = list;
			return list;
		}

		/// <summary>
		/// Refreshes the cached stackable rectangle for one object after it moves, keeping the
		/// cached height. It does nothing when the cache is not built or the object is not in it.
		/// </summary>
		public void PositionHeldObject(DHObject obj)
		{
			for (int i = 0; StackableSurfaces != null && i < StackableSurfaces.Count; i++)
			{
				Tuple<RectShape, DHObject> entry = StackableSurfaces[i];
				if (entry.Item2 != obj)
				{
					continue;
				}
				CGRect current = entry.Item1.GetRect();
				float offset = (float)obj.NumberValue(ResourceDecoder.ReadResourceString(5818));
				float x = (float)(obj.Center.X - obj.Width / 2f);
				float y = (float)(obj.Center.Y - obj.Height / 2f) + offset;
				// For a held object the holder's top-left is added and the vertical offset is not
				// applied, matching how GetStackableSurfaces placed it.
				if (obj.IsHeld)
				{
					x = (float)(obj.Center.X - obj.Width / 2f) + obj.held_by.Center.X - obj.held_by.Width / 2f;
					y = (float)(obj.Center.Y - obj.Height / 2f) + obj.held_by.Center.Y - obj.held_by.Height / 2f;
				}
				CGRect rect = CGRect.Make(x, y, obj.Width, current.size.Height);
				StackableSurfaces[i] = new Tuple<RectShape, DHObject>(new RectShape(rect), obj);
				return;
			}
		}

		/// <summary>
		/// Holds only objects with the same flag used first in the stackable list, plus custom
		/// rects. A rectangle is 1 unit tall unless one of two flags gives it the object's full
		/// Height.
		/// </summary>
		public List<Tuple<RectShape, DHObject>> GetFlatSurfaces()
		{
			if (FlatSurfaces != null)
			{
				return FlatSurfaces;
			}
			List<Tuple<RectShape, DHObject>> list = new List<Tuple<RectShape, DHObject>>();
			foreach (DHObject item in Objects)
			{
				if (item.BoolValue(ResourceDecoder.ReadResourceString(5766)))
				{
					float x = (float)((double)item.Center.X - (double)item.Width / 2.0);
					float y = (float)((double)item.Center.Y - (double)item.Height / 2.0);
					float width = 1f;
					if (item.BoolValue(ResourceDecoder.ReadResourceString(5058)) || item.BoolValue(ResourceDecoder.ReadResourceString(5850)))
					{
						width = item.Height;
					}
					CGRect rect = CGRect.Make(x, y, item.Width, width);
					list.Add(new Tuple<RectShape, DHObject>(new RectShape(rect), item));
				}
			}
			for (int i = 0; i < CustomRects.Count; i++)
			{
				CGRect value = CustomRects[i].GetRect();
				list.Add(new Tuple<RectShape, DHObject>(new RectShape(value), null));
			}
			FlatSurfaces = list;
			return list;
		}

		/// <summary>
		/// Scans base objects and the objects placed on them, using a separate list so that
		/// destroying objects does not disturb the loop. Each flagged object that belongs to this
		/// room empties its contents and is then destroyed.
		/// </summary>
		public void RelocateObjects()
		{
			List<DHObject> objects = new List<DHObject>(GetBaseObjects());
			foreach (DHObject baseObject in GetBaseObjects())
			{
				foreach (DHObject onObject in baseObject.GetObjectsOn(ResourceDecoder.ReadResourceString(5700)) as ObjectList)
				{
					objects.Add(onObject);
				}
			}
			foreach (DHObject obj in objects)
			{
				if (obj.BoolValue(ResourceDecoder.ReadResourceString(5126)) && obj.GetOriginalRoom() == this)
				{
					ObjectList resetObjects = new ObjectList();
					foreach (DHObject held in obj.AllHeldObjects())
					{
						// Held objects with one flag are destroyed rather than dropped.
						if (held.BoolValue(ResourceDecoder.ReadResourceString(5866)))
						{
							held.Destroy();
							continue;
						}
						obj.Drop(held);
						// Dropped objects that are already in their original room are reset and
						// later re-initialised. Others keep their place by adding the container's
						// top-left to their position.
						if (held.Room == held.GetOriginalRoom())
						{
							held.Reset();
							resetObjects.Add(held);
						}
						else
						{
							float x = (float)held.Center.X + obj.Center.X - obj.Width / 2f;
							float y = (float)held.Center.Y + obj.Center.Y - obj.Height / 2f;
							held.Center = new CCPoint(x, y);
						}
					}
					// Re-initialising happens after all drops, so a reset object's contents are
					// set up only after the container is emptied.
					foreach (DHObject reset in resetObjects)
					{
						reset.initHeldObjects();
					}
					obj.Destroy();
				}
				else if (obj.BoolValue(ResourceDecoder.ReadResourceString(5126)))
				{
					// Flagged objects from another room are only reported on the console.
					Console.WriteLine(ResourceDecoder.ReadResourceString(5884));
				}
			}
		}

		/// <summary>
		/// Clears out the current containers first, then makes fresh copies of each stored held
		/// object. heldObjects itself is left unchanged, so this can run again.
		/// </summary>
		public void ReloadHeldObjects()
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(5126));
			RelocateObjects();
			if (heldObjects == null)
			{
				return;
			}
			ObjectList copies = new ObjectList(heldObjects.Count);
			foreach (DHObject held in heldObjects)
			{
				copies.Add(held.Copy());
			}
			foreach (DHObject copy in copies)
			{
				copy.initHeldObjects();
			}
		}

		/// <summary>
		/// A positive margin is returned as is. Otherwise it is derived from the device zoom: a
		/// zoom of 568 gives 768 - (200 / 2) - 20 = 648, truncated to an int.
		/// </summary>
		public int GetDefaultMargin()
		{
			if (GetMargin() > 0)
			{
				return GetMargin();
			}
			return 768 - (int)((768f - DeviceReport.GetDefaultZoom()) / 2f) - 20;
		}

		/// <summary>
		/// Reads back the layout that Plist writes. allObjects must exist and LoadProperties must
		/// run before AddObject places the saved objects. heldObjects becomes null when the saved
		/// entry is missing or is not an ObjectList.
		/// </summary>
		public void InitWithPlist(PlistDictionary p)
		{
			PlistDictionary roomProperties = (PlistDictionary)DeviceReport.FromPlistObject(p.ObjectForKey(ResourceDecoder.ReadResourceString(5662)));
			ObjectList objects = (ObjectList)DeviceReport.FromPlistObject(p.ObjectForKey(ResourceDecoder.ReadResourceString(5108)));
			SetProperties((PlistDictionary)MyExtensions.Copy(roomProperties));
			factory = DeviceReport.GetInstance();
			allObjects = new List<DHObject>();
			object held = DeviceReport.FromPlistObject(p.ObjectForKey(ResourceDecoder.ReadResourceString(5674)));
			heldObjects = held as ObjectList;
			LoadProperties();
			foreach (DHObject current in objects)
			{
				AddObject(current);
			}
		}

		internal override void ToXml(StringBuilder builder, int indent)
		{
		}

		internal override void ToBinary(BinaryBuffer buffer)
		{
		}

		internal override void ToASCII(StringBuilder builder, int indent)
		{
		}

		internal override void ToASCIIGnuStep(StringBuilder builder, int indent)
		{
		}

		/// <summary>
		/// Two rooms are equal only when they are the same instance.
		/// </summary>
		public override bool Equals(ValueBoxer other)
		{
			return (object)this == (object)other;
		}
	}
}
