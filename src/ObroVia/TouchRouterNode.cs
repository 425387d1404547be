/*
 * Routes touches between ordinary nodes and nested BounceScrollView scrollers. When a touch
 * begins, the node's subtree is hit-tested. If no scroller is involved, the touch goes straight to
 * the hit node. If a scroller is involved, delivery waits until 0.2 s pass or the finger moves
 * more than 15 points. The touch then goes either to the node under the start point or to a
 * scroller able to scroll along the movement's main axis. Four dictionaries keyed by CCTouch share
 * each touch's pending tracker, start point, chosen target and whether moves are forwarded.
 */
using System;
using System.Collections.Generic;
using App.Input;
using BoxingTypes;
using CocosSharp;
using Input2;
using BriroVia;
using Scene;
using ScrollingViews;

namespace TouchRouting
{
	class TouchRouterNode : SceneNode
	{
		Dictionary<CCTouch, TouchTracker> trackers;
		Dictionary<CCTouch, CCPoint> startPoints;
		Dictionary<CCTouch, SceneNode> targets;
		Dictionary<CCTouch, bool> forwardMoves;

		/// <summary>
		/// A touch counts as a drag once it has moved more than this distance, in points, along
		/// either axis.
		/// </summary>
		const float MoveThreshold = 15f;


		public TouchRouterNode () : this(new CGRect(0, 0, 0, 0))
		{
		}

		public TouchRouterNode (CGRect frame) : base(frame)
		{
			trackers = new Dictionary<CCTouch, TouchTracker>();
			startPoints = new Dictionary<CCTouch, CCPoint>();
			targets = new Dictionary<CCTouch, SceneNode>();
			forwardMoves = new Dictionary<CCTouch, bool>();
		}

		/// <summary>
		/// Any point inside the content rect hits the router itself, so the router receives the
		/// touch and does its own routing through CollectHits.
		/// </summary>
		public override SceneNode HitTest(CCPoint point)
		{
			SceneNode result = null;

			if (CGRect.ContainsPoint(GetContentRect(), point))
				result = this;

			return result;
		}

		/// <summary>
		/// This runs from the 0.2 s scheduled callback and forces delivery even when the finger has
		/// not passed the threshold.
		/// </summary>
		private void HandleDelayedPress(CCTouch touch)
		{
            ResolveTouchTarget(touch, true);
        }

        private void ResolveTouchTarget(CCTouch touch, bool force)
        {
            float dx;
            float dy;
            float threshold;
            TouchTracker tracker;
            SceneNode target;

            // A missing tracker means the touch was already delivered or never became pending.
            trackers.TryGetValue(touch, out tracker);

            if (tracker == null)
                return;

            // dy is start minus current, so its sign is flipped relative to dx.
            dx = touch.Location.X - tracker.StartLocation().X;
            dy = tracker.StartLocation().Y - touch.Location.Y;
            threshold = MoveThreshold;

            if (Math.Abs(dx) > threshold || Math.Abs(dy) > threshold)
            {
                // The smaller component is zeroed to lock to one axis. For example, dx = 20 and dy
                // = -5 becomes CanScroll(20, 0).
                if (Math.Abs(dx) < Math.Abs(dy))
                    dx = 0;

                if (Math.Abs(dy) < Math.Abs(dx))
                    dy = 0;

                List<SceneNode> hits = CollectHits(this, startPoints[touch]);

                if (hits.Count > 0 && !(hits[0] is BounceScrollView))
                {
                    targets[touch] = hits[0];
                }
                else
                {
                    // Scrollers are listed before their descendants, so after reversing, inner
                    // scrollers come before outer ones. The first one that accepts the movement
                    // wins, and a null target means nobody gets the touch.
                    hits.Reverse();

                    BounceScrollView scroller = null;

                    foreach (SceneNode node in hits)
                    {
                        if (scroller != null)
                            continue;

                        if (node is BounceScrollView)
                        {
                            scroller = (BounceScrollView)node;

                            if (!scroller.CanScroll(dx, dy))
                                scroller = null;
                        }
                    }

                    targets[touch] = scroller;
                }

                force = true;
            }

            // With neither enough movement nor a forced call, the touch stays pending.
            if (!force)
                return;

            target = targets[touch];

            if (target != null)
                target.TouchesBegan(new TouchEvent(new ValueBoxer[] { tracker }));

            // Removing the tracker keeps TouchesEnded from sending the begin a second time.
            // Setting forwardMoves sends later moves straight to the target.
            trackers.Remove(touch);
            forwardMoves[touch] = true;
        }

