/*
 * Advances one step of a dog object's behaviour and stores every result back on dog.Object as
 * named values, bools, strings and timestamps, keyed by strings from Resources.ResourceDecoder, so
 * each call picks up from where the last one stopped. A fractional-second phase taken from the
 * clock makes poses alternate at several fixed rates. One short path runs while the object is
 * neither held nor moving and value 14758 lies strictly between 11 and 86; it only alternates two
 * poses and counts down. Otherwise the full path runs: counters tick down, a pending action string
 * (25786) and a current action string (25808) are scheduled and fired by timestamps, and the dog
 * walks or runs toward stored targets or the view that FindFoodFor returns. It then may play a
 * sound, calls Animations.Gravity and refreshes the image.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using TimeStamps;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Dog(ObjectView dog)
		{
			// Ticks are 100 ns units, so dividing by 10,000,000 gives seconds, and subtracting the
			// floor keeps only the fraction in [0, 1). For example, 12.375 s becomes 0.375; every
			// alternation below multiplies this phase.
			double num = DateTime.UtcNow.Ticks / 10000000.0;
			num -= Math.Floor(num);
			CCPoint center = dog.Object.Center;
			// While room property 5516 is true, counter 25928 is pinned to 100 on every call. num2
			// then stays at 100, so the thresholds at 50 further down always take their high
			// branch.
			bool flag = dog.Object.Room.GetProperties().GetValue(Resources.ResourceDecoder.ReadResourceString(5516)).BoolValue();
			if (flag)
			{
				dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(25928), 100.0);
			}
			// num2 is read before the decrement is stored, so later tests see the value from
			// before this call. With the room flag set, 100 is read and 99 is stored, and the next
			// call writes 100 again.
			int num2 = (int)dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(25928));
			if (num2 > 0)
			{
				dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(25928), (double)(num2 - 1));
			}
			// The short path below subtracts 0.5 per call, so a value of 85 stays in range for 148
			// calls before reaching 11 and falling through to the full path.
			float num3 = dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(14758));
			bool flag2 = !dog.Object.Held && !dog.Object.Moving;
			bool flag3 = num3 < 86f && num3 > 11f;
			if (flag2 && flag3)
			{
				float num4 = dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(25946));
				// Twelve slots per second with odd slots chosen, so the two poses swap every 1/12
				// s.
				bool flag5 = (int)(num * 12.0) % 2 > 0;
				if (flag5)
				{
					dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25958);
				}
				else
				{
					dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25974);
				}
				dog.UpdateImage();
				dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(14758), num3 - 0.5);
				// Bool 25992 records that the short path ran; the full path clears it once and
				// resets the pose to 19738 on the first call after this path ends.
				dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(25992), true);
				// Value 25946 stops decrementing once it is 5 or less; from 5.5 it drops once to
				// 4.5 and then stays.
				bool flag6 = num4 > 5f;
				if (flag6)
				{
					dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(25946), (double)(num4 - 1f));
				}
				// The short path returns right after gravity, so none of the timers, targets or
				// sounds below advance during it.
				Animations.Gravity(dog);
				return;
			}
			// Timestamp 25844 is set if it has none, so the later idle check can always cast it to
			// DateTime.
			bool flag7 = dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25844)).Date() == null;
			if (flag7)
			{
				dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25844), new TimeStamp(DateTime.UtcNow));
			}
			bool flag8 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(25992));
			if (flag8)
			{
				dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(25992), false);
				dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
			}
			// num5 counts down by one per full-path call and stops at zero; it raises the sound
			// chance further down while it is positive.
			int num5 = (int)dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(25908));
			if (num5 > 0)
			{
				dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(25908), (double)(num5 - 1));
			}
			// Pose 26012 is only set at the end of the method as an idle alternation, so it is
			// turned back into 19738 here at the start of the next call.
			bool flag9 = !dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(26012));
			if (!flag9)
			{
				dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
			}
			// After a sound starts, timestamp 26034 is stamped. For 0.3 s any pose containing
			// 26022 returns early, with no gravity and no image refresh, so the pose stays as it
			// is.
			bool flag10 = dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(26022));
			if (flag10)
			{
				DateTime utcNow = DateTime.UtcNow;
				DateTime dateTime = (DateTime)dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26034)).Date();
				TimeSpan timeSpan = utcNow.Subtract(dateTime);
				bool flag11 = timeSpan.TotalSeconds < 0.3;
				if (flag11)
				{
					return;
				}
			}
			// A pose containing 5942 is only kept while moving; once motion stops it falls back to
			// 19738.
			bool flag12 = !dog.Object.Moving && dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(5942));
			if (flag12)
			{
				dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
			}
			// When held by anything other than types 5042 or 26054, the pose is marked with 25826
			// unless it already contains it.
			bool flag13 = dog.Object.Held && !dog.Object.Held_by.IsType(Resources.ResourceDecoder.ReadResourceString(5042)) && !dog.Object.Held_by.IsType(Resources.ResourceDecoder.ReadResourceString(26054)) && !dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(25826));
			if (flag13)
			{
				dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25826);
			}
			// A pose containing 25826 is always replaced by 13412 or 13360 here, depending on
			// whether it also contains 13320, so 25826 never lasts past this step.
			bool flag14 = dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(25826));
			if (flag14)
			{
				bool flag15 = dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(13320));
				if (flag15)
				{
					dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(13412);
				}
				else
				{
					dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(13360);
				}
			}
			bool flag16 = !dog.Object.Held;
			if (flag16)
			{
				// The layer index is lowered by 100 from its current value on each call while not
				// held.
				dog.layoutController.SetLayerIndex(dog.layoutController.GetLayerIndex() - 100);
			}
			bool moving = dog.Object.Moving;
			if (moving)
			{
				// Restamping 25844 while moving means the 2 s idle delay below counts from when
				// motion stops. Both action strings are reset to 19738 so no queued action
				// survives being moved.
				dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25844), new TimeStamp(DateTime.UtcNow));
				dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(19738));
				dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(19738));
				// Below a logical Y of 560, pose 25866 becomes 5942. Otherwise poses 25866 and
				// 5942 alternate by 80-unit X bands; X = 170 gives band 2, which is even, so the
				// pose becomes 26076.
				bool flag17 = dog.GetLogicalPosition().Y < 560f;
				if (flag17)
				{
					bool flag18 = dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(25866));
					if (flag18)
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(5942);
					}
				}
				else
				{
					bool flag19 = dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(25866)) || dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(5942));
					if (flag19)
					{
						dog.Object.Position_state = ((int)(dog.GetLogicalPosition().X / 80f) % 2 == 0) ? Resources.ResourceDecoder.ReadResourceString(26076) : Resources.ResourceDecoder.ReadResourceString(25866);
					}
				}
				// Facing flag 26090 only changes when Vector_x goes past ±4; between those limits
				// the previous facing is kept.
				bool flag21 = dog.Object.Vector_x < -4f;
				if (flag21)
				{
					dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(26090), true);
				}
				else
				{
					bool flag22 = dog.Object.Vector_x > 4f;
					if (flag22)
					{
						dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(26090), false);
					}
				}
				bool flag23 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090));
				if (flag23)
				{
					dog.Object.State = Resources.ResourceDecoder.ReadResourceString(26110);
				}
				else
				{
					dog.Object.State = Resources.ResourceDecoder.ReadResourceString(26124);
				}
				dog.UpdateImage();
			}
			else
			{
				// An action 26140 that started more than 5 s ago (timestamp 26160) is dropped:
				// both strings and the pose return to 19738.
				bool flag24 = dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25808)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(26140));
				if (flag24)
				{
					DateTime utcNow = DateTime.UtcNow;
					DateTime dateTime = (DateTime)dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26160)).Date();
					TimeSpan timeSpan = utcNow.Subtract(dateTime);
					bool flag25 = timeSpan.TotalSeconds > 5.0;
					if (flag25)
					{
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(19738));
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(19738));
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
					}
				}
				// With ?., a null string gives a null length, the comparison is false and the
				// negation is true. So both null and empty mean no pending action and lead to the
				// scheduling branch.
				bool flag26 = !(dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25786))?.Length > 0);
				if (flag26)
				{
					// Held by type 26186 in pose 13412 queues 13776 in both strings, due in 3 plus
					// NextRandom() % 5 seconds, i.e. 3 to 7 s when the random value is
					// non-negative.
					bool flag27 = dog.Object.Held && dog.Object.Held_by.IsType(Resources.ResourceDecoder.ReadResourceString(26186)) && dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(13412));
					if (flag27)
					{
						dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25878), new TimeStamp(DateTime.UtcNow.AddSeconds((double)(3 + Utilities.PlatformHelper.NextRandom() % 5))));
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(13776));
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(13776));
					}
					// Free, with zero velocity, in pose 19738 and idle for more than 2 s since
					// timestamp 25844, a next action is chosen. In debug mode a remainder of 6 to
					// 9 (4 in 10) picks 26210, otherwise 25866. Outside debug a remainder of 8 or
					// 9 (2 in 10) picks 26210, otherwise 13776.
					bool flag28 = !dog.Object.Held && dog.Object.Vector_squared == 0f && dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(19738));
					if (flag28)
					{
						DateTime utcNow = DateTime.UtcNow;
						DateTime dateTime = (DateTime)dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25844)).Date();
						TimeSpan timeSpan = utcNow.Subtract(dateTime);
						bool flag29 = timeSpan.TotalSeconds > 2.0;
						if (flag29)
						{
							bool flag30 = App.Options.DeviceReport.GetIsDebugMode();
							if (flag30)
							{
								bool flag31 = Utilities.PlatformHelper.NextRandom() % 10 > 5;
								if (flag31)
								{
									dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(26210));
								}
								else
								{
									dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(25866));
								}
							}
							else
							{
								bool flag32 = Utilities.PlatformHelper.NextRandom() % 10 > 7;
								if (flag32)
								{
									dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(26210));
								}
								else
								{
									dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(13776));
								}
							}
							// Due time 25878 is now if the current action is 26140. Otherwise,
							// with num2 below 50 it is 2 + (r % 90) / 30 seconds; integer division
							// gives 0 to 2, so 2 to 4 s. With num2 at 50 or more it is 0.4 s.
							bool flag33 = dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25808)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(26140));
							if (flag33)
							{
								dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25878), new TimeStamp(DateTime.UtcNow));
							}
							else
							{
								bool flag34 = num2 < 50;
								if (flag34)
								{
									dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25878), new TimeStamp(DateTime.UtcNow.AddSeconds((double)(2 + Utilities.PlatformHelper.NextRandom() % 90 / 30))));
								}
								else
								{
									dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25878), new TimeStamp(DateTime.UtcNow.AddSeconds(0.4)));
								}
							}
						}
					}
					bool flag35 = !dog.Object.Held && dog.Object.Vector_squared == 0f;
					if (flag35)
					{
						// Resting free and still in pose 13412 queues 25866, due in 3 to 7 s when
						// num2 is at most 50, or in 1 s above that.
						bool flag36 = !dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(13412));
						if (!flag36)
						{
							dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(25866));
							dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25878), new TimeStamp((num2 <= 50) ? DateTime.UtcNow.AddSeconds((double)(3 + Utilities.PlatformHelper.NextRandom() % 5)) : DateTime.UtcNow.AddSeconds(1.0)));
						}
					}
					// When the current action string holds the reset value 19738, it takes the
					// pending action and 26160 is stamped. The 5 s and 2 s checks elsewhere
					// measure from this stamp.
					bool flag37 = dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25808)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(19738));
					if (flag37)
					{
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25786)));
						dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26160), new TimeStamp(DateTime.UtcNow));
					}
				}
				else
				{
					// The as DateTime? cast makes a missing or non-DateTime due time give null, so
					// the comparison is false and the pending action waits.
					bool flag38 = (dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25878)).Date() as DateTime?) < DateTime.UtcNow;
					if (flag38)
					{
						// A due 26210 is consumed, and the pose becomes 13412.
						bool flag39 = dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25786)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(26210));
						if (flag39)
						{
							dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(19738));
							dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(13412);
						}
						// A due 13776 is consumed when held. When free in debug mode or under the
						// room flag it is cleared to 19738. Otherwise it is left pending and
						// rescheduled 3 to 7 s ahead, so it fires again.
						bool flag40 = dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25786)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(13776));
						if (flag40)
						{
							bool held = dog.Object.Held;
							if (held)
							{
								dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(13776);
								dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(19738));
							}
							else
							{
								bool flag41 = App.Options.DeviceReport.GetIsDebugMode() | flag;
								if (flag41)
								{
									dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
									dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(19738));
								}
								else
								{
									dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(13776);
									dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(25878), new TimeStamp(DateTime.UtcNow.AddSeconds((double)(3 + Utilities.PlatformHelper.NextRandom() % 5))));
								}
							}
						}
						bool flag42 = !dog.Object.Held;
						if (flag42)
						{
							// A due 25866 is consumed when free. The pose ends as 22678 if the
							// current action is 22678, which happens when no food is found and
							// num2 is at least 50; otherwise it ends as 25866.
							bool flag43 = !dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25786)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(25866));
							if (!flag43)
							{
								dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(19738));
								dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25866);
								dog.Object.Position_state = (dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25808)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(22678)) ? Resources.ResourceDecoder.ReadResourceString(22678) : Resources.ResourceDecoder.ReadResourceString(25866));
								ObjectView objectView = Animations.FindFoodFor(Resources.ResourceDecoder.ReadResourceString(26220), dog);
								bool flag44 = objectView != null;
								if (flag44)
								{
									DHObject @object = objectView.Object;
									// The food's logical position is converted from its parent
									// node into room coordinates so it can be compared with
									// dog.Object.Center.
									CCPoint ccpoint = objectView.GetParentNode().ConvertPointBetween(objectView.GetLogicalPosition(), objectView.RoomView);
									// num11 is an X inset 20 units from the dog's edge on its
									// facing side. With Center.X 300, width 100 and facing flag
									// set: 300 - 50 + 20 = 270.
									float num11 = dog.Object.Center.X + (dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090)) ? (-dog.Object.Width / 2f + 20f) : (dog.Object.Width / 2f - 20f));
									// When num11 is within half the food's width and depths differ
									// by less than 7, Eat is tried. The method returns whether or
									// not Eat succeeds, skipping movement, gravity and the image
									// refresh for this call.
									bool flag45 = Math.Abs(num11 - ccpoint.X) < @object.Width / 2f && Math.Abs(dog.Object.Depth - @object.Depth) < 7f;
									if (flag45)
									{
										Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(26238));
										bool flag46 = Interactions.Eat(dog, dog.RoomView.FindViewForObject(@object));
										if (flag46)
										{
											dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25958);
											dog.UpdateImage();
											dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(25958));
											dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26160), new TimeStamp(DateTime.UtcNow));
										}
										return;
									}
									// When already within 20 units horizontally but not close
									// enough in depth, the target steps 20 to 49 units further on
									// the facing side. Otherwise it is pulled back toward the dog
									// by width/2 - 30, and the dog faces it. Food at 500 with
									// Center.X 300 and width 100 gives 480 and faces right.
									float num4 = ccpoint.X;
									bool flag47 = Math.Abs(num11 - ccpoint.X) < 20f;
									if (flag47)
									{
										bool flag48 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090));
										if (flag48)
										{
											num4 = num11 - 20f - Utilities.PlatformHelper.NextRandom() % 30;
										}
										else
										{
											num4 = num11 + 20f + Utilities.PlatformHelper.NextRandom() % 30;
										}
									}
									else
									{
										bool flag49 = num4 > dog.Object.Center.X;
										if (flag49)
										{
											num4 -= dog.Object.Width / 2f - 30f;
										}
										else
										{
											num4 += dog.Object.Width / 2f - 30f;
										}
										dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(26090), num4 < dog.Object.Center.X);
									}
									dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(26266), (double)num4);
									// Value 26282 is the Y target that the movement steps approach
									// one unit at a time: the food's depth minus half the dog's
									// height minus 5.
									dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(26282), (double)(@object.Depth - dog.Object.Height / 2f - 5f));
									// 25808 and its stamp are only written when the current action
									// is not already 26140, so the 5 s give-up timer starts at the
									// first sighting, not at each retarget.
									bool flag50 = !dog.Object.String(Resources.ResourceDecoder.ReadResourceString(25808)).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(26140));
									if (flag50)
									{
										dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(26140));
										dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26160), new TimeStamp(DateTime.UtcNow));
									}
								}
								else
								{
									// With no food, the action is 22678 when num2 is at least 50,
									// else 25866. A remainder below 40 (40 in 100) flips facing,
									// and the step is 50 to 249 units.
									bool flag51 = num2 >= 50;
									if (flag51)
									{
										dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(22678));
									}
									else
									{
										dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(25866));
									}
									dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26160), new TimeStamp(DateTime.UtcNow));
									bool flag52 = Utilities.PlatformHelper.NextRandom() % 100 < 40;
									if (flag52)
									{
										dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(26090), !dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090)));
									}
									float num13 = Utilities.PlatformHelper.NextRandom() % 200 + 50;
									dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(26266), (double)dog.Object.Center.Y);
									// A Y target of 0 when num2 is below 50 turns off the vertical
									// nudging below, which requires a target above zero. Otherwise
									// the target is a remainder from -5 to 4.
									dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(26282), (double)((num2 < 50) ? 0 : (Utilities.PlatformHelper.NextRandom() % 10 - 5)));
									bool flag53 = !dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090));
									if (flag53)
									{
										float num6 = dog.Object.Center.X + num13;
										// Targets are clamped 100 units inside the room: Center.X
										// 900 with a step of 150 and scale factor 1000 gives
										// min(900, 1050) = 900.
										num6 = Math.Min(dog.Object.Room.GetScaleFactor() - 100f, num6);
										dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(26266), (double)num6);
									}
									else
									{
										float val = dog.Object.Center.X - num13;
										val = Math.Max(100f, val);
										dog.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(26266), (double)val);
									}
								}
							}
						}
					}
				}
				// Poses 25958 and 25974 swap every 1/3 s and end 2 s after stamp 26160, returning
				// the pose and current action to 19738.
				bool flag54 = dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(25958)) || dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(25974));
				if (flag54)
				{
					bool flag55 = (int)(num * 3.0) % 2 > 0;
					if (flag55)
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25958);
					}
					else
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25974);
					}
					DateTime utcNow = DateTime.UtcNow;
					DateTime dateTime = (DateTime)dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26160)).Date();
					TimeSpan timeSpan = utcNow.Subtract(dateTime);
					bool flag56 = timeSpan.TotalSeconds > 2.0;
					if (flag56)
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25808), Resources.ResourceDecoder.ReadResourceString(19738));
					}
				}
				bool flag57 = dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(25866)) || dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(26076));
				if (flag57)
				{
					// The walking gait alternates by 25-unit X bands at speed 2. The pose stops at
					// 19738 once Center.X passes target 26266 in the facing direction.
					bool flag58 = (int)(dog.GetLogicalPosition().X / 25f) % 2 == 0;
					if (flag58)
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(25866);
					}
					else
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(26076);
					}
					float num7 = dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26266));
					bool flag59 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090));
					if (flag59)
					{
						dog.Object.Vector_x = -2f;
						bool flag60 = dog.Object.Center.X < num7;
						if (flag60)
						{
							dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
							dog.Object.Vector_x = 0f;
						}
					}
					else
					{
						dog.Object.Vector_x = 2f;
						bool flag61 = dog.Object.Center.X > num7;
						if (flag61)
						{
							dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
							dog.Object.Vector_x = 0f;
						}
					}
					// If the dog stopped with its Y more than 2 units from a positive Y target,
					// 25866 is queued again to keep correcting.
					bool flag62 = dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(19738)) && dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282)) > 0f && (double)Math.Abs(dog.Object.Center.Y - dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282))) > 2.0;
					if (flag62)
					{
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(25866));
					}
					// With bool 13482 set, Center.Y moves one unit per call toward the Y target.
					bool flag63 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(13482)) && dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282)) > 0f;
					if (flag63)
					{
						bool flag64 = dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282)) < dog.Object.Center.Y;
						if (flag64)
						{
							dog.Object.Center = new CCPoint(dog.Object.Center.X, dog.Object.Center.Y - 1f);
						}
						else
						{
							dog.Object.Center = new CCPoint(dog.Object.Center.X, dog.Object.Center.Y + 1f);
						}
					}
				}
				bool flag65 = dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(22678)) || dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(26300));
				if (flag65)
				{
					// Same scheme as the walking stage, with 35-unit bands and speed 5.
					bool flag66 = (int)(dog.GetLogicalPosition().X / 35f) % 2 == 0;
					if (flag66)
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(22678);
					}
					else
					{
						dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(26300);
					}
					float num8 = dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26266));
					bool flag67 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090));
					if (flag67)
					{
						dog.Object.Vector_x = -5f;
						bool flag68 = dog.Object.Center.X < num8;
						if (flag68)
						{
							dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
							dog.Object.Vector_x = 0f;
						}
					}
					else
					{
						dog.Object.Vector_x = 5f;
						bool flag69 = dog.Object.Center.X > num8;
						if (flag69)
						{
							dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
							dog.Object.Vector_x = 0f;
						}
					}
					bool flag70 = dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(19738)) && dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282)) > 0f && (double)Math.Abs(dog.Object.Center.Y - dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282))) > 2.0;
					if (flag70)
					{
						dog.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(25786), Resources.ResourceDecoder.ReadResourceString(25866));
					}
					bool flag71 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(13482)) && dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282)) > 0f;
					if (flag71)
					{
						bool flag72 = dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26282)) < dog.Object.Center.Y;
						if (flag72)
						{
							dog.Object.Center = new CCPoint(dog.Object.Center.X, dog.Object.Center.Y - 1f);
						}
						else
						{
							dog.Object.Center = new CCPoint(dog.Object.Center.X, dog.Object.Center.Y + 1f);
						}
					}
				}
				// Running at ±5 passes the ±4 limits and updates facing, while walking at ±2
				// leaves facing as the target choice set it.
				bool flag73 = dog.Object.Vector_x < -4f;
				if (flag73)
				{
					dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(26090), true);
				}
				else
				{
					bool flag74 = dog.Object.Vector_x > 4f;
					if (flag74)
					{
						dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(26090), false);
					}
				}
				bool flag75 = dog.Object.Bool(Resources.ResourceDecoder.ReadResourceString(26090));
				if (flag75)
				{
					dog.Object.State = Resources.ResourceDecoder.ReadResourceString(26110);
				}
				else
				{
					dog.Object.State = Resources.ResourceDecoder.ReadResourceString(26124);
				}
				// Idle pose 19738 shows 26012 during odd sixths of a second; the reset at the top
				// of the next call produces the alternation.
				bool flag76 = dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(19738)) && (int)(num * 6.0) % 2 > 0;
				if (flag76)
				{
					dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(26012);
				}
				// Sound chance: r % 1000 above 990 - 2·num5. With num5 at 0 that is 9 in 1000, and
				// at 10 it is 29 in 1000. No sound is picked while one is playing.
				bool flag77 = !dog.SoundPlaying && Utilities.PlatformHelper.NextRandom() % 1000 > 990 - num5 * 2;
				bool flag78 = !dog.Object.Moving && dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(13412));
				if (flag78)
				{
					// Poses 13412 and 13360 change to their variants every other quarter second,
					// with the sound-chance result choosing which variant.
					bool flag79 = (int)(num * 4.0) % 2 > 0;
					if (flag79)
					{
						dog.Object.Position_state = (flag77 ? Resources.ResourceDecoder.ReadResourceString(26342) : Resources.ResourceDecoder.ReadResourceString(26312));
					}
				}
				bool flag80 = !dog.Object.Moving && dog.Object.Position_state.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(13360));
				if (flag80)
				{
					bool flag81 = (int)(num * 4.0) % 2 > 0;
					if (flag81)
					{
						dog.Object.Position_state = (flag77 ? Resources.ResourceDecoder.ReadResourceString(26410) : Resources.ResourceDecoder.ReadResourceString(26378));
					}
				}
				if (flag77 && dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(26022)))
				{
					// The sound name is 26022 followed by a digit 1 to 3 for non-negative random
					// values. Stamping 26034 starts the 0.3 s early return at the top.
					dog.ChangeSound(Resources.ResourceDecoder.ReadResourceString(26022) + (Utilities.PlatformHelper.NextRandom() % 3 + 1).ToString());
					dog.PlaySound();
					dog.Object.ObjectValue(Resources.ResourceDecoder.ReadResourceString(26034), new TimeStamp(DateTime.UtcNow));
				}
				bool flag82 = false;
				// Depth, scale and surface are captured before gravity, so they can be restored if
				// gravity moves the dog off a surface with bool 26448.
				float z = dog.Object.Depth;
				float num9 = dog.GetScaleXValue();
				DHObject onSurface = dog.Object.OnSurface;
				if (dog.Object.OnSurface != null && dog.Object.OnSurface.Bool(Resources.ResourceDecoder.ReadResourceString(26448)))
				{
					flag82 = true;
				}
				Animations.Gravity(dog);
				if (flag82 && (dog.Object.OnSurface == null || !dog.Object.OnSurface.Bool(Resources.ResourceDecoder.ReadResourceString(26448))))
				{
					dog.Object.Depth = z;
					// center was captured at the start of the call, before this call's nudges, so
					// restoring it also undoes them; the layer becomes depth × 200.
					dog.Object.Center = center;
					dog.SetLogicalPosition(dog.Object.Center);
					dog.layoutController.SetLayerIndex((int)z * 200);
					dog.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(19738);
					dog.Object.Vector_x = 0f;
					dog.Object.Vector_y = 0f;
					dog.Object.OnSurface = onSurface;
					dog.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(13482), true);
					dog.ApplyUniformScale(num9);
				}
				// A positive value 26468 with a pose containing 13776 fixes both layer and depth:
				// 3 gives layer 600 and depth 3.
				int num10 = (int)dog.Object.Value(Resources.ResourceDecoder.ReadResourceString(26468));
				bool flag83 = num10 > 0 && dog.Object.Position_state.Contains(Resources.ResourceDecoder.ReadResourceString(13776));
				if (flag83)
				{
					dog.layoutController.SetLayerIndex(num10 * 200);
					dog.Object.Depth = (float)num10;
				}
				dog.UpdateImage();
			}
		}
	}
}
