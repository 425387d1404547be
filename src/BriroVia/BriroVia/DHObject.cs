/*
 * Extends DHObject with value updates, placement, movement tracking and lookups of held, worn and
 * image data. PlaceAtMinz clamps the center to the room edges, then calls MoveToSurface, which
 * snaps the object's scaled bottom onto the surface found below and sets its depth from that
 * surface. StartMoving and StopMoving bracket a drag: StartMoving clears the position trail that
 * StoreMovingPosition then fills, and StopMoving clears it only when no animator keeps it. Every
 * numeric change made through NumberValue(key, val) stores the prior state, marks the key dirty
 * and activates the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using ExtensionMethods;
using Resources;
using Engine;
using Utilities;
using App.Options;
using Collections2;
using BoxingTypes;
using DictionaryTypes;
using Hitboxes;
using Rendering.Points;
using TimeStamps;
using Markers;

namespace BriroVia
{
	internal partial class DHObject
	{
		// Methods on DHObject

		// Set NumberValue for a key, first storing the state, and marking the value as modified since the last save
		public void NumberValue(string key, double val) {
			// An unchanged value returns early, so no state is stored, the key is not marked dirty
			// and the object is not activated.
			if (val == (float)NumberValue(key))
				return;
			// State is stored before the write so it captures the previous value.
			this.StoreState ();
			values.SetValue (key, val);
			DirtyValues.Add (key);
			ObjectActions.ActivateObject (this);
		}

		// Returns a string for the place where the Thing is being held
		public string WhereHolding(DHObject thing) {
			// Stays null when the thing is held under no key, so callers get null both for "not
			// held" and for "holds nothing".
			string place = null;
			if (holding == null)
				return null;
			foreach (string whereheld in holding.Keys) {
				object held = holding.ObjectForKey (whereheld);
				if (held == (object)thing) {
					place = whereheld.Copy();
					break;
				} else if (held is ObjectList) {
					if (((ObjectList)held).Contains (thing)) {
						place = whereheld.Copy();
						break;
					}
				}
			}
			return place;
		}

		public CCPoint GetBottomCenterPoint() {
			// The half height is multiplied by the number value keyed by resource string 8224,
			// which SetPositionOnRail writes as a scale.
			return new CCPoint(center.X, center.Y + (height / 2 * (float)NumberValue(ResourceDecoder.ReadResourceString(8224))));
		}

		// Set the position relative to the holder using a rail
		public void SetPositionOnRail() {
			DHObject holder = held_by;
			float align;
			float rail_y;
			double ratio;
			float width_offset;
			float height_offset;
			if (holder == null)
				return;
			align = (float)holder.NumberValue (ResourceDecoder.ReadResourceString (40306));
			// Positive align measures from the holder's right edge and negative from its left:
			// with holder width 100, center X 20 and align 0.5, rail_y is 40 and Y becomes 37,
			// while align -0.5 gives rail_y 10.
			if (align > 0f)
				rail_y = (holder.Width - Center.X) * align;
			else
				rail_y = Center.X * -align;
			Center = new CCPoint (Center.X, rail_y - 3f);
			ratio = holder.NumberValue (ResourceDecoder.ReadResourceString (40330));
			if (ratio == 0) {
				// With odd sizes a .5 center puts the edges on whole pixels: width 5 and X 12.7
				// give 12.5, spanning 10 to 15.
				width_offset = ((int)Width % 2 == 1) ? 0.5f : 0f;
				height_offset = ((int)Height % 2 == 1) ? 0.5f : 0f;
				Center = new CCPoint ((float)Math.Floor (Center.X) + width_offset, (float)Math.Floor (Center.Y) + height_offset);
			}
			// The scale grows toward one side of the holder: with ratio 0.5, width 100 and X 20 it
			// is 1.1 when this flag is set and 1.4 otherwise.
			if (holder.NumberValue (ResourceDecoder.ReadResourceString (33490)) != 0)
				NumberValue (ResourceDecoder.ReadResourceString (8224), 1 + (ratio * (Center.X / holder.Width)));
			else
				NumberValue (ResourceDecoder.ReadResourceString (8224), 1 + (ratio * ((holder.Width - Center.X) / holder.Width)));
		}

		public void PurgeStoredViews() {
			// The keys are copied first so entries can be removed while looping.
			foreach (string partname in new List<string>(values.Keys)) {
				var val = values [partname];
				if ((val != null ? val.Unbox () : null) is ObjectView)
					values.Remove (partname);
			}
			tempvalues.Clear ();
		}

		// Move the object onto the surface below it, stacking its depth on top of that surface
		public DHObject MoveToSurface() {
			return this.MoveToSurface (0f);
		}

		public DHObject MoveToSurface(float minz) {
			if (!this.movable)
				return null;
			// The result pairs the landing point with the surface object, or null when there is
			// none.
			var found = this.Room.FindSurfaceBelow (this, this.GetBottomCenterPoint (), minz);
			CCPoint new_point = found.Item1;
			CCPoint top_of_obj = new CCPoint (Center.X, Center.Y - (float)NumberValue (ResourceDecoder.ReadResourceString (5072)));
			// This Y places the object's scaled bottom on the landing point.
			var relative_point = new_point.Y - (height / 2 * (float)NumberValue(ResourceDecoder.ReadResourceString(8224)));
			Center = new CCPoint (new_point.X, relative_point);
			DHObject obj = found.Item2;
			if (obj == null) {
				// With no surface, depth comes from the bottom edge plus this object's own depth
				// offset.
				Depth2 = GetBottomCenterPoint ().Y;
				Depth2 += (float)this.NumberValue (ResourceDecoder.ReadResourceString (8278));
				return null;
			}
			int offset = 0;
			int spread = (int)obj.NumberValue (ResourceDecoder.ReadResourceString (40354));
			if (spread > 0) {
				// A random spread moves the object down onto the surface by up to spread-1 and
				// raises its depth by the rest: with spread 10 and roll 3, Y grows by 3 and depth
				// is the surface's minus 7.
				offset = PlatformHelper.NextRandom () % spread;
				Center = new CCPoint (Center.X, Center.Y + offset);
				offset = spread - offset;
			}
			if (obj.BoolValue (ResourceDecoder.ReadResourceString (5058)))
				Depth = GetBottomCenterPoint ().Y - offset;
			else
				Depth = obj.Depth - offset;
			Depth2 += (float)this.NumberValue (ResourceDecoder.ReadResourceString (8278));
			Depth2 += (float)obj.NumberValue (ResourceDecoder.ReadResourceString (8278));
			// keep the old position if it already lies within the surface's spread
			if (spread > 0 && top_of_obj.Y >= relative_point && top_of_obj.Y <= relative_point + spread) {
				Center = new CCPoint (top_of_obj.X, top_of_obj.Y);
				var diff = spread - (Center.Y - relative_point);
				Depth2 = obj.Depth - diff;
				Depth2 += (float)this.NumberValue (ResourceDecoder.ReadResourceString (8278));
				Depth2 += (float)obj.NumberValue (ResourceDecoder.ReadResourceString (8278));
			}

			return obj;
		}
		// Mark the object as moving, to restrict viewing other objects
		public void StartMoving() {
			moving = true;
			// StopMoving clears this state only if it still holds this same string.
			Position_state = ResourceDecoder.ReadResourceString (5942);
			BoolValue (ResourceDecoder.ReadResourceString (13482), false);
			this.OnSurface = null;
			this.positionTrail.Clear ();
			this.positionTrailFlag = false;
		}

		// Mark the object as not moving, to restore viewing any other objects
		public void StopMoving() {
			this.moving = false;
			// Velocity and trail survive the stop only when an animator exists and this flag is
			// false.
			if (Animator_method == null || this.BoolValue(ResourceDecoder.ReadResourceString(8178))) {
				this.vector_y = this.vector_x = 0F;
				this.positionTrail.Clear ();
				this.positionTrailFlag = false;
			}
			if (this.Position_state.IsEqualToString (ResourceDecoder.ReadResourceString (5942)))
				Position_state = "";
		}

		public void StoreMovingPosition(CCPoint p) {
			// Keeps the last few positions, each with the velocity and direction from the entry before it
			this.positionTrailFlag = false;
			double velocity = 0;
			double delta_x = 0;
			double delta_y = 0;
			if (this.positionTrail.Count > 0) {
				ObjectList last_entry = this.positionTrail [this.positionTrail.Count - 1];
				DateTime last_time = ((TimeStamp)(object)last_entry [1]).ToDateTime ();
				TimeSpan elapsed = DateTime.Now.Subtract (last_time);
				// A zero interval or zero distance adds no entry, which also avoids dividing by
				// zero.
				if (elapsed.TotalSeconds == 0)
					return;
				CCPoint oldp = ((PointData)(object)last_entry [0]).GetPoint ();
				delta_x = p.X - oldp.X;
				delta_y = p.Y - oldp.Y;
				double distance = Math.Sqrt (delta_x * delta_x + delta_y * delta_y);
				if (distance == 0)
					return;
				velocity = distance / elapsed.TotalSeconds;
				delta_x /= distance;
				delta_y /= distance;
			}
			this.positionTrail.Add (new ObjectList (new ValueBoxer[] { new PointData (p), ValueBoxer.FromObject ((object)this.ObjectTime ()), ValueBoxer.FromDouble (velocity), ValueBoxer.FromDouble (delta_x), ValueBoxer.FromDouble (delta_y) }));
			// The trail is capped at five entries by dropping the oldest.
			if (this.positionTrail.Count > 5) {
				this.positionTrail.RemoveAt (0);
			}
		}

		public DHObject PlaceAt(CCPoint point) {
			return this.PlaceAtMinz (point, 0F);
		}
		
		public DHObject PlaceAtMinz(CCPoint point, float minz) {
			this.moving = false;
			Center = point;
			// A positive stored depth overrides the bottom-edge depth.
			if ((float)NumberValue(ResourceDecoder.ReadResourceString(5178)) > 0) {
				this.Depth2 = (float)NumberValue (ResourceDecoder.ReadResourceString (5178));
			} else {
				Depth2 = GetBottomCenterPoint ().Y;
			}
			// When this flag is set the object keeps the given point, skips surface snapping and
			// leaves OnSurface unchanged.
			if (BoolValue (ResourceDecoder.ReadResourceString (8256)))
				return null;
			// Clamping applies only when no tile adjoins that side: with width 40 and X 10, X
			// becomes 20.
			if (Center.X < (float)(this.width / 2)) {
				if (DeviceReport.GetInstance ().GetAdjacentTile (Room, -1, 0) == null) {
					Center = new CCPoint (width / 2, Center.Y);
				}
			}
			if (Center.X > (Room.GetScaleFactor () - (width / 2))) {
				if (DeviceReport.GetInstance ().GetAdjacentTile (Room, 1, 0) == null) {
					Center = new CCPoint (Room.GetScaleFactor () - (width / 2), Center.Y);
				}
			}
			var new_obj = this.MoveToSurface (minz);
			// Adds back the offset that MoveToSurface subtracts when computing the top point.
			if ((float)NumberValue(ResourceDecoder.ReadResourceString (5072)) != 0)
				Center = new CCPoint (Center.X, Center.Y + (float)NumberValue (ResourceDecoder.ReadResourceString (5072)));
			this.OnSurface = new_obj;
			return new_obj;
		}

		// Methods for the Thing class

		// Return the image for the state combined with the position state if there is one, otherwise the image for the state, otherwise the default image.
		public string CurrentImageFile() {
			string result = StringValue (ResourceDecoder.ReadResourceString(5210));
			object temp;
			PlistDictionary b = (object)values [ResourceDecoder.ReadResourceString(28988)] as PlistDictionary;
			if (b != null) {
				// Lookups use state alone and then state followed by position_state, so with state
				// "open" and position "up" the key "openup" wins over "open", which wins over the
				// default.
				temp = b [state];
				// EmptyMarker marks a missing key, leaving the earlier result in place.
				if (!(temp is EmptyMarker))
					result = temp.ToString ();
				temp = b [state + position_state];
				if (!(temp is EmptyMarker))
					return temp.ToString ();
			}
			return result;
		}

		//Return the overlay image
		public string CurrentOverlayImageFile() {
			string result = StringValue (ResourceDecoder.ReadResourceString (40386));
			PlistDictionary b;
			object temp;
			if ((b = (object)values [ResourceDecoder.ReadResourceString(40404)] as PlistDictionary) != null) {
				temp = b [state];
				if (!(temp is EmptyMarker))
					result = temp.ToString ();
				temp = b [state + position_state];
				if (!(temp is EmptyMarker))
					return temp.ToString ();
			}
			return result;
		}
			
		// Returns whether the object has any interactions
		public bool HasInteraction() {
			return this.interactions.Count > 0;
		}
		// Returns if the thing contains a part with the Name
		public bool HasPart(string part) {
			return this.GetRectFor (part) != null;
		}

		public RectShape GetRectFor(string part) {
			RectShape temp;
			if (!this.parts.TryGetValue(part, out temp))
				return null;
			return temp;
		}

		public RectShape GetRectForFetcher(string part, bool fetcher) {
			// When fetcher is true the part rectangles come from defaultparts instead of parts.
			return fetcher ? (this.defaultparts.TryGetValue (part, out RectShape temp) ? temp : null) : this.GetRectFor (part);
		}

		public DHObject GetObjectOn(string part) {
			object o;
			if (holding == null)
				return null;
			o = holding.ObjectForKey (part);
			// For a list, only the first held object is returned.
			if (o is ObjectList)
				return (DHObject)(object)((ObjectList)o) [0];
			if (o is DHObject)
				return (DHObject)o;
			return null;
		}

		public ValueBoxer GetObjectsOn(string part) {
			// The result is never null: a list, a single object, or a new empty list.
			ValueBoxer o = (this.holding != null) ? this.holding.ObjectForKey (part) : null;
			if (o is ObjectList)
				return (ObjectList)o;
			else if (o is DHObject)
				return o;
			else
				return new ObjectList (Array.Empty<ValueBoxer> ());
		}

		public List<DHObject> AllHeldObjects() {
			List<DHObject> all = new List<DHObject> ();
			if (this.holding == null)
				return all;
			foreach (string placename in holding.Keys) {
				object obj = holding.ObjectForKey (placename);
				if (obj is DHObject) {
					all.Add ((DHObject)obj);
					// Recursion is depth-first, so each holder appears just before everything it
					// holds.
					all.AddRange (((DHObject)obj).AllHeldObjects());
				}
				else if (obj is ObjectList) {
					foreach (DHObject o in (ObjectList)obj) {
						all.Add (o);
						all.AddRange (o.AllHeldObjects());
					}
				}
			}
			return all;
		}

		public List<DHObject> AllWornObjects() {
			List<DHObject> all = new List<DHObject> ();
			if (this.Wearing == null)
				return all;
			foreach (string placename in Wearing.Keys) {
				var obj = Wearing [placename];
				// Worn objects are not searched for their own held or worn objects, giving one
				// entry per key.
				all.Add ((DHObject)(object)obj);
			}
			return all;
		}

	}
}