		public override void TouchesBegan(TouchEvent touchEvent)
		{
			DelayedPressState state;
			CCPoint location;
			SceneNode hit;
			List<SceneNode> hits;

            state = new DelayedPressState();
            state.router = this;
            state.touch = touchEvent.GetTouch() as TouchTracker;

            location = state.touch.ConvertLocation(this);
            // The base hit supplies the node that receives the touch, while CollectHits only
            // decides whether a scroller is involved.
            hit = base.HitTest(location);

			hits = CollectHits(this, location);

            if (hits.Count == 0)
                return;

            CCTouch touch = state.touch.Touch();

            if (hits[0] is BounceScrollView)
            {
                // When a scroller is involved, the base hit is recorded as the provisional target
                // and the delayed resolution is scheduled on it. If that hit is null or the router
                // itself, the touch is dropped.
                if (hit != null && hit != this)
                {
                    ((CCNode)hit).ScheduleOnce(state.OnPressDelay, 0.2f);

                    targets[touch] = hit;
                    forwardMoves[touch] = false;
                    trackers[touch] = state.touch;
                    startPoints[touch] = location;
                }
            }
            else
            {
                targets[touch] = hit;
                forwardMoves[touch] = true;
                trackers[touch] = state.touch;
                startPoints[touch] = location;

                hit.TouchesBegan(touchEvent);
            }

            // Every scroller under the touch has its velocity reset when a touch begins.
            foreach (SceneNode node in hits)
            {
                if (node is BounceScrollView)
                    ((BounceScrollView)node).ResetVelocity();
            }
		}

		public override void TouchesMoved(TouchEvent touchEvent)
		{
			TouchTracker tracker;
			SceneNode target;

            tracker = touchEvent.GetTouch() as TouchTracker;
            
			targets.TryGetValue(tracker.Touch(), out target);

            // When moves are not forwarded, the touch is still pending, so each move checks the
            // threshold through ResolveTouchTarget.
            if (target != null && forwardMoves[tracker.Touch()])
            {
				target.TouchesMoved(touchEvent);
				return;
			}

			ResolveTouchTarget(tracker.Touch(), false);
		}

		public override void TouchesEnded(TouchEvent touchEvent)
		{
			TouchTracker tracker = null;
			SceneNode target = null;
			TouchTracker pending = null;

			tracker = touchEvent.GetTouch() as TouchTracker;
			targets.TryGetValue(tracker.Touch(), out target);
			trackers.TryGetValue(tracker.Touch(), out pending);

			if (target == null)
				return;

			// A touch that ends while still pending, such as a quick tap inside a scroller, gets
			// its delayed begin first, so the target sees a begin before the end.
			if (pending != null)
				target.TouchesBegan(new TouchEvent(new ValueBoxer[] { pending }));

			trackers.Remove(tracker.Touch());
			targets.Remove(tracker.Touch());
			target.TouchesEnded(touchEvent);
		}

		private List<SceneNode> CollectHits(SceneNode node, CCPoint point)
		{
			List<SceneNode> hits = new List<SceneNode>();

			// Nodes that are touch-disabled, hidden or fully transparent contribute nothing, and
			// neither do their subtrees.
			if (!node.IsTouchEnabled() || node.IsHidden() || node.GetOpacityValue() == 0)
				return hits;

            // A scroller adds itself before its descendants. Children are visited from last to
            // first, with the point converted into each child's space. A non-scroller adds itself
            // only when nothing beneath it was hit, so the list holds scrollers on the path
            // followed by a leaf.
            if (node is BounceScrollView && CGRect.ContainsPoint(node.GetContentRect(), point))
				hits.Add(node);

			for (int index = node.GetSubviewList().Count; index > 0; index--)
			{
				hits.AddRange(CollectHits(node.GetSubviewList()[index - 1], node.ConvertPointBetween(point, node.GetSubviewList()[index - 1])));
			}

			if (hits.Count == 0 && CGRect.ContainsPoint(node.GetContentRect(), point))
				hits.Add(node);

			return hits;
		}

		/// <summary>
		/// Carries the router and tracker into the scheduled callback, which only receives the
		/// elapsed time.
		/// </summary>
		private sealed class DelayedPressState
		{
			public TouchRouterNode router;
			public TouchTracker touch;

			internal void OnPressDelay(float delta)
			{
				router.HandleDelayedPress(touch.Touch());
			}
		}
	}

}
