/*
 * Defers work by one scheduler tick: Update unschedules itself, then either reports completion
 * immediately when no action was given or passes delay, easing and callbacks to
 * SceneNode.RunAnimationCore.
 */
using System;
using CocosSharp;
using Scene;
using Easing;


namespace Game.DelayedActions
{
	class DelayedAction : ICCUpdatable
	{
		private Action<bool> onFinish;
		private Action action;
		private EaseType easeType;
		private float delay;

		public void Update(float dt)
		{
			SceneNode.GameApp.Scheduler.Unschedule(this);
			if (action == null) {
				onFinish.Invoke (true);
				return;
			}
			SceneNode.RunAnimationCore (delay, 0d, easeType, action, onFinish);
		}

		public DelayedAction (float a_delay, EaseType a_easeType, Action a_action, Action<bool> a_onFinish)
		{
			delay = a_delay;
			easeType = a_easeType;
			action = a_action;
			onFinish = a_onFinish;
		}
	}
}
