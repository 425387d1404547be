/*
 * Interpolates a scene node's rotation angle and skew-Y angle toward end values over the action's
 * time. The X pair reads and writes the rotation angle, not a skew. Targets that are not a
 * SceneNode throw InvalidOperationException.
 */
using System;
using Microsoft.Xna.Framework;

using CocosSharp;


namespace SkewStates
{
    internal class SkewState : CCFiniteTimeActionState
	{
		public SkewState(SkewActions.SkewAction action, CCNode target, float endSkewX, float endSkewY)
			: base(action, target)
		{
			node = target as Scene.SceneNode;
			if (node == null) {
				throw new System.InvalidOperationException(Resources.ResourceDecoder.ReadResourceString(9278));
			}

			StartSkewX = node.GetRotationAngle();
			StartSkewY = node.GetSkewYAngle();
			EndSkewX = endSkewX;
			EndSkewY = endSkewY;
		}

		public override void Update(float time)
		{
			// Example: start 0, end 90 and time 0.5 set 45.
			node.SetRotationAngle (StartSkewX + (EndSkewX - StartSkewX) * time);
			node.SetSkewYAngle (StartSkewY + (EndSkewY - StartSkewY) * time);
		}

		private readonly Scene.SceneNode node;
		protected float EndSkewX;
		protected float EndSkewY;
		protected float StartSkewX;
		protected float StartSkewY;
	}
}
