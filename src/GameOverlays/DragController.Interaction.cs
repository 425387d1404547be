/*
 * Handles a touch on an object view. It resolves the touched view and its object, undoes any ghost
 * pairing, plays a sound and stops the object's motion. It then branches by the kind of object.
 * Doors toggle open or closed, with sounds and eased animations that can also drive linked doors.
 * Objects shown inside a page gallery are released from their holders and, if movable, lifted into
 * the active room view. A DoorPlacer carries the owner, touch tracker, view and object record, so
 * that its methods can run later as animation callbacks. Custom drags, swinging objects,
 * side-fixed objects and ordinary movable objects each start moving by their own path.
 */
using System;
using System.Collections.Generic;
using AnimationPlayback;
using App.Input;
using App.Options;
using CocosSharp;
using Collections2;
using Easing;
using Engine;
using Input2;
using Microsoft.AppCenter.Crashes;
using PageGallery;
using BriroVia;
using Resources;
using Scene;
using Utilities;

namespace GameOverlays
{
	partial class DragController
	{
		public void HandleObjectInteraction(TouchEvent a)
		{
			// The placer's state is read later by ApplyDoorTransform and ScaleForDrag when
			// RunAnimationCore calls them, so it must be filled in before those animations are
			// started.
			var placer = new DoorPlacer();
			placer.Owner = this;
			placer.Converter = a.GetSource() as TouchTracker;
			// A touch on anything other than an object view ends the method before any log entry
			// or state change.
			if (!(placer.Converter.Target is ObjectView))
				return;

			placer.Door = (ObjectView) placer.Converter.Target;
			placer.Record = placer.Door.Object;
			ObjectActions.GetInstance();
			placer.IsPlaced = false;
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10696) + placer.Record.Name);

			// A view that is itself a ghost is dissolved: its object is dropped from its holder,
			// and the view it mirrors is cleared and removed. The holder is read before Drop so
			// that the same holder then gets Updated and TrackObject.
			if (placer.Door.GhostOf != null)
			{
				placer.Door.ClearGhostState();
				var holder = placer.Door.Object.held_by;
				holder.Drop(placer.Door.Object);
				placer.Door.GhostOf.Ghost = null;
				placer.Door.GhostOf.RemoveFromSuperview();
				placer.Door.GhostOf = null;
				holder.Updated();
				Controller.TrackObject(holder);
			}
			else
			{
				// Otherwise every child object view that has a ghost, and whose object is not
				// moving, is removed and its ghost is moved back under this view as a normal
				// child.
				foreach (var node in placer.Door.GetSubviewList())
				{
					if (!(node is ObjectView nv) || nv.Ghost == null || nv.Object.Moving)
						continue;

					var ghost = nv.Ghost;
					nv.Ghost = null;
					nv.RemoveFromSuperview();
					ghost.ClearGhostState();
					// The ghost's position is converted from its current parent into this view's
					// coordinates before reparenting, so it stays where it appears on screen.
					ghost.SetLogicalPosition(ghost.GetSceneParent().ConvertPointBetween(ghost.GetLogicalPosition(), placer.Door));
					placer.Door.AddSubview(ghost);
					ghost.GhostOf = null;
				}
			}

			if (!placer.Record.BoolValue(ResourceDecoder.ReadResourceString(10712)) &&
			    !placer.Record.IsType(ResourceDecoder.ReadResourceString(5042)))
				placer.Door.PlaySound();

			placer.Door.ToggleVideo();
			// Zeroing the vector stops any leftover motion from carrying into the new interaction.
			placer.Record.Vector_x = 0f;
			placer.Record.Vector_y = 0f;
			placer.Door.InteractingWith = null;

			// This flag steers later branches: holder release here, lifting into the room in the
			// movable branch, and skipping both custom drags and the final image update.
			var in_gallery = placer.Door.GetSceneParent().GetSceneParent() is PageGalleryView;

