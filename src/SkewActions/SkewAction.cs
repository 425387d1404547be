/*
 * Describes a timed change of a scene node's rotation angle (X) and skew-Y angle (Y) to absolute
 * end values, despite the delta parameter names. StartAction records the node's current angles for
 * Reverse and hands the end values to a SkewState. A target that is not a SceneNode fails the
 * cast.
 */
using Microsoft.Xna.Framework;

using CocosSharp;


namespace SkewActions
{
    internal class SkewAction : CCFiniteTimeAction
	{
		public SkewAction(float duration, float deltaAngleX, float deltaAngleY)
			: base(duration)
		{
			EndSkewX = deltaAngleX;
			EndSkewY = deltaAngleY;
		}

		protected override CCActionState StartAction(CCNode target)
		{
			StartSkewX = ((Scene.SceneNode)target).GetRotationAngle ();
			StartSkewY = ((Scene.SceneNode)target).GetSkewYAngle ();
			return new SkewStates.SkewState(this, target, EndSkewX, EndSkewY);
		}

		public override CCFiniteTimeAction Reverse()
		{
			return new SkewAction(base.Duration, StartSkewX, StartSkewY);
		}

		protected float EndSkewX;
		protected float StartSkewX;

		protected float EndSkewY;
		protected float StartSkewY;
	}
}
