/*
 * Holds the captured state for chained scene animations. Each nested class keeps the views,
 * emitters and puffs its callbacks need. Its methods are handed to SceneNode.RunAnimationCore as
 * the animation action and as the completion callback. The smoke chains run in three stages: start
 * the emitter and spawn a puff, shrink the emitter, then spawn a last puff, stop the emitter and
 * clear a resource-named flag on the object. The other classes fade, move, recolour, raise or
 * destroy single views.
 */
using System;
using CocosSharp;
using Drawing;
using Easing;
using Resources;
using Scene;
using Shapes;
using Utilities;

namespace BriroVia
{
	internal partial class Animations
	{
		/// <summary>
		/// Owns the emitter and view shared by every stage of the first smoke chain; Run is its
		/// entry point and PuffStepState carries the later stages.
		/// </summary>
		private sealed class FoodPrepContext
		{
			public ParticleEmitter Emitter;
			public ObjectView View;

			internal void ApplyLargeScale()
			{
				((CCNode)Emitter).ScaleX = 0.51f;
			}

			/// <summary>
			/// Starts the emitter and the first puff, then queues a linear (6, 0) animation using
			/// ApplySmallScale, with PuffStepState.OnFirstStep as completion. If no puff is made,
			/// the chain ends at once by setting the flag to false, and no later stage runs.
			/// </summary>
			internal void Run(bool finished)
			{
				var step = new PuffStepState();
				step.Owner = this;
				Emitter.Start();
				step.Puff = Animations.CreateSmokePuff(View);
				if (step.Puff != null)
				{
					// Quarter the puff's vertical velocity so the smoke rises slowly, e.g. 8
					// becomes 2; every stage does the same.
					step.Puff.Vector_y /= 4f;
					SceneNode.RunAnimationCore(6d, 0d, EaseType.Linear, new System.Action(ApplySmallScale), new System.Action<bool>(step.OnFirstStep));
				}
				else
				{
					View.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), false);
				}
			}

			internal void ApplySmallScale()
			{
				((CCNode)Emitter).ScaleX = 0.25f;
			}

