/*
 * Callbacks for scene objects, each taking an ObjectView and reading or writing properties on its
 * Object. The three lift-signal routines look up a cabin through a key stored on the arrow, hide
 * the arrow while its doors close, and otherwise blink it by comparing the current UTC millisecond
 * with 400. Create_footprints spawns a trail of footprint copies across the room, and
 * Init_footprint sets each one's opacity from its rotation value and destroys it five minutes
 * after its stored creation time. Spraycleaner counts side-to-side motion reversals in
 * last_sprite_frame and last_puff_time, and on the fourth it spawns a puff that Spraypuff grows,
 * fades and moves on each call.
 */
using System;
using CocosSharp;
using Microsoft.Xna.Framework;
using ExtensionMethods;
using App.Options;
using DictionaryTypes;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        /// <summary>
        /// Shows the arrow only during milliseconds 0 to 400 of each UTC second, and only when the
        /// cabin's current_floor matches the decoded string; for example, it is shown at
        /// millisecond 250 and hidden at 700.
        /// </summary>
        public static void Lift_signal_down(ObjectView arrow)
        {
            var cabin = DeviceReport.GetCachedObject(arrow.Object.String(ResourceDecoder.ReadResourceString(20830)));
            if (cabin.Bool("areDoorsClosing"))
            {
                arrow.SetHidden(true);
                return;
            }
            if (cabin.String("current_floor").IsEqualToString(ResourceDecoder.ReadResourceString(21106)))
            {
                var now = DateTime.UtcNow;
                if (now.Millisecond > 400)
                {
                    arrow.SetHidden(true);
                }
                else
                {
                    arrow.SetHidden(false);
                }
            }
            else
            {
                arrow.SetHidden(true);
            }
        }

        /// <summary>
        /// Blinks in the opposite phase to the up and down arrows, visible above millisecond 400,
        /// so it alternates with them.
        /// </summary>
        public static void Lift_signal(ObjectView arrow)
        {
            var cabin = DeviceReport.GetCachedObject(arrow.Object.String(ResourceDecoder.ReadResourceString(20830)));
            // Only this routine hides the arrow when current_floor is missing before comparing it.
            if (cabin.Bool("areDoorsClosing") || cabin.String("current_floor") == null)
            {
                arrow.SetHidden(true);
                return;
            }
            if (cabin.String("current_floor").IsEqualToString("ground_floor_lift") && arrow.Object.Value(ResourceDecoder.ReadResourceString(5058)) == 0)
            {
                arrow.SetHidden(true);
                return;
            }
            if (cabin.String("current_floor").IsEqualToString(ResourceDecoder.ReadResourceString(21106)) && arrow.Object.Value(ResourceDecoder.ReadResourceString(5058)) == 1)
            {
                arrow.SetHidden(true);
                return;
            }
            var now = DateTime.UtcNow;
            if (now.Millisecond <= 400)
            {
                arrow.SetHidden(true);
            }
            else
            {
                arrow.SetHidden(false);
            }
        }

        /// <summary>
        /// Same timing as Lift_signal_down, but keyed on ground_floor_lift instead of the decoded
        /// floor name.
        /// </summary>
        public static void Lift_signal_up(ObjectView arrow)
        {
            var cabin = DeviceReport.GetCachedObject(arrow.Object.String(ResourceDecoder.ReadResourceString(20830)));
            if (cabin.Bool("areDoorsClosing"))
            {
                arrow.SetHidden(true);
            }
            else if (cabin.String("current_floor").IsEqualToString("ground_floor_lift"))
            {
                var now = DateTime.UtcNow;
                if (now.Millisecond > 400)
                {
                    arrow.SetHidden(true);
                }
                else
                {
                    arrow.SetHidden(false);
                }
            }
            else
            {
                arrow.SetHidden(true);
            }
        }

        public static void Init_closet(ObjectView closet)
        {
            closet.SetTouchSwallowed(true);
        }

        public static void Init_footprint(ObjectView footprint)
        {
            // Opacity comes from the rotation value, which Create_footprints starts at 0.07 and
            // then changes by 0.08 per copy.
            footprint.SetOpacityValue(footprint.Object.Value("rotation"));
            if (footprint.Object.Bool("is_mirror"))
            {
                ((CCNode)footprint).ScaleX = -1;
            }
            DateTime? creation = footprint.Object.ObjectValue("create_time").Unwrap() as DateTime?;
            DateTime now = DateTime.UtcNow;
            // create_time is stored by Create_footprints as DateTime.UtcNow, so the difference is
            // the age of the footprint.
            var diff = now.Subtract((DateTime)creation);
            // 300 seconds means footprints older than five minutes are removed when this runs.
            if(diff.TotalSeconds > 300)
            {
                footprint.Destroy();
            }
        }

        public static void Create_footprints(ObjectView view)
        {
            // Continues only when the random remainder is 10 or less, so most calls return without
            // spawning.
            if (PlatformHelper.NextRandom() % 100 > 10)
            {
                return;
            }
            // Caps the room at a handful of printfoot objects before another trail is added.
            if (view.Object.Room.FindObjectsByType("printfoot").Count > 5)
            {
                return;
            }
            var image = new PlistDictionary();
            image.SetObjectForKey("printfoot", ResourceDecoder.ReadResourceString(14230));
            image.SetObjectForKey("printfoot", ResourceDecoder.ReadResourceString(2658));
            if (PlatformHelper.NextRandom() % 100 <= 50)
            {
                image.SetObjectForKey("left_printfoot", "name");
            }
            else
            {
                image.SetObjectForKey(ResourceDecoder.ReadResourceString(21300), "name");
            }
            image.SetObjectForKey(ResourceDecoder.ReadResourceString(21332), ResourceDecoder.ReadResourceString(21364));
            image.SetValueForKey(0, "is_active");
            // Gives a z-order between 580 and 739 for a non-negative random value.
            image.SetValueForKey(580 + PlatformHelper.NextRandom() % 160, "zorder");
            image.SetValueForKey(1, ResourceDecoder.ReadResourceString(5178));
            image.SetValueForKey(0.07, "rotation");
            // Mirrors when the remainder is 5 to 9.
            image.SetValueForKey(PlatformHelper.NextRandom() % 10 > 4, "is_mirror");
            image.SetObjectForKey((object)DateTime.UtcNow, "create_time");
            var new_object = new DHObject(image, view.Object.Room);
            view.Object.Room.AddObject(new_object);
            float x = (int)new_object.Center.X;
            int y = (int)new_object.Center.Y;
            float rot = new_object.Value("rotation");
            // Steps right by 1.2 widths per copy until x reaches the room scale factor minus 150;
            // with width 50, start 100 and scale factor 1000, copies land at 160, 220 and so on up
            // to 880.
            while (x < view.Object.Room.GetScaleFactor() - 150)
            {
                x += new_object.Width * 1.2f;
                var copy = new_object.Copy();
                view.Object.Room.AddObject(copy);
                // Jitters each copy vertically by between -10 and +9.
                y += PlatformHelper.NextRandom() % 20 - 10;
                copy.Center = new CCPoint(x, y);
                // Rotation grows by 0.08 per copy on the left half and shrinks on the right half.
                if (x > view.Object.Room.GetScaleFactor() / 2)
                {
                    rot -= 0.08f;
                }
                else
                {
                    rot += 0.08f;
                }
                copy.ValueValue("rotation", rot);
            }
            // Views are synced once, after all copies have been added.
            view.RoomView.SyncViewsWithLevel();
        }

        public static void Spraycleaner(ObjectView spray)
        {
            int last_frame = (int)spray.Object.Value("last_sprite_frame");
            int previous_frame = last_frame;
            // last_puff_time holds Unix milliseconds, so elapsed is the time since the last saved
            // frame change.
            var elapsed = DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeMilliseconds((long)spray.Object.NumberValue("last_puff_time"));
            // A pause of over one second restarts the gesture count.
            if (elapsed.TotalMilliseconds / 1000 > 1)
            {
                last_frame = 0;
            }
            if (last_frame < 3 && elapsed.TotalMilliseconds / 1000 < 0.1)
            {
                spray.Object.BoolValue("is_spraying", false);
            }
            // Vector_squared above 100 means a speed above 10, so slow drags do not advance the
            // count.
            if (spray.Object.Vector_squared > 100)
            {
                // Frames 0 to 4 count direction reversals: right after a 0.5 second rest, then
                // left, right and left.
                if (last_frame == 0)
                {
                    if (elapsed.TotalMilliseconds / 1000 > 0.5 && spray.Object.Vector_x > 0)
                    {
                        last_frame = 1;
                    }
                }
                else if (last_frame == 1)
                {
                    if (spray.Object.Vector_x < 0)
                    {
                        last_frame = 2;
                    }
                }
                else if (last_frame == 2)
                {
                    if (spray.Object.Vector_x > 0)
                    {
                        last_frame = 3;
                    }
                }
                else if (last_frame == 3)
                {
                    if (spray.Object.Vector_x < 0)
                    {
                        last_frame = 4;
                    }
                }
            }
            // The fourth reversal completes a puff. The smoke drifts left at 5 per call, starts at
            // 0.85 opacity and is tagged with the puff class.
            if (last_frame == 4)
            {
                last_frame = 0;
                spray.Object.BoolValue("is_spraying", true);
                spray.PlaySound();
                var smoke = CreateSmokePuff(spray);
                smoke.Vector_x = -5;
                spray.RoomView.FindViewForObject(smoke).SetOpacityValue(0.85f);
                smoke.StringValue("class", "puff");
            }
            // Saving only on change keeps last_puff_time at the last transition, which the timing
            // checks above measure against.
            if (last_frame != previous_frame)
            {
                spray.Object.ValueValue("last_sprite_frame", last_frame);
                spray.Object.NumberValue("last_puff_time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            }
        }

        public static void Spraypuff(ObjectView smoke)
        {
            var sprite = smoke.Object;
            if (smoke.GetOpacityValue() < 0.001)
            {
                smoke.Destroy();
            }
            // The 0.85 start opacity is clipped to 0.6 here. At 0.03 less per call, the puff fades
            // out in about 20 calls while growing 0.04 in scale each time.
            if (smoke.GetOpacityValue() > 0.6)
            {
                smoke.SetOpacityValue(0.6f);
            }
            smoke.ApplyUniformScale(smoke.GetScaleXValue() + 0.04f);
            smoke.SetOpacityValue(smoke.GetOpacityValue() - 0.03f);
            sprite.Center = new CCPoint(sprite.Center.X + sprite.Vector_x, sprite.Center.Y + sprite.Vector_y);
            // Layer index follows depth, scaled by 200.
            smoke.layoutController.SetLayerIndex((int)sprite.Depth * 200);
            smoke.SetLogicalPosition(sprite.Center);
        }

        public static void Glass_surface(ObjectView glass)
        {
            var marks = new CCRawList<SceneNode>(glass.GetSubviewList(), false);
            foreach (var spray in marks)
            {
                // Only marks at X scale exactly 1 fade, by 0.002 per call; from full opacity that
                // takes about 475 calls to pass the 0.05 cut-off.
                if (spray.GetScaleXValue() == 1)
                {
                    spray.SetOpacityValue(spray.GetOpacityValue() - 0.002f);
                }
                if (spray.GetOpacityValue() < 0.05)
                {
                    ((ObjectView)spray).Destroy();
                }
            }
        }

        public static void Ceiling_fan_switch(ObjectView fan)
        {
            var is_running = fan.Object.Bool("is_running");
            // Flips is_running on each call.
            fan.Object.BoolValue("is_running", !is_running);
            fan.RoomView.GetSound("color_running", false);
        }

        public static void Ceiling_fan(ObjectView fan)
        {
            fan.SetHidden(true);
        }
        /// <summary>
        /// Instance entry point that passes the view straight to Book_write.
        /// </summary>
        public void MPC_book_write(ObjectView book)
        {
            Book_write(book);
        }

    }
}
