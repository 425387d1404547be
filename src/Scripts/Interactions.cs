/*
 * Static handlers for object interactions in a room scene. Each takes the views involved, checks
 * positions, states, types or hold relationships, and if the interaction applies it changes object
 * state, holding, subview opacity or animations; most return whether it took effect. Paired
 * handlers share state through the objects. Wateringcanpour sets a bool flag on the watered view,
 * and Wateringcanpour_stop clears it. The hover handlers set Position_state and
 * Drop_position_state and hide subviews, and their _stop variants restore them. Every key and
 * state string is read from ResourceDecoder by a numeric id.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
	partial class Interactions
	{
		/// <summary>
		/// A moving egg passes only with Vector_y of at least 10 and Vector_x of at most 10:
		/// Vector_y 12 with Vector_x 5 passes, and Vector_y 8 fails. The method returns
		/// egg.Object.Moving, so breaking a stationary egg still changes state but reports false.
		/// </summary>
		public static bool Break_egg(ObjectView pan, ObjectView egg)
		{
			ObjectView eggOnPan = null;
			AlphaFullSetter cookedEgg = null;
			if(!egg.Object.State.IsEqualToString(""))
			{
				return false;
			}

			if(egg.Object.Moving)
			{//egg is already moving
				if(egg.Object.Vector_y<10f)
				{
					return false;
				}
				if(egg.Object.Vector_x>10f)
				{
					return false;
				}
			}

			// Only the pan's first subview is examined.
			if(pan.GetSubviewList().Count > 0)
			{//something already on the pan
				eggOnPan = (ObjectView)pan.GetSubviewList()[0];
				if(eggOnPan.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(28728)))
				{
					return false;
				}
			}

			egg.Object.BoolValue(ResourceDecoder.ReadResourceString(17392), true);
			egg.Object.State = ResourceDecoder.ReadResourceString(17412);
			egg.UpdateImage();
			if(eggOnPan != null)
			{
				eggOnPan.Object.State = ResourceDecoder.ReadResourceString(28728);
				eggOnPan.UpdateImage();
			}else{
				cookedEgg = new AlphaFullSetter();
				pan.StopBackgroundSound();
				pan.Object.StringValue(ResourceDecoder.ReadResourceString(13826), ResourceDecoder.ReadResourceString(28756));

				// Describes the new object, including the egg's logical position as its
				// coordinates and a nested interaction dictionary stored under its own key.
				DictionaryTypes.PlistDictionary properties = new DictionaryTypes.PlistDictionary();
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28782), ResourceDecoder.ReadResourceString(14230));
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28804), ResourceDecoder.ReadResourceString(2658));
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28828), ResourceDecoder.ReadResourceString(5210));
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28858), ResourceDecoder.ReadResourceString(28888));
				properties.SetObjectForKey(ResourceDecoder.ReadResourceString(28902), ResourceDecoder.ReadResourceString(22602));
				properties.SetValueForKey(BoxingTypes.ValueBoxer.FromLong(1L), ResourceDecoder.ReadResourceString(22574));
				properties.SetValueForKey(BoxingTypes.ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(5866));
				properties.SetValueForKey(BoxingTypes.ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(28916));
				properties.SetValueForKey(BoxingTypes.ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(10712));
				properties.SetValueForKey(BoxingTypes.ValueBoxer.FromBool(true), ResourceDecoder.ReadResourceString(28076));
				properties.SetValueForKey(BoxingTypes.ValueBoxer.FromFloat(egg.GetLogicalPosition().X), ResourceDecoder.ReadResourceString(5294));
				properties.SetValueForKey(BoxingTypes.ValueBoxer.FromFloat(egg.GetLogicalPosition().Y), ResourceDecoder.ReadResourceString(5300));
				DictionaryTypes.PlistDictionary interaction = new DictionaryTypes.PlistDictionary();
				interaction.SetObjectForKey(ResourceDecoder.ReadResourceString(28944), ResourceDecoder.ReadResourceString(28728));
				properties.SetObjectForKey(interaction, ResourceDecoder.ReadResourceString(28988));

				// The object is added to the room model before its view joins the room view and is
				// held by the pan. It then starts transparent and fades in over one second.
				// AlphaFullSetter keeps the view reference for the callback.
				DHObject cookedEggDH = new DHObject(properties, pan.Object.Room);
				pan.Object.Room.AddObject(cookedEggDH);
				cookedEgg.view = new ObjectView(cookedEggDH);
				pan.RoomView.AddView(cookedEgg.view);
				pan.Hold(cookedEgg.view, ResourceDecoder.ReadResourceString(28706));
				cookedEgg.view.SetLogicalPosition(cookedEgg.view.Object.Center);
				cookedEgg.view.SetOpacityValue(0f);
				SceneNode.RunAnimation(1d, cookedEgg.SetAlphaFull);
			}

			pan.RoomView.GetSound(ResourceDecoder.ReadResourceString(29004), false);
			return egg.Object.Moving;
		}



		/// <summary>
		/// Finds the pour point from the can's logical position, offset by (+28, +10) when
		/// Position_state matches the resource string and by (-63, +10) otherwise. For example, a
		/// can at (100, 50) gives (128, 60) or (37, 60) before conversion into the watered view's
		/// coordinates.
		/// </summary>
		public static bool Wateringcanpour(ObjectView Object, ObjectView subject)
		{
			PourContext2 pour = new PourContext2();
			pour.target = Object;
			pour.waterTarget = subject;
			pour.isLeft = pour.target.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(29024));
			if(pour.isLeft)
			{
				pour.point = pour.target.GetParentNode().ConvertPointBetween(new
				                  CCPoint(pour.target.GetLogicalPosition().X+28f,
			     pour.target.GetLogicalPosition().Y+10f),pour.waterTarget);
			}else{
				pour.point = pour.target.GetParentNode().ConvertPointBetween(new
			                  CCPoint(pour.target.GetLogicalPosition().X - 63f,
			     pour.target.GetLogicalPosition().Y+10f),pour.waterTarget);
			}

			// The pour stops unless the point lands inside the watered view's content rect.
			if(!CGRect.ContainsPoint(pour.waterTarget.GetContentRect(), pour.point))
			{
				return false;
			}

			pour.emitter = null;
			pour.source = pour.waterTarget;
			if(pour.source == null)
			{
				return false;
			}
			// If several subviews are ParticleEmitters, the last one found is used.
			foreach( var e in pour.source.GetSubviewList())
			{
				if(e is ParticleEmitter)
				{
					pour.emitter = e as ParticleEmitter;
				}
			}
			if(pour.emitter == null)
			{
				return false;
			}

			// The flag keeps repeated calls from restarting the rotation animation. The emitter's
			// source is still moved to the new point on every call.
			if(!pour.source.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
			{
				SceneNode.RunAnimationCore(0.3, 0d, Easing.EaseType.EaseOut, pour.RotateTarget, pour.PourWater);
				pour.source.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
			}
			pour.emitter.Source(pour.point);
			return true;
		}



		/// <summary>
		/// The reset animation and the value of 50 are applied before the InteractingWith check, so
		/// they happen even when the can is interacting with nothing.
		/// </summary>
		public static void Wateringcanpour_stop(ObjectView Object)
		{
			StopPourContext stopPour = new StopPourContext();
			stopPour.view = Object;
			stopPour.view.Object.ValueValue(ResourceDecoder.ReadResourceString(29048), 50d);
			SceneNode.RunAnimationCore(0.3, 0d, Easing.EaseType.EaseOut, stopPour.ResetAction, null);

			ParticleEmitter water = null;
			ObjectView s = stopPour.view.InteractingWith;

			if(null==s)
			{
				return;
			}
			foreach (var e in s.GetSubviewList())
			{
				if(e is ParticleEmitter)
				{
					water = e as ParticleEmitter;
				}
			}
			// The pouring flag is cleared even when no emitter is found, so a later
			// Wateringcanpour can start its animation again.
			s.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
			if(water == null)
			{
				return;
			}
			water.Stop();
		}



		/// <summary>
		/// Hovering only applies to a PersonType matching the resource string; all other people get
		/// false.
		/// </summary>
		public static bool Sleep_hover_crib(ObjectView Object, ObjectView subject)
		{
			//check the person type
			if(Object.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(16086)))
			{
				return Sleep_hover(Object, subject);
			}
			return false;
		}



		/// <summary>
		/// Held objects are ignored. The subject's display rect is converted into room view
		/// coordinates before testing the object's logical position.
		/// </summary>
		public static bool Sleep_hover(ObjectView obview, ObjectView subject)
		{
			if(obview.Object.Held)
			{
				return false;
			}

			if(!CGRect.ContainsPoint(subject.RoomView.ConvertRectFrom(subject.GetDisplayRect(), subject.GetParentNode()),
			   obview.GetLogicalPosition()))
			{
				return false;
			}

			// Both state fields get the same string, and the subviews are hidden. Sleep_hover_stop
			// undoes this.
			obview.Object.Position_state = ResourceDecoder.ReadResourceString(29066);
			obview.Object.Drop_position_state = ResourceDecoder.ReadResourceString(29066);
			foreach(SceneNode e in obview.GetSubviewList())
			{
				e.SetOpacityValue(0f);
			}
			return true;
		}



		public static bool Sleep_hover_crib_stop(ObjectView Object)
		{
			return Sleep_hover_stop(Object);
		}



		/// <summary>
		/// Acts only while the object is moving, and otherwise reports false.
		/// </summary>
		public static bool Sleep_hover_stop(ObjectView obview)
		{
			if(!obview.Object.Moving)
			{
				return false;
			}

			obview.Object.Position_state = ResourceDecoder.ReadResourceString(5942);
			obview.Object.Drop_position_state = "";

			foreach(SceneNode e in obview.GetSubviewList())
			{
				e.SetOpacityValue(1f);
			}
			return true;
		}


		public static bool Ambulance_hover(ObjectView obview, ObjectView subject)
		{
			if(obview.Object.Held)
			{
				return false;
			}

			// The carried object's position is converted into the subject's own coordinates before
			// the content rect test.
			if(!CGRect.ContainsPoint(subject.GetContentRect(), //bed
			                         subject.ConvertPointTo(obview.GetLogicalPosition(), //carry
			   obview.GetParentNode()))) //carry
			{
				return false;
			}

			if(obview.Object.IsType(ResourceDecoder.ReadResourceString(5718)))
			{
				return false;
			}

			// Math.Abs keeps ScaleX negative on repeated calls instead of toggling the flip.
			if(!subject.Object.Held_by.Bool(ResourceDecoder.ReadResourceString(13320)))
			{
				obview.ScaleX = -Math.Abs(obview.ScaleX);
			}
			obview.Object.Position_state = ResourceDecoder.ReadResourceString(29066);
			obview.Object.Drop_position_state = ResourceDecoder.ReadResourceString(29066);

			foreach(SceneNode e in obview.GetSubviewList())
			{
				e.SetOpacityValue(0f);
			}
			return true;
		}


		/// <summary>
		/// Acts only when the object is not held, unlike Sleep_hover_stop, which tests Moving.
		/// </summary>
		public static bool Ambulance_hover_stop(ObjectView obview)
		{
			if(obview.Object.Held)
			{
				return false;
			}

			obview.ApplyUniformScale(1.2f);
			obview.Object.Position_state = ResourceDecoder.ReadResourceString(5942);
			obview.Object.Drop_position_state = "";
			foreach(SceneNode e in obview.GetSubviewList())
			{
				e.SetOpacityValue(1f);
			}
			return true;
		}




		public static bool Lie_in_ambulance(ObjectView person, ObjectView bed)
		{
			DHObject OnBedDH = null;
			ObjectView OnBed = null;
			// Uses the same point test and type exclusion as Ambulance_hover.
			if(!CGRect.ContainsPoint(bed.GetContentRect(),
			                              bed.ConvertPointTo(person.GetLogicalPosition(), person.GetParentNode())))
			{
				return false;
			}
			if(person.Object.IsType(ResourceDecoder.ReadResourceString(5718)))
			{
				return false;
			}

			object OnBedView = bed.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(16064));
			Collections2.ObjectList OnBedList = OnBedView as Collections2.ObjectList;
			// If GetObjectsOn returns anything other than an ObjectList, the as-cast gives null
			// and no eviction happens.
			if(OnBedList != null && OnBedList.Count > 0)
			{
				 OnBedDH = OnBedList[0] as DHObject;
				 OnBed = bed.FindObjectView(OnBedDH);
				 bed.Drop(OnBed);
				 // The evicted occupant is placed at x = 500 + NextRandom() % 200, which is 500 to
				 // 699 for a non-negative random value. Its y is 720 minus half its height; for
				 // example, a height of 80 gives 680.
				 OnBedDH.Center = new CCPoint(
					 500 + (PlatformHelper.NextRandom() % 200),
					 720 - (OnBedDH.Height / 2f)
				 );
				 OnBed.SetLogicalPosition(OnBedDH.Center);
				 foreach(SceneNode e in OnBed.GetSubviewList())
				 {
					 e.SetOpacityValue(1f);
				 }
			}

			// The person takes the bed slot only after the previous occupant has been dropped.
			bed.Hold(person, ResourceDecoder.ReadResourceString(16064));
			person.Object.Position_state = ResourceDecoder.ReadResourceString(29090);
			person.Object.Drop_position_state = "";

			// The placement depends on type. A 40×60 person goes to (8, 75) for the matching type
			// and to (-12, 90) otherwise.
			if(person.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(16086)))
			{
				person.Object.Position_state = ResourceDecoder.ReadResourceString(13776);
				person.UpdateImage();
				person.Object.Center = new CCPoint(
					(person.Object.Width / 2f) - 12,
					105 - (person.Object.Height / 2f)
				);
			}
			else
			{
				person.UpdateImage();
				person.Object.Center = new CCPoint(
					(person.Object.Width / 2f) - 32,
					120 - (person.Object.Height / 2f)
				);
			}

			person.SetLogicalPosition(person.Object.Center);
			person.ApplyUniformScale(1f);
			foreach(SceneNode e in person.GetSubviewList())
			{
				e.SetOpacityValue(0f);
			}

			// Layer index 10 keeps the person drawn at that depth among its siblings.
			person.layoutController.SetLayerIndex(10);
			return true;
		}


		public static bool Return_umbrella(ObjectView umbrella, ObjectView holder)
		{
			if(!umbrella.Object.IsType(ResourceDecoder.ReadResourceString(26594)))
			{
				return false;
			}
			// The umbrella must not be above the holder; equal Y values pass.
			if(umbrella.GetLogicalPosition().Y > holder.GetLogicalPosition().Y)
			{
				return false;
			}
			holder.Hold(umbrella, ResourceDecoder.ReadResourceString(29106));
			return true;
		}
	}
}
