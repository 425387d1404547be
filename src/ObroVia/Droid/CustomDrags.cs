/*
 * Handles dragging an object view inside a room, branching on the touch phase. On begin it marks
 * the object as moving and stores the start X and the grab offset. On move it shifts the view by
 * the touch delta, derives a vertical scale from height to suggest depth, keeps the top edge in an
 * 820–880 band or pins it near an entrance, then updates depth order and facing. On end it stops
 * the move, may pass the object to an entrance, derives a horizontal speed from stored samples,
 * and hands the object to a neighbouring room or page when it is dropped past an edge.
 */
using System;
using App.Input;
using App.Options;
using CocosSharp;
using ExtensionMethods;
using HomeLayout.Scenes;
using Resources;
using Scene;
namespace BriroVia
{
    internal partial class CustomDrags
    {
		/// <summary>
		/// Returns false only when the view has no room view; every other path returns true, so the
		/// touch counts as handled.
		/// </summary>
		public static bool HandleDrag(App.Input.TouchTracker touch)
		{
			var state = new DragState();
			// The cast throws InvalidCastException if the touch target is not an ObjectView.
			state.view = (ObjectView)touch.Target;
			ObjectView objView = state.view;
			if (objView.RoomView == null)
			{
				return false;
			}

			CCNode node = objView;
			// The room layer supplies touch coordinates for the move deltas and the slot counts
			// used for paging on release.
			var room = (HomeLayout.Scenes.RoomLayer)objView.RoomView.GetParentNode();

			var isIntersecting = false;
			// The sensor is a 50-unit strip across the full width at the far end of the display
			// rect's height; e.g. a rect with y 100 and height 200 gives a strip from 250 to 300.
			CGRect sensor = CGRect.Make(CGRect.GetMinX(objView.GetDisplayRect()), CGRect.GetMinY(objView.GetDisplayRect()) + objView.GetDisplayRect().Size.Height - 50f, objView.GetDisplayRect().Size.Width, 50f);
			var targetrooms = objView.Object.Room.FindTopLevelObjectsByType(Resources.ResourceDecoder.ReadResourceString(33530));
			// The loop does not break, so the flag is true if any found object overlaps the strip;
			// all three phases share this result.
			foreach (var targetroom in targetrooms)
			{
				if (CGRect.IntersectsRect(targetroom.Rect, sensor))
				{
					isIntersecting = true;
				}
			}

			if (touch.Phase() == TouchPhase.TouchPhase.Began)
			{
				objView.Object.StartMoving();
				objView.Object.ValueValue("startpoint", touch.ConvertLocation(objView.RoomView).X);

				// Offset of the grab point from the horizontal centre, e.g. width 100 and touch x
				// 80 give 30; it is negated when the node is mirrored.
				float offset = touch.ConvertLocation(objView).X - objView.GetDisplayRect().Size.Width / 2f;
				if (node.ScaleX < 0f)
				{
					offset = -offset;
				}
				objView.Object.ValueValue("x", offset);
				return true;
			}
			else if (touch.Phase() == TouchPhase.TouchPhase.Moved)
			{
				// Moves with no earlier StartMoving are consumed without changing anything.
				if (!objView.Object.Moving)
				{
					return true;
				}

				var isOnTarget = false;
				var isAtEntrance = false;
				// The target check runs first, so a view cannot be in target and entrance mode at
				// once.
				if (objView.InteractingWith != null && objView.InteractingWith.Object.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(33572)))
				{
					isOnTarget = true;
				}
				else if (objView.InteractingWith != null && objView.InteractingWith.Object.Name.IsEqualToString("Entrance"))
				{
					isAtEntrance = true;
				}

				CCPoint loc = touch.ConvertLocation(room);
				CCPoint prevloc = touch.ConvertPreviousLocation(room);
				objView.Object.ValueValue("startpoint", touch.ConvertLocation(objView.RoomView).X);

				// The deltas from the previous touch are added to the position, so the grab offset
				// is kept while dragging.
				float vSpeedy = loc.Y - prevloc.Y;
				float vSpeedx = loc.X - prevloc.X;
				objView.SetLogicalPosition(new CCPoint(objView.GetLogicalPosition().X + vSpeedx, objView.GetLogicalPosition().Y + vSpeedy));

				if (isAtEntrance)
				{
					// Entrance scale, e.g. centre Y 400 and height 200 give (400+100-300)/400 =
					// 0.5; it is capped at 1 with no lower bound.
					node.ScaleY = (float)Math.Min((objView.GetLogicalPosition().Y + objView.Object.Height / 2f - 300f) / 400d, 1d);
					// Keeps the scaled top edge at or above 485 by lifting the centre.
					if (objView.GetLogicalPosition().Y + objView.Object.Height * node.ScaleY / 2d < 485d)
					{
						objView.SetLogicalPosition(new CCPoint(objView.GetLogicalPosition().X, 485f - objView.Object.Height * node.ScaleY / 2f));
					}
				}
				else
				{
					// Normal scale: a top edge at 780 gives (780-100)/680 = 1, and one at 440
					// gives 0.5.
					node.ScaleY = (float)Math.Min((objView.GetLogicalPosition().Y + objView.Object.Height / 2f - 100f) / 680d, 1d);
				}

				// While overlapping below 880, the check is repeated with a 5-unit strip; if that
				// misses, this move's delta is undone and the scale is rebuilt from the restored
				// position.
				if (isIntersecting && objView.GetLogicalPosition().Y + objView.Object.Height / 2f < 880f)
				{
					isIntersecting = false;
					sensor = CGRect.Make(CGRect.GetMinX(objView.GetDisplayRect()), CGRect.GetMinY(objView.GetDisplayRect()) + objView.GetDisplayRect().Size.Height - 5f, objView.GetDisplayRect().Size.Width, 5f);
					foreach (var targetroom in targetrooms)
					{
						if (CGRect.IntersectsRect(targetroom.Rect, sensor))
						{
							isIntersecting = true;
						}
					}

					if (!isIntersecting)
					{
						objView.SetLogicalPosition(new CCPoint(objView.GetLogicalPosition().X - vSpeedx, objView.GetLogicalPosition().Y - vSpeedy));
						node.ScaleY = (float)Math.Min((objView.GetLogicalPosition().Y + objView.Object.Height / 2f - 100f) / 680d, 1d);
						isIntersecting = true;
					}
				}

				// The flag is cleared on every move and set again only when a move below the band
				// is undone.
				objView.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(33610), false);

