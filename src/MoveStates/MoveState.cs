/*
 * Linearly interpolates a scene node's position between a start and an end point as the action
 * runs. The constructor rejects targets that are not a SceneNode and registers itself as the
 * node's PositionTo, so the node can reach the running move. The setters and ApplyDelta let the
 * endpoints change while it runs.
 */
using CocosSharp;


namespace MoveStates
{
    internal class MoveState : CCFiniteTimeActionState
	{
		public MoveState(MoveActions.MoveAction action, CCNode target, CocosSharp.CCPoint endPosition)
			: base(action, target)
		{
			node = target as Scene.SceneNode;
			if (node == null)
				throw new System.InvalidOperationException (Resources.ResourceDecoder.ReadResourceString(9278));

			startPosition = node.Position;
			this.endPosition = endPosition;
			if (target is Scene.SceneNode)
				((Scene.SceneNode)target).PositionTo = this;
		}

		public CCPoint GetEndPosition ()
		{
			return endPosition;
		}

		public void SetStartPosition (CCPoint p)
		{
			startPosition = p;
		}

		public void SetEndPosition (CCPoint p)
		{
			endPosition = p;
		}

		/// <summary>
		/// Replaces the start point with the result of other.ConvertPointTo toward this node's
		/// scene parent, leaving the end point unchanged.
		/// </summary>
		public void ApplyDelta (Scene.SceneNode other)
		{
			startPosition = other.ConvertPointTo (startPosition, node.GetSceneParent());
		}

		public override void Update(float time)
		{
			// Example: start (0,0), end (100,40) and time 0.25 give (25,10), with time running
			// from 0 at the start to 1 at the finish.
			node.Position = new CCPoint(startPosition.X + (endPosition.X - startPosition.X) * time, startPosition.Y + (endPosition.Y - startPosition.Y) * time);
			node.MarkNeedsRefresh ();
		}

		private CCPoint endPosition;
		private CCPoint startPosition;
		private readonly Scene.SceneNode node;
	}
}
