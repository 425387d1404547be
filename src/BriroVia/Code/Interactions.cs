/*
 * Holder classes keep the views that animation callbacks act on, and each method is handed to
 * scene or animation helpers as a callback. Parameterless methods set a final state on a view,
 * such as rotation, position, scale, opacity or vertical flip. Methods taking a bool run when a
 * run finishes and reset, destroy, seat or chain the next step. Some chain further runs from
 * inside callbacks, so a single start can trigger several phases. No method checks its fields for
 * null, so every field must be assigned before any callback runs.
 */
using System;
using App.Options;
using CocosSharp;
using PageGallery;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
    internal partial class Interactions
    {
        /// <summary>
        /// Holds the view that is turned to a fixed angle of 180 degrees when this callback runs.
        /// </summary>
        private sealed class BrushCapture
        {
            public ObjectView target;

            internal void RotateHalfTurn()
            {
                target.SetRotationDegrees(180f);
            }
        }

        /// <summary>
        /// Returns the held view to 0 degrees and undoes an earlier turn.
        /// </summary>
        private sealed class ResetRotationHandler
        {
            public ObjectView target;

            internal void ResetRotation()
            {
                target.SetRotationDegrees(0f);
            }
        }

        /// <summary>
        /// Turns the held view to a fixed -145 degrees, the opposite way from the half-turn
        /// holders.
        /// </summary>
        private sealed class NegativeTurnRotator
        {
            public ObjectView target;

            internal void TurnBackward()
            {
                target.SetRotationDegrees(-145f);
            }
        }

        private sealed class SaltStopState
        {
            public ObjectView target;

            internal void ClearRotation()
            {
                target.SetRotationDegrees(0f);
            }
        }

        /// <summary>
        /// Moves the view back to its object's stored center at half scale, then on completion
        /// either resets or removes it.
        /// </summary>
        private sealed class CenterThenScaleSequence
        {
            public ObjectView target;

            internal void CenterAndScale()
            {
                target.SetLogicalPosition(target.Object.Center);
                target.ApplyUniformScale(0.5f);
            }

            /// <summary>
            /// The finished flag is ignored here. A boolean setting, looked up through a decoded
            /// resource key, decides between Reset and Destroy.
            /// </summary>
            internal void ResetOrDestroy(bool finished)
            {
                if (PlatformHelper.GetBoolSetting(ResourceDecoder.ReadResourceString(6482)))
                    target.Reset();
                else
                    target.Destroy();
            }
        }

        private sealed class HalfTurnSpinner
        {
            public ObjectView target;

            internal void SpinHalfTurn()
            {
                target.SetRotationDegrees(180f);
            }
        }

        private sealed class StopContext
        {
            public ObjectView target;

            internal void ClearSpin()
            {
                target.SetRotationDegrees(0f);
            }
        }

        private sealed class HalfTurnFlipper
        {
            public ObjectView target;

            internal void FlipHalfTurn()
            {
                target.SetRotationDegrees(180f);
            }
        }

        private sealed class PutOverStopState
        {
            public ObjectView target;

            internal void ClearFlip()
            {
                target.SetRotationDegrees(0f);
            }
        }

        /// <summary>
        /// Two views share one holder. Its methods act on either the seat or the anchor, as each
        /// body shows.
        /// </summary>
        private sealed class SeatingController
        {
            public ObjectView seat;
            public ObjectView anchor;

            internal void ResetSeatRotation()
            {
                seat.SetRotationDegrees(0f);
            }

            internal void TurnSeatAside()
            {
                seat.SetRotationDegrees(179f);
            }

            internal void MoveAnchorToOrigin()
            {
                anchor.SetLogicalPosition(new CCPoint(1f, 1f));
            }

            /// <summary>
            /// The chair is found through the seat's RoomView, but the anchor is the view that
            /// sits. If the seat has no RoomView, nothing happens.
            /// </summary>
            internal void SitOnNearestSeat(bool f)
            {
                if (seat.RoomView == null) return;
                var chair = seat.RoomView.FindViewForObject(DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(42412)));
                anchor.Sit(chair);
            }

            internal void MoveAnchorAside()
            {
                seat.SetLogicalPosition(new CCPoint(1447f, 462f));
            }

            /// <summary>
            /// Touch is turned back on and movement stopped before branching. The object's Center
            /// is also synced to the current logical position, so both branches keep that position.
            /// </summary>
            internal void SeatGuest(bool f)
            {
                seat.SetTouchEnabled(true);
                seat.Object.StopMoving();
                seat.Object.Center = seat.GetLogicalPosition();

                // Objects not matching the decoded type key get a horizontal vector of 13 and
                // normal scale, and are never seated.
                if (!seat.Object.IsType(ResourceDecoder.ReadResourceString(5042)))
                {
                    seat.Object.Vector_x = 13f;
                    seat.ApplyUniformScale(1f);
                    return;
                }

                if (seat.RoomView == null) return;
                var chair = seat.RoomView.FindViewForObject(DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(42412)));
                seat.Sit(chair);
                // After sitting, a decoded key on the object is set to 1.
                seat.Object.ValueValue(ResourceDecoder.ReadResourceString(8224), 1d);
            }
        }

        /// <summary>
        /// Drives a two-phase move. The start call passes one callback for the first phase and one
        /// for completion, and the first phase starts its own run.
        /// </summary>
        private sealed class PositionCueController
        {
            public ObjectView subject;

            internal void MoveToRestPoint()
            {
                subject.SetLogicalPosition(new CCPoint(872f, 270f));
            }

            internal void StartPhasedAnimation(bool f)
            {
                subject.SetLogicalPosition(new CCPoint(964f, 440f));
                // OnSecondPhaseDone takes a bool, matching the completion callbacks used elsewhere
                // in this class, while OnFirstPhaseDone takes none.
                SceneNode.RunAnimationCore(0.7, 0.85, Easing.EaseType.EaseIn, OnFirstPhaseDone, OnSecondPhaseDone);
            }

            internal void OnFirstPhaseDone()
            {
                subject.SetLogicalPosition(new CCPoint(741f, 485f));
                // This nested run only clears rotation and passes no completion callback.
                SceneNode.RunAnimationCore(0.5, 1d, Easing.EaseType.Linear, ClearSubjectRotation, null);
            }

            internal void ClearSubjectRotation()
            {
                subject.SetRotationDegrees(0f);
            }

            /// <summary>
            /// Mirrors SeatGuest, but uses a vector of -13 instead of 13 and a different decoded
            /// key to find the chair.
            /// </summary>
            internal void OnSecondPhaseDone(bool f2)
            {
                subject.SetTouchEnabled(true);
                subject.Object.Center = subject.GetLogicalPosition();
                subject.Object.StopMoving();

                if (!subject.Object.IsType(ResourceDecoder.ReadResourceString(5042)))
                {
                    subject.Object.Vector_x = -13f;
                    subject.ApplyUniformScale(1f);
                    return;
                }

                if (subject.RoomView == null) return;
                var chair = subject.RoomView.FindViewForObject(DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(42448)));
                subject.Sit(chair);
                subject.Object.ValueValue(ResourceDecoder.ReadResourceString(8224), 1d);
            }
        }

        private sealed class ScaleFadeController
        {
            public ObjectView target;

            internal void FadeAndRaise()
            {
                target.ApplyUniformScale(1f);
                target.SetOpacityValue(0.7f);
            }
        }

        /// <summary>
        /// Pins the primary view onto the anchor view, then removes it. Either path marks the
        /// object as destroyed and disables touch before Destroy is called.
        /// </summary>
        private sealed class DestroyAfterFadeController
        {
            public ObjectView primaryView;
            public ObjectView anchorView;
            public ObjectView fadeTarget;

            internal void AnchorAndRaise()
            {
                primaryView.SetLogicalPosition(anchorView.GetLogicalPosition());
                primaryView.ApplyUniformScale(0.5f);
            }

            internal void StartCountdown(bool f)
            {
                Animations.Ps_till(fadeTarget);
                // Puts the primary view one layer above the anchor. For example, an anchor at
                // layer 4 puts the primary at layer 5, so it draws on top.
                primaryView.layoutController.SetLayerIndex(anchorView.layoutController.GetLayerIndex() + 1);
                SceneNode.RunAnimationCore(1d, 0d, Easing.EaseType.Quadratic, OnCountdownTick, OnCountdownEnd);
            }

            internal void OnCountdownTick()
            {
                primaryView.SetLogicalPosition(anchorView.GetLogicalPosition());
                // The object is flagged as destroyed and made untouchable at once, while Destroy
                // only runs in OnCountdownEnd.
                primaryView.Object.Destroyed = true;
                primaryView.SetTouchEnabled(false);
            }

            internal void OnCountdownEnd(bool f2)
            {
                primaryView.Destroy();
            }

            /// <summary>
            /// Same end state as OnCountdownTick, plus half scale and opacity 0. DestroyOnFinish
            /// then removes the view.
            /// </summary>
            internal void FadeAndDestroy()
            {
                primaryView.ApplyUniformScale(0.5f);
                primaryView.SetOpacityValue(0f);
                primaryView.SetLogicalPosition(anchorView.GetLogicalPosition());
                primaryView.Object.Destroyed = true;
                primaryView.SetTouchEnabled(false);
            }

            internal void DestroyOnFinish(bool f)
            {
                primaryView.Destroy();
            }
        }

        private sealed class FillState
        {
            public ObjectView target;

            /// <summary>
            /// Negating ScaleY mirrors the view vertically. Applying it twice restores the scale,
            /// for example 1 to -1 to 1.
            /// </summary>
            internal void FlipVertically()
            {
                target.ScaleY = -target.ScaleY;
            }

            internal void FlipAfterDelay(bool finished)
            {
                // The completion delegate is created once and cached in a static field, so later
                // calls reuse the same instance.
                SceneNode.RunAnimationCore(0.1, 0.5, Easing.EaseType.EaseInOut | Easing.EaseType.Quadratic, FlipScaleY,
                    FlipCallbackHolder.finishedHandler ?? (FlipCallbackHolder.finishedHandler = FlipCallbackHolder.instance.HandleFinished));
            }

            internal void FlipScaleY()
            {
                target.ScaleY = -target.ScaleY;
            }
        }

        /// <summary>
        /// Its static instance supplies the cached completion handler, which does nothing when
        /// called.
        /// </summary>
        [Serializable]
        private sealed class FlipCallbackHolder
        {
            public static Action<bool> finishedHandler;
            public static readonly FlipCallbackHolder instance = new FlipCallbackHolder();

            internal void HandleFinished(bool finished)
            {
            }
        }

        private sealed class LabelFollowController
        {
            public ObjectView label;
            public ObjectView anchorView;

            /// <summary>
            /// Nearly hides the label, moves it onto the anchor's position and shrinks it slightly.
            /// DestroyLabel then removes it.
            /// </summary>
            internal void FollowAnchor()
            {
                label.SetOpacityValue(0.1f);
                label.SetLogicalPosition(anchorView.GetLogicalPosition());
                label.ApplyUniformScale(0.9f);
            }

            internal void DestroyLabel(bool f)
            {
                label.Destroy();
            }
        }

        private sealed class BagState
        {
            public ObjectView nameplate;

            internal void RaiseNameplate()
            {
                // Raises the nameplate by 10 units and keeps X. For example, (200, 300) becomes
                // (200, 310).
                nameplate.SetLogicalPosition(new CCPoint(nameplate.GetLogicalPosition().X, nameplate.GetLogicalPosition().Y + 10f));
            }

            internal void ResetNameplate()
            {
                // Moves back to the object's stored center and clears any transform left over from
                // the raise.
                nameplate.SetLogicalPosition(nameplate.Object.Center);
                nameplate.ResetTransform();
            }
        }

        /// <summary>
        /// Drops the item onto the nameplate held by a shared BagState, which also supplies the
        /// delayed reset.
        /// </summary>
        private sealed class ItemState
        {
            public ObjectView item;
            public BagState nameplateController;

            internal void OccupySeat(bool f)
            {
                var nameplate = nameplateController.nameplate;
                nameplate.SetTouchEnabled(true);
                // Touch is restored before this check, so it is re-enabled even when either view
                // has no RoomView and the rest is skipped.
                if (nameplate.RoomView == null || item.RoomView == null) return;

                // The position is converted through the nameplate's RoomView relative to its
                // parent node. This happens before Drop, so the drop uses the converted
                // coordinates.
                nameplate.SetLogicalPosition(nameplate.RoomView.ConvertPointTo(nameplate.GetLogicalPosition(), nameplate.GetParentNode()));
                item.Drop(nameplate);
                PageGalleryView.Current.TrackObject(item.Object);
                PageGalleryView.Current.MarkLayoutPending();
                // The nameplate's object is placed at its position using the item's depth. After a
                // 0.1 delay the nameplate returns to its center, and a sound is requested.
                nameplate.Object.PlaceAtMinz(nameplate.GetLogicalPosition(), item.Object.Depth);
                SceneNode.RunAnimation(0.1, nameplateController.ResetNameplate);
                nameplate.RoomView.GetSound(ResourceDecoder.ReadResourceString(34072), false);
            }
        }

        /// <summary>
        /// Anchors a label, lifts it through an animation, then hands its value to the target view.
        /// </summary>
        private sealed class JuicerState
        {
            public ObjectView label;
            public CCPoint anchorPoint;
            public ObjectView target;

            internal void ApplyAnchor()
            {
                label.ApplyUniformScale(0.8f);
                label.SetLogicalPosition(anchorPoint);
            }

            internal void DriftUp(bool finished)
            {
                SceneNode.RunAnimationCore(0.3, 0d, Easing.EaseType.EaseIn | Easing.EaseType.Quadratic, LiftLabel, OnDriftDone);
            }

            internal void LiftLabel()
            {
                // Each call adds 70 to Y. For example, a label at Y 100 moves to 170.
                label.SetLogicalPosition(new CCPoint(label.GetLogicalPosition().X, label.GetLogicalPosition().Y + 70f));
            }

            internal void OnDriftDone(bool finished2)
            {
                label.Destroy();
                // The value is copied under the same decoded key from the label's object to the
                // target's object, then the target's animation starts.
                target.Object.StringValue(ResourceDecoder.ReadResourceString(17166), label.Object.String(ResourceDecoder.ReadResourceString(17166)));
                Animations.Fs_juicer(target);
            }
        }

        /// <summary>
        /// Dims the scanner almost fully, then starts its scan animation when the earlier run
        /// completes.
        /// </summary>
        private sealed class ScanInitializer
        {
            public ObjectView scanner;

            internal void DimScanner()
            {
                scanner.SetOpacityValue(0.1f);
            }

            internal void StartScan(bool f)
            {
                Animations.Sm_scan_init(scanner);
            }
        }

        /// <summary>
        /// Same raise-by-10 and return-to-center steps as BagState, applied to a label.
        /// </summary>
        private sealed class BagHolder
        {
            public ObjectView label;

            internal void RaiseLabel()
            {
                label.SetLogicalPosition(new CCPoint(label.GetLogicalPosition().X, label.GetLogicalPosition().Y + 10f));
            }

            internal void ResetLabel()
            {
                label.SetLogicalPosition(label.Object.Center);
                label.ResetTransform();
            }
        }
    }
}