				if (isOnTarget)
				{
					// On the target below full scale, horizontal speed and the stored offset are
					// zeroed and X snaps to the touch.
					if (node.ScaleY < 1d)
					{
						objView.Object.Vector_x = 0f;
						objView.Object.ValueValue("x", 0);
						objView.SetLogicalPosition(new CCPoint(touch.ConvertLocation(objView.RoomView).X, objView.GetLogicalPosition().Y));
					}
				}
				else if (isAtEntrance)
				{
					if (node.ScaleY < 1d)
					{
						objView.Object.Vector_x = 0f;
						objView.Object.ValueValue("x", 0);
					}
				}
				else if (isIntersecting)
				{
					objView.Object.ValueValue("scale", node.ScaleY);
				}
				else
				{
					// Free mode keeps the top edge between 820 and 880; below 820 a scaled object
					// has its move undone, with Y left unchanged when moving upward, while a
					// full-scale object is snapped to 820.
					if (objView.GetLogicalPosition().Y + objView.Object.Height / 2f > 880f)
					{
						objView.SetLogicalPosition(new CCPoint(objView.GetLogicalPosition().X, 880f - objView.Object.Height / 2f));
					}

					if (objView.GetLogicalPosition().Y + objView.Object.Height / 2f < 820f)
					{
						if (node.ScaleY != 1d)
						{
							if (vSpeedy < 0f)
							{
								objView.SetLogicalPosition(new CCPoint(objView.GetLogicalPosition().X - vSpeedx, objView.GetLogicalPosition().Y - vSpeedy));
							}
							else
							{
								objView.SetLogicalPosition(new CCPoint(objView.GetLogicalPosition().X - vSpeedx, objView.GetLogicalPosition().Y));
							}
							objView.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(33610), true);
						}
						else
						{
							objView.SetLogicalPosition(new CCPoint(objView.GetLogicalPosition().X, 820f - objView.Object.Height / 2f));
						}
					}

					node.ScaleY = (float)Math.Min((objView.GetLogicalPosition().Y + objView.Object.Height / 2f - 100f) / 680d, 1d);
					objView.Object.ValueValue("scale", node.ScaleY);
				}

				// Depth uses the centre from before the next line updates it, plus the scaled half
				// height; the layer index is 200 times that depth.
				objView.Object.Depth = (int)(objView.Object.Center.Y + objView.Object.Height * node.ScaleY / 2d);
				objView.layoutController.SetLayerIndex((int)(200f * objView.Object.Depth));
				objView.Object.Center = objView.GetLogicalPosition();

