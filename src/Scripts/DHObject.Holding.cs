/*
 * Lets one object hold, wear, drop and release others, keeping each held object's held_by link,
 * the holder's holding or Wearing dictionary and room membership in step. HoldOn and Wear take an
 * object out of its room and file it under a key on the holder. Drop, DropFrom and Takeoff undo
 * that and add the object back to the holder's room. Reset detaches the object, restores its
 * starting values and geometry, re-adds it to its original room and can re-attach it to a
 * registered holder. Further members give a room-relative center, matching interactions, a closed
 * fraction and a time-based hunger value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Utilities;
using Engine;
using Actions;
using App.Options;
using Markers;
namespace BriroVia
{
	partial class DHObject : BoxingTypes.ValueBoxer
	{
		/// <summary>
		/// A part that is a key in parts is a single-object slot, and the new object replaces its
		/// content. Any other part is a list slot: the object is appended, or a message is logged
		/// if it is already there. A null thing or part returns with no change.
		/// </summary>
		public void HoldOn(DHObject thing, string part)
		{
			if (thing == null)
			{
				return;
			}
			if (part == null)
			{
				return;
			}
			// Releasing the previous holder first means the object is never listed under two
			// holders at once.
			if (thing.IsHeld)
			{
				thing.held_by.Drop(thing);
			}
			if (holding == null) 
			{
				holding = new DictionaryTypes.PlistDictionary();
			}
			// An object from another room is passed to RestoreHeldObjects with this holder's room,
			// and one with no room is added to it. After that, RemoveObject on Room below takes it
			// out of the room this holder is in.
			if (thing.Room != Room)
			{
				if (thing.Room != null)
				{
					thing.Room.RestoreHeldObjects(thing, Room);
				}
				else
				{
					Room.AddObject(thing);
				}
			}
			DeviceReport.RegisterObject(thing);
			Room.RemoveObject(thing);
			if (parts.ContainsKey(part))
            {
                holding.SetObjectForKey(thing, part);
			}
			else
			{
				// An EmptyMarker in the slot is replaced with a new empty list, so the ObjectList
				// casts that follow work on a fresh slot.
				if (holding.ObjectForKey(part) is EmptyMarker)
				{
					holding.SetObjectForKey(new Collections2.ObjectList(Array.Empty<BoxingTypes.ValueBoxer>()), part);
				}
				if (((Collections2.ObjectList)holding[part]).Contains(thing))
				{
					PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(40434));
				}
				else
				{
					var th = (Collections2.ObjectList)holding.ObjectForKey(part);
					th.Add(thing);
				}
			}
			thing.held_by = this;
			thing.Depth = Depth2;
			// This default position state is kept unless the flag checked next is set and the part
			// matches one of the listed names. Two of those names map to the same state.
			thing.Position_state = ResourceDecoder.ReadResourceString(25774);
			if (thing.BoolValue(ResourceDecoder.ReadResourceString(40454)))
			{
				if (part.IsEqualToString(ResourceDecoder.ReadResourceString(11380)))
				{
					thing.Position_state = ResourceDecoder.ReadResourceString(29024);
				}
				else if (part.IsEqualToString(ResourceDecoder.ReadResourceString(11360)))
				{
					thing.Position_state = ResourceDecoder.ReadResourceString(40496);
				}
				else if (part.IsEqualToString(ResourceDecoder.ReadResourceString(17668)))
				{
					thing.Position_state = ResourceDecoder.ReadResourceString(31222);
				}
				else if (part.IsEqualToString(ResourceDecoder.ReadResourceString(39740)))
				{
					thing.Position_state = ResourceDecoder.ReadResourceString(31222);
				}
				else if (part.IsEqualToString(ResourceDecoder.ReadResourceString(39808)))
				{
					thing.Position_state = ResourceDecoder.ReadResourceString(40518);
				}
			}
			thing.Updated();
			thing.Vector_x = 0;
			thing.Vector_y = 0;
			ObjectActions.DeactivateObject(thing);
		}
		/// <summary>
		/// Logs a fixed prefix followed by the text form of values.
		/// </summary>
		public void Debug()
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(40548) + values.ToString());
		}
		/// <summary>
		/// Walks up the held_by chain, so both direct and indirect holders count. If A is held by B
		/// and B by C, A.IsHeldBy(C) is true. An unheld object returns false.
		/// </summary>
		public bool IsHeldBy(DHObject holder)
		{
			DHObject obj = this;
			while (obj.IsHeld)
			{
				obj = obj.held_by;
				if (obj == holder)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Each key read from the nested dictionary in values holds one worn object. Any object
		/// already under that key is taken off and returned, and null is returned when the key was
		/// free.
		/// </summary>
		public DHObject Wear(DHObject thing) 
		{
			StoreState();
			thing.Room.RemoveObject(thing);
			if (Wearing == null) 
			{
				Wearing = new DictionaryTypes.PlistDictionary();
			}
			var key = (thing.values.ObjectForKey(ResourceDecoder.ReadResourceString(27664)) as DictionaryTypes.PlistDictionary).ObjectForKey(ResourceDecoder.ReadResourceString(2658)).ToString();
			var takeoff = (object)Wearing.ObjectForKey(key) as DHObject;
			if (takeoff != null)
			{
				Takeoff(takeoff);
			}
            if (thing.IsHeld)
			{
				thing.held_by.Drop(thing);
			}
			// Drop re-adds the object to the holder's room, so it is removed again before being
			// stored as worn.
			thing.Room.RemoveObject(thing);
			Wearing.SetObjectForKey(thing, key);
			thing.held_by = this;
			ObjectActions.ActivateObject(this);
			ObjectActions.DeactivateObject(thing);
			return takeoff;
		}
		/// <summary>
		/// Same test as Held.
		/// </summary>
		public bool IsHeld
		{
			get
			{
				return held_by != null;
			}
		}
		public bool Held
		{
			get
			{
				return held_by != null;
			}
		}
        /// <summary>
        /// Uses the same nested key as Wear to remove the entry, then puts the object into this
        /// wearer's room.
        /// </summary>
        public void Takeoff(DHObject thing)
		{
			string key = (thing.values.ObjectForKey(ResourceDecoder.ReadResourceString(27664)) as DictionaryTypes.PlistDictionary).ObjectForKey(ResourceDecoder.ReadResourceString(2658)).ToString();
			if (key != null)
			{
				Wearing.Remove(key);
			}
			thing.held_by = null;
			Room.AddObject(thing);
		}
        /// <summary>
        /// When WhereHolding gives null, DropFrom treats the object as worn and sends it to
        /// Takeoff.
        /// </summary>
        public void Drop(DHObject thing)
		{
			string part = WhereHolding(thing);
			DropFrom(thing, part);
		}
		public void DropFrom(DHObject thing, string part)
		{
			if (thing == null)
			{
				return;
			}
			// Objects held by some other holder are ignored.
			if (thing.held_by != this)
			{
				return;
			}
			if (part == null)
			{
				thing.held_by.Takeoff(thing);
			}
			else if (holding.ObjectForKey(part) is Collections2.ObjectList)
			{
				var dv = (Collections2.ObjectList)holding.ObjectForKey(part);
				dv.Remove(thing);
			}
			else
			{
				// A single-object slot is emptied by storing null under its key.
				holding.SetValueForKey(null, part);
			}
			thing.held_by = null;
			thing.Position_state = "";
			Room.AddObject(thing);
			thing.Updated();
			Updated();
			ObjectActions.DeactivateObject(thing);
		}
		/// <summary>
		/// Adds each holder's lower-left corner (center minus half size) going up the chain. For
		/// example, point (10,5) inside a holder centered at (100,50) with size 40×20 gives
		/// (90,45).
		/// </summary>
		public CCPoint GetCenterInRoom()
		{
			var point = Center;
			var holder = held_by;
			while (holder != null)
			{
				point = new CCPoint(point.X + holder.Center.X - holder.Width / 2f, point.Y + holder.Center.Y - holder.Height / 2f);
				holder = holder.held_by;
			}

			return point;
		}
		/// <summary>
		/// The object is detached and taken out of its room before its values are replaced, so no
		/// holder or room keeps a stale entry.
		/// </summary>
		public void Reset()
		{
			if (IsHeld)
			{
				var where = held_by.WhereHolding(this);
				held_by.DropFrom(this, where);
			}
			Room.RemoveObject(this);
			values = startValues.MutableDeepCopy();
			if (BoolValue(ResourceDecoder.ReadResourceString(20750))) 
			{ 
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(40566));
			}
            Center = originalCenter;
			moving = false;
			State = "";
			Position_state = "";
			Drop_position_state = "";
			if (StringValue(ResourceDecoder.ReadResourceString(39888)) != null)
			{
				Position_state = StringValue(ResourceDecoder.ReadResourceString(39888));
            }
			if (StringValue(ResourceDecoder.ReadResourceString(28902)) != null)
            {
                State = StringValue(ResourceDecoder.ReadResourceString(28902));
			}
			UpdateImage(CurrentImageFile());
			// The center is set from stored x and y numbers plus half the size. This runs after
			// UpdateImage, so the Width and Height read here are taken after the image update.
			Center = new CCPoint((float)NumberValue(ResourceDecoder.ReadResourceString(5294)) + Width / 2f, (float)NumberValue(ResourceDecoder.ReadResourceString(5300)) + Height / 2f);
			// A stored depth of zero means use the Y of the bottom center point instead.
			if (NumberValue(ResourceDecoder.ReadResourceString(5178)) == 0d)
			{
				Depth2 = GetBottomCenterPoint().Y;
			}
			else
			{
				Depth2 = (float)NumberValue(ResourceDecoder.ReadResourceString(5178));
			}
			if (NumberValue(ResourceDecoder.ReadResourceString(8224)) == 0d)
			{
				// A stored zero for this number is replaced with 1.
				NumberValue(ResourceDecoder.ReadResourceString(8224), 1d);
			}
			var ro = GetOriginalRoom(); 
			if (ro != null)
			{
				ro.AddObject(this);
			}
			DirtyValuesSave.Clear();
			// If the registered holder is not found, Reset ends here and the object stays in its
			// original room.
			if (_initHeldByUid != null)
			{
				var heldby = DeviceReport.FindRegisteredObject(_initHeldByUid) as DHObject; 
				if (heldby == null)
				{
					return;
				}
				heldby.HoldOn(this, _initHeldWhere);
				Center = _initHeldPos;
			}
		}
		/// <summary>
		/// Returns the room registered under originalRoomId, or null.
		/// </summary>
		public Vehicles.Room2 GetOriginalRoom()
		{
			Vehicles.Room2 ro = null; int id = originalRoomId;
			ro = DeviceReport.GetEntry(id);
			if (ro == null)
			{
				return null;
			}
			return ro;
		}
		/// <summary>
		/// The first pass keeps this object's visible, unhidden interactions whose locked flag
		/// equals isMoving. The second pass takes the other object's non-visible ones under the
		/// same flag rules. An interaction with neither label nor caption matches any object.
		/// Otherwise its label must be a type of the other side, or its caption must equal that
		/// side's name.
		/// </summary>
		public List<SpriteConfig> InteractsWithWhileMoving(DHObject theObject, bool isMoving)
		{
			var moving = new List<SpriteConfig>();
			foreach (var interaction in interactions)
			{
				SpriteConfig iac = null;
				if (interaction.GetIsVisible() && interaction.GetIsLocked() == isMoving && (!interaction.GetIsHidden()))
				{
					if (interaction.GetLabel() != null || interaction.GetCaption() != null)
					{
						if (interaction.GetLabel() != null && theObject.IsType(interaction.GetLabel()))
                        {
                            iac = interaction;
						}
						if (interaction.GetCaption() != null && interaction.GetCaption().IsEqualToString(theObject.Name))
                        {
                           iac = interaction;
						}
					}
					else
					{
						iac = interaction;
					}
				}
				if (iac != null)
                {
                   moving.Add(iac);
				}
			}
			foreach (var interaction in theObject.Interactions)
			{
				SpriteConfig ia = null;
				if (!interaction.GetIsVisible() && interaction.GetIsLocked() == isMoving && (!interaction.GetIsHidden()))
				{
					if (interaction.GetLabel() != null || interaction.GetCaption() != null)
                    {
                        if (interaction.GetLabel() != null && IsType(interaction.GetLabel()))
						{
							ia = interaction;
						}
						if (interaction.GetCaption() != null && interaction.GetCaption().IsEqualToString(Name))
						{
							ia = interaction;
						}
					}
					else
					{
						ia = interaction;
					}
					if (ia != null)
                        moving.Add(ia);
				}
			}
			return moving;
		}
		/// <summary>
		/// The stored position, offset by 30, is clamped inside Rect with a 60-unit margin and then
		/// scaled over Width minus 60. For example, in the first branch with MinX 0, MaxX 160 and a
		/// stored value of 70, the point is 100 and the result is (100 − 60)/100 = 0.4.
		/// </summary>
		public float GetPercentageClosed()
		{
			if (StringValue(ResourceDecoder.ReadResourceString(11060)).IsEqualToString(ResourceDecoder.ReadResourceString(13320)))
			{
				var point = (float)NumberValue(ResourceDecoder.ReadResourceString(11190)) + 30f;
				if (point > CGRect.GetMaxX(Rect))
				{
					point = CGRect.GetMaxX(Rect);
				}
				if (point < CGRect.GetMinX(Rect) + 60f)
				{
					point = CGRect.GetMinX(Rect) + 60f;
				}
				return (Width - 60 - (CGRect.GetMaxX(Rect) - point)) / (Width - 60f);
			}
			else
			{
				// This branch mirrors the first one and measures from the left edge.
				var point = (float)NumberValue(ResourceDecoder.ReadResourceString(11190)) - 30f;
				if(point < CGRect.GetMinX(Rect))
                {
					point = CGRect.GetMinX(Rect);
				}
				if (point > CGRect.GetMaxX(Rect) - 60f)
				{
					point = CGRect.GetMaxX(Rect) - 60f;
				}
				return (Width - 60 - (point - CGRect.GetMinX(Rect))) / (Width - 60f);
			}
		}
		/// <summary>
		/// Stores current hunger minus 30 along with a fresh timestamp, so GetHunger counts time
		/// from now. For example, a stored 50 with 20 s elapsed gives 70, and 40 is saved.
		/// </summary>
		public void UpdateHunger(DHObject food)
		{
			var hunger = GetHunger();
			hunger -= 30;
			NumberValue(ResourceDecoder.ReadResourceString(40576), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			NumberValue(ResourceDecoder.ReadResourceString(40594), hunger);
		}

		/// <summary>
		/// Hunger rises by one per second since the stored millisecond timestamp and is capped at
		/// 100. For example, 90 stored 15000 ms ago gives 105, which returns as 100.
		/// </summary>
		public float GetHunger()
		{
			var hunger = (float)NumberValue(ResourceDecoder.ReadResourceString(40594));
			var d = DateTimeOffset.UtcNow;
			var time = (float)((d.ToUnixTimeMilliseconds() - NumberValue(ResourceDecoder.ReadResourceString(40576))) / 1000d);
			hunger += time;
			if (hunger > 100f)
			{
				hunger = 100f;
			}
			return hunger;
		}

		/// <summary>
		/// Does nothing for the current sound. Otherwise it keeps a copy in soundFile and also
		/// writes the sound into values.
		/// </summary>
		public void ChangeSound(string sound)
		{
			if (soundFile.IsEqualToString(sound))
			{
				return;
			}
			soundFile = sound.Copy();
			StringValue(ResourceDecoder.ReadResourceString(28888), sound);
		}
    }
}
