/*
 * Defines a timed action whose state adds nothing beyond the base behaviour.
 */
using CocosSharp;


namespace ResetActions
{
    internal class ResetAction : CCFiniteTimeAction
	{
		public ResetAction()
			: base()
		{
		}

		public ResetAction(float duration)
			: base(duration)
		{
		}

		protected override CCActionState StartAction(CCNode target)
		{
			return new ResetStates.ResetState(this, target);
		}

		public override CCFiniteTimeAction Reverse()
		{
			// Uses the parameterless constructor, so the reverse does not keep this action's
			// duration.
			return new ResetAction();
		}
	}
}
