using CocosSharp;

using System;
using System.Collections.Generic;
using ExtensionMethods;
using Resources;
using Engine;
using Assets;
using Actions;
using Hitboxes;
using DictionaryTypes;
using Collections2;
using Vehicles;
using MovingVectors;
using BoxingTypes;

namespace BriroVia
{
    /// <summary>
    /// The class from which all the objects in the environment derive.
    /// </summary>
    partial class DHObject : ValueBoxer
    {
        ///<summary>
        ///The containing room of the object.
        ///</summary>
        protected Room2 _room;
        /// <summary>
        /// The setter also records the level of the first room assigned in originalRoomId; later
        /// room changes do not alter that record.
        /// </summary>
        public Room2 Room
        {
            get
            {
                return _room;
            }
            set
            {
                _room = value;
                // An originalRoomId of 0 means nothing has been recorded yet. A room whose Level
                // is 0 therefore leaves it unrecorded, and the next non-null room assigned will
                // set it. Assigning null never records anything.
                if(originalRoomId == 0 && value!=null)
                {
                    originalRoomId = value.Level;
                }
            }
        }
        protected int originalRoomX;

        protected int originalRoomY;

		/// <summary>
		/// Whether the object can be moved around in a room or not.
		/// </summary>
		protected bool movable;

        /// <summary>
        /// Whether the object can have an item placed on it or not.
        /// </summary>
        protected bool surface;

        /// <summary>
        /// Whether the object can be stacked up to the limit it has (common for clothes)
        /// </summary>
        protected bool stackable;
        protected bool holdable;



        /// <summary>
        /// Denotes if an object has been changed since the game was last saved.
        /// </summary>
        public bool changed = false;

        /// <summary>
        /// Used for doors: signifies that this object should act like a door
        /// </summary>
        public bool door = false;

		/// <summary>
		/// Denotes whether an object (usually a door) is open or not.
		/// </summary>
		public bool open = false;

        /// <summary>
        /// The changeable values of the object.
        /// </summary>
        protected PlistDictionary values;

        /// <summary>
        /// The starting values of the object.
        /// </summary>
        protected PlistDictionary startValues;
        public PlistDictionary GetStartValues()
        {
            // Callers get the result of Copy rather than the startValues dictionary itself.
            return startValues.Copy();
        }

        /// <summary>
        /// The name of the object
        /// </summary>
        protected string name;

        /// <summary>
        /// The type(s) of the object
        /// </summary>
        protected PlistDictionary types;

        /// <summary>
        /// The name of the sound file thats played when the object is clicked
        /// </summary>
        protected string soundFile;

        /// <summary>
        /// The list of interactions that the object can perform on another
        /// </summary>
        protected List<SpriteConfig> interactions;

        /// <summary>
        /// The animation name of the current state of the object
        /// </summary>
		public string animation_name;

		/// <summary>
		/// The filename of the current shown image of the object.
		/// </summary>
		protected string imageFile;

        /// <summary>
        /// The key is read from resources on every access, and the result is whatever StringValue
        /// holds for that key at that moment.
        /// </summary>
        public string Animator_method => StringValue(ResourceDecoder.ReadResourceString(11402));

        /// <summary>
        /// The vector_x of the object
        /// This is used when updating its position.
        /// </summary>
        protected float vector_x;
        /// <summary>
        /// the vector_y of the object
        /// This is used when updating its position.
        /// </summary>
        protected float vector_y;
        /// <summary>
        /// The position (squared) of the object.
        /// This is used when updating its position.
        /// </summary>
        protected float vector_squared;
        /// <summary>
        /// The z-coordinate of the object.
        /// </summary>
        protected float Depth2;
        /// <summary>
        /// The theta of the object
        /// This is used when updating its position.
        /// </summary>
        protected float theta;
        /// <summary>
        /// Time that object was last modified.
        /// </summary>
        protected DateTime? MPCtime;

        /// <summary>
        /// The rect of the object
        /// </summary>
        protected CGRect rect;

        /// <summary>
        /// The center of the object
        /// </summary>
        protected CCPoint center;

        /// <summary>
        /// The ground position of the object
        /// This is used when updating its position.
        /// </summary>
        protected float ground_position;

        /// <summary>
        /// The center of the object as it was first created
        /// </summary>
        protected CCPoint originalCenter;

        /// <summary>
        /// Trail of past positions.
        /// </summary>
        protected List<ObjectList> positionTrail;

