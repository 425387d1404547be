/*
 * Static per-object handlers for hospital scenery: a coffee and food vending machine, an IV bag
 * with its drip indicator, a bed and an ECG monitor. Each handler reads and writes keyed bool,
 * value, string and object properties on the DHObject behind a view, so state persists between
 * calls. The *_init methods add the subviews that the later handlers look up. For example,
 * Iv_bag_drip moves the first subview of the bag, which is the one Iv_bag_init added. The vending
 * handlers set a busy flag and then hand further work to RunAnimationCore callbacks on a
 * FoodPrepContext or a FadeSequence.
 */
using System;
using System.Numerics;
using Android.OS;
using CocosSharp;
using Assets;
using ColorPalette;
using Display;
using Easing;
using Rendering;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        public static void Vend_coffee_foodprep(ObjectView view)
        {
            var food = new FoodPrepContext();
            // The host view's name is resource string 24262 followed by this object's string
            // property 24118. The key 23886 is the same busy flag that Vend_coffee checks, so the
            // two share one flag whenever they resolve to the same host.
            food.View = view.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24262) + view.Object.String(ResourceDecoder.ReadResourceString(24118)));

            if (food.View.Object.Bool(ResourceDecoder.ReadResourceString(23886)))
                return;

            food.View.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), true);

            food.Emitter = null;
            // The loop keeps going after a match, so if there are several ParticleEmitter
            // subviews, the last one in the list is used.
            foreach (var child in food.View.GetSubviewList())
            {
                if (child is ParticleEmitter)
                    food.Emitter = (ParticleEmitter)child;
            }

            food.Emitter.Max_particles = 10;

            view.PlaySound();

            food.Emitter.ScaleX = 0.5f;

            // Passes ApplyLargeScale and Run to a linear animation with timing arguments 1.4 and
            // 0. The busy flag set above stays true for the whole sequence, so repeat taps return
            // early.
            SceneNode.RunAnimationCore(1.4, 0, EaseType.Linear, food.ApplyLargeScale, food.Run);
        }

        public static void Coffee_vend_init(ObjectView view)
        {
            const float x = 0;
            const float y = -5f;
            const float height = 26f;

            view.SetTouchSwallowed(true);

            // Hides the first object in slot 24288. Vend_coffee later copies that object to show
            // the drink, so only the copy is ever visible.
            var dripObj = ((Collections2.ObjectList)view.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(24288)))[0] as DHObject;
            view.FindObjectView(dripObj).SetHidden(true);

            ParticleEmitter steam = null;

            // The emitter spans the full object width and is 26 high, starting 5 units below the
            // origin.
            steam = new ParticleEmitter(CGRect.Make(x, y, view.Object.Width, height));

            view.AddSubview(steam);
            // Starts 10 particles just left of the horizontal centre, at x = width/2 - 5.
            steam.StartAtParticle(new CCPoint(view.Object.Width / 2f - 5, 0), typeof(EmitterDrop.EmitterDropParticle), 10, 1f, null);

            steam.ApplyUniformScale(0.5f);

            // Layer 200 puts the steam above the drink view, which Vend_coffee places at layer
            // 100.
            steam.layoutController.SetLayerIndex(200);
        }

        public static void Vend_coffee(ObjectView view)
        {
            var coffee = new FadeSequence();
            coffee.Host = view.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24262));

            if (coffee.Host.Object.Bool(ResourceDecoder.ReadResourceString(23886)))
                return;

            // A second guard: if slot 24298 already holds something, a drink is still present.
            // This blocks vending until that slot is emptied.
            if (((Collections2.ObjectList)coffee.Host.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(24298))).Count > 0)
                return;

            coffee.Host.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), true);

            coffee.Emitter = null;
            foreach (var child in coffee.Host.GetSubviewList())
            {
                if (child is ParticleEmitter)
                    coffee.Emitter = (ParticleEmitter)child;
            }

            coffee.Emitter.Max_particles = 10;

            var coffeeObject = ((Collections2.ObjectList)coffee.Host.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(24288)))[0] as DHObject;

            // Shows a copy, so the template object in slot 24288 stays unchanged for the next
            // vend.
            coffee.Target = coffeeObject.Copy();
            coffee.View = new ObjectView(coffee.Target);

            coffee.Host.Object.HoldOn(coffee.Target, ResourceDecoder.ReadResourceString(24298));
            coffee.Host.AddSubview(coffee.View);

            coffee.Target.Center = new CCPoint(coffee.Host.Object.Width / 2f, coffee.Host.Object.Height / 2f);
            // The model's centre is set to the host's centre, but the view starts one drink-height
            // below the bottom edge. The animation below then moves it up to the centre.
            coffee.View.SetLogicalPosition(new CCPoint(coffee.Host.Object.Width / 2f, -coffee.Target.Height));
            coffee.View.layoutController.SetLayerIndex(100);
            coffee.View.SetTouchEnabled(false);

            view.RoomView.SetViewVisible(ResourceDecoder.ReadResourceString(24318), false);

            SceneNode.RunAnimationCore(0.25, 0.15, EaseType.Linear, coffee.MoveToCenter, coffee.Start2);
        }

        public static void Iv_bag_init(ObjectView bag)
        {
            var drip = new PageFlipper(TextureSprite.FromTextureName(bag.Object.String(ResourceDecoder.ReadResourceString(24344))));
            bag.AddSubview(drip);
            // The y position is drip value 24366 plus half the bag height. Iv_bag_drip uses the
            // same formula, so both agree.
            drip.SetLogicalPosition(new CCPoint(bag.Object.Width / 2f, bag.Object.Value(ResourceDecoder.ReadResourceString(24366)) + bag.Object.Height / 2f));
        }

        public static void Iv_bag_drip(ObjectView bag)
        {
            // The drip only advances while the bag's holder reports Held. The pump is then found
            // by the name stored on the holder's own holder.
            if (!bag.Object.Held_by.Held)
                return;

            var UIBase = bag.RoomView;
            var pump_obj = bag.Object.Held_by.Held_by.String(ResourceDecoder.ReadResourceString(15684));
            if (pump_obj==null || UIBase.FindViewByName(pump_obj)==null)
                return;

            var dh = UIBase.FindViewByName(pump_obj);

            if(dh.Object.GetObjectOn(ResourceDecoder.ReadResourceString(24388))==null)
                return;

            // This is the PageFlipper added by Iv_bag_init. The code relies on it being the first
            // subview.
            var emitter = bag.GetSubviewList()[0];

            var y = bag.Object.Value(ResourceDecoder.ReadResourceString(24366));
            if (y < 30)
            {
                y += 0.005f;
                bag.Object.ValueValue(ResourceDecoder.ReadResourceString(24366), (double)y);
            }

            // The value grows by 0.005 per call until it reaches 30, but the emitter snaps to
            // quarter steps. For example, 12.305 gives floor(49.22)/4 = 12.25.
            y = (float)System.Math.Floor(y * 4) / 4;
            emitter.SetLogicalPosition(new CCPoint(emitter.GetLogicalPosition().X, y + bag.Object.Height / 2f));
        }

        public static void Iv_drip_drop(ObjectView drop)
        {
            // The drop is hidden first, so every early return below leaves it hidden.
            drop.SetHidden(true);

            var bag_pos = drop.Object.String(ResourceDecoder.ReadResourceString(15684));
            if (bag_pos == null)
                return;

            var bag = drop.RoomView.FindViewByName(bag_pos);
            if (bag == null)
                return;

            if (bag.Object.GetObjectOn(ResourceDecoder.ReadResourceString(24388)) == null)
                return;

            var bottle_pos = drop.Object.String(ResourceDecoder.ReadResourceString(24414));
            if (bottle_pos == null)
                return;

            var bot = drop.RoomView.FindViewByName(bottle_pos);
            if (bot == null)
                return;

            var holding = bot.Object.GetObjectOn(ResourceDecoder.ReadResourceString(23390));
            // Reads two levels into slot 23390: the object held by whatever the bottle holds.
            var held = holding != null ? holding.GetObjectOn(ResourceDecoder.ReadResourceString(23390)) : null;

            int offset;
            {
                var n = DateTime.UtcNow;

                // Milliseconds within the current minute (0 to 59999), plus this drop's own offset
                // from value 24426 so that drops blink out of step. Because 60000 divides evenly
                // by both 1000 and 2000, the minute rollover does not break the blink rhythm.
                offset = n.Second * 1000 + n.Millisecond + (int)drop.Object.Value(ResourceDecoder.ReadResourceString(24426));
            }

            // With nothing held, or a level above 25, the drop blinks faint for 350 ms of each
            // second. For example, an offset of 12340 leaves 340, giving 0.2 opacity.
            if (held == null || held.Value(ResourceDecoder.ReadResourceString(24366)) > 25)
            {
                drop.Object.State = ResourceDecoder.ReadResourceString(24450);
                drop.SetOpacityValue(offset % 1000 < 350 ? 0.2f : 1f);
            }
            else
            {
                drop.Object.State = "";
                // Otherwise it is full opacity only for remainders 0 to 250 of each 2-second
                // cycle, and faint for the rest.
                drop.SetOpacityValue(offset % 2000 > 250 ? 0.2f : 1f);
            }

            drop.UpdateImage();
            drop.SetHidden(false);
        }

        public static void Iv_bag(ObjectView bag)
        {
            if (bag.Object.Position_state == null || ExtensionMethods.MyExtensions.IsEqualToString(bag.Object.Position_state, ""))
            {
                // With no position state, the bag tilts by 20 degrees, in a direction that depends
                // on which half of the room's scale factor its centre lies in.
                if (bag.Object.Center.X < bag.Object.Room.GetScaleFactor() / 2f)
                {
                    bag.SkewX = -0.425f;
                    bag.ScaleY = 0.6f;
                    bag.SetRotationDegrees(20);
                }
                else
                {
                    bag.SkewX = 0.425f;
                    bag.ScaleY = 0.6f;
                    bag.SetRotationDegrees(-20);
                }
            }
            else if (ExtensionMethods.MyExtensions.IsEqualToString(bag.Object.Position_state, ResourceDecoder.ReadResourceString(5942)))
            {
                bag.SetRotationDegrees(0);
                bag.SkewX = 0;
                bag.ApplyUniformScale(1.2f);
            }
            else
            {
                bag.SetRotationDegrees(0);
                bag.SkewX = 0;
                bag.ApplyUniformScale(1f);
            }

            // Both tilt branches set ScaleY to 0.6, so this check always replaces it with 0.8 and
            // sets ScaleX to 0.9 for them.
            if (bag.ScaleY < 0.7)
            {
                bag.ScaleY = 0.8f;
                bag.ScaleX = 0.9f;
            }

            // Converts the skew factor into units of object width. For example, -0.425 with a
            // width of 40 gives -32.3. The other branches set skew to 0, so it stays 0.
            bag.SkewX = bag.SkewX * bag.Object.Width * 1.9f;
        }

        public static void Hospital_bed_init(ObjectView bed)
        {
            bed.SetTouchSwallowed(true);
        }
        public static void Hospital_bed(ObjectView bed)
        {
            // Slot 24388 is the same slot that the drip handlers check on the pump and the bag.
            if(((Collections2.ObjectList)bed.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(24388))).Count > 0)
            {
                bed.Object.State = ResourceDecoder.ReadResourceString(24464);
            }
            else
            {
                bed.Object.State = "";
            }

            bed.UpdateImage();
        }

        public static void Ecg_init(ObjectView view)
        {
            RenderNode graph = null;
            SceneNode line = null;

            var values = new float[250];
            // Stores the array before filling it. Arrays are reference types, so the stored object
            // sees the 250 values of 10.
            view.Object.TempObject(ResourceDecoder.ReadResourceString(24484), values);
            for (int i = 0; i < 250; i++)
            {
                values[i] = 10;
            }

            // Stores the remainder of a random number divided by 1000 under key 13032.
            view.Object.ValueValue(ResourceDecoder.ReadResourceString(13032), (double)(PlatformHelper.NextRandom() % 1000));

            // The 62×50 RenderNode is cached under key 14278 and reused if it already exists.
            graph = (view.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278)) as RenderNode);

            if (graph == null)
            {
                graph = new RenderNode(62, 50, false);
                graph.SetIsVisible(true);
                graph.SetDrawColorFromBytes(Colors.Green());

                view.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278), graph);
            }

            line = new SceneNode(CGRect.Make(0, 0, 62, 50));
            view.AddSubview(line);

            // Scales the 62×50 line node to about 32×26 and places it at (37, 17) with a slight
            // tilt.
            line.ApplyUniformScale(0.52f);
            line.SetOpacityValue(0.75f);
            line.SetLogicalPosition(new CCPoint(37, 17));
            line.SetRotationDegrees(-1);

            view.AnchorPoint = view.AnchorPoint;
            line.layoutController.GetSprite().BlendFunc = new CCBlendFunc(1, 769);
        }
        public static void Ecg_toggle(ObjectView view)
        {
            // Flips the bool at key 24498 on each call, then hides the view named by resource
            // string 19492.
            view.Object.BoolValue(ResourceDecoder.ReadResourceString(24498), !view.Object.Bool(ResourceDecoder.ReadResourceString(24498)));
            view.RoomView.SetViewVisible(ResourceDecoder.ReadResourceString(19492), false);
        }
    }
}
