/*
 * Per-object animation handlers that read and write values on an ObjectView's Object, under keys
 * decoded from the resource table. Ic_slurpee_fillFrom picks a color from the source object's
 * string properties or name and blends it into the subject's stored red, green and blue, weighted
 * by a stored level. Stoveinit finds or creates a particle emitter child and runs or stops it to
 * match a stored flag. Stove then toggles that emitter and flag, so it relies on the emitter
 * Stoveinit adds. Meat_cook and MPC_meat_cook reveal an overlay once a stored count reaches 70.
 */
namespace BriroVia {
    using System;
    using CocosSharp;
    using ExtensionMethods;
    using Resources;
    using Scene;

    internal partial class Animations {
        /// <summary>
        /// Blends one step of the source object's color into the subject. The color is chosen as a
        /// cyan/magenta/yellow triple, inverted to red/green/blue, and averaged with the subject's
        /// current color. The stored level grows by 0.35 on each call.
        /// </summary>
        public static void Ic_slurpee_fillFrom(ObjectView actionSubjectView, ObjectView actionObjectView) {
            // The level is capped at 99 before blending, so it weights the existing color by at
            // most 99 against the 0.35 step.
            float level = actionSubjectView.Object.Value(ResourceDecoder.ReadResourceString(13790));
            if (level > 99f) {
                level = 99f;
            }

            // All three components stay zero unless some branch below matches, and the name
            // fallback uses that to detect that nothing matched.
            float cyan = 0f;
            float magenta = 0f;
            float yellow = 0f;

            // The first matching flavor string sets the triple. An unknown flavor or a null one
            // leaves all three at zero.
            string flavor = actionObjectView.Object.String(ResourceDecoder.ReadResourceString(16990));
            if (flavor != null) {
                if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17008))) {
                    cyan = 1f;
                    magenta = 0f;
                    yellow = 1f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17018))) {
                    cyan = 1f;
                    magenta = 0f;
                    yellow = 0.29f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17036))) {
                    cyan = 0.76f;
                    magenta = 1f;
                    yellow = 0.29f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17050))) {
                    cyan = 0.29f;
                    magenta = 0.87f;
                    yellow = 1f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17062))) {
                    cyan = 0.99f;
                    magenta = 0.92f;
                    yellow = 0f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17078))) {
                    cyan = 0.73f;
                    magenta = 0.29f;
                    yellow = 1f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17094))) {
                    cyan = 0.92f;
                    magenta = 0.58f;
                    yellow = 0.25f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17110))) {
                    cyan = 1f;
                    magenta = 0.83f;
                    yellow = 0.95f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17122))) {
                    cyan = 0.7f;
                    magenta = 0.2f;
                    yellow = 0.3f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17136))) {
                    cyan = 0.6f;
                    magenta = 0.4f;
                    yellow = 0.3f;
                }
                else if (flavor.IsEqualToString(ResourceDecoder.ReadResourceString(17152))) {
                    cyan = 0.89f;
                    magenta = 0.95f;
                    yellow = 1f;
                }
            }

            // This second property is checked after flavor, so a match here replaces any triple
            // that flavor chose. The first resource index it tests is also one of the flavor
            // strings, but here it maps to a different triple.
            string extra = actionObjectView.Object.String(ResourceDecoder.ReadResourceString(17166));
            if (extra != null) {
                if (extra.IsEqualToString(ResourceDecoder.ReadResourceString(17094))) {
                    cyan = 1f;
                    magenta = 0.8f;
                    yellow = 0f;
                }
                else if (extra.IsEqualToString(ResourceDecoder.ReadResourceString(17180))) {
                    cyan = 0.88f;
                    magenta = 0.76f;
                    yellow = 0.41f;
                }
                else if (extra.IsEqualToString(ResourceDecoder.ReadResourceString(17194))) {
                    cyan = 0.88f;
                    magenta = 0.85f;
                    yellow = 0.38f;
                }
                else if (extra.IsEqualToString(ResourceDecoder.ReadResourceString(17210))) {
                    cyan = 0.73f;
                    magenta = 0.29f;
                    yellow = 1f;
                }
                else if (extra.IsEqualToString(ResourceDecoder.ReadResourceString(17222))) {
                    cyan = 1f;
                    magenta = 0f;
                    yellow = 0f;
                }
            }

            // None of the triples assigned above is all zero, so this fallback runs only when
            // neither string property matched anything. The object's name then picks the triple.
            if (cyan == 0f && magenta == 0f && yellow == 0f) {
                string name = actionObjectView.Object.Name;
                if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17238))
                    || name.IsEqualToString(ResourceDecoder.ReadResourceString(17250))
                    || name.IsEqualToString(ResourceDecoder.ReadResourceString(17274))) {
                    cyan = 0.6f;
                    magenta = 0.4f;
                    yellow = 0.3f;
                }
                else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17290))) {
                    cyan = 1f;
                    magenta = 1f;
                    yellow = 1f;
                }
                else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17302))) {
                    cyan = 1f;
                    magenta = 0.75f;
                    yellow = 0f;
                }
                else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17310))) {
                    cyan = 1f;
                    magenta = 0.5f;
                    yellow = 0f;
                }
                else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17332))) {
                    cyan = 0.5f;
                    magenta = 1f;
                    yellow = 0f;
                }
            }

            // Each added component is one minus its triple value. If nothing matched at all, all
            // three stay zero, so the added color is full red, green and blue.
            float addRed = 1f - cyan;
            float addGreen = 1f - magenta;
            float addBlue = 1f - yellow;
            float red = actionSubjectView.Object.Value(ResourceDecoder.ReadResourceString(13974));
            float green = actionSubjectView.Object.Value(ResourceDecoder.ReadResourceString(14008));
            float blue = actionSubjectView.Object.Value(ResourceDecoder.ReadResourceString(14042));
            float step = 0.35f;
            // This is a weighted average in which the existing color counts by level and the added
            // color counts by 0.7 over a divisor of level plus 0.35. For example, with level 10
            // and red 0.5, an added red of 0 gives 5 / 10.35 ≈ 0.483, while an added red of 1
            // gives 5.7 / 10.35 ≈ 0.551.
            red = (red * level + addRed * (step * 2f)) / (level + step);
            green = (green * level + addGreen * (step * 2f)) / (level + step);
            blue = (blue * level + addBlue * (step * 2f)) / (level + step);
            actionSubjectView.Object.ValueValue(ResourceDecoder.ReadResourceString(13974), red);
            actionSubjectView.Object.ValueValue(ResourceDecoder.ReadResourceString(14008), green);
            actionSubjectView.Object.ValueValue(ResourceDecoder.ReadResourceString(14042), blue);
            // As the level rises, later calls shift the color less and less.
            level += step;
            if (level > 100f) {
                level = 100f;
            }

            actionSubjectView.Object.ValueValue(ResourceDecoder.ReadResourceString(13790), level);
        }

        /// <summary>
        /// The emitter is created only once, because later calls find the existing child instead of
        /// adding another. The stored flag decides whether it runs.
        /// </summary>
        public static void Stoveinit(ObjectView view) {
            ParticleEmitter emitter = null;
            // The loop keeps the last ParticleEmitter found among the subviews, not the first.
            foreach (SceneNode d in view.GetSubviewList()) {
                if (d is ParticleEmitter) {
                    emitter = (ParticleEmitter)d;
                }
            }

            if (emitter == null) {
                // The emitter covers the view's full width and its height minus 10, placed 10
                // units down from the origin.
                emitter = new ParticleEmitter(CGRect.Make(0.0f, 10.0f, view.Object.Width, view.Object.Height - 10.0f));
                view.AddSubview(emitter);
                // It emits StreakParticle instances from the horizontal center, 35 units up, with
                // the count and rate arguments 12 and 12.0.
                emitter.StartAtParticle(new CCPoint(view.Object.Width / 2.0f, 35.0f), typeof(StreakEffects.StreakParticle), 12, 12.0f, ResourceDecoder.ReadResourceString(17358));
            }

            // Running or stopping here follows the stored flag, so a restored object resumes in
            // its saved state.
            if (view.Object.Bool(ResourceDecoder.ReadResourceString(12150))) {
                emitter.Start();
            }

            else {
                emitter.Stop();
            }
        }

        /// <summary>
        /// Toggles the emitter, and writes the matching flag back so that Stoveinit restores the
        /// same state later. A sound is requested only when turning it on.
        /// </summary>
        public static void Stove(ObjectView view) {
            if (view == null) {
                return;
            }

            ParticleEmitter emitter = null;
            foreach (SceneNode d in view.GetSubviewList()) {
                if (d is ParticleEmitter) {
                    emitter = (ParticleEmitter)d;
                }
            }

            // When the emitter is running, it is stopped and the flag is cleared. The early return
            // skips the start and the sound.
            if (!emitter.Stopped()) {
                emitter.Stop();
                view.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
                return;
            }

            view.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
            emitter.Start();
            view.RoomView.GetSound(ResourceDecoder.ReadResourceString(12190), false);
        }

        /// <summary>
        /// Runs Cook first, then either fades in the overlay sprite or advances the stored count
        /// toward the threshold of 70.
        /// </summary>
        public static void Meat_cook(ObjectView meat) {
            Cook(meat);
            float sum = meat.Object.Value(ResourceDecoder.ReadResourceString(17376));
            var overlay = meat.Overlaysprite;
            // At 70 or above, the count is no longer incremented and the overlay fades in.
            if (sum >= 70f) {
                // The first call that finds the overlay hidden clears the stored flag and resets
                // the opacity to 0, so the fade starts from transparent.
                bool wasHidden = !overlay.Visible;
                overlay.Visible = true;
                if (wasHidden) {
                    meat.Object.BoolValue(ResourceDecoder.ReadResourceString(17392), false);
                    overlay.Opacity = 0;
                }

                // From 0, the opacity climbs in steps of 2 and stops at 254 after 127 calls.
                if (overlay.Opacity < 254) {
                    overlay.Opacity += 2;
                }

                return;
            }

            // Below the threshold, the overlay stays hidden. The count advances by one only when
            // the value under the other key is exactly 300, so any other value leaves it
            // unchanged.
            overlay.Visible = false;
            if (meat.Object.Value(ResourceDecoder.ReadResourceString(13814)) == 300f) {
                sum++;
                meat.Object.ValueValue(ResourceDecoder.ReadResourceString(17376), sum);
            }
        }

        /// <summary>
        /// A variant that neither calls Cook nor advances the count. It only shows or hides the
        /// first subview depending on whether the stored count has reached 70.
        /// </summary>
        public static void MPC_meat_cook(ObjectView meat) {
            var cookState = new CookState();
            float count = meat.Object.Value(ResourceDecoder.ReadResourceString(17376));
            // Index 0 requires the view to have at least one subview.
            cookState.Target = meat.GetSubviewList()[0];
            if (count >= 70f) {
                bool wasHidden = cookState.Target.IsHidden();
                cookState.Target.SetHidden(false);
                // Only the transition from hidden to shown resets the flag, zeroes the opacity and
                // schedules ShowTarget. Once the target is visible, later calls just return.
                if (wasHidden) {
                    meat.Object.BoolValue(ResourceDecoder.ReadResourceString(17392), false);
                    cookState.Target.SetOpacityValue(0.0f);
                    // RunAnimation receives a duration argument of 3 and calls ShowTarget on this
                    // call's CookState, which holds the target subview.
                    SceneNode.RunAnimation(3d, new Action(cookState.ShowTarget));
                }

                return;
            }

            // Below the threshold, the target is hidden and made fully transparent. This way,
            // crossing 70 again starts from the hidden state and reschedules the reveal.
            cookState.Target.SetHidden(true);
            cookState.Target.SetOpacityValue(0.0f);
        }
    }
}
