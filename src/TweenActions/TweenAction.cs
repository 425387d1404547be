/*
 * Tweens a scene node's opacity value to a target over a duration, recording the starting opacity
 * in StartAction so Reverse can tween back to it.
 */
using Microsoft.Xna.Framework;


using CocosSharp;


namespace TweenActions
{
    internal class TweenAction : CCFiniteTimeAction
	{
		public TweenAction(float fadeInDuration, float opacity)
			: base(fadeInDuration)
		{
			this.toOpacity = opacity;
		}

		protected override CCActionState StartAction(CCNode target)
		{
			// The cast throws InvalidCastException unless the target is a Scene.SceneNode.
			StartValue = ((Scene.SceneNode)target).GetOpacityValue();
			return new TweenStates.TweenState(this, target, toOpacity);
		}


		public override CCFiniteTimeAction Reverse()
		{
			return new TweenAction(Duration, StartValue);
		}

		protected float toOpacity;
		protected float StartValue;
	}
}
