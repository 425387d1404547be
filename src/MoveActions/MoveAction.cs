/*
 * Moves a scene node to a fixed point over a duration. StartAction records the node's current
 * position and passes the end point to a MoveState, which does the per-frame interpolation. The
 * recorded start is the point Reverse heads back to.
 */
using System.Numerics;
using GraphicsVector2 = Microsoft.Xna.Framework.Vector2;
using GraphicsVector3 = Microsoft.Xna.Framework.Vector3;


namespace MoveActions
{
    internal class MoveAction : CocosSharp.CCFiniteTimeAction
	{
		protected override CocosSharp.CCActionState StartAction(CocosSharp.CCNode target)
		{
			// The cast to Scene.SceneNode throws InvalidCastException for any other node type.
			StartPosition = ((CocosSharp.CCNode)(Scene.SceneNode)target).Position;
			return new MoveStates.MoveState(this, target, EndPosition);
		}

		public MoveAction(float d, CocosSharp.CCPoint p)
			: base(d)
		{
			EndPosition = p;
		}

		/// <summary>
		/// Example: a 1-second move extended by 0.5 lasts 1.5 seconds, and states already created
		/// keep the end point they copied.
		/// </summary>
		public void ExtendTo(float d, CocosSharp.CCPoint p)
		{
			Duration = Duration + d;
			EndPosition = p;
		}

		public override CocosSharp.CCFiniteTimeAction Reverse()
		{
			return new MoveAction(base.Duration, StartPosition);
		}

		protected CocosSharp.CCPoint EndPosition;
		protected CocosSharp.CCPoint StartPosition;
	}
}
