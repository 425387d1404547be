// Stand-in for CocosSharp 1.6's actions and their states: finite-time actions, eases, sequence, repeat, repeat-forever, rotations.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
    /// <summary>What to do to a node; RunAction turns it into a state that holds the progress.</summary>
    public abstract class CCAction
    {
        protected internal abstract CCActionState StartAction(CCNode target);
    }

    public abstract class CCActionState
    {
        internal bool Stopped;
        internal bool Stepping;

        protected CCActionState(CCAction action, CCNode target)
        {
            Target = target;
        }

        public CCNode Target { get; protected set; }

        public virtual bool IsDone
        {
            get { return true; }
        }

        /// <summary>Applies the progress (0 to 1).</summary>
        public virtual void Update(float time)
        {
        }

        /// <summary>One frame of dt seconds.</summary>
        internal virtual void Step(float dt)
        {
        }

        internal virtual void Stop()
        {
            Stopped = true;
        }
    }

    public abstract class CCFiniteTimeAction : CCAction
    {
        float duration;

        protected CCFiniteTimeAction() : this(0)
        {
        }

        protected CCFiniteTimeAction(float duration)
        {
            Duration = duration;
        }

        /// <summary>Seconds; 0 is kept as float.Epsilon so that the action still reaches its end on the second frame.</summary>
        public virtual float Duration
        {
            get { return duration; }
            set { duration = value == 0 ? float.Epsilon : value; }
        }

        public abstract CCFiniteTimeAction Reverse();

        protected internal override CCActionState StartAction(CCNode target)
        {
            return new CCFiniteTimeActionState(this, target);
        }
    }

    public class CCFiniteTimeActionState : CCActionState
    {
        bool firstTick = true;
        float duration;

        public CCFiniteTimeActionState(CCFiniteTimeAction action, CCNode target) : base(action, target)
        {
            Duration = action.Duration;
            Elapsed = 0;
        }

        public virtual float Duration
        {
            get { return duration; }
            set { duration = value == 0 ? float.Epsilon : value; }
        }

        public float Elapsed { get; private set; }

        /// <summary>Its time has run, or it was stopped (an ease stops its inner action's state, which it never steps, with its own).</summary>
        public override bool IsDone
        {
            get { return Elapsed >= Duration || Stopped; }
        }

        /// <summary>The first step does not advance time: it applies Update(0).</summary>
        internal override void Step(float dt)
        {
            if (firstTick)
            {
                firstTick = false;
                Elapsed = 0;
            }
            else
            {
                Elapsed += dt;
            }
            Update(Math.Max(0f, Math.Min(1f, Elapsed / Math.Max(Duration, float.Epsilon))));
        }
    }

    // ---- eases: the inner action starts with the ease and gets the eased progress ----

    public abstract class CCActionEase : CCFiniteTimeAction
    {
        internal readonly CCFiniteTimeAction InnerAction;

        protected CCActionEase(CCFiniteTimeAction action) : base(action.Duration)
        {
            InnerAction = action;
        }

        internal abstract float Ease(float time);

        protected internal override CCActionState StartAction(CCNode target)
        {
            return new CCActionEaseState(this, target);
        }
    }

    internal class CCActionEaseState : CCFiniteTimeActionState
    {
        readonly CCActionEase ease;
        readonly CCActionState inner;

        internal CCActionEaseState(CCActionEase action, CCNode target) : base(action, target)
        {
            ease = action;
            inner = action.InnerAction.StartAction(target);
        }

        public override void Update(float time)
        {
            inner.Update(ease.Ease(time));
        }

        internal override void Stop()
        {
            inner.Stop();
            base.Stop();
        }
    }

    public abstract class CCEaseRateAction : CCActionEase
    {
        protected readonly float Rate;

        protected CCEaseRateAction(CCFiniteTimeAction action, float rate) : base(action)
        {
            Rate = rate;
        }
    }

    public class CCEaseIn : CCEaseRateAction
    {
        public CCEaseIn(CCFiniteTimeAction action, float rate) : base(action, rate)
        {
        }

        internal override float Ease(float time)
        {
            return (float)Math.Pow(time, Rate);
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCEaseIn(InnerAction.Reverse(), 1 / Rate);
        }
    }

    public class CCEaseOut : CCEaseRateAction
    {
        public CCEaseOut(CCFiniteTimeAction action, float rate) : base(action, rate)
        {
        }

        internal override float Ease(float time)
        {
            return (float)Math.Pow(time, 1 / Rate);
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCEaseOut(InnerAction.Reverse(), 1 / Rate);
        }
    }

    public class CCEaseInOut : CCEaseRateAction
    {
        public CCEaseInOut(CCFiniteTimeAction action, float rate) : base(action, rate)
        {
        }

        internal override float Ease(float time)
        {
            time *= 2;
            if (time < 1)
                return 0.5f * (float)Math.Pow(time, Rate);
            return 1 - 0.5f * (float)Math.Pow(2 - time, Rate);
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCEaseInOut(InnerAction.Reverse(), Rate);
        }
    }

    public class CCEaseSineInOut : CCActionEase
    {
        public CCEaseSineInOut(CCFiniteTimeAction action) : base(action)
        {
        }

        internal override float Ease(float time)
        {
            return -0.5f * ((float)Math.Cos(Math.PI * time) - 1);
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCEaseSineInOut(InnerAction.Reverse());
        }
    }

    // ---- sequence: the second action starts when the first has ended ----

    public class CCSequence : CCFiniteTimeAction
    {
        internal readonly CCFiniteTimeAction First;
        internal readonly CCFiniteTimeAction Second;

        public CCSequence(CCFiniteTimeAction action1, CCFiniteTimeAction action2) : base(action1.Duration + action2.Duration)
        {
            First = action1;
            Second = action2;
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCSequence(Second.Reverse(), First.Reverse());
        }

        protected internal override CCActionState StartAction(CCNode target)
        {
            return new CCSequenceState(this, target);
        }
    }

    internal class CCSequenceState : CCFiniteTimeActionState
    {
        readonly CCFiniteTimeAction[] actions;
        readonly CCActionState[] states = new CCActionState[2];
        readonly float split;
        int last = -1;

        internal CCSequenceState(CCSequence action, CCNode target) : base(action, target)
        {
            actions = new[] { action.First, action.Second };
            split = action.First.Duration / Duration;
        }

        public override void Update(float time)
        {
            int found;
            float innerTime;
            if (time < split)
            {
                found = 0;
                innerTime = split != 0 ? time / split : 1;
            }
            else
            {
                found = 1;
                innerTime = split == 1 ? 1 : (time - split) / (1 - split);
            }

            if (found == 1)
            {
                if (last == -1)
                {
                    // the first action was skipped over: run it to its end
                    states[0] = actions[0].StartAction(Target);
                    states[0].Update(1);
                    states[0].Stop();
                }
                else if (last == 0)
                {
                    states[0].Update(1);
                    states[0].Stop();
                }
            }

            if (found != last)
                states[found] = actions[found].StartAction(Target);
            states[found].Update(innerTime);
            last = found;
        }

        internal override void Stop()
        {
            if (last >= 0)
                states[last].Stop();
            base.Stop();
        }
    }

    // ---- repeats ----

    public class CCRepeat : CCFiniteTimeAction
    {
        internal readonly CCFiniteTimeAction InnerAction;
        internal readonly uint Times;

        public CCRepeat(CCFiniteTimeAction action, uint times) : base(action.Duration * times)
        {
            InnerAction = action;
            Times = times;
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCRepeat(InnerAction.Reverse(), Times);
        }

        protected internal override CCActionState StartAction(CCNode target)
        {
            return new CCRepeatState(this, target);
        }
    }

    internal class CCRepeatState : CCFiniteTimeActionState
    {
        readonly CCRepeat repeat;
        CCActionState inner;
        int index;

        internal CCRepeatState(CCRepeat action, CCNode target) : base(action, target)
        {
            repeat = action;
            inner = action.InnerAction.StartAction(target);
        }

        public override void Update(float time)
        {
            if (repeat.Times == 0)
                return;
            float scaled = time * repeat.Times;
            int current = (int)Math.Min(Math.Floor(scaled), repeat.Times - 1);
            while (index < current)
            {
                // this round is over: finish it and start the next one
                inner.Update(1);
                inner.Stop();
                inner = repeat.InnerAction.StartAction(Target);
                index++;
            }
            inner.Update(Math.Min(1f, scaled - current));
        }

        internal override void Stop()
        {
            inner.Stop();
            base.Stop();
        }
    }

    public class CCRepeatForever : CCFiniteTimeAction
    {
        internal readonly CCFiniteTimeAction InnerAction;

        public CCRepeatForever(CCFiniteTimeAction action) : base(action.Duration)
        {
            InnerAction = action;
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCRepeatForever(InnerAction.Reverse());
        }

        protected internal override CCActionState StartAction(CCNode target)
        {
            return new CCRepeatForeverState(this, target);
        }
    }

    internal class CCRepeatForeverState : CCFiniteTimeActionState
    {
        readonly CCRepeatForever repeat;
        CCFiniteTimeActionState inner;

        internal CCRepeatForeverState(CCRepeatForever action, CCNode target) : base(action, target)
        {
            repeat = action;
            inner = (CCFiniteTimeActionState)action.InnerAction.StartAction(target);
        }

        public override bool IsDone
        {
            get { return false; }
        }

        internal override void Step(float dt)
        {
            inner.Step(dt);
            if (inner.IsDone)
            {
                // start the next round with the time left over
                float overrun = inner.Elapsed - inner.Duration;
                inner.Stop();
                inner = (CCFiniteTimeActionState)repeat.InnerAction.StartAction(Target);
                inner.Step(0);
                inner.Step(overrun);
            }
        }

        internal override void Stop()
        {
            inner.Stop();
            base.Stop();
        }
    }

    // ---- rotations (degrees, clockwise as CocosSharp counts them) ----

    public class CCRotateTo : CCFiniteTimeAction
    {
        internal readonly float Angle;

        public CCRotateTo(float duration, float deltaAngle) : base(duration)
        {
            Angle = deltaAngle;
        }

        public override CCFiniteTimeAction Reverse()
        {
            throw new NotImplementedException();
        }

        protected internal override CCActionState StartAction(CCNode target)
        {
            return new CCRotateToState(this, target);
        }
    }

    internal class CCRotateToState : CCFiniteTimeActionState
    {
        readonly float startX, startY, diffX, diffY;

        internal CCRotateToState(CCRotateTo action, CCNode target) : base(action, target)
        {
            startX = Start(target.RotationX);
            startY = Start(target.RotationY);
            diffX = Shortest(action.Angle - startX);
            diffY = Shortest(action.Angle - startY);
        }

        static float Start(float angle)
        {
            return angle > 0 ? angle % 360f : angle % -360f;
        }

        static float Shortest(float diff)
        {
            if (diff > 180)
                diff -= 360;
            if (diff < -180)
                diff += 360;
            return diff;
        }

        public override void Update(float time)
        {
            Target.RotationX = startX + diffX * time;
            Target.RotationY = startY + diffY * time;
        }
    }

    public class CCRotateBy : CCFiniteTimeAction
    {
        internal readonly float Angle;

        public CCRotateBy(float duration, float deltaAngle) : base(duration)
        {
            Angle = deltaAngle;
        }

        public override CCFiniteTimeAction Reverse()
        {
            return new CCRotateBy(Duration, -Angle);
        }

        protected internal override CCActionState StartAction(CCNode target)
        {
            return new CCRotateByState(this, target);
        }
    }

    internal class CCRotateByState : CCFiniteTimeActionState
    {
        readonly float startX, startY, angle;

        internal CCRotateByState(CCRotateBy action, CCNode target) : base(action, target)
        {
            startX = target.RotationX;
            startY = target.RotationY;
            angle = action.Angle;
        }

        public override void Update(float time)
        {
            Target.RotationX = startX + angle * time;
            Target.RotationY = startY + angle * time;
        }
    }

    /// <summary>Steps the action states of the running nodes once a frame.</summary>
    internal class CCActionManager
    {
        readonly List<CCActionState> states = new List<CCActionState>();

        internal void Add(CCActionState state)
        {
            state.Stepping = true;
            states.Add(state);
        }

        internal void Remove(CCActionState state)
        {
            state.Stepping = false;
            states.Remove(state);
        }

        internal void Update(float dt)
        {
            foreach (CCActionState state in states.ToArray())
            {
                if (state.Stopped || !state.Stepping)
                    continue;
                state.Step(dt);
                if (state.IsDone && !state.Stopped)
                    state.Target.ActionFinished(state);
            }
        }
    }
}
