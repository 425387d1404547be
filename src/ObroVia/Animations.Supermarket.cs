/*
 * Animation behaviours for supermarket objects, each taking the ObjectView it drives: a roller
 * belt that carries items and sets its hum volume from how much it moved, a scanner laser fade,
 * trolley physics with damping, wall bounces and pushes from tall neighbours, and two hour-based
 * timers for flowers. Sm_trolley scales every velocity change by the frame delta so its motion
 * holds at any frame rate. Wilter and Flower_bucket read and write the same stored timestamp key.
 * Wilter makes a one-way state change, while Flower_bucket restamps the time and refills itself
 * each hour.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using Scene;
using Easing;
using Resources;
using AnimationPlayback;
using Utilities;
using Collections2;

namespace BriroVia
{
    internal partial class Animations
    {
        public static void Sm_rollers(ObjectView objectView)
        {
            // One offset object is shared by every pulse made in this call, so all items tilt to
            // the same angle.
            var offsetData = new HoverOffsetData();

            var sound = objectView.BackgroundSound;
            // The loop sound starts silent; the volume rules at the end raise it once items move.
            if (sound == null)
            {
                sound = objectView.PlayBackgroundSound(ResourceDecoder.ReadResourceString(22422));
                sound.SetVolume(0f);
            }

            float blocked_length = 0f;
            offsetData.Offset = 4f;

            DHObject rollers = objectView.Object;
            float left = 0f, right = rollers.Width;

            foreach (ObjectView item in objectView.GetSubviewList())
            {
                // The pulse is built before the skip checks, so skipped items also get one, but it
                // is used only in the bounce branch.
                var pulse = new HoverPulse();
                pulse.offsetData = offsetData;
                pulse.view = item;

                if (item == objectView)
                {
                    continue;
                }
                if (item.Object.Moving)
                {
                    continue;
                }

                // Only the item's right edge is tested against the range from 0 to the roller
                // width, so an item rides the belt until that edge passes the end.
                float childright = item.Object.Center.X + item.Object.Width / 2f;
                if (childright > left && childright < right)
                {
                    // Speed grows by 0.1 per call while on the belt, and the Y term adds a slight
                    // slope that grows with X.
                    item.Object.Vector_x += 0.1f;
                    item.Object.Center = new CCPoint(item.Object.Center.X + item.Object.Vector_x, item.Object.Center.Y + 0.002f * item.Object.Center.X);
                    blocked_length += item.Object.Vector_x;
                    item.SetLogicalPosition(item.Object.Center);
                    item.SetRotationDegrees(offsetData.Offset);
                }
                else if (item.Object.Vector_x > 0.5)
                {
                    sound.SetVolume(sound.GetVolume() * 0.5f);
                    objectView.PlaySound();
                    SceneNode.RunAnimationCore(0.1, 0d, EaseType.SineInOut, new Action(pulse.PulseUp), new Action<bool>(pulse.ReturnToOffset));
                    item.Object.Vector_x = 0f;
                }
            }

            // The summed step sets a minimum volume. For example, two items moving 1.0 each give
            // 2.0, so the volume becomes at least 0.2.
            blocked_length /= 10f;

            if (sound.GetVolume() < blocked_length)
            {
                sound.SetVolume(blocked_length);
            }
            else
            {
                // With nothing moving, the volume fades by 0.005 per call and is clamped at zero
                // below.
                sound.SetVolume(sound.GetVolume() - 0.005f);
            }

            if (sound.GetVolume() < 0f)
            {
                sound.SetVolume(0f);
            }
        }

        public static void Sm_scan_init(ObjectView laser)
        {
            var fade = new FadeHalf();
            fade.view = laser;
            // The laser starts nearly transparent and HalfFade runs over 0.03 seconds with no
            // completion callback.
            fade.view.SetOpacityValue(0.1f);
            SceneNode.RunAnimationCore(0.03, 0d, EaseType.QuadOut, new Action(fade.HalfFade), null);
        }

        public static void Sm_trolley(ObjectView objectView)
        {
            DHObject trolley = objectView.Object;
            // The speed before damping, kept to measure how hard any bounce or push changed it.
            float startVelocity = trolley.Vector_x;

            if (trolley.Moving)
            {
                return;
            }
            if (trolley.Held)
            {
                return;
            }
            if (trolley.Hidden)
            {
                return;
            }

            // PH is 1 for a 0.02-second frame and 2 for a 0.04-second frame. Each decay factor is
            // raised to PH, so two short frames damp the same as one long one: 0.96 squared for PH
            // 2.
            float PH = (float)AnimationPlayer.ComputeFrameDelta() / 0.02f;

            CCPoint start = trolley.Center;
            // MoveToSurface is used only to find the floor height, and the centre is restored
            // straight after.
            trolley.MoveToSurface();
            float floor = trolley.Center.Y;
            trolley.Center = start;

            float scroll = 0.5f;
            trolley.Vector_x = (float)(trolley.Vector_x * Math.Pow(0.96, PH));
            bool bumped = false;

            // Y grows toward the floor. If the next step reaches it, vertical speed is damped by
            // 0.86^PH and zeroed below 0.5. In the air it grows by 1.3^PH, and upward motion is
            // cut once more than 5 above the floor.
            if (trolley.Center.Y + trolley.Vector_y >= floor)
            {
                trolley.Vector_y *= (float)Math.Pow(0.86, PH);
                if (Math.Abs(trolley.Vector_y) < 0.5)
                {
                    trolley.Vector_y = 0f;
                }
            }
            else
            {
                if (trolley.Center.Y + 5f < floor && trolley.Vector_y < 0f)
                {
                    trolley.Vector_y = 0f;
                }
                trolley.Vector_y += (float)Math.Pow(1.3, PH);
            }

            // GetScaleFactor serves as the right wall. The speed is reversed and scaled by 0.5^PH,
            // and the trolley is placed against the wall plus one step of the new speed.
            if (trolley.Center.X + trolley.Width / 2f >= trolley.Room.GetScaleFactor())
            {
                trolley.Vector_x = -trolley.Vector_x * (float)Math.Pow(scroll, PH);
                trolley.Center = new CCPoint(trolley.Room.GetScaleFactor() - trolley.Width / 2f + trolley.Vector_x * PH, trolley.Center.Y);
                bumped = true;
            }

            if (trolley.Center.X < trolley.Width / 2f)
            {
                trolley.Vector_x = -trolley.Vector_x * (float)Math.Pow(scroll, PH);
                trolley.Center = new CCPoint(trolley.Width / 2f + trolley.Vector_x * PH, trolley.Center.Y);
                bumped = true;
            }

            if (trolley.Center.Y < 0f && trolley.Vector_y < 0f)
            {
                trolley.Vector_y = -trolley.Vector_y * (float)Math.Pow(scroll, PH);
                // The Y coordinate is set to the reflected speed itself, a small positive value
                // just inside the top edge.
                trolley.Center = new CCPoint(trolley.Center.X, trolley.Vector_y);
                bumped = true;
            }

            if (trolley.Center.Y > 750f)
            {
                trolley.Vector_y = -1f;
            }

            foreach (ObjectView other in objectView.GetParentNode().GetSubviewList())
            {
                if (other == objectView)
                {
                    continue;
                }
                // Only neighbours taller than 100 that overlap the trolley can push it.
                if (!(other.Object.Height > 100f))
                {
                    continue;
                }
                if (!other.IntersectsWith(objectView))
                {
                    continue;
                }

                // s and v are the bottom edges of the trolley and the neighbour. The push applies
                // only when s is less than maxBelow under v and v less than maxAbove under s.
                // maxAbove comes from the neighbour's value, or 27 when that is 0.
                float s = objectView.GetDisplayRect().origin.Y + objectView.GetDisplayRect().Size.Height;
                float v = other.GetDisplayRect().origin.Y + other.GetDisplayRect().Size.Height;

                int maxAbove = (int)other.Object.Value(ResourceDecoder.ReadResourceString(13440));
                int maxBelow = 20;
                if (other.Object.IsType(ResourceDecoder.ReadResourceString(5042)))
                {
                    maxBelow = 80;
                }
                if (maxAbove == 0)
                {
                    maxAbove = 27;
                }

                if (!(s - v < maxBelow))
                {
                    continue;
                }
                if (!(v - s < maxAbove))
                {
                    continue;
                }

                // Trolley on the right of the neighbour's midpoint: a fixed neighbour turns a
                // leftward trolley back at half speed, a rightward neighbour drags the trolley up
                // to 0.9 of its speed, and a leftward trolley is blended 4 to 1 with the
                // neighbour.
                if (objectView.GetDisplayRect().origin.X > other.GetDisplayRect().origin.X + other.GetDisplayRect().Size.Width / 2f)
                {
                    if (!other.Object.Movable && trolley.Vector_x < 0f)
                    {
                        trolley.Vector_x = -0.5f * trolley.Vector_x;
                    }
                    if (other.Object.Vector_x >= 0f && trolley.Vector_x >= 0f && trolley.Vector_x < other.Object.Vector_x * 0.9)
                    {
                        trolley.Vector_x = other.Object.Vector_x * 0.9f;
                    }
                    if (other.Object.Vector_x >= 0f && trolley.Vector_x < 0f)
                    {
                        trolley.Vector_x = (4f * trolley.Vector_x + other.Object.Vector_x) / 5f;
                    }
                }

                // The mirror case for a trolley on the left, with the fixed-neighbour check done
                // last.
                if (objectView.GetDisplayRect().origin.X + objectView.GetDisplayRect().Size.Width / 2f < other.GetDisplayRect().origin.X)
                {
                    if (other.Object.Vector_x <= 0f && trolley.Vector_x <= 0f && trolley.Vector_x > other.Object.Vector_x * 0.9)
                    {
                        trolley.Vector_x = other.Object.Vector_x * 0.9f;
                    }
                    if (other.Object.Vector_x <= 0f && trolley.Vector_x > 0f)
                    {
                        trolley.Vector_x = (4f * trolley.Vector_x + other.Object.Vector_x) / 5f;
                    }
                    if (!other.Object.Movable && trolley.Vector_x > 0f)
                    {
                        trolley.Vector_x = -0.5f * trolley.Vector_x;
                    }
                }

                // The change is measured from the speed before damping. For example, a speed of 8
                // turned to -4 gives 12, which is over 5 and counts as a bump.
                float blocked_length = Math.Abs(trolley.Vector_x - startVelocity);

                // Movable neighbours count as bumps only if they are of the named type.
                if (other.Object.Movable && !other.Object.IsType(ResourceDecoder.ReadResourceString(22448)))
                {
                    continue;
                }
                if (blocked_length > 5f)
                {
                    bumped = true;
                }
            }

            // Creep below 0.1 per unit of PH is zeroed so the trolley comes to rest.
            if (trolley.Vector_x < 0.1 * PH && trolley.Vector_x > -0.1 * PH)
            {
                trolley.Vector_x = 0f;
            }

            trolley.Center = new CCPoint(trolley.Center.X + trolley.Vector_x * PH,
                trolley.Center.Y + trolley.Vector_y * PH);
            objectView.SetLogicalPosition(trolley.Center);

            trolley.Depth = trolley.Center.Y + trolley.Height / 2f;
            // The cast applies to Depth before the multiply, so draw order follows whole units of
            // Y times 200.
            objectView.layoutController.SetLayerIndex((int)trolley.Depth * 200);

            if (bumped)
            {
                // Bump loudness is the speed change over 40, so a change of 12 gives 0.3.
                objectView.PlaySound().Volume = Math.Abs(trolley.Vector_x - startVelocity) / 40f;
            }

            // Room.PositionHeldObject is called only when the trolley actually moved this call.
            if (start.Equals(trolley.Center))
            {
                return;
            }
            trolley.Room.PositionHeldObject(trolley);
        }

        public static void Wilter(ObjectView flowersview)
        {
            DHObject flowers = flowersview.Object;

            // Once in the wilted state nothing more happens, because the state is set only further
            // down.
            if (flowers.State.IsEqualToString(ResourceDecoder.ReadResourceString(22466)))
            {
                return;
            }

            DateTime? planted = flowers.ObjectValue(ResourceDecoder.ReadResourceString(22482)).Unbox() as DateTime?;
            if (!planted.HasValue)
            {
                // The first call only stamps the planting time, so wilting starts counting from
                // then.
                planted = DateTime.UtcNow;
                flowers.ObjectValue(ResourceDecoder.ReadResourceString(22482), planted);
                return;
            }

            TimeSpan age = DateTime.UtcNow.Subtract(planted.Value);
            // After an hour, the state switches and the image is refreshed to match.
            if (age.TotalSeconds > 3600d)
            {
                flowers.State = ResourceDecoder.ReadResourceString(22466);
                flowersview.UpdateImage();
            }
        }

        public static void Flower_bucket(ObjectView bucket)
        {
            DateTime? d = bucket.Object.ObjectValue(ResourceDecoder.ReadResourceString(22482)).Unbox() as DateTime?;

            // A stamp less than an hour old means no refill. With no stamp, one is written and the
            // refill runs at once.
            if (d.HasValue)
            {
                TimeSpan e = DateTime.UtcNow.Subtract(d.Value);
                if (e.TotalSeconds < 3600)
                {
                    return;
                }
            }
            else
            {
                d = DateTime.UtcNow;
                bucket.Object.ObjectValue(ResourceDecoder.ReadResourceString(22482), d);
            }

            // Restamping before refilling starts the next hour from now.
            bucket.Object.ObjectValue(ResourceDecoder.ReadResourceString(22482), DateTime.UtcNow);

            // Views of the flowers currently held in the slot are destroyed before new ones are
            // added.
            ObjectList b = bucket.Object.Holding?[ResourceDecoder.ReadResourceString(22506)] as ObjectList;
            if (b != null)
            {
                foreach (DHObject item in b.GetItems())
                {
                    bucket.FindObjectView(item).Destroy();
                }
            }

            ObjectList doubles = bucket.Object.Holding?.Lookup(ResourceDecoder.ReadResourceString(22522)) as ObjectList;
            // A random template from the second list is chosen, and the modulo keeps the index
            // below Count.
            DHObject a = doubles[PlatformHelper.NextRandom() % doubles.Count] as DHObject;

            // Three copies of the same template are held, each in its own new view.
            for (int fG = 0; fG < 3; fG++)
            {
                var buckstate = new ObjectView(a.Copy());
                bucket.Hold(buckstate, ResourceDecoder.ReadResourceString(22506));
            }
        }
    }
}
