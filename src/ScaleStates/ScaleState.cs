/*
 * Interpolates a node's X and Y scale from their values at start to the action's end factors.
 * Unlike the other states, it accepts any CCNode and registers as ScaleTo only on a SceneNode.
 * Retarget changes the end factors mid-run but keeps the original start.
 */
using CocosSharp;


namespace ScaleStates
{
    internal class ScaleState : CCFiniteTimeActionState
	{
		public ScaleState(ScaleActions.ScaleAction action, CCNode target)
			: base(action, target)
		{
			StartScaleX = target.ScaleX;
			if (target is Scene.SceneNode)
				((Scene.SceneNode)target).ScaleTo = this;

			StartScaleY = target.ScaleY;
			EndScaleX = action.GetScaleX();
			EndScaleY = action.GetScaleY();
			DeltaScaleX = EndScaleX - StartScaleX;
			DeltaScaleY = EndScaleY - StartScaleY;
		}

		public override void Update(float time)
		{
			if (Target != null) {
				// Example: start 1, end 3 and time 0.5 give 2.
				Target.ScaleX = StartScaleX + DeltaScaleX * time;
				Target.ScaleY = StartScaleY + DeltaScaleY * time;
			}
		}

		public void Retarget(float duration, float endScaleX, float endScaleY)
		{
			if (Target == null) {
				return;
			}
			// Lengthens only when the remaining time is shorter than the new duration, and then by
			// the whole duration: Duration 1, Elapsed 0.8 and duration 0.5 give 1.5.
			if ((Duration - Elapsed) < duration) {
				Duration = Duration + duration;
			}
			EndScaleX = endScaleX;
			EndScaleY = endScaleY;
			DeltaScaleX = EndScaleX - StartScaleX;
			DeltaScaleY = EndScaleY - StartScaleY;
		}

		protected float DeltaScaleX;
		protected float DeltaScaleY;

		protected float EndScaleX;
		protected float EndScaleY;

		protected float StartScaleX;
		protected float StartScaleY;
	}
}
