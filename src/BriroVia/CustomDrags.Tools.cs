/*
 * Static touch handlers for dragging room objects. Each takes a TouchTracker whose Target is an
 * ObjectView, acts on the current touch phase, and returns a bool. Hairdryer steers a Box2D mouse
 * joint that it fetches from the object's temporary storage: it sets the joint's force on Began,
 * retargets it on Moved and zeroes the force on release. Spatula and Clerk move the view by the
 * touch delta and recompute its depth and layer index; Spatula also slows and clamps motion inside
 * a tabletop band.
 */
using App.Input;
using Resources;
using HomeLayout.Scenes;
using Box2D.Dynamics.Joints;
using Box2D.Common;
using System.Collections.Generic;
using System;
using ExtensionMethods;

namespace BriroVia
{
	using TouchPhase;

	partial class CustomDrags
	{
		public static bool Hairdryer(TouchTracker touch)
		{
			ObjectView f = (ObjectView)touch.Target;
			Box2D.Dynamics.b2Body body = f.B2Body;
			// Without a physics body there is nothing for the joint to pull, so the touch is
			// declined.
			if (body == null)
			{
				return false;
			}
			CocosSharp.CCPoint point = touch.ConvertLocation(f.RoomView);
			if (touch.Phase() == TouchPhase.Began)
			{
				// The background sound starts at zero volume.
				f.PlayBackgroundSound(ResourceDecoder.ReadResourceString(33864)).SetVolume(0.0f);
				f.Object.StartMoving();
				if (f.Object.Held)
				{
					f.StartMoving();
				}
				body.SetAwake(true);
				Box2D.Dynamics.Joints.b2MouseJoint mouseJoint = (Box2D.Dynamics.Joints.b2MouseJoint)f.Object.TempObject(ResourceDecoder.ReadResourceString(15310));
				mouseJoint.SetMaxForce(300f);
				// The joint target comes from the touch point. X is divided by 90, and Y is
				// flipped against the room height with a 40 offset. For example, with height 768
				// and point.Y 200, the target Y is (768-200+40)/90 ≈ 6.76.
				float meter = point.X / 90f/*PpM*/;
				float meter2 = (f.RoomView.GetContentRect().Size.Height - point.Y + 40f) / 90f/*PpM*/;
				Box2D.Common.b2Vec2 target = new Box2D.Common.b2Vec2(meter, meter2);
				mouseJoint.SetTarget(target);
				// Fixing rotation and resetting the angle to 0 keeps the body upright while it is
				// dragged.
				body.SetFixedRotation(true);
				body.SetTransform(body.Position, 0f);
				f.UpdateImage();
				return true;
			}
			else if (touch.Phase() == TouchPhase.Moved)
			{
				float meter = point.X / 90f/*PpM*/;
				float meter2 = (f.RoomView.GetContentRect().Size.Height - point.Y + 40f) / 90f/*PpM*/;
				Box2D.Common.b2Vec2 target = new Box2D.Common.b2Vec2(meter, meter2);
				((Box2D.Dynamics.Joints.b2MouseJoint)f.Object.TempObject(ResourceDecoder.ReadResourceString(15310))).SetTarget(target);
				// Moved returns false, while Began returns true.
				return false;
			}
			else if (touch.Phase() == TouchPhase.Ended || touch.Phase() == TouchPhase.Cancelled)
			{
				((Box2D.Dynamics.Joints.b2MouseJoint)f.Object.TempObject(ResourceDecoder.ReadResourceString(15310))).SetMaxForce(0f);
				// The joint's force was just zeroed, so it no longer pulls, and freeing rotation
				// lets the body tumble.
				body.SetFixedRotation(false);
				// If released below logical Y 550, this object and each room object whose name is
				// its name plus a suffix get non-sensor fixtures and depth 450, which gives layer
				// index 90000.
				if (f.GetLogicalPosition().Y < 550f)
				{
					string name = f.Object.Name + ResourceDecoder.ReadResourceString(18256);
					List<DHObject> list = f.Object.Room.FindObjectsByName(name);
					list.Add(f.Object);
					foreach (DHObject item in list)
					{
						ObjectView f2 = f.RoomView.FindViewForObject(item);
						Box2D.Dynamics.b2Fixture fixture = f2.B2Body.FixtureList;
						while (fixture != null)
						{
							fixture.IsSensor = false;
							fixture = fixture.Next;
						}
						item.Depth = 450f;
						f2.layoutController.SetLayerIndex((int)(200f * item.Depth));
					}
				}
				f.Object.StopMoving();
				f.UpdateImage();
				f.StopBackgroundSound();
				f.StopSound();
				f.RoomView.GetSound(ResourceDecoder.ReadResourceString(33904), false);
				return false;
			}
			// Any other phase returns true.
			return true;
		}
		public static bool Spatula(TouchTracker touch)
		{
			ObjectView o = (ObjectView)touch.Target;
			// When a ghost view exists, all of the following work applies to the ghost.
			if (o.Ghost != null)
			{
				o = o.Ghost;
			}
			int cloakHeight = 0;
			string hits = null;
			if (o.InteractingWith != null)
			{
				// cloakHeight lowers every band threshold below by the same amount.
				hits = o.InteractingWith.Object.String(ResourceDecoder.ReadResourceString(25732));
				cloakHeight = (int)o.InteractingWith.Object.Value(ResourceDecoder.ReadResourceString(33934));
			}
			string lastHits = null;
			if (o.GetSubviewList().Count > 0)
			{
				lastHits = (o.GetSubviewList()[0] as ObjectView).Object.String(ResourceDecoder.ReadResourceString(25732));
			}
			CocosSharp.CCPoint tabletopPosition = o.GetParentNode().ConvertPointBetween(o.GetLogicalPosition(), o.RoomView);
			// If the interacted object's string matches the first subview's and the motion is
			// upward, the flag is cleared.
			if (hits != null && hits.IsEqualToString(lastHits) && o.Object.Vector_y > 0f)
			{
				o.Object.BoolValue(ResourceDecoder.ReadResourceString(28150), false);
			}
			bool hitsTable = false;
			// hitsTable is set only when that flag is clear and either there is no subview or the
			// strings match.
			if (!o.Object.Bool(ResourceDecoder.ReadResourceString(28150)))
			{
				if (lastHits == null || hits.IsEqualToString(lastHits))
				{
					hitsTable = true;
				}
			}
			if (hitsTable && o.Object.Bool(ResourceDecoder.ReadResourceString(29926)))
			{
				// A stored depth of 0 falls back to 544. Otherwise the depth is 2000.
				int depth = (int)o.Object.Value(ResourceDecoder.ReadResourceString(33960));
				if (depth == 0)
				{
					depth = 544;
				}
				o.Object.Depth = depth;
			}
			else
			{
				o.Object.Depth = 2000f;
			}
			// The layer index is depth*200; for example, 544 gives 108800.
			o.layoutController.SetLayerIndex((int)o.Object.Depth * 200);

			if (touch.Phase() == TouchPhase.Began)
			{
				o.StartMoving();
				o.ApplyUniformScale(1.2f);
				o.Object.Position_state = ResourceDecoder.ReadResourceString(5942);
				o.UpdateImage();
			}
			else if (touch.Phase() != TouchPhase.Moved)
			{
				// Ended and Cancelled return false, other phases return true, and neither moves
				// the view.
				return touch.Phase() != TouchPhase.Ended && touch.Phase() != TouchPhase.Cancelled;
			}

			CocosSharp.CCPoint touchPosition = touch.ConvertLocation(o.RoomView);
			CocosSharp.CCPoint previousPosition = touch.ConvertPreviousLocation(o.RoomView);
			bool insideTabletopZone = false;
			float dy = touchPosition.Y - previousPosition.Y;
			float dx = touchPosition.X - previousPosition.X;

			o.Object.Vector_x = dx;
			o.Object.Vector_y = dy;

			// The tabletop band is Y between 320 and 400, each minus cloakHeight.
			if (hitsTable && tabletopPosition.Y > 320 - cloakHeight && tabletopPosition.Y < 400 - cloakHeight && hits != null)
			{
				// Entering the band's lowest 20 units while moving up, with no subview, sets the
				// flag.
				if (lastHits == null && dy > 0f && tabletopPosition.Y < 340 - cloakHeight)
				{
					o.Object.BoolValue(ResourceDecoder.ReadResourceString(29926), true);
				}
				if (o.Object.Bool(ResourceDecoder.ReadResourceString(29926)))
				{
					// Damping stacks: above 320, dy/3 and dx/2; above 340, a further dy/4 and
					// dx/3. So dy 12 becomes 1.
					if (dy > 0f || touchPosition.Y < 500 - cloakHeight)
					{
						if (tabletopPosition.Y > 320 - cloakHeight)
						{
							dy /= 3f;
							dx /= 2f;
						}
						if (tabletopPosition.Y > 340 - cloakHeight)
						{
							dy /= 4f;
							dx /= 3f;
						}
					}
					else
					{
						// Moving down while the touch is at or above 500-cloakHeight freezes the
						// vertical motion.
						dy = 0f;
					}
					insideTabletopZone = true;
				}
			}

			o.SetLogicalPosition(new CocosSharp.CCPoint(o.GetLogicalPosition().X + dx, o.GetLogicalPosition().Y + dy));

			// Between 346 and 500 (minus cloakHeight) and at X below 111500, Y snaps to
			// 346-cloakHeight.
			if (hitsTable && insideTabletopZone && o.GetLogicalPosition().Y > 346 - cloakHeight && o.GetLogicalPosition().Y < 500 - cloakHeight && o.GetLogicalPosition().X < 111500f)
			{
				o.SetLogicalPosition(new CocosSharp.CCPoint(o.GetLogicalPosition().X, (float)(346 - cloakHeight)));
			}
			if (insideTabletopZone)
			{
				return true;
			}

			// Outside the band, the target sits 90 below the touch, less half the object's height.
			CocosSharp.CCPoint p = touch.ConvertLocation(o.GetParentNode());
			const int depositRange = 90;
			p = new CocosSharp.CCPoint(p.X, p.Y - depositRange - o.Object.Height / 2f);
			double distance = Math.Pow(p.X - o.GetLogicalPosition().X, 2)
							+ Math.Pow(p.Y - o.GetLogicalPosition().Y, 2);
			// The view snaps to the target unless the squared distance lies within [8100, 8200],
			// roughly 90 to 90.55 units.
			if (distance > (depositRange * depositRange) + 100 || distance < (depositRange * depositRange))
			{
				o.SetLogicalPosition(p);
			}
			return true;
		}
		public static bool Fork(TouchTracker touch)
		{
			DragSession e = new DragSession();
			// Returns false for every phase.
			return false;
		}
		public static bool Clerk_hack(TouchTracker touch)
		{
			ObjectView o = (ObjectView)touch.Target;
			if (touch.Phase() == TouchPhase.Began)
			{
				o.Object.StartMoving();
				// A drag start clears a string value and the drop position state. Other phases
				// return false.
				o.Object.StringValue(ResourceDecoder.ReadResourceString(10754), null);
				o.Object.Drop_position_state = "";
			}
			else
				return false;
			return true;
		}
		public static bool Clerk(TouchTracker touch)
		{
			ObjectView o = (ObjectView)touch.Target;
			if (touch.Phase() == TouchPhase.Began)//Began
			{
				o.Object.StartMoving();
				return true;
			}
			else if (touch.Phase() == TouchPhase.Moved)//Moves
			{
				RoomLayer item = (RoomLayer)o.RoomView.GetParentNode();
				CocosSharp.CCPoint p = touch.ConvertLocation(item);
				CocosSharp.CCPoint q = touch.ConvertPreviousLocation(item);
				float dx = p.X - q.X;
				float dy = p.Y - q.Y;
				o.SetLogicalPosition(new CocosSharp.CCPoint(o.GetLogicalPosition().X + dx, o.GetLogicalPosition().Y + dy));
				o.Object.Center = o.GetLogicalPosition();
				o.Object.Vector_x = dx;
				o.Object.Vector_y = dy;
				CocosSharp.CCPoint imageCenter = o.GetLogicalPosition();
				// MoveToSurface moves Center. Its Y is read as the zone centre, and then Center is
				// restored to the image position.
				o.Object.MoveToSurface(o.Object.Value(ResourceDecoder.ReadResourceString(16322)));
				float zoneCenterY = o.Object.Center.Y;
				o.Object.Center = imageCenter;
				// For example, a zone centre of 300 and a height of 40 give 200*320 = 64000.
				o.layoutController.SetLayerIndex((int)(200f * (zoneCenterY + o.Object.Height / 2f)));
				return true;
			}
			return false;
		}
	}
}
