/*
 * Runs per-object room animations. Each static handler takes an ObjectView and keeps its progress
 * in the object's own values, flags and temp objects, so each call continues where the last one
 * stopped. The init handlers set up state that the later handlers read. Printer_init hides the
 * printer's item. Vend_init stores the bottle and sign views under temp keys that Vend and
 * Vend_anim use. Coffee_vend_foodprep_init adds the particle emitter that Coffee_vend_stream later
 * resizes. The "siva" flag controls the vending sequence: Vend sets it, and Vend_anim advances
 * only while it is set and clears it when the drop starts.
 */
using Android.Animation;
using CocosSharp;
using System;
using System.Collections.Generic;
using Collections2;
using Easing;
using EmitterDrop;
using ExtensionMethods;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        public static void Dial(ObjectView view)
        {
            ObjectView symbol = view.RoomView.FindViewByName(view.Object.String("visible_symbol"));
            symbol.StopSound();
            // The shared sound plays before the holder check, so it is heard even when the early
            // return skips the number sound and the count.
            view.RoomView.GetSound(ResourceDecoder.ReadResourceString(23656), false).Volume = 0.2f;
            DHObject holder = symbol.Object.Held_by;
            if (holder != null && holder.IsType(ResourceDecoder.ReadResourceString(23680)))
            {
                return;
            }
            var numbers = new List<string>() { "-", "1", "2", "3", "4" };
            // Picks one of five sound names at random; the "-" entry gives "pe_number_-".
            string next_number = "pe_number_" + numbers[PlatformHelper.NextRandom() % numbers.Count];
            view.RoomView.GetSound(next_number, false).Volume = 0.1f;
            // The "temp" value counts dial presses across calls. The first press stores 1.
            int count = (int)symbol.Object.Value("temp") + 1;
            symbol.Object.ValueValue("temp", (double)count);
            // The test is for exactly 8, so this sound plays once; from the ninth press on, the
            // count keeps rising but nothing more fires.
            if (count == 8)
            {
                view.RoomView.GetSound(ResourceDecoder.ReadResourceString(23754), true);
            }
        }

        public static void Printer_init(ObjectView view)
        {
            var printer = view.Object.GetObjectsOn("pe_printer") as ObjectList;
            // A missing or empty list returns without logging; only a list whose first item has no
            // view is logged.
            if (printer == null || printer.Count == 0)
            {
                return;
            }
            var objview = view.FindObjectView(printer[0] as DHObject);
            if (objview == null)
            {
                PlatformHelper.LogMessage("Objects on pe_printer is not set as a list or list is empty as object ");
                return;
            }
            objview.SetHidden(true);
            // Besides being hidden, the item's center is moved to (-1000,-1000), far from the
            // visible area.
            objview.Object.Center = new CCPoint(-1000, -1000);
        }

        public static void Printer(ObjectView view)
        {
            var cc = new CenterAndHide();
            cc.labelView = view.RoomView.FindViewByName("pe_printer_move");
            // While the move sound is still playing, a new press is ignored, so two print
            // animations never overlap.
            if (cc.labelView.SoundPlaying) return;
            cc.labelView.PlaySound();
            DHObject printer = ((ObjectList)view.Object.GetObjectsOn("pe_printer"))[0] as DHObject;
            // The copy, not the original first object on pe_printer, is animated, so the original
            // keeps its position and stays hidden.
            cc.target = printer.Copy();
            cc.view = new ObjectView(cc.target);
            cc.view.SetHidden(true);
            view.AddSubview(cc.view);
            cc.view.SetLogicalPosition(new CCPoint(15, 40));
            view.Hold(cc.view, "related");
            // The view is placed at (20,30) before Center changes to (5,-9), so when the
            // animations start, the view's position and the target's center differ.
            cc.target.Center = new CCPoint(20, 30);
            cc.view.SetLogicalPosition(cc.target.Center);
            cc.target.Position_state = "state2";
            cc.view.UpdateImage();
            cc.target.Center = new CCPoint(5, -9);
            cc.view.SetTouchEnabled(false);
            cc.view.SetHidden(false);
            SceneNode.RunAnimationCore(3.4, 3, EaseType.EaseInOut, cc.CenterOnTarget, cc.ShowView);
            // Both animations use the same duration and arguments and run side by side; only their
            // callbacks differ.
            SceneNode.RunAnimationCore(3.4, 3, EaseType.EaseInOut, cc.CenterOnTargetNow, cc.HideLabel);
        }

        public static void Printer_light(ObjectView printer)
        {
            // The state is cleared on every call, so the ticket image shows only on calls that set
            // it again below.
            printer.Object.State = "";
            if (printer.SoundPlaying)
            {
                DateTime t = DateTime.UtcNow;
                float seconds = t.Second;
                t = DateTime.UtcNow;
                // Takes the tenths digit of the current time. For example, second 12 with 730 ms
                // gives (int)127.3 = 127, and 127 % 10 = 7 > 5, so the ticket shows. With 500 ms
                // the digit is 5 and it does not, so the image blinks for part of each second.
                if ((int)((seconds + t.Millisecond / 1000f) * 10f) % 10 > 5)
                    printer.Object.State = "state_with_ticket";
            }
            printer.UpdateImage();
        }

        public static void Vend(ObjectView view)
        {
            // The view's "siva" flag blocks a new vend while one is running; the sign's flag is
            // checked too, below.
            if (view.Object.Bool("siva"))
            {
                return;
            }
            ObjectView sign = view.Object.TempObject("sign") as ObjectView;
            if (sign == null || sign.Object.Bool("siva"))
            {
                return;
            }
            view.RoomView.GetSound("pe_vend_display", false);
            // Resets the progress value to 1.1 and raises both flags, which lets Vend_anim start
            // advancing.
            view.Object.ValueValue("power", 1.1);
            sign.Object.BoolValue("siva", true);
            view.Object.BoolValue("siva", true);
        }

        public static void Vend_init(ObjectView view)
        {
            // Each subview is scaled to 0.8, but the temp key is overwritten each time, so only
            // the last subview is kept as the bottle.
            foreach (ObjectView obj in view.GetSubviewList())
            {
                view.Object.TempObject("skroz_brightness", (object)obj);
                obj.ApplyUniformScale(0.8f);
            }
            view.Object.ValueValue("power", 1.1);
            view.Object.BoolValue("siva", true);
            // With "siva" forced on, this call runs one animation step: power goes from 1.1 to
            // 1.15 and the bottle grows a little. The flag is then cleared.
            Vend_anim(view);
            view.Object.BoolValue("siva", false);
            ObjectView a = view.RoomView.FindViewByName("pe_vend_sign");
            view.Object.TempObject("sign", (object)a);
            a.Object.BoolValue("siva", false);
        }

        public static void Vend_anim(ObjectView view)
        {
            var hint = new ShowRoomHint();
            hint.view = view;
            if (!hint.view.Object.Bool("siva"))
            {
                return;
            }
            float off = hint.view.Object.Value("power");
            ObjectView bottle = hint.view.Object.TempObject("skroz_brightness") as ObjectView;
            if (bottle == null)
            {
                return;
            }
            // Each step enlarges the bottle by 0.0006 and gives it a random tilt picked from a few
            // whole degrees around zero.
            bottle.ApplyUniformScale(bottle.GetScaleXValue() + 0.0006f);
            bottle.SetRotationDegrees(PlatformHelper.NextRandom() % 4 - 2f);
            off += 0.05f;
            hint.view.Object.ValueValue("power", (double)off);
            // Power starts at 1.1 and gains 0.05 per step, so it passes the threshold after about
            // 124 steps.
            if (!(off > 7.283185307179586))
            {
                return;
            }

            var drop = new CenterOnDrop();
            (hint.view.Object.TempObject("sign") as ObjectView).Object.BoolValue("siva", false);
            hint.view.Object.ValueValue("power", 1.1);
            Vend_anim(hint.view);
            hint.view.Object.BoolValue("siva", false);
            bottle.ApplyUniformScale(bottle.Object.Value(ResourceDecoder.ReadResourceString(8224)));

            drop.target = bottle.Object.Copy();
            drop.view = new ObjectView(drop.target);
            ObjectView tray = hint.view.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24006));
            tray.AddSubview(drop.view);
            // The bottle's position is converted from its parent's space into the tray's space, so
            // the copy starts exactly where the bottle appears.
            drop.view.SetLogicalPosition(tray.ConvertPointTo(bottle.GetLogicalPosition(), bottle.GetParentNode()));
            tray.Object.HoldOn(drop.target, ResourceDecoder.ReadResourceString(24032));
            drop.view.UpdateImage();
            // The landing point is up to 9 units to the right of the start, near the tray's bottom
            // less half the copy's width, with a small random offset.
            drop.target.Center = new CCPoint(
                drop.view.GetLogicalPosition().X + PlatformHelper.NextRandom() % 10,
                tray.Object.Height - drop.target.Width / 2f + PlatformHelper.NextRandom() % 10 - 8f);
            // The duration grows with the vertical distance: a fall of 300 units takes 0.5 s.
            SceneNode.RunAnimationCore((drop.target.Center.Y - drop.view.GetLogicalPosition().Y) / 600d, 0, EaseType.EaseIn, drop.CenterOnDrop2, hint.HideRoomHint);
        }

        public static void Coffee_vend_stream(ObjectView view)
        {
            if (view.GetSubviewList().Count == 0)
            {
                return;
            }

            // The counter view is looked up by objectIndex once and then kept in a temp object for
            // later calls.
            ObjectView coffeer = view.Object.TempObject("Object_holding") as ObjectView;
            if (coffeer == null)
            {
                coffeer = view.RoomView.FindViewByName("obj_counter_coffee_beans_" + view.Object.String("objectIndex"));
                view.Object.TempObject("Object_holding", (object)coffeer);
            }
            ParticleEmitter particles = view.GetSubviewList()[0] as ParticleEmitter;

            DHObject held = coffeer.Object.GetObjectOn(ResourceDecoder.ReadResourceString(24134));
            // When the held item is of a certain type, the object resting on it is used instead,
            // one level deep.
            if (held != null && held.IsType(ResourceDecoder.ReadResourceString(24160)))
            {
                held = held.GetObjectOn(ResourceDecoder.ReadResourceString(24176));
            }
            // With nothing held, the emitter is given a 40-unit-high area centered at y 20.
            if (held == null)
            {
                particles.SetContentRect(CGRect.Make(0, 0, view.Object.Width, 40));
                particles.SetLogicalPosition(new CCPoint(view.Object.Width / 2f, 20));
                return;
            }

            int Offset_y = 13;
            int imp = 15;
            if (held.IsType(ResourceDecoder.ReadResourceString(24196)))
            {
                Offset_y = 12;
            }
            else if (held.IsType(ResourceDecoder.ReadResourceString(24218)))
            {
                Offset_y = 26;
                imp = 5;
            }

            if (held.IsType(ResourceDecoder.ReadResourceString(24240)))
            {
                view.layoutController.SetLayerIndex(200);
                Offset_y = 43;
                imp = 0;
            }
            else
            {
                // The layer index is 200 × Depth; only the type checked just above gets a fixed
                // 200.
                view.layoutController.SetLayerIndex((int)view.Object.Depth * 200);
            }

            // The fill handler runs only while the emitter is active and allows more than one
            // particle.
            if (!particles.Stopped() && particles.Max_particles > 1)
            {
                Ic_slurpee_fillFrom(coffeer.FindObjectView(held), view);
            }

            if (view.RoomView.Level.GetRoomType().IsEqualToString("state4"))
            {
                Offset_y -= 4;
            }
            particles.SetContentRect(CGRect.Make(0, 0, view.Object.Width, Offset_y));
            // The area is centered Offset_y/2 + imp up. For example, the defaults 13 and 15 give a
            // center of 21.5; a state4 room gives 9, so 19.5.
            particles.SetLogicalPosition(new CCPoint(view.Object.Width / 2f, Offset_y / 2f + imp));
            if (view.Object.Bool("siva"))
            {
                held.State = ResourceDecoder.ReadResourceString(17136);
            }
        }
    
        public static void Coffee_vend_foodprep_init(ObjectView view)
        {
            var particles = new ParticleEmitter(CGRect.Make(0, 0, view.Object.Width, 50));
            // This emitter must be the first subview, because Coffee_vend_stream reads subview 0
            // as its ParticleEmitter.
            view.AddSubview(particles);
            particles.StartAtParticle(new CCPoint(view.Object.Width / 2 - 5, 4), typeof(EmitterDropParticle), 10, 1, null);
            // The high layer index of 82000 places the emitter's layer far above the indexes
            // Coffee_vend_stream later assigns.
            particles.layoutController.SetLayerIndex(82000);
            view.RoomView.FindViewByName("obj_counter_coffee_beans_" + view.Object.String("objectIndex")).Object.Bool("siva", false);
        }
    }
}
