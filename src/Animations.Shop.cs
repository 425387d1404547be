/*
 * Per-object behaviour handlers for a shop scene, each driving the ObjectView it is given. At init
 * a mouse sits beside a random cheese that is not on a surface. On each later call it flips
 * between two images at random and flees once any moving view comes near it horizontally. A closed
 * door rings a bell view, and a flag guards the bell's swing. The scales init builds red text
 * labels and stores them as temp objects on the object named FsDivider; other handlers smooth a
 * weight total and cycle a divider value, and a sign blinks by the clock.
 */
using App.Options;
using CocosSharp;
using ColorPalette;
using Easing;
using ExtensionMethods;
using LabelControls;
using NamedValues;
using Scene;
using System;
using System.Collections.Generic;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        public static void Mouse_init(ObjectView mouseView)
        {
            List<DHObject> cheeses = mouseView.RoomView.Level.FindObjectsByName("Cheese");
            // The loop walks a copy so that cheeses can be removed without breaking the
            // enumeration; cheeses resting on a surface are dropped.
            foreach (DHObject find in new List<DHObject>(cheeses))
            {
                if (find.OnSurface != null)
                {
                    cheeses.Remove(find);
                }
            }

            if (cheeses.Count == 0)
            {
                mouseView.SetHidden(true);
                return;
            }
            mouseView.Object.State = "";

            // The random value modulo the count picks an index, so 3 cheeses and a draw of 7
            // choose index 1.
            DHObject goTo = cheeses[PlatformHelper.NextRandom() % cheeses.Count];

            if (goTo.State.IsEqualToString("Clearing"))
            {
                goTo.Value("Amount");
            }

            // The "Lock" check runs before the empty-state check, so each call advances one step:
            // "" becomes "Lock" and "Lock" becomes "Clearing", never both at once.
            if (goTo.State.IsEqualToString("Lock"))
            {
                goTo.State = "Clearing";
            }

            if (goTo.State.IsEqualToString(""))
            {
                goTo.State = "Lock";
            }

            mouseView.RoomView.FindViewForObject(goTo).UpdateImage();

            // X is the cheese centre plus half the mouse width, truncated and then offset by 0.5.
            // For example, centre 100.3 and width 20 give (int)110.3 + 0.5 = 110.5. Y sits 8 above
            // the cheese centre.
            mouseView.Object.Center = new CCPoint((int)(goTo.Center.X + mouseView.Object.Width / 2f) + .5f, goTo.Center.Y + 8);

            mouseView.Object.Depth = goTo.Depth + 1;
            mouseView.SetLogicalPosition(mouseView.Object.Center);

            // The layer index is depth times 200, so a cheese at depth 2 puts the mouse at depth 3
            // and layer 600.
            mouseView.layoutController.SetLayerIndex((int)mouseView.Object.Depth * 200);
            mouseView.SetHidden(false);
        }

        public static void Mouse(ObjectView mouseView)
        {
            if (mouseView.IsHidden()) return;
            // Mouse_touch disables touch, so a scared mouse stops reacting here.
            if (!mouseView.IsTouchEnabled()) return;

            // Only a remainder of 9 selects "Revival"; the other nine remainders restore the plain
            // image.
            if (PlatformHelper.NextRandom() % 10 > 8)
            {
                mouseView.Object.State = "Revival";
            }
            else
            {
                mouseView.Object.State = "";
            }
            mouseView.UpdateImage();

            // An object named "ObjectToSpawn" still swaps images but never checks for nearby
            // movers.
            if (mouseView.Object.Name.IsEqualToString("ObjectToSpawn")) return;

            foreach (ObjectView v in mouseView.RoomView.GetSubviewList())
            {
                if (v == null) continue;
                if (!v.Object.Moving) continue;

                CCPoint vPos = v.GetLogicalPosition();
                CCPoint mousePos = mouseView.GetLogicalPosition();

                // Only the horizontal distance counts. The first moving view within 200 units
                // makes the mouse flee and play its sound, and the scan stops there.
                if (Math.Abs(vPos.X-mousePos.X)<200)
                {
                    Mouse_touch(mouseView); mouseView.PlaySound();
                    return;
                }
            }
        }

        public static void Mouse_touch(ObjectView mouseView)
        {
            if (mouseView.Object.Name.IsEqualToString("ObjectToSpawn"))
            {
                mouseView.RoomView.GetSound("I'm scared!",false);
            }

            mouseView.SetTouchEnabled(false);
            // The large layer index raises the fleeing mouse above the other views.
            mouseView.layoutController.SetLayerIndex(140000);

            mouseView.Object.State = "Scared";
            mouseView.UpdateImage();

            ObjectView whatHappens = mouseView;

            // A 0.9-length ease-out animation runs. Its first callback returns the mouse to the
            // neutral state and image, and the second does nothing.
            SceneNode.RunAnimationCore(.9, 0, EaseType.EaseOut,
                 delegate
                 {
                     whatHappens.Object.State = "";
                     whatHappens.UpdateImage();
                 },
                delegate
                { 
                }
            );
        }

        public static void Fs_opendoor(ObjectView door)
        {
            // An open door does nothing, and a closed one rings the bell only if a view named
            // "FsDoorbell" exists.
            if (door.Object.Open) return;

            ObjectView bell = door.RoomView.FindViewByName("FsDoorbell");
            if (bell == null)
            {
                return;
            }
            Fs_doorbell(bell);
        }
        public static void Fs_doorbell(ObjectView bell)
        {
            // The flag blocks a new swing while one is running; the animation's second callback
            // clears it.
            if (bell.Object.Bool("is_set_animation"))
            {
                return;
            }

            CCPoint c = new CCPoint(.5f, .5f);
            // When the anchor is at the centre, the view is lowered by half its height and pivoted
            // at (0.99, 0), so its rotation turns about the lower right corner.
            if (c.Equals(bell.layoutController.GetEffectiveAnchor()))
            {
                bell.AwaitingPlacing = false;

                bell.SetLogicalPosition(new CCPoint(bell.GetLogicalPosition().X, bell.GetLogicalPosition().Y - bell.Object.Height / 2f));

                bell.layoutController.SetPivot(new CCPoint(.99f, 0f));
            }

            bell.Object.BoolValue("is_set_animation", true);
            bell.PlaySound();

            bell.ResetTransform();
            SceneNode.RunAnimationCore(.3, 0, EaseType.PingPong,
            () => bell.ResetTransform(),
             delegate
             {
                 bell.Object.BoolValue("is_set_animation", false);
             });
        }

        public static void MPC_fs_scales_set(ObjectView scales)
        {
            Fs_scales_set(scales);
        }
        public static void Fs_scales_set(ObjectView scales)
        {
            DHObject divider = DeviceReport.GetObjectsByName()["FsDivider"];
            // The divider value cycles from 1 to 9: 9 + 1 = 10 exceeds 9 and wraps back to 1. The
            // label stored as "b_label" shows the new value.
            float v = divider.Value("is_open") + 1;
            if (v > 9) v = 1;
            divider.ValueValue("is_open", v);
            ((TextLabel)divider.TempObject("b_label")).SetText(v.ToString());
        }

        public static void Flash_sign(ObjectView sign)
        {
            // Time is counted in half-second steps, and a step index divisible by 3 hides the
            // sign. For example, 12.4 s gives 24, which is hidden, so the sign is off for 0.5 s of
            // every 1.5 s.
            if ((int)((DateTime.UtcNow.Second + ((float)DateTime.UtcNow.Millisecond / 1000)) * 2) % 3 == 0)
            {
                sign.SetHidden(true);
            }
            else { sign.SetHidden(false); }
        }

        public static void Fs_scales_init(ObjectView scales)
        {
            TextLabel label1 = new TextLabel(CGRect.Make(40, 137, 37, 12));
            label1.SetSelected(false);
            label1.SetData(NamedFloat.Create("arial", 12f));
            label1.SetTextColor(Colors.Red());
            label1.SetFillColor(CCColor4B.Transparent);
            label1.SetAlignment(CCTextAlignment.Right);
            label1.SetText($"000");
            scales.AddSubview(label1);

            // Labels one, two and four are stored on the FsDivider object under "n_label",
            // "n_label_2" and "b_label"; label three is not stored.
            DHObject scalesObject = DeviceReport.GetObjectsByName()["FsDivider"];
            scalesObject.TempObject("n_label", label1);

            TextLabel label2 = new TextLabel(CGRect.Make(24, 37, 22, 6));
            label2.SetSelected(false);
            label2.SetData(NamedFloat.Create("arial", 6f));
            label2.SetTextColor(Colors.Red());
            label2.SetFillColor(CCColor4B.Transparent);
            label2.SetAlignment(CCTextAlignment.Left);
            label2.SetText($"Co2:99999");
            scales.AddSubview(label2);

            scalesObject.TempObject("n_label_2", label2);

            TextLabel label3 = new TextLabel(CGRect.Make(23, 15, 17, 6));
            label3.SetSelected(false);
            label3.SetData(NamedFloat.Create("arial", 6f));
            label3.SetTextColor(Colors.Red());
            label3.SetFillColor(CCColor4B.Transparent);
            label3.SetAlignment(CCTextAlignment.Left);
            label3.SetText($"02:999");
            scales.AddSubview(label3);

            TextLabel label4 = new TextLabel(CGRect.Make(23, 26, 17, 6));
            label4.SetSelected(false);
            label4.SetData(NamedFloat.Create("arial", 6f));
            label4.SetTextColor(Colors.Red());
            label4.SetFillColor(CCColor4B.Transparent);
            label4.SetAlignment(CCTextAlignment.Left);
            label4.SetText($"B:999");
            scales.AddSubview(label4);
            scalesObject.TempObject("b_label", label4);

            // "is_open" starts at 1, so the first Fs_scales_set call shows 2.
            scalesObject.ValueValue("is_open", 1d);
        }

        public static void MPC_fs_scales(ObjectView scales)
        {
            // This shows the stored "nibbling" value and its product with "is_open" directly,
            // without the smoothing that Fs_scales applies.
            double mult = scales.Object.Value("nibbling");
            (scales.Object.TempObject("n_label") as TextLabel).SetText(mult.ToString());
            (scales.Object.TempObject("n_label_2") as TextLabel).SetText((mult * scales.Object.Value("is_open")).ToString());
        }

        public static void Fs_scales(ObjectView scales)
        {
            float a = 0; float tweener = 0;

            foreach (SceneNode cCNode in scales.CollectDescendants())
            {
                if (cCNode == scales) continue;
                if (!(cCNode is ObjectView)) continue;

                ObjectView o1 = cCNode as ObjectView;
                // Views that are moving, or that are held by something moving, add no weight.
                if (o1.Object.Moving) continue;
                if (o1.Object.Held_by.Moving) continue;

                float b = o1.Object.Value("extra_slot");
                // Without an "extra_slot" value the weight is area / 5000, so a 100 by 50 object
                // weighs 1.
                if (b == 0) b = o1.Object.Width * o1.Object.Height / 5000f;

                if (o1.Object.IsType("FlowerPot"))
                {
                    // A flower pot's weight is scaled by its "n_water" percentage, so 50 halves
                    // it.
                    b = b * o1.Object.Value("n_water") / 100f;
                }

                // A state such as "Scale2" scales the weight by (4 - 2) / 4 = 0.5. The digit 4 is
                // treated as 3.5, which leaves 0.125 instead of 0. The length check keeps
                // Substring(5, 1) in range.
                if (o1.Object.State.Length > 5)
                {
                    if (o1.Object.State.Substring(0,5).IsEqualToString("Scale"))
                    {
                        tweener = (float)Convert.ToInt16(o1.Object.State.Substring(5, 1)) ;
                        if (tweener == 4f) tweener = 3.5f;

                        b *= (4f - tweener) / 4f;
                    }
                }

                a += b;
            }

            float nibblings = scales.Object.Value("nibbling");
            // Each call moves the stored value 1/20 of the way toward the new total, so 0 rising
            // toward 10 becomes 0.5.
            nibblings += (a - nibblings) / 20f;
            scales.Object.ValueValue("nibbling", nibblings);

            TextLabel l1 = scales.Object.TempObject("n_label") as TextLabel;
            // If either label is missing, the method returns before the scales are moved.
            if (l1 == null) return;
            l1.SetText(nibblings.ToString());

            TextLabel l2 = scales.Object.TempObject("n_label_2") as TextLabel;
            if (l2 == null) return;
            l2.SetText((nibblings*scales.Object.Value("is_open")).ToString());

            // The clamp to 7 limits only the position offset; the stored "nibbling" value keeps
            // its full size.
            if (nibblings > 7) nibblings = 7;
            scales.SetLogicalPosition(new CCPoint(scales.Object.Center.X, scales.Object.Center.Y + nibblings));
        }
    }
}
