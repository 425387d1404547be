/*
 * Holds small per-animation state objects whose fields carry the views and model objects an
 * animation needs. Their parameterless methods are passed as the step delegate to
 * SceneNode.RunAnimationCore, and their bool-taking methods are passed as its last delegate. A
 * step method sets a target opacity, position or rotation. A bool-taking method either settles
 * state (destroying a view, clearing a flag, enabling touch) or starts the next RunAnimationCore
 * call, so longer motions like the van bob and the bell swing are chains of these callbacks.
 * Fields must be assigned before any method runs; only DispenseState.target and AtmState.action
 * are checked for null.
 */
using System;
using CocosSharp;
using Easing;
using LabelControls;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
    partial class Animations
    {
        private sealed partial class FadeOutAndDestroy
        {
            /// <summary>
            /// Zeroes opacity and marks the model object Destroyed in one step, so model-side code
            /// treats it as gone before DestroyView removes the view itself; DestroyView ignores
            /// its bool argument.
            /// </summary>
            internal void FadeOutAndMarkDestroyed()
            {
                View.SetOpacityValue(0f);
                View.Object.Destroyed = true;
            }

            internal void DestroyView(bool c)
            {
                View.Destroy();
            }
        }

        /// <summary>
        /// Cross-fades two views: the step sets firstView to full opacity and secondView to zero,
        /// and OnFinished then hides secondView so it stays out of view even if its opacity changes
        /// later.
        /// </summary>
        private sealed class AdvertHolder
        {
            public ObjectView firstView;
            public ObjectView secondView;

            internal void RunSequence()
            {
                firstView.SetOpacityValue(1f);
                secondView.SetOpacityValue(0f);
            }

            internal void OnFinished(bool finished)
            {
                secondView.SetHidden(true);
            }
        }

        /// <summary>
        /// Same fade, mark and destroy pair as FadeOutAndDestroy, working on its own view field.
        /// </summary>
        private sealed class DestroyObjectAnimation
        {
            public ObjectView view;

            internal void DestroyAfterFade()
            {
                view.SetOpacityValue(0f);
                view.Object.Destroyed = true;
            }

            internal void DestroyView(bool c)
            {
                view.Destroy();
            }
        }

        private sealed class CenterObject
        {
            public ObjectView view;
            public ObjectView targetView;

            /// <summary>
            /// CenterView and CenterViewNow do the same thing, as do HideFlag and ClearFlag, which
            /// both write false to the same named flag on targetView's object; either pairing gives
            /// the same result.
            /// </summary>
            internal void CenterView()
            {
                view.SetLogicalPosition(view.Object.Center);
            }

            internal void HideFlag(bool f)
            {
                targetView.Object.BoolValue(ResourceDecoder.ReadResourceString(5942), false);
            }

            internal void CenterViewNow()
            {
                view.SetLogicalPosition(view.Object.Center);
            }

            internal void ClearFlag(bool f)
            {
                targetView.Object.BoolValue(ResourceDecoder.ReadResourceString(5942), false);
            }
        }

        private sealed class DispenseState
        {
            public ObjectView view;
            public DHObject target;
            public ObjectView parentView;

            /// <summary>
            /// Unhides the view at (32, 160); SlideToStart later moves it to (32, 168), 8 units
            /// further along Y.
            /// </summary>
            internal void ShowAtStart()
            {
                view.SetHidden(false);
                view.SetLogicalPosition(new CCPoint(32f, 160f));
            }

            internal void UpdateDrop(bool f)
            {
                // Acts only when a target exists and has stopped moving, and only if its view is
                // found and still has a scene parent; otherwise the drop is skipped and the slide
                // below still runs.
                if (target != null && !target.Moving)
                {
                    ObjectView dropped = parentView.FindObjectView(target);
                    if (dropped != null && dropped.GetSceneParent() != null)
                    {
                        parentView.Drop(dropped);
                        // Syncs the view to the object's current Center before that Center is
                        // replaced, so the view and the object are positioned separately here.
                        dropped.SetLogicalPosition(dropped.Object.Center);
                        // The remainders jitter the landing point: raw values 47 and 23 give
                        // (340+7, 632+3) = (347, 635). If NextRandom can return negatives, C#
                        // remainders are negative too, and the point shifts below 340 or 632.
                        dropped.Object.Center = new CCPoint(340 + PlatformHelper.NextRandom() % 20, 632 + PlatformHelper.NextRandom() % 10);
                        dropped.Object.Depth = dropped.Object.Center.Y + 5f;
                        // The cast binds before the multiply: depth 640.7 is truncated to 640,
                        // giving layer index 128000, so fractional depths never change the layer.
                        dropped.layoutController.SetLayerIndex((int)dropped.Object.Depth * 200);
                        dropped.UpdatePosition();
                    }
                }
                // Runs whether or not a drop happened. SlideToStart moves the view, and
                // OnSlideFinished turns touch back on at the end.
                SceneNode.RunAnimationCore(0.25, 0.0, EaseType.QuartInOut, SlideToStart, OnSlideFinished);
            }

            internal void SlideToStart()
            {
                view.SetLogicalPosition(new CCPoint(32f, 168f));
            }

            internal void OnSlideFinished(bool f2)
            {
                view.SetTouchEnabled(true);
            }
        }

        private sealed class CupState
        {
            public ObjectView view;

            internal void RaiseLabelPosition()
            {
                // Offsets from the current position rather than a fixed one, so each call adds
                // another 10 to Y and repeated runs accumulate.
                view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y + 10f));
            }
        }

        private sealed class CupFillState
        {
            public ObjectView view;

            internal void FadeOutAndDestroy()
            {
                view.SetOpacityValue(0f);
                view.Object.Destroyed = true;
            }

            internal void DestroyView(bool c)
            {
                view.Destroy();
            }
        }

        private sealed class BobbingVan
        {
            public ObjectView view;

            internal void BobVan()
            {
                // When the object's 22100 flag is set, the view drops 8 units and the flag is
                // cleared, so the drop happens once per setting. The tilt to the positive angle
                // happens on every call.
                if (view.Object.Bool(ResourceDecoder.ReadResourceString(22100)))
                {
                    view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y - 8f));
                    view.Object.BoolValue(ResourceDecoder.ReadResourceString(22100), false);
                }
                view.SetRotationDegrees(3.4377468f);
            }

            internal void StartBobbing(bool f)
            {
                // Despite its name, MoveDownSlightly only tilts to the negative angle;
                // ContinueBobbing decides what follows.
                SceneNode.RunAnimationCore(1.1, 0.0, EaseType.InOut, MoveDownSlightly, ContinueBobbing);
            }

            internal void MoveDownSlightly()
            {
                view.SetRotationDegrees(-3.4377468f);
            }

            internal void ContinueBobbing(bool f2)
            {
                // Once the view's sound has stopped, sets the 22080 flag and clears 5942, which
                // forces the 1.3 run below. While sound plays, 22080 keeps whatever value it had.
                if (!view.SoundPlaying)
                {
                    view.Object.BoolValue(ResourceDecoder.ReadResourceString(22080), true);
                    view.Object.BoolValue(ResourceDecoder.ReadResourceString(5942), false);
                }
                // With 22080 set, one more run resets the transform and raises the view 8 units,
                // after which OnBobbingStopped clears 22080. Otherwise control passes to
                // Ps_ride_van_anim for this view.
                if (view.Object.Bool(ResourceDecoder.ReadResourceString(22080)))
                {
                    SceneNode.RunAnimationCore(1.3, 0.0, EaseType.InOut, MoveUpSlightly, OnBobbingStopped);
                }
                else
                {
                    Animations.Ps_ride_van_anim(view);
                }
            }

            internal void MoveUpSlightly()
            {
                // Clears the tilt before the 8-unit rise, which matches the 8-unit drop in BobVan.
                view.ResetTransform();
                view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y + 8f));
            }

            internal void OnBobbingStopped(bool f3)
            {
                view.Object.BoolValue(ResourceDecoder.ReadResourceString(22080), false);
            }
        }

        private sealed class FadeOutAndRemove
        {
            public ObjectView view;

            internal void FadeOutAndRemoveView()
            {
                view.SetOpacityValue(0f);
                view.Object.Destroyed = true;
            }

            internal void RemoveView(bool c)
            {
                view.Destroy();
            }
        }

        private sealed class JuicerState
        {
            public ObjectView view;
            public DHObject target;
            public ParticleEmitter emitter;

            internal void PlayBurstAndRise()
            {
                // Sets a repeat count of 40 on SceneNode and nudges the view up 1 unit; DriftDown
                // later moves it back down by the same unit.
                SceneNode.SetRepeatCount(40u);
                view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y + 1f));
            }

            internal void StartDrift(bool finished)
            {
                // StopEmitter at the end of this run clears target's 12150 flag, sets the view
                // object's 17166 string to null and stops the emitter, so target and emitter must
                // both be set.
                SceneNode.RunAnimationCore(0.05, 0.1, EaseType.CubicInOut, DriftDown, StopEmitter);
            }

            internal void DriftDown()
            {
                view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y - 1f));
            }

            internal void StopEmitter(bool finished2)
            {
                target.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
                view.Object.StringValue(ResourceDecoder.ReadResourceString(17166), (string)null);
                emitter.Stop();
            }
        }

        /// <summary>
        /// Reference box for a base rotation. HoverPulse reads Offset at each call, so a change
        /// made through any holder of the same instance shows up in the next pulse.
        /// </summary>
        private sealed class HoverOffsetData
        {
            public float Offset;
        }

        private sealed class HoverPulse
        {
            public ObjectView view;
            public HoverOffsetData offsetData;

            internal void PulseUp()
            {
                // Rotates 0.5 degrees past the base, and ApplyOffset returns to it: with Offset 2,
                // the view goes to 2.5 and then back to 2.
                view.SetRotationDegrees(offsetData.Offset + 0.5f);
            }

            internal void ReturnToOffset(bool f)
            {
                // Builds the finishing delegate once and stores it in SortKeyCache.OnHide, so
                // later pulses reuse that instance instead of allocating a new one.
                Action<bool> onFinished = SortKeyCache.OnHide;
                if (onFinished == null)
                {
                    onFinished = new Action<bool>(SortKeyCache.Default.OnSkip);
                    SortKeyCache.OnHide = onFinished;
                }
                SceneNode.RunAnimationCore(0.2, 0.0, EaseType.QuadInOut, ApplyOffset, onFinished);
            }

            internal void ApplyOffset()
            {
                view.SetRotationDegrees(offsetData.Offset);
            }
        }

        private sealed class FadeHalf
        {
            public ObjectView view;

            internal void HalfFade()
            {
                view.SetOpacityValue(0.5f);
            }
        }

        private sealed class ResetPosition
        {
            public ObjectView view;

            internal void MoveOffscreen()
            {
                view.SetLogicalPosition(new CCPoint(-40f, 700f));
            }

            internal void ClearState(bool f)
            {
                // UpdateImage follows the State change so the view is refreshed after State is
                // emptied.
                view.Object.State = "";
                view.UpdateImage();
            }
        }

        private sealed class DoorbellContext
        {
            public ObjectView view;

            /// <summary>
            /// First pose of a swing that each finishing callback extends with a 0.5 QuartInOut
            /// run. The angles go 17.19, -11.46, 5.73, -5.73, -5.73, 5.73, -5.73, then
            /// ResetTransform, and HideAfterSwing finally clears the 22708 flag.
            /// </summary>
            internal void TiltForward()
            {
                view.SetRotationDegrees(17.188734f);
            }

            internal void StartSwing(bool f)
            {
                SceneNode.RunAnimationCore(0.5, 0.0, EaseType.QuartInOut, SwingBack, SwingForward);
            }

            internal void SwingBack()
            {
                view.SetRotationDegrees(-11.459156f);
            }

            internal void SwingForward(bool f2)
            {
                SceneNode.RunAnimationCore(0.5, 0.0, EaseType.QuartInOut, TiltSlightlyRight, SwingToCenter);
            }

            internal void TiltSlightlyRight()
            {
                view.SetRotationDegrees(5.729578f);
            }

            internal void SwingToCenter(bool f3)
            {
                SceneNode.RunAnimationCore(0.5, 0.0, EaseType.QuartInOut, SwingRight, ContinueSwing);
            }

            internal void SwingRight()
            {
                view.SetRotationDegrees(-5.729578f);
            }

            internal void ContinueSwing(bool f4)
            {
                SceneNode.RunAnimationCore(0.5, 0.0, EaseType.QuartInOut, TiltSlightlyLeft, SwingRightAgain);
            }

            internal void TiltSlightlyLeft()
            {
                view.SetRotationDegrees(-5.729578f);
            }

            internal void SwingRightAgain(bool f5)
            {
                SceneNode.RunAnimationCore(0.5, 0.0, EaseType.QuartInOut, TiltRight, SwingLeftAgain);
            }

            internal void TiltRight()
            {
                view.SetRotationDegrees(5.729578f);
            }

            internal void SwingLeftAgain(bool f6)
            {
                SceneNode.RunAnimationCore(0.5, 0.0, EaseType.QuartInOut, TiltBack, FinishSwing);
            }

            internal void TiltBack()
            {
                view.SetRotationDegrees(-5.729578f);
            }

            internal void FinishSwing(bool f7)
            {
                SceneNode.RunAnimationCore(0.5, 0.0, EaseType.QuartInOut, ResetRotation, HideAfterSwing);
            }

            internal void ResetRotation()
            {
                view.ResetTransform();
            }

            internal void HideAfterSwing(bool f8)
            {
                view.Object.BoolValue(ResourceDecoder.ReadResourceString(22708), false);
            }
        }

        private sealed class AtmState
        {
            public ObjectView view;
            public DHObject target;
            public TextLabel action;

            internal void PlaceTarget()
            {
                // Places the view at (99, 88), then copies that position into target.Center so the
                // model object and its view agree.
                view.SetLogicalPosition(new CCPoint(99f, 88f));
                target.Center = view.GetLogicalPosition();
            }

            internal void RunAction2(bool f)
            {
                // action is optional: touch is re-enabled either way, and the label text is set
                // only when a label is present.
                view.SetTouchEnabled(true);
                if (action != null)
                {
                    action.SetText(ResourceDecoder.ReadResourceString(23096));
                }
            }
        }

        private sealed class CenterAndHide
        {
            public ObjectView view;
            public DHObject target;
            public ObjectView labelView;

            internal void CenterOnTarget()
            {
                view.SetLogicalPosition(target.Center);
            }

            internal void ShowView(bool f)
            {
                view.SetTouchEnabled(true);
            }

            internal void CenterOnTargetNow()
            {
                view.SetLogicalPosition(target.Center);
            }

            internal void HideLabel(bool f)
            {
                // Like ShowView, but also empties labelView's object State and refreshes its
                // image; only this method needs labelView to be set.
                view.SetTouchEnabled(true);
                labelView.Object.State = "";
                labelView.UpdateImage();
            }
        }

        private sealed class ShowRoomHint
        {
            public ObjectView view;

            internal void HideRoomHint(bool finished)
            {
                // Ignores its bool and asks the room view for the 42366 sound, passing false.
                view.RoomView.GetSound(ResourceDecoder.ReadResourceString(42366), false);
            }
        }

        private sealed partial class CenterOnDrop
        {
            public ObjectView view;
            public DHObject target;

            internal void CenterOnDrop2()
            {
                view.SetLogicalPosition(target.Center);
                // The rotation is absolute, not added, so repeated calls leave the view at 90
                // degrees.
                view.SetRotationDegrees(90f);
            }
        }
    }
}
