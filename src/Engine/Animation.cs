/*
 * Keeps one shared player that queues named animations for object views and, on each Update, runs
 * them through reflected methods of Animations. Update records the clock times, derives a
 * frame-scaled step through ComputeFrameDelta, and adjusts master volume and brightness. It then
 * walks a snapshot of the queue, removing views that have no room and invoking each resolved
 * animation. The step is cached in frameDelta until the next Update clears it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Actions;
using App.Options;
using Game.Levels;
using BriroVia;
using Resources;
using Utilities;

namespace AnimationPlayback
{
    internal class AnimationPlayer
    {
        /// <summary>
        /// Length of one frame at 60 frames per second; Update divides the elapsed seconds by it,
        /// so 0.05 s gives a step of 3.
        /// </summary>
        const double OneFrame = 1.0 / 60;

        public bool IsActive;

        /// <summary>
        /// Cached step in seconds; zero means it is not computed yet, so ComputeFrameDelta works it
        /// out again.
        /// </summary>
        double frameDelta;

        protected static AnimationPlayer SharedInstance;

        protected List<Tuple<ObjectView, string>> PendingAnimations;
        /// <summary>
        /// Stores null for names with no matching method too, so a failed lookup is not repeated.
        /// </summary>
        static Dictionary<string, Action<ObjectView>> cache = new Dictionary<string, Action<ObjectView>>();

		private DateTime lastUpdateTime;
		private DateTime previousUpdateTime;

        public static AnimationPlayer Instance
        {
            get
            {
                if (SharedInstance == null)
                    SharedInstance = new AnimationPlayer();
                return SharedInstance;
            }
        }

        public DateTime GetLastUpdateTime()
        {
            return lastUpdateTime;
        }

        public void SetLastUpdateTime(DateTime time)
        {
            lastUpdateTime = time;
        }

        public DateTime GetPreviousUpdateTime()
        {
            return previousUpdateTime;
        }

        public void SetPreviousUpdateTime(DateTime time)
        {
            previousUpdateTime = time;
        }

        private AnimationPlayer()
        {
            Stop();
            PendingAnimations = new List<Tuple<ObjectView, string>>();
        }

        /// <summary>
        /// One step in seconds.
        /// </summary>
        public static double ComputeFrameDelta()
        {
            var a = Instance;
            if (a.frameDelta != 0)
                return a.frameDelta;

            var now = a.GetLastUpdateTime();
            var dt = now.Subtract(a.GetPreviousUpdateTime());

            // Update puts the older time in lastUpdateTime and the newer one in
            // previousUpdateTime, so the difference is negative and negating it gives the elapsed
            // seconds.
            double result = -(dt.TotalMilliseconds / 1000);

            // Caps the step at 0.06 s, so after a 200 ms stall the step is 0.06 and Update's dt
            // becomes 3.6.
            if (result > 0.06)
            {
                result = 0.06;
                a.SetLastUpdateTime(DateTime.UtcNow.AddMilliseconds(-60));
            }

            a.frameDelta = result;
            return result;
        }

        public void Enqueue(ObjectView obj, string action)
        {
            // Drops entries for any view of the same underlying Object, so the new action replaces
            // older ones instead of stacking.
            RemoveAnimationExcept(obj);
            // Capitalizes the first letter to match method names; an empty action throws from
            // Substring.
            PendingAnimations.Add(new Tuple<ObjectView, string>(obj, action.Substring(0, 1).ToUpper() + action.Substring(1)));
        }

        public void OnPlaybackEvent(ObjectView obj, SpriteConfig config)
        {
        }

        public void RemoveAnimationExcept(ObjectView obj)
        {
            // Iterates over a copy because entries are removed from the list inside the loop.
            var items = PendingAnimations.ToArray();
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item.Item1.Object == obj.Object)
                    PendingAnimations.Remove(item);
            }
        }

        public void RemoveView(ObjectView obj)
        {
            var items = PendingAnimations.ToArray();
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                // Matches the view reference itself, unlike RemoveAnimationExcept, which matches
                // the wrapped Object.
                if (item.Item1 == obj)
                    PendingAnimations.Remove(item);
            }
        }

        public void RemoveViewTree(ObjectView obj)
        {
            RemoveView(obj);
            foreach (var child in obj.GetSubviewList())
            {
                if (child is ObjectView)
                    RemoveViewTree((ObjectView)child);
            }
        }

        public static Action<ObjectView> ResolveAnimation(string name)
        {
            Action<ObjectView> act;
            if (!cache.TryGetValue(name, out act))
            {
                // Looks for a public method that takes one ObjectView; the cache key stays the
                // name as given.
                var method = typeof(Animations).GetMethod(name.Substring(0, 1).ToUpper() + name.Substring(1), new Type[] { typeof(ObjectView) });
                if (method != null)
                {
                    act = (Action<ObjectView>)Delegate.CreateDelegate(typeof(Action<ObjectView>), method);
                }
                cache[name] = act;
            }
            return act;
        }

		public void Play()
		{
			IsActive = true;
		}

		public void Stop()
		{
			IsActive = false;
		}

        public void Update()
        {
			if (IsActive)
				return;

			// Moves the previous timestamp into lastUpdateTime, stamps the current time, then
			// clears frameDelta so the step is recomputed from these two times.
			var previous = GetPreviousUpdateTime();
			SetLastUpdateTime(new DateTime(previous.Ticks));
			SetPreviousUpdateTime(DateTime.UtcNow);
			frameDelta = 0;

            var dt = (float)(ComputeFrameDelta() / OneFrame);
            PlayLayer room = null;

            float volume = DeviceReport.GetMasterVolume();
            // Volume moves by 0.01 on each update, down to 0 in debug mode and up to 1 otherwise,
            // whatever dt is.
            if (DeviceReport.GetIsDebugMode())
            {
                volume -= 0.01f;
                if (volume < 0)
                    volume = 0;
            }
            else
            {
                volume += 0.01f;
                if (volume > 1)
                    volume = 1;
            }
            DeviceReport.SetMasterVolume(volume);

            float brightness = DeviceReport.GetBrightness();
            // Brightness changes scale with dt, and the result is clamped to the range 0 to 5.
            if (DeviceReport.GetIsOnline())
                brightness += 0.001f * dt;
            else
                brightness -= DeviceReport.GetIsFullscreen() ? 0.01f * dt : DeviceReport.GetIsDebugMode() ? 0.001f * dt : brightness < 1 ? 0.001f * dt : 0;

            if (brightness < 0)
                brightness = 0;
            else if (brightness > 5)
                brightness = 5;
            DeviceReport.SetBrightness(brightness);

            var items = PendingAnimations.ToArray();
            for (int i = 0; i < items.Length; i++)
            {
                var it = items[i];
                var view = it.Item1;
                var layer = view.RoomView;
                if (layer == null)
                {
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(9580) + view.Object.Name);
                    RemoveView(view);
                    continue;
                }

                // room is set for each view that has a room, before the pause check, so after the
                // loop it holds the last one.
                room = layer;
                if (!room.IsPaused)
                    continue;

				var action = ResolveAnimation(it.Item2);
                // An animation that throws does not stop the remaining entries.
                try
                {
                    if (action != null)
                        action(view);
				}
				catch (Exception)
				{
				}
            }

            // Physics and interactions step once per update for that last room, not once per view.
            if (room != null && room.IsPaused)
            {
                room.StepPhysics();
                room.ProcessInteractions();
            }
		}

        public void ClearPending()
        {
            PendingAnimations.Clear();
        }
    }
}
