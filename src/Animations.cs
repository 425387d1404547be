/*
 * Sets up a vehicle view and its parts. When a device flag is off, the view is detached. Otherwise
 * the code resets its stored list on first setup, mutes a sound and centres a named child as a
 * frame. It then places six named descendants in two rows inside that frame, storing each under
 * its own key on the object. Optionally, it swaps the two rows column by column.
 */
using System.Collections.Generic;
using App.Options;
using CocosSharp;
using Collections2;
using ExtensionMethods;
using Markers;
using Resources;
using Scene;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Schoolbus_init(ObjectView car)
		{
			// With the flag absent the default false applies, so the view is removed and none of
			// the setup below runs.
			if (!DeviceReport.GetFlag(ResourceDecoder.ReadResourceString(5534), false))
			{
				car.RemoveFromSuperview();
				return;
			}
			// PlacePart stores a part under key 14804 further down, so this block runs only while
			// that key is still empty, i.e. before the parts have been placed.
			if (car.Object.TempObject(ResourceDecoder.ReadResourceString(14804)) == null)
			{
				object passengers = car.Object.ObjectValue(ResourceDecoder.ReadResourceString(14818));
				if (passengers is EmptyMarker)
				{
					passengers = new ObjectList(51);
					car.Object.ObjectValue(ResourceDecoder.ReadResourceString(14818), passengers);
				}
				else
				{
					((ObjectList)passengers).Clear();
				}
				// Only objects centred above y 500 get the stored value 1 and a reset scale of 1.
				if (car.Object.Center.Y > 500f)
				{
					car.Object.ValueValue(ResourceDecoder.ReadResourceString(8224), 1d);
					car.ApplyUniformScale(1f);
				}
			}
			// The sound is fetched with true and silenced on every call, not only on first setup.
			car.RoomView.GetSound(ResourceDecoder.ReadResourceString(12706), true).Volume = 0f;

			ObjectView frame = null;
			// The frame's centre is offset by these values, and parts added to the frame are
			// shifted back by them. For a 100 by 60 frame the centre becomes (70, 110).
			float offsetX = -20f;
			float offsetY = -80f;

			// If several children match the name, the last one becomes the frame.
			foreach (ObjectView view in car.GetSubviewList())
			{
				if (view == null)
				{
					continue;
				}
				if (!view.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15412)))
				{
					continue;
				}
				view.Object.Center = new CCPoint(view.Object.Width / 2f - offsetX, view.Object.Height / 2f - offsetY);
				frame = view;
				view.SetLogicalPosition(view.Object.Center);
				view.SetTouchSwallowed(true);
			}

			// Positions a part and, if a frame exists, reparents it there and shifts it by the
			// offsets, so (60, 225) becomes (40, 145). It then stores the part under keyId and
			// sets its scale and layer.
			void PlacePart(ObjectView part, CCPoint center, int keyId, float scale, int order)
			{
				part.Object.Center = center;
				part.SetLogicalPosition(part.Object.Center);
				if (frame != null)
				{
					frame.AddSubview(part);
					part.SetLogicalPosition(new CCPoint(part.GetLogicalPosition().X + offsetX, part.GetLogicalPosition().Y + offsetY));
				}
				car.Object.TempObject(ResourceDecoder.ReadResourceString(keyId), part);
				part.ApplyUniformScale(scale);
				part.layoutController.SetLayerIndex(order);
			}

			// A copy of the descendants is walked, so reparenting in PlacePart does not change the
			// sequence being enumerated.
			foreach (SceneNode node in new List<SceneNode>(car.CollectDescendants()))
			{
				ObjectView part = node as ObjectView;
				if (part == null)
				{
					continue;
				}
				if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14850)))
				{
					// The first row of three sits at y 225 with scale 0.8 and layer 190. The
					// second row sits at y 180 with scale 0.75 and layer 170.
					PlacePart(part, new CCPoint(60f, 225f), 14804, 0.8f, 190);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14874)))
				{
					PlacePart(part, new CCPoint(150f, 225f), 14898, 0.8f, 190);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14912)))
				{
					PlacePart(part, new CCPoint(250f, 225f), 14936, 0.8f, 190);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(14950)))
				{
					PlacePart(part, new CCPoint(80f, 180f), 14974, 0.75f, 170);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15444)))
				{
					PlacePart(part, new CCPoint(180f, 180f), 15468, 0.75f, 170);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15482)))
				{
					PlacePart(part, new CCPoint(280f, 180f), 15506, 0.75f, 170);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15122)))
				{
					// These parts stay outside the frame, so their coordinates are not shifted,
					// and layer 800000 draws them above both rows.
					part.Object.Center = new CCPoint(125f, 325f);
					part.SetLogicalPosition(part.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15148), part);
					part.ApplyUniformScale(1.15f);
					part.layoutController.SetLayerIndex(800000);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15164)))
				{
					part.Object.Center = new CCPoint(505f, 334f);
					part.SetLogicalPosition(part.Object.Center);
					car.Object.TempObject(ResourceDecoder.ReadResourceString(15190), part);
					part.layoutController.SetLayerIndex(800000);
				}
				else if (part.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(15228)))
				{
					part.Object.Center = new CCPoint(525f, 120f);
					part.SetLogicalPosition(part.Object.Center);
				}
			}

			if (!car.Object.Bool(ResourceDecoder.ReadResourceString(13320)))
			{
				return;
			}

			ObjectView pieceA1 = car.Object.TempObject(ResourceDecoder.ReadResourceString(14804)) as ObjectView;
			ObjectView pieceA2 = car.Object.TempObject(ResourceDecoder.ReadResourceString(14898)) as ObjectView;
			ObjectView pieceA3 = car.Object.TempObject(ResourceDecoder.ReadResourceString(14936)) as ObjectView;
			ObjectView pieceB1 = car.Object.TempObject(ResourceDecoder.ReadResourceString(14974)) as ObjectView;
			ObjectView pieceB2 = car.Object.TempObject(ResourceDecoder.ReadResourceString(15468)) as ObjectView;
			ObjectView pieceB3 = car.Object.TempObject(ResourceDecoder.ReadResourceString(15506)) as ObjectView;

			void SwapPlacement(ObjectView first, ObjectView second)
			{
				// The first part's values are saved before being overwritten, so the two parts
				// exchange position, scale and layer. For example, (40, 145), 0.8, 190 trades with
				// (60, 100), 0.75, 170.
				int order = first.layoutController.GetLayerIndex();
				CCPoint position = first.GetLogicalPosition();
				float scale = first.GetScaleXValue();
				first.SetLogicalPosition(second.GetLogicalPosition());
				first.ApplyUniformScale(second.GetScaleXValue());
				first.layoutController.SetLayerIndex(second.layoutController.GetLayerIndex());
				second.SetLogicalPosition(position);
				second.layoutController.SetLayerIndex(order);
				second.ApplyUniformScale(scale);
			}

			// Each upper part swaps with the lower part in the same column.
			SwapPlacement(pieceA1, pieceB1);
			SwapPlacement(pieceA2, pieceB2);
			SwapPlacement(pieceA3, pieceB3);
		}
	}
}
