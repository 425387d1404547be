/*
 * Static interaction handlers, each of which receives the acting view and usually a target view,
 * changes object state, position, layering or holding, and returns whether the interaction was
 * accepted. Paired "_stop" handlers take a single view and undo what their start handler set, such
 * as a layer index or a boolean flag. Property keys and type names come from ResourceDecoder
 * lookups, and related objects are found by name in DeviceReport's object cache. Placement
 * handlers convert points between views' coordinate spaces before deciding, and only then
 * re-parent objects with Hold or HoldOn.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using App.Options;
using DictionaryTypes;
using TimeStamps;

namespace BriroVia
{
    partial class Interactions
    {
        /// <summary>
        /// The person does not sit on the surface itself but on another cached object whose name is
        /// stored on the surface. If that object has no seats dictionary, any person may sit.
        /// Otherwise the entry for the person's type decides.
        /// </summary>
        public static bool Sit_in_ride(ObjectView person, ObjectView surface) {
            ObjectView op = person.RoomView.FindViewForObject(DeviceReport.GetCachedObject(surface.Object.String(ResourceDecoder.ReadResourceString(31464))));
            bool canSit = true;
            PlistDictionary seats = (PlistDictionary)op.Object.ObjectValue(ResourceDecoder.ReadResourceString(31476));
            if (seats != null) {
                canSit = seats.ObjectForKey(person.Object.PersonType).BoolValue();
            }
            if (!canSit) {
                return false;
            }
            person.Sit(op);
            return true;
        }

        /// <summary>
        /// Hold attaches the pump at a named position, then the pump's centre is reset to (0, 0).
        /// Insert_pump does the same with a different position key.
        /// </summary>
        public static bool Return_pump(ObjectView pump, ObjectView holder) {
            holder.Hold(pump, ResourceDecoder.ReadResourceString(31496));
            pump.Object.Center = new CCPoint(0, 0);
            return true;
        }

        public static bool Insert_pump(ObjectView pump, ObjectView tank)
        {
            tank.Hold(pump, ResourceDecoder.ReadResourceString(31522));
            pump.Object.Center = new CCPoint(0, 0);
            return true;
        }

        public static bool Put_on_car_seat(ObjectView file, ObjectView bed) {
            bed.Hold(file, ResourceDecoder.ReadResourceString(15104));
            return true;
        }

        /// <summary>
        /// The drop sound plays for every object. Only an object with the matching name also gets
        /// its position state changed and its image refreshed.
        /// </summary>
        public static bool Place_mop(ObjectView xobject, ObjectView subject) {
            xobject.PlayDropSound();
            if (xobject.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(27472))) {
                xobject.Object.Position_state = ResourceDecoder.ReadResourceString(25774);
                xobject.UpdateImage();
            }
            return true;
        }

        /// <summary>
        /// Scans the subviews of a named view in the fountain's room and keeps the last
        /// ParticleEmitter found. The interaction fails if there is none or it has stopped.
        /// Otherwise the person is layered one index below the fountain until
        /// Drinking_fountain_z_stop resets it.
        /// </summary>
        public static bool Drinking_fountain_z(ObjectView person, ObjectView fountain) {
            ParticleEmitter emitter = null;
            CCRawList<SceneNode>.Enumerator holders = fountain.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(31544)).GetSubviewList().GetEnumerator();
            try {
                while (holders.MoveNext()) {
                    if (holders.Current is ParticleEmitter) {
                        emitter = (ParticleEmitter)holders.Current; }
                }
            } finally {
                holders.Dispose(); }
            // Casting to object makes this a plain reference check that bypasses any overloaded ==
            // operator.
            if ((object)emitter == null || emitter.Stopped()) {
                return false; }
            person.layoutController.SetLayerIndex(fountain.layoutController.GetLayerIndex() - 1);
            return true; }

        public static bool Drinking_fountain_z_stop(ObjectView xobject) {
            xobject.layoutController.SetLayerIndex(200000);
            return true; }

        /// <summary>
        /// Each call lowers two numeric values by 0.5 and snaps anything below 1 to 0. For example,
        /// 3 becomes 2.5, while 1.4 becomes 0.9 and is then set to 0. It also raises a flag that
        /// Hairdryer_stop clears.
        /// </summary>
        public static bool Hairdryer(ObjectView person, ObjectView dryer) {
            float x = person.Object.Value(ResourceDecoder.ReadResourceString(14758));
            x -= 0.5f;
            if (x < 1) {
                x = 0;
            }
            person.Object.ValueValue(ResourceDecoder.ReadResourceString(14758), x);
            float y = person.Object.Value(ResourceDecoder.ReadResourceString(25946));
            y -= 0.5f;
            if (y < 1) {
                y = 0;
            }
            person.Object.ValueValue(ResourceDecoder.ReadResourceString(25946), y);
            person.Object.BoolValue(ResourceDecoder.ReadResourceString(31576), true);
            return true;
        }

        public static bool Hairdryer_stop(ObjectView Object) {
            // The flag is cleared on the object this view is interacting with, not on the view
            // passed in.
            Object.InteractingWith.Object.BoolValue(ResourceDecoder.ReadResourceString(31576), false);
            return true;
        }

        public static bool Snuff_candle(ObjectView candle, ObjectView dryer) {
            // Clears the same boolean on the candle and on the object it has at a named slot.
            candle.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
            candle.Object.GetObjectOn(ResourceDecoder.ReadResourceString(12176)).BoolValue(ResourceDecoder.ReadResourceString(12150), false);
            return true;
        }

        public static bool Trampoline_bounce(ObjectView Object, ObjectView trampoline) {
            // Gives a vertical velocity to every other movable object that is at rest, no deeper
            // than the trampoline's depth plus height, and horizontally inside its display rect.
            // The left edge may touch the trampoline's edge, but the right edge must be strictly
            // inside.
            CCRawList<SceneNode>.Enumerator enumerator = Object.RoomView.GetSubviewList().GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    ObjectView ob = (ObjectView)enumerator.Current;
                    if (ob != Object
                        && ob.Object.Movable
                        && ob.Object.Depth <= trampoline.Object.Depth + trampoline.Object.Height
                        && ob.Object.Vector_y == 0
                        && CGRect.GetMinX(ob.GetDisplayRect()) >= CGRect.GetMinX(trampoline.GetDisplayRect())
                        && CGRect.GetMaxX(ob.GetDisplayRect()) < CGRect.GetMaxX(trampoline.GetDisplayRect())) {
                        // The bouncer's vertical speed is scaled by 180 over the object's height
                        // and falls off linearly with horizontal distance, reaching zero at 600
                        // apart. For example, a speed of -10, a height of 90 and a gap of 300 give
                        // -10*180/90*(1-0.5) = -10.
                        ob.Object.Vector_y = Object.Object.Vector_y * 180 / ob.Object.Height * (1 - Math.Abs(ob.Object.Center.X - Object.Object.Center.X) / 600);
                    }
                }
            } finally {
                enumerator.Dispose(); }
            return true; }

        /// <summary>
        /// These car handlers accept unconditionally and change nothing.
        /// </summary>
        public static bool Car_junction(ObjectView car, ObjectView road) {
            return true; }

        public static bool Car_junction_stop(ObjectView car) {
            return true; }

        public static bool Car_road(ObjectView car, ObjectView road) {
            return true; }

        public static bool Car_road_stop(ObjectView car) {
            return true; }

        public static bool Return_mask_test(DHObject Object, DHObject subject) {
            // The loop body returns on its first pass, so this is true exactly when Object is of
            // the named type.
            while (Object.IsType(ResourceDecoder.ReadResourceString(31592))) {
                return true; }
            return false; }

        public static bool Return_mask(ObjectView syringe, ObjectView box) {
            // The syringe is moved 10 units above the box and one depth unit below the box's
            // depth. Its layer is its depth times 200, so a box depth of 4 gives depth 3 and layer
            // 600.
            syringe.Object.Position_state = ResourceDecoder.ReadResourceString(5942);
            syringe.UpdateImage();
            syringe.Object.Center = new CCPoint(box.GetLogicalPosition().X, box.GetLogicalPosition().Y + 10);
            syringe.Object.Depth = box.Object.Depth - 1;
            syringe.layoutController.SetLayerIndex((int)(syringe.Object.Depth * 200));
            // Objects wider than 50 are scaled to width 50 and made half transparent. For example,
            // width 80 gives a scale of 0.625.
            if (syringe.Object.Width > 50)
            {
                float scale = 50 / syringe.Object.Width;
                syringe.ApplyUniformScale(scale);
                syringe.SetOpacityValue(0.5f);
            }
            box.PlaySound();
            ((CCNode)syringe).ScheduleOnce(syringe.Destroy, 0.25f);
            return true; }

        public static bool Put_in_mall_lift(ObjectView thing, ObjectView box) {
            // Two related cached objects are named by a prefix stored on the box plus fixed
            // suffixes. This one gates the interaction by room and by a string field.
            DHObject zMap = DeviceReport.GetCachedObject(box.Object.String(ResourceDecoder.ReadResourceString(31622)) + ResourceDecoder.ReadResourceString(31642));
            if (thing.Object.Room != zMap.Room
                || zMap.String(ResourceDecoder.ReadResourceString(31658)).IsEqualToString(ResourceDecoder.ReadResourceString(31672))) {
                thing.Object.Depth = 590;
                System.Console.WriteLine(ResourceDecoder.ReadResourceString(31688));
                return false;
            }
            // Takes the thing's position raised by half its display height and expresses it in the
            // box's coordinates. That point must lie inside the box's content rect.
            CCPoint point = box.ConvertPointTo(
                new CCPoint(thing.GetLogicalPosition().X, thing.GetLogicalPosition().Y + thing.GetDisplayRect().Size.Height / 2),
                thing.GetParentNode());
            if (!CGRect.ContainsPoint(box.GetContentRect(), point)) {
                return false; }
            DHObject lift = DeviceReport.GetCachedObject(box.Object.String(ResourceDecoder.ReadResourceString(31622)) + ResourceDecoder.ReadResourceString(31722));
            box.RoomView.FindViewForObject(lift).Hold(thing, ResourceDecoder.ReadResourceString(5700));
            // The timestamp, three seconds after now in UTC, is stored on the object holding the
            // lift, not on the lift itself.
            lift.Held_by.ObjectValue(ResourceDecoder.ReadResourceString(31738), new TimeStamp(DateTime.UtcNow.AddSeconds(3)));
            return true; }

        public static bool Pizzapie_subview_check(ObjectView pizza, CCPoint pv) {
            // The tap point is ignored. Only a pizza held by an object of the named type claims
            // the subview hit, and Null_subview_check never does.
            if (pizza.Object.IsHeld && pizza.Object.Held_by.IsType(ResourceDecoder.ReadResourceString(26824))) {
                return true; }
            return false; }

        public static bool Null_subview_check(ObjectView obj, CCPoint pv) {
            return false; }

        /// <summary>
        /// Animated things are rejected unless they carry a flag, or unless they are thin and the
        /// surface allows thin things.
        /// </summary>
        public static bool Surface(ObjectView thing, ObjectView surface) {
            bool thin = thing.Object.IsType(ResourceDecoder.ReadResourceString(5042));
            if (thing.Object.Animator_method != null && !thing.Object.Bool(ResourceDecoder.ReadResourceString(8178))) {
                if (!thin || !surface.Object.Bool(ResourceDecoder.ReadResourceString(5766))) {
                    return false; }
            }
            // These give the thing's left edge, right edge and top centre in surface coordinates.
            // A thing may overhang either side by up to 50 before it is rejected.
            CCPoint point = surface.ConvertPointTo(new CCPoint(0, 0), thing);
            CCPoint width = surface.ConvertPointTo(new CCPoint(thing.Object.Width, 0), thing);
            if (point.X < -50) {
                return false; }
            if (width.X > surface.Object.Width + 50) {
                return false; }
            int mall = (int) surface.Object.Value(ResourceDecoder.ReadResourceString(13440));
            int lift = (int)surface.Object.Value(ResourceDecoder.ReadResourceString(31758));
            CCPoint height = surface.ConvertPointTo(new CCPoint(thing.Object.Width / 2, thing.Object.Height), thing);
            // For thin things, mall acts as a height limit: their top must stay below it.
            if (thin && height.Y >= mall) {
                return false; }
            surface.Hold(thing, ResourceDecoder.ReadResourceString(5700));
            thing.Object.Position_state = "";
            thing.UpdateImage();
            if (!thin) {
                // For non-thin things, a top below lift is placed at a random height from lift
                // upward, bounded by the remainder modulo the same value as mall. A top at or
                // above lift+mall is clamped so the top sits at lift+mall, and a top in between
                // keeps its height. For example, with lift 20 and mall 30, a thing 40 high whose
                // top is at 70 gets centre y = -20+50 = 30.
                if (height.Y < lift) {
                    thing.Object.Center = new CCPoint(thing.Object.Center.X, -thing.Object.Height / 2 + lift + Utilities.PlatformHelper.NextRandom() % (int) surface.Object.Value(ResourceDecoder.ReadResourceString(13440)));
                } else if (height.Y >= lift + mall) {
                    thing.Object.Center = new CCPoint(thing.Object.Center.X, -thing.Object.Height / 2 + lift + mall);
                } else {
                    thing.Object.Center = new CCPoint(thing.Object.Center.X, height.Y - thing.Object.Height / 2);
                }
            }
            // Small overhangs are pulled back so the thing's edge lines up with the surface's
            // edge.
            if (point.X < 0) {
                thing.Object.Center = new CCPoint(thing.Object.Width / 2, thing.Object.Center.Y);
            }
            if (width.X > surface.Object.Width) {
                thing.Object.Center = new CCPoint(surface.Object.Width - thing.Object.Width / 2, thing.Object.Center.Y);
            }
            // A per-thing vertical offset is applied last, after clamping.
            thing.Object.Center = new CCPoint(thing.Object.Center.X, thing.Object.Center.Y + thing.Object.Value(ResourceDecoder.ReadResourceString(5072)));
            thing.UpdatePosition();
            thing.PlayDropSound();
            Holders.Surface(surface);
            return true; }

        public static bool Sausage_in_bun(ObjectView bun, ObjectView sausage) {
            DHObject hotdog_map = null;
            ObjectView hotdog = null;

            // Both bun and sausage must have an empty state, and the bun must not be in the
            // excluded position state.
            if (!bun.Object.State.IsEqualToString("")) {
                return false; }

            if (bun.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(19320))) {
                return false; }

            if (!sausage.Object.State.IsEqualToString("")) {
                return false; }

            // The sausage must land in a square centred on the bun. The square is 20 by 20, or 10
            // by 10 while the sausage is still moving.
            int half = 10;
            if (sausage.Object.Moving) {
                half = 5; }
            if (!CGRect.ContainsPoint(
                    CGRect.Make(bun.Object.Width / 2 - half, bun.Object.Height / 2 - half, half + half, half + half),
                    bun.ConvertPointTo(sausage.GetLogicalPosition(), sausage.GetParentNode())))
            {
                return false; }
            sausage.Destroy();

            // The hotdog is a copy of a cached template, added to the bun's level and given a new
            // view.
            hotdog_map = DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(31782)).Copy();
            bun.RoomView.Level.AddObject(hotdog_map);
            hotdog = new ObjectView(hotdog_map);

            // Position, depth, layer, movement, room and holder are read before bun.Destroy so the
            // hotdog can take the bun's place afterwards.
            CCPoint center = bun.GetLogicalPosition();
            ObjectView holder = null;
            string position = null;
            float z = bun.Object.Depth;
            float printOut = bun.layoutController.GetLayerIndex();

            var moving = bun.Object.Moving;
            var room = bun.RoomView;
            if (bun.Object.Held) {
                holder = (ObjectView) bun.GetParentNode();
                position = bun.Object.Held_by.WhereHolding(bun.Object);
            }
            bun.Destroy();
            // A held bun's holder receives the hotdog at the same hold position. Otherwise the
            // hotdog goes straight into the room.
            if (holder != null) {
                holder.Object.HoldOn(hotdog.Object, position);
                holder.AddSubview(hotdog);
            } else {
                room.AddView(hotdog);
            }

            hotdog.SetLogicalPosition(center);
            hotdog.Object.Center = center;
            hotdog_map.Depth = z;
            hotdog.layoutController.SetLayerIndex((int)printOut);
            // A bun that was still moving has its replacement put down at minimum z 0.
            if (moving) {
                hotdog.PutDownAtMinZ(0);
            }
            return true;
        }

        public static bool Mustard_on_hotdog(ObjectView hotdog, ObjectView bottle) {
            // A bottle still held by someone does nothing. A free bottle is tipped to -110
            // degrees.
            if (bottle.Object.Held) {
                return false; }
            bottle.SetRotationDegrees(-110);
            int squiggleCounter = (int)hotdog.Object.Value(ResourceDecoder.ReadResourceString(31798));
            // A value keyed by the bottle's name marks that this bottle has already added a
            // squiggle. Each differently named bottle therefore raises the counter once, for
            // example from 1 to 2, and only when the bottle sits more than 5 units right of the
            // hotdog's origin.
            if (hotdog.ConvertPointTo(new CCPoint(0, 0), bottle).X > 5 && hotdog.Object.Value(bottle.Object.Name) == 0) {
                squiggleCounter++;
                hotdog.Object.ValueValue(bottle.Object.Name, squiggleCounter);
                hotdog.Object.ValueValue(ResourceDecoder.ReadResourceString(31798), squiggleCounter);
                bottle.PlaySound();
            }
            return true; }

        public static bool Ketchup_on_fries(ObjectView fries, ObjectView bottle) {
            if (bottle.Object.Held) {
                return false; }
            if (fries.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(27256))) {
                return false;
            }
            bottle.SetRotationDegrees(-110);
            // The suffix is appended only once. Fries that already contain it accept the
            // interaction without changes.
            if (fries.Object.State.Contains(ResourceDecoder.ReadResourceString(27026))) {
                return true; }
            CCPoint width = fries.ConvertPointTo(new CCPoint(0, 0), bottle);
            // The bottle counts as over the fries only when it is more than 5 units right of and
            // less than 25 units above their origin.
            if (width.X > 5 && width.Y < 25) {
                fries.Object.State = fries.Object.State + ResourceDecoder.ReadResourceString(27026);
                fries.UpdateImage();
                bottle.PlaySound();
            }
            return true;
        }
    }
}
