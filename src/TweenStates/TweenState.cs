/*
 * Linearly interpolates a scene node's opacity value from its value at creation to the end value,
 * and both are readonly, so the tween cannot be retargeted.
 */
using CocosSharp;


namespace TweenStates
{
    internal class TweenState : CCFiniteTimeActionState
	{
		public TweenState(TweenActions.TweenAction action, CCNode target, float endValue)
			: base(action, target)
		{
			node = target as Scene.SceneNode;
			if (node == null)
				throw new System.InvalidOperationException(Resources.ResourceDecoder.ReadResourceString(9278));

			startValue = node.GetOpacityValue();
			this.endValue = endValue;
		}

		public override void Update(float time)
		{
			// Example: start 0, end 255 and time 0.2 give 51.
			node.SetOpacityValue(startValue + (endValue - startValue) * time);
		}

		private readonly float endValue;
		private readonly float startValue;
		private readonly Scene.SceneNode node;
	}
}
