/*
 * Static handlers for schoolyard scene objects, each given an ObjectView: taking a lollipop from a
 * desk and capping how many lollipops exist, placing an object in a locker or a seat, sampling a
 * microphone, adding fountain particle emitters, soaking people who stand in a fountain, and a
 * per-frame bouncing step for a hopscotch marker. Several handlers keep bool flags on the object
 * itself so that later calls stop early. The marker step reads device gravity and the frame delta,
 * moves the marker against a ground line and the room edges, and on landing invokes the hidden
 * scripts of the surface it hits by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Options;
using AnimationPlayback;
using Debris;
using Effects.Drizzle;
using ExtensionMethods;
using Scene;
using Scheduling;

namespace BriroVia
{
    internal partial class Animations
    {
        public static void Take_lollipop(ObjectView item)
        {
            if(item.Object.Held == false)
                return;
            // The explicit cast throws InvalidCastException if the parent node is not an
            // ObjectView; a parent that is not a desk just returns.
            if(((ObjectView)item.GetParentNode()).Object.IsType("Desk") == false)
                return;
            item.Object.StartMoving();
            item.RoomView.GetSound(item.Object.String("Animation sound"), false);
            Init_lollipops((ObjectView)item.GetParentNode());
            // Sorting by the cache's fourth-state key decides which lollipops sit at index 0 and
            // are removed first.
            List<DHObject> lollipops = item.RoomView.Level.FindObjectsByName("Lollipop").OrderBy<DHObject, object>(SortKeyCache.Default.ReadFourthState).ToList();
            // Keeps at most 15: with 18 found, three passes remove the first three. Lollipops
            // without a view are destroyed at once, the rest fade over 0.5 seconds and the view is
            // destroyed in the callback.
            while(lollipops.Count > 15)
            {
                var fade = new FadeOutAndDestroy();
                DHObject destination = lollipops[0];
                fade.View = item.RoomView.FindViewForObject(destination);
                if(fade.View == null)
                    destination.Destroy();
                else
                    SceneNode.RunAnimationWithCallback(0.5, fade.FadeOutAndMarkDestroyed, fade.DestroyView);
                // Only the local list shrinks, so the loop ends even though faded lollipops are
                // destroyed later.
                lollipops.RemoveAt(0);
            }
        }
        public static void Start_in_locker(ObjectView thing)
        {
            ObjectView locker = thing.RoomView.GetViewByName(thing.Object.String("Locker name"));
            if(locker == null)
                return;
            // The flag is set after the first hold, so later calls never hold the item again.
            if(thing.Object.Bool("Locker bug fix"))
                return;
            locker.Hold(thing, "Locker");
            thing.Object.BoolValue("Locker bug fix", true);
        }
        public static void Sit_person(ObjectView seat)
        {
            ObjectView sitter = seat.RoomView?.GetViewByName(seat.Object.String("Sitter name"));
            if(sitter == null)
                return;
            // The first call only sets the flag and re-invokes itself after 0.1 seconds, so
            // seating happens on the second pass and "Seated" then blocks repeats.
            if(sitter.Object.Bool("Sit bug fix") == false)
            {
                sitter.Object.BoolValue("Sit bug fix", true);
                new DelayedInvoker<ObjectView>(Sit_person, seat, 0.1f);
                return;
            }
            if(sitter.Object.Bool("Seated"))
                return;
            sitter.Sit(seat);
            sitter.Object.BoolValue("Seated", true);
        }
        public static void Record_announcement(ObjectView mic)
        {
            var device = DeviceReport.GetInstance();
            // No sample is taken while the device reports it is recording.
            if(device.GetIsRecording())
                return;
            mic.Object.ValueValue("Audio sample", (double)device.GetAmplitude());
            mic.Object.ObjectValue("End time", DateTime.UtcNow);
            // This later write overwrites the previous one, so the stored end time is half a
            // second ahead.
            mic.Object.ObjectValue("End time", DateTime.UtcNow.AddSeconds(0.5d));
            mic.Object.State = "Recording";
            mic.UpdateImage();
        }
        public static void Drinking_fountain_init(ObjectView view)
        {
            var particles = view.GetSubviewList().Where(x => x is ParticleEmitter).Cast<ParticleEmitter>();
            // Returning when any emitter subview exists stops repeated init from stacking
            // emitters.
            if(particles.Count() > 0)
                return;
            var particle = new ParticleEmitter(view.GetContentRect());
            view.AddSubview(particle);
            particle.StartAtParticle(new CocosSharp.CCPoint(1f, view.GetContentRect().Size.Height - 5f),
                typeof(RainDrop), 20, 0.5f, "Flow");
        }
        public static void Nothing(ObjectView view)
        {}
        public static void Reverse(ObjectView view)
        {
            view.ScaleX = -1f;
        }
        public static void Hopscotch_marker(ObjectView objectView)
        {
            var marker = objectView.Object;
            // The physics runs only for a marker that is free: not moving, held or hidden.
            if(marker.Moving || marker.Held || marker.Hidden)
                return;
            // Delta is scaled against 0.02, so a frame delta of 0.04 gives 2 and per-frame factors
            // are raised to that power, e.g. 0.8^2 = 0.64.
            var delta = (float)AnimationPlayer.ComputeFrameDelta() / 0.02f;
            var startLocation = marker.Center;
            DHObject destination = marker.MoveToSurface(marker.Value("Surface depth"));
            var ground = marker.Value("Ground");
            // MoveToSurface is used only to find the surface and ground, so the center is put back
            // before this frame's motion.
            marker.Center = startLocation;
            var deceleration = 0.5f;
            var bounced = false;
            double tilt = DeviceReport.GetInstance().GetGravity();
            // Halved gravity under 0.1 in size is zeroed: 0.15 becomes 0.075 and then 0.
            tilt /= 2;
            if(tilt > 0 && tilt < 0.1)
                tilt = 0;
            else if(tilt < 0 && tilt > -0.1)
                tilt = 0;
            marker.Vector_x += (float)(tilt * delta);
            // Positive Vector_y moves toward the ground, so touching it damps horizontal speed by
            // 0.8^delta.
            if(marker.Center.Y + marker.Vector_y >= ground)
                marker.Vector_x *= (float)Math.Pow(0.8, delta);

            if(marker.Center.Y + marker.Vector_y >= ground && marker.Vector_y > 0)
            {
                // Without a surface it bounces only if the marker is still above ground +
                // Vector_y; otherwise it keeps sinking with 0.9^delta damping.
                if(destination != null || marker.Center.Y + marker.Vector_y < ground + marker.Vector_y * 2)
                {
                    // At delta 1, Vector_y 10 becomes -3 and stays, while 8 becomes -2 and is
                    // zeroed by the next check.
                    marker.Vector_y = -marker.Vector_y * deceleration + 2;
                    if(marker.Vector_y < 3 * delta && marker.Vector_y > -3 * delta)
                        marker.Vector_y = 0;
                    marker.Center = new CocosSharp.CCPoint(marker.Center.X, ground + marker.Vector_y);
                    bounced = true;
                    if(destination != null)
                    {
                        foreach(var script in destination.Interactions)
                        {
                            if(script.GetIsHidden() == false)
                                continue;
                            // The identifier with its first letter capitalised must name a static
                            // Interactions method taking the marker view and the surface view;
                            // when no such method exists the script is skipped.
                            var method = typeof(Interactions).GetMethod(script.GetIdentifier().Substring(0,1).ToUpper() + script.GetIdentifier().Substring(1));
                            if(method == null)
                                continue;
                            object[] parameters = new object[]
                            {
                                objectView, objectView.RoomView.FindViewForObject(destination)
                            };
                            method.Invoke(null, parameters);
                        }
                        // The surface depth is stored so the next frame probes the same surface.
                        marker.ValueValue("Surface depth", destination.Depth);
                    }
                }
                else
                {
                    marker.Vector_y *= (float)Math.Pow(0.9, delta);
                }
            }
            else if(marker.Center.Y >= ground && marker.Vector_y <= 0)
            {
                marker.Vector_y *= (float)Math.Pow(deceleration, delta);
                if(destination != null)
                {
                    marker.Center = new CocosSharp.CCPoint(marker.Center.X, ground);
                    marker.ValueValue("Surface depth", destination.Depth);
                }
            }
            else
            {
                // When airborne, downward speed grows by 1.3^delta each frame, e.g. 1.3 at delta
                // 1.
                marker.Vector_y += (float)Math.Pow(1.3, delta);
            }

            // The room scale factor serves as the right wall; the marker reflects with damping and
            // is placed back inside.
            if(marker.Center.X + marker.Width / 2 >= marker.Room.GetScaleFactor())
            {
                marker.Vector_x = -marker.Vector_x * (float)Math.Pow(deceleration, delta);
                marker.Center = new CocosSharp.CCPoint(marker.Room.GetScaleFactor() - marker.Width / 2 + marker.Vector_x * delta, marker.Center.Y);
                bounced = true;
            }
            // X 20 serves as the left wall.
            if(marker.Center.X < 20)
            {
                marker.Vector_x = -marker.Vector_x * (float)Math.Pow(deceleration, delta);
                marker.Center = new CocosSharp.CCPoint(20 + marker.Vector_x * delta, marker.Center.Y);
                bounced = true;
            }
            if(marker.Center.Y < 0 && marker.Vector_y < 0)
            {
                marker.Vector_y = -marker.Vector_y * (float)Math.Pow(deceleration, delta);
                marker.Center = new CocosSharp.CCPoint(marker.Center.X, marker.Vector_y);
                bounced = true;
            }
            // Past Y 750 the marker is sent back with Vector_y -1.
            if(marker.Center.Y > 750)
            {
                marker.Vector_y = -1;
            }
            if(marker.Vector_x < 0.1 * delta && marker.Vector_x > -0.1 * delta)
            {
                marker.Vector_x = 0;
            }

            marker.Center = new CocosSharp.CCPoint(marker.Center.X + marker.Vector_x * delta, marker.Center.Y + marker.Vector_y * delta);
            objectView.SetLogicalPosition(marker.Center);
            // Layer index is depth times 200, which Fountain_soak divides by 200 to get depth
            // back.
            objectView.layoutController.SetLayerIndex((int)marker.Depth * 200);
            if(bounced)
            {
                // Volume follows the root of Vector_squared over 50, so 625 gives 0.5.
                objectView.PlaySound().Volume = (float)Math.Sqrt(marker.Vector_squared) / 50f;
            }
        }
        public static void Fountain_init(ObjectView view)
        {
            // With no guard here, each call adds another emitter.
            var particle = new ParticleEmitter(view.GetContentRect());
            view.AddSubview(particle);
            particle.SetLogicalPosition(new CocosSharp.CCPoint(view.Object.Width / 2, view.Object.Height / 2));
            particle.StartAtParticle(new CocosSharp.CCPoint(view.Object.Width / 2 - 10, view.Object.Height - 20),
                typeof(DebrisParticle), 350, 5, "Flow");
            particle.Start();
        }
        public static void Fountain_soak(ObjectView shower)
        {
            // Every subview is cast to ObjectView, so any other kind throws InvalidCastException.
            foreach(ObjectView other in shower.RoomView.GetSubviewList())
            {
                if(shower == other)
                    continue;
                var person = other;
                if(person.Object.IsType("Person") == false)
                    continue;
                // People whose layer depth is above the fountain's, or whose bottom-centre point
                // lies outside the fountain's content rect, are skipped.
                if(person.layoutController.GetLayerIndex() / 200 > shower.Object.Depth
                    || !CGRect.ContainsPoint(shower.GetContentRect(), shower.ConvertPointTo(new CocosSharp.CCPoint(person.
                    Object.Width / 2, person.Object.Height), person)))
                    continue;
                // Wetness is set to 40, not added to.
                person.Object.ValueValue("Wetness", 40);
                // Each descendant view named "Shower" has "Recording" cleared on it and on its "At
                // home schedule" object.
                foreach(var node in person.CollectDescendants())
                {
                    var task = node as ObjectView;
                    if(task == null || task.Object.Name.IsEqualToString("Shower") == false)
                        continue;
                    task.Object.BoolValue("Recording", false);
                    task.Object.GetObjectOn("At home schedule").BoolValue("Recording", false);
                }
            }
        }
    }
}
