/*
 * Static two-view interaction handlers, each returning true only when the interaction actually
 * happened and false as soon as any precondition fails. DelegateCache is a public, shared map from
 * a string key to a handler of the same two-view shape. The nested private classes each keep one
 * or two views in public fields. Their parameterless methods fit Action and serve as animation
 * steps. Their methods taking a bool fit Action<bool> and serve as completion callbacks, which
 * lets a handler start an animation and then act on the same views when it finishes.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using PageGallery;
using App.Options;
using BounceEffects;
using Mirror;

namespace BriroVia
{
	internal partial class Interactions
	{
	public static Dictionary<string,Func<ObjectView, ObjectView, bool>> DelegateCache = new Dictionary<string,Func<ObjectView, ObjectView, bool>>();
	public static bool Stick_noodles(ObjectView box, ObjectView chopsticks)
	{
		// Comment_here: IF_moving_fast
		if (chopsticks.Object.MovingSpeed() > 80)
		{
			// Comment_here: ...Just_stop_it
			return false;
		}
		// Chopsticks that already have subviews cannot pick up another portion.
		if (chopsticks.GetSubviewList().Count > 0)
		{
			return false;
		}
		if (box.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(31820)))
		{
			return false;
		}
		if (box.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(32010)))
		{
			return false;
		}
		// Only a positive vertical vector gets past this check; zero or negative returns false.
		if (chopsticks.Object.Vector_y <= 0)
		{
			return false;
		}
		// The point (0,5) is converted between the chopsticks' and the box's coordinate spaces and
		// must land inside the box's content rect for the pick-up to count.
		CCPoint Effect_offset = new CCPoint(0, 5);
		var Effect_target = box.ConvertPointTo(Effect_offset, chopsticks);
		if (!CGRect.ContainsPoint(box.GetContentRect(), Effect_target))
		{
			return false;
		}
		// The capacity of 10 matches the entries set below: four string entries, four true flags
		// and two -10 values.
		var Label = new DictionaryTypes.PlistDictionary(10);
		Label.SetObjectForKey(ResourceDecoder.ReadResourceString(32078), ResourceDecoder.ReadResourceString(14230));
		Label.SetObjectForKey(ResourceDecoder.ReadResourceString(28804), ResourceDecoder.ReadResourceString(2658));
		Label.SetObjectForKey(ResourceDecoder.ReadResourceString(32118), ResourceDecoder.ReadResourceString(5210));
		Label.SetObjectForKey(ResourceDecoder.ReadResourceString(28858), ResourceDecoder.ReadResourceString(28888));

		Label.SetValueForKey(true, ResourceDecoder.ReadResourceString(5866));
		Label.SetValueForKey(true, ResourceDecoder.ReadResourceString(28916));
		Label.SetValueForKey(true, ResourceDecoder.ReadResourceString(10712));
		Label.SetValueForKey(true, ResourceDecoder.ReadResourceString(28076));

		Label.SetValueForKey(-10L, ResourceDecoder.ReadResourceString(5294));
		Label.SetValueForKey(-10L, ResourceDecoder.ReadResourceString(5300));

		// The new object is created in the chopsticks' room and added to it before the box's
		// string value is copied onto it under the same key.
		DHObject NewState = new DHObject(Label, chopsticks.Object.Room);
		NewState.State = ResourceDecoder.ReadResourceString(22026);
		chopsticks.Object.Room.AddObject(NewState);
		NewState.StringValue(ResourceDecoder.ReadResourceString(25732), box.Object.String(ResourceDecoder.ReadResourceString(25732)));

		// The view is added to the room view before it is positioned, held and redrawn, so the
		// coordinate conversion below has a room view to work in.
		var Lift_noodle_v = new ObjectView(NewState);
		chopsticks.RoomView.AddView(Lift_noodle_v);
		var Position = chopsticks.RoomView.ConvertPointTo(new CCPoint(8, chopsticks.Object.Height - 4), chopsticks);
		Lift_noodle_v.SetLogicalPosition(Position);
		chopsticks.Hold(Lift_noodle_v, ResourceDecoder.ReadResourceString(32162));
		chopsticks.UpdateImage();
		Lift_noodle_v.UpdatePosition();
		box.RoomView.GetSound(box.Object.String(ResourceDecoder.ReadResourceString(29958)), false);

		// The box's state must have a digit at index 5, or int.Parse throws. For example, a state
		// with 2 at that index gives 3, and the new state is the decoded prefix, then 3, then
		// every character from index 6 on.
		var Positioners_2_x = int.Parse(box.Object.State.Substring(5,1));
		++Positioners_2_x;
		box.Object.State = ResourceDecoder.ReadResourceString(22938) + Positioners_2_x + box.Object.State.Substring(6);
		box.UpdateImage();
		return true;
	}
    public static bool Stick_sushi(ObjectView food, ObjectView fork)
	{
		if (fork.Object.MovingSpeed() > 80)
		{
			return false;
		}
		if (((Collections2.ObjectList)fork.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(32162))).Count > 0)
		{
			return false;
		}
		if (!fork.Object.Moving)
		{
			return false;
		}
		if (!food.IsTouchEnabled())
		{
			return false;
		}
		CCPoint Effect_offset = new CCPoint(5,5);
		var Effect_target = food.ConvertPointTo(Effect_offset, fork);
		if (!CGRect.ContainsPoint(food.GetContentRect(), Effect_target))
		{
			return false;
		}
		// The food is dropped by any current holder before the fork takes it, so two holders never
		// hold it at once.
		if (food.Object.IsHeld)
		{
			food.Object.Held_by.Drop(food.Object);
		}
		fork.Hold(food, ResourceDecoder.ReadResourceString(32162));
		return true;
	}
    public static bool Chopsticks_eat(ObjectView person, ObjectView chopsticks)
	{
		// Looks up whatever sits on the chopsticks in the same slot used by Hold above and hands
		// its view to Eat; with nothing held, the result is false.
		DHObject what_to_eat = chopsticks.Object.GetObjectOn(ResourceDecoder.ReadResourceString(32162));
		if (what_to_eat == null)
		{
			return false;
		}
		return Eat(person, chopsticks.FindObjectView(what_to_eat));
	}
	/// <summary>
	/// Makes the same type check as Cutlery_surface but works on bare objects and never calls
	/// Surface.
	/// </summary>
	public static bool Cutlery_surface_test(DHObject thing, DHObject surface)
	{
		if (thing.IsType(ResourceDecoder.ReadResourceString(32162)))
		{
			return true;
		}
		return false;
	}
    public static bool Cutlery_surface(ObjectView thing, ObjectView surface)
	{
		if (thing.Object.IsType(ResourceDecoder.ReadResourceString(32162)))
		{
		}
		else
		{
			return false;
		}
		return Surface(thing, surface);

	}

	/// <summary>
	/// Moves the view back to its object's center and clears any transform, undoing scale and
	/// rotation.
	/// </summary>
	private sealed class CenterUpdater
	{
		public ObjectView view;

		internal void RunCenter()
		{
			view.SetLogicalPosition(view.Object.Center);
			view.ResetTransform();
		}
	}

	/// <summary>
	/// This class, PourStopContext, InteractionContext and PourStopContext2 each only return their
	/// view's rotation to 0 degrees.
	/// </summary>
	private sealed class FillStopContext
	{
		public ObjectView view;

		internal void ApplyZeroOffset()
		{
			view.SetRotationDegrees(0f);
		}
	}

	private sealed class PourStopContext
	{
		public ObjectView view;

		internal void ApplyZeroOffset()
		{
			view.SetRotationDegrees(0f);
		}
	}

	private sealed class FloatingLabel
	{
		public ObjectView view;

		/// <summary>
		/// Shifts the view up from its current spot; for example, Y 30 becomes 40.
		/// </summary>
		internal void RaiseAboveTarget()
		{
			view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y + 10f));
		}

		internal void ResetToCenter()
		{
			view.SetLogicalPosition(view.Object.Center);
			view.ResetTransform();
		}
	}

	private sealed class DropContext
	{
		public ObjectView target;
		public FloatingLabel label;

		/// <summary>
		/// Returns early if either view has left its room view. The label's position is converted
		/// from its parent node into room-view space before Drop, so the label lands where it was
		/// shown. It is then placed at the target's depth and eased back to its center over 0.1.
		/// </summary>
		internal void PlaceAndDrop(bool finished)
		{
			if (label.view.RoomView == null)
			{
				return;
			}
			if (target.RoomView == null)
			{
				return;
			}
			label.view.SetTouchEnabled(true);
			label.view.SetLogicalPosition(label.view.RoomView.ConvertPointTo(label.view.GetLogicalPosition(), label.view.GetParentNode()));
			target.Drop(label.view);
			PageGalleryView.Current.TrackObject(target.Object);
			PageGalleryView.Current.MarkLayoutPending();
			label.view.Object.PlaceAtMinz(label.view.GetLogicalPosition(), target.Object.Depth);
			SceneNode.RunAnimation(0.1, new Action(label.ResetToCenter));
			label.view.RoomView.GetSound(ResourceDecoder.ReadResourceString(34072), false);
		}
	}

	/// <summary>
	/// SetAlphaZero serves as the fade step, and RemoveView detaches the view once the fade
	/// completes.
	/// </summary>
	private sealed class FadeOutRemover
	{
		public ObjectView view;

		internal void SetAlphaZero()
		{
			view.SetOpacityValue(0f);
		}

		internal void RemoveView(bool finished)
		{
			view.RemoveFromSuperview();
		}
	}

	private sealed class FishfoodContext
	{
		public ObjectView view;

		internal void ScaleAndLower()
		{
			view.ApplyUniformScale(1.2f);
			view.SetRotationDegrees(-135f);
		}

		/// <summary>
		/// When the tilt-and-grow animation completes, one flag is set to true and another to
		/// false.
		/// </summary>
		internal void SetBoolValues(bool finished)
		{
			view.Object.BoolValue(ResourceDecoder.ReadResourceString(27792), true);
			view.Object.BoolValue(ResourceDecoder.ReadResourceString(27808), false);
		}
	}

	private sealed class InteractionContext
	{
		public ObjectView view;

		internal void ResetOffset()
		{
			view.SetRotationDegrees(0f);
		}
	}

	private sealed class CdPlacementContext
	{
		public ObjectView labelView;
		public ObjectView source;

		internal void MoveLabelBelow()
		{
			// Centers the label horizontally under the source; a width of 60 gives (30, -20).
			labelView.SetLogicalPosition(new CCPoint(source.Object.Width / 2f, -20f));
		}

		internal void PlayStereo(bool finished)
		{
			Animations.Stereo(source);
		}
	}

	private sealed class PourContext
	{
		public CCPoint offset;
		public ObjectView view;

		/// <summary>
		/// The sign of offset.X picks the tilt direction: a positive X tilts to -40 degrees, while
		/// zero or negative tilts to +40.
		/// </summary>
		internal void ShakeView()
		{
			if (offset.X > 0f)
			{
				view.SetRotationDegrees(-40f);
			}
			else
			{
				view.SetRotationDegrees(40f);
			}
		}
	}

	private sealed class PourStopContext2
	{
		public ObjectView view;

		internal void ResetView()
		{
			view.SetRotationDegrees(0f);
		}
	}

	private sealed class PourLiquidContext
	{
		public ObjectView view;

		internal void LowerView()
		{
			view.SetRotationDegrees(-45f);
		}

		/// <summary>
		/// Chains a second eased animation, with the arguments 0.2 and 0.8, that returns rotation
		/// to 0 and clears the flag when it completes.
		/// </summary>
		internal void AnimateFade(bool finished)
		{
			SceneNode.RunAnimationCore(0.2, 0.8, Easing.EaseType.QuadInOut, new Action(ResetViewOffset), new Action<bool>(ClearBoolValue));
		}

		internal void ResetViewOffset()
		{
			view.SetRotationDegrees(0f);
		}

		internal void ClearBoolValue(bool finished)
		{
			view.Object.BoolValue(ResourceDecoder.ReadResourceString(28404), false);
		}
	}

	private sealed class DualViewAnimator
	{
		public ObjectView firstView;
		public ObjectView secondView;

		internal void LowerFirst()
		{
			firstView.SetRotationDegrees(-135f);
		}

		/// <summary>
		/// Uses the same chaining as PourLiquidContext for the first view; the second view is
		/// separately shrunk to half size at its center and destroyed on completion.
		/// </summary>
		internal void AnimateSequence(bool finished)
		{
			SceneNode.RunAnimationCore(0.2, 0.8, Easing.EaseType.QuadInOut, new Action(ResetFirst), new Action<bool>(ClearFlag));
		}

		internal void ResetFirst()
		{
			firstView.SetRotationDegrees(0f);
		}

		internal void ClearFlag(bool finished)
		{
			firstView.Object.BoolValue(ResourceDecoder.ReadResourceString(28404), false);
		}

		internal void ScaleSecond()
		{
			secondView.SetLogicalPosition(secondView.Object.Center);
			secondView.ApplyUniformScale(0.5f);
		}

		internal void DestroySecond(bool finished)
		{
			secondView.Destroy();
		}
	}

	private sealed class AlphaFullSetter
	{
		public ObjectView view;

		internal void SetAlphaFull()
		{
			view.SetOpacityValue(1f);
		}
	}

	private sealed class PourContext2
	{
		public ObjectView target;
		public bool isLeft;
		public ObjectView source;
		public ParticleEmitter emitter;
		public CCPoint point;
		public ObjectView waterTarget;

		internal void RotateTarget()
		{
			target.SetRotationDegrees(isLeft ? 45 : -45);
		}

		/// <summary>
		/// Nothing is emitted unless the source's flag is true. isLeft selects the mirrored or the
		/// bouncing particle type. When DeviceReport.ReturnOne() is 0, the emitter uses 5 particles
		/// and 0.05 instead of 40 and 1. After the emitter starts, Wateringcanpour is applied to
		/// the target and waterTarget.
		/// </summary>
		internal void PourWater(bool finished)
		{
			if (!source.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
			{
				return;
			}
			Type particleType = isLeft ? typeof(MirroredParticle) : typeof(BouncingParticle);
			int particleCount = DeviceReport.ReturnOne() == 0 ? 5 : 40;
			emitter.StartAtParticle(point, particleType, particleCount, DeviceReport.ReturnOne() == 0 ? 0.05f : 1f, null);
			emitter.Start();
			Interactions.Wateringcanpour(target, waterTarget);
		}
	}

	private sealed class StopPourContext
	{
		public ObjectView view;

		internal void ResetAction()
		{
			view.ResetTransform();
		}
	}
	}
}