        /// <summary>
        /// A flag denoting whether the object has reached the target point on the trail.
        /// </summary>
        protected bool positionTrailFlag;
        /// <summary>
        /// The amount of speed to apply when returning to the trail.
        /// </summary>
        protected double positionTrailSpeed;
        /// <summary>
        /// The vector by which an object is moved to get to a trail point.
        /// </summary>
        protected MovingVector positionTrailVector;
        /// <summary>
        /// The width of the object (its horizontal size as displayed)
        /// </summary>
        protected float width;

        /// <summary>
        /// The height of the object (its vertical size as displayed)
        /// </summary>
        protected float height;

        /// <summary>
        /// A dictionary denoting what the object is holding
        /// </summary>
        protected PlistDictionary holding;

        public PlistDictionary LastStateDictionary
        {
            get { return lastStateValues; }
            private set
            {
                lastStateValues = value;
            }
        }
        PlistDictionary lastStateValues;

        /// <summary>
        /// The current state of the object.
        /// Note that this is NOT the value.
        /// </summary>
        string state;

        string position_state;

        string drop_position_state;

        /// <summary>
        /// A HashSet containing all the keys which have been altered since the object was first set up.
        /// </summary>
        public HashSet<string> DirtyValues { get; private set; }

        /// <summary>
        /// A HashSet containing all the keys which have been altered at some point.
        /// </summary>
        public HashSet<string> DirtyValuesSave { get; private set; }

        /// <summary>
        /// Denotes if an object has not yet been included in a save file.
        /// </summary>
        public bool newObject
        {
            get { return newObjectFlag; }
            set
            {
                newObjectFlag = value;
            }
        }
        bool newObjectFlag;

        /// <summary>
        /// Holds a reference to the image representing this object.
        /// </summary>
        public TextureSprite Image
        {
            get { return imageValue; }
            private set
            {
                imageValue = value;
            }
        }
        TextureSprite imageValue;



        /// <summary>
        /// Denotes whether an object can be moved (IE it is not on a wall such as wallHanging1)
        /// </summary>
        public bool Movable { get { return movable; } }

        /// <summary>
        /// Denotes if this object can accept items on it or not.
        /// </summary>
        public bool Surface { get { return surface; } }

        /// <summary>
        /// Denotes if this object can be stacked up to the limit it has (common for clothes)
        /// </summary>
        public bool Stackable { get { return stackable; } }

        /// <summary>
        /// Denotes whether an object is being moved by the user
        /// </summary>
        public bool Moving
        {
            get { return moving; }
            set
            {
                // An unchanged value returns before StoreState, so toggling to the same value
                // stores no state.
                if (moving == value) return;
                // State is stored before moving changes, so the stored state keeps the earlier
                // value.
                StoreState();
                moving = value;
            }
        }

        /// <summary>
        /// Denotes the object that holds this object, if any.
        /// </summary>
        public DHObject held_by
        {
            get { return heldByObject; }
            set
            {
                heldByObject = value;
            }
        }
        DHObject heldByObject;

        /// <summary>
        /// Denotes the object that holds this object, if any.
        /// </summary>
        public DHObject Held_by
        {
            get
            {
                // Held_by and held_by share heldByObject, so setting either one changes both.
                return held_by;
            }
            set
            {
                held_by = value;
            }
        }

        /// <summary>
        /// Denotes whether an object (usually a door) is open or not.
        /// </summary>
        public bool Open
        {
            get
            {
                return open;
            }
            set
            {
                // An unchanged value returns early, so neither StoreState nor ActivateObject runs.
                if (open == value)
                    return;
                StoreState();
                open = value;


                // Activation runs only after the new value is set, so code reached from it sees
                // the object as already open or closed.
                ObjectActions.ActivateObject(this);
            }
        }

        /// <summary>
        /// The bounding rect of the object
        /// </summary>
        public CGRect Rect { get { return rect; } }

