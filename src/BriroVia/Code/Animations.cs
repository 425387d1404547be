using System;
using Assets;
using Drawing;
using ExtensionMethods;

namespace BriroVia
{
    partial class Animations
    {
        /// <summary>
        /// Each call moves the "time_left" countdown by the pending "time_remaining_mod", then
        /// resets that mod to -1.5, so with no other input the value drops by 1.5 per call and is
        /// kept between 0 and 300.
        /// </summary>
        public static void Cook(ObjectView view)
        {
            float time_left = (float)view.Object.NumberValue("time_left");
            float previous = time_left;

            if (time_left > 0)
            {
                if (view.Object.StringValue("animation") != null)
                    view.PlayBackgroundSound(view.Object.StringValue("animation")).SetVolume(0.1f);
                // Setting previous to -1 makes the comparison after clamping always differ, so a
                // positive time is written back even when it did not change.
                previous = -1f;
            }

            time_left += (float)view.Object.NumberValue("time_remaining_mod");
            // The mod is consumed here; anything that adds time must set it again before the next
            // call.
            view.Object.NumberValue("time_remaining_mod", -1.5);

            if (time_left > 300)
                time_left = 300;
            if (time_left < 0)
                time_left = 0;

            // With time_left at 0 and a zero mod, previous stays 0 and no write happens.
            if (time_left != previous)
                view.Object.NumberValue("time_left", time_left);

            if (view.BackgroundSound == null)
                return;

            // Volume follows the remaining time, e.g. 150 gives 0.5.
            view.BackgroundSound.SetVolume(time_left / 300f);

            if (view.Object.IsHeld)
            {
                // If the holder carries the same "animation" string, the sound is muted.
                if (view.Object.held_by.StringValue("animation") != null &&
                    view.Object.held_by.StringValue("animation").IsEqualToString(view.Object.StringValue("animation")))
                {
                    view.BackgroundSound.SetVolume(0f);
                }
            }
        }

        /// <summary>
        /// Works on the first subview only, returning early when there is none.
        /// </summary>
        public static void Blanket_top_bunk(ObjectView view)
        {
            if (view.GetSubviewList().Count == 0)
            {
                return;
            }
            ObjectView o = (ObjectView)view.GetSubviewList()[0];
            if (o == null)
            {
                return;
            }

            string state = o.Object.State.ToString();
            bool moving = false;
            bool moving2 = false;
            // Looks for resting "arrow" objects at "recreation_bunk_01" with zero Vector_y; depth
            // 585 sets moving and depth 586 sets moving2.
            foreach (DHObject obj in o.Object.Room.Objects)
            {
                if (!obj.IsType("arrow"))
                    continue;
                if (obj.Moving)
                    continue;
                if (obj.Position_state.Equals("recreation_bunk_01"))
                {
                    if (obj.Vector_y == 0)
                        if (obj.Depth == 585)
                        {
                            moving = true;
                            continue;
                        }
                        else if (obj.Depth == 586)
                        {
                            moving2 = true;
                            continue;
                        }
                }
            }

            if (!moving && !moving2)
            {
                o.Object.State = "";
            }
            else
            {
                o.Object.State = "596";
            }

            // The 0.8 squash applies only when just the 586 arrow is found.
            if (moving2 && !moving)
            {
                view.ScaleY = 0.8f;
            }
            else
            {
                view.ScaleY = 1.0f;
            }

            // The image and linked sprite are rebuilt only when the state has changed.
            if (state.Equals(o.Object.State))
            {
                return;
            }

            o.UpdateImage();
            view.Object.StringValue("blanket_top_bunk", o.Object.CurrentImageFile());
            Assets.TextureSprite texture = Assets.TextureSprite.FromTextureName(o.Object.CurrentImageFile());
            Drawing.SpriteNode sprite = new Drawing.SpriteNode();
            // The sprite frame matches the texture's full content size at the origin.
            sprite.SetFrame(CGRect.Make(0f, 0f, texture.GetContentSize().Width, texture.GetContentSize().Height));
            sprite.SetContent(texture.GetSprite());
            view.layoutController.SetLinkedNode(sprite);
        }
    }
}
