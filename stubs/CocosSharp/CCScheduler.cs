// Stand-in for CocosSharp 1.6's scheduler (CCScheduler, ICCUpdatable): timed callbacks ticked once a frame.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
    public interface ICCUpdatable
    {
        void Update(float dt);
    }

    /// <summary>One scheduled callback: every `interval` seconds after `delay`, `repeat + 1` times (or forever).</summary>
    internal class CCTimer
    {
        internal const uint RepeatForever = uint.MaxValue - 1;

        internal readonly object Target;
        internal readonly Action<float> Selector;
        internal float Interval;
        internal bool Removed;

        readonly bool runForever;
        readonly uint repeat;
        bool useDelay;
        readonly float delay;
        float elapsed;
        uint timesExecuted;

        internal CCTimer(object target, Action<float> selector, float interval, uint repeat, float delay)
        {
            Target = target;
            Selector = selector;
            Interval = interval;
            this.repeat = repeat;
            runForever = repeat == RepeatForever;
            this.delay = delay;
            useDelay = delay > 0;
        }

        /// <summary>Advances the timer; returns true once it has fired its last time.</summary>
        internal bool Tick(float dt)
        {
            elapsed += dt;
            if (useDelay)
            {
                if (elapsed < delay)
                    return false;
                float passed = elapsed;
                elapsed -= delay;
                useDelay = false;
                timesExecuted++;
                Selector(passed);
            }
            else
            {
                if (elapsed < Interval)
                    return false;
                float passed = elapsed;
                elapsed = 0;
                timesExecuted++;
                Selector(passed);
            }
            return !runForever && timesExecuted > repeat;
        }
    }

    public class CCScheduler
    {
        readonly List<CCTimer> timers = new List<CCTimer>();

        internal CCScheduler()
        {
        }

        /// <summary>Schedules a callback; the game always passes paused false, and the stand-in has no paused timers.</summary>
        public void Schedule(Action<float> selector, ICCUpdatable target, float interval, uint repeat, float delay, bool paused)
        {
            Add(new CCTimer(target, selector, interval, repeat, delay));
        }

        /// <summary>Removes every callback scheduled for the target (safe from inside a callback).</summary>
        public void Unschedule(ICCUpdatable target)
        {
            foreach (CCTimer timer in timers.ToArray())
            {
                if (timer.Target == target)
                    Remove(timer);
            }
        }

        internal void Add(CCTimer timer)
        {
            timer.Removed = false;
            timers.Add(timer);
        }

        internal void Remove(CCTimer timer)
        {
            timer.Removed = true;
            timers.Remove(timer);
        }

        /// <summary>Ticks the timers present when the frame starts, in the order they were scheduled.</summary>
        internal void Update(float dt)
        {
            foreach (CCTimer timer in timers.ToArray())
            {
                if (timer.Removed)
                    continue;
                if (timer.Tick(dt) && !timer.Removed)
                {
                    Remove(timer);
                    if (timer.Target is CCNode)
                        ((CCNode)timer.Target).TimerFinished(timer);
                }
            }
        }
    }
}