			internal void ApplyTinyScale()
			{
				// Capping output at one particle thins the smoke before the chain ends.
				Emitter.Max_particles = 1;
				((CCNode)Emitter).ScaleX = 0.3f;
			}
		}

		/// <summary>
		/// Per-run state for the later stages of FoodPrepContext's chain; each stage overwrites
		/// Puff.
		/// </summary>
		private sealed class PuffStepState
		{
			public DHObject Puff;
			public FoodPrepContext Owner;

			internal void OnFirstStep(bool finished)
			{
				Puff = Animations.CreateSmokePuff(Owner.View);
				if (Puff != null)
				{
					Puff.Vector_y /= 4f;
					// Second stage: a linear (2, 0) animation using Owner.ApplyTinyScale, then
					// OnSecondStep.
					SceneNode.RunAnimationCore(2d, 0d, EaseType.Linear, new System.Action(Owner.ApplyTinyScale), new System.Action<bool>(OnSecondStep));
					return;
				}
				Owner.View.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), false);
			}

			internal void OnSecondStep(bool finished)
			{
				Puff = Animations.CreateSmokePuff(Owner.View);
				if (Puff != null)
					Puff.Vector_y /= 4f;
				// The emitter is stopped only when the chain reaches this last stage; the flag is
				// cleared whether or not the final puff was created.
				Owner.Emitter.Stop();
				Owner.View.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), false);
			}
		}

		private sealed class FadeSequence
		{
			public ObjectView View;
			public DHObject Target;
			public ParticleEmitter Emitter;
			public ObjectView Host;

			internal void MoveToCenter()
			{
				View.SetLogicalPosition(Target.Center);
			}

			internal void Start2(bool finished)
			{
				// Queues ApplyFade as a linear (0.5, 3.2) animation, and OnFinish follows on
				// completion.
				SceneNode.RunAnimationCore(0.5, 3.2, EaseType.Linear, new System.Action(ApplyFade), new System.Action<bool>(OnFinish));
			}

			internal void ApplyFade()
			{
				View.SetRotationDegrees(0.1f);
			}

			/// <summary>
			/// Same three-stage smoke chain as FoodPrepContext, but the emitter starts at half
			/// scale on both axes and the puffs come from Host rather than View.
			/// </summary>
			internal void OnFinish(bool finished)
			{
				var step = new SmokeStepState();
				step.Owner = this;
				Emitter.Start();
				((CCNode)Emitter).ScaleX = 0.5f;
				((CCNode)Emitter).ScaleY = 0.5f;
				step.Puff = Animations.CreateSmokePuff(Host);
				if (step.Puff != null)
				{
					step.Puff.Vector_y /= 4f;
					SceneNode.RunAnimationCore(6d, 0d, EaseType.Linear, new System.Action(ApplyFinalStep), new System.Action<bool>(step.OnStep));
					return;
				}
				Host.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), false);
			}

			internal void ApplyFinalStep()
			{
				// Restores View to full scale while the emitter narrows to 0.25 wide.
				View.ApplyUniformScale(1f);
				((CCNode)Emitter).ScaleX = 0.25f;
			}

			internal void ApplyTinyStep()
			{
				Emitter.Max_particles = 1;
				((CCNode)Emitter).ScaleX = 0.3f;
			}
		}

		/// <summary>
		/// Carries the later stages of FadeSequence's smoke chain, reading Host, View and Emitter
		/// through Owner.
		/// </summary>
		private sealed class SmokeStepState
		{
			public DHObject Puff;
			public FadeSequence Owner;

			internal void OnStep(bool finished)
			{
				Puff = Animations.CreateSmokePuff(Owner.Host);
				if (Puff != null)
				{
					Puff.Vector_y /= 4f;
					SceneNode.RunAnimationCore(2d, 0d, EaseType.Linear, new System.Action(Owner.ApplyTinyStep), new System.Action<bool>(OnFinish));
					return;
				}
				Owner.Host.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), false);
			}

			internal void OnFinish(bool finished)
			{
				Puff = Animations.CreateSmokePuff(Owner.Host);
				if (Puff != null)
					Puff.Vector_y /= 4f;
				Owner.Emitter.Stop();
				Owner.Host.Object.BoolValue(ResourceDecoder.ReadResourceString(23886), false);
				// Touch on View is given back only after the full chain; an early null puff leaves
				// touch as it was.
				Owner.View.SetTouchEnabled(true);
			}
		}

		private sealed class CenterSequence
		{
			public ObjectView FirstView;
			public ObjectView SecondView;

			internal void ApplyHalfScale()
			{
				FirstView.RoomView.SetOpacityValue(1f);
			}

			internal void ShowAtOffset()
			{
				SecondView.SetHidden(false);
				// Place the view at the fixed logical point (56, -14), then copy that position
				// into the model's Center so both agree.
				SecondView.SetLogicalPosition(new CCPoint(56f, -14f));
				SecondView.Object.Center = SecondView.GetLogicalPosition();
			}

			internal void OnDone(bool finished)
			{
				SecondView.SetTouchEnabled(true);
			}
		}

		private sealed class LabelColorSequence
		{
			public PolygonNode Node;
			public ObjectView View;

			internal void ApplyDimScale()
			{
				Node.SetOpacityValue(0.3f);
			}

			internal void OnFinish(bool finished)
			{
				// The view, its room or the node may be gone by completion; then nothing is played
				// or recoloured.
				if (View == null || View.RoomView == null || Node == null)
					return;
				// The sound name is a resource string plus NextRandom() % 2 + 1, e.g. 7 gives 2,
				// picking one of two variants.
				View.RoomView.GetSound(ResourceDecoder.ReadResourceString(42394) + (PlatformHelper.NextRandom() % 2 + 1).ToString(), false);
				Node.SetFillColor(new CCColor4F(0.33f, 0.33f, 0.33f, 1f));
			}
		}

		private sealed class DestroySequence
		{
			public ObjectView View;

			internal void Tick()
			{
				View.SetOpacityValue(0f);
				// The model is marked destroyed here, before OnDone calls View.Destroy, while the
				// view still exists.
				View.Object.Destroyed = true;
			}

			internal void OnDone(bool finished)
			{
				View.Destroy();
			}
		}

		private sealed class AnimationState
		{
			public ObjectView View;

			internal void Nudge()
			{
				View.SetOpacityValue(1f);
				// Moves the view 10 units along X and 10 along Y from its current logical
				// position.
				View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X + 10f, View.GetLogicalPosition().Y + 10f));
			}
		}

		private sealed class ChopstickState
		{
			public ObjectView View;

			internal void Tick()
			{
				View.SetOpacityValue(0f);
				View.Object.Destroyed = true;
			}

			internal void OnDone(bool finished)
			{
				View.Destroy();
			}
		}

		private sealed class ScaleOnlySequence
		{
			public ObjectView View;
			public System.Action Callback;

			internal void ApplyFullScale()
			{
				View.SetOpacityValue(1f);
			}
		}

		private sealed class BurgerChuteState
		{
			public ObjectView View;
			public int Step;

			internal void ApplyFullScale()
			{
				View.SetOpacityValue(1f);
			}

			internal void OffsetView()
			{
				// Offsets grow with Step: Step 2 moves the view by (-14, +28). Touch is enabled
				// only on Step 3, so earlier steps stay untouchable.
				View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X - 7 * Step, View.GetLogicalPosition().Y + 14 * Step));
				View.SetTouchEnabled(Step == 3);
			}
		}

		private sealed class PositionSequence
		{
			public ObjectView View;

			internal void ShiftAndCenter()
			{
				View.SetLogicalPosition(new CCPoint(View.GetLogicalPosition().X - 7f, View.GetLogicalPosition().Y + 14f));
				View.Object.Center = View.GetLogicalPosition();
				SpriteNode layout = View.layoutController;
				// Raise the layer index by 100 so the view draws above lower layers at its new
				// spot.
				layout.SetLayerIndex(layout.GetLayerIndex() + 100);
				View.SetOpacityValue(1f);
			}
		}

		private sealed class ViewHolder
		{
			public ObjectView View;
		}

		private sealed class ChainedViewHolder
		{
			public ObjectView View;
			public ViewHolder Holder;

			internal void ApplyScaleAndSize()
			{
				View.SetOpacityValue(1f);
				View.ApplyUniformScale(1f);
			}
		}

		private sealed class VisibilitySequence
		{
			public string Text;
			public ChainedViewHolder Holder;

			internal void OnStep(bool finished)
			{
				// Skip when the held view is no longer attached to a room.
				if (Holder.Holder.View.RoomView == null)
					return;
				Holder.Holder.View.Object.BoolValue(Text, false);
			}
		}
	}
}
