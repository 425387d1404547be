/*
 * Drives an X-ray machine scene. Xray_machine_position steps the machine head and its two side
 * parts toward a target built from stored values, and fades the motor sound in and out.
 * Xray_screen_init sets up the monitor view and records two named room views as "screen0" and
 * "screen1". Xray_screen and _setXrayScreenTo use those views: they pick a monitor image from
 * whoever lies on the bed and pan it by the head's position. Take_xray prints a paper copy, using
 * the same panning formula on a print image.
 */
using System;

using CocosSharp;

using Assets;
using Collections2;
using Display;
using Easing;
using Scene;
using Utilities;

namespace BriroVia {
    internal partial class Animations {
        /// <summary>
        /// Moves the head at most 1 unit per axis on each call. A 30-call counter keeps the sound
        /// going briefly after movement stops.
        /// </summary>
        public static void Xray_machine_position(ObjectView camera) {
            // The move sound is started once at volume 0 and kept. Later calls only change its
            // volume.
            var sound = camera.BackgroundSound;
            if (sound == null)
            {
                sound = camera.PlayBackgroundSound("xray_machine_move");
                sound.SetVolume(0.0f);
            }

            // A non-positive "x" skips all movement, so the code only manages the sound and
            // counter.
            float x = camera.Object.Value("x");
            bool moving = false;
            if (x > 0)
            {
                float y = camera.Object.Value("y");
                // The target is the stored point minus the "h"/"v" offsets. X is clamped to
                // 320–590. Y is clamped to at most 425 and raised to 390 when it is between 0 and
                // 390, so a non-positive Y stays as it is and turns off vertical movement.
                x -= camera.Object.Value("h");
                y -= camera.Object.Value("v");

                if (x > 590)
                    x = 590;

                if (x < 320)
                    x = 320;

                if (y > 425)
                    y = 425;

                if (y < 390 && y > 0)
                    y = 390;

                var p = camera.Object.TempObject("xray_part_left") as ObjectView;
                var r = camera.Object.TempObject("xray_part_right") as ObjectView;
                float speed = 1f;

                if (x > 0)
                {
                    // The 1-unit dead band stops the head jittering around its target.
                    if (x < camera.GetLogicalPosition().X - 1f)
                    {
                        camera.SetLogicalPosition(new CCPoint(camera.GetLogicalPosition().X - speed, camera.GetLogicalPosition().Y));
                        p.SetLogicalPosition(new CCPoint(p.GetLogicalPosition().X - speed, p.GetLogicalPosition().Y));
                        r.SetLogicalPosition(new CCPoint(r.GetLogicalPosition().X - speed, r.GetLogicalPosition().Y));
                        moving = true;
                    }
                    else if (x > camera.GetLogicalPosition().X + 1f)
                    {
                        p.SetLogicalPosition(new CCPoint(p.GetLogicalPosition().X + speed, p.GetLogicalPosition().Y));
                        camera.SetLogicalPosition(new CCPoint(camera.GetLogicalPosition().X + speed, camera.GetLogicalPosition().Y));
                        r.SetLogicalPosition(new CCPoint(r.GetLogicalPosition().X + speed, r.GetLogicalPosition().Y));
                        moving = true;
                    }
                }

                if (y > 0)
                {
                    // On vertical movement the right part moves at half speed and the left part
                    // not at all. Xray_screen relies on the head's own Center.
                    if (y < camera.GetLogicalPosition().Y - 1f)
                    {
                        camera.SetLogicalPosition(new CCPoint(camera.GetLogicalPosition().X, camera.GetLogicalPosition().Y - speed));
                        r.SetLogicalPosition(new CCPoint(r.GetLogicalPosition().X, r.GetLogicalPosition().Y - speed / 2f));
                        moving = true;
                    }
                    else if (y > camera.GetLogicalPosition().Y + 1f)
                    {
                        camera.SetLogicalPosition(new CCPoint(camera.GetLogicalPosition().X, camera.GetLogicalPosition().Y + speed));
                        r.SetLogicalPosition(new CCPoint(r.GetLogicalPosition().X, r.GetLogicalPosition().Y + speed / 2f));
                        moving = true;
                    }
                }

                // Logical positions are copied into the model Centers, which Xray_screen and
                // Take_xray read.
                camera.Object.Center = camera.GetLogicalPosition();
                r.Object.Center = r.GetLogicalPosition();
                p.Object.Center = p.GetLogicalPosition();
            }

            int counter = (int)camera.Object.Value("counter");
            if (moving)
            {
                // Moving resets the grace period. For example, with the volume at 0 the start
                // sound plays, and about 25 moving calls at +0.02 bring the volume up to the 0.5
                // cap.
                counter = 30;
                if (sound.GetVolume() == 0f)
                    camera.RoomView.GetSound("xray_machine_start", true).Volume = 0.5f;

                sound.SetVolume(sound.GetVolume() + 0.02f);

                if (sound.GetVolume() > 0.5)
                    sound.SetVolume(0.5f);
            }
            else
            {
                if (counter > 0)
                    counter--;

                // The stop sound plays once, when the counter first reaches 0 while the volume is
                // still raised. The volume is then set to 0 so this does not repeat.
                if (counter == 0 && sound.GetVolume() > 0f)
                {
                    sound.SetVolume(0.0f);
                    camera.RoomView.GetSound("xray_machine_stop", true).Volume = 0.5f;
                }
            }

            camera.Object.ValueValue("counter", (double)counter);
        }

