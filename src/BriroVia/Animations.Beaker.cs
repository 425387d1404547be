/*
 * Advances a beaker object by one tick each time Beaker is called, keeping all lasting state as
 * numbers and flags on view.Object and in the PlistDictionary it holds. It first scales the
 * background sound by the fill level. It then checks pairs of dictionary entries, and when a pair
 * stays above its threshold for a countdown of calls, the two entries are merged into a third, new
 * fade targets are set, smoke puffs are spawned and a sound is fetched. Between those checks,
 * stored values ease toward their targets and two entries drain each call. A child PolygonNode is
 * created once and redrawn as a rectangle whose height and fill color follow the level.
 */
using CocosSharp;
using System;
using static ExtensionMethods.MyExtensions;
using Assets;
using BoxingTypes;
using DictionaryTypes;
using Drawing;
using Resources;
using Scene;
using Shapes;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        public static void Beaker(ObjectView view)
        {
            // The level is read as a float and used for volume, the early return, both drains and
            // the drawn height; later writes go through this local, so it stays current within the
            // call.
            var level = (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(13790));
            // Cook runs before the zero-level return, so it is called on every tick, including
            // ones where the beaker is empty.
            Cook(view);
            if (view.BackgroundSound != null)
            {
                var sound = view.BackgroundSound;
                // Multiplies whatever GetVolume reports by level/90; for example, level 45 halves
                // it, and level 0 sets it to zero before the early return.
                sound.SetVolume(sound.GetVolume() * (level / 90f));
            }
            // An empty beaker skips all reactions, draining and redrawing, so the liquid node
            // keeps the shape it was last given.
            if (level == 0f)
                return;

            // The cast with as yields null for anything that is not a PlistDictionary, and the
            // indexing below then throws, so a nonzero level requires this dictionary to be
            // present.
            var steps = view.Object.ObjectValue(ResourceDecoder.ReadResourceString(13848)) as PlistDictionary;

            // All seven amounts are read once here. The reaction blocks zero or add entries in
            // steps but compare against these snapshots, so a change made by one block is not seen
            // by later blocks in the same call.
            var num1 = steps[ResourceDecoder.ReadResourceString(13870)].DoubleValue();
            var num2 = steps[ResourceDecoder.ReadResourceString(13876)].DoubleValue();
            var num3 = steps[ResourceDecoder.ReadResourceString(13882)].DoubleValue();
            var num4 = steps[ResourceDecoder.ReadResourceString(13888)].DoubleValue();
            var num5 = steps[ResourceDecoder.ReadResourceString(13894)].DoubleValue();
            var num6 = steps[ResourceDecoder.ReadResourceString(13900)].DoubleValue();
            var num7 = steps[ResourceDecoder.ReadResourceString(13906)].DoubleValue();
            // timer counts the calls left before the armed reaction fires, and stage names that
            // reaction (1 to 5), with 0 meaning none is armed; both persist on the object between
            // calls.
            var timer = (int)view.Object.NumberValue(ResourceDecoder.ReadResourceString(13912));
            var stage = (int)view.Object.NumberValue(ResourceDecoder.ReadResourceString(13936));
            var fadeFrames = (int)view.Object.NumberValue(ResourceDecoder.ReadResourceString(13958));

            // While fadeFrames is nonzero, each of four stored values moves 3% of the way toward
            // its paired target per call; for example, a value of 0 with target 1 becomes 0.03,
            // then 0.0591. The counter is then decremented, clamped at zero and stored back.
            if (fadeFrames != 0)
            {
                var blend = 0.97;
                view.Object.NumberValue(ResourceDecoder.ReadResourceString(13974), (1d - blend) * view.Object.NumberValue(ResourceDecoder.ReadResourceString(13990)) + blend * view.Object.NumberValue(ResourceDecoder.ReadResourceString(13974)));
                view.Object.NumberValue(ResourceDecoder.ReadResourceString(14008), (1d - blend) * view.Object.NumberValue(ResourceDecoder.ReadResourceString(14024)) + blend * view.Object.NumberValue(ResourceDecoder.ReadResourceString(14008)));
                view.Object.NumberValue(ResourceDecoder.ReadResourceString(14042), (1d - blend) * view.Object.NumberValue(ResourceDecoder.ReadResourceString(14058)) + blend * view.Object.NumberValue(ResourceDecoder.ReadResourceString(14042)));
                view.Object.NumberValue(ResourceDecoder.ReadResourceString(14076), (1d - blend) * view.Object.NumberValue(ResourceDecoder.ReadResourceString(14092)) + blend * view.Object.NumberValue(ResourceDecoder.ReadResourceString(14076)));
                fadeFrames--;
                if (fadeFrames < 0)
                    fadeFrames = 0;
                view.Object.NumberValue(ResourceDecoder.ReadResourceString(13958), (double)fadeFrames);
            }

            var width = (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(13814));

            // Reaction 1 needs num1 and num2 above 20 and width above 250. From stage 0 it arms
            // with a 100-call countdown and fires on the call where the decremented timer reaches
            // exactly 0. If the condition lapses while stage 1 is counting, stage and timer reset
            // to 0.
            if (num1 > 20d && num2 > 20d && width > 250f)
            {
                if (stage == 1)
                {
                    timer--;
                    if (timer == 0)
                    {
                        // On firing, the two source entries are zeroed and their sum is stored
                        // under another key. Four fade targets are set and a 200-call fade starts;
                        // the blending block above applies it from the next call on.
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13870));
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13876));
                        steps[ResourceDecoder.ReadResourceString(5294)] = ValueBoxer.FromDouble(num1 + num2);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14058), 0.95);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13990), 0.05);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14024), 1d);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14092), 1d);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13958), 200d);
                        for (int i = 0; i < 5; i++)
                            CreateSmokePuff(view);
                        view.RoomView.GetSound(ResourceDecoder.ReadResourceString(14110), false);
                    }
                }
                else if (stage == 0)
                {
                    // Arming happens only from stage 0, so one reaction counts down at a time;
                    // another block whose condition also holds waits until this stage resets.
                    stage = 1;
                    timer = 100;
                }
            }
            else if (stage == 1)
            {
                stage = 0;
                timer = 0;
            }

            // Reaction 2 uses num4 and num3 with no width test. Its combined amount is stored
            // under num5's key, which reaction 3 tests on later calls.
            if (num4 > 20d && num3 > 20d)
            {
                if (stage == 2)
                {
                    timer--;
                    if (timer == 0)
                    {
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13888));
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13882));
                        steps[ResourceDecoder.ReadResourceString(13894)] = ValueBoxer.FromDouble(num4 + num3);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14058), 0.1);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13990), 0d);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14024), 0d);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14092), 1d);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13958), 200d);
                        for (int i = 0; i < 5; i++)
                            CreateSmokePuff(view);
                        view.RoomView.GetSound(ResourceDecoder.ReadResourceString(14110), false);
                    }
                }
                else if (stage == 0)
                {
                    stage = 2;
                    timer = 100;
                }
            }
            else if (stage == 2)
            {
                stage = 0;
                timer = 0;
            }

            // Reaction 3 tests a single entry, num5 above 40, together with width above 250, and
            // uses a longer 300-call countdown. On firing, it zeroes num5's entry, stores num5
            // under another key, sets a 1000-call fade and spawns ten puffs instead of five.
            if (num5 > 40d && width > 250f)
            {
                if (stage == 3)
                {
                    timer--;
                    if (timer == 0)
                    {
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13894));
                        steps[ResourceDecoder.ReadResourceString(8824)] = ValueBoxer.FromDouble(num5);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14058), 0.9);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13990), 0.9);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14024), 0.7);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14092), 0.75);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13958), 1000d);
                        for (int i = 0; i < 10; i++)
                            CreateSmokePuff(view);
                        view.RoomView.GetSound(ResourceDecoder.ReadResourceString(14110), false);
                    }
                }
                else if (stage == 0)
                {
                    stage = 3;
                    timer = 300;
                }
            }
            else if (stage == 3)
            {
                stage = 0;
                timer = 0;
            }

            // Reaction 4 combines num2 and num3 into num6's key, which the drain step right below
            // consumes on later calls.
            if (num2 > 20d && num3 > 20d)
            {
                if (stage == 4)
                {
                    timer--;
                    if (timer == 0)
                    {
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13876));
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13882));
                        steps[ResourceDecoder.ReadResourceString(13900)] = ValueBoxer.FromDouble(num2 + num3);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14058), 0.8);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13990), 0.8);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14024), 0.2);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14092), 1d);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13958), 200d);
                        for (int i = 0; i < 3; i++)
                            CreateSmokePuff(view);
                        view.RoomView.GetSound(ResourceDecoder.ReadResourceString(14110), false);
                    }
                }
                else if (stage == 0)
                {
                    stage = 4;
                    timer = 100;
                }
            }
            else if (stage == 4)
            {
                stage = 0;
                timer = 0;
            }

            // While num6 is positive, the flag is set and both num6's entry and the level drop by
            // 0.1 per call. For example, 0.25 becomes 0.15, then 0.05, then -0.05, which ends the
            // drain because only values above 0 pass.
            if (num6 > 0d)
            {
                view.Object.BoolValue(ResourceDecoder.ReadResourceString(14134), true);
                steps[ResourceDecoder.ReadResourceString(13900)] = ValueBoxer.FromDouble(num6 - 0.1);
                level -= 0.1f;
                view.Object.NumberValue(ResourceDecoder.ReadResourceString(13790), (double)level);
            }
            else
            {
                view.Object.BoolValue(ResourceDecoder.ReadResourceString(14134), false);
            }

            // Reaction 5 pairs num1 with num3 and stores their sum under num7's key, which is
            // drained by the next block in the same way as num6.
            if (num1 > 20d && num3 > 20d)
            {
                if (stage == 5)
                {
                    timer--;
                    if (timer == 0)
                    {
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13870));
                        steps.SetValueForKey(ValueBoxer.FromLong(0L), ResourceDecoder.ReadResourceString(13882));
                        steps[ResourceDecoder.ReadResourceString(13906)] = ValueBoxer.FromDouble(num1 + num3);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14058), 0.1);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13990), 0.9);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14024), 0.8);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(14092), 1d);
                        view.Object.NumberValue(ResourceDecoder.ReadResourceString(13958), 200d);
                        for (int i = 0; i < 3; i++)
                            CreateSmokePuff(view);
                        view.RoomView.GetSound(ResourceDecoder.ReadResourceString(14110), false);
                    }
                }
                else if (stage == 0)
                {
                    stage = 5;
                    timer = 100;
                }
            }
            else if (stage == 5)
            {
                stage = 0;
                timer = 0;
            }

            // Applies the same 0.1-per-call drain to num7's entry and sets its own flag; with both
            // entries positive, the level falls by 0.2 per call.
            if (num7 > 0d)
            {
                view.Object.BoolValue(ResourceDecoder.ReadResourceString(14152), true);
                steps[ResourceDecoder.ReadResourceString(13906)] = ValueBoxer.FromDouble(num7 - 0.1);
                level -= 0.1f;
                view.Object.NumberValue(ResourceDecoder.ReadResourceString(13790), (double)level);
            }
            else
            {
                view.Object.BoolValue(ResourceDecoder.ReadResourceString(14152), false);
            }

            // Stage and timer are written back only after every reaction block has run, so the
            // armed reaction and its countdown carry into the next call.
            view.Object.NumberValue(ResourceDecoder.ReadResourceString(13936), (double)stage);
            view.Object.NumberValue(ResourceDecoder.ReadResourceString(13912), (double)timer);

            // A running countdown plays the sound and tilts the view by NextRandom() % 6 - 3
            // degrees; for example, a remainder of 5 gives 2. The view is levelled and the sound
            // stopped only when the timer is 0 and the object is not moving.
            if (timer != 0)
            {
                view.PlaySound();
                view.SetRotationDegrees(PlatformHelper.NextRandom() % 6 - 3f);
            }
            else if (!view.Object.Moving)
            {
                view.SetRotationDegrees(0f);
                view.StopSound();
            }

            // The last PolygonNode among the descendants is taken as the liquid. If none exists, a
            // holder at opacity 0.8 is built once, containing the polygon and a sprite overlay
            // linked through its layout controller, and later calls find that polygon again.
            PolygonNode liquid = null;
            foreach (SceneNode child in view.CollectDescendants())
            {
                if (child is PolygonNode)
                    liquid = (PolygonNode)child;
            }
            if (liquid == null)
            {
                var holder = new SceneNode(view.GetContentRect());
                holder.SetOpacityValue(0.8f);
                view.AddSubview(holder);
                liquid = new PolygonNode(view.GetContentRect());
                holder.AddSubview(liquid);
                var overlay = new SpriteNode();
                var texture = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(14168));
                overlay.SetFrame(CGRect.Make(0f, 0f, texture.GetContentSize().Width, texture.GetContentSize().Height));
                overlay.SetContent(texture.GetSprite());
                holder.layoutController.SetLinkedNode(overlay);
                view.MoveToFront(holder);
            }

            // With width over 150 and level over 10, a puff is spawned only when NextRandom() % 20
            // exceeds 18, and a flag is set on the object it returns.
            if (width > 150f && level > 10d && PlatformHelper.NextRandom() % 20 > 18)
                CreateSmokePuff(view).BoolValue(ResourceDecoder.ReadResourceString(14202), true);

            // Above width 250, 0.01 is removed from the level each call and split across every
            // dictionary entry by its share of the level; for example, with level 50, an entry of
            // 20 loses 0.004. The keys are copied into a list first because the loop assigns into
            // the same dictionary. No drain happens if it would leave the level at 1 or less.
            if (width > 250f)
            {
                double current = level;
                double drain = 0.01;
                if (current - drain > 1d)
                {
                    var beakerLiquid = (PlistDictionary)view.Object.ObjectValue(ResourceDecoder.ReadResourceString(13848));
                    foreach (string key in new System.Collections.Generic.List<string>((System.Collections.Generic.IEnumerable<string>)beakerLiquid.Keys))
                    {
                        double amount = beakerLiquid[key].DoubleValue();
                        amount -= drain * (amount / current);
                        beakerLiquid[key] = ValueBoxer.FromDouble(amount);
                    }
                    view.Object.NumberValue(ResourceDecoder.ReadResourceString(13790), current - drain);
                }
            }

            liquid.GetSceneParent().MarkNeedsRefresh();

            // The liquid height is level/90 of a 36-unit column; for example, level 45 gives 0.5,
            // which puts the top edge at -23 + 18 = -5. Above width 150, NextRandom() % 2 divided
            // by 36 is added, so a remainder of 1 raises the top by one unit.
            float height = level / 90f;
            if (width > 150f)
                height += PlatformHelper.NextRandom() % 2 / 36f;

            // The four corners form an axis-aligned rectangle from x -11.5 to 14.5, with its
            // bottom fixed at y -23 and only its top moving with the height.
            var points = new CCPoint[]
            {
                new CCPoint(-11.5f, -23f),
                new CCPoint(14.5f, -23f),
                new CCPoint(14.5f, -23f + 36f * height),
                new CCPoint(-11.5f, -23f + 36f * height)
            };
            liquid.SetPoints(points);
            // Each color channel is one minus a stored value that the fade block eases, so a
            // stored 0 gives full intensity; alpha is fixed at 0.9.
            liquid.SetFillColor(new CCColor4F(
                1f - (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(13974)),
                1f - (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(14008)),
                1f - (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(14042)),
                0.9f));
            // The liquid is hidden at level 4 or below, although its points and color are still
            // updated on every call.
            liquid.Visible = level > 4d;
        }
    }
}
