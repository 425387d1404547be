/*
 * Runs the tap, setup and per-frame behaviour for two kinds of room objects. Stereo flips a
 * boolean stored on the object and shows and starts, or hides and stops, a PageFlipper child. It
 * then calls Stereo_playmusic, which picks a plot string from another stored string and hands it
 * to the RoomLayer, or clears the plot when the flag is off. Stereoinit must have run first to add
 * that PageFlipper; otherwise Stereo returns without doing anything. Snowball moves a ball one
 * frame with damping, drift, collisions, floor and wall bounces, and ends it with sound, particles
 * and delayed destruction on any impact.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using ExtensionMethods;
using App.Options;
using App.Playback;
using AnimationPlayback;
using Assets;
using Display;
using FadeEffects;
using HomeLayout.Scenes;
using Resources;
using Scene;
using Utilities;

namespace BriroVia {
    partial class Animations {
        /// <summary>
        /// The foreach keeps overwriting mirrorball, so if several PageFlipper children exist the
        /// last one in the subview list is used.
        /// </summary>
        public static void Stereo (ObjectView objectView) {
            PageFlipper mirrorball = null;
            foreach (SceneNode ov in objectView.GetSubviewList ())
                if (ov is PageFlipper)
                    mirrorball = (PageFlipper) ov;
            if (mirrorball == null)
                return;
            // The same key is read and then written with the opposite value, and opacity and
            // flipping are set to match the new value.
            if (objectView.Object.BoolValue (ResourceDecoder.ReadResourceString (14318))) {
                objectView.Object.BoolValue (ResourceDecoder.ReadResourceString (14318), false);
                mirrorball.SetOpacityValue (0f);
                mirrorball.StopFlipping ();
            } else {
                objectView.Object.BoolValue (ResourceDecoder.ReadResourceString (14318), true);
                mirrorball.SetOpacityValue (1f);
                mirrorball.StartFlipping ();
            }
            // The loaded view's scene parent is cast to RoomLayer, and the cast throws
            // InvalidCastException if the parent is any other type.
            Stereo_playmusic (objectView.Object, (RoomLayer) DeviceReport.GetCurrentConfig ().LoadedView.GetSceneParent ());
        }

        /// <summary>
        /// The flipper is built only when the view has no subviews yet, so repeat calls add no
        /// duplicates; touch swallowing and attaching the cone still run on every call.
        /// </summary>
        public static void Stereoinit (ObjectView objectView) {
            if (objectView.GetSubviewList ().Count == 0) {
                //actually create the subviews
                TextureSprite img = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString (16500)),
                    img1 = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString (16518)),
                    img2 = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString (16536)),
                    img3 = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString (16554)),
                    img4 = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString (16572)),
                    img5 = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString (16590)),
                    img6 = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString (16608));
                PageFlipper mirrorball = new PageFlipper (img);
                mirrorball.SetLogicalPosition (new CCPoint (79f, 12f));
                // These 28 entries, with repeats, set the order in which the seven textures are
                // shown.
                mirrorball.Pages = (new List<TextureSprite>
                {
                    img, img1, img2, img3, img4, img5, img6, img, img2, img6, img1, img,
                    img4, img3, img, img4, img6, img2, img1, img5, img, img3, img2, img6, img5, img1, img3, img4
                });
                mirrorball.Depth2 = (-1);
                // FlipDuration is 60 when ReturnOne yields 0, otherwise 3.
                mirrorball.FlipDuration = (DeviceReport.ReturnOne () == 0 ? 60 : 3);
                mirrorball.SetTouchEnabled (false);
                objectView.AddSubview (mirrorball);
                // The starting state follows the stored flag: flipping when it is set, fully
                // transparent when it is not.
                if (objectView.Object.Bool (ResourceDecoder.ReadResourceString (14318)))
                    mirrorball.StartFlipping ();
                else
                    mirrorball.SetOpacityValue (0f);
            }
            objectView.SetTouchSwallowed (true);
            //add the cone
            ObjectView cone = objectView.RoomView.FindViewByName (objectView.Object.String (ResourceDecoder.ReadResourceString (16626)));
            cone.SetLogicalPosition (cone.GetParentNode ().ConvertPointBetween (cone.GetLogicalPosition (), objectView));
            objectView.AddSubview (cone);
            cone.SetTouchEnabled (false);
            cone.SetLogicalPosition (new CCPoint (objectView.Object.Width / 2f, -20f));
        }

        /// <summary>
        /// When the flag is off, a fixed string is stored under key 14370 and the active plot is
        /// cleared. When it is on, the 16626 string is matched against four candidates to choose a
        /// plot.
        /// </summary>
        public static void Stereo_playmusic (DHObject obj, RoomLayer stage) {
            if (!obj.Bool (ResourceDecoder.ReadResourceString (14318))) {
                obj.StringValue (ResourceDecoder.ReadResourceString (14370), ResourceDecoder.ReadResourceString (16896));
                stage.ClearActivePlot ();
                return;
            }
            // If none of the four candidates match, plot stays null, and null is both stored and
            // passed to GetPlot.
            string plot = null;
            if (obj.StringValue (ResourceDecoder.ReadResourceString (16626)).IsEqualToString (ResourceDecoder.ReadResourceString (16656))) {
                plot = ResourceDecoder.ReadResourceString (16678);
            } else if (obj.StringValue (ResourceDecoder.ReadResourceString (16626)).IsEqualToString (ResourceDecoder.ReadResourceString (16714))) {
                plot = ResourceDecoder.ReadResourceString (16736);
            } else if (obj.StringValue (ResourceDecoder.ReadResourceString (16626)).IsEqualToString (ResourceDecoder.ReadResourceString (16778))) {
                plot = ResourceDecoder.ReadResourceString (16794);
            } else if (obj.StringValue (ResourceDecoder.ReadResourceString (16626)).IsEqualToString (ResourceDecoder.ReadResourceString (16828))) {
                plot = ResourceDecoder.ReadResourceString (16852);
            }
            obj.StringValue (ResourceDecoder.ReadResourceString (14370), plot);
            stage.GetPlot (plot);
        }


        /// <summary>
        /// Runs only while the object is in one particular State and is neither moving nor held.
        /// Setting a different State at the end makes later calls return here.
        /// </summary>
        public static void Snowball (ObjectView objectView) {
            DHObject my = objectView.Object;
            if (my.State != ResourceDecoder.ReadResourceString (16634))
                return;
            if (my.Moving)
                return;
            if (my.Held)
                return;

            // dt measures the frame delta in units of 0.02, so a delta of 0.04 gives dt 2. Decay
            // factors are raised to the power dt to keep their effect independent of frame rate.
            float dt = (float) (AnimationPlayer.ComputeFrameDelta () / 0.02);
            // otherpos is the previous position, centre minus velocity, used below to tell new
            // contacts from overlaps that already existed.
            CCPoint otherpos = new CCPoint (my.Center.X - my.Vector_x, my.Center.Y - my.Vector_y);
            CCPoint normalpos = my.Center;
            // MoveToSurface may shift Center. Its Y is kept as ball_y, the floor height, and then
            // Center is restored.
            DHObject surface = my.MoveToSurface (my.Value (ResourceDecoder.ReadResourceString (16322)));
            float ball_y = my.Center.Y;
            my.Center = normalpos;
            float factor = 0.8f;
            // Horizontal damping of 0.99 per unit of dt, so dt 2 multiplies Vector_x by 0.9801.
            my.Vector_x = (float) (my.Vector_x * Math.Pow (0.99, dt));
            bool test = false;
            ObjectView other = null;
            // Half the gravity value becomes horizontal drift, and magnitudes under 0.1 count as
            // none: 0.15 halves to 0.075 and is zeroed.
            double friction = DeviceReport.GetInstance ().GetGravity ();
            friction /= 2;
            if (Math.Abs (friction) < 0.1) {
                friction = 0;
            }

            my.Vector_x += (float) (friction * dt);
            // For each intersecting sibling of either type, the view is moved back to otherpos. If
            // it still intersects, the overlap is older and is ignored. Otherwise it is a new hit:
            // type 5042 reflects Vector_x at 0.8 plus the other's speed, both types reverse a
            // positive Vector_y, and both count as an impact.
            foreach (ObjectView other_subview in objectView.GetParentNode ().GetSubviewList ()) {
                if (other_subview == objectView)
                    continue;
                if (other_subview.Object.IsType (ResourceDecoder.ReadResourceString (5042)) && other_subview.IntersectsWith (objectView)) {
                    objectView.SetLogicalPosition (otherpos);
                    if (other_subview.IntersectsWith (objectView)) {
                        objectView.SetLogicalPosition (normalpos);
                    } else {
                        objectView.SetLogicalPosition (normalpos);
                        my.Vector_x = -my.Vector_x * factor + other_subview.Object.Vector_x;
                        test = true;
                        other = other_subview;
                        if (my.Vector_y > 0f)
                            my.Vector_y = -my.Vector_y + other_subview.Object.Vector_y;
                    }
                }
                if (other_subview.Object.IsType (ResourceDecoder.ReadResourceString (16334)) && other_subview.IntersectsWith (objectView)) {
                    objectView.SetLogicalPosition (otherpos);
                    if (other_subview.IntersectsWith (objectView)) {
                        objectView.SetLogicalPosition (normalpos);
                        continue;
                    }
                    objectView.SetLogicalPosition (normalpos);
                    test = true;
                    other = other_subview;
                    if (my.Vector_y > 0f)
                        my.Vector_y = -my.Vector_y + other_subview.Object.Vector_y;
                }
            }

            // Rotation builds up from horizontal speed, Vector_x times 1.45 times dt degrees per
            // frame.
            my.Rotation = (float) (my.Vector_x * 1.45f * dt) + my.Rotation;
            objectView.SetRotationDegrees (my.Rotation);
            // When moving down toward ball_y and about to cross it, the ball bounces: Vector_x
            // reverses, Vector_y is divided by 5 and snaps to 0 inside ±3·dt. For example, 10
            // becomes 2, which is 0 at dt 1.
            if (my.Center.Y + my.Vector_y >= ball_y && my.Vector_y > 0f) {
                if (surface != null || my.Center.Y + my.Vector_y < ball_y + my.Vector_y * 2) {
                    my.Vector_x = -my.Vector_x;
                    my.Vector_y = my.Vector_y / 5f;
                    if (my.Vector_y < 3f * dt && my.Vector_y > -3f * dt)
                        my.Vector_y = 0f;
                    my.Center = new CCPoint (my.Center.X, ball_y + my.Vector_y);
                    test = true;
                } else {
                    my.Vector_y *= (float) Math.Pow (0.9, dt);
                }
            } else if (my.Center.Y >= ball_y && my.Vector_y <= 0f) {
                my.Vector_y = my.Vector_y * (float) Math.Pow (factor, dt);
                if (surface != null) {
                    my.Vector_y = -my.Vector_y * factor + 2f;
                    my.Center = new CCPoint (my.Center.X, ball_y);
                    my.ValueValue (ResourceDecoder.ReadResourceString (16322), (double) surface.Depth);
                }
            } else {
                // Otherwise Vector_y grows by 1.3^dt each frame: 1.3 at dt 1, 1.69 at dt 2.
                my.Vector_y += (float) Math.Pow (1.3, dt);
            }

            // Unless room property 5516 is true, the ball is kept between X 20 and the room's
            // scale factor, reflecting and damping Vector_x at each wall.
            if (!MyExtensions.BoolValue (my.Room.GetProperties ().GetValue (ResourceDecoder.ReadResourceString (5516)))) {
                if (my.Center.X + my.Width / 2f >= my.Room.GetScaleFactor ()) {
                    my.Vector_x = -my.Vector_x * (float) Math.Pow (factor, dt);
                    my.Center = new CCPoint ((float) (my.Room.GetScaleFactor () - my.Width / 2f + my.Vector_x * dt), my.Center.Y);
                    test = true;
                }
                if (my.Center.X < 20f) {
                    my.Vector_x = -my.Vector_x * (float) Math.Pow (factor, dt);
                    my.Center = new CCPoint ((float) (20f + my.Vector_x * dt), my.Center.Y);
                    test = true;
                }
            }

            if (my.Center.Y > 750f) {
                my.Vector_y = -1f;
                test = true;
            }
            // Horizontal speed below 0.1·dt in size snaps to zero so the ball comes to rest.
            if (my.Vector_x < 0.1 * dt && my.Vector_x > -0.1 * dt)
                my.Vector_x = 0f;
            my.Center = new CCPoint (my.Center.X + my.Vector_x * dt, my.Center.Y + my.Vector_y * dt);
            objectView.SetLogicalPosition (my.Center);
            // The cast applies to Depth before the multiply, so depth 2.7 gives layer 400.
            objectView.layoutController.SetLayerIndex ((int) my.Depth * 200);
            if (!test)
                return;

            AudioPlayer sound = objectView.PlaySound ();
            // Volume is speed divided by 50, so a Vector_squared of 625 gives 0.5. Position falls
            // between 0.5 and 0.995 when NextRandom is not negative.
            sound.Volume = ((float) Math.Sqrt ((double) my.Vector_squared)) / 50f;
            sound.Position = 0.5f + (float) (PlatformHelper.NextRandom () % 100 / 200.0);
            // Starting, advancing two frames and then stopping gives a single short burst of
            // particles.
            ParticleEmitter particleEmitter = new ParticleEmitter (CGRect.Make (0f, 0f, 400f, 400f));
            particleEmitter.StartAtParticle (new CCPoint (200f, 200f), typeof (FadingParticle), 50, 50f, null, objectView);
            objectView.AddSubview (particleEmitter);
            particleEmitter.SetLogicalPosition (new CCPoint (0f, 0f));
            particleEmitter.Start ();
            particleEmitter.JumpFrames (2);
            particleEmitter.Stop ();
            my.State = ResourceDecoder.ReadResourceString (16646);
            objectView.UpdateImage ();
            objectView.SetRotationDegrees (0f);
            objectView.SetTouchEnabled (false);
            // The ball is drawn 100 layers above the view it hit, then removed one second later.
            if (other != null)
                objectView.layoutController.SetLayerIndex (other.layoutController.GetLayerIndex () + 100);
            ((CCNode) objectView).ScheduleOnce (objectView.Destroy, 1f);
        }
    }
}
