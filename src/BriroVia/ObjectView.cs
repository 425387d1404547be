using System;
using CocosSharp;
using BoxingTypes;
using System.Reflection;
using Game.Levels;
using Collections2;
using ExtensionMethods;
using PageGallery;
using Resources;
using Scene;

namespace BriroVia
{
	partial class ObjectView : SceneNode
	{
		/// <summary>
		/// Attaches thingview to the given part of this object's model and view. It settles
		/// anything thingview was carrying mid-drag, clears out whatever already sits on the part,
		/// reparents the view, then positions it from the part's rectangle or from a Holders method
		/// found by name.
		/// </summary>
		public void Hold(ObjectView thingview, string part)
		{
			HoldContext context = new HoldContext();
			context.Owner = thingview;

			// Converts thingview's position into its current parent's space before any reparenting
			// happens below.
			thingview.SetLogicalPosition(ConvertPointTo(thingview.GetLogicalPosition(), thingview.GetSceneParent()));

			if (thingview.Object.Holding != null)
			{
				foreach (string holding in thingview.Object.Holding.Keys)
				{
					ValueBoxer thing = thingview.Object.Holding.ValueForKey(holding);
					ObjectList keep = new ObjectList(Array.Empty<ValueBoxer>());

					if (thing is DHObject)
					{
						keep.Add(thing);
					}
					else if (thing is ObjectList)
					{
						keep = ((ObjectList)thing).MutableCopy();
					}

					// Only held objects that are still moving get settled here: each is dropped
					// and re-held on the same part, which re-registers it in place, and then
					// stopped.
					foreach (DHObject objectBeingHeld in keep)
					{
						if (!objectBeingHeld.Moving)
						{
							continue;
						}

						thingview.Object.DropFrom(objectBeingHeld, holding);
						thingview.Object.HoldOn(objectBeingHeld, holding);
						objectBeingHeld.StopMoving();

						// Update graphics
						ObjectView objview = thingview.FindObjectView(objectBeingHeld);

						// A hidden view means a separate room-level view stands in for it, and
						// that view's ghost is torn down before this view is shown again.
						if (objview.IsHidden())
						{
							ObjectView holdingview = thingview.RoomView.FindViewForObject(objectBeingHeld);

							if (holdingview.Ghost != null)
							{
								holdingview.Ghost.GhostOf = null;
								holdingview.Ghost.RemoveFromSuperview();
								holdingview.Ghost = null;
							}
						}

						objview.SetLogicalPosition(objectBeingHeld.Center);

						if (objview.Ghost != null)
						{
							objview.Ghost.GhostOf = null;
							objview.Ghost.RemoveFromSuperview();
							objview.Ghost = null;
						}

						objview.SetHidden(false);
						objview.SetTouchEnabled(true);
					}
				}
			}

			// An object already on the target part is cleared off first, so the part ends up
			// holding only thingview.
			if (Object.HasPart(part) && (Object.GetObjectOn(part) != null))
			{
				ObjectView view = FindObjectView(Object.GetObjectOn(part));

				if (view.Object.Moving)
				{
					// Position_state is copied before Drop and written back afterwards, so the
					// object keeps its state whatever Drop does to it.
					string positionState = view.Object.Position_state.Copy();

					view.Object.held_by.Drop(view.Object);
					view.Object.Position_state = positionState;
				}
				else
				{
					if (view.Ghost != null)
					{
						view.Ghost.GhostOf = null;
						view.Ghost.RemoveFromSuperview();
						view.Ghost = null;

						view.SetLogicalPosition(view.Object.Center);
						view.SetTouchEnabled(true);
						view.SetHidden(false);
					}

					// Moves the occupant's position into RoomView space, since Drop reparents it
					// out of this view.
					view.SetLogicalPosition(ConvertPointBetween(view.GetLogicalPosition(), RoomView));

					foreach (SceneNode node in view.GetSubviewList())
					{
						// Each settled child's ghost takes the child's place under the occupant,
						// keeping its on-screen position through the conversion.
						if (node is ObjectView child && child.Ghost != null && !child.Object.Moving)
						{
							ObjectView ghost = child.Ghost;

							ghost.ClearGhostState();
							child.Ghost = null;

							// Reposition ghost (to move with object)
							ghost.SetLogicalPosition(ghost.GetSceneParent().ConvertPointBetween(ghost.GetLogicalPosition(), view));

							child.RemoveFromSuperview();
							view.AddSubview(ghost);

							ghost.GhostOf = null;
						}
					}

					Drop(view);

					// For this part, the displaced object is pushed sideways from its own X at
					// this view's Y, to one side or the other by the object's stored value (for
					// example X 200 becomes 140 or 260). It is placed 30 deeper than its own depth
					// and has its motion and state reset.
					if (part.IsEqualToString(ResourceDecoder.ReadResourceString(10790)))
					{
						view.Object.PlaceAtMinz(new CCPoint(view.GetLogicalPosition().X + (Object.StringValue(ResourceDecoder.ReadResourceString(10790)).IsEqualToString(ResourceDecoder.ReadResourceString(13320)) ?
							-60 : 60), GetLogicalPosition().Y), view.Object.Depth + 30f);

						view.Object.Position_state = "";
						view.Object.Drop_position_state = "";
						view.Object.Vector_x = 0f;
						view.Object.Vector_y = 0f;
					}
					else
					{
						view.Object.PlaceAtMinz(new CCPoint(view.GetLogicalPosition().X, view.GetLogicalPosition().Y), Object.Depth);
					}

					view.UpdatePosition();
				}
			}

			Object.HoldOn(thingview.Object, part);
			// Layer 0 puts the held view at the base of this view's layer order.
			thingview.layoutController.SetLayerIndex(0);

			AddSubview(thingview);
			thingview.UpdateImage();

			if (Object.HasPart(part))
			{
				CGRect rect = Object.GetRectFor(part).GetRect();

				// Most parts centre thingview horizontally and lower it by its own numeric offset,
				// so a rect with mid Y 80 and offset 10 gives Y 70. The other branch stands it on
				// the rect's bottom: min Y 100 and height 40 give Y 120.
				if (!part.IsEqualToString(ResourceDecoder.ReadResourceString(39808)))
				{
					thingview.Object.Center = new CCPoint(CGRect.GetMidX(rect), CGRect.GetMidY(rect) - (float)thingview.Object.NumberValue(ResourceDecoder.ReadResourceString(41044)));
				} else
				{
					thingview.Object.Center = new CCPoint(CGRect.GetMidX(rect), CGRect.GetMinY(rect) + (thingview.Object.Height / 2f));
				}
			}
			else
			{
				thingview.Object.Center = thingview.GetLogicalPosition();

				// With no matching part rect, the part name with its first letter capitalised
				// picks a static Holders method by reflection, so "lap" calls Holders.Lap(this).
				// The slice needs a non-empty name, and if no method matches, nothing is called.
				MethodInfo method = typeof(Holders).GetMethod(part[..1].ToUpper() + part[1..]);

				if (method != null)
				{
					method.Invoke(null, new ObjectView[] { this });
				}
			}

			// Ghost copies are shown only when this object is held, its holder's flag is non-zero
			// and it is not moving. The new ghost is enlarged to 1.2 and then eased back by
			// ResetGhost over 0.3 seconds.
			if (Object.IsHeld && (Object.held_by.NumberValue(ResourceDecoder.ReadResourceString(39622)) != 0) && !Object.Moving)
			{
				CreateHoldingGhostViews();

				if (thingview.Ghost != null)
				{
					thingview.Ghost.ApplyUniformScale(1.2f);

					SceneNode.RunAnimation(0.3, new Action(context.ResetGhost));
				}
			}
			else if (!part.IsEqualToString(ResourceDecoder.ReadResourceString(10790)))
			{
				thingview.UpdatePosition();
			}

			// thingview's own hold hook is resolved by the same name-to-method rule, and it is
			// skipped when the value is null.
			string holdPart = thingview.Object.StringValue(ResourceDecoder.ReadResourceString(11104));

			if (holdPart != null)
			{
				MethodInfo holdMethod = typeof(Holders).GetMethod(holdPart[..1].ToUpper() + holdPart[1..]);

				if (holdMethod != null)
				{
					holdMethod.Invoke(null, new ObjectView[] { thingview });
				}
			}

			PageGalleryView.Current.TrackObject(Object);
		}

