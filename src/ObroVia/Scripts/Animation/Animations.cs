/*
 * Each call updates one rope in a room. It finds the rope's end object by a name stored on the
 * start object and builds its physics through Rope_init if the end has no body. It then steers the
 * end with a mouse joint or a direct transform, depending on whether it is held, moving or
 * resting. While the end is held, reaction force on the start's revolute joint builds up a strain
 * counter that can play a sound or drop the end. Finally it walks the joint chain from the start,
 * setting sensor flags and draw depth on each body it reaches.
 */
using System;
using Box2D.Dynamics;
using Box2D.Dynamics.Joints;
using Box2D.Common;
using CocosSharp;
using App.Options;
using Engine;
using Resources;

namespace BriroVia
{
	partial class Animations
	{
		public static void Rope(ObjectView rope_start)
		{
			ObjectView bstart = rope_start.RoomView.FindViewByName(rope_start.Object.String(Keys.ropeb));
			if (bstart == null)
				return;
			if (bstart.B2Body == null && !Rope_init(rope_start, bstart))
				return;
			if (rope_start.B2Body == null)
				return;

			bool sensor = false;
			if (rope_start.Object.Held)
			{
				var point = rope_start.RoomView.ConvertPointTo(rope_start.Object.Center, rope_start.GetParentNode());
				// Screen points become physics meters at 90 units per meter, with Y flipped
				// against the view height; for example, (180, 100) in a 1000-high view gives (2,
				// 10).
				var targetx = point.X / 90f;
				var targety = (bstart.Object.Room.GetViewHeight() - point.Y) / 90f;
				// The grandparent node's rotation is in degrees and is negated and converted to
				// radians, so 90 gives about -1.571.
				rope_start.B2Body.SetTransform(new b2Vec2(targetx, targety), (float)(-rope_start.GetParentNode().GetParentNode().GetRotationDegrees() / 180d * Math.PI));
			}
			bool focus_obs = rope_start.Object.Bool(ResourceDecoder.ReadResourceString(17942));

			if (bstart.Object.Held && !bstart.Object.Moving)
			{
				// An end whose holder is itself held by a plug is released, and the rest of the
				// update is skipped.
				if (bstart.Object.Held_by?.Held_by?.IsType(Keys.plug) == true)
				{
					((ObjectView)bstart.GetParentNode()).Drop(bstart);
					return;
				}
				// While the end is dragged, every segment becomes a sensor, so the rope passes
				// through other bodies.
				sensor = true;
				var point = bstart.RoomView.ConvertPointTo(bstart.Object.Center, bstart.GetParentNode());
				var mouseJoint = (b2MouseJoint)bstart.Object.TempObject(Keys.mouseJoint);
				if (mouseJoint != null)
				{
					var targetx = point.X / 90f;
					var targety = (bstart.Object.Room.GetViewHeight() - point.Y) / 90f;
					mouseJoint.SetTarget(new b2Vec2(targetx, targety));
					// The force is only raised to the 300 floor here, never lowered.
					if (mouseJoint.GetMaxForce() < 300f)
						mouseJoint.SetMaxForce(300f);
				}
				bstart.B2Body.SetFixedRotation(true);
				bstart.B2Body.SetTransform(bstart.B2Body.Position, (float)(bstart.Object.Held_by.Value(Keys.angle) / 180d * Math.PI));

				if (!rope_start.Object.Bool(ResourceDecoder.ReadResourceString(18020)))
				{
					// The first joint edge may not be revolute, so the next edge is tried once.
					var edge = rope_start.B2Body.JointList;
					if (!(edge.Joint is b2RevoluteJoint))
						edge = edge.Next;
					var force = ((b2RevoluteJoint)edge.Joint).GetReactionForce(1f).LengthSquared;
					var strain = bstart.Object.Value(ResourceDecoder.ReadResourceString(18056));
					// The previous and current squared forces are summed and compared with 20.
					// Each call over the limit adds 1 to strain: from 6 to 30 the sound plays, and
					// past 30 the end drops and strain resets. Otherwise strain falls by 2 per
					// call and stops at 0.
					if (bstart.Object.Value(ResourceDecoder.ReadResourceString(18094)) + force > 20d)
					{
						strain++;
						if (strain > 5f && strain <= 30f)
							bstart.RoomView.GetSound(ResourceDecoder.ReadResourceString(18104), true);
						if (strain > 30f)
						{
							bstart.RoomView.StopSound(ResourceDecoder.ReadResourceString(18104));
							((ObjectView)bstart.GetParentNode()).Drop(bstart);
							strain = 0f;
						}
					}
					else
					{
						strain -= 2f;
						if (strain < 0f)
						{
							strain = 0f;
							bstart.RoomView.StopSound(ResourceDecoder.ReadResourceString(18104));
						}
					}
					// The current force is saved so the next call can add it to its own.
					bstart.Object.ValueValue(ResourceDecoder.ReadResourceString(18094), (double)force);
					bstart.Object.ValueValue(ResourceDecoder.ReadResourceString(18056), (double)strain);
				}

				if (!bstart.Object.Bool(ResourceDecoder.ReadResourceString(18122)))
					bstart.ApplyUniformScale(1f / bstart.GetParentNode().GetScaleXValue());
			}
			else if (bstart.Object.Moving || focus_obs)
			{
				sensor = true;
			}
			else
			{
				var mouseJoint = (b2MouseJoint)bstart.Object.TempObject(Keys.mouseJoint);
				// At rest the joint goes slack unless the end sits below the ground value. In that
				// case it is pulled toward a point 100 above ground with force 60.
				mouseJoint.SetMaxForce(0f);
				bstart.B2Body.SetFixedRotation(false);
				var point = bstart.RoomView.ConvertPointTo(bstart.GetLogicalPosition(), bstart.GetParentNode());
				if (point.Y > bstart.Object.Value(ResourceDecoder.ReadResourceString(18144)))
				{
					sensor = true;
					var targetx = point.X / 90f;
					var targety = (bstart.Object.Room.GetViewHeight() - (bstart.Object.Value(ResourceDecoder.ReadResourceString(18144)) - 100f)) / 90f;
					mouseJoint.SetTarget(new b2Vec2(targetx, targety));
					mouseJoint.SetMaxForce(60f);
				}
			}

			ObjectActions.GetInstance();
			bstart.B2Body.SetType(b2BodyType.b2_dynamicBody);

			ObjectView current = rope_start;
			int layer = 1;
			float top = 0f;
			float ground = bstart.Object.Value(ResourceDecoder.ReadResourceString(18144));
			while (current != null)
			{
				for (var fix = current.B2Body.FixtureList; fix != null; fix = fix.Next)
				{
					if (focus_obs && current == rope_start)
					{
						fix.IsSensor = bstart.Object.Held && (!bstart.Object.Held_by.IsType(Keys.wall) || rope_start.Object.Center.Y < 1f);
					}
					else
					{
						fix.IsSensor = sensor;
						// Segments below the ground value turn into sensors even when the rope is
						// otherwise solid.
						if (!sensor && current.GetLogicalPosition().Y > ground)
							fix.IsSensor = true;
					}
				}

				if (current != rope_start)
				{
					// The depth is worked out once, from the first segment after the start, and
					// reused for the rest of the chain.
					if (top == 0f)
					{
						if (bstart.Object.Held)
						{
							top = bstart.Object.Depth - 5f;
							if (bstart.Object.Held_by.Bool(ResourceDecoder.ReadResourceString(18192)) || rope_start.Object.Bool(ResourceDecoder.ReadResourceString(18192)))
							{
								top = bstart.Object.Depth + 5f;
								if (bstart.Object.Held_by.Moving)
									top = bstart.GetParentNode().layoutController.GetLayerIndex() / 200 + 1;
							}
						}
						else if (bstart.Object.Moving)
						{
							top = 1050f;
						}
						else
						{
							top = rope_start.Object.Depth;
						}

						var minZ = rope_start.Object.Value(ResourceDecoder.ReadResourceString(16322));
						var maxZ = rope_start.Object.Value(ResourceDecoder.ReadResourceString(18222));
						if (top < minZ)
							top = minZ;
						// A zero maxZ means there is no upper bound.
						if (maxZ > 0f && top > maxZ)
							top = maxZ;
					}
					current.Object.Depth = top;
					if (current == bstart && bstart.Object.Moving)
						current.Object.Depth = 1050f;
				}

				// The layer index is 200 times depth plus walk order, so depth 3 at the third body
				// gives 603; the start then gets 150 more.
				current.layoutController.SetLayerIndex((int)(200f * current.Object.Depth + layer));
				layer++;
				if (current == rope_start)
				{
					var node = current.layoutController;
					node.SetLayerIndex(node.GetLayerIndex() + 150);
				}

				ObjectView next = null;
				var j = current.B2Body.JointList;
				while (next == null && j.Joint != null)
				{
					next = (ObjectView)j.Joint.GetBodyA().UserData;
					j = j.Next;
				}
				// The walk ends when a joint's body A is the current body itself.
				current = next == current ? null : next;
			}
		}

		public static void Clearrope(ObjectView rope)
		{
			// The rope is destroyed once its end object belongs to a different room.
			if (DeviceReport.GetCachedObject(rope.Object.StringValue(Keys.ropeb)).Room != rope.Object.Room)
				rope.Destroy();
		}
	}
}