        public float Depth {
            get {
                // While held, the depth comes from the outermost holder, not from this object's
                // own Depth2, so everything in a held chain draws at the depth of the top of that
                // chain.
                DHObject topmost = held_by;
                if (topmost == null)
                    return Depth2;
                // This walk assumes the held_by chain ends at an object with no holder; a chain
                // that loops back on itself would keep this loop running forever.
                while(topmost.held_by != null)
                {
                    topmost = topmost.held_by;
                }
                // A number value of 0 under this resource key counts as unset and falls back to
                // the holder's Depth2, so a stored depth of exactly 0 cannot be chosen this way.
                return topmost.NumberValue(ResourceDecoder.ReadResourceString(39622)) == 0 ? topmost.Depth2 : (float)topmost.NumberValue(ResourceDecoder.ReadResourceString(39622));
            }
            // The setter always writes Depth2, but while the object is held the getter ignores it,
            // so the new value only shows once the object has no holder.
            set { Depth2 = value; }
        }
        public float HitPriority
        {
            get
            {
                if (held_by == null)
                    return hitPriority;
                // The bonus is one more than the number of holders: held by A alone gives
                // hitPriority + 2, and held by A which is held by B gives hitPriority + 3. An
                // unheld object gets no bonus, so a held object always ranks at least 2 above its
                // base value.
                int depth = 1;
                DHObject b = held_by;
                while (b != null)
                {
                    b = b.held_by;
                    depth++;
                }
                return hitPriority + depth;
            }
            set
            {
                // Only the base value is stored; the holder bonus is added on each read.
                hitPriority = value;
            }
        }
        float hitPriority;
        /// <summary>
        /// Denotes whether an object should be hidden (not drawn)
        /// </summary>
        public bool Hidden
        {
            get
            {
                return hiddenFlag;
            }
            set
            {
                hiddenFlag = value;
            }
        }
        bool hiddenFlag;
        /// <summary>
        /// The object that this object is on.
        /// </summary>
        public DHObject OnSurface
        {
            get { return onSurfaceObject; }
            set
            {
                onSurfaceObject = value;
            }
        }
        DHObject onSurfaceObject;

        /// <summary>
        /// The maximum (lowest) y value of this object
        /// </summary>
        public float BottomY
        {
            get { return bottomYValue; }
            private set
            {
                bottomYValue = value;
            }
        }
        float bottomYValue;

        /// <summary>
        /// The minimum (highest) y value of this object
        /// </summary>
        public float TopY
        {
            get { return topYValue; }
            private set
            {
                topYValue = value;
            }
        }
        float topYValue;

        /// <summary>
        /// The file name of the sound that plays when this object is clicked.
        /// </summary>
        public string SoundFile { get { return soundFile; } }

        /// <summary>
        /// The name of the image that fully represents this object.
        /// </summary>
        public string ImageFile { get { return imageFile; } }

        /// <summary>
        /// The center (x,y) of this object
        /// </summary>
        public CCPoint Center
        {
            get
            {
                return center;
            }
            set
            {
                // An equal point returns before StoreState and ActivateObject, so a move to the
                // same spot stores nothing and activates nothing.
                if (value.Equals(center))
                    return;
                // StoreState runs before center changes so that the stored state holds the
                // previous position.
                StoreState();
                center = value;

                // The rect is rebuilt from the current width and height with the center in its
                // middle: center (100, 50), width 20 and height 10 give origin (90, 45) and size
                // 20 x 10. A change to width or height alone does not rebuild it; only assigning a
                // different center does.
                rect = CGRect.Make(center.X - width / 2, center.Y - height / 2, width, height);

                // BottomY is the rect's maximum Y and TopY its minimum; for the example above
                // these are 55 and 45.
                BottomY = CGRect.GetMaxY(rect);

                TopY = CGRect.GetMinY(rect);

                ObjectActions.ActivateObject(this);
            }
        }

        /// <summary>
        /// The width of this object (horizontal size as displayed).
        /// </summary>
        public float Width { get { return width; } }

        /// <summary>
        /// The height of this object (vertical size as displayed).
        /// </summary>
        public float Height { get { return height; } }

        /// <summary>
        /// The name of this object.
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// The UID of this object.
        /// </summary>
        public string Uid { get { return uidValue; } private set { uidValue = value; } }
        string uidValue;

        /// <summary>
        /// The list of interactions this object can perform.
        /// </summary>
        public List<SpriteConfig> Interactions { get { return interactions; } }

        /// <summary>
        /// Denotes whether or not this object can be held by hands.
        /// </summary>
        public bool Holdable { get { return holdable; } }

        /// <summary>
        /// Gets what this object is currently holding.
        /// </summary>
        public PlistDictionary Holding { get { return holding; } }

        /// <summary>
        /// Denotes whether this object is a hat.
        /// </summary>
        public bool Hat
        {
            get { return hatFlag; }
            private set
            {
                hatFlag = value;
            }
        }
        bool hatFlag;

        /// <summary>
        /// Denotes whether this object is a pair of glasses.
        /// </summary>
        public bool Glasses
        {
            get { return glassesFlag; }
            private set
            {
                glassesFlag = value;
            }
        }
        bool glassesFlag;

        /// <summary>
        /// A dictionary of "parts" this object has.
        /// </summary>
        protected IDictionary<string, RectShape> parts;