		/// <summary>
		/// Lifts this view out of its holder into the room so it can be dragged, then marks the
		/// model as moving.
		/// </summary>
		public void StartMoving()
		{
			if (ForFetcher)
			{
				foreach (SceneNode child in CollectDescendants())
				{
					if (child is ObjectView)
					{
						((ObjectView)child).ForFetcher = false;
					}
				}
			}

			if (Object.IsHeld)
			{
				CCPoint viewpos = GetLogicalPosition();
				SceneNode parent = GetSceneParent();

				// viewpos and parent are captured first because AddView changes the scene parent,
				// and the point is then re-expressed in the new parent's space.
				RoomView.AddView(this);

				SetLogicalPosition(parent.ConvertPointBetween(viewpos, GetSceneParent()));

				layoutController.SetLayerIndex(400000);

				DHObject holder = Object.held_by;
				// The holding part must be read before Drop, while the holder still lists this
				// object.
				string move_part = Object.held_by.WhereHolding(Object);

				Object.held_by.Drop(Object);

				// The former holder's view gets the part's Holders method to re-lay itself out
				// after losing the object.
				if (parent is ObjectView)
				{
					MethodInfo method = typeof(Holders).GetMethod(move_part[..1].ToUpper() + move_part[1..]);

					if (method != null)
					{
						method.Invoke(null, new SceneNode[] { parent });
					}
				}

				string hold_part = Object.StringValue(ResourceDecoder.ReadResourceString(11104));

				if (hold_part != null)
				{
					MethodInfo hold_method = typeof(Holders).GetMethod(hold_part[..1].ToUpper() + hold_part[1..]);

					if (hold_method != null)
					{
						hold_method.Invoke(null, new ObjectView[] { this });
					}
				}

				if (holder.IsType(ResourceDecoder.ReadResourceString(10766)))
				{
					holder = Object;
				}

				holder.Updated();

				PageGalleryView.Current.TrackObject(holder);

				UpdateImage();
			}

			// Layer 400000 is applied while reparenting. Unless the flag below is set, it is
			// lowered to 200000, which still stays above held views at layer 0.
			Object.StartMoving();

			if (!Object.BoolValue(ResourceDecoder.ReadResourceString(8256)))
			{
				layoutController.SetLayerIndex(200000);
			}
		}

		/// <summary>
		/// Same lift into the room as StartMoving. It leaves the object registered with its holder,
		/// runs no Holders methods and never calls Object.StartMoving.
		/// </summary>
		void StartMovingLocalDrag()
		{
			if (ForFetcher)
			{
				foreach (SceneNode child in CollectDescendants())
				{
					if (child is ObjectView)
					{
						((ObjectView)child).ForFetcher = false;
					}
				}
			}

			if (Object.IsHeld)
			{
				CCPoint viewpos = GetLogicalPosition();
				SceneNode parent = GetSceneParent();

				RoomView.AddView(this);

				SetLogicalPosition(parent.ConvertPointBetween(viewpos, GetSceneParent()));

				layoutController.SetLayerIndex(400000);

				DHObject holder = Object.held_by;

				if (holder.IsType(ResourceDecoder.ReadResourceString(10766)))
				{
					holder = Object;
				}

				PageGalleryView.Current.TrackObject(holder);
			}

			if (!Object.BoolValue(ResourceDecoder.ReadResourceString(8256)))
			{
				layoutController.SetLayerIndex(200000);
			}
		}
	}
}
