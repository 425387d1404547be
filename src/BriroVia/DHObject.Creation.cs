/*
 * Builds an object from a property-list dictionary and keeps its rectangle shapes in step with its
 * named position state. The constructor merges inherited start values from a parent object (when
 * the parent id is positive), the given dictionary and an optional nested dictionary. It snapshots
 * the result as start values, registers the object, then applies stored position and state strings
 * through their setters before CompleteInit and an optional Wear. Setting Position_state records
 * prior state, stores a copy and signals an update. Once parts exists, it also rebuilds rectangles
 * from coordinates in the matching sub-dictionary of values, or in values itself.
 */
using App.Options;
using Engine;
using Hitboxes;
using Resources;
using Markers;
using AttributeValues;
using static ExtensionMethods.MyExtensions;

namespace BriroVia
{
    partial class DHObject : BoxingTypes.ValueBoxer
    {
        public string Position_state
        {
            get
            {
                return position_state;
            }
            set
            {
                // Null is normalised to an empty string, so the equality check and the dictionary
                // lookup below get a non-null key.
                if (value == null)
                {
                    value = "";
                }

                // Assigning the current value returns here, skipping StoreState and Updated, so
                // repeated assignments record nothing and signal no change.
                if (IsEqualToString(position_state, value))
                {
                    return;
                }

                // StoreState runs before the field changes, so it sees the previous position
                // state.
                StoreState();

                position_state = Copy(value);
                Updated();

                // With parts null, the new value is still stored and signalled, but no shapes are
                // rebuilt.
                if (parts == null)
                {
                    return;
                }

                // The position state names an entry in values; if that entry is missing or not a
                // dictionary, the cast gives null and the top-level values dictionary is read
                // instead.
                DictionaryTypes.PlistDictionary pos = values.ObjectForKey(position_state) as DictionaryTypes.PlistDictionary;

                if (pos == null)
                {
                    pos = values;
                }

                // Each block is gated only on its x key holding an AttributeValue; the paired y
                // key is read without a check. The shape is a 2×2 rectangle centred on the point,
                // e.g. x=100, y=50 gives origin (99,49).
                if (pos.ObjectForKey(ResourceDecoder.ReadResourceString(39656)) is AttributeValue)
                {
                    parts[ResourceDecoder.ReadResourceString(11360)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39656))) - 1, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39670))) - 1, 2, 2));
                }

                if (pos.ObjectForKey(ResourceDecoder.ReadResourceString(39684)) is AttributeValue)
                {
                    parts[ResourceDecoder.ReadResourceString(11380)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39684))) - 1, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39700))) - 1, 2, 2));
                }

                // Three 30×30 rectangles are placed from one point; with x=100, y=50 their origins
                // are (85,35), (83,70) and (85,90).
                if (pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716)) is AttributeValue)
                {
                    parts[ResourceDecoder.ReadResourceString(17668)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) - 15, 30, 30));
                    parts[ResourceDecoder.ReadResourceString(39740)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 17, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) + 20, 30, 30));
                    parts[ResourceDecoder.ReadResourceString(13802)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) + 40, 30, 30));

                    // These PersonType checks are separate ifs that only move the second and third
                    // shapes, e.g. the first match puts them at y+28 and y+55; a later match
                    // overwrites an earlier one.
                    if (IsEqualToString(PersonType, ResourceDecoder.ReadResourceString(13390)))
                    {
                        parts[ResourceDecoder.ReadResourceString(39740)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 13, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) + 28, 30, 30));
                        parts[ResourceDecoder.ReadResourceString(13802)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) + 55, 30, 30));
                    }

                    if (IsEqualToString(PersonType, ResourceDecoder.ReadResourceString(13400)))
                    {
                        parts[ResourceDecoder.ReadResourceString(13802)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) + 50, 30, 30));
                    }

                    if (IsEqualToString(PersonType, ResourceDecoder.ReadResourceString(24648)))
                    {
                        parts[ResourceDecoder.ReadResourceString(13802)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) + 50, 30, 30));
                    }

                    if (IsEqualToString(PersonType, ResourceDecoder.ReadResourceString(24634)))
                    {
                        parts[ResourceDecoder.ReadResourceString(13802)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39716))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39728))) + 47, 30, 30));
                    }
                }

                // A point in pos replaces this shape outright, centred 30×30. Otherwise a point in
                // top-level values keeps the existing shape's X origin and takes only the new y
                // minus 15.
                if (pos.ObjectForKey(ResourceDecoder.ReadResourceString(39758)) is AttributeValue)
                {
                    parts[ResourceDecoder.ReadResourceString(13802)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39758))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39772))) - 15, 30, 30));
                }
                else if (values[ResourceDecoder.ReadResourceString(39758)] is AttributeValue)
                {
                    parts[ResourceDecoder.ReadResourceString(13802)] = new RectShape(CGRect.Make(parts[ResourceDecoder.ReadResourceString(13802)].GetRect().origin.X, FloatValue(values.ObjectForKey(ResourceDecoder.ReadResourceString(39772))) - 15, 30, 30));
                }

                if (pos.ObjectForKey(ResourceDecoder.ReadResourceString(39786)) is AttributeValue)
                {
                    // Here x is centred (minus 15) but y is not offset, so the 30×70 rectangle's
                    // top edge sits at the stored y.
                    parts[ResourceDecoder.ReadResourceString(39808)] = new RectShape(CGRect.Make(FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39786))) - 15, FloatValue(pos.ObjectForKey(ResourceDecoder.ReadResourceString(39828))), 30, 70));
                }
            }


        }

        /// <summary>
        /// Unlike Position_state, this setter has no null or equality check: every assignment calls
        /// StoreState and then ObjectActions.ActivateObject.
        /// </summary>
        public string Drop_position_state
        {
            get
            {
                return drop_position_state;
            }
            set
            {
                StoreState();

                drop_position_state = Copy(value);

                ObjectActions.ActivateObject(this);
            }
        }

        /// <summary>
        /// Assigning true calls Destroy; assigning false does nothing, so the flag cannot be
        /// cleared through this property.
        /// </summary>
        public bool Destroyed
        {
            get
            {
                return _destroyed;
            }
            set
            {
                if (value)
                {
                    Destroy();
                }
            }
        }

        /// <summary>
        /// ObjectSyncVal and PersonType are read-only views over hitCounter and hitLabel outside
        /// this class.
        /// </summary>
        public int ObjectSyncVal
        {
            get
            {
                return hitCounter;
            }
            private set
            {
                hitCounter = value;
            }
        }

        public string PersonType
        {
            get
            {
                return hitLabel;
            }
            private set
            {
                hitLabel = value;
            }
        }

        /// <summary>
        /// Leaves every field at its default; no registration or values setup happens.
        /// </summary>
        public DHObject()
        {

        }

        public DHObject(DictionaryTypes.PlistDictionary dict, Vehicles.Room2 parent)
        {
            // The flag stays true for the whole constructor and is cleared only when it finishes
            // without throwing.
            initialisingFlag = true;

            holding = new DictionaryTypes.PlistDictionary();

            //Checking if object has Parent Object Id i.e. it is derived from parent Object
            int po = IntValue(dict[ResourceDecoder.ReadResourceString(39850)]);
            // With a positive parent id, values start as a deep copy of that parent's startValues,
            // and entries from dict then override them; deep copies keep the parent's dictionary
            // unshared.
            if (po > 0)
            {
                //Copying the values from parent Object
                DHObject parentObject = DeviceReport.GetObjectAt(po);
                values = parentObject.startValues.MutableDeepCopy();
                // Copying the mutable dictionary from dict to values
                values.AddEntriesFromDictionary(dict.MutableDeepCopy());
            }
            else
            {


                values = dict.MutableDeepCopy();
            }

            ObjectId = IntValue(dict[ResourceDecoder.ReadResourceString(5230)]);
            // A positive ObjectId is indexed as given; zero or negative ids go through
            // RegisterNewObject instead.
            if (ObjectId > 0)
            {
                DeviceReport.IndexObject(this);
            }
            else
            {
                DeviceReport.RegisterNewObject(this);
            }

            // The nested dictionary is merged after dict unless the entry is an EmptyMarker, so
            // its entries win on duplicate keys.
            if (!(dict[ResourceDecoder.ReadResourceString(39870)] is EmptyMarker))
            {
                values.AddEntriesFromDictionary((DictionaryTypes.PlistDictionary)dict[ResourceDecoder.ReadResourceString(39870)]);
            }

            // The snapshot is taken after all merges but before the setters run; this is what
            // derived objects copy as their base.
            startValues = values.MutableDeepCopy();

            newObject = true;
            Room = parent;
            moving = false;
            // Fields are reset directly, not through setters, so StoreState and Updated are not
            // triggered here.
            state = "";
            position_state = "";
            held_by = null;

            // Two position keys are tried in order; if both are present the second assignment
            // wins. Each goes through the setter, so shapes are rebuilt when parts is already set.
            if (StringValue(ResourceDecoder.ReadResourceString(39888)) != null)
            {
                Position_state = StringValue(ResourceDecoder.ReadResourceString(39888));
            }

            if (StringValue(ResourceDecoder.ReadResourceString(39908)) != null)
            {
                Position_state = StringValue(ResourceDecoder.ReadResourceString(39908));
            }

            if (StringValue(ResourceDecoder.ReadResourceString(28902)) != null)
            {
                State = StringValue(ResourceDecoder.ReadResourceString(28902));
            }

            if (StringValue(ResourceDecoder.ReadResourceString(39930)) != null)
            {
                Uuid = Copy(StringValue(ResourceDecoder.ReadResourceString(39930)));
            }

            // CompleteInit runs after state, position and Uuid are applied and before any object
            // is worn.
            CompleteInit();

            //Getting wear object to wear
            if (StringValue(ResourceDecoder.ReadResourceString(39942)) != null)
            {
                var c = DeviceReport.GetObjectsByName()[StringValue(ResourceDecoder.ReadResourceString(39942))];
                if (c != null)
                {
                    // If the named object is already held, a copy is worn, so the held instance
                    // itself is not passed to Wear.
                    if (c.IsHeld)
                    {
                        c = c.Copy();
                    }
                    Wear(c);
                }
            }

            initialisingFlag = false;
        }



    }
}
