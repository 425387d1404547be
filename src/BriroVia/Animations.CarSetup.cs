/*
 * Sets up a car object in the scene and updates it each time these methods are called. Car_init
 * lays out the car's named parts, moves several of them under one chosen part, caches them as temp
 * objects on the car, and can swap two pairs of them. Fuel_intake keeps a Box2D mouse joint
 * pulling a body toward a tank, and removes it once that body moves or drifts away. MPC_carXX
 * loops a room sound and ramps its volume. The methods share values stored on car.Object under
 * resource-string keys, and the same sound key is used in Car_init, which sets the volume to zero,
 * and in MPC_carXX, which ramps it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using App.Playback;
using Collections2;
using Markers;

namespace BriroVia
{
    partial class Animations
    {
        public static void Car_init(ObjectView car)
        {
            // Holds the last direct subview whose name matches at 45. Parts matched later are
            // reparented under it, and if no subview matches they keep their current parent.
            ObjectView view = null;

            // The reset runs only while nothing is cached under this key. The key is filled at 69,
            // so once a call has found that part, later calls skip this block.
            if (car.Object.TempObject(ResourceDecoder.ReadResourceString(14804)) == null)
            {
                // An EmptyMarker means no list is stored yet, so a new ObjectList is created and
                // written back under the same key. Otherwise the existing list is emptied in
                // place.
                object joints = car.Object.ObjectValue(ResourceDecoder.ReadResourceString(14818));
                if (joints is EmptyMarker)
                {
                    joints = new ObjectList(51);
                    car.Object.ObjectValue(ResourceDecoder.ReadResourceString(14818), joints);
                }
                else
                {
                    (joints as ObjectList).Clear();
                }

                // When the car's center Y is above 500, a value is set to 1 and the car's uniform
                // scale goes back to 1.
                if (car.Object.Center.Y > 500f)
                {
                    car.Object.ValueValue(ResourceDecoder.ReadResourceString(8224), 1d);
                    car.ApplyUniformScale(1f);
                }
            }

            // Runs on every call, even when the block above was skipped.
            car.RoomView.GetSound(ResourceDecoder.ReadResourceString(12706), true).Volume = 0f;

            foreach (ObjectView part in car.GetSubviewList())
            {
                if (part != null && part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14830)))
                {
                    // Centered horizontally on the car and raised 10 above half its own height.
                    // For example, a car 600 wide and a part 80 high give the point (300, 50).
                    part.Object.Center = new CCPoint(car.Object.Width / 2f, part.Object.Height / 2f + 10f);
                    view = part;
                    part.SetLogicalPosition(part.Object.Center);
                    part.SetTouchSwallowed(true);
                }
            }

            // The loop runs over a snapshot of the descendants, so reparenting parts with
            // AddSubview inside the loop does not change the set being iterated.
            foreach (SceneNode iview in new List<SceneNode>(car.CollectDescendants()))
            {
                // Each ObjectView is checked against the names in a fixed order. The first match
                // handles it and continues, so a part is handled at most once.
                if (iview is ObjectView)
                {
                    ObjectView part = iview as ObjectView;

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14850)))
                    {
                        // The same steps repeat for the next six names: set the center, then, if
                        // view exists, reparent under it and lower Y by 10 using the position read
                        // back after AddSubview. Here (275, 195) becomes (275, 185) when view
                        // exists.
                        part.Object.Center = new CCPoint(275, 195);
                        part.SetLogicalPosition(part.Object.Center);
                        if (view != null)
                        {
                            view.AddSubview(part);
                            part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X, part.GetLogicalPosition().Y - 10));
                        }
                        // The key checked at 21, read back as body at 214.
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(14804), part);
                        part.ApplyUniformScale(0.9f);
                        part.layoutController.SetLayerIndex(190);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14874)))
                    {
                        part.Object.Center = new CCPoint(140, 200);
                        part.SetLogicalPosition(part.Object.Center);
                        if (view != null)
                        {
                            view.AddSubview(part);
                            part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X, part.GetLogicalPosition().Y - 10));
                        }
                        // Read back as exhaust1 at 215. The next two cached parts are read back as
                        // exhaust2 and exhaust3.
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(14898), part);
                        part.ApplyUniformScale(0.9f);
                        part.layoutController.SetLayerIndex(190);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14912)))
                    {
                        part.Object.Center = new CCPoint(315, 165);
                        part.SetLogicalPosition(part.Object.Center);
                        if (view != null)
                        {
                            view.AddSubview(part);
                            part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X, part.GetLogicalPosition().Y - 10));
                        }
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(14936), part);
                        part.ApplyUniformScale(0.8f);
                        part.layoutController.SetLayerIndex(170);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14950)))
                    {
                        part.Object.Center = new CCPoint(185, 160);
                        part.SetLogicalPosition(part.Object.Center);
                        if (view != null)
                        {
                            view.AddSubview(part);
                            part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X, part.GetLogicalPosition().Y - 10));
                        }
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(14974), part);
                        part.ApplyUniformScale(0.8f);
                        part.layoutController.SetLayerIndex(170);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14988)))
                    {
                        part.Object.Center = new CCPoint(170, 160);
                        part.SetLogicalPosition(part.Object.Center);
                        if (view != null)
                        {
                            view.AddSubview(part);
                            part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X, part.GetLogicalPosition().Y - 10));
                        }
                        // This part and the next are read back as met1 and met2 at 218 and 219.
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(15018), part);
                        part.ApplyUniformScale(0.85f);
                        part.layoutController.SetLayerIndex(180);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15038)))
                    {
                        part.Object.Center = new CCPoint(170, 160);
                        part.SetLogicalPosition(part.Object.Center);
                        if (view != null)
                        {
                            view.AddSubview(part);
                            part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X, part.GetLogicalPosition().Y - 10));
                        }
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(15066), part);
                        part.ApplyUniformScale(0.85f);
                        part.layoutController.SetLayerIndex(180);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15084)))
                    {
                        part.Object.Center = new CCPoint(170, 100);
                        part.SetLogicalPosition(part.Object.Center);
                        if (view != null)
                        {
                            view.AddSubview(part);
                            part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X, part.GetLogicalPosition().Y - 10));
                        }
                        // Cached, but this method does not read it back.
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(15104), part);
                        part.ApplyUniformScale(0.85f);
                        part.layoutController.SetLayerIndex(181);
                        continue;
                    }

                    // These parts are not reparented. Their layer index of 800000 is far above the
                    // 170 to 190 range used above.
                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15122)))
                    {
                        part.Object.Center = new CCPoint(90, 228);
                        part.SetLogicalPosition(part.Object.Center);
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(15148), part);
                        part.layoutController.SetLayerIndex(800000);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15164)))
                    {
                        part.Object.Center = new CCPoint(481, 227);
                        part.SetLogicalPosition(part.Object.Center);
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(15190), part);
                        part.layoutController.SetLayerIndex(800000);
                        continue;
                    }

                    // Positioned and layered but not cached.
                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15206)))
                    {
                        part.Object.Center = new CCPoint(65, 127);
                        part.SetLogicalPosition(part.Object.Center);
                        part.layoutController.SetLayerIndex(800000);
                        continue;
                    }

                    // Only positioned. Its layer and parent are left unchanged.
                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15228)))
                    {
                        part.Object.Center = new CCPoint(375, 120);
                        part.SetLogicalPosition(part.Object.Center);
                        continue;
                    }

                    if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15248)))
                    {
                        part.Object.Center = new CCPoint(34, 110);
                        part.SetLogicalPosition(part.Object.Center);
                        part.layoutController.SetLayerIndex(800000);
                        car.Object.TempObject(ResourceDecoder.ReadResourceString(15274), part);
                        continue;
                    }
                }
            }

            // The swaps below happen only when this flag is set.
            if (!car.Object.Bool(ResourceDecoder.ReadResourceString(13320)))
            {
                return;
            }

            // Reads back the parts cached in the loop above.
            ObjectView body = car.Object.TempObject(ResourceDecoder.ReadResourceString(14804)) as ObjectView;
            ObjectView exhaust1 = car.Object.TempObject(ResourceDecoder.ReadResourceString(14898)) as ObjectView;
            ObjectView exhaust2 = car.Object.TempObject(ResourceDecoder.ReadResourceString(14936)) as ObjectView;
            ObjectView exhaust3 = car.Object.TempObject(ResourceDecoder.ReadResourceString(14974)) as ObjectView;
            ObjectView met1 = car.Object.TempObject(ResourceDecoder.ReadResourceString(15018)) as ObjectView;
            ObjectView met2 = car.Object.TempObject(ResourceDecoder.ReadResourceString(15066)) as ObjectView;

            // body and exhaust2 exchange position, uniform scale and layer index. Only the X scale
            // is read, so uniform scaling is assumed. With view present, body at (275, 185) with
            // scale 0.9 and layer 190 trades places with exhaust2 at (315, 155) with scale 0.8 and
            // layer 170.
            int order = body.layoutController.GetLayerIndex();
            var ccpoint = body.GetLogicalPosition();
            var scale = body.GetScaleXValue();
            body.SetLogicalPosition(exhaust2.GetLogicalPosition());
            body.ApplyUniformScale(exhaust2.GetScaleXValue());
            body.layoutController.SetLayerIndex(exhaust2.layoutController.GetLayerIndex());

            exhaust2.SetLogicalPosition(ccpoint);
            exhaust2.layoutController.SetLayerIndex(order);
            exhaust2.ApplyUniformScale(scale);

            // The same three-way exchange for exhaust1 and exhaust3.
            order = exhaust1.layoutController.GetLayerIndex();
            ccpoint = exhaust1.GetLogicalPosition();
            scale = exhaust1.GetScaleXValue();
            exhaust1.SetLogicalPosition(exhaust3.GetLogicalPosition());
            exhaust1.layoutController.SetLayerIndex(exhaust3.layoutController.GetLayerIndex());
            exhaust1.ApplyUniformScale(exhaust3.GetScaleXValue());

            exhaust3.SetLogicalPosition(ccpoint);
            exhaust3.layoutController.SetLayerIndex(order);
            exhaust3.ApplyUniformScale(scale);

            // Both parts shift 20 to the left, and Y is kept.
            met1.SetLogicalPosition(new CCPoint(met1.GetLogicalPosition().X - 20f, met1.GetLogicalPosition().Y));
            met2.SetLogicalPosition(new CCPoint(met2.GetLogicalPosition().X - 20f, met2.GetLogicalPosition().Y));
        }

        public static void Fuel_intake(ObjectView tank)
        {
            ObjectView player;

            // An empty string here means no transfer is active. The release at 270 sets it back to
            // null.
            if (tank.Object.String(ResourceDecoder.ReadResourceString(15298)).Length < 1)
            {
                return;
            }

            // The joint is cached on the tank, and its body B carries the dragged view as
            // UserData.
            Box2D.Dynamics.Joints.b2MouseJoint joint = (Box2D.Dynamics.Joints.b2MouseJoint)tank.Object.TempObject(ResourceDecoder.ReadResourceString(15310));
            if (joint == null)
            {
                return;
            }

            player = (ObjectView)joint.GetBodyB().UserData;

            // The dragged view's position is expressed against the tank. Only its squared length
            // is used.
            CCPoint offset = tank.ConvertPointTo(player.GetLogicalPosition(), player.GetParentNode());

            // The joint is released when the view moves by itself or is more than sqrt(1000),
            // about 31.6, away. An offset of (30, 10) gives 1000 and is kept, while (30, 11) gives
            // 1021 and is released.
            if (player.Object.Moving || offset.X * offset.X + offset.Y * offset.Y > 1000f)
            {
                // Destroys the joint, then clears the cached joint, the string and the view's
                // flag, so the next call returns at 251.
                player.B2Body.World.DestroyJoint(joint);
                tank.Object.TempObject(ResourceDecoder.ReadResourceString(15310), null);
                tank.Object.StringValue(ResourceDecoder.ReadResourceString(15298), null);
                player.Object.BoolValue(ResourceDecoder.ReadResourceString(15334), false);
                return;
            }

            CCPoint distance = tank.GetParentNode().ConvertPointBetween(tank.GetLogicalPosition(), tank.RoomView);

            // Converts room-view coordinates by dividing by 90 and flipping Y against the room
            // height. With height 768, the point (450, 318) becomes (5, 5).
            Box2D.Common.b2Vec2 target = new Box2D.Common.b2Vec2(distance.X / 90f, (tank.Object.Room.GetViewHeight() - distance.Y) / 90f);

            // Moves the joint's target so body B keeps being pulled toward the tank's current
            // position on each call.
            joint.SetTarget(target);
        }

        public static void MPC_carXX(ObjectView car)
        {
            AudioPlayer sound = car.RoomView.GetSound(ResourceDecoder.ReadResourceString(12706), true);

            // Position is taken from a value stored on the car on every call. The else branch
            // below overwrites it.
            sound.Position = car.Object.Value(ResourceDecoder.ReadResourceString(15350));
            sound.Looping = true;

            // Starts from the current volume, which Car_init sets to 0.
            float power = sound.Volume;

            if (car.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
            {
                // When the flag is set, the target is Position minus 0.5, and a rise is limited to
                // 0.05 per call while a drop applies at once. With Position 1.2 and volume 0.3,
                // the target 0.7 is capped to 0.35.
                power = sound.Position - 0.5f;
                if (power > sound.Volume)
                {
                    power = sound.Volume + 0.05f;
                }
            }
            else
            {
                // Otherwise the volume falls by 0.01 per call, and Position follows it, offset by
                // 0.5. This uses the value before clamping, so volume 0 gives Position 0.49.
                power -= 0.01f;
                sound.Position = power + 0.5f;
            }

            // Keeps the volume in the range 0 to 1 after either branch.
            power = System.Math.Min(power, 1f);
            power = System.Math.Max(power, 0f);

            sound.Volume = power;
        }
    }
}
