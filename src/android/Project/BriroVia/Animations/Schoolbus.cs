/*
 * Animates one schoolbus object per call: it bobs the body against its tyres and logs recent x
 * positions to decide which way the bus faces. It then mirrors and restyles every part for that
 * facing and eases the engine sound toward the recent speed. While the object is not moving by
 * itself, it also coasts the bus and brakes or turns it back at the room edges. State carried
 * between calls lives on the object's named values: the position history, the facing flag, the
 * last applied facing and the eased speed.
 */
using System;
using System.Collections.Generic;
using App.Options;
using App.Playback;
using AnimationPlayback;
using BoxingTypes;
using Collections2;
using ExtensionMethods;
using Resources;
using Utilities;

namespace BriroVia {
	partial class Animations {

		//自校车出现迭代
		public static void Schoolbus (ObjectView car) {
			{
				var os = car;
				// Only this first part is null-checked; without it the whole call is skipped.
				ObjectView tyre_b = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (15148));
				if (tyre_b == null)
					return;
				ObjectView tyre_f = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (15190));
				ObjectView tyres_b = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (14804));
				ObjectView tyres_f = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (14898));
				ObjectView window_b = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (14936));
				ObjectView window_f = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (14974));
				ObjectView panel_b = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (15468));
				ObjectView panel_f = (ObjectView)os.Object.TempObject (ResourceDecoder.ReadResourceString (15506));

				// The body rises by bounce while both tyres drop by the same amount, so wheels
				// stay on the ground; a modulo result of 1 gives 0.4.
				float bounce = PlatformHelper.NextRandom () % 2 / 2.5f;
				os.SetLogicalPosition (new CocosSharp.CCPoint (os.GetLogicalPosition ().X, os.Object.Center.Y + bounce));
				tyre_b.SetLogicalPosition (new CocosSharp.CCPoint (tyre_b.GetLogicalPosition ().X, tyre_b.Object.Center.Y - bounce));
				tyre_f.SetLogicalPosition (new CocosSharp.CCPoint (tyre_f.GetLogicalPosition ().X, tyre_f.Object.Center.Y - bounce));

				/////////////////////////////////////////////////////////
				object history = os.Object.ObjectValue (ResourceDecoder.ReadResourceString (14818));
				// Newest x goes in at index 0 and the list is trimmed back to 30, so the direction
				// test only runs once it is full and compares against the oldest kept x; e.g.
				// current 500, oldest 250 gives 250, over 200, so the flag is cleared.
				ObjectList schoolbus_xs = history as ObjectList;
				if (schoolbus_xs != null) {
					schoolbus_xs.Insert (0, ValueBoxer.Box ((int)os.GetLogicalPosition ().X));
					if (schoolbus_xs.Count > 30) {
						schoolbus_xs.RemoveAt (schoolbus_xs.Count - 1);
						int close_distance = (int)os.GetLogicalPosition ().X - schoolbus_xs [schoolbus_xs.Count - 1].IntValue ();
						if (os.Object.Moving) {
							if (close_distance > 200)
								os.Object.BoolValue (ResourceDecoder.ReadResourceString (13320), false);
							else if (close_distance < -200)
								os.Object.BoolValue (ResourceDecoder.ReadResourceString (13320), true);
						}
					}
				}

				bool facing_left = os.Object.Bool (ResourceDecoder.ReadResourceString (13320));

				if (facing_left) {
					(os as CocosSharp.CCNode).ScaleX = -Math.Abs ((os as CocosSharp.CCNode).ScaleX);
					(os as CocosSharp.CCNode).ScaleY = -(os as CocosSharp.CCNode).ScaleX;
					// Negation binds before the modulo, and C# keeps the dividend's sign, so x 900
					// at scale 1 gives -180.
					float angle = -(int)(os.GetLogicalPosition ().X / (os as CocosSharp.CCNode).ScaleY) % 360;
					tyre_f.SetRotationDegrees (angle);
					tyre_b.SetRotationDegrees (angle);
				} else {
					(os as CocosSharp.CCNode).ScaleX = Math.Abs ((os as CocosSharp.CCNode).ScaleX);
					// This uses ScaleY from before the line below syncs it to ScaleX.
					float angle = (int)(os.GetLogicalPosition ().X / (os as CocosSharp.CCNode).ScaleY) % 360;
					tyre_f.SetRotationDegrees (angle);
					tyre_b.SetRotationDegrees (angle);
					(os as CocosSharp.CCNode).ScaleY = (os as CocosSharp.CCNode).ScaleX;
				}

				string stopstatus = facing_left ? ResourceDecoder.ReadResourceString (13320) : ResourceDecoder.ReadResourceString (13332);
				string position_state = facing_left ? ResourceDecoder.ReadResourceString (13412) : ResourceDecoder.ReadResourceString (13360);

				// Each part is mirrored horizontally but keeps a positive ScaleY, and its first
				// subview is re-imaged with the facing's state.
				foreach (var c in new List<ObjectView>{tyres_b, tyres_f, window_b, window_f, panel_b, panel_f}) {
					c.Object.StringValue (ResourceDecoder.ReadResourceString (10790), stopstatus);
					if (facing_left) {
						(c as CocosSharp.CCNode).ScaleX = -Math.Abs ((c as CocosSharp.CCNode).ScaleX);
					} else {
						(c as CocosSharp.CCNode).ScaleX = Math.Abs ((c as CocosSharp.CCNode).ScaleX);
					}
					(c as CocosSharp.CCNode).ScaleY = Math.Abs ((c as CocosSharp.CCNode).ScaleX);
					if (c.GetSubviewList ().Count <= 0) continue;
					var io = (ObjectView)c.GetSubviewList ()[0];
					io.Object.Position_state = position_state;
					io.UpdateImage ();
				}

				// Schoolbus_init runs only when the facing differs from the one stored last time,
				// after the parts above are restyled.
				if (os.Object.Bool (ResourceDecoder.ReadResourceString (15392)) != facing_left) {
					os.Object.BoolValue (ResourceDecoder.ReadResourceString (15392), facing_left);
					Schoolbus_init (os);
				}

				foreach (var xfd in os.CollectDescendants ()) {
					if (xfd.GetSubviewList ().Count <= 0) continue;
					ObjectView childobj = xfd.GetSubviewList ()[0] as ObjectView;
					if (childobj == null) continue;
					if (!childobj.Object.IsType (ResourceDecoder.ReadResourceString (10766))) continue;
					// Matching children get a small drift in the facing direction and are moved
					// back to their centre, shifted 44 when facing left.
					childobj.Object.Vector_x = facing_left ? -0.1f : 0.1f;
					childobj.SetLogicalPosition (childobj.Object.Center);
					if (facing_left) {
						childobj.SetLogicalPosition (new CocosSharp.CCPoint (childobj.Object.Center.X + 44, childobj.Object.Center.Y));
					}
				}

				float gone = 0f;
				// The sum telescopes to x[0] - x[4]; e.g. 520 and 480 give 40, so target_speed is
				// 1.8.
				if (schoolbus_xs != null && schoolbus_xs.Count > 5) {
					for (int i = 1; i < 5; i++) {
						gone += schoolbus_xs [i - 1].IntValue () - schoolbus_xs [i].IntValue ();
					}
				}

				AudioPlayer engine = os.RoomView.GetSound (ResourceDecoder.ReadResourceString (12706), true);
				float speed = os.Object.Value (ResourceDecoder.ReadResourceString (15350));
				engine.Looping = true;
				float target_speed = Math.Abs (gone) / 50f + 1f;
				// Speed moves at most 0.01 per call, so it eases toward the target instead of
				// jumping.
				if (speed < target_speed - 0.01) {
					speed += 0.01f;
				} else if (speed > target_speed + 0.01) {
					speed -= 0.01f;
				}
				os.Object.ValueValue (ResourceDecoder.ReadResourceString (15350), (double)speed);
				// Volume may drop at once but rises by at most 0.05 per call, then is clamped to
				// 0..1.
				float volume = speed - 0.5f;
				if (volume > engine.Volume)
					volume = engine.Volume + 0.05f;
				volume = Math.Min (volume, 1f);
				volume = Math.Max (volume, 0f);
				engine.Volume = volume;
				engine.Position = speed;

				if (os.Object.Moving)
					return;

				// Depth is the centre y plus half the scaled height, and it sets the draw layer.
				os.Object.Depth = os.Object.Center.Y + os.Object.Height * (os as CocosSharp.CCNode).ScaleY / 2f;
				os.layoutController.SetLayerIndex (200 * (int)os.Object.Depth);

				// Decay is scaled to frame time in 0.02 steps; a 0.04 delta gives 0.95^2, about
				// 0.90.
				double count = AnimationPlayer.ComputeFrameDelta () / 0.02;
				float deceleration = 0.95f;
				bool braking = false;

				if (os.Object.Center.X < 0f) {
					// With a neighbouring tile to the left, the bus may drive off and is stopped
					// past -500; otherwise leftward motion brakes, and rest or rightward motion
					// becomes a push of 6 back in.
					if ((os as CocosSharp.CCNode).ScaleY > 0.99 && DeviceReport.GetInstance ().GetAdjacentTile (os.Object.Room, -1, 0) != null) {
						if (os.Object.Vector_x < -1 && os.GetLogicalPosition ().X < -500f) {
							os.Object.Vector_x = 0;
						}
					} else if (os.Object.Vector_x < 0f) {
						braking = true;
					} else {
						os.Object.Vector_x = 6;
					}
				}
				// Same edge rule on the right, with a stop past 1524.
				if (os.Object.Center.X > os.Object.Room.GetScaleFactor ()) {
					if (DeviceReport.GetInstance ().GetAdjacentTile (os.Object.Room, 1, 0) != null) {
						if (os.Object.Vector_x > 1 && os.GetLogicalPosition ().X > 1524f) {
							os.Object.Vector_x = 0;
						}
					} else if (os.Object.Vector_x > 0f) {
						braking = true;
					} else {
						os.Object.Vector_x = -6;
					}
				}

				if (braking)
					deceleration = 0.8f;
				os.Object.Vector_x = os.Object.Vector_x * (float)Math.Pow (deceleration, count);
				// Tiny velocities snap to zero so the bus settles.
				if (Math.Abs (os.Object.Vector_x) < 0.01) {
					os.Object.Vector_x = 0;
				}
				os.Object.Center = new CocosSharp.CCPoint (os.Object.Center.X + os.Object.Vector_x, os.Object.Center.Y);
				os.SetLogicalPosition (new CocosSharp.CCPoint (os.Object.Center.X, os.GetLogicalPosition ().Y));
			}
		}
	}
}
