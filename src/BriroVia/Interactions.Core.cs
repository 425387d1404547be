namespace BriroVia
{
	// The animation helpers that Interactions files create and no part declares.
	internal partial class Interactions
	{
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

		// A person over a bed lies down at its own size (Hospital_bed_hover, Hospital_room_bed_hover; their _stop restores the drag size 1.1).
		private sealed class BedHoverState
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