        /// <summary>
        /// The default "parts" of this object.
        /// </summary>
        protected IDictionary<string, RectShape> defaultparts;

        /// <summary>
        /// Denotes whether an object is being moved by the user
        /// </summary>
        protected bool moving;


        /// <summary>
        /// Denotes whether or not this object is over a fetcher
        /// </summary>
        public bool OverFetcher { get { return overFetcher; } set
                {
                    // Unlike the other setters there is no equality check, so every assignment
                    // stores state and activates the object, even when the value does not change.
                    StoreState();
                    overFetcher = value;
                    if (IsType(ResourceDecoder.ReadResourceString(10766)))
                    {
                        // Only objects of the type named by the resource string above pass the
                        // flag on, to whatever GetObjectOn returns for this key. That object's own
                        // setter runs, so the change can spread further down in turn; a null
                        // result stops it.
                        DHObject p = GetObjectOn(ResourceDecoder.ReadResourceString(10790));
                        if (p != null)
                            p.OverFetcher = value;
                    }
                    ObjectActions.ActivateObject(this);
                } }

        /// <summary>
        /// Denotes whether or not this object is over a fetcher (used only by the fetchers)
        /// </summary>
        protected bool overFetcher;

        /// <summary>
        /// Whether or not the object has completed its initialisation.
        /// </summary>
        protected bool initialisingFlag;

        /// <summary>
        /// Gets/Sets this object's x-direction vector (Movement speed)
        /// </summary>
        public float Vector_x { get { return vector_x; } set { vector_x = value; } }
        /// <summary>
        /// Gets/Sets this object's y-direction vector (Movement speed)
        /// </summary>
        public float Vector_y { get { return vector_y; } set { vector_y = value; } }

        /// <summary>
        /// Gets/sets the rotation that this object should be drawn at.
        /// </summary>
        public float Rotation { get { return rotationValue; } set { rotationValue = value; } }
        float rotationValue;
        /// <summary>
        /// The squared length of the movement vector.
        /// </summary>
        public float Vector_squared
        {
            // This is always computed from the current vector components; for example (3, 4) gives
            // 25.
            get { return (vector_x * vector_x) + (vector_y * vector_y); }
            set
            {
                vector_squared = value;
            }
        }

        /// <summary>
        /// The hat or glasses that the fetcher is currently using
        /// </summary>
        public PlistDictionary Wearing {
            get { return wearingItems; }
            private set {
                wearingItems = value;
            }
        }
        PlistDictionary wearingItems;

        /// <summary>
        /// A flag indicating that a player object should update the displayed hat/glasses next Update.
        /// </summary>
        public bool NeedsFetcherUpdate
        {
            get { return needsFetcherUpdateFlag; }
            set {
                needsFetcherUpdateFlag = value;
            }
        }
        bool needsFetcherUpdateFlag;

        /// <summary>
        /// The current state of the object.
        /// </summary>
        public string State
        {
            get { return state; }
            set
            {
                // Equal strings return early, so setting the same state neither stores state nor
                // activates the object.
                if (MyExtensions.IsEqualToString(value, State))
                    return;
                StoreState();
                state = MyExtensions.Copy(value);
                // Activation follows the assignment, so it sees the new state.
                ObjectActions.ActivateObject(this);
            }
        }

        bool _destroyed;

        int hitCounter;

        string hitLabel;

        /// <summary>
        /// Unique random identifier.
        /// </summary>
        public int Tempid;
        /// <summary>
        /// The original ID of the object.
        /// </summary>
        public int ObjectId;
        /// <summary>
        /// ID of the first object this object was a clone of.
        /// </summary>
        public int Copyofid;

        /// <summary>
        /// UID of the person who is holding the object at scene load.
        /// </summary>
        protected string _initHeldByUid;
        /// <summary>
        /// Where on the person who is holding the object at scene load.
        /// </summary>
        protected string _initHeldWhere;
        /// <summary>
        /// X,Y position of where the object should be loaded into the world at.
        /// </summary>
        protected CCPoint _initHeldPos;

        /// <summary>
        /// A static object used for locking.
        /// </summary>
        private static object debugdoodah = new object();

        /// <summary>
        /// a uuid for identifying an object
        /// </summary>
        string uuidText;
        /// <summary>
        /// Stays 0 until a room with a non-zero Level is assigned through Room.
        /// </summary>
        private int originalRoomId;

        public string Uuid
        {
            get
            {
                return uuidText;
            }
            set
            {
                uuidText = value;
            }
        }

        /// <summary>
        /// Contains temporary values.
        /// </summary>
        protected Dictionary<string, object> tempvalues;
    }
}
