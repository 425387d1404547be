/*
 * Manages how an object's view sits in its room: dropping it onto whatever lies below, animating
 * it into place, resetting, destroying, refreshing its image, and clearing the room's caches when
 * views come and go. PutDownAtMinZ repeats until a placement is accepted. Each pass asks the level
 * for the surface below, places the model, and may run drop interactions that it finds by name
 * through reflection on Interactions. UpdateImage picks the image source and resizes the view,
 * then moves and updates objects held by pets. Holder callbacks are found the same way on Holders,
 * with the first letter of the stored name upper-cased.
 */
using System;
using System.Reflection;
using Box2D.Common;
using Box2D.Dynamics;
using CocosSharp;
using ExtensionMethods;
using Utilities;
using App.Options;
using Scene;
using Game.Levels;
using AnimationPlayback;
using PageGallery;
using Engine;
using Actions;
using Easing;
using DictionaryTypes;
using Collections2;

namespace BriroVia
{
	internal partial class ObjectView : SceneNode
	{
		/// <summary>
		/// min_z is the lowest depth allowed for the drop. It can be lowered by collisions and is
		/// capped at the level's maximum. Objects over the fetcher are detached instead of dropped,
		/// and views with a physics body are left as they are.
		/// </summary>
		public void PutDownAtMinZ(float min_z)
		{
			ObjectView obj_view = this;
			DHObject obj = Object;
			PlayLayer room_view = RoomView;
			
			if (obj.OverFetcher)
			{
				PageGalleryView.Current.DetachObjectView(obj_view);
				return;
			}
			
			if (B2Body != null)
			{
				return;
			}

			// The level's additional Z is subtracted only when DeviceReport.AlwaysTrue() returns
			// false.
			float max_z = room_view.Level.MaxZ();

			if(!DeviceReport.AlwaysTrue() && room_view.Level.AdditionalZ() != 0)
			{
				max_z -= room_view.Level.AdditionalZ();
			}

			obj_view.GetSceneParent().MoveToFront(obj_view);

			bool valid = true;

			// The start point is half the object's height above its logical position. For example,
			// a position Y of 100 and a height of 40 give a start Y of 120.
			CCPoint start_position = new CCPoint(obj_view.GetLogicalPosition().X, obj_view.GetLogicalPosition().Y + obj.Height / 2f);

			// step is the upper depth bound for the collision scan below.
			float step = obj_view.layoutController.GetLayerIndex() / 200;

			//do every other object
			if (!obj_view.Object.IsType(Statics.pets))
			{
				var hit = room_view.CollectDescendants();
				foreach (SceneNode node in hit)
				{
					if(node.IsHidden())
					{
						continue;
					}

					if (!(node is ObjectView))
					{
						continue;
					}
					ObjectView other_view = (ObjectView)node;

					//if it's held by the same as me we don't care
					if(other_view.Object.IsHeldBy(obj_view.Object))
					{
						continue;
					}

					DHObject other = other_view.Object;

					//is the point of the left handled by its owner
					bool left_point_handled = other.BoolValue(Statics.left_point_handled) || other.IsHeld && (other.held_by.BoolValue(Statics.left_point_handled) || other.held_by.BoolValue(Statics.can_have_children_regardless));

					if (obj_view == other_view)
					{
						continue;
					}

					//don't consider open objects
					if (other.Open)
					{
						continue;
					}						

					// A visible, closed, non-hangable view that overlaps this one and whose depth
					// lies strictly between min_z and step pulls min_z down to 10 below that
					// depth. For example, with min_z 0, step 100 and a depth of 50, min_z becomes
					// 40. Later views are then tested against the new min_z.
					if (!left_point_handled && !other.BoolValue(Statics.hangable_object) && other_view.IntersectsWith(obj_view) && (min_z < other_view.Object.Depth && other_view.Object.Depth < step))
					{
						PlatformHelper.LogMessage("Collision: " + other_view.Object.Name + " " + other_view.Object.Depth.ToString());
						min_z = other_view.Object.Depth - 10;
					}
				}
			}

			if(min_z > max_z)
			{
				min_z = max_z;
			}

			// Each failed pass raises start_position by at least 1, so the search moves upward
			// until a placement is accepted.
			do
			{
				float start_y = start_position.Y;

				if (obj.Animator_method == null || obj.BoolValue(Statics.animateConstantly))
				{
					obj_view.UpdateImage();

					// Item2 is null when nothing lies below, and then the object is placed at its
					// start height, capped at max_z.
					Tuple<CCPoint, DHObject> drop_res = room_view.Level.FindSurfaceBelow(obj, start_position, min_z);
					bool interaction_performed = false;

					if (drop_res.Item2 == null)
					{
						valid = true;

						if (start_y > max_z)
						{
							start_y = max_z;
						}

						//put the object down
						obj.PlaceAtMinz(new CCPoint(obj_view.GetLogicalPosition().X, start_y - obj.Height / 2), min_z + 15);
					}
					else
					{
						//try potentially above the floor
						DHObject above_result = obj.PlaceAtMinz(new CCPoint(start_position.X, start_position.Y - obj.Height / 2), min_z);
						if (above_result != null)
						{
							// For a target flagged CollapseObjectIfUnfit, placement is retried 15
							// higher.
							if (above_result.BoolValue(Statics.CollapseObjectIfUnfit))
							{
								above_result = obj.PlaceAtMinz(new CCPoint(start_position.X, start_position.Y - obj.Height / 2), min_z + 15);
							}
						}

						valid = false;
						bool one_was_tried = false;

						if (above_result != null)
						{
							//try all of the on_try_drop string interactions that can be performed
							foreach (SpriteConfig inter in above_result.Interactions)
							{
								// Only interactions whose GetIsHidden() returns true are
								// candidates. The label must match the dropped object's type and
								// the caption must match its name.
								if (!inter.GetIsHidden())
								{
									continue;
								}

								bool matches = true;

								//if it has an objectview type filter, check it
								if (inter.GetLabel() != null)
								{
									if (!obj_view.Object.IsType(inter.GetLabel()))
									{
										matches = false;
									}
								}

								//if it has a filter for the name of the object
								if (inter.GetCaption() != null)
								{
									if (!inter.GetCaption().IsEqualToString(obj_view.Object.Name))
									{
										matches = false;
									}
								}

								//if it passes the constraints in theory it could be performed, so try it
								if (matches)
								{
									one_was_tried = true;

									if (obj_view.Object != above_result)
									{
										//do the interaction function, if it returns true it was performed
										MethodInfo del = typeof(Interactions).GetMethod(inter.GetIdentifier().Substring(0, 1).ToUpper() + inter.GetIdentifier().Substring(1));
										valid = valid || (bool?)del?.Invoke(null, new[] { obj_view, room_view.FindViewForObject(above_result) }) == true;
										interaction_performed = valid;
									}
								}

							}
						}

						// If no interaction matched, the drop is accepted as it is.
						if (!one_was_tried)
						{
							valid = true;
						}

						if (!valid)
						{
							//laying it on top of another object            
							DHObject other_object = drop_res.Item2;

							// When the drop is rejected, the next pass starts just above the top
							// of the object below. If that point is not higher than the current
							// start, it starts 1 unit higher instead.
							CCPoint dropped_point_new = new CCPoint(start_position.X, other_object.GetCenterInRoom().Y + other_object.Height / 2 + 1);

							//checked here - if the thing it's being dropped on is higher than where it is being dropped, use that point
							if (dropped_point_new.Y > start_position.Y)
							{
								start_position = dropped_point_new;
							}
							//otherwise the dropped point gets increased anyway to avoid an infinite loop
							else
							{
								start_position = new CCPoint(start_position.X, start_position.Y + 1);
							}
						}
					}

					// After an accepted drop, a view that is not animating plays the drop sound
					// (unless an interaction ran) and eases to the model's center. Surfaces also
					// clear the room's caches.
					if (valid)
					{
						if (!obj_view.Animating)
						{
							if (!interaction_performed)
							{
								obj_view.PlayDropSound();
							}

							obj_view.UpdatePosition();
						}

						if (obj.Surface)
						{
							obj.Room.ClearCaches();
						}
					}
				}
				else
				{
					// Objects with an animator that does not run constantly skip the drop. Their
					// velocity is damped (x halved, y divided by 1.8) and clamped to plus or minus
					// 25, so an x of 80 ends at 25. valid keeps its initial true, so the loop ends
					// after this pass.
					obj.Vector_x = obj.Vector_x / 2f;
					obj.Vector_y = obj.Vector_y / 1.8f;

					if (obj.Vector_x > 25)
					{
						obj.Vector_x = 25;
					}

					if (obj.Vector_x < -25)
					{
						obj.Vector_x = -25;
					}

					if (obj.Vector_y < -25)
					{
						obj.Vector_y = -25;
					}

					if (obj.Vector_y > 25)
					{
						obj.Vector_y = 25;
					}

					obj.NumberValue(Statics.fall_vars, -10);

					obj.Center = obj_view.GetLogicalPosition();
				}

				if (obj.Animator_method != null)
				{
					AnimationPlayer.Instance.Enqueue(obj_view, obj.Animator_method);
				}
			}
			while (!valid);

			// Surfaces stop moving once placed, and the image and room layout are refreshed.
			if (obj.Surface)
			{
				obj.StopMoving();
			}

			obj_view.UpdateImage();

			room_view.MarkLayoutDirty();
		}