			if (in_gallery)
			{
				if (placer.Door.Object.IsHeld)
				{
					placer.Door.Object.BoolValue(ResourceDecoder.ReadResourceString(10736), false);
					placer.Record.held_by.Drop(placer.Door.Object);
				}

				placer.Record.NumberValue(ResourceDecoder.ReadResourceString(8224), 1d);
				if (placer.Record.IsType(ResourceDecoder.ReadResourceString(5042)))
					placer.Record.StringValue(ResourceDecoder.ReadResourceString(10754), null);

				// For one object type the holdings come from the object returned by GetObjectOn,
				// not from the record itself.
				var old_holding = placer.Record.Holding;
				if (placer.Record.IsType(ResourceDecoder.ReadResourceString(10766)))
					old_holding = placer.Record.GetObjectOn(ResourceDecoder.ReadResourceString(10790)).Holding;

				if (old_holding != null)
				{
					// The keys are copied into a list so that the loop does not enumerate the live
					// dictionary while objects are being dropped.
					foreach (var objectValue in new List<string>(old_holding.Keys))
					{
						var value = old_holding[objectValue];
						// An entry can be a single DHObject or an ObjectList. A single object is
						// wrapped in a one-item list so both go through the same loop, and any
						// other value is skipped.
						var held_list = value is DHObject
							? new ObjectList(new[] { value })
							: value as ObjectList;
						if (held_list == null)
							continue;

						foreach (var item in held_list)
						{
							var current = (DHObject) item;
							// Held objects with this flag set are returned to their original room
							// and dropped by their holder.
							if (current.BoolValue(ResourceDecoder.ReadResourceString(10802)))
							{
								current.Room = current.GetOriginalRoom();
								current.held_by.Drop(current);
							}
						}
					}
				}
			}

			// An optional named animation is resolved and run on the view. A null resolution runs
			// nothing. An exception is reported to Crashes with the animation name only on
			// Lollipop or later; otherwise it is dropped.
			if (placer.Record.StringValue(ResourceDecoder.ReadResourceString(5908)) != null)
			{
				var animation_name = placer.Record.StringValue(ResourceDecoder.ReadResourceString(5908));
				var animation = AnimationPlayer.ResolveAnimation(animation_name);
				try
				{
					animation?.Invoke(placer.Door);
				}
				catch (Exception ex)
				{
					IDictionary<string, string> hash = new Dictionary<string, string>
					{
						{ ResourceDecoder.ReadResourceString(5908), animation_name }
					};
					if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
						Crashes.TrackError(ex, hash);
				}
			}

			if (placer.Record.Movable)
				DeviceReport.SetSelectedObject(placer.Record);

			if (placer.Record.door)
			{
				// With this hit mode, priority follows the state before the toggle: an open door
				// that is about to close gets 0, and a closed one gets -10.
				var hit_mode = placer.Record.StringValue(ResourceDecoder.ReadResourceString(10832));
				if (hit_mode != null && hit_mode.Equals(ResourceDecoder.ReadResourceString(10846)))
					placer.Record.HitPriority = placer.Record.Open ? 0f : -10f;

				placer.Record.Open = !placer.Record.Open;

				if (placer.Record.SoundFile != null)
					ActiveRoomView.GetSound(placer.Record.SoundFile + (placer.Record.Open
						? ResourceDecoder.ReadResourceString(10862)
						: ResourceDecoder.ReadResourceString(10876)), false);

				// Duration is 0.5 when opening and 0.65 when closing, and the placer's
				// ApplyDoorTransform drives each frame.
				SceneNode.RunAnimationCore(placer.Record.Open ? 0.5 : 0.65, 0d, EaseType.InOut, placer.ApplyDoorTransform, null);

				if (placer.Record.StringValue(ResourceDecoder.ReadResourceString(10892)) != null)
				{
					// A linked door, found by name in the room view, is forced to the same open
					// state and animated with the same duration.
					var animator = new DoorAnimator();
					animator.Door = placer.Door.RoomView.FindViewByName(placer.Record.StringValue(ResourceDecoder.ReadResourceString(10892)));
					animator.Door.Object.Open = placer.Record.Open;
					SceneNode.RunAnimationCore(placer.Record.Open ? 0.5 : 0.65, 0d, EaseType.InOut, animator.TransformDoor, null);
				}

				// When this door opens and a counterpart is named, this door's priority rises to
				// 10 and the counterpart's drops to 0. If the counterpart is open it is closed,
				// using this record's sound file with the closing suffix, along with its own
				// linked door.
				if (placer.Record.StringValue(ResourceDecoder.ReadResourceString(10916)) != null && placer.Record.Open)
				{
					var transformer = new DoorTransformer();
					transformer.Door = placer.Door.RoomView.FindViewByName(placer.Record.StringValue(ResourceDecoder.ReadResourceString(10916)));
					placer.Record.HitPriority = 10f;
					transformer.Door.Object.HitPriority = 0f;

					if (transformer.Door.Object.Open)
					{
						transformer.Door.Object.Open = false;
						ActiveRoomView.GetSound(placer.Record.SoundFile + ResourceDecoder.ReadResourceString(10876), false);
						SceneNode.RunAnimationCore(0.5, 0d, EaseType.InOut, transformer.TransformDoorPrimary, null);

						var linked_name = transformer.Door.Object.StringValue(ResourceDecoder.ReadResourceString(10892));
						if (linked_name != null)
						{
							// transformer.Door is reassigned to the linked view before the
							// secondary animation starts.
							transformer.Door = placer.Door.RoomView.FindViewByName(linked_name);
							transformer.Door.Object.Open = false;
							transformer.Door.Object.HitPriority = 0f;
							SceneNode.RunAnimationCore(0.5, 0d, EaseType.InOut, transformer.TransformDoorSecondary, null);
						}
					}
				}

				// Open state and hit priority have changed, so room caches are cleared and layout
				// is marked dirty.
				placer.Record.Room.ClearCaches();
				ActiveRoomView.MarkLayoutDirty();
			}

