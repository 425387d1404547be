/*
 * Handles an ObjectView's hit testing, its display rect for fixed-side objects, overlap tests
 * against other views, the interaction it is taking part in, teardown, and the collection of
 * subviews that can take part in interactions. IntersectsWith relies on HitTestPoint for its
 * pixel-level check. InteractingWithInteraction keeps the current subject and action, and
 * registers or unregisters the view with its room's active list. Dispose releases subviews,
 * sounds, the physics body and the ghost link.
 */
using System.Reflection;
using Actions;
using CocosSharp;
using ExtensionMethods;
using Game.Levels;
using Resources;
using Scene;

namespace BriroVia
{
	internal partial class ObjectView : SceneNode
	{
		/// <summary>
		/// The checks run in order, and the first that fails returns null. For particle emitters
		/// the point is also checked against transparency at its integer-truncated coordinates.
		/// </summary>
		public SceneNode HitTestPointVisible(CCPoint point)
		{
			if (IsHidden())
			{
				return null;
			}
			if (!CGRect.ContainsPoint(GetContentRect(), point))
			{
				return null;
			}
			if (Object.BoolValue("skipHitTest"))
			{
				return null;
			}
			if (Object.BoolValue("ParticleEmitter"))
			{
				if (IsTransparentAtXAndY((int)point.X, (int)point.Y))
				{
					return null;
				}
			}
			return this;
		}

		/// <summary>
		/// Left-fixed example: Rect 100..300 (width 200), zero FixedSideWidth so the 60 fallback is
		/// used, location.X 150. The edge becomes 180, which stays within 160..300. The display
		/// rect then spans 100..180, giving width 80.
		/// </summary>
		public void SetFixedSideFrame(CCPoint location)
		{
			float num = (float)Object.NumberValue("FixedSideWidth");
			if (num == 0f)
			{
				num = 60f;
			}
			if (Object.StringValue("fixedSide").IsEqualToString("left"))
			{
				float num4 = location.X + 30f;
				if (num4 > CGRect.GetMaxX(Object.Rect))
				{
					num4 = CGRect.GetMaxX(Object.Rect);
				}
				if (num4 < CGRect.GetMinX(Object.Rect) + num)
				{
					num4 = CGRect.GetMinX(Object.Rect) + num;
				}
				SetDisplayRect(CGRect.Make(CGRect.GetMinX(Object.Rect), CGRect.GetMinY(GetDisplayRect()), Object.Width - (CGRect.GetMaxX(Object.Rect) - num4), Object.Height));
			}
			else
			{
				// Right-fixed mirror: the left edge sits 30 left of the touch and is clamped
				// between MinX and MaxX minus the side width, so at least that width stays
				// visible.
				float num2 = location.X - 30f;
				if (num2 < CGRect.GetMinX(Object.Rect))
				{
					num2 = CGRect.GetMinX(Object.Rect);
				}
				if (num2 > CGRect.GetMaxX(Object.Rect) - num)
				{
					num2 = CGRect.GetMaxX(Object.Rect) - num;
				}
				SetDisplayRect(CGRect.Make(num2, CGRect.GetMinY(GetDisplayRect()), Object.Width - (num2 - CGRect.GetMinX(Object.Rect)), Object.Height));
			}
		}

