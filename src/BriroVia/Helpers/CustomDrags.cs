/*
 * Provides touch handlers that each take a TouchTracker and return a bool, and a shared
 * string-keyed DelegateCache of functions with the same signature. It also defines small private
 * classes that each hold an ObjectView, and sometimes a point, and reposition, flip, scale, fade
 * or destroy it. Dogbasket works only while the dragged object sits on a "Dog Basket Holder": it
 * raises the view on touch begin and snaps it into place on release. Pizza takes one slice from a
 * parent holder's "slices leftover" count and creates a copied object that the holder then holds.
 */
using System;
using System.Collections.Generic;

using CocosSharp;

using App.Input;
using App.Options;
using Resources;

namespace BriroVia
{
	internal partial class CustomDrags
	{
		#region dog basket

		/// <summary>
		/// Returns true only in the Began and Ended phases and only when a holder is found; every
		/// other phase returns false.
		/// </summary>
		public static bool Dogbasket(TouchTracker touch)
		{
            // When a ghost exists, it replaces the view, so every later step acts on the ghost.
            ObjectView ov = (ObjectView)touch.Target;
            if (ov.Ghost != null)
            {
                ov = ov.Ghost;
            }

            var holder = ov.Object.GetObjectOn("Dog Basket Holder");

            switch (touch.Phase())
            {
                case TouchPhase.TouchPhase.Began:

                    if (holder != null)
                    {
                        // clip to top immediately
                        var parent = ov.GetParentNode();
                        // The parent is read before this line because the view is detached here
                        // and then re-added to that same parent.
                        ov.RemoveFromSuperview();
                        parent.AddSubview(ov);
                        return true;
                    }

                    return false;

                case TouchPhase.TouchPhase.Ended:

                    if (holder == null)
                    {
                        return false;
                    }

                    {
                        // clip to top immediately
                        var parent = ov.GetParentNode();
                        ov.RemoveFromSuperview();
                        parent.AddSubview(ov);
                    }
                    // The object stops, then keeps its center Y but takes X from the view's
                    // logical position. For example, view X 300 and center (120, 500) give (300,
                    // 500), which PlaceAt and UpdatePosition then apply.
                    ov.Object.StopMoving();
                    ov.UpdateImage();
                    ov.Object.Center = new CCPoint(ov.GetLogicalPosition().X, ov.Object.Center.Y);
                    ov.Object.PlaceAt(ov.Object.Center);
                    ov.UpdatePosition();
                    ov.PlayDropSound();

                    return true;

                default:
                    return false;
            }

		}
		#endregion

        #region pizza


        /// <summary>
        /// Returns false for a moving object, a view without an ObjectView parent, or an object not
        /// held by "universal_viewport". Returns true when no slices remain, whatever the phase.
        /// Only a Began touch takes a slice, and that path still returns false.
        /// </summary>
        public static bool Pizza(TouchTracker touch)
		{
            var ov = (ObjectView)touch.Target;

            if (ov.Object.Moving)
            {
                return false;
            }

            var holder = ov.GetParentNode() as ObjectView;
            if (holder == null)
            {
                return false;
            }

            if (!ov.Object.Held_by.IsType("universal_viewport"))
            {
                return false;
            }

            // The stored value is a double, so the cast truncates it.
            int sliceCount = (int)holder.Object.Value("slices leftover");
            if (sliceCount == 0)
            {
                return true;
            }

            if (touch.Phase() != TouchPhase.TouchPhase.Began)
            {
                return false;
            }

            var sliceholder = (ObjectView)ov.GetParentNode();
            // With 3 slices left, the count becomes 2, stored as 2.0 and as state "2" before the
            // image refresh.
            sliceCount--;
            sliceholder.Object.ValueValue("slices leftover", (double)sliceCount);
            sliceholder.Object.State = sliceCount.ToString();
            sliceholder.UpdateImage();

            // The copy gets its own view, is added to both the room view and the level, and is
            // then held by the slice holder.
            var slice = ov.Object.Copy();
            var sliceView = new ObjectView(slice);

            sliceholder.RoomView.AddView(sliceView);
            sliceholder.RoomView.Level.AddObject(slice);

            sliceholder.Hold(sliceView, "yo");

            // Clearing the state and refreshing the image changes how the touched object is drawn.
            ov.Object.State = "";
            ov.UpdateImage();

            ov.RoomView.GetSound("that it", false);

            return false;
		}


        #endregion

        /// <summary>
        /// Because it is static, one dictionary is shared by every caller.
        /// </summary>
        public static Dictionary<string, Func<TouchTracker, bool>> DelegateCache = new Dictionary<string, Func<TouchTracker, bool>>();

        #region pumpkin

        private sealed class DragState
        {
            public ObjectView view;

            internal void ApplyFlip()
            {
                // Places the bottom edge at Y 820: a height of 100 gives center Y 770. The object
                // center is then copied from the view.
                view.SetLogicalPosition(new CCPoint(view.GetLogicalPosition().X, 820f - view.Object.Height / 2f));
                view.Object.Center = view.GetLogicalPosition();
                // A true flag mirrors the view horizontally; otherwise both scales are reset to 1.
                if (view.Object.Bool(ResourceDecoder.ReadResourceString(13320)))
                {
                    ((CCNode)view).ScaleX = -1f;
                }
                else
                {
                    ((CCNode)view).ScaleX = 1f;
                }
                ((CCNode)view).ScaleY = 1f;
                // After the placement above, depth equals the bottom edge, 820, which gives a
                // layer index of 164000.
                view.Object.Depth = view.Object.Center.Y + view.Object.Height / 2f;
                view.layoutController.SetLayerIndex((int)(200f * view.Object.Depth));
            }
        }

