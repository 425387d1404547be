/*
 * Touch-drag handlers for individual medical props, each called with a TouchTracker and branching
 * on its phase (Began, Moved, Ended or Cancelled). The stethoscope, oxygen mask and otoscope
 * handlers drag a physics body: they aim a b2MouseJoint kept in the object's "movingJoint" temp
 * slot at the touch point, keep the body upright while it is held, and zero the joint's force on
 * release. The X-ray handlers store touch coordinates into named object values such as "screen_x",
 * "x" and "y", and reset them on release. The syringe, bed-button and cup handlers only play an
 * animation, reposition the prop or set a flag.
 */
using System;
using App.Input;
using App.Options;
using Box2D.Common;
using Box2D.Dynamics;
using Box2D.Dynamics.Joints;
using CocosSharp;

namespace BriroVia
{
	using TouchPhase;

	partial class CustomDrags
	{
		/// <summary>
		/// The Began branch needs "movingJoint" to already hold a b2MouseJoint, because the cast
		/// does not check for null. Began returns true, Moved and release return false, and any
		/// other phase returns true.
		/// </summary>
		public static bool Stethoscope_end(TouchTracker touch)
		{
			var objView = (ObjectView)touch.Target;
			var body = objView.B2Body;
			if (body == null) return false;

			// The touch point is converted into room-view space, so the physics target built from
			// it below is in room units.
			var loc = touch.ConvertLocation(objView.RoomView);

			if (touch.Phase() == TouchPhase.Began)
			{
				objView.Object.StartMoving();

				// The body is woken first so that a sleeping body reacts to the new joint target.
				body.SetAwake(true);

				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				joint.SetMaxForce(300f);
				// Screen-to-physics mapping with 90 points per physics unit, Y flipped against the
				// content height plus 40. With height 768 and touch (180, 300): px = 180/90 = 2
				// and py = (768 - 300 + 40)/90 ≈ 5.64.
				float px = loc.X / 90f;
				float py = (objView.RoomView.GetContentRect().Size.Height - loc.Y + 40) / 90f;
				var target = new b2Vec2(px, py);

				joint.SetTarget(target);

				body.SetFixedRotation(true);
				// The angle is reset to 0 at the current position, and fixed rotation keeps it
				// upright while dragged.
				body.SetTransform(body.Position, 0);
				return true;
			}
			else if (touch.Phase() == TouchPhase.Moved)
			{
				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				float px = loc.X / 90f;
				float py = (objView.RoomView.GetContentRect().Size.Height - loc.Y + 40) / 90f;
				var target = new b2Vec2(px, py);

				joint.SetTarget(target);
				return false;
			}
			else if (touch.Phase() == TouchPhase.Ended || touch.Phase() == TouchPhase.Cancelled)
			{
				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				// A zero max force lets the joint stay attached without pulling, so the body falls
				// freely again.
				joint.SetMaxForce(0);
				body.SetFixedRotation(false);
				objView.Object.StopMoving();

				// Both rects come from the holder's own holder, and their midpoints are compared
				// with the release point in the grandparent node's space.
				var endRect = objView.Object.Held_by.Held_by.GetRectFor("held_end").GetRect();
				var startRect = objView.Object.Held_by.Held_by.GetRectFor("Cjg4s5OcA6").GetRect();
				CCPoint stethoscopePos = touch.ConvertLocation(objView.GetParentNode().GetParentNode());
				// These are squared distances with no square root. Comparing them gives the same
				// answer as comparing real distances.
				float distToEnd = (float)Math.Pow(stethoscopePos.X - CGRect.GetMidX(endRect), 2) + (float)Math.Pow(stethoscopePos.Y - CGRect.GetMidY(endRect), 2);
				float distToStart = (float)Math.Pow(stethoscopePos.X - CGRect.GetMidX(startRect), 2) + (float)Math.Pow(stethoscopePos.Y - CGRect.GetMidY(startRect), 2);

				// The holder's "held_end" flag becomes true only when the release point is
				// strictly closer to the end rect's centre. A tie sets it to false.
				objView.Object.Held_by.BoolValue("held_end", distToEnd < distToStart);
				return false;
			}

			return true;
		}
		public static bool Syringe(TouchTracker touch)
		{
			var objView = (ObjectView)touch.Target;

			if (touch.Phase() == TouchPhase.Began)
			{
				Animations.Take_syringe(objView);
				var point = touch.ConvertLocation(objView.GetParentNode());
				// The prop is placed below the touch point, 25 or 40 points lower depending on
				// DeviceReport.AlwaysTrue().
				objView.SetLogicalPosition(new CCPoint(point.X, point.Y - (DeviceReport.AlwaysTrue() ? 25 : 40)));
			}

			return false;

		}
		public static bool Oxygen_mask(TouchTracker touch)
		{

			var objView = (ObjectView)touch.Target;
			var body = objView.B2Body;
			if (body == null) return false;

			var loc = touch.ConvertLocation(objView.RoomView);

			if (touch.Phase() == TouchPhase.Began)
			{
				objView.Object.StartMoving();
				// The view is also put into its moving state, but only when the object is held.
				if (objView.Object.Held)
				{
					objView.StartMoving();
				}

				body.SetAwake(true);

				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				// It uses the same drag scheme as the stethoscope, but with a weaker pull of 100
				// instead of 300.
				joint.SetMaxForce(100);
				float px = loc.X / 90f;
				float py = (objView.RoomView.GetContentRect().Size.Height - loc.Y + 40) / 90f;
				var target = new b2Vec2(px, py);
				joint.SetTarget(target);

				body.SetFixedRotation(true);
				body.SetTransform(body.Position, 0);
				return true;
			}
			else if (touch.Phase() == TouchPhase.Moved)
			{
				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				float px = loc.X / 90f;
				float py = (objView.RoomView.GetContentRect().Size.Height - loc.Y + 40) / 90f;
				var target = new b2Vec2(px, py);
				joint.SetTarget(target);
				return false;
			}
			else if (touch.Phase() == TouchPhase.Ended || touch.Phase() == TouchPhase.Cancelled)
			{
				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				joint.SetMaxForce(0);
				body.SetFixedRotation(false);
				objView.Object.StopMoving();
				return false;
			}

			return true;

		}
		public static bool Otoscope(TouchTracker touch)
		{
			var objView = (ObjectView)touch.Target;
			var body = objView.B2Body;
			if (body == null) return false;

			var loc = touch.ConvertLocation(objView.RoomView);

			if (touch.Phase() == TouchPhase.Began)
			{
				objView.Object.StartMoving();
				if (objView.Object.Held) objView.StartMoving();

				body.SetAwake(true);

				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				joint.SetMaxForce(300);
				float px = loc.X / 90f;
				float py = (objView.RoomView.GetContentRect().Size.Height - loc.Y + 40) / 90f;
				var target = new b2Vec2(px, py);
				joint.SetTarget(target);

				body.SetFixedRotation(true);
				body.SetTransform(body.Position, 0);
				return true;
			}
			else if (touch.Phase() == TouchPhase.Moved)
			{
				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				float px = loc.X / 90f;
				float py = (objView.RoomView.GetContentRect().Size.Height - loc.Y + 40) / 90f;
				var target = new b2Vec2(px, py);
				joint.SetTarget(target);
				return false;
			}
			else if (touch.Phase() == TouchPhase.Ended || touch.Phase() == TouchPhase.Cancelled)
			{
				var joint = (b2MouseJoint)objView.Object.TempObject("movingJoint");
				joint.SetMaxForce(0);
				body.SetFixedRotation(false);

				// The props are only made solid when the otoscope is dropped with a logical Y
				// below 500.
				if (objView.GetLogicalPosition().Y < 500f)
				{
					string key = objView.Object.Name + "pop_up_props";
					// The companion objects are found by name (the object's name plus
					// "pop_up_props"), and the otoscope itself is added to the list returned.
					var list = objView.Object.Room.FindObjectsByName(key);
					list.Add(objView.Object);
					foreach (var element in list)
					{
						var obj = objView.RoomView.FindViewForObject(element);
						var fixture = obj.B2Body.FixtureList;

						// Every fixture in the body's linked list is turned from a sensor into a
						// colliding shape.
						while (fixture != null)
						{
							fixture.IsSensor = false;

							fixture = fixture.Next;
						}

						element.Depth = 450;
						// The layer index is 200 times depth, so depth 450 gives layer 90000.
						obj.layoutController.SetLayerIndex(200 * (int)element.Depth);
					}
				}

				objView.Object.StopMoving();
				return false;
			}

			return true;

		}
		public static bool Xray_machine_top(TouchTracker touch)
		{
			var touched = (ObjectView)touch.Target;
			// The touched view is only a handle. The values are written to the view stored in its
			// temp slot, and that result is not null-checked.
			var objView = touched.Object.TempObject(global::Resources.ResourceDecoder.ReadResourceString(25046)) as ObjectView;

			if (touch.Phase() == TouchPhase.Began)
			{
				// "screen_x" holds the grab offset from the view's centre: touch X in view space
				// minus half the width. This handler zeroes "screen_y" and "y", so only X tracking
				// follows.
				objView.Object.ValueValue("screen_x", touch.ConvertLocation(objView).X - objView.Object.Width / 2d);
				objView.Object.ValueValue("screen_y", 0);
				objView.Object.ValueValue("y", 0);
			}
			else if (touch.Phase() == TouchPhase.Moved)
			{
				objView.Object.ValueValue("x", touch.ConvertLocation(objView.GetParentNode()).X);
			}
			else if (touch.Phase() == TouchPhase.Cancelled || touch.Phase() == TouchPhase.Ended)
			{
				objView.Object.ValueValue("x", 0);
			}
			return true;

		}
		public static bool Xray_machine(TouchTracker touch)
		{

			var objView = (ObjectView)touch.Target;
			if (touch.Phase() == TouchPhase.Began)
			{
				// The grab offset from the centre is stored on both axes, so the Moved branch can
				// place the machine in parent coordinates.
				objView.Object.ValueValue("screen_x", touch.ConvertLocation(objView).X - objView.Object.Width / 2d);
				objView.Object.ValueValue("screen_y", touch.ConvertLocation(objView).Y - objView.Object.Height / 2d);
			}
			else if (touch.Phase() == TouchPhase.Moved)
			{
				objView.Object.ValueValue("x", touch.ConvertLocation(objView.GetParentNode()).X);
				objView.Object.ValueValue("y", touch.ConvertLocation(objView.GetParentNode()).Y);
			}
			else if (touch.Phase() == TouchPhase.Cancelled || touch.Phase() == TouchPhase.Ended)
			{
				// Only "x" is cleared on release, and "y" keeps its last value.
				objView.Object.ValueValue("x", 0);

				// The overlay is dimmed to half opacity only if the power button was on. The
				// button is then cleared and the background sound muted.
				if (objView.Object.Value("power_button") > 0)
				{
					var overlay = objView.RoomView.FindViewByName("overlay");
					overlay.SetOpacityValue(.5f);
				}

				objView.Object.ValueValue("power_button", 0);

				objView.BackgroundSound.SetVolume(0.0f);
			}

			return true;
		}
		public static bool Xray_bed_button(TouchTracker touch)
		{
			var button = (ObjectView)touch.Target;

			if (touch.Phase() == TouchPhase.Began)
			{
				var animatedDevice = button.RoomView.FindViewByName("animated_xray_bed");
				animatedDevice.Object.BoolValue("lit", true);

				animatedDevice.Object.BoolValue("lit", !animatedDevice.Object.Bool("lit"));
			}
			else if (touch.Phase() == TouchPhase.Ended || touch.Phase() == TouchPhase.Cancelled)
			{
				// Releasing the button always turns the animated bed's "lit" flag off.
				button.RoomView.FindViewByName("animated_xray_bed").Object.BoolValue("lit", false);
			}
			return true;

		}
		public static bool Plasticcup(TouchTracker touch)
		{
			var objView = (ObjectView)touch.Target;
			if (touch.Phase() == TouchPhase.Ended || touch.Phase() == TouchPhase.Cancelled)
			{
				// The cup's texture is chosen only on release: above 10 gives "blank", and 10 or
				// less gives "full".
				if (objView.Object.Value("cup_quantity") > 10)
				{
					objView.Object.StringValue("water_texture", "blank");
				}
				else
				{
					objView.Object.StringValue("water_texture", "full");
				}
			}
			return false;

		}
	}
}
