/*
 * Per-frame animation handlers for classroom objects, each taking a view and driving positions,
 * opacity, subviews, particle emitters or sounds from named values stored on the view's DHObject.
 * The globe handlers slide a food-bowl view sideways and set a looping noise's volume from a
 * decaying "MPC_hungry" activity. Init_blinds parents a blinds view and eleven slat copies under a
 * view, and Blinds lays the slats out from the part at layer 0. Classroom_darkness turns the
 * heights of two blinds into an opacity, and Swing integrates a pendulum tilted by device gravity.
 */
using CocosSharp;
using System;
using System.Linq;
using ExtensionMethods;
using AnimationPlayback;
using App.Options;
using Scene;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        /// <summary>
        /// Unlike Globe, this does not advance any state: it runs Globe_init when there are fewer
        /// than three subviews, then reapplies the stored position and volume.
        /// </summary>
        public static void MPC_globe(ObjectView objectView)
        {
            if (objectView.GetSubviewList().Count < 3)
            {
                Globe_init(objectView);
            }
            DHObject data = objectView.Object;
            ObjectView foodBowl = (ObjectView)data.TempObject("MPC_bowl_food");
            float x = data.Value("MPC_pos_x");
            float hungry_activity = data.Value("MPC_hungry");
            // The position wraps within a third of the bowl's width, e.g. width 90 and x 70 give
            // 70 % 30 = 10; C# % keeps the sign of x, so a negative x stays negative.
            x = x % (foodBowl.Object.Width / 3f);
            CCPoint pos = foodBowl.GetLogicalPosition();
            foodBowl.SetLogicalPosition(new CocosSharp.CCPoint(x, pos.Y));
            var backgroundSound = objectView.BackgroundSound;
            if (backgroundSound == null)
            {
                backgroundSound = objectView.PlayBackgroundSound("MPC_globe_noise");
            }
            // Volume is a tenth of the activity's magnitude, so an activity of -5 plays at 0.5.
            backgroundSound.SetVolume((float)Math.Abs(hungry_activity) / 10f);
        }


        public static void Globe(ObjectView objectView)
        {
            // The frame delta is expressed in steps of 0.02, so a delta of 0.04 gives speed 2.
            double speed = AnimationPlayer.ComputeFrameDelta() / 0.02;
            DHObject data = objectView.Object;

            ObjectView foodBowl = (ObjectView)data.TempObject("MPC_bowl_food");
            float x = data.Value("MPC_pos_x");
            float hungry_activity = data.Value("MPC_hungry");

            // Raising 0.95 to the step count keeps the decay independent of frame rate: at speed 2
            // the factor is 0.9025, the same as two steps of 0.95.
            hungry_activity *= (float)Math.Pow(0.95, speed);

            // Inside ±0.01 with a sound already present, the sound is muted and the method returns
            // before storing, so neither the small activity nor the position changes. Without a
            // sound, the activity is zeroed and the update continues, which starts the sound at
            // volume 0.
            if (hungry_activity < 0.01 && hungry_activity > -0.01)
            {
                var backgroundSounds = objectView.BackgroundSound;

                if (backgroundSounds != null)
                {
                    backgroundSounds.SetVolume(0f);
                    return;
                }
                hungry_activity = 0f;
            }
            data.ValueValue("MPC_hungry", hungry_activity);
            x += hungry_activity;
            x = x % (foodBowl.Object.Width / 3f);

            foodBowl.SetLogicalPosition(new CocosSharp.CCPoint(x, foodBowl.GetLogicalPosition().Y));
            data.ValueValue("MPC_pos_x", x);
            var backgroundSound = objectView.BackgroundSound;
            if (backgroundSound == null)
            {
                backgroundSound = objectView.PlayBackgroundSound("MPC_globe_noise");
            }
            backgroundSound.SetVolume((float)Math.Abs(hungry_activity) / 10f);
        }

        public static void MPC_classroom_darkness(ObjectView objectView)
        {
            Do_light_source(objectView);
        }

        public static void Classroom_darkness(ObjectView view)
        {
            // NightLimit is subtracted from both the blind's Y and its parent's height, so Y 20
            // maps to 0 and Y equal to the height maps to 1. For example, with height 220 and Y
            // 120, (120-20)/(220-20) = 0.5.
            int NightLimit = 20;
            ObjectView blinds, autoBlinds;
            blinds = view.RoomView.FindViewByName("MPC_prop_blinds");
            if (blinds == null) return;
            float darkness;
            autoBlinds = view.RoomView.FindViewByName("MPC_prop_blinds_autoclose");
            // If either blind is missing, the method returns before changing opacity or calling
            // Do_light_source.
            if (autoBlinds == null) return;
            darkness = (blinds.GetLogicalPosition().Y - NightLimit) / (blinds.GetParentNode().GetContentRect().Size.Height - NightLimit);
            // The opacity is the mean of the two blinds' fractions.
            darkness = (darkness + (autoBlinds.GetLogicalPosition().Y - NightLimit) / (autoBlinds.GetParentNode().GetContentRect().Size.Height - NightLimit)) / 2f;
            if (darkness != view.GetOpacityValue())
            {
                view.SetOpacityValue(darkness);
            }
            Do_light_source(view);
        }

        public static void Init_blinds(ObjectView view)
        {
            int defaultPos = 20;
            bool flip = false;
            string blinds2_name = "MPC_prop_blinds";
            // The darkness sensor drives the auto-closing blinds and mirrors them with ScaleX -1.
            if (view.Object.Name.IsEqualToString("room_darkness_sensor"))
            {
                flip = true;
                blinds2_name = "MPC_prop_blinds_autoclose";
            }

            ObjectView blinds = view.RoomView.FindViewByName(blinds2_name);
            // Missing or held blinds are not reparented; only the existing slats are re-laid out.
            if (blinds == null || blinds.Object.IsHeld)
            {
                Blinds(view);
                return;
            }

            // Blinds not yet under an ObjectView are held by this view and centred horizontally.
            // Their Y comes from MPC_mouse_pos, or 20 when that value is 0.
            if (!(blinds.GetParentNode() is ObjectView))
            {
                view.Object.HoldOn(blinds.Object, "lying_on_table");
                view.AddSubview(blinds);
                if (blinds.Object.Center.X != view.GetContentRect().Size.Width / 2f)
                {
                    int yPos = (int)view.Object.Value("MPC_mouse_pos");
                    if (yPos == 0)
                    {
                        yPos = defaultPos;
                    }
                    blinds.Object.Center = new CCPoint(view.GetContentRect().Size.Width / 2f, (float)yPos);
                }
                blinds.SetLogicalPosition(blinds.Object.Center);
                if (flip)
                {
                    blinds.ScaleX = -1;
                }
            }
            // Layer 0 is the marker Blinds uses to find the lowest part.
            blinds.layoutController.SetLayerIndex(0);

            // Eleven copies of the blinds object are held by this view and added as slats. Layer 2
            // is temporary, because Blinds reassigns each slat's layer.
            for (int i = 0; i < 11; i++)
            {
                ObjectView blinder = new ObjectView(blinds.Object.Copy());

                view.Object.HoldOn(blinder.Object, "lying_on_table");
                view.AddSubview(blinder);
                if (flip)
                {
                    blinder.ScaleX = -1;
                }
                blinder.layoutController.SetLayerIndex(2);
            }
            Blinds(view);
        }

        /// <summary>
        /// The part at layer 0 is the lowest part (the last one found wins), and every other
        /// subview counts as a slat. Without a layer-0 subview, nothing moves.
        /// </summary>
        public static void Blinds(ObjectView blinds)
        {

            ObjectView lowestPart = null;
            uint r = 0;

            int numSlats = blinds.GetSubviewList().Count - 1;

            foreach (ObjectView copy in blinds.GetSubviewList())
            {
                if (copy.layoutController.GetLayerIndex() == 0)
                {
                    lowestPart = copy;
                }
            }

            if (lowestPart == null)
            {
                return;
            }

            // yScale runs from 0.5 when the lowest part sits at Y 0 up to 1 at the object's full
            // height, e.g. half height gives 0.75.
            double yScale = (lowestPart.GetLogicalPosition().Y / blinds.Object.Height) / 2f + 0.5f;


            foreach (ObjectView view4 in blinds.GetSubviewList())
            {
                if (view4 != lowestPart)
                {
                    // Slats are spaced evenly below the lowest part: with 11 slats and the lowest
                    // part at Y 110, they sit at 0, 10, …, 100. Their layers descend from 100 in
                    // list order.
                    view4.SetLogicalPosition(new CCPoint(blinds.GetContentRect().Size.Width / 2f, lowestPart.GetLogicalPosition().Y / numSlats * r));
                    view4.layoutController.SetLayerIndex((int)(100 - r));
                    r++;
                }
                else
                {
                    // The lowest part keeps its own Y and is only recentred horizontally.
                    view4.SetLogicalPosition(new CCPoint(blinds.GetContentRect().Size.Width / 2f, view4.GetLogicalPosition().Y));

                }
                // The stored centre is synced to the new position, so later reads of Object.Center
                // see the laid-out position.
                view4.Object.Center = view4.GetLogicalPosition();
                view4.ScaleY = (float)yScale;
            }
            return;
        }

        public static void TankFish(SceneNode view)
        {
            // The emitter is created only while the view has no subviews, so repeated calls do not
            // stack emitters.
            if (view.GetSubviewList().Count <= 0)
            {
                ParticleEmitter particles = null;
                particles = new ParticleEmitter(CGRect.Make(0, 0, 110, 50));
                view.AddSubview(particles);
                particles.StartAtParticle(new CCPoint(0, 15), typeof(ButterflyEffects.ButterflyParticle), 7, 10F, null, ((ObjectView)view));
                particles.Start();
                particles.JumpFrames(50);

            }
        }
        public static void TankBubbles(SceneNode view)
        {
            if (view.GetSubviewList().Count <= 0)
            {
                ParticleEmitter particles = null;
                particles = new ParticleEmitter(CGRect.Make(0, 0, 140, 100));
                view.AddSubview(particles);

                particles.StartAtParticle(new CCPoint(0, 75), typeof(DropParticles.ShrinkingDropParticle), 40, 1F, null);
                particles.Start();
                particles.JumpFrames(50);
            }
        }


        /// <summary>
        /// The last ParticleEmitter among the subviews is reused, and a new one is created only
        /// when none exists. On every call, the MPC_shower_on flag then starts or stops it.
        /// </summary>
        public static void Showerinit(ObjectView view)
        {
            ObjectView liqidview = view;
            ParticleEmitter particlels = null;
            if (liqidview != null)
            {
                foreach (SceneNode particleView in liqidview.GetSubviewList())
                {
                    if (particleView is ParticleEmitter)
                    {
                        particlels = (ParticleEmitter)particleView;
                    }
                }
            }
            if (particlels == null)
            {
                particlels = new ParticleEmitter(CGRect.Make(-90, -166, 250, 260));
                liqidview.AddSubview(particlels);
                particlels.StartAtParticle(new CCPoint(10, 10), typeof(ParticleView), 60, 3F, "MPC_diner_shower_drop");
            }
            if (liqidview.Object.Bool("MPC_shower_on"))
            {
                particlels.Start();
            }
            else
            {
                particlels.Stop();
            }
        }
        public static void Drip(ObjectView view)
        {

            var widget = view;
            ParticleEmitter particlels = null;

            // The method returns at the first existing emitter, so the drain and rising-bubble
            // emitters are created together on the first call only.
            if (widget != null)
            {
                foreach (SceneNode particleView in widget.GetSubviewList())
                {
                    if (!(particleView is ParticleEmitter))
                    {
                        continue;
                    }
                    particlels = (ParticleEmitter)particleView;
                    break;
                }
            }
            if (particlels == null)
            {
                particlels = new ParticleEmitter(CGRect.Make(0f, 0f, view.Object.Width, view.Object.Height));
                widget.AddSubview(particlels);
            }
            else
            {
                return;
            }
            particlels.StartAtParticle(new CCPoint(0f, 0f), typeof(CounterParticles.CounterDrainParticle), 10, 0.1f, null, view);
            particlels.Start();
            particlels = new ParticleEmitter(CGRect.Make(0f, 0f, view.Object.Width, view.Object.Height));
            widget.AddSubview(particlels);
            particlels.StartAtParticle(new CCPoint(0f, 0f), typeof(BubbleParticles.RisingBubbleParticle), 10, 0.1f, null, view);
            particlels.Start();
            return;
        }

        public static void Swing(ObjectView objectView)
        {
            double timeSince;
            ObjectView chain = objectView.FindObjectView(objectView.Object.GetObjectOn("chain"));
            // While the chain is not moving, a chain taller than 200 display units goes to layer
            // 1, and otherwise to layer 400000.
            if (chain != null && !chain.Object.Moving)
            {
                if (chain.GetDisplayRect().Size.Height > 200)
                {
                    chain.layoutController.SetLayerIndex(1);
                }
                else
                {
                    chain.layoutController.SetLayerIndex(400000);
                }
            }
            // The delta is rounded to whole 0.02 steps, so a delta under 0.01 gives 0 and the
            // pendulum does not move that frame.
            timeSince = (Math.Round(AnimationPlayer.ComputeFrameDelta() / 0.02));
            DHObject data = objectView.Object;
            // While the object is being moved, the angle and speed stay unchanged.
            if (data.Moving)
            {
                return;
            }
            double x = 9.8;
            double gravityDistance = 5000;
            double frictionAir = 0.004;
            double angle = data.Value("z_angle");
            double speed = data.Value("z_speed");
            double lastAcceleration = data.Value("MPC_deck_angle");
            // Air friction is dropped near the vertical.
            if (Math.Abs(angle) < 0.01)
            {
                frictionAir = 0;
            }
            // When the swing is nearly still, remainders 7 to 9 (three of ten) subtract 0.0004
            // from speed. This keeps the swing from settling completely.
            if (Math.Abs(speed) < 0.002 && PlatformHelper.NextRandom() % 10 > 6)
            {
                speed -= 0.0004;
            }
            // Tilt is clamped to [-1, 1], so Atan shifts the rest angle by at most ±π/4.
            double tilt = DeviceReport.GetInstance().GetGravity();
            if (tilt > 1)
            {
                tilt = 1;
            }
            if (tilt < -1)
            {
                tilt = -1;
            }
            double tiltAngle = Math.Atan(tilt);
            // With angle 0.1 and no tilt, acceleration is -(9.8/5000)·sin 0.1 - 0.004·speed ≈
            // -0.000196 - 0.004·speed. Speed is updated first, and the angle then uses the new
            // speed.
            double acceleration = -(x / gravityDistance * Math.Sin(angle + tiltAngle)) - frictionAir * speed;
            speed += acceleration * timeSince;
            angle += speed * timeSince;
            data.ValueValue("z_angle", angle);
            data.ValueValue("z_speed", speed);
            // The acceleration is stored so the next frame can detect a sign change.
            data.ValueValue("MPC_deck_angle", acceleration);

            // With the pivot at bottom centre, rotation turns the view about the point placed half
            // the object's height below its centre.
            objectView.layoutController.SetPivot(new CCPoint(0.5f, 0));
            objectView.SetRotationDegrees((float)(angle * 180 / Math.PI));
            objectView.SetLogicalPosition(new CCPoint(data.Center.X, data.Center.Y - CGRect.GetHeight((data.Rect)) / 2f));

            // A sound plays each time the acceleration changes sign, with volume ten times the
            // current speed's magnitude.
            if ((lastAcceleration < 0 && acceleration >= 0) || (lastAcceleration > 0 && acceleration <= 0))
            {
                objectView.PlaySound().Volume = ((float)(Math.Abs(speed) * 10));
            }
        }
    }
}