        #endregion

        #region pumpkins

        private sealed class DragContext
        {
            public ObjectView target;
            public CCPoint offset;

            internal void MoveAboveOffset()
            {
                // Subtracts 40 from the offset's Y when DeviceReport.AlwaysTrue() returns true,
                // and 70 otherwise.
                target.SetLogicalPosition(new CCPoint(offset.X, offset.Y - (DeviceReport.AlwaysTrue() ? 40 : 70)));
            }
        }

        #endregion

        private sealed class DestroyHandler
        {
            public ObjectView ownerView;
            public DHObject objectToDestroy;

            internal void FadeAndMarkDestroyed()
            {
                // Hides the view and flags its object destroyed. DestroyView ignores its bool and
                // calls Destroy.
                ownerView.SetOpacityValue(0f);
                objectToDestroy.Destroyed = true;
            }

            internal void DestroyView(bool finished)
            {
                ownerView.Destroy();
            }
        }

        private sealed class LabelOffsetter
        {
            public ObjectView labelView;
            public CCPoint basePoint;

            internal void OffsetLabelUp()
            {
                // Sets the label to basePoint with Y reduced by 30.
                labelView.SetLogicalPosition(new CCPoint(basePoint.X, basePoint.Y - 30f));
            }
        }

        private sealed class FadeOutHandler
        {
            public ObjectView fadeView;

            internal void FadeOut()
            {
                // Same two steps as DestroyHandler, but on the view's own object.
                fadeView.SetOpacityValue(0f);
                fadeView.Object.Destroyed = true;
            }

            internal void RemoveView(bool finished)
            {
                fadeView.Destroy();
            }
        }

        [Serializable]
        private sealed class DateValueComparer
        {
            public static Comparison<object> objectComparison;
            public static Comparison<DHObject> dhObjectComparison;
            public static readonly DateValueComparer Default = new DateValueComparer();

            /// <summary>
            /// Orders by the date stored under a resource-named key. When y has no date, the result
            /// is -1. Otherwise y's date is compared with x's, so later dates sort first; a missing
            /// x date makes the result 1.
            /// </summary>
            internal int CompareObjects(object x, object y)
            {
                var yDate = ((DHObject)y).ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetValue() as DateTime?;
                var xDate = ((DHObject)x).ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetValue() as DateTime?;
                if (!yDate.HasValue)
                {
                    return -1;
                }
                return yDate.Value.CompareTo((object)xDate);
            }

            /// <summary>
            /// When x has no date, the result is 1. Otherwise x's date is compared with y's, so
            /// earlier dates sort first.
            /// </summary>
            internal int CompareDHObjects(DHObject x, DHObject y)
            {
                var yDate = y.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetValue() as DateTime?;
                var xDate = x.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetValue() as DateTime?;
                if (!xDate.HasValue)
                {
                    return 1;
                }
                return xDate.Value.CompareTo((object)yDate);
            }
        }

		private sealed class DragContext2
		{
            public ObjectView scaleView;

            internal void ScaleUp()
            {
                // Scales the view uniformly to 1.2.
                scaleView.ApplyUniformScale(1.2f);
            }
        }

		private sealed class ObjectRemover
		{
            public ObjectView destroyView;

            internal void MarkDestroyed()
            {
                // Hides the view and flags its object destroyed; RemoveFromScene ignores its bool.
                destroyView.SetOpacityValue(0f);
                destroyView.Object.Destroyed = true;
            }

            internal void RemoveFromScene(bool finished)
            {
                destroyView.Destroy();
            }
        }

		private sealed class DragSession
		{
            public ObjectView dropView;

			internal void DropLabel()
			{
                // Subtracts 25 from Y when DeviceReport.AlwaysTrue() returns true, and 40
                // otherwise, keeping X.
                dropView.SetLogicalPosition(new CCPoint(dropView.GetLogicalPosition().X, dropView.GetLogicalPosition().Y - (DeviceReport.AlwaysTrue() ? 25 : 40)));
            }
		}

		private sealed class PointMover
		{
            public ObjectView pointView;
            public CCPoint targetPoint;

			// snap to hand.
			internal void MovePoint()
			{
				pointView.SetLogicalPosition(targetPoint);
            }
		}

		private sealed class PointPulser
		{
			public ObjectView pulseView;
            public CCPoint pulsePoint;

            internal void MoveAndPulse()
            {
                // Position is set first, then the 1.2 scale.
                pulseView.SetLogicalPosition(pulsePoint);
                pulseView.ApplyUniformScale(1.2f);
            }
        }

		private sealed class DragContext3
		{
            public ObjectView setterView;
            public CCPoint setterPoint;

            // snap to hand.
            internal void SetPosition()
            {
                setterView.SetLogicalPosition(setterPoint);
            }
		}

		private sealed class ShoppingDragContext
		{
            public ObjectView refreshView;

			internal void RefreshPosition()
			{
				// Copies the object's center back onto the view, then clears any transform such as
				// the scaling applied elsewhere.
				refreshView.SetLogicalPosition(refreshView.Object.Center);
				refreshView.ResetTransform();
			}
		}
    }
}
