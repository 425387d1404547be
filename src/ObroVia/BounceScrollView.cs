/*
 * A scroll view that puts every added child into one inner container and moves that container as
 * touches drag. TouchesMoved stores the latest delta as velocity and scrolls by it. TouchesEnded
 * schedules Decelerate, which decays that velocity each tick and keeps scrolling. ScrollBy shares
 * the velocity fields: drags past an edge are quartered, and after release it pulls the container
 * back toward the edge by a tenth of the overshoot per call.
 */
using System;
using BriroVia;
using CocosSharp;
using Input2;
using App.Input;
using Scene;

namespace ScrollingViews
{
	class BounceScrollView : SceneNode
	{
		 /// <summary>
		 /// Last per-event drag delta, reused after release as the per-tick glide.
		 /// </summary>
		 float velocityX;
		 float velocityY;

		 /// <summary>
		 /// While set, Decelerate still decays velocity but does not move the container.
		 /// </summary>
		 bool isTouching;

		 /// <summary>
		 /// Its rect size is the content size, separate from this view's frame.
		 /// </summary>
		 SceneNode container;

	    public CCSize ContentSize()
	    {
	        return container.GetDisplayRect().Size;
	    }


		public void SetContentSize(CCSize size)
		{
		    // Keeps the container's origin and replaces only its size.
		    container.SetDisplayRect(new CGRect
		    (
		        container.GetDisplayRect().origin.X, container.GetDisplayRect().origin.Y,
		        size.Width, size.Height
		    ));
		}

		public BounceScrollView() : this(new CGRect(0, 0, 0, 0))
		{
		}

		public BounceScrollView(CGRect frame) : base(frame)
		{
		    container = new SceneNode();

		    base.AddSubview(container);
		}

		/// <summary>
		/// Children go into the container so they move with scrolling.
		/// </summary>
		public override void AddSubview(SceneNode view)
		{
			container.AddSubview(view);
		}

		public CCRawList<SceneNode> Children()
		{
			return container.GetSubviewList();
		}

		public override void TouchesMoved(TouchEvent touchEvent)
		{
		    var tracker = touchEvent.GetTouch() as TouchTracker;

		    var dx = tracker.ConvertLocation(this).X - tracker.ConvertPreviousLocation(this).X;
		    var dy = tracker.ConvertLocation(this).Y - tracker.ConvertPreviousLocation(this).Y;

		    velocityX = dx;
		    velocityY = dy;

		    isTouching = true;

		    ScrollBy(dx, dy, true);
		}

		private void ScrollBy(float dx, float dy, bool dragging)
		{
			// ScrollView与parent界面相比，如果出现边界问题，处理方式如下
			if(container.GetDisplayRect().size.Width <= GetDisplayRect().size.Width)
			{
				dx = 0;
			}
			if(container.GetDisplayRect().size.Height <= GetDisplayRect().size.Height)
			{
				dy = 0;
			}

			if(container.GetDisplayRect().origin.X > 0)
			{
				if(dragging)
				{
					if(dx > 0)
					{
						dx /= 4;
					}
				}else{
					// Slow or inward motion snaps back: origin.X 40 gives dx -4. Faster outward
					// motion instead has its velocity halved each call.
					if(dx < 1)
					{
						velocityX = 0;
						dx = -container.GetDisplayRect().origin.X/10;
					}else{
						velocityX *= 0.5f;
					}
				}
			}

			if(container.GetDisplayRect().origin.Y > 0)
			{
				if(dragging)
				{
					if(dy > 0)
					{
						dy /= 4;
					}
				}else{
					if(dy < 1)
					{
						velocityY = 0;
						dy = -container.GetDisplayRect().origin.Y/10;
					}else{
						velocityY *= 0.5f;
					}
				}
			}

			// Far edge of larger content has moved inside the view.
			if(container.GetDisplayRect().size.Width > GetDisplayRect().size.Width &&
				container.GetDisplayRect().origin.X + container.GetDisplayRect().size.Width < GetDisplayRect().size.Width)
			{
				if(dragging)
				{
					if(dx < 0)
					{
						dx /= 4;
					}
				}else{
					if(dx > -1)
					{
						velocityX = 0;
						dx = -(container.GetDisplayRect().origin.X + container.GetDisplayRect().size.Width - GetDisplayRect().size.Width) / 10;
					}else{
						velocityX *= 0.5f;
					}
				}
			}

			if(container.GetDisplayRect().size.Height > GetDisplayRect().size.Height &&
				container.GetDisplayRect().origin.Y + container.GetDisplayRect().size.Height < GetDisplayRect().size.Height)
			{
				if(dragging)
				{
					if(dy < 0)
					{
						dy /= 4;
					}
				}else{
					if(dy > -1)
					{
						velocityY = 0;
						dy = -(container.GetDisplayRect().origin.Y + container.GetDisplayRect().size.Height - GetDisplayRect().size.Height) / 10;
					}else{
						velocityY *= 0.5f;
					}
				}
			}

		    // Positions are rounded, so deltas under half a unit may not move anything.
		    container.SetLogicalPosition(new CCPoint((float) Math.Round(container.GetLogicalPosition().X + dx),
		        (float) Math.Round(container.GetLogicalPosition().Y + dy)));


		}

	    public bool CanScroll(float dx, float dy)
		{
		    var start = container.GetLogicalPosition();
		    // The dragging path never changes velocity, so this trial move only alters position,
		    // which is restored.
		    ScrollBy(dx, dy, true);

		    var moved = !start.Equals(container.GetLogicalPosition());
		    container.SetLogicalPosition(start);

		    return moved;
		}

		public override void TouchesEnded(TouchEvent touchEvent)
		{
		    base.TouchesEnded(touchEvent);

		    base.Schedule(Decelerate);
		    isTouching = false;
		}

		private void Decelerate(float dt)
		{
			velocityX *= 0.96f;
			velocityY *= 0.96f;
			if (isTouching)
			{
				return;
			}
			// With zero velocity the edge pull-back still runs.
			ScrollBy(velocityX, velocityY, false);
		}

		public void ResetVelocity()
		{
			velocityX = velocityY = 0;
		}
	}
}
