/*
 * Holds small state objects whose fields reference scene views and whose methods serve as
 * animation bodies and completion callbacks. Many pair a body that sets the end position,
 * rotation, scale or opacity of a view with a method taking a finished flag that removes or
 * destroys that view afterwards. Some completions start a further run through
 * SceneNode.RunAnimationCore, which receives a body and a completion, so that runs follow each
 * other. Where a completion has no method here, it is taken from a SortKeyCache field that is
 * filled from SortKeyCache.Default on first use and reused after that.
 */
using System;
using CocosSharp;
using Resources;
using Scene;

namespace BriroVia
{
    internal partial class Animations
    {
        private sealed partial class CarContext
        {
            /// <summary>
            /// Moves the view 15 units along X, scaled by the object's Vector_x, and drops opacity
            /// to 0, keeping Y unchanged. For example, X 100 with Vector_x -1 gives X 85, so the
            /// sign of Vector_x sets the direction despite the method's name.
            /// </summary>
            internal void MoveRightStep()
            {
                View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 15f * View.Object.Vector_x, View.GetLogicalPosition().Y));
                View.SetOpacityValue(0f);
            }

            /// <summary>
            /// Ignores the finished flag and detaches the view whether or not the run completed.
            /// </summary>
            internal void RemoveView(bool finished)
            {
                View.RemoveFromSuperview();
            }

