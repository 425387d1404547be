using PageGallery;
using Resources;
using Scene;

namespace BriroVia
{
	// The animation helpers that Interactions files create and no part declares.
	internal partial class Interactions
	{
		// A bag that is full goes into the hands of the person holding it (Fs_put_in_bag).
		private sealed class BagCallbackState
		{
			public BagHolder Dragged;
			public ObjectView TargetView;

			internal void Execute(bool finished)
			{
				ObjectView bag = Dragged.label;
				if (bag.RoomView == null || TargetView.RoomView == null)
				{
					return;
				}
				bag.SetTouchEnabled(true);
				bag.SetLogicalPosition(bag.RoomView.ConvertPointTo(bag.GetLogicalPosition(), bag.GetParentNode()));
				TargetView.Drop(bag);
				PageGalleryView.Current.TrackObject(TargetView.Object);
				PageGalleryView.Current.MarkLayoutPending();
				bag.Object.PlaceAtMinz(bag.GetLogicalPosition(), TargetView.Object.Depth);
				SceneNode.RunAnimation(0.1, Dragged.ResetLabel);
				bag.RoomView.GetSound(ResourceDecoder.ReadResourceString(34072), false);
			}
		}

		// An empty bag goes back into its dispenser and is gone (Fs_put_bag_back).
		private sealed class BagReturnState
		{
			public ObjectView View;
			public ObjectView Source;

			internal void Run()
			{
				View.SetLogicalPosition(Source.GetLogicalPosition());
				View.SetOpacityValue(0f);
			}

			internal void DestroyView(bool finished)
			{
				View.Destroy();
			}
		}

		// A person over a bed lies down at its own size (Hospital_bed_hover; the _stop restores the drag size 1.1).
		private sealed class BedHoverState
		{
			public ObjectView View;

			internal void Run()
			{
				View.ApplyUniformScale(1f);
			}
		}

		// The same for Hospital_room_bed_hover.
		private sealed class FadeAnimation
		{
			public ObjectView View;

			internal void Run()
			{
				View.ApplyUniformScale(1f);
			}
		}

		// A cake put back in its basket bounces before it is destroyed (Mall_return_cake).
		private sealed class BounceAnimation
		{
			public ObjectView View;

			internal void Run()
			{
				View.ApplyUniformScale(1.2f);
			}
		}

		// A piece of sushi that is already on the plate shrinks away (Return_sushi).
		private sealed class ShrinkAnimation
		{
			public ObjectView View;

			internal void Run()
			{
				View.ApplyUniformScale(0.1f);
			}

			internal void DestroyView(bool finished)
			{
				View.Destroy();
			}
		}

		// Chopsticks slide back into their box (Chopstick_return).
		private sealed class ChopstickReturnContext
		{
			public ObjectView View;
			public ObjectView Source;

			internal void Run()
			{
				View.SetLogicalPosition(View.GetParentNode().ConvertPointTo(Source.GetLogicalPosition(), Source.GetParentNode()));
			}

			internal void Finish(bool finished)
			{
				View.Object.Center = View.GetLogicalPosition();
			}
		}
	}
}