				// ScaleX follows the size of ScaleY, negative when the Left flag is set.
				if (objView.Object.Bool("Left"))
				{
					node.ScaleX = -Math.Abs(node.ScaleY);
				}
				else
				{
					node.ScaleX = Math.Abs(node.ScaleY);
				}
				return true;
			}
			else if (touch.Phase() == TouchPhase.TouchPhase.Ended || touch.Phase() == TouchPhase.TouchPhase.Cancelled)
			{
				var atEntrance = objView.InteractingWith != null && objView.InteractingWith.Object.Name.IsEqualToString("Entrance");
				Vehicles.Room2 room_to_set = null;

				objView.Object.StopMoving();

				if (atEntrance)
				{
					objView.Object.ValueValue("scale", node.ScaleY);
				}
				else if (objView.GetLogicalPosition().Y + objView.Object.Height / 2f < 820f || objView.GetLogicalPosition().Y + objView.Object.Height / 2f > 880f)
				{
					ObjectView entrance = objView.RoomView.FindViewByName(Resources.ResourceDecoder.ReadResourceString(33622));
					if (entrance != null && CGRect.ContainsPoint(entrance.GetDisplayRect(), objView.GetLogicalPosition()) && Interactions.Entrance(objView, entrance))
					{
						return true;
					}

					// Without overlap, the view is mirrored if Left, ApplyFlip runs in a 0.3
					// animation, and the stored scale resets to 1.
					if (!isIntersecting)
					{
						if (objView.Object.Bool("Left"))
						{
							node.ScaleX = -Math.Abs(node.ScaleX);
						}
						Scene.SceneNode.RunAnimation(0.3, new Action(state.ApplyFlip));
						objView.Object.ValueValue("scale", 1);
					}
				}

				var movement = objView.Object.ObjectValue("movement");

				float realpath = 0;
				// Needs more than five samples; it averages the first four differences, e.g. 100,
				// 90, 85, 70, 60 give (10+5+15+10)/4 = 10. Otherwise Vector_x keeps its value.
				if (movement is Collections2.ObjectList startpoint && startpoint.Count > 5)
				{
					for (int i = 1; i < 5; i += 1)
					{
						realpath += startpoint[i - 1].IntValue() - startpoint[i].IntValue();
					}

					objView.Object.Vector_x = realpath / 4f;
				}

				// With width 100 and Vector_x 10, reach is 10; dropping within reach of the right
				// limit picks the right tile, and past -reach at scale above 0.9 picks the left
				// one.
				var reach = objView.Object.Width / 2f * (objView.Object.Vector_x / 50f);
				if (objView.GetLogicalPosition().X > objView.Object.Room.GetScaleFactor() - reach)
				{
					room_to_set = App.Options.DeviceReport.GetInstance().GetAdjacentTile(objView.Object.Room, 1, 0);
					if (room_to_set != null)
					{
						objView.Object.Center = new CCPoint(objView.Object.Center.X - objView.Object.Room.GetScaleFactor() - 7f * objView.Object.Vector_x, objView.Object.Center.Y);
						objView.Object.Center = new CCPoint(objView.Object.Center.X + 7f * objView.Object.Vector_x, objView.Object.Center.Y);
					}
				}
				else if (objView.GetLogicalPosition().X < -reach && node.ScaleY > 0.9)
				{
					room_to_set = App.Options.DeviceReport.GetInstance().GetAdjacentTile(objView.Object.Room, -1, 0);
					if (room_to_set != null)
					{
						// The centre moves into the left neighbour's coordinates, offset by its
						// scale factor.
						objView.Object.Center = new CCPoint(room_to_set.GetScaleFactor() + objView.Object.Center.X - 7f * objView.Object.Vector_x, objView.Object.Center.Y);
					}
				}

				// After a handover, the sound stops, held objects pass to the new room, the view
				// is parked off-screen and detached, and a local touch switches the page.
				if (room_to_set != null)
				{
					if (objView.Object.Name.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(12706)))
					{
						objView.RoomView.StopSound(Resources.ResourceDecoder.ReadResourceString(12706));
					}
					else
					{
						objView.RoomView.StopSound(Resources.ResourceDecoder.ReadResourceString(15520));
					}

					objView.Object.Room.RestoreHeldObjects(objView.Object, room_to_set);
					objView.SetLogicalPosition(new CCPoint(0f, -1000f));
					objView.RemoveFromSuperview();

					if (objView.GetLogicalPosition().Y + objView.Object.Height / 2f < 820f)
					{
						objView.Object.Center = new CCPoint(objView.Object.Center.X, 820f - objView.Object.Height / 2f);
					}

					if (objView.MPCisLocalTouch)
					{
						App.Options.DeviceReport.GetCurrentConfig().SwitchToPage(room_to_set, 0, false);
					}
				}

				// Paging needs more than one slot. With 512-unit slots, slot 1 rebuilds views for
				// X below 512 and shows the next page for X above 1536, for a local touch only.
				if (room.SlotCount() <= 1)
				{
					return true;
				}

				if (room.CurrentSlot() > 0 && objView.GetLogicalPosition().X < room.CurrentSlot() * 512)
				{
					if (objView.MPCisLocalTouch)
					{
						App.Options.DeviceReport.GetCurrentConfig().RebuildViews();
					}
				}
				else if (room.CurrentSlot() < room.SlotCount() && objView.GetLogicalPosition().X > 1024 + room.CurrentSlot() * 512)
				{
					if (objView.MPCisLocalTouch)
					{
						App.Options.DeviceReport.GetCurrentConfig().ShowNextPage();
					}
				}
			}

			return true;

		}
    }
}