        /// <summary>
        /// Resets "img" and "back" so that the first _setXrayScreenTo call always builds a new
        /// sprite. It adds a node over the whole view that swallows touches.
        /// </summary>
        public static void Xray_screen_init(ObjectView xray) {
            var overlay = new SceneNode(xray.GetContentRect());
            xray.AddSubview(overlay);
            overlay.SetTouchSwallowed(true);

            xray.Object.StringValue("img", "");
            xray.Object.TempObject("back", null);

            xray.SkewY = 0.25f;
            xray.ApplyUniformScale(0.6f);

            // The "xraysolo" monitor gets an opposite skew. This check runs before the skew is
            // scaled by half the object height below.
            if (ExtensionMethods.MyExtensions.IsEqualToString(xray.Object.Name, "xraysolo")) {
                xray.SkewY = -0.23f;
                xray.ApplyUniformScale(0.6f);
            }

            xray.SkewY = xray.SkewY * xray.Object.Height / 2f;

            // "screen0" holds the view whose Center drives panning. "screen1" holds the bed whose
            // "xray_positions" are inspected.
            var screen = xray.RoomView.FindViewByName("xray_screen1");
            xray.Object.TempObject("screen0", screen);

            screen = xray.RoomView.FindViewByName("xray_screen2");
            xray.Object.TempObject("screen1", screen);
        }

        public static void MPC_xray_screen(ObjectView xray) {
            Xray_screen(xray);
        }
        /// <summary>
        /// The image is chosen only when exactly one object is on the bed. With none or several,
        /// the current image is hidden.
        /// </summary>
        public static void Xray_screen(ObjectView xray) {
            PageFlipper screen = null;
            ObjectView control = null;
            DHObject person = null;
            ObjectList container = null;

            screen = xray.Object.TempObject("back") as PageFlipper;
            control = xray.Object.TempObject("screen0") as ObjectView;

            var bed = xray.Object.TempObject("screen1") as ObjectView;
            object onBed = null;
            if (bed != null)
                onBed = bed.Object.GetObjectsOn("xray_positions");
            container = onBed as ObjectList;

            if (container != null && container.Count == 1)
            {
                person = container[0] as DHObject;

                if (screen != null)
                    screen.GetSceneParent().SetHidden(false);

                // A doctor on the bed hides the monitor. Nurses and visitors get monitor_1. A
                // patient whose worn top is open gets monitor_2. Everyone else gets monitor_off.
                if (ExtensionMethods.MyExtensions.IsEqualToString(person.PersonType, "doctor"))
                {
                    if (screen != null)
                        screen.GetSceneParent().SetHidden(true);
                }
                else if (ExtensionMethods.MyExtensions.IsEqualToString(person.PersonType, "nurse")
                    || ExtensionMethods.MyExtensions.IsEqualToString(person.PersonType, "visitor"))
                {
                    _setXrayScreenTo(xray, "home_hospital_demo.ui.monitor_1");
                }
                else if (ExtensionMethods.MyExtensions.IsEqualToString(person.PersonType, "patient")
                    && ((DHObject)person.Wearing["top"]).BoolValue("open"))
                {
                    _setXrayScreenTo(xray, "home_hospital_demo.ui.monitor_2");
                }
                else
                {
                    _setXrayScreenTo(xray, "home_hospital_demo.ui.monitor_off");
                }

                // The sprite is read again because _setXrayScreenTo may have replaced it.
                screen = xray.Object.TempObject("back") as PageFlipper;
            }
            else if (screen != null)
            {
                screen.GetSceneParent().SetHidden(true);
            }

            if (screen == null)
                return;

            var x = screen.GetDisplayRect().Size.Width;
            var y = screen.GetDisplayRect().Size.Height;
            // Panning maps head Y over 390–425 to image X, and head X over 320–590 to image Y,
            // which matches the clamps in Xray_machine_position. For example, with an 800-wide
            // image and a 200-wide view, Y=390 gives -(600)+400 = -200 and Y=425 gives 400.
            screen.SetLogicalPosition(new CCPoint((1f - (control.Object.Center.Y - 390f) / 35f) * -(x - xray.Object.Width) + x / 2f, (control.Object.Center.X - 320f) / 270f * -(y - xray.Object.Height) + y / 2f));

            // Opacity is set on each call to 0.85 plus a random offset, which gives a flicker.
            xray.SetOpacityValue(0.85f + PlatformHelper.NextRandom() % 15 / 10f);
        }

