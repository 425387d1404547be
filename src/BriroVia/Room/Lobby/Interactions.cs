/*
 * Static interaction handlers for a lobby room, each taking the view of an acting object and of
 * its target and returning whether the pairing is handled (false rejects it). Fork_meal and
 * Scoop_food build a new food object from a property dictionary, add it to the room model and room
 * view, place it at the utensil's tip and make the utensil hold it. Their paired stop handlers
 * reset per-object values that the start handlers read. Fork_meal_stop clears the timestamp that
 * Fork_meal stores, and Scoop_food_stop sets or clears the flags that gate Scoop_food.
 * Return_fork, Return_plate and Return_cup check the object's type and state, then have the holder
 * hold it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;

using BoxingTypes;
using DictionaryTypes;
using ExtensionMethods;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
    internal partial class Interactions
    {
      
		/// <summary>
		/// Works on a per-fork timer: the first call stores UtcNow, and later calls measure elapsed
		/// seconds from it. Under 0.5 s nothing happens, from 0.5 s a half-turn spin may start, and
		/// from 1 s food can be spawned. It rejects a fork that is not moving or already holds
		/// something.
		/// </summary>
		public static bool Fork_meal(ObjectView fork, ObjectView meal)
		{
			HalfTurnSpinner spinner = new HalfTurnSpinner();
			spinner.target = fork;
			if (!fork.Object.Moving)
			{
				return false;
			}

			if (fork.GetSubviewList().Count > 0)
			{
				return false;
			}
			DateTime? dateTime = fork.Object.ObjectValue(ResourceDecoder.ReadResourceString(29734)).Unwrap() as DateTime?;
			

			if (!dateTime.HasValue)
			{
				dateTime = new DateTime?(DateTime.UtcNow);
				fork.Object.ObjectValue(ResourceDecoder.ReadResourceString(29734), dateTime);
			}
			// Subtract gives stored minus now, so negating it yields elapsed seconds; stored at t
			// and called at t+0.3 gives 0.3, which is under 0.5 and returns early.
			if (-dateTime.Value.Subtract(DateTime.UtcNow).TotalSeconds < 0.5)
			{
				return true;
			}
			// The spin starts only while rotation is exactly 0.
			if (fork.GetRotationDegrees() == 0f)
			{
				SceneNode.RunAnimation(0.2, spinner.SpinHalfTurn);
			}
			if (-dateTime.Value.Subtract(DateTime.UtcNow).TotalSeconds < 1.0)
			{
				return true;
			}
			CCPoint ccpoint = new CocosSharp.CCPoint(10f, 20f);
			CCPoint ccpoint2 = meal.ConvertPointTo(ccpoint, fork);
			// Food appears only while vertical velocity is strictly between 0 and 4 and the point
			// (10,20), converted between fork and meal coordinates, falls inside the meal's
			// content rect.
			if (fork.Object.Vector_y > 0f && fork.Object.Vector_y < 4f && CGRect.ContainsPoint(meal.GetContentRect(), ccpoint2))
			{
				PlistDictionary properties = new PlistDictionary();
				List<string> icons = new List<string>();
				icons.Add(ResourceDecoder.ReadResourceString(29750));
				icons.Add(ResourceDecoder.ReadResourceString(29764));
				icons.Add(ResourceDecoder.ReadResourceString(29782));
				// Picks one of the three entries by the random value modulo the list count.
				string icon = icons[PlatformHelper.NextRandom() % icons.Count];
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(29806) + icon, ResourceDecoder.ReadResourceString(14230));
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28804), ResourceDecoder.ReadResourceString(2658));
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(29832) + icon + ResourceDecoder.ReadResourceString(11858), ResourceDecoder.ReadResourceString(5210));
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28858), ResourceDecoder.ReadResourceString(28888));
				properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(5866));
				properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(28916));
				properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(10712));
				properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(28076));
				properties.SetValueForKey(ValueBoxer.FromLong(-10L), ResourceDecoder.ReadResourceString(5294));
				properties.SetValueForKey(ValueBoxer.FromLong(-10L), ResourceDecoder.ReadResourceString(5300));
				// The new object joins the fork's room and gets its own view. That view is
				// positioned at (8, Height-4) in fork coordinates, converted to room-view space,
				// before the fork holds it.
				DHObject food = new DHObject(properties, fork.Object.Room);
				food.State = ResourceDecoder.ReadResourceString(22026);
				fork.Object.Room.AddObject(food);
				ObjectView Object = new ObjectView(food);
				fork.RoomView.AddView(Object);
				Object.SetLogicalPosition(fork.RoomView.ConvertPointTo(new CocosSharp.CCPoint(8f, fork.Object.Height - 4f), fork));
				fork.Hold(Object, ResourceDecoder.ReadResourceString(27940));
			}
			return true;
		}

		
		/// <summary>
		/// Leaves everything unchanged when the state matches resource 20130. Otherwise it drops
		/// the stored timestamp, so the next Fork_meal restarts the 0.5 s and 1 s thresholds, and
		/// runs a 0.2 s ClearSpin animation.
		/// </summary>
		public static void Fork_meal_stop(ObjectView subject)
		{
			StopContext context = new StopContext();
			context.target = subject;
			if (subject.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(20130)))
			{
				return;
			}
			subject.Object.ObjectValue(ResourceDecoder.ReadResourceString(29734), null);
			SceneNode.RunAnimation(0.2, context.ClearSpin);
		}

		
		/// <summary>
		/// Rejects a fork that holds something, has the wrong type, or sits higher in logical Y
		/// than the holder.
		/// </summary>
		public static bool Return_fork(ObjectView fork, ObjectView holder)
		{
			if (fork.GetSubviewList().Count > 0)
			{
				return false;
			}
			if (!fork.Object.IsType(ResourceDecoder.ReadResourceString(27922)))
			{
				return false;
			}
			if (fork.GetLogicalPosition().Y > holder.GetLogicalPosition().Y)
			{
				return false;
			}
			fork.RoomView.GetSound(ResourceDecoder.ReadResourceString(29852), false);
			holder.Hold(fork, ResourceDecoder.ReadResourceString(20082));
			return true;
		}

		
		/// <summary>
		/// After holding, the model's Center is synced to the view position.
		/// </summary>
		public static bool Return_plate(ObjectView tray, ObjectView holder)
		{
			if (!tray.Object.IsType(ResourceDecoder.ReadResourceString(27972)))
			{
				return false;
			}
			holder.Hold(tray, ResourceDecoder.ReadResourceString(20020));
			tray.Object.Center = tray.GetLogicalPosition();
			// The holder's count of objects on that slot chooses the sound: two or fewer plays the
			// tray's drop sound, more plays the room sound.
			if (((Collections2.ObjectList)holder.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(20020))).Count <= 2)
			{
				tray.PlayDropSound();
				return true;
			}
			tray.RoomView.GetSound(ResourceDecoder.ReadResourceString(20020), false);
			return true;
		}

		
		public static bool Return_cup(ObjectView cup, ObjectView holder)
		{
			if (!cup.Object.IsType(ResourceDecoder.ReadResourceString(16964)))
			{
				return false;
			}
			// Only cups whose value under this key is at most 1 are returned; 1.0 passes, 1.5 is
			// rejected.
			if (cup.Object.Value(ResourceDecoder.ReadResourceString(13790)) > 1f)
			{
				return false;
			}

			
			holder.Hold(cup, ResourceDecoder.ReadResourceString(20044));
			cup.Object.Center = cup.GetLogicalPosition();
			cup.Object.Position_state = ResourceDecoder.ReadResourceString(20064);
			cup.UpdateImage();
			return true;
		}

		
		/// <summary>
		/// Model-level check that accepts purely by type.
		/// </summary>
		public static bool Spatula_rest_test(DHObject Object, DHObject subject)
		{
			return Object.IsType(ResourceDecoder.ReadResourceString(27986));
		}

		
		public static bool Spatula_rest(ObjectView Object, ObjectView subject)
		{
			if (!Object.Object.IsType(ResourceDecoder.ReadResourceString(27986)))
			{
				return false;
			}

			Object.Object.Position_state = ResourceDecoder.ReadResourceString(29884);

			// Adds NextRandom() % 5 to Y and uses NextRandom() % 10 as rotation, so resting
			// spatulas don't line up exactly.
			Object.SetLogicalPosition(new CocosSharp.CCPoint(Object.GetLogicalPosition().X, Object.GetLogicalPosition().Y + PlatformHelper.NextRandom() % 5));
			Object.SetRotationDegrees(PlatformHelper.NextRandom() % 10);
			subject.RoomView.GetSound(ResourceDecoder.ReadResourceString(29900), false);
			Object.UpdateImage();
			return true;
		}

		
		
		/// <summary>
		/// If the spatula already holds food, flag 28150 is set, which makes later Scoop_food calls
		/// reject it. Flag 29926 is cleared, so Scoop_food passes without scooping until that flag
		/// is set again.
		/// </summary>
		public static bool Scoop_food_stop(ObjectView Object)
		{
			if (Object.GetSubviewList().Count > 0)
			{
				Object.Object.BoolValue(ResourceDecoder.ReadResourceString(28150), true);
			}
			Object.Object.BoolValue(ResourceDecoder.ReadResourceString(29926), false);
			return true;
		}

		
		/// <summary>
		/// Rejects when the spatula's origin maps to negative X relative to the subject. Otherwise
		/// it scoops only when flag 29926 is set, vertical velocity is in (0, 8] and the spatula is
		/// empty.
		/// </summary>
		public static bool Scoop_food(ObjectView spatula, ObjectView subject)
		{
			if (spatula.ConvertPointBetween(new CocosSharp.CCPoint(0f, 0f), subject).X < 0f)
			{
				return false;
			}

			if (spatula.Object.Bool(ResourceDecoder.ReadResourceString(28150)))
			{
				return false;
			}
			if (!spatula.Object.Bool(ResourceDecoder.ReadResourceString(29926)))
			{
				return true;
			}

			// Velocity 8 still scoops; 8.1 or 0 returns true without creating food.
			if (spatula.Object.Vector_y <= 0f)
			{
				return true;
			}
			if (spatula.Object.Vector_y > 8f)
			{
				return true;
			}

			if (spatula.GetSubviewList().Count != 0)
			{
				return true;
			}

			// Uses the same property set as Fork_meal, but the food name comes from the subject's
			// string instead of a random pick.
			string food = subject.Object.String(ResourceDecoder.ReadResourceString(25732));
			PlistDictionary properties = new PlistDictionary();
			properties.SetObjectForKey(ResourceDecoder.ReadResourceString(29806) + food, ResourceDecoder.ReadResourceString(14230));
			properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28804), ResourceDecoder.ReadResourceString(2658));
			properties.SetObjectForKey(ResourceDecoder.ReadResourceString(29832) + food + ResourceDecoder.ReadResourceString(11858), ResourceDecoder.ReadResourceString(5210));
			properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28858), ResourceDecoder.ReadResourceString(28888));
			properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(5866));
			properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(28916));
			properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(10712));
			properties.SetValueForKey(ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(28076));
			properties.SetValueForKey(ValueBoxer.FromLong(-10L), ResourceDecoder.ReadResourceString(5294));
			properties.SetValueForKey(ValueBoxer.FromLong(-10L), ResourceDecoder.ReadResourceString(5300));
			DHObject property = new DHObject(properties, spatula.Object.Room);
			property.State = ResourceDecoder.ReadResourceString(22026);
			spatula.Object.Room.AddObject(property);
			// Copies the subject's food string onto the new object.
			property.StringValue(ResourceDecoder.ReadResourceString(25732), subject.Object.String(ResourceDecoder.ReadResourceString(25732)));
			ObjectView Object = new ObjectView(property);
			spatula.RoomView.AddView(Object);
			Object.SetLogicalPosition(spatula.RoomView.ConvertPointTo(new CocosSharp.CCPoint(8f, spatula.Object.Height - 4f), spatula));
			spatula.Hold(Object, ResourceDecoder.ReadResourceString(10790));
			spatula.UpdateImage();
			Object.UpdatePosition();
			// Sets flag 29940 on the spatula and plays the sound named by the subject's string
			// 29958.
			spatula.Object.BoolValue(ResourceDecoder.ReadResourceString(29940), true);
			subject.RoomView.GetSound(subject.Object.String(ResourceDecoder.ReadResourceString(29958)), false);
			return true;
		}
    }
}