		public void UpdatePosition()
		{			
			// Eases the view's logical position to Object.Center over a 0.3 duration.
			SceneNode.RunAnimationCore(0.3, 0d, EaseType.EaseOut, () => SetLogicalPosition(Object.Center), null);
		}

		/// <summary>
		/// The float argument is ignored.
		/// </summary>
		public void Reset(float f)
		{
			Reset();
		}

		/// <summary>
		/// Resets the model and drops this view. It then rebuilds the room's views from the level
		/// and fades the object's new view in from zero opacity through FullFadeStep.Fade. The room
		/// is read before removal so it is still available afterwards.
		/// </summary>
		public void Reset()
		{
			FullFadeStep state = new FullFadeStep();

			Object.Reset();

			PlayLayer room_view = RoomView;

			RemoveFromSuperview();

			if (room_view == null)
			{
				return;
			}

			room_view.SyncViewsWithLevel();

			state.Owner = room_view.FindViewForObject(Object);

			if (state.Owner == null)
			{
				return;
			}

			state.Owner.SetOpacityValue(0f);

			SceneNode.RunAnimationCore(1d, 0d, EaseType.EaseOut, state.Fade, null);
		}

		public void Destroy(float f)
		{
			Destroy();
		}

		public void Destroy()
		{
			DeviceReport.GetCurrentConfig().ClearObjectHighlight(this);

			AnimationPlayer.Instance.RemoveView(this);

			// The holder and its relationship are read before the model is destroyed and the view
			// removed. If the relationship is null, the Substring call throws and the empty catch
			// swallows it, so no callback runs.
			bool holding = Object.Held;

			ObjectView holder = null;
			string holder_relationship = null;

			if (holding)
			{
				holder = (ObjectView)GetParentNode();
				if (holder != null)
				{
					holder_relationship = holder.Object.WhereHolding(Object);
				}
			}

			SetTouchEnabled(false);
			Object.Destroy();

			RemoveFromSuperview();

			if (holding)
			{
				try
				{					
					MethodInfo del = typeof(Holders).GetMethod(holder_relationship.Substring(0, 1).ToUpper() + holder_relationship.Substring(1));
					del?.Invoke(null, new[] { holder });
				}
				catch
				{
					//fail silently
				}
			}
		}

