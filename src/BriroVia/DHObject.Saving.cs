/*
 * Moves an object's saved state in both directions through plist dictionaries. DiffLoad places the
 * object in a room or on a holder, fills its values and optional display fields from a dictionary,
 * and then marks it dirty. DiffSave builds the reverse dictionary from the current fields. The two
 * methods share DirtyValuesSave: DiffLoad adds the keys it loaded, and DiffSave merges DirtyValues
 * into it and writes every key it holds. A "nil" Identifier carries a null value across a save and
 * load, and the holder's id or temp id decides which placement key is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using CocosSharp;
using ExtensionMethods;
using App.Options;
using BoxingTypes;
using DictionaryTypes;
using AttributeValues;
using Identifiers;

namespace BriroVia
{
    internal partial class DHObject : ValueBoxer
    {
        public void DiffLoad(PlistDictionary d)
        {
            // Loading always makes the object visible again, whatever Hidden was before.
            Hidden = false;
            Tempid = d["temp_oid"].IntValue();
            // Only one placement branch runs: a positive room_id wins over wearing_id, which wins
            // over the key read through ResourceDecoder. If none is positive, the object is not
            // attached anywhere.
            if (d["room_id"].IntValue() > 0)
            {
                DeviceReport.GetEntry(d["room_id"].IntValue()).AddObject(this);
            }
            else if (d["wearing_id"].IntValue() > 0)
            {
                DHObject HeldBy = DeviceReport.GetObjectAt(d["wearing_id"].IntValue());
                // If the holder id does not resolve to an object, the object is silently left
                // unattached.
                if (HeldBy != null)
                {
                    // When holding_id is present the holder holds the object at that named slot;
                    // otherwise the holder wears it.
                    if (d["holding_id"].AsString() != null)
                    {
                        HeldBy.HoldOn(this, d["holding_id"].ToString());
                    }
                    else
                    {
                        HeldBy.Wear(this);
                    }
                }
            }
            else if (d[Resources.ResourceDecoder.ReadResourceString(40108)].IntValue() > 0)
            {
                // This branch reads the key that DiffSave writes, with the holder's Tempid, when
                // the holder has no positive ObjectId.
                DHObject HeldBy = DeviceReport.GetObjectAt(d[Resources.ResourceDecoder.ReadResourceString(40108)].IntValue());
                if (HeldBy != null)
                {
                    if (d["holding_id"].AsString() != null)
                    {
                        HeldBy.HoldOn(this, d["holding_id"].ToString());
                    }
                    else
                    {
                        HeldBy.Wear(this);
                    }
                }
            }
            // if value contains keys, create object values for each
            if (d.ContainsKey("values"))
            {
                foreach (string k in ((object)d["values"] as PlistDictionary).Keys)
                {
                    values[k] = (ValueBoxer)DeviceReport.FromPlistObject(((object)d["values"] as PlistDictionary)[k]);
                    ValueBoxer v = values[k];
                    // A "nil" Identifier is the marker DiffSave writes for a null value, so the
                    // key is dropped instead of stored.
                    if (v is Identifier && v.ToString().IsEqualToString("nil"))
                    {
                        values.Remove(k);
                    }
                }
            }
            // Each optional field is overwritten only when its key is present; otherwise the
            // current value stays.
            if (d.ContainsKey("z"))
            {
                Depth2 = d["z"].FloatValue();
            }
            if (d.ContainsKey("state"))
            {
                State = d["state"].ToString();
            }
            if (d.ContainsKey("position_state"))
            {
                Position_state = d["position_state"].ToString();
            }
            // Called after State and Position_state from d have been assigned.
            UpdateImage(CurrentImageFile());
            if (d.ContainsKey("drop_position_state"))
            {
                Drop_position_state = d["drop_position_state"].ToString();
            }
            if (d.ContainsKey("open"))
            {
                // Only the presence of the key matters, and its absence never clears Open;
                // DiffSave writes "open" only when it is true.
                Open = true;
            }
            if (d.ContainsKey("center_x"))
            {
                // center_y is read whenever center_x exists, because DiffSave writes the two
                // together.
                Center = new CCPoint(d["center_x"].FloatValue(), d["center_y"].FloatValue());
            }
            if (d.ContainsKey("object_sync_val"))
            {
                ObjectSyncVal = d["object_sync_val"].IntValue();
            }
            DeviceReport.MarkDirty(this, true);
            if (d.ContainsKey("values"))
            {
                // Loaded value keys join DirtyValuesSave, so the next DiffSave writes them out
                // again.
                DirtyValuesSave.UnionWith(((object)d["values"] as PlistDictionary).Keys);
            }
        }// Diffload

        private void SetUuid(string uid)
        {
            // An id starting with '=' is only logged, and Uuid stays unchanged.
            if (uid[0] == '=')
            {
                System.Console.WriteLine("ERROR: Object UUID should not start with =");
            }
            else
            {
                // The object is unregistered before its Uuid changes.
                DeviceReport.UnregisterObject(this);
                Uuid = uid.Copy();
                DeviceReport.DoNothing(this);
            }
        }

        public PlistDictionary DiffSave()
        {
            // DirtyValuesSave is not cleared here, so keys build up across saves.
            DirtyValuesSave.UnionWith(DirtyValues);
            PlistDictionary o = new PlistDictionary();

            // A nonzero ObjectId wins, and temp_oid is written only while the object has none.
            if (ObjectId != 0)
            {
                o["oid"] = ValueBoxer.FromInt(ObjectId);
            }
            else
            {
                o["temp_oid"] = ValueBoxer.FromInt(Tempid);
            }

            // Copy over only Dirty values to be saved
            PlistDictionary b = new PlistDictionary();
            foreach (string k in DirtyValuesSave)
            {
                b[k] = (ValueBoxer)DeviceReport.Plist(values[k]);
                if (b[k] == null)
                {
                    // A null plist becomes "nil"; for example, values["x"] == null saves b["x"] =
                    // "nil", which DiffLoad then removes.
                    b[k] = ValueBoxer.FromValue("nil");
                }
            }
            if (b.Count > 0)
            {
                // "values" is left out when there are no dirty keys.
                o["values"] = ValueBoxer.FromValue(b);
            }
            // The center is written only when it has moved from originalCenter.
            if (!center.Equals(originalCenter))
            {
                o["center_x"] = ValueBoxer.FromFloat(center.X);
                o["center_y"] = ValueBoxer.FromFloat(center.Y);
            }
            // z and object_sync_val are written on every save.
            o["z"] = new AttributeValue(Depth2);
            if (Held)
            {
                o["holding_id"] = new Identifier(held_by.WhereHolding(this));
                if (o["holding_id"] == null && values.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(27664)) == null)
                {
                    // A console message is written when both lookups come back null.
                    System.Console.WriteLine(Resources.ResourceDecoder.ReadResourceString(40202));
                }
                // A holder with a positive ObjectId is written as wearing_id; otherwise its Tempid
                // goes under the key that DiffLoad's third branch reads.
                if (held_by.ObjectId > 0)
                {
                    o["wearing_id"] = ValueBoxer.FromInt(held_by.ObjectId);
                }
                else
                {
                    o[Resources.ResourceDecoder.ReadResourceString(40108)] = ValueBoxer.FromInt(held_by.Tempid);
                }
            }
            else
            {
                // Objects that are not held are placed by their Room's Level.
                o["room_id"] = new AttributeValue(Room.Level);
            }
            if (state != null)
            {
                o["state"] = ValueBoxer.FromValue(state);
            }
            if (position_state != null)
            {
                o["position_state"] = ValueBoxer.FromValue(position_state);
            }
            if (open)
            {
                o["open"] = new AttributeValue(true);
            }
            if (!drop_position_state.IsEqualToString(""))
            {
                // drop_position_state is written as an Identifier, unless it is empty.
                o["drop_position_state"] = new Identifier(drop_position_state);
            }
            o["object_sync_val"] = new AttributeValue(ObjectSyncVal);
            return o;
        }
    }
}
