/*
 * Handles each touch-move while an object view is being dragged. It picks the view to move, which
 * is the touched view or its ghost, and updates its fetcher-hover state. It then chooses one
 * movement mode: a named custom drag, a fixed-side frame, a swing, a swing inside a swinging
 * holder, or a free drag by the touch delta. A free drag can be clamped, pushes linked, held and
 * child objects along, and hands its velocity to intersecting views of one role. Only paths that
 * do not return early end with an image refresh.
 */
namespace GameOverlays
{
	using App.Input;
	using App.Options;
	using CocosSharp;
	using DictionaryTypes;
	using Easing;
	using Engine;
	using Input2;
	using PageGallery;
	using BriroVia;
	using Resources;
	using Scene;
	using System;

	internal partial class DragController
	{
		public void OnTouchMoved(TouchEvent touchEvent)
		{
			DragContext context = new DragContext();
			TouchTracker tracker = touchEvent.GetTracker() as TouchTracker;
			bool targetForFetcher = false;
			if (!(tracker.Target is ObjectView))
			{
				return;
			}
			targetForFetcher = ((ObjectView)tracker.Target).ForFetcher;
			new PlistDictionary();
			ObjectActions.GetInstance();
			context.ObjectView = (ObjectView)tracker.Target;
			if (!context.ObjectView.Object.Movable)
			{
				return;
			}
			if (context.ObjectView.GhostOf != null)
			{
				return;
			}
			if (context.ObjectView.Ghost != null)
			{
				context.ObjectView = context.ObjectView.Ghost;
			}
			ObjectView view = context.ObjectView;

			// Fetcher hover tracking runs only for a local touch on a view not already for the
			// fetcher, whose object is of type 5042, or of type 10766 with something on 10790, and
			// whose flag 11234 is unset.
			if (view.MPCisLocalTouch && !view.ForFetcher
				&& (view.Object.IsType(ResourceDecoder.ReadResourceString(5042))
					|| (view.Object.IsType(ResourceDecoder.ReadResourceString(10766)) && view.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != null))
				&& !view.Object.BoolValue(ResourceDecoder.ReadResourceString(11234)))
			{
				bool wasOverFetcher = view.Object.OverFetcher;
				// Assuming Make takes origin then size, a default zoom of 568 gives fetcherTop
				// 100, so the zone spans x 570 to 1024 and y -100 to 250.
				float fetcherTop = (768f - DeviceReport.GetDefaultZoom()) / 2f;
				if (CGRect.ContainsPoint(CGRect.Make(570f, fetcherTop - 200f, 454f, 350f), PageGalleryView.Current.ConvertPointTo(view.GetLogicalPosition(), view.GetSceneParent())))
				{
					view.Object.OverFetcher = true;
					// Opacity drops to half only on entry, while leaving resets it to full on
					// every move outside the zone.
					if (!wasOverFetcher)
					{
						view.SetOpacityValue(0.5f);
					}
					if (view.Object.IsType(ResourceDecoder.ReadResourceString(5042)))
					{
						view.Object.StringValue(ResourceDecoder.ReadResourceString(10754), (string)null);
					}
				}
				else
				{
					view.SetOpacityValue(1f);
					view.Object.OverFetcher = false;
				}
				// Layout and tracking are triggered only when the hover state flips, not on every
				// move inside or outside the zone.
				if (wasOverFetcher != view.Object.OverFetcher)
				{
					Controller.MarkLayoutPending();
					Controller.TrackObject(view.Object);
				}
			}

			string customDrag = view.Object.StringValue(ResourceDecoder.ReadResourceString(10754));
			// The custom drag is used only if its name is non-empty, the target is not for the
			// fetcher and DoDrag reports success; otherwise control falls through to the normal
			// modes below.
			if (customDrag != null && !customDrag.Equals("") && !targetForFetcher && CustomDrags.DoDrag(customDrag, tracker))
			{
				bool interacted = view.DoInteractions(true);
				foreach (ObjectView subView in view.GetSubViewsForInteractions())
				{
					interacted |= subView.DoInteractions(true);
				}
				if (interacted)
				{
					Controller.MarkLayoutPending();
				}
				view.Object.StoreMovingPosition(view.RoomView.ConvertPointTo(view.GetLogicalPosition(), view.GetSceneParent()));
				return;
			}

			if (view.Object.Movable)
			{
				if (view.Object.StringValue(ResourceDecoder.ReadResourceString(11060)) != null)
				{
					CCPoint sidePoint = tracker.ConvertLocation(view.GetSceneParent());
					view.SetFixedSideFrame(sidePoint);
					// The touch point, in the parent's space, is stored so it persists on the
					// object.
					view.Object.NumberValue(ResourceDecoder.ReadResourceString(11190), (double)sidePoint.X);
					view.Object.NumberValue(ResourceDecoder.ReadResourceString(11212), (double)sidePoint.Y);
				}
				else if (view.Object.BoolValue(ResourceDecoder.ReadResourceString(10940)))
				{
					// A swinging object with something on 10790 does not move at all, and the
					// image is not refreshed.
					if (view.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != null)
					{
						return;
					}
					view.SwingToPoint(tracker.ConvertLocation(view.RoomView));
				}
				else if (view.Object.IsHeld && view.Object.held_by.BoolValue(ResourceDecoder.ReadResourceString(10940)))
				{
					DragFrame frame = new DragFrame();
					frame.Clearer = context;
					ObjectView holder = (ObjectView)frame.Clearer.ObjectView.GetSceneParent();
					holder.SwingToPoint(tracker.ConvertLocation(frame.Clearer.ObjectView.RoomView));
					bool flipped = view.Object.BoolValue(ResourceDecoder.ReadResourceString(10736));
					// The object snaps into the holder's 10790 rect when the touch is inside that
					// rect, or when it is already flipped and the holder's value 11002 is at least
					// 0.02 in magnitude.
					if ((flipped && !(Math.Abs(holder.Object.NumberValue(ResourceDecoder.ReadResourceString(11002))) < 0.02))
						|| CGRect.ContainsPoint(holder.Object.GetRectFor(ResourceDecoder.ReadResourceString(10790)).GetRect(), tracker.ConvertLocation(holder)))
					{
						// The snapped pose is the rect's centre with the holder's angle 11038
						// tilted by -0.2 radians.
						frame.AngleRadians = (float)holder.Object.NumberValue(ResourceDecoder.ReadResourceString(11038)) - 0.2f;
						frame.Position = new CCPoint(CGRect.GetMidX(holder.Object.GetRectFor(ResourceDecoder.ReadResourceString(10790)).GetRect()), CGRect.GetMidY(holder.Object.GetRectFor(ResourceDecoder.ReadResourceString(10790)).GetRect()));
						view.Object.BoolValue(ResourceDecoder.ReadResourceString(10736), true);
						if (!(view.GetDisplayRect().size.Height > 200f))
						{
							view.layoutController.SetLayerIndex(402000);
						}
						else
						{
							view.layoutController.SetLayerIndex(1);
						}
					}
					else
					{
						frame.Position = tracker.ConvertLocation(view.GetSceneParent());
						frame.AngleRadians = (float)(-holder.Object.NumberValue(ResourceDecoder.ReadResourceString(10988)));
						view.Object.BoolValue(ResourceDecoder.ReadResourceString(10736), false);
						view.layoutController.SetLayerIndex(400200);
					}

					// When flag 11268 is set, only the position follows, and only if the flip
					// state is unchanged, so rotation is left to the running animation.
					if (view.Object.BoolValue(ResourceDecoder.ReadResourceString(11268)))
					{
						if (view.Object.BoolValue(ResourceDecoder.ReadResourceString(10736)) == flipped)
						{
							view.SetLogicalPosition(frame.Position);
						}
					}
					else if (view.Object.BoolValue(ResourceDecoder.ReadResourceString(10736)) == flipped)
					{
						// Radians become degrees, so 1.0 rad gives about 57.3.
						view.SetRotationDegrees((float)(frame.AngleRadians * 180f / Math.PI) % 360f);
						view.SetLogicalPosition(frame.Position);
					}
					else
					{
						view.Object.BoolValue(ResourceDecoder.ReadResourceString(11268), true);
						// A change of flip state starts an eased animation that applies the
						// frame's rotation, with completion routed to the context's
						// ClearBoolValue.
						SceneNode.RunAnimationCore(0.3, 0d, EaseType.EaseInOut, new Action(frame.ApplyRotation), new Action<bool>(frame.Clearer.ClearBoolValue));
					}

					// Small views are forced onto layer 402000 even after the unsnapped branch
					// chose 400200.
					if (view.GetDisplayRect().size.Height < 200f)
					{
						view.layoutController.SetLayerIndex(402000);
					}
					view.Object.Center = view.GetLogicalPosition();
					return;
				}
				else
				{
					bool interacted = view.DoInteractions(true);
					foreach (ObjectView subView in view.GetSubViewsForInteractions())
					{
						interacted |= subView.DoInteractions(true);
					}
					if (interacted)
					{
						Controller.MarkLayoutPending();
					}
					// Interactions may destroy the object, so the move stops here.
					if (view.Object.Destroyed)
					{
						return;
					}

					CCPoint location = tracker.ConvertLocation(ActiveRoomView);
					CCPoint previousLocation = tracker.ConvertPreviousLocation(ActiveRoomView);
					float deltaX = location.X - previousLocation.X;
					float deltaY = location.Y - previousLocation.Y;
					CCPoint position = view.GetLogicalPosition();
					float x = position.X + deltaX;
					// Free objects are clamped horizontally to the range from 0 to the room's
					// scale factor, so with a factor of 1024, a position of 1000 and a delta of 50
					// give 1024.
					if (!view.Object.IsHeld && !view.ForFetcher)
					{
						if (x > view.Object.Room.GetScaleFactor())
						{
							x = view.Object.Room.GetScaleFactor();
						}
						if (x < 0f)
						{
							x = 0f;
						}
					}
					float y = position.Y + deltaY;

					// All four edge limits are applied only when value 11290 is non-zero, and each
					// keeps an object edge on one side of its limit: with a width of 100 and 11290
					// at 500, x 600 has a left edge of 550, which exceeds 500, so x becomes 550.
					if (view.Object.NumberValue(ResourceDecoder.ReadResourceString(11290)) != 0d)
					{
						if (x - view.Object.Width / 2f > view.Object.NumberValue(ResourceDecoder.ReadResourceString(11290)))
						{
							x = (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(11290)) + view.Object.Width / 2f;
						}
						if (y - view.Object.Height / 2f > view.Object.NumberValue(ResourceDecoder.ReadResourceString(11302)))
						{
							y = (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(11302)) + view.Object.Height / 2f;
						}
						if (x - view.Object.Width / 2f < view.Object.NumberValue(ResourceDecoder.ReadResourceString(11314)))
						{
							x = (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(11314)) + view.Object.Width / 2f;
						}
						if (y - view.Object.Height / 2f < view.Object.NumberValue(ResourceDecoder.ReadResourceString(11326)))
						{
							y = (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(11326)) + view.Object.Height / 2f;
						}
					}

					foreach (SceneNode child in view.GetSubviewList())
					{
						if (child is ObjectView && ((ObjectView)child).Object.Moving)
						{
							// Moving children are shifted by the opposite of the delta, offsetting
							// the parent's move.
							child.SetLogicalPosition(new CCPoint(child.GetLogicalPosition().X - deltaX, child.GetLogicalPosition().Y - deltaY));
						}
					}

					// The vector is taken before the position is set, so it is the clamped step
					// actually applied.
					view.Object.Vector_x = x - view.GetLogicalPosition().X;
					view.Object.Vector_y = y - view.GetLogicalPosition().Y;
					if (view.Object.StringValue(ResourceDecoder.ReadResourceString(11338)) != null)
					{
						// The named linked view is moved by the same vector, and if it is a
						// surface its held objects are repositioned too.
						ObjectView linked = view.RoomView.FindViewByName(view.Object.StringValue(ResourceDecoder.ReadResourceString(11338)));
						linked.Object.Center = new CCPoint(linked.Object.Center.X + view.Object.Vector_x, linked.Object.Center.Y + view.Object.Vector_y);
						linked.SetLogicalPosition(linked.Object.Center);
						if (linked.Object.Surface)
						{
							linked.Object.Room.PositionHeldObject(linked.Object);
						}
					}

					CCPoint newPosition = new CCPoint(x, y);
					view.SetLogicalPosition(newPosition);
					if (view.RoomView != null)
					{
						view.Object.StoreMovingPosition(view.RoomView.ConvertPointTo(view.GetLogicalPosition(), view.GetSceneParent()));
					}
					if (view.Object.Surface)
					{
						view.Object.Center = view.GetLogicalPosition();
						view.Object.Room.PositionHeldObject(view.Object);
					}
					// Surfaces on either side of the object, under 11360 and 11380, have their
					// held objects repositioned to follow.
					DHObject below = view.Object.GetObjectOn(ResourceDecoder.ReadResourceString(11360));
					if (below != null && below.Surface)
					{
						view.Object.Center = view.GetLogicalPosition();
						view.Object.Room.PositionHeldObject(view.Object.GetObjectOn(ResourceDecoder.ReadResourceString(11360)));
					}
					DHObject above = view.Object.GetObjectOn(ResourceDecoder.ReadResourceString(11380));
					if (above != null && above.Surface)
					{
						view.Object.Center = view.GetLogicalPosition();
						view.Object.Room.PositionHeldObject(view.Object.GetObjectOn(ResourceDecoder.ReadResourceString(11380)));
					}

					// Every object-view child stores its room-space position after the parent has
					// moved.
					foreach (SceneNode child in view.GetSubviewList())
					{
						if (child is ObjectView)
						{
							((ObjectView)child).Object.StoreMovingPosition(((ObjectView)child).RoomView.ConvertPointTo(child.GetLogicalPosition(), child.GetSceneParent()));
						}
					}

					if (view.Object.BoolValue(ResourceDecoder.ReadResourceString(8256)) && view.Object.NumberValue(ResourceDecoder.ReadResourceString(11290)) != 0d)
					{
						view.Object.Center = newPosition;
					}

					// Each visible view whose role 11402 equals 11422 and that intersects the
					// dragged view takes on its vector when the dragged view's vector is larger in
					// magnitude, with y negated; an exception on one view is swallowed and the
					// loop moves on.
					foreach (ObjectView other in ActiveRoomView.GetSubviewList())
					{
						if (other == view || other.Object.Hidden)
						{
							continue;
						}
						string role = other.Object.StringValue(ResourceDecoder.ReadResourceString(11402));
						if (role == null || !role.Equals(ResourceDecoder.ReadResourceString(11422)))
						{
							continue;
						}
						try
						{
							if (other.IntersectsWith(view))
							{
								if (Math.Abs(other.Object.Vector_x) < Math.Abs(view.Object.Vector_x))
								{
									other.Object.Vector_x = view.Object.Vector_x;
								}
								if (Math.Abs(other.Object.Vector_y) < Math.Abs(view.Object.Vector_y))
								{
									other.Object.Vector_y = -view.Object.Vector_y;
								}
							}
						}
						catch
						{
						}
					}
				}
			}

			// Only paths that did not return early reach this point, and views for the fetcher are
			// never refreshed here.
			if (!view.ForFetcher)
			{
				view.UpdateImage();
			}
		}
	}
}
