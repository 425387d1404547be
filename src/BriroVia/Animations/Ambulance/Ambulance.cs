/*
 * Sets up a car view and drives a looping sound's volume from the car's state. Ambulance_init
 * removes the car and stops if a device flag is off. Otherwise it resets stored state on first
 * setup, mutes the sound and finds a named container child. It then gives named descendants fixed
 * positions, scales and layer indices, storing many of them as temp objects on the car, and may
 * swap two of them. Toggle_siren flips a boolean on the object holding the siren, and
 * MPC_ambulanceXXX reads that same key on each call to fade the sound volume up or down.
 */
using System;
using System.Collections.Generic;
using App.Options;
using App.Playback;
using CocosSharp;
using ExtensionMethods;
using Markers;
using BriroVia;
using Resources;
using Scene;

namespace BriroVia
{
	internal partial class Animations
	{
		/// <summary>
		/// When the device flag read at the top is false, the car view is removed and nothing else
		/// runs, so none of the later temp objects are stored for it.
		/// </summary>
		public static void Ambulance_init(ObjectView car)
		{
			if (!DeviceReport.GetFlag(ResourceDecoder.ReadResourceString(5138), false))
			{
				car.RemoveFromSuperview();
				return;
			}
			// The view stored under this key is only set later in this method (inside the
			// descendant loop), so this block runs while no such view is stored for the car.
			if (car.Object.TempObject(ResourceDecoder.ReadResourceString(14804)) == null)
			{
				object dhobject = car.Object.ObjectValue(ResourceDecoder.ReadResourceString(14818));
				// An EmptyMarker means no list has been stored yet, so a new one is created and
				// saved; any other value is assumed to be an ObjectList and is emptied in place
				// instead.
				if (dhobject is EmptyMarker)
				{
					dhobject = new Collections2.ObjectList(51);
					car.Object.ObjectValue(ResourceDecoder.ReadResourceString(14818), dhobject);
				}
				else
				{
					((Collections2.ObjectList)dhobject).Clear();
				}
				// Only cars whose center lies above y = 500 get this value set to 1.0 and their
				// scale reset to 1, and only during the first-setup branch.
				if (car.Object.Center.Y > 500f)
				{
					car.Object.ValueValue(ResourceDecoder.ReadResourceString(8224), 1.0);
					car.ApplyUniformScale(1f);
				}
			}
			// Starting at volume 0 lets MPC_ambulanceXXX fade the sound in from silence; the same
			// resource key names both this sound and the boolean that MPC_ambulanceXXX tests.
			car.RoomView.GetSound(ResourceDecoder.ReadResourceString(15520), true).Volume = 0f;
			ObjectView container = null;
			foreach (SceneNode node in car.GetSubviewList())
			{
				ObjectView childView = (ObjectView)node;
				if (childView == null)
				{
					continue;
				}
				if (MyExtensions.IsEqualToString(childView.Object.Name, ResourceDecoder.ReadResourceString(15534)))
				{
					// Places the matching child horizontally centered in the car, at half its own
					// height on the y axis; the last match becomes the container that later parts
					// are moved into.
					childView.Object.Center = new CCPoint(car.Object.Width / 2f, childView.Object.Height / 2f);
					container = childView;
					childView.SetLogicalPosition(childView.Object.Center);
					childView.SetTouchSwallowed(true);
				}
			}
			// The loop walks a copy of the descendants, so moving views into the container with
			// AddSubview does not change the sequence being iterated.
			foreach (SceneNode dhobject2 in new List<SceneNode>(car.CollectDescendants()))
			{
				ObjectView objectView4 = dhobject2 as ObjectView;
				if (objectView4 == null)
				{
					continue;
				}
				string name = objectView4.Object.Name;
				// Only this branch and the next reparent their view into the container; every
				// other matched view stays under its current parent.
				if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15566)))
				{
					objectView4.Object.Center = new CCPoint(360f, 260f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(14804), objectView4);
					objectView4.ApplyUniformScale(0.9f);
					objectView4.layoutController.SetLayerIndex(190);
					container.AddSubview(objectView4);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15602)))
				{
					objectView4.Object.Center = new CCPoint(405f, 215f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(14936), objectView4);
					objectView4.ApplyUniformScale(0.8f);
					objectView4.layoutController.SetLayerIndex(170);
					container.AddSubview(objectView4);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15638)))
				{
					objectView4.Object.Center = new CCPoint(210f, 167f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15684), objectView4);
					((CCNode)objectView4).ScaleY = 0.7f;
					((CCNode)objectView4).ScaleX = -0.7f;
					objectView4.layoutController.SetLayerIndex(170);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15694)))
				{
					objectView4.Object.Center = new CCPoint(222f, 160f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15732), objectView4);
					objectView4.layoutController.SetLayerIndex(180);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15750)))
				{
					objectView4.Object.Center = new CCPoint(170f, 100f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15104), objectView4);
					objectView4.ApplyUniformScale(0.85f);
					objectView4.layoutController.SetLayerIndex(181);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15782)))
				{
					objectView4.Object.Center = new CCPoint(98f, 301f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15148), objectView4);
					// Layer indices from 800000 up are far above the 170 to 190 used for the parts
					// in the container; among themselves, 800000 < 800200 < 800400 < 800800 sets
					// their relative order.
					objectView4.layoutController.SetLayerIndex(800000);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15820)))
				{
					objectView4.Object.Center = new CCPoint(440f, 305f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15190), objectView4);
					objectView4.layoutController.SetLayerIndex(800000);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15206)))
				{
					// This part and the next are positioned but not stored as temp objects; the
					// next also keeps its current layer index and scale.
					objectView4.Object.Center = new CCPoint(65f, 127f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800000);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15228)))
				{
					objectView4.Object.Center = new CCPoint(375f, 120f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15248)))
				{
					objectView4.Object.Center = new CCPoint(34f, 110f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800000);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15274), objectView4);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15858)))
				{
					// Here the same resource string is used both to match the name and as the
					// temp-object key, as in the branches that follow.
					objectView4.Object.Center = new CCPoint(375f, 41f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800200);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15858), objectView4);
					objectView4.ApplyUniformScale(1.5f);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15874)))
				{
					objectView4.Object.Center = new CCPoint(406f, 21f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800000);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15874), objectView4);
					objectView4.ApplyUniformScale(1.5f);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15890)))
				{
					objectView4.Object.Center = new CCPoint(128f, 41f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800000);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15890), objectView4);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15906)))
				{
					objectView4.Object.Center = new CCPoint(315f, 39f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800000);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15906), objectView4);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15922)))
				{
					objectView4.Object.Center = new CCPoint(410f, 60f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800400);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15922), objectView4);
					objectView4.ApplyUniformScale(0.8f);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15938)))
				{
					objectView4.Object.Center = new CCPoint(426f, 46f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800200);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15938), objectView4);
					objectView4.ApplyUniformScale(0.8f);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15954)))
				{
					objectView4.Object.Center = new CCPoint(156f, 38f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800200);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15954), objectView4);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15970)))
				{
					objectView4.Object.Center = new CCPoint(294f, 40f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800200);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15970), objectView4);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(15986)))
				{
					objectView4.Object.Center = new CCPoint(345f, 40f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800800);
				}
				else if (MyExtensions.IsEqualToString(name, ResourceDecoder.ReadResourceString(16026)))
				{
					objectView4.Object.Center = new CCPoint(140f, 40f);
					objectView4.SetLogicalPosition(objectView4.Object.Center);
					objectView4.layoutController.SetLayerIndex(800800);
				}
			}
			// Swaps position, x-scale and layer index between the two views stored by the first
			// two branches. With the values above, one ends at (405, 215), scale 0.8, layer 170,
			// and the other at (360, 260), scale 0.9, layer 190.
			if (car.Object.Bool(ResourceDecoder.ReadResourceString(13320)))
			{
				ObjectView objectView2 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(14804));
				ObjectView objectView3 = (ObjectView)car.Object.TempObject(ResourceDecoder.ReadResourceString(14936));
				float zOrder = objectView2.layoutController.GetLayerIndex();
				CCPoint center = objectView2.GetLogicalPosition();
				float scale = objectView2.GetScaleXValue();
				objectView2.SetLogicalPosition(objectView3.GetLogicalPosition());
				objectView2.ApplyUniformScale(objectView3.GetScaleXValue());
				objectView2.layoutController.SetLayerIndex(objectView3.layoutController.GetLayerIndex());
				objectView3.SetLogicalPosition(center);
				// The layer index was held in a float, so it is cast back to int; the whole-number
				// indices set above survive this round trip unchanged.
				objectView3.layoutController.SetLayerIndex((int)zOrder);
				objectView3.ApplyUniformScale(scale);
			}
		}

		/// <summary>
		/// Reads the boolean on the object that holds the siren and writes back its negation, so
		/// two calls restore the original value.
		/// </summary>
		public static void Toggle_siren(ObjectView siren)
		{
			DHObject dhobject = siren.Object.held_by;
			dhobject.BoolValue(ResourceDecoder.ReadResourceString(15520), !dhobject.Bool(ResourceDecoder.ReadResourceString(15520)));
		}

		/// <summary>
		/// Fades the looping sound by a small step each call. The target comes from the Position
		/// value read from the car, and the on/off choice comes from the boolean that Toggle_siren
		/// flips.
		/// </summary>
		public static void MPC_ambulanceXXX(ObjectView car)
		{
			AudioPlayer player = car.RoomView.GetSound(ResourceDecoder.ReadResourceString(15520), true);
			// Position is overwritten from the car's stored value on every call, so any value
			// written at the end of the off branch does not carry into the next call.
			player.Position = car.Object.Value(ResourceDecoder.ReadResourceString(15350));
			player.Looping = true;
			float val = player.Volume;
			if (car.Object.Bool(ResourceDecoder.ReadResourceString(15520)))
			{
				// The target volume is Position - 0.5, capped at a 0.05 rise per call. For
				// example, Position 1.2 with Volume 0.3 gives 0.7, which is above 0.3, so the
				// volume becomes 0.35. A target below the current volume is used directly, so it
				// can drop at once.
				val = player.Position - 0.5f;
				if (val > player.Volume)
				{
					val = player.Volume + 0.05f;
				}
			}
			else
			{
				// The off branch lowers volume by 0.01 per call and keeps Position at volume +
				// 0.5; Volume 0.3 gives 0.29 and Position 0.79.
				val -= 0.01f;
				player.Position = val + 0.5f;
			}
			// Clamping to [0, 1] happens after Position was written, so at Volume 0 the off branch
			// still sets Position 0.49 while the volume stays 0.
			val = Math.Min(val, 1f);
			val = Math.Max(val, 0f);
			player.Volume = val;
		}
	}
}