        /// <summary>
        /// Returns early when the image is unchanged, so repeated calls do not rebuild the sprite.
        /// </summary>
        public static void _setXrayScreenTo(ObjectView screen, string img) {
            if (ExtensionMethods.MyExtensions.IsEqualToString(screen.Object.String("img"), img))
                return;

            var sprite = (PageFlipper)screen.Object.TempObject("back");
            if (sprite != null) {
                sprite.RemoveFromSuperview();
            }

            screen.Object.StringValue("img", img);

            sprite = new PageFlipper(TextureSprite.FromTextureName(img));
            // The new sprite goes under the view's first subview on layer 10 and is stored as
            // "back" for later panning.
            screen.GetSubviewList()[0].AddSubview(sprite);
            sprite.layoutController.SetLayerIndex(10);
            screen.Object.TempObject("back", sprite);
        }

        /// <summary>
        /// Refuses to print when the bed is empty, when the printer's sound is still playing, or
        /// when a lone doctor is on the bed. Two or more objects still print.
        /// </summary>
        public static void Take_xray(ObjectView view)
        {
            var sequence = new CenterSequence();
            sequence.FirstView = view;

            var bed = sequence.FirstView.RoomView.FindViewByName("xray_screen2");
            object onBed = bed.Object.GetObjectsOn("xray_positions");
            if (((ObjectList)onBed).Count == 0)
                return;

            var mv = sequence.FirstView.RoomView.FindViewByName("xray_machine_result_machine");
            if (mv.SoundPlaying)
                return;

            onBed = bed.Object.GetObjectsOn("xray_positions");
            var xray = onBed as ObjectList;
            if (xray != null && xray.Count == 1
                && ExtensionMethods.MyExtensions.IsEqualToString((xray[0] as DHObject).PersonType, "doctor"))
                return;

            sequence.FirstView.RoomView.GetSound("xray_machine_result_paper", false);
            mv.PlaySound();

            // The paper is a copy of the printer's first child model, placed at (20,10) inside the
            // printer.
            var xray_result = (mv.GetSubviewList()[0] as ObjectView).Object.Copy();
            sequence.SecondView = new ObjectView(xray_result);
            mv.AddSubview(sequence.SecondView);
            sequence.SecondView.SetLogicalPosition(new CCPoint(20f, 10f));

            var screen = sequence.SecondView.RoomView.FindViewByName("xray_screen1");

            // The print image comes from the monitor name. For example,
            // "home_hospital_demo.ui.monitor_2" becomes "home_hospital_demo.ui.print_2".
            var background_name = sequence.SecondView.RoomView.FindViewByName("xray_machine_result_mouse").Object.String("img");
            background_name = background_name.Replace(".ui.monitor_", ".ui.print_");
            sequence.SecondView.Object.StringValue("back", background_name);

            var texture = TextureSprite.FromTextureName(background_name);
            float height = texture.GetContentSize().Height;
            float width = texture.GetContentSize().Width;

            // This is the same formula as in Xray_screen, applied to the print texture and the
            // paper size, and read from the "xray_screen1" head. The result is stored as "x"/"y".
            var offset = new CCPoint((1f - (screen.Object.Center.Y - 390f) / 35f) * -(width - sequence.SecondView.Object.Width) + width / 2f, (screen.Object.Center.X - 320f) / 270f * -(height - sequence.SecondView.Object.Height) + height / 2f);

            sequence.SecondView.Object.ValueValue("x", (double)offset.X);
            sequence.SecondView.Object.ValueValue("y", (double)offset.Y);

            // The paper stays hidden and ignores touches until the animations show it.
            sequence.SecondView.SetTouchEnabled(false);
            sequence.SecondView.SetHidden(true);

            // A short pass runs ApplyHalfScale. After the printer holds the paper, a second pass
            // runs ShowAtOffset and finishes with OnDone.
            SceneNode.RunAnimationCore(0.1, 0d, EaseType.Linear, sequence.ApplyHalfScale, null);

            mv.Hold(sequence.SecondView, "paper");
            sequence.SecondView.Object.Position_state = "xray_machine_result_machine";
            sequence.SecondView.SetLogicalPosition(new CCPoint(20f, 10f));

            SceneNode.RunAnimationCore(4d, 3.5, EaseType.Linear, sequence.ShowAtOffset, sequence.OnDone);
        }
    }
}
