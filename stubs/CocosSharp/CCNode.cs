// Stand-in for CocosSharp 1.6's CCNode: the scene graph (children, z-order, visibility, opacity cascade), its affine transforms, actions, schedules and event listeners.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
    public class CCNode : IDisposable
    {
        static long globalOrderOfArrival;

        CCPoint position;
        internal CCPoint anchorPoint;
        CCSize contentSize;
        float scaleX = 1, scaleY = 1;
        float rotationX, rotationY;
        float skewX, skewY;
        bool ignoreAnchorPointForPosition;
        bool visible = true;
        int zOrder;
        long orderOfArrival;
        bool isReorderChildDirty;
        bool isOpacityCascaded;
        CCColor3B color = new CCColor3B(255, 255, 255);
        CCWindow window;

        readonly List<CCTimer> timers = new List<CCTimer>();
        readonly List<CCActionState> actions = new List<CCActionState>();
        internal readonly List<CCEventListener> EventListeners = new List<CCEventListener>();

        protected bool transformIsDirty = true;
        protected CCAffineTransform affineLocalTransform = CCAffineTransform.Identity;

        public CCNode()
        {
            RealOpacity = 255;
            DisplayedOpacity = 255;
        }

        public CCNode(CCSize contentSize) : this()
        {
            this.contentSize = contentSize;
        }

        // ---- tree ----

        public string Name { get; set; }

        public CCNode Parent { get; internal set; }

        /// <summary>Null until the first child is added.</summary>
        public CCRawList<CCNode> Children { get; protected set; }

        public int ChildrenCount
        {
            get { return Children == null ? 0 : Children.Count; }
        }

        /// <summary>True while the node is in the running scene of a window.</summary>
        internal bool IsRunning { get; private set; }

        public virtual CCWindow Window
        {
            get { return window ?? (Parent != null ? Parent.Window : null); }
            set { window = value; }
        }

        internal CCScene Scene
        {
            get
            {
                for (CCNode node = this; node != null; node = node.Parent)
                {
                    if (node is CCScene)
                        return (CCScene)node;
                }
                return null;
            }
        }

        internal CCApplication Application
        {
            get { return Window != null ? Window.Application : null; }
        }

        public void AddChild(CCNode child, int zOrder = 0)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (Children == null)
                Children = new CCRawList<CCNode>();
            child.zOrder = zOrder;
            child.orderOfArrival = ++globalOrderOfArrival;
            Children.Add(child);
            isReorderChildDirty = true;
            child.Parent = this;
            if (isOpacityCascaded)
                child.UpdateDisplayedOpacity(DisplayedOpacity);
            if (Scene != null)
                child.AddedToScene();
            if (IsRunning)
                child.OnEnter();
        }

        public virtual void RemoveChild(CCNode child, bool cleanup = true)
        {
            if (child == null || Children == null || !Children.Contains(child))
                return;
            if (child.IsRunning)
                child.OnExit();
            if (cleanup)
                child.Cleanup();
            child.Parent = null;
            Children.Remove(child);
        }

        public void RemoveFromParent(bool cleanup = true)
        {
            if (Parent != null)
                Parent.RemoveChild(this, cleanup);
        }

        public int ZOrder
        {
            get { return zOrder; }
            set
            {
                zOrder = value;
                if (Parent != null)
                {
                    orderOfArrival = ++globalOrderOfArrival;
                    Parent.isReorderChildDirty = true;
                }
            }
        }

        /// <summary>Orders the children by z-order, then by the order they arrived in.</summary>
        public void SortAllChildren()
        {
            if (!isReorderChildDirty || Children == null)
                return;
            CCNode[] sorted = new CCNode[Children.Count];
            Children.CopyTo(sorted, 0);
            Array.Sort(sorted, (a, b) => a.zOrder != b.zOrder ? a.zOrder.CompareTo(b.zOrder) : a.orderOfArrival.CompareTo(b.orderOfArrival));
            sorted.CopyTo(Children.Elements, 0);
            isReorderChildDirty = false;
        }

        /// <summary>Called when the node (or an ancestor) is attached under a scene.</summary>
        internal virtual void AddedToScene()
        {
            if (Children == null)
                return;
            foreach (CCNode child in Children.Elements.AsSpan(0, Children.Count).ToArray())
                child.AddedToScene();
        }

        internal void OnEnter()
        {
            IsRunning = true;
            CCApplication application = Application;
            if (application != null)
            {
                foreach (CCTimer timer in timers)
                    application.Scheduler.Add(timer);
                foreach (CCActionState state in actions)
                    application.ActionManager.Add(state);
            }
            if (Children != null)
            {
                foreach (CCNode child in Children.Elements.AsSpan(0, Children.Count).ToArray())
                    child.OnEnter();
            }
        }

        internal void OnExit()
        {
            IsRunning = false;
            CCApplication application = Application;
            if (application != null)
            {
                foreach (CCTimer timer in timers)
                    application.Scheduler.Remove(timer);
                foreach (CCActionState state in actions)
                    application.ActionManager.Remove(state);
            }
            if (Children != null)
            {
                foreach (CCNode child in Children.Elements.AsSpan(0, Children.Count).ToArray())
                    child.OnExit();
            }
        }

        /// <summary>Stops the actions and schedules of the node and its descendants.</summary>
        void Cleanup()
        {
            StopAllActions();
            UnscheduleAll();
            if (Children != null)
            {
                foreach (CCNode child in Children.Elements.AsSpan(0, Children.Count).ToArray())
                    child.Cleanup();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopAllActions();
                UnscheduleAll();
            }
        }

        // ---- visibility, colour and opacity ----

        public virtual bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        protected byte RealOpacity { get; set; }

        public byte DisplayedOpacity { get; protected set; }

        public virtual byte Opacity
        {
            get { return RealOpacity; }
            set
            {
                RealOpacity = value;
                UpdateCascadeOpacity();
            }
        }

        public virtual bool IsOpacityCascaded
        {
            get { return isOpacityCascaded; }
            set
            {
                if (isOpacityCascaded == value)
                    return;
                isOpacityCascaded = value;
                if (value)
                {
                    UpdateCascadeOpacity();
                }
                else
                {
                    DisplayedOpacity = RealOpacity;
                    if (Children != null)
                    {
                        foreach (CCNode child in Children.Elements.AsSpan(0, Children.Count).ToArray())
                            child.UpdateDisplayedOpacity(255);
                    }
                }
            }
        }

        void UpdateCascadeOpacity()
        {
            byte parentOpacity = 255;
            if (Parent != null && Parent.IsOpacityCascaded)
                parentOpacity = Parent.DisplayedOpacity;
            UpdateDisplayedOpacity(parentOpacity);
        }

        void UpdateDisplayedOpacity(byte parentOpacity)
        {
            DisplayedOpacity = (byte)(RealOpacity * parentOpacity / 255);
            UpdateColor();
            if (isOpacityCascaded && Children != null)
            {
                foreach (CCNode child in Children.Elements.AsSpan(0, Children.Count).ToArray())
                    child.UpdateDisplayedOpacity(DisplayedOpacity);
            }
        }

        public virtual CCColor3B Color
        {
            get { return color; }
            set
            {
                color = value;
                UpdateColor();
            }
        }

        /// <summary>Called whenever the displayed colour or opacity changes.</summary>
        public virtual void UpdateColor()
        {
        }

        // ---- geometry ----

        public virtual CCPoint Position
        {
            get { return position; }
            set
            {
                position = value;
                transformIsDirty = true;
            }
        }

        public virtual float PositionX
        {
            get { return position.X; }
        }

        public virtual CCPoint AnchorPoint
        {
            get { return anchorPoint; }
            set
            {
                anchorPoint = value;
                transformIsDirty = true;
            }
        }

        public virtual CCSize ContentSize
        {
            get { return contentSize; }
            set
            {
                contentSize = value;
                transformIsDirty = true;
            }
        }

        public virtual bool IgnoreAnchorPointForPosition
        {
            get { return ignoreAnchorPointForPosition; }
            set
            {
                ignoreAnchorPointForPosition = value;
                transformIsDirty = true;
            }
        }

        /// <summary>Sets RotationX and RotationY (degrees, clockwise).</summary>
        public virtual float Rotation
        {
            set
            {
                RotationX = value;
                RotationY = value;
            }
        }

        public virtual float RotationX
        {
            get { return rotationX; }
            set
            {
                rotationX = value;
                transformIsDirty = true;
            }
        }

        internal float RotationY
        {
            get { return rotationY; }
            set
            {
                rotationY = value;
                transformIsDirty = true;
            }
        }

        /// <summary>Sets ScaleX and ScaleY.</summary>
        public virtual float Scale
        {
            set
            {
                ScaleX = value;
                ScaleY = value;
            }
        }

        public virtual float ScaleX
        {
            get { return scaleX; }
            set
            {
                scaleX = value;
                transformIsDirty = true;
            }
        }

        public virtual float ScaleY
        {
            get { return scaleY; }
            set
            {
                scaleY = value;
                transformIsDirty = true;
            }
        }

        public virtual float SkewX
        {
            get { return skewX; }
            set
            {
                skewX = value;
                transformIsDirty = true;
            }
        }

        public virtual float SkewY
        {
            get { return skewY; }
            set
            {
                skewY = value;
                transformIsDirty = true;
            }
        }

        /// <summary>From the node's space to its parent's (as CocosSharp 1.6's UpdateTransform builds it).</summary>
        public virtual CCAffineTransform AffineLocalTransform
        {
            get
            {
                if (transformIsDirty)
                    UpdateTransform();
                return affineLocalTransform;
            }
        }

        /// <summary>From the node's space to world space (the scene's).</summary>
        internal CCAffineTransform AffineWorldTransform
        {
            get
            {
                CCAffineTransform local = AffineLocalTransform;
                if (Parent == null)
                    return local;
                CCAffineTransform parentWorld = Parent.AffineWorldTransform;
                CCAffineTransform world;
                CCAffineTransform.Concat(ref local, ref parentWorld, out world);
                return world;
            }
        }

        protected virtual void UpdateTransform()
        {
            CCPoint anchorInPoints = new CCPoint(anchorPoint.X * contentSize.Width, anchorPoint.Y * contentSize.Height);

            float x = position.X;
            float y = position.Y;
            if (ignoreAnchorPointForPosition)
            {
                x += anchorInPoints.X;
                y += anchorInPoints.Y;
            }

            float cx = 1, sx = 0, cy = 1, sy = 0;
            if (rotationX != 0 || rotationY != 0)
            {
                double radiansX = -rotationX * Math.PI / 180;
                double radiansY = -rotationY * Math.PI / 180;
                cx = (float)Math.Cos(radiansX);
                sx = (float)Math.Sin(radiansX);
                cy = (float)Math.Cos(radiansY);
                sy = (float)Math.Sin(radiansY);
            }

            bool needsSkewMatrix = skewX != 0 || skewY != 0;
            if (!needsSkewMatrix && !anchorInPoints.Equals(CCPoint.Zero))
            {
                x += cy * -anchorInPoints.X * scaleX + -sx * -anchorInPoints.Y * scaleY;
                y += sy * -anchorInPoints.X * scaleX + cx * -anchorInPoints.Y * scaleY;
            }

            affineLocalTransform = new CCAffineTransform(cy * scaleX, sy * scaleX, -sx * scaleY, cx * scaleY, x, y);

            if (needsSkewMatrix)
            {
                CCAffineTransform skewMatrix = new CCAffineTransform(1, (float)Math.Tan(skewY * Math.PI / 180), (float)Math.Tan(skewX * Math.PI / 180), 1, 0, 0);
                affineLocalTransform = CCAffineTransform.Concat(skewMatrix, affineLocalTransform);
                if (!anchorInPoints.Equals(CCPoint.Zero))
                    affineLocalTransform = CCAffineTransform.Translate(affineLocalTransform, -anchorInPoints.X, -anchorInPoints.Y);
            }

            transformIsDirty = false;
        }

        /// <summary>The node's rectangle (0, 0, ContentSize) in its parent's space.</summary>
        public CCRect BoundingBox
        {
            get
            {
                CCSize size = ContentSize;
                return AffineLocalTransform.Transform(new CCRect(0, 0, size.Width, size.Height));
            }
        }

        public CCPoint WorldToParentspace(CCPoint point)
        {
            CCPoint local = AffineWorldTransform.Inverse.Transform(point);
            CCPoint origin = BoundingBox.Origin;
            return new CCPoint(local.X + origin.X, local.Y + origin.Y);
        }

        // ---- visiting (no drawing: the overrides' side effects run as on the device) ----

        public void Visit()
        {
            CCAffineTransform identity = CCAffineTransform.Identity;
            Visit(ref identity);
        }

        public virtual void Visit(ref CCAffineTransform parentWorldTransform)
        {
            if (!Visible)
                return;
            CCAffineTransform local = AffineLocalTransform;
            CCAffineTransform world;
            CCAffineTransform.Concat(ref local, ref parentWorldTransform, out world);
            SortAllChildren();
            VisitRenderer(ref world);
            CCRenderTexture.Draw(this);
            if (Children == null)
                return;
            // nothing a visit calls adds or removes children, so the list is read in place (as the game's PlayLayer.Visit does)
            CCNode[] elements = Children.Elements;
            int count = Children.Count;
            for (int i = 0; i < count; i++)
            {
                CCNode child = elements[i];
                if (child.Visible)
                    child.Visit(ref world);
            }
        }

        protected virtual void VisitRenderer(ref CCAffineTransform worldTransform)
        {
        }

        // ---- actions ----

        /// <summary>Starts the action now; it is stepped while the node is in the running scene.</summary>
        public CCActionState RunAction(CCAction action)
        {
            CCActionState state = action.StartAction(this);
            actions.Add(state);
            if (IsRunning && Application != null)
                Application.ActionManager.Add(state);
            return state;
        }

        public void StopAction(CCActionState actionState)
        {
            if (actionState == null || !actions.Remove(actionState))
                return;
            if (Application != null)
                Application.ActionManager.Remove(actionState);
            actionState.Stop();
        }

        public void StopAllActions()
        {
            foreach (CCActionState state in actions.ToArray())
                StopAction(state);
        }

        /// <summary>How many actions run on this node (started and not yet finished or stopped).</summary>
        public int NumberOfRunningActions
        {
            get { return actions.Count; }
        }

        internal void ActionFinished(CCActionState state)
        {
            StopAction(state);
        }

        // ---- schedules (ticked while the node is in the running scene) ----

        public void Schedule(Action<float> selector)
        {
            Schedule(selector, 0, CCTimer.RepeatForever, 0);
        }

        public void Schedule(Action<float> selector, float interval)
        {
            Schedule(selector, interval, CCTimer.RepeatForever, 0);
        }

        public void ScheduleOnce(Action<float> selector, float delay)
        {
            Schedule(selector, 0, 0, delay);
        }

        void Schedule(Action<float> selector, float interval, uint repeat, float delay)
        {
            foreach (CCTimer scheduled in timers)
            {
                if (scheduled.Selector.Equals(selector))
                {
                    // already scheduled: only the interval changes
                    scheduled.Interval = interval;
                    return;
                }
            }
            CCTimer timer = new CCTimer(this, selector, interval, repeat, delay);
            timers.Add(timer);
            if (IsRunning && Application != null)
                Application.Scheduler.Add(timer);
        }

        public void Unschedule(Action<float> selector)
        {
            foreach (CCTimer timer in timers.ToArray())
            {
                if (timer.Selector.Equals(selector))
                    RemoveTimer(timer);
            }
        }

        public void UnscheduleAll()
        {
            foreach (CCTimer timer in timers.ToArray())
                RemoveTimer(timer);
        }

        void RemoveTimer(CCTimer timer)
        {
            timers.Remove(timer);
            timer.Removed = true;
            if (Application != null)
                Application.Scheduler.Remove(timer);
        }

        internal void TimerFinished(CCTimer timer)
        {
            timers.Remove(timer);
        }

        // ---- events ----

        public void AddEventListener(CCEventListener listener, CCNode node = null)
        {
            (node ?? this).EventListeners.Add(listener);
        }
    }

    /// <summary>A node that takes the scene's visible bounds as its size once it is added under a scene.</summary>
    public class CCLayer : CCNode
    {
        public CCLayer()
        {
            IgnoreAnchorPointForPosition = true;
            AnchorPoint = new CCPoint(0.5f, 0.5f);
        }

        internal override void AddedToScene()
        {
            ContentSize = Scene.VisibleBoundsWorldspace.Size;
            base.AddedToScene();
        }
    }
}