		/// <summary>
		/// Returns false on a null view, a missing room or a missing scene parent. Both display
		/// rects are compared in room coordinates. A pixel check is made only when either view is a
		/// particle emitter, neither has the resource-named flag, and both have a current image.
		/// </summary>
		public bool IntersectsWith(ObjectView other)
		{
			if (other == null)
			{
				return false;
			}
			ObjectView objectView = this;
			ObjectView objectView2 = other;
			// After this step objectView is the larger area; on a tie this view counts as the
			// larger.
			if (CGRect.GetWidth(objectView.GetContentRect()) * CGRect.GetHeight(objectView.GetContentRect()) < CGRect.GetWidth(objectView2.GetContentRect()) * CGRect.GetHeight(objectView2.GetContentRect()))
			{
				objectView = other;
				objectView2 = this;
			}
			PlayLayer roomView = objectView2.RoomView;
			if (roomView == null)
			{
				return false;
			}
			if (objectView2.GetSceneParent() == null || objectView.GetSceneParent() == null)
			{
				return false;
			}
			CGRect cGRect = objectView2.GetSceneParent().ConvertRectBetween(objectView2.GetDisplayRect(), roomView);
			CGRect intersectingRect = objectView.GetSceneParent().ConvertRectBetween(objectView.GetDisplayRect(), roomView);
			if (!objectView.Object.BoolValue("ParticleEmitter") && !objectView2.Object.BoolValue("ParticleEmitter"))
			{
				return CGRect.IntersectsRect(cGRect, intersectingRect);
			}
			if (objectView.Object.BoolValue(ResourceDecoder.ReadResourceString(41290)) || objectView2.Object.BoolValue(ResourceDecoder.ReadResourceString(41290)))
			{
				return CGRect.IntersectsRect(cGRect, intersectingRect);
			}
			if (objectView.CurrentImage == null || objectView2.CurrentImage == null)
			{
				return CGRect.IntersectsRect(cGRect, intersectingRect);
			}
			if (!CGRect.IntersectsRect(cGRect, intersectingRect))
			{
				return false;
			}
			// The smaller view's rect is moved into the larger view's space. Its corners, edge
			// midpoints and centre, nine points in all, are hit-tested, and any hit counts as
			// overlap.
			cGRect = roomView.ConvertRectBetween(cGRect, objectView);
			CCPoint[] points = new CCPoint[]
			{
				new CCPoint(CGRect.GetMinX(cGRect), CGRect.GetMinY(cGRect)),
				new CCPoint(CGRect.GetMidX(cGRect), CGRect.GetMidY(cGRect)),
				new CCPoint(CGRect.GetMinX(cGRect), CGRect.GetMaxY(cGRect)),
				new CCPoint(CGRect.GetMaxX(cGRect), CGRect.GetMinY(cGRect)),
				new CCPoint(CGRect.GetMaxX(cGRect), CGRect.GetMaxY(cGRect)),
				new CCPoint(CGRect.GetMidX(cGRect), CGRect.GetMinY(cGRect)),
				new CCPoint(CGRect.GetMidX(cGRect), CGRect.GetMaxY(cGRect)),
				new CCPoint(CGRect.GetMinX(cGRect), CGRect.GetMidY(cGRect)),
				new CCPoint(CGRect.GetMaxX(cGRect), CGRect.GetMidY(cGRect))
			};
			foreach (CCPoint id in points)
			{
				if (objectView.HitTestPoint(id) != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When the subject changes during an action, the old action's stop handler is looked up by
		/// name, so identifier "push" calls Interactions.Push_stop(this) if it exists. The view is
		/// registered again only for a frozen action.
		/// </summary>
		public void InteractingWithInteraction(ObjectView subject, SpriteConfig action)
		{
			if (subject != _interactingWith && InteractingWithAction != null)
			{
				RoomView?.UnregisterActiveView(this);
				var actionName = InteractingWithAction.GetIdentifier() + "_stop";
				var methodInfo = typeof(Interactions).GetMethod(actionName.Substring(0, 1).ToUpper() + actionName.Substring(1));
				if (methodInfo != null)
				{
					methodInfo.Invoke(null, new ObjectView[] { this });
				}
			}
			InteractingWithAction = action;
			_interactingWith = subject;
			if (action == null || !action.GetIsFrozen())
			{
				return;
			}
			RoomView?.RegisterActiveView(this);
		}

		/// <summary>
		/// The finalizer path only calls the base. The disposing path freezes particle emitters
		/// before disposing them and clears the body's UserData before the world destroys it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			if (!disposing)
			{
				base.Dispose(disposing);
				return;
			}
			foreach (SceneNode c in GetSubviewList())
			{
				if (c is ParticleEmitter)
				{
					(c as ParticleEmitter)?.Freeze();
				}
				c.Dispose();
			}
			sound?.Dispose();
			if (B2Body != null)
			{
				B2Body.UserData = null;
				B2Body.World.DestroyBody(B2Body);
			}
			if (finishingSound != null)
			{
				finishingSound.Dispose();
			}
			BackgroundSound?.StopClip();
			BackgroundSound?.ReleaseClip();
			if (Ghost != null)
			{
				Ghost.GhostOf = null;
			}
			TransparencyData = null;
			sound = null;
			finishingSound = null;
			BackgroundSound = null;
			UnscheduleAll();
			base.Dispose(disposing);
			disposed = true;
		}

		~ObjectView()
		{
			Dispose(false);
		}

		/// <summary>
		/// Descendants come before their parent child in the list. Hidden, interaction-disabled or
		/// ghosted children are skipped together with their subtrees.
		/// </summary>
		public CCRawList<ObjectView> GetSubViewsForInteractions()
		{
			var list = new CCRawList<ObjectView>(false);
			if (Object.Hidden)
			{
				return list;
			}
			if (Object.BoolValue("dontInteractWithSubViews"))
			{
				return list;
			}
			foreach (SceneNode item in GetSubviewList())
			{
				if (item is ObjectView && !item.IsHidden() && !((ObjectView)item).InteractionsDisabled && ((ObjectView)item).Ghost == null)
				{
					if (!Object.BoolValue("dontInteractWithSubViews"))
					{
						list.AddRange(((ObjectView)item).GetSubViewsForInteractions());
					}
					list.Add((ObjectView)item);
				}
			}
			return list;
		}
	}
}
