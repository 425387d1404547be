/*
 * Converts the object to and from plist dictionaries and connects it to the objects it holds or
 * wears. Plist writes the current fields, values, holding and Wearing into a new dictionary under
 * resource-string keys. InitWithPlist reads such a dictionary back, lays the saved values over a
 * template's startValues when a template id is present, and points held_by on each held or worn
 * object at this object. initHeldObjects looks up held names in the room, attaches each with
 * HoldOn and places it inside its fetcher's rectangle. TotalWeight adds this object's weight to
 * the weights of everything it holds, recursively.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using ExtensionMethods;
using Markers;
using BoxingTypes;
using Collections2;
using Hosting;
using Identifiers;
using Rendering.Points;
using Hitboxes;
using App.Options;
using Utilities;
using Resources;
using DictionaryTypes;
using AttributeValues;

namespace BriroVia
{
	internal partial class DHObject : ValueBoxer
	{
		/// <summary>
		/// For each fetcher key in the held-lists dictionary taken from values, finds every named
		/// object in Room and records who held it first, in which fetcher, and at what centre.
		/// </summary>
		public void initHeldObjects()
		{
			if (name.Equals (ResourceDecoder.ReadResourceString(31782)))
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(40610) + name);
			PlistDictionary heldLists = values.ObjectForKey (ResourceDecoder.ReadResourceString(40644)) as PlistDictionary;
			if (heldLists != null) {
				using (IEnumerator<string> enumerator = ((IEnumerable<string>)heldLists.Keys).GetEnumerator ()) {
					while (enumerator.MoveNext()) {
						string fetcher = enumerator.Current;
						object entry = heldLists.ObjectForKey (fetcher);
						ObjectList obs;
						// A single Identifier is wrapped in a one-element list so that both shapes
						// go through the same loop.
						if (entry is Identifier)
							obs = new ObjectList (new ValueBoxer[]{ (Identifier)entry });
						else obs = (ObjectList)entry;
						foreach (Identifier heldId in obs) {
							// Names that are not found in the room are skipped.
							DHObject heldObject = (DHObject)Room.FindObjectByName (heldId.ToString());
							if (heldObject != null) {
								heldObject._initHeldByUid = Uuid.Copy();
								heldObject._initHeldWhere = fetcher.Copy ();
								HoldOn (heldObject, fetcher);
								heldObject.UpdateImage(heldObject.CurrentImageFile ());
								RectShape rect = GetRectForFetcher (fetcher, false);
								// For one fetcher key the object rests on the rectangle's bottom
								// edge: x is the rect's mid x and y is min y plus half the height,
								// so min y 100 and height 40 give y 120. For other keys the object
								// is centred in the rect, but only if the rect exists and has
								// positive width; otherwise Center is left as it was.
								if (fetcher.IsEqualToString(ResourceDecoder.ReadResourceString(39808))) {
									heldObject.Center = new CCPoint (CGRect.GetMidX (rect.GetRect()), CGRect.GetMinY (rect.GetRect()) + heldObject.Height / 2);
								} else if (rect != null && rect.GetRect().size.Width > 0.0f) {
									heldObject.Center = new CCPoint(CGRect.GetMidX (rect.GetRect()), CGRect.GetMidY (rect.GetRect()));
								}
								// This runs after any repositioning, so it stores the final placed
								// centre.
								heldObject._initHeldPos = heldObject.center;
							}
						}
					}
				}
				// When this object's flag is set, each held object without the other flag gets it
				// set to 1 in both values and startValues, so the setting also becomes part of its
				// starting state.
				if (Bool (ResourceDecoder.ReadResourceString(5126))) {
					foreach (DHObject dh in (AllHeldObjects ())) {
						if (!dh.Bool (ResourceDecoder.ReadResourceString(5866))) {
							dh.values [ResourceDecoder.ReadResourceString(5866)] = new AttributeValue (1);
							dh.startValues [ResourceDecoder.ReadResourceString(5866)] = new AttributeValue (1);
						}
					}
				}
			}
		}




		/// <summary>
		/// Returns false when there is no types dictionary; otherwise returns the stored entry for
		/// the key as a bool.
		/// </summary>
		public bool IsType(string ctype) {
			if (types == null)
				return false;
			return types.ObjectForKey (ctype).BoolValue();
		}

		public void StoreState() {
			DeviceReport.StoreObjectState (this);
		}

		/// <summary>
		/// Current dirty keys are merged into DirtyValuesSave before the live set is cleared, so
		/// they are not lost.
		/// </summary>
		public void ClearState() {
			LastStateDictionary = null;
            DirtyValuesSave.UnionWith(DirtyValues);
			DirtyValues.Clear ();
		}

		/// <summary>
		/// values, holding and Wearing go into the result as the same objects, while scalars are
		/// boxed. startValues is written only when the flag or one of two types holds; otherwise
		/// that entry is null.
		/// </summary>
		public PlistDictionary Plist() {
			PlistDictionary ret = new PlistDictionary ();
			GetOriginalRoom ();
			// Width and height are recorded with NumberValue only when the width is greater than
			// 1.
			if (Width > 1.0f) {
				NumberValue (ResourceDecoder.ReadResourceString(5224), (double)width);
				NumberValue (ResourceDecoder.ReadResourceString(5306), (double)height);
			}
			PlistDictionary sv = null;
			if (BoolValue (ResourceDecoder.ReadResourceString(5866)) || IsType (ResourceDecoder.ReadResourceString(5042))) {
				sv = startValues;
			} else {
				if (IsType (ResourceDecoder.ReadResourceString(27664))) {
					sv = startValues;
				}
			}

			if (holding != null) {
				ret [ResourceDecoder.ReadResourceString(40692)] = holding;
			}
			ret [ResourceDecoder.ReadResourceString(40120)] = values;
			ret [ResourceDecoder.ReadResourceString(40298)] = BoxBool(open);
			ret [ResourceDecoder.ReadResourceString(40126)] = BoxString(position_state);
			ret [ResourceDecoder.ReadResourceString(12600)] = BoxString(state);
			ret [ResourceDecoder.ReadResourceString(40238)] = BoxBool(moving);
			ret [ResourceDecoder.ReadResourceString(40246)] = BoxBool(overFetcher);
			ret [ResourceDecoder.ReadResourceString(40678)] = BoxInt(ObjectSyncVal);
			ret [ResourceDecoder.ReadResourceString(40662)] = new PointData(originalCenter);
			ret [ResourceDecoder.ReadResourceString(5178)] = BoxFloat(Depth2);
			ret [ResourceDecoder.ReadResourceString(13882)] = new PointData( center);
			ret [ResourceDecoder.ReadResourceString(39930)] = BoxString(Uuid);
			if(Wearing != null)
				ret [ResourceDecoder.ReadResourceString(40698)] = Wearing;
			ret [ResourceDecoder.ReadResourceString(40670)] = BoxInt(originalRoomId);
			ret [ResourceDecoder.ReadResourceString(40262)] = BoxFloat(vector_y);
			ret [ResourceDecoder.ReadResourceString(40254)] = BoxFloat(vector_x);
			ret [ResourceDecoder.ReadResourceString(40684)] = sv;
			ret [ResourceDecoder.ReadResourceString(40134)] = BoxString(drop_position_state);
			return ret;
		}

		void EncodeWithCoder (HostContext encoder)
		{
		}

		/// <summary>
		/// Reads two entries as floats for x and y; the dictionary must contain both keys.
		/// </summary>
		public static CCPoint LoadPoint(PlistDictionary d) {
			return new CCPoint (d [ResourceDecoder.ReadResourceString(5294)].FloatValue(), d [ResourceDecoder.ReadResourceString(5300)].FloatValue());
		}
		/// <summary>
		/// This is the inverse of Plist. ObjectId is read before DeviceReport.IndexObject is
		/// called, and Uuid is set after that call and before CompleteInit.
		/// </summary>
		public void InitWithPlist(	PlistDictionary p) {
			values = (PlistDictionary)DeviceReport.FromPlistObject(p.ObjectForKey(ResourceDecoder.ReadResourceString(40704)));
			int templateId = values [ResourceDecoder.ReadResourceString(39850)].IntValue();
			// With a positive template id, the template's startValues are deep-copied and the
			// saved values are added over them, so saved keys win and missing keys come from the
			// template.
			if (templateId > 0) {
				DHObject template = DeviceReport.GetObjectAt (templateId);
				PlistDictionary param = values.MutableDeepCopy ();
				values = template.startValues.MutableDeepCopy ();
				values.AddEntriesFromDictionary (param);
			}
			if (!(p.ObjectForKey (ResourceDecoder.ReadResourceString(40684)) is EmptyMarker))
				startValues = (PlistDictionary)DeviceReport.FromPlistObject(p.ObjectForKey (ResourceDecoder.ReadResourceString(40710)));
			else
				startValues = null;
			// When no start values were saved, they default to a deep copy of the loaded values.
			if (startValues == null) {
				startValues = values.MutableDeepCopy ();
			}
			Position_state = p.ObjectForKey (ResourceDecoder.ReadResourceString(40126)).ToString ();
			State = p.ObjectForKey (ResourceDecoder.ReadResourceString(12600)).ToString ();
			UpdateImage (CurrentImageFile ());
			ObjectSyncVal = p [ResourceDecoder.ReadResourceString(40678)].IntValue();
			ObjectId = p.ObjectForKey (ResourceDecoder.ReadResourceString(5230)).IntValue();
			DeviceReport.IndexObject (this);
			Uuid = p.ObjectForKey (ResourceDecoder.ReadResourceString(39930)).ToString ();
			CompleteInit ();
			Wearing = (PlistDictionary)DeviceReport.FromPlistObject(p.ObjectForKey (ResourceDecoder.ReadResourceString(40698)));
			holding = (PlistDictionary)DeviceReport.FromPlistObject(p.ObjectForKey (ResourceDecoder.ReadResourceString(40692)));

			if (holding != null) {
				using (IEnumerator<string> enumerator = ((IEnumerable<string> )holding.Keys).GetEnumerator ()) {
					while (enumerator.MoveNext()) {
						string key = enumerator.Current;
						object held = holding.ObjectForKey (key);
						// A holding entry is either a single object or a list; held_by is set on
						// every object in either case.
						if (held is DHObject) {
							((DHObject)held).held_by = this;
						} else {
							foreach (DHObject heldObject in (ObjectList)held)
								heldObject.held_by = this;
						}
					}
				}
			}

			if (Wearing != null) {
				using (IEnumerator<string> enumerator = ((IEnumerable<string> )Wearing.Keys).GetEnumerator ()) {
					while (enumerator.MoveNext()) {
						string key = enumerator.Current;
						DHObject wear = (DHObject)Wearing.ObjectForKey (key);
						wear.held_by = this;
					}
				}
			}

			// Center, originalCenter and Depth are restored only when this flag is false, and each
			// point is loaded only if it is present.
			if (!p.ObjectForKey (ResourceDecoder.ReadResourceString(40736)).BoolValue()) {
				if (p.ObjectForKey (ResourceDecoder.ReadResourceString(13882)).ValueOrNull() != null) 
					Center = LoadPoint (p [ResourceDecoder.ReadResourceString(13882)] as PlistDictionary);
				if (p.ObjectForKey (ResourceDecoder.ReadResourceString(40662)).ValueOrNull() != null)
					originalCenter = LoadPoint (p [ResourceDecoder.ReadResourceString(40662)] as PlistDictionary);
				Depth = p.ObjectForKey (ResourceDecoder.ReadResourceString(5178)).FloatValue();
			}
			Open = p.ObjectForKey (ResourceDecoder.ReadResourceString(40298)).BoolValue();
			originalRoomId = p.ObjectForKey (ResourceDecoder.ReadResourceString(40670)).IntValue();
		}
		/// <summary>
		/// The object's own weight counts as zero while it or its holder is moving, but the weights
		/// of held objects are still added. Otherwise the stored weight is used, or
		/// width*height/5000 when that is 0: 100 by 50 gives 1.
		/// </summary>
		public float TotalWeight() {
			float w = 0.0f;
			float ret = 0.0f;


			if (moving) {
			} else {
				if (held_by.Moving) {
				} else {
					w = (float)NumberValue(ResourceDecoder.ReadResourceString(22922)); 
					if (w == 0) {
						w = (width*height)/5000;
					}
					// For this type the weight is scaled by a percentage value, so 60 leaves 60%.
					if (IsType (ResourceDecoder.ReadResourceString(16964))) {
						w = w * (float)NumberValue(ResourceDecoder.ReadResourceString(13790)) / 100;
					}
					// When State is longer than five characters and its first five match the
					// resource string, the rest is parsed as an integer n and the weight is
					// multiplied by (4-n)/4. n=2 halves it, and n=4 is treated as 3.5, which
					// leaves one eighth instead of zero. int.Parse throws if the rest is not an
					// integer.
					if (State.Length > 5) {
						if (State.Substring (0, 5).IsEqualToString(ResourceDecoder.ReadResourceString(22938))) {

							float add = int.Parse (State.Substring (5));
							if (add == 4)
								add = 3.5f;
							w *= (4 - add) / 4;
						}
					}
				}
			}
			ret += w;
			foreach (DHObject held in AllHeldObjects()) {
				ret += held.TotalWeight ();
			}
			return ret;
		}


	}
}