		/// <summary>
		/// Pets on the fetcher without a costume holder use min_image. Other fetcher views look up
		/// "&lt;Position_state&gt;_image" in the fetcher frame data and fall back to its Image
		/// entry. All remaining views use the model's current image file.
		/// </summary>
		public void UpdateImage()
		{
			string new_src = null;
			string overlay_src = null;
			bool for_fetcher = false;

			if (ForFetcher && Object.IsType(Statics.pets) && Object.GetHolderOfType(Statics.costume) == null)
			{
				new_src = Object.StringValue(Statics.min_image);
				for_fetcher = true;
			}
			else
			{
				string fetcher_src = null;

				if (ForFetcher)
				{
					var fetcher_frame_data = Object.ObjectValue(Statics.fetcher_frame_data) as PlistDictionary;

					if (fetcher_frame_data != null)
					{
						fetcher_src = fetcher_frame_data[Object.Position_state + Statics._image].ToString();

						if (fetcher_src == null)
						{
							fetcher_src = fetcher_frame_data[Statics.Image].ToString();
						}
					}
				}

				if (fetcher_src != null)
				{
					for_fetcher = true;
					new_src = fetcher_src;
				}
				else
				{
					new_src = Object.CurrentImageFile();
					Object.UpdateImage(new_src);
				}
			}

			overlay_src = Object.CurrentOverlayImageFile();

			if (new_src == null)
			{
				return;
			}

			// Nothing is redone when the image is unchanged and the overlay is null or unchanged.
			if (new_src.IsEqualToString(CurrentImage) && (overlay_src == null || overlay_src.IsEqualToString(CurrentOverlayImage)))
			{
				return;
			}

			ObjectActions.ApplyEffect(this);

			CurrentImage = new_src.Copy();
			CurrentOverlayImage = overlay_src.Copy();
			TransparencyData = null;

			// Fetcher views are sized from the image itself. A zero width becomes a 1×1 rect so
			// the view keeps a non-empty content rect.
			if (for_fetcher)
			{
				CCSize size = DeviceReport.SizeOfImage(CurrentImage);

				SetContentRect(CGRect.Make(0, 0, size.Width, size.Height));

				if (size.Width == 0)
				{
					SetContentRect(CGRect.Make(0, 0, 1, 1));
				}
			}
			else
			{
				SetContentRect(CGRect.Make(0, 0, Object.Width, Object.Height));
			}

			// The position is saved and restored around the display-rect change so the view stays
			// where it was.
			CCPoint position = GetLogicalPosition();
			SetDisplayRect(GetContentRect());
			SetLogicalPosition(position);
			EnableNeedsLayout();

			// Only pets that hold something go on to reposition what they hold.
			if (!Object.IsType(Statics.pets) || Object.Holding == null)
			{
				return;
			}

			foreach (string layer in Object.Holding.Keys)
			{
				var objects_on_layer = Object.GetObjectsOn(layer);

				if (objects_on_layer == null)
				{
					continue;
				}

				// A layer holds either a single DHObject or an ObjectList. A single object on the
				// pet layer rests on the bottom edge of the fetcher rect. On other layers it is
				// centered and then lowered by its Height value.
				if (objects_on_layer is DHObject)
				{
					ObjectView held_view = FindObjectView((DHObject)objects_on_layer);

					if (held_view == null)
					{
						continue;
					}

					CGRect rect = Object.GetRectForFetcher(layer, for_fetcher).GetRect();

					if (layer.IsEqualToString(Statics.pet))
					{
						held_view.SetLogicalPosition(new CCPoint(CGRect.GetMidX(rect), CGRect.GetMinY(rect) + held_view.Object.Height / 2f));
					}
					else
					{
						held_view.SetLogicalPosition(new CCPoint(CGRect.GetMidX(rect), (float)(CGRect.GetMidY(rect) - held_view.Object.NumberValue(Statics.Height))));
					}

					// The model's center follows the moved view, and the object's
					// overlayImageInverseFile names the Holders method called with its view.
					held_view.Object.Center = held_view.GetLogicalPosition();

					string holder_method = held_view.Object.StringValue(Statics.overlayImageInverseFile);

					if (holder_method == null)
					{
						continue;
					}

					MethodInfo del = typeof(Holders).GetMethod(holder_method.Substring(0, 1).ToUpper() + holder_method.Substring(1));
					del?.Invoke(null, new[] { held_view });
				}
				else
				{
					// Objects in a list are not moved. Only their holder method runs.
					foreach (object item in (ObjectList)objects_on_layer)
					{
						DHObject pet = (DHObject)item;

						string holder_method = pet.StringValue(Statics.overlayImageInverseFile);
						ObjectView pet_view = FindObjectView(pet);

						if (pet_view == null || holder_method == null)
						{
							continue;
						}

						MethodInfo del = typeof(Holders).GetMethod(holder_method.Substring(0, 1).ToUpper() + holder_method.Substring(1));
						del?.Invoke(null, new[] { pet_view });
					}
				}
			}
		}

		/// <summary>
		/// Clears the room's caches and the fetcher flag before detaching. If this view is a ghost,
		/// the view it mirrors is disabled and removed, and the back-link on Ghost is cleared.
		/// </summary>
		public override void RemoveFromSuperview()
		{
			if(RoomView != null)
			{
				RoomView.ClearCaches();
			}

			ForFetcher = false;

			if (GhostOf != null)
			{
				GhostOf.SetTouchEnabled(false);
				GhostOf.RemoveFromSuperview();

				if (Ghost != null)
				{
					Ghost.GhostOf = null;
				}
			}

			Ghost = null;

			base.RemoveFromSuperview();
		}

		public override void AddSubview(SceneNode view)
		{
			// Adding any ObjectView clears the room's caches.
			if (view is ObjectView)
			{
				PlayLayer room = RoomView;
				if (room != null)
				{
					room.ClearCaches();
				}
			}

			base.AddSubview(view);

			// Setting the position again after attaching makes the node apply it under its new
			// parent.
			view.SetLogicalPosition(view.GetLogicalPosition());
		}
	}
}
