/*
 * Runs one animation step for a car view. It looks up the car's wheel, body-detail and brake-light
 * child views and shakes the car while something sits on detail1 or detail3, keeping an engine
 * flag in step with that. It records recent X positions to decide which way the car faces, then
 * mirrors the car, wheels and details to match, and tunes the looping engine sound from recent
 * movement. Only when the car is not flagged as moving does it set depth and layer, damp velocity,
 * handle the room edges and advance the car.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using ExtensionMethods;
using App.Options;
using App.Playback;
using AnimationPlayback;
using BoxingTypes;
using Collections2;
using Resources;
using Utilities;


namespace BriroVia
{
	partial class Animations
	{
		//Анимаций машины 
		public static void Car(ObjectView car)
		{
			ObjectView 
				wheel1,
				wheel2,
				detail1,
				detail2,
				detail3,
				detail4,
				detail5,
				detail6,
				detail7,
				brake_light;
			
			// A missing first wheel ends the step before any car state is changed.
			wheel1 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(15148));
			if (wheel1 == null)
				return;
			wheel2 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(15190));
			detail1 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(14804));
			detail2 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(14898));
			detail3 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(14936));
			detail4 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(14974));
			detail7 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(15104));
			detail5 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(15018));
			detail6 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(15066));
			brake_light = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(15274));
			
			// Starting speed, compared near the end with the current speed to decide whether the
			// brake light shows.
			float startSpeed = Math.Abs(car.Object.Vector_x);
			bool engineOn = car.Object.Bool(ResourceDecoder.ReadResourceString(12150));
			
			if (detail1.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != null
				|| detail3.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != null)
			{
				if (!engineOn)
				{
					car.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
					car.RoomView.GetSound(ResourceDecoder.ReadResourceString(15364), true);
				}
				// The shake is the random value modulo 2 divided by 2.5, so a remainder of 1 gives
				// 0.4. The body moves by +shake and the wheels by -shake, so they jitter against
				// each other.
				float shake = PlatformHelper.NextRandom() % 2 / 2.5f;
				car.SetLogicalPosition(new CCPoint(car.GetLogicalPosition().X, car.Object.Center.Y + shake));
				wheel1.SetLogicalPosition(new CCPoint(wheel1.GetLogicalPosition().X, wheel1.Object.Center.Y - shake));
				wheel2.SetLogicalPosition(new CCPoint(wheel2.GetLogicalPosition().X, wheel2.Object.Center.Y - shake));
			}
			else if (engineOn)
			{
				car.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
			}
			
			object stored = car.Object.ObjectValue(ResourceDecoder.ReadResourceString(14818));
			ObjectList history = stored as ObjectList;
			if (history != null)
			{
				// History is newest first and capped at 30 entries. Shift compares the current X
				// with the oldest kept entry, so a move of more than 200 in either direction
				// across that window sets the facing flag.
				history.Insert(0, ValueBoxer.Box((int)car.GetLogicalPosition().X));
				if (history.Count > 30)
				{
					history.RemoveAt(history.Count - 1);
					int shift = (int)car.GetLogicalPosition().X - MyExtensions.IntValue(history[history.Count - 1]);
					if (car.Object.Moving)
					{
						if (shift > 200)
							car.Object.BoolValue(ResourceDecoder.ReadResourceString(13320), false);
						else if (shift < -200)
							car.Object.BoolValue(ResourceDecoder.ReadResourceString(13320), true);
					}
				}
			}
			
			bool flipped = car.Object.Bool(ResourceDecoder.ReadResourceString(13320));
			if (!flipped)
			{
				((CCNode)car).ScaleX = Math.Abs(((CCNode)car).ScaleX);
				// The wheel angle comes from X divided by the current ScaleY, truncated and taken
				// mod 360. For example, X 900 at ScaleY 1 gives 180. ScaleY is only reset after
				// this line.
				float angle = (int)(car.GetLogicalPosition().X / ((CCNode)car).ScaleY) % 360;
				wheel2.SetRotationDegrees(angle);
				wheel1.SetRotationDegrees(angle);
				((CCNode)car).ScaleY = ((CCNode)car).ScaleX;
			}
			else
			{
				((CCNode)car).ScaleX = -Math.Abs(((CCNode)car).ScaleX);
				((CCNode)car).ScaleY = -((CCNode)car).ScaleX;
				// When flipped, ScaleY has just been made positive again, and the angle is negated
				// so the wheels turn the other way.
				float angle = -(int)(car.GetLogicalPosition().X / ((CCNode)car).ScaleY) % 360;
				wheel2.SetRotationDegrees(angle);
				wheel1.SetRotationDegrees(angle);
			}
			
			// Both values depend only on facing and are pushed to every detail and its first
			// subview below.
			string image = flipped ? ResourceDecoder.ReadResourceString(13320) : ResourceDecoder.ReadResourceString(13332);
			string state = flipped ? ResourceDecoder.ReadResourceString(13412) : ResourceDecoder.ReadResourceString(13360);
			
			List<ObjectView> list=new List<ObjectView>();
			list.Add(detail1);
			list.Add(detail2);
			list.Add(detail3);
			list.Add(detail4);
			list.Add(detail5);
			list.Add(detail6);
			list.Add(detail7);
			
			//Тело машинки
			foreach (var v in list) 
			{
				v.Object.StringValue(ResourceDecoder.ReadResourceString(10790), image);
				((CCNode)v).ScaleX = flipped ? -Math.Abs(((CCNode)v).ScaleX) : Math.Abs(((CCNode)v).ScaleX);
				((CCNode)v).ScaleY = Math.Abs(((CCNode)v).ScaleX);
				if (v.GetSubviewList().Count > 0)
				{
					ObjectView inner = (ObjectView)v.GetSubviewList()[0];
					inner.Object.Position_state = state;
					inner.UpdateImage();
				}
			}
			
			// The flag under this key remembers the last facing, so Car_init runs only when the
			// facing changes.
			if (car.Object.Bool(ResourceDecoder.ReadResourceString(15392)) != flipped)
			{
				car.Object.BoolValue(ResourceDecoder.ReadResourceString(15392), flipped);
				Car_init(car);
			}
			
			float distance = 0f;
			// The four differences telescope to history[0] minus history[4]. For example,
			// positions 100, 90, 80, 70, 60 give 40.
			if (history != null && history.Count > 5)
			{
				for (int i = 1; i < 5; i++)
					distance += MyExtensions.IntValue(history[i - 1]) - MyExtensions.IntValue(history[i]);
			}
			
			AudioPlayer engine = car.RoomView.GetSound(ResourceDecoder.ReadResourceString(12706), true);
			float pitch = car.Object.Value(ResourceDecoder.ReadResourceString(15350));
			engine.Looping = true;
			// With distance 40, the target is 1.8. The stored pitch creeps 0.01 per step toward it
			// and stays put within 0.01.
			float target = Math.Abs(distance) / 50f + 1f;
			if (pitch < target - 0.01)
				pitch += 0.01f;
			else if (pitch > target + 0.01)
				pitch -= 0.01f;
			// Saved before the engine-off branch overwrites the local pitch, so that overwrite is
			// not stored.
			car.Object.ValueValue(ResourceDecoder.ReadResourceString(15350), (double)pitch);
			
			float volume = engine.Volume;
			if (car.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
			{
				// With the engine on, volume drops immediately but rises at most 0.05 per step.
				// With it off, volume fades 0.01 per step and pitch follows it.
				volume = pitch - 0.5f;
				if (volume > engine.Volume)
					volume = engine.Volume + 0.05f;
			}
			else
			{
				volume -= 0.01f;
				pitch = volume + 0.5f;
			}
			volume = Math.Min(volume, 1f);
			volume = Math.Max(volume, 0f);
			engine.Volume = volume;
			engine.Position = pitch;
			
			// The light shows only while the car slows down and is still faster than 0.1.
			brake_light.SetHidden(Math.Abs(car.Object.Vector_x) > startSpeed || Math.Abs(car.Object.Vector_x) < 0.1);
			if (car.Object.Moving)
				return;
			
			// Depth is the car's lower edge, center plus half the scaled height, and the layer
			// index is 200 times its integer part.
			car.Object.Depth = car.Object.Center.Y + car.Object.Height * ((CCNode)car).ScaleY / 2f;
			car.layoutController.SetLayerIndex(200 * (int)car.Object.Depth);
			
			// Damping is scaled to elapsed time. A delta of 0.04 gives 2 frames and a factor of
			// 0.95² = 0.9025.
			double frames = AnimationPlayer.ComputeFrameDelta() / 0.02;
			float damping = 0.95f;
			bool brake = false;
			
			// Past the left edge, a neighbouring tile lets an unmirrored car drive on until X <
			// -500. Otherwise a leftward car brakes and a stopped or rightward one is pushed right
			// at 6.
			if (car.Object.Center.X < 0f)
			{
				if (((CCNode)car).ScaleY > 0.99 && DeviceReport.GetInstance().GetAdjacentTile(car.Object.Room, -1, 0) != null)
				{
					if (car.Object.Vector_x < -1d && car.GetLogicalPosition().X < -500f)
						car.Object.Vector_x = 0f;
				}
				else if (car.Object.Vector_x < 0f)
					brake = true;
				else
					car.Object.Vector_x = 6f;
			}
			
			// The right edge mirrors the left one, with the room's scale factor as the bound and
			// 1524 as the cutoff.
			if (car.Object.Center.X > car.Object.Room.GetScaleFactor())
			{
				if (DeviceReport.GetInstance().GetAdjacentTile(car.Object.Room, 1, 0) == null)
				{
					if (car.Object.Vector_x > 0f)
						brake = true;
					else
						car.Object.Vector_x = -6f;
				}
				else if (car.Object.Vector_x > 1d && car.GetLogicalPosition().X > 1524f)
				{
					car.Object.Vector_x = 0f;
				}
			}
			
			if (brake)
				damping = 0.8f;
			
			// Speeds under 0.01 snap to zero. The position then advances by the velocity once, not
			// per frame.
			car.Object.Vector_x = car.Object.Vector_x * (float)Math.Pow(damping, frames);
			if (Math.Abs(car.Object.Vector_x) < 0.01)
				car.Object.Vector_x = 0f;
			
			car.Object.Center = new CCPoint(car.Object.Center.X + car.Object.Vector_x, car.Object.Center.Y);
			car.SetLogicalPosition(new CCPoint(car.Object.Center.X, car.GetLogicalPosition().Y));
			brake_light.SetHidden(Math.Abs(car.Object.Vector_x) < 0.1);
		}
	}
}