            /// <summary>
            /// Same end state as MoveRightStep: a 15 × Vector_x shift in X and full transparency.
            /// </summary>
            internal void MoveThenHide()
            {
                View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 15f * View.Object.Vector_x, View.GetLogicalPosition().Y));
                View.SetOpacityValue(0f);
            }

            internal void RemoveViewOnDone(bool finished)
            {
                View.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Repeats the car's drift pattern for a separate view: shift by 15 × Vector_x in X, fade
        /// to 0, then detach.
        /// </summary>
        private sealed class BusState
        {
            public ObjectView View;

            internal void DriftStepAndHide()
            {
                View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 15f * View.Object.Vector_x, View.GetLogicalPosition().Y));
                View.SetOpacityValue(0f);
            }

            internal void RemoveDrift(bool finished)
            {
                View.RemoveFromSuperview();
            }

            /// <summary>
            /// Same end state as DriftStepAndHide; Y is read and written back unchanged.
            /// </summary>
            internal void DriftAndHide()
            {
                View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 15f * View.Object.Vector_x, View.GetLogicalPosition().Y));
                View.SetOpacityValue(0f);
            }

            internal void RemoveDriftOnDone(bool finished)
            {
                View.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Follows the same drift-and-fade pattern, but its completions also stop a sound on the
        /// view's RoomView before detaching.
        /// </summary>
        private sealed class AmbulanceState
        {
            public ObjectView View;

            /// <summary>
            /// Does not touch RoomView. It only shifts X by 15 × Vector_x and fades the view out.
            /// </summary>
            internal void ShowRoomThenHide()
            {
                View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 15f * View.Object.Vector_x, View.GetLogicalPosition().Y));
                View.SetOpacityValue(0f);
            }

            /// <summary>
            /// Stops the sound named by resource string 15520 before RemoveFromSuperview, so the
            /// stop runs while RoomView is still reachable through this view.
            /// </summary>
            internal void ShowRoomAndRemove(bool finished)
            {
                View.RoomView.StopSound(ResourceDecoder.ReadResourceString(15520));
                View.RemoveFromSuperview();
            }

            /// <summary>
            /// Same end state as ShowRoomThenHide.
            /// </summary>
            internal void MoveAndHideRoom()
            {
                View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 15f * View.Object.Vector_x, View.GetLogicalPosition().Y));
                View.SetOpacityValue(0f);
            }

            /// <summary>
            /// Same two steps and order as ShowRoomAndRemove.
            /// </summary>
            internal void RemoveRoomOnDone(bool finished)
            {
                View.RoomView.StopSound(ResourceDecoder.ReadResourceString(15520));
                View.RemoveFromSuperview();
            }
        }

        private sealed class BounceState
        {
            public ObjectView View;

            /// <summary>
            /// Restores only the vertical scale to 1, leaving X scale as it is. The cast requires
            /// View to be a CCNode.
            /// </summary>
            internal void ResetScaleY()
            {
                ((CCNode)View).ScaleY = 1f;
            }
        }

        private sealed class CookState
        {
            public SceneNode Target;

            /// <summary>
            /// Sets Target fully opaque and does nothing else.
            /// </summary>
            internal void ShowTarget()
            {
                Target.SetOpacityValue(1f);
            }
        }

        private sealed class AlarmState
        {
            public ObjectView View;

            /// <summary>
            /// Sets a repeat count of 40 on SceneNode through a static call, then tilts the view to
            /// -18 degrees, so the count applies to the state before FinishSlide runs.
            /// </summary>
            internal void PlaySoundAndOffset()
            {
                SceneNode.SetRepeatCount(40u);
                View.SetRotationDegrees(-18f);
            }

            /// <summary>
            /// Runs FinishSlide with timings 0.1 and 0.1 and cubic in-out easing. The completion
            /// delegate is created from SortKeyCache.Default.OnExit on the first call and cached in
            /// OnEnd for later calls.
            /// </summary>
            internal void StartSlideAnimation(bool finished)
            {
                SceneNode.RunAnimationCore(0.1, 0.1, Easing.EaseType.CubicInOut, FinishSlide,
                                           SortKeyCache.OnEnd ?? (SortKeyCache.OnEnd = SortKeyCache.Default.OnExit));
            }

            /// <summary>
            /// Returns the tilt to 0.
            /// </summary>
            internal void FinishSlide()
            {
                View.SetRotationDegrees(0f);
            }
        }

        private sealed class BubbleState
        {
            public ObjectView View;

            /// <summary>
            /// Enlarges the view to 1.6 on both axes and half-fades it to opacity 0.5.
            /// </summary>
            internal void ScaleAndFadeIn()
            {
                View.ApplyUniformScale(1.6f);
                View.SetOpacityValue(0.5f);
            }

            /// <summary>
            /// Destroys the view regardless of the finished flag.
            /// </summary>
            internal void DestroyOnFinish(bool finished)
            {
                View.Destroy();
            }
        }

        /// <summary>
        /// Holds three view/object pairs. Each view is moved to its own object's Center.
        /// </summary>
        private sealed class CenterSync
        {
            public ObjectView FirstView;
            public DHObject FirstObject;
            public ObjectView SecondView;
            public DHObject SecondObject;
            public ObjectView ThirdView;
            public DHObject ThirdObject;

            internal void SyncCenters()
            {
                // The first and second views may be null and are then skipped. The third view is
                // dereferenced without a check and must be set.
                if (FirstView != null)
                {
                    FirstView.SetLogicalPosition(FirstObject.Center);
                }
                if (SecondView != null)
                {
                    SecondView.SetLogicalPosition(SecondObject.Center);
                }
                ThirdView.SetLogicalPosition(ThirdObject.Center);
            }
        }

        private sealed class SlideInSequence
        {
            public ObjectView FirstView;
            public ObjectView SecondView;
            public DHObject Reference;
            public ObjectView ThirdView;

            /// <summary>
            /// Puts the optional first and third views at fixed offsets, (26, -5) and (34, -5),
            /// with a 5 degree tilt. It snaps the required second view to Reference.Center.
            /// </summary>
            internal void RunSlideIn()
            {
                if (FirstView != null)
                {
                    FirstView.SetLogicalPosition(new CCPoint(26f, -5f));
                    FirstView.SetRotationDegrees(5f);
                }
                SecondView.SetLogicalPosition(Reference.Center);
                if (ThirdView != null)
                {
                    ThirdView.SetLogicalPosition(new CCPoint(34f, -5f));
                    ThirdView.SetRotationDegrees(5f);
                }
            }

            /// <summary>
            /// Starts a linear 0.1 run of CenterAfterSlide that has StartSecondSlide as its
            /// completion, giving the chain RunSlideIn, then centering, then untilting.
            /// </summary>
            internal void StartSlideIn(bool finished)
            {
                SceneNode.RunAnimationCore(0.1, 0d, Easing.EaseType.Linear, CenterAfterSlide, StartSecondSlide);
            }

            /// <summary>
            /// Each view goes to the Center of its own Object, not to Reference, so the two may end
            /// in different places.
            /// </summary>
            internal void CenterAfterSlide()
            {
                if (FirstView != null)
                {
                    FirstView.SetLogicalPosition(FirstView.Object.Center);
                }
                if (ThirdView != null)
                {
                    ThirdView.SetLogicalPosition(ThirdView.Object.Center);
                }
            }

            /// <summary>
            /// Runs FinishSecondSlide linearly with timing 0.05. The completion is lazily cached in
            /// SortKeyCache.OnStep from Default.OnLoad.
            /// </summary>
            internal void StartSecondSlide(bool finished)
            {
                SceneNode.RunAnimationCore(0.05, 0d, Easing.EaseType.Linear, FinishSecondSlide,
                                           SortKeyCache.OnStep ?? (SortKeyCache.OnStep = SortKeyCache.Default.OnLoad));
            }

            /// <summary>
            /// Clears the 5 degree tilt set by RunSlideIn on whichever side views exist.
            /// </summary>
            internal void FinishSecondSlide()
            {
                if (FirstView != null)
                {
                    FirstView.SetRotationDegrees(0f);
                }
                if (ThirdView != null)
                {
                    ThirdView.SetRotationDegrees(0f);
                }
            }
        }

        private sealed class FadeInOnce
        {
            public SceneNode Target;

            /// <summary>
            /// Same single step as CookState.ShowTarget.
            /// </summary>
            internal void ShowTarget()
            {
                Target.SetOpacityValue(1f);
            }
        }

        private sealed class PencilState
        {
            public ObjectView View;

            /// <summary>
            /// Fades the view out and sets Destroyed on its object at once, so the flag is already
            /// true before the completion's Destroy runs.
            /// </summary>
            internal void FadeAndMarkDestroyed()
            {
                View.SetOpacityValue(0f);
                View.Object.Destroyed = true;
            }

            /// <summary>
            /// Calls Destroy whatever the finished flag says.
            /// </summary>
            internal void DestroyView(bool finished)
            {
                View.Destroy();
            }
        }

        private sealed class MarkDestroyedAndFade
        {
            public ObjectView View;

            /// <summary>
            /// Same steps as PencilState: fade to 0, then set Destroyed.
            /// </summary>
            internal void FadeAndMark()
            {
                View.SetOpacityValue(0f);
                View.Object.Destroyed = true;
            }

            internal void DestroyOnComplete(bool finished)
            {
                View.Destroy();
            }
        }

        /// <summary>
        /// LayoutMode and Stage each pick one of four slots, 1 left, 2 top, 3 right and 4 bottom.
        /// The slot picked by LayoutMode is hidden and the slot picked by Stage is shown.
        /// </summary>
        private sealed class BackdropState
        {
            public ObjectView Header;
            public int LayoutMode;
            public ObjectView LeftSlot;
            public ObjectView TopSlot;
            public ObjectView RightSlot;
            public ObjectView BottomSlot;
            public int Stage;
            public ObjectView Container;

            internal void ShowHeader()
            {
                // Tilts the header to 70 degrees. HideHeader undoes this after the timer started
                // by StartHeaderTimer.
                Header.SetRotationDegrees(70f);
            }

            internal void StartHeaderTimer(bool finished)
            {
                // Starts a 0.5 run of HideHeader with no completion.
                SceneNode.RunAnimation(0.5, HideHeader);
            }

            internal void HideHeader()
            {
                Header.SetRotationDegrees(0f);
            }

            /// <summary>
            /// Values outside 1–4 select no slot and leave positions unchanged.
            /// </summary>
            internal void LayoutSlots()
            {
                ObjectView hiding = null;
                ObjectView showing = null;

                if (LayoutMode == 1)
                    hiding = LeftSlot;
                else if (LayoutMode == 2)
                    hiding = TopSlot;
                else if (LayoutMode == 3)
                    hiding = RightSlot;
                else if (LayoutMode == 4)
                    hiding = BottomSlot;

                if (Stage == 1)
                    showing = LeftSlot;
                else if (Stage == 2)
                    showing = TopSlot;
                else if (Stage == 3)
                    showing = RightSlot;
                else if (Stage == 4)
                    showing = BottomSlot;

                // The slot being hidden keeps its X and moves to Y -100. The hide runs before the
                // show, so if LayoutMode equals Stage the same slot ends up shown.
                if (hiding != null)
                {
                    hiding.SetLogicalPosition(new CCPoint(hiding.GetLogicalPosition().X, -100f));
                }
                // Aligns the slot's top edge with the container's top. For example, a container
                // max Y of 480 and a slot height of 40 give centre Y 480 - 20 = 460.
                if (showing != null)
                {
                    showing.SetLogicalPosition(new CCPoint(showing.GetLogicalPosition().X,
                                                           CGRect.GetMaxY(Container.GetContentRect()) - showing.Object.Height / 2f));
                }
            }
        }

        private sealed class BellState
        {
            public ObjectView TitleView;
            public ObjectView SecondView;

            /// <summary>
            /// Sets the static repeat count to 53, then tilts the title 18 degrees and the second
            /// view 2 degrees. FinishFadeIn returns both to 0.
            /// </summary>
            internal void PlayStartupSequence()
            {
                SceneNode.SetRepeatCount(53u);
                TitleView.SetRotationDegrees(18f);
                SecondView.SetRotationDegrees(2f);
            }

            /// <summary>
            /// Runs FinishFadeIn with timings 0.04 and 0.1 and cubic in-out easing. The completion
            /// is lazily cached in OnPause from Default.OnFinished.
            /// </summary>
            internal void StartFadeIn(bool finished)
            {
                SceneNode.RunAnimationCore(0.04, 0.1, Easing.EaseType.CubicInOut, FinishFadeIn,
                                           SortKeyCache.OnPause ?? (SortKeyCache.OnPause = SortKeyCache.Default.OnFinished));
            }

            internal void FinishFadeIn()
            {
                TitleView.SetRotationDegrees(0f);
                SecondView.SetRotationDegrees(0f);
            }
        }

        private sealed class PhotocopierState
        {
            public ObjectView View;
            public ObjectView LabelView;
            public DHObject Reference;

            /// <summary>
            /// Changes View's opacity to 1, not LabelView's.
            /// </summary>
            internal void FadeInLabel()
            {
                View.SetOpacityValue(1f);
            }

            /// <summary>
            /// Shifts View 70 units right; X 10 becomes 80.
            /// </summary>
            internal void ShiftRight()
            {
                View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 70f, View.GetLogicalPosition().Y));
            }

            /// <summary>
            /// Unhides the label, then starts two runs side by side. The first has timings 2 and
            /// 0.8 with quart-in easing and moves the label, with ShowRowLabel as completion. The
            /// second has timing 0.3 and fades View out, with EnableView as completion.
            /// </summary>
            internal void StartRowAnimation(bool finished)
            {
                LabelView.SetHidden(false);
                SceneNode.RunAnimationCore(2d, 0.8, Easing.EaseType.QuartIn, MoveRowCenter, ShowRowLabel);
                SceneNode.RunAnimationCore(0.3, 0d, Easing.EaseType.QuartIn, FadeOutView, EnableView);
            }

            /// <summary>
            /// Moves the label to the current Reference.Center with 0.9 scale and a 4 degree tilt.
            /// </summary>
            internal void MoveRowCenter()
            {
                LabelView.SetLogicalPosition(Reference.Center);
                LabelView.ApplyUniformScale(0.9f);
                LabelView.SetRotationDegrees(4f);
            }

            /// <summary>
            /// Makes the label touchable, then runs ResetRowCenter over 0.1 with quad-in easing and
            /// no completion.
            /// </summary>
            internal void ShowRowLabel(bool finished)
            {
                LabelView.SetTouchEnabled(true);
                SceneNode.RunAnimationCore(0.1, 0d, Easing.EaseType.QuadIn, ResetRowCenter, null);
            }

            /// <summary>
            /// Overwrites the shared Reference.Center with (125, 19) before positioning the label.
            /// Later MoveRowCenter calls, and any other holder of Reference, see this new centre.
            /// </summary>
            internal void ResetRowCenter()
            {
                Reference.Center = new CCPoint(125f, 19f);
                LabelView.SetLogicalPosition(Reference.Center);
                LabelView.SetRotationDegrees(0f);
            }

            internal void FadeOutView()
            {
                View.SetOpacityValue(0f);
            }

            /// <summary>
            /// Hides View after its fade, whatever the finished flag says.
            /// </summary>
            internal void EnableView(bool finished)
            {
                View.SetHidden(true);
            }
        }

        private sealed class MarkDestroyedOnRemove
        {
            public ObjectView View;

            /// <summary>
            /// Fades to 0 and sets the object's Destroyed flag in the same step, before DestroyView
            /// runs.
            /// </summary>
            internal void MarkDestroyedAfterFade()
            {
                View.SetOpacityValue(0f);
                View.Object.Destroyed = true;
            }

            internal void DestroyView(bool finished)
            {
                View.Destroy();
            }
        }

        private sealed partial class FadeOutAndDestroy
        {
            public ObjectView View;
        }
    }
}