			if (!in_gallery)
			{
				var drag_name = placer.Door.Object.StringValue(ResourceDecoder.ReadResourceString(10754));
				// When a named custom drag accepts the touch, interactions run on the view and its
				// interaction subviews, and layout is marked pending if any of them reports true.
				// The moving position is then stored in room coordinates. The early return skips
				// the movement branches, the final image update and the reset of the drop state.
				if (drag_name != null && !drag_name.Equals("") && CustomDrags.DoDrag(drag_name, placer.Converter))
				{
					var interacted = placer.Door.DoInteractions(true);
					foreach (var nv in placer.Door.GetSubViewsForInteractions())
						interacted |= nv.DoInteractions(true);

					if (interacted)
						Controller.MarkLayoutPending();

					placer.Door.Object.StoreMovingPosition(
						placer.Door.RoomView.ConvertPointTo(placer.Door.GetLogicalPosition(), placer.Door.GetSceneParent()));
					return;
				}
			}

			if (placer.Door.Object.BoolValue(ResourceDecoder.ReadResourceString(10940)))
			{
				// A swinging object that has an object attached through GetObjectOn does not start
				// moving, and returning here also skips the final steps.
				if (placer.Door.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != null)
					return;

				placer.Door.Object.StartMoving();
				var current_object = placer.Door.Object;
				// One numeric value is zeroed and a second is read before and after the first
				// swing, and the difference is stored back into the first. For example, reading
				// 5.0 before and 3.5 after stores 1.5. The object then swings again.
				current_object.NumberValue(ResourceDecoder.ReadResourceString(10960), 0d);
				var time = current_object.NumberValue(ResourceDecoder.ReadResourceString(10988));
				placer.Door.SwingToPoint(placer.Converter.ConvertLocation(placer.Door.RoomView));
				double net_time = time - current_object.NumberValue(ResourceDecoder.ReadResourceString(10988));
				current_object.NumberValue(ResourceDecoder.ReadResourceString(10960), net_time);
				placer.Door.SwingToPoint(placer.Converter.ConvertLocation(placer.Door.RoomView));
				placer.Door.Object.NumberValue(ResourceDecoder.ReadResourceString(11002), 0d);
			}
			else if (placer.Door.Object.IsHeld &&
			         placer.Door.Object.held_by.BoolValue(ResourceDecoder.ReadResourceString(10940)))
			{
				var holder = placer.Door.Object.held_by;
				holder.StartMoving();
				// The view's rotation is the holder's angle value minus 0.2 radians, converted to
				// degrees. For example, 1.7708 gives (1.5708 × 180 / π), about 90 degrees.
				placer.Door.SetRotationDegrees((float) ((holder.NumberValue(ResourceDecoder.ReadResourceString(11038)) - 0.2) * 180d / Math.PI));
				placer.Door.Object.BoolValue(ResourceDecoder.ReadResourceString(10736), true);
				placer.Door.Object.StartMoving();

				// The same timed double swing is applied to the holder's view, which is taken to
				// be the parent object view.
				var holder_view = (ObjectView) placer.Door.GetSceneParent();
				holder.NumberValue(ResourceDecoder.ReadResourceString(10960), 0d);
				var time = holder.NumberValue(ResourceDecoder.ReadResourceString(10988));
				holder_view.SwingToPoint(placer.Converter.ConvertLocation(placer.Door.RoomView));
				double net_time = time - holder.NumberValue(ResourceDecoder.ReadResourceString(10988));
				holder.NumberValue(ResourceDecoder.ReadResourceString(10960), net_time);
				holder_view.SwingToPoint(placer.Converter.ConvertLocation(placer.Door.RoomView));
				holder.NumberValue(ResourceDecoder.ReadResourceString(11002), 0d);
			}
			else if (placer.Door.Object.Movable)
			{
				if (placer.Door.Object.StringValue(ResourceDecoder.ReadResourceString(11060)) != null)
				{
					// A side-fixed object does not start moving. The touch point, in the parent's
					// coordinates, is stored as two numbers and used to fix the side frame.
					var point = placer.Converter.ConvertLocation(placer.Door.GetSceneParent());
					placer.Record.NumberValue(ResourceDecoder.ReadResourceString(11190), point.X);
					placer.Record.NumberValue(ResourceDecoder.ReadResourceString(11212), point.Y);
					placer.Door.SetFixedSideFrame(point);
				}
				else
				{
					placer.Door.StartMoving();
					// A non-empty drop position state becomes the current position state.
					if (!placer.Record.Drop_position_state.Equals(""))
						placer.Record.Position_state = placer.Record.Drop_position_state;

					if (in_gallery)
					{
						// Inside a gallery the view is rebuilt, reset to a fresh position state,
						// tagged with its uuid and re-hosted in the active room view. Layer index
						// 402000 and depth 2000 place it above the room's other content.
						Controller.RebuildViews(placer.Door);
						placer.Door.Object.OverFetcher = true;
						placer.Record.Position_state = ResourceDecoder.ReadResourceString(5942);
						placer.Record.Drop_position_state = "";
						ActiveProfile.NotifyObjectMoved(placer.Door.Object);
						placer.Door.SetNodeTag(placer.Door.Object.Uuid);
						// The position is converted into room coordinates before AddView so the
						// view does not jump.
						placer.Door.SetLogicalPosition(ActiveRoomView.ConvertPointTo(placer.Door.GetLogicalPosition(), placer.Door.GetSceneParent()));
						ActiveRoomView.AddView(placer.Door);
						placer.Door.Object.Center = placer.Door.GetLogicalPosition();
						placer.Door.layoutController.SetLayerIndex(402000);
						placer.Door.Object.Depth = 2000f;

						foreach (var node in placer.Door.CollectDescendants())
						{
							var nv = (ObjectView) node;
							nv.SetInteractive(false);
							nv.SetNodeTag(nv.Object.Uuid);
						}

						foreach (var node in placer.Door.CollectDescendants())
							if (node is ObjectView nv)
								nv.UpdateImage();

						if (placer.Record.animation_name != null)
							placer.Door.initialiseAnimators();

						if (placer.Door.Object.IsType(ResourceDecoder.ReadResourceString(10766)))
						{
							placer.Door.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
							placer.Door.UpdateImage();
						}
						else
						{
							placer.Door.Object.Position_state = "";
							if (placer.Door.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(11084)) is ObjectList held_objects)
							{
								foreach (var item in held_objects)
								{
									var held_object = (DHObject) item;
									var holder_name = held_object.StringValue(ResourceDecoder.ReadResourceString(11104));
									var held_view = placer.Door.FindObjectView(held_object);
									// The holder name has its first letter upper-cased, for
									// example "left" to "Left", and is looked up as a public
									// method on Holders. That method is called statically with the
									// held view, and names with no matching method are skipped.
									var method = typeof(Holders).GetMethod(holder_name.Substring(0, 1).ToUpper() + holder_name.Substring(1));
									if (method != null)
										method.Invoke(null, new object[] { held_view });
								}
							}
						}

						// Views taller than 200 get a flag set on their object.
						if (placer.Door.GetDisplayRect().size.Height > 200f)
							placer.Door.Object.BoolValue(ResourceDecoder.ReadResourceString(11134), true);
					}

					// A short 0.1 ease-out animation calls ScaleForDrag to scale the picked-up
					// view.
					SceneNode.RunAnimationCore(0.1, 0d, EaseType.Out, placer.ScaleForDrag, null);
				}
			}

			if (!in_gallery)
				placer.Door.UpdateImage();
			// Every path that reaches the end clears the drop position state, including the ones
			// that moved nothing.
			placer.Record.Drop_position_state = "";
		}
	}
}
