/*
 * Static layout routines for container objects. Each one takes the ObjectView of a container and
 * arranges the views of the objects it holds by setting position, layer index, touch, scale,
 * rotation and image state. The model's DHObject.Center and the view's position are kept in step
 * in one of two ways: Center is set and then UpdatePosition is called, or SetLogicalPosition is
 * called and Center is copied back from the view. The stack routines copy the list of objects on
 * the container and drop the ones that are Moving, then place the rest in a column. They disable
 * touch on the placed items and re-enable it on the last one placed, so only one stays
 * interactive. Several routines only delegate to another one, and some add random jitter through
 * PlatformHelper.NextRandom, so calling them twice can give different positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Collections2;
using ExtensionMethods;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
	/// <summary>
	/// Holds no state. Every member is a static routine that works only on the view passed in, its
	/// model object and that model's subviews or holdings.
	/// </summary>
	class Holders
	{
		/// <summary>
		/// Stacks the objects on the cone downward at x = 13. Each object is placed by the running
		/// total of the earlier objects' state-dependent steps: 5 for the first matched state, 8
		/// for the second, 13 otherwise. Example: states (first, other, second) give y = 2, -3 and
		/// -16.
		/// </summary>
		public static void Cone(ObjectView cone) {
			ObjectList holders = (ObjectList)cone.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27910));
			int number = 0;
			for (int i = 0; i < holders.Count; i++) {
				DHObject holder = (DHObject)holders[i];
				ObjectView view = cone.FindObjectView(holder);
				// The offset is read before this holder's own step is added, so a holder's state
				// moves the holders after it, not itself.
				holder.Center = new CCPoint(13, 2 - number);
				if (holder.State.IsEqualToString(ResourceDecoder.ReadResourceString(22026))) {
					number += 5;
				} else if (!holder.State.IsEqualToString(ResourceDecoder.ReadResourceString(22558))) {
					number += 13;
				} else {
					number += 8;
				}
				view.SetLogicalPosition(holder.Center);
				// Layer indices rise by 10 per position and MoveToFront runs in the same order, so
				// later holders end up drawn above earlier ones.
				view.layoutController.SetLayerIndex(i * 10);
				view.GetParentNode().MoveToFront(view);
			}
		}

		/// <summary>
		/// Hides every subview and disables touch on it. Subviews whose state matches the resource
		/// string are also drawn at half size.
		/// </summary>
		public static void Gumball(ObjectView holder) {
			foreach (ObjectView view in holder.GetSubviewList()) {
				if (view != null) {
					view.SetTouchEnabled(false);
					view.SetHidden(true);
					if (view.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(26924))) {
						view.ApplyUniformScale(0.5f);
					}
				}
			}
		}

		/// <summary>
		/// Pins each subview that is not being dragged at (30, 36) and sets its position state.
		/// Moving objects are skipped so a drag in progress is not snapped back.
		/// </summary>
		public static void Toiletroll(ObjectView holder) {
			foreach (ObjectView view in holder.GetSubviewList()) {
				if (view != null) {
					if (view.Object.Moving) continue;
					view.SetLogicalPosition(new CCPoint(30, 36));
					// Copies the position back from the view so the model and the view agree.
					view.Object.Center = view.GetLogicalPosition();
					view.Object.Position_state = ResourceDecoder.ReadResourceString(19320);
					view.UpdateImage();
				}
			}
		}

		/// <summary>
		/// Lays out a column of cones at x = 14. A cone being dragged is left out, and only the
		/// last one placed stays touchable.
		/// </summary>
		public static void Coneholder(ObjectView coneholder) {
			DHObject b = coneholder.Object;
			// A copy is filtered while the original list is enumerated, so the list being iterated
			// is never changed.
			ObjectList cones = ((ObjectList)b.GetObjectsOn(ResourceDecoder.ReadResourceString(19258))).Copy();
			foreach (DHObject m in (ObjectList)b.GetObjectsOn(ResourceDecoder.ReadResourceString(19258))) {
				if (m.Moving) cones.Remove(m);
			}
			if (cones.Count == 0) return;
			ObjectView convoy = null;
			// When the flag is false, o is true: the loop starts at index 0 and the whole column
			// shifts 7 lower. When the flag is true, index 0 keeps its current position.
			bool o = !b.Bool(ResourceDecoder.ReadResourceString(32832));
			for (int i = o ? 0 : 1; i < cones.Count; i++) {
				DHObject n = (DHObject)cones[i];
				convoy = coneholder.FindObjectView(n);
				// y = 20 - 7i - (o ? 7 : 0). Example with o true and 3 cones: y = 13, 6, -1.
				n.Center = new CCPoint(14, (i * -7) + 20 - (o ? 7 : 0));
				// SetLogicalPosition is used only when more than one cone (o true) or more than
				// two cones (o false) are in the list. For smaller stacks the view is refreshed
				// with UpdatePosition instead.
				if (cones.Count > (o ? 1 : 2)) {
					convoy.SetLogicalPosition(n.Center);
				}
				else {
					convoy.UpdatePosition();
				}
				// The layer falls by 10 per step down the column, so index 0 is drawn above later
				// cones. SendToBack also runs in this order.
				convoy.layoutController.SetLayerIndex(200 - (i * 10));
				convoy.SetTouchEnabled(false);
				n.State = ResourceDecoder.ReadResourceString(20064);
				convoy.UpdateImage();
				convoy.GetParentNode().SendToBack(convoy);
			}
			// convoy stays null when the loop body never runs, for example when o is false with a
			// single cone. The last cone placed gets touch back and an empty State, so its image
			// differs from the rest.
			if (convoy != null) {
				convoy.SetTouchEnabled(true);
				convoy.Object.State = "";
				convoy.UpdateImage();
			}
		}

		/// <summary>
		/// Works like Coneholder for trays at x = 50 with y = -7i - (o ? 7 : 0). Here the layer
		/// grows down the column and UpdatePosition is always used.
		/// </summary>
		public static void Traystack(ObjectView trayholder) {
			DHObject trayholder2 = trayholder.Object;
			ObjectList trays = ((ObjectList)trayholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(19948))).Copy();
			foreach (DHObject n in (ObjectList)trayholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(19948))) {
				if (n.Moving) trays.Remove(n);
			}
			if (trays.Count == 0) return;
			ObjectView trayview = null;
			// The flag is read with the same resource key used to collect the trays.
			bool o = !trayholder2.Bool(ResourceDecoder.ReadResourceString(19948));
			for (int i = o ? 0 : 1; i < trays.Count; i++) {
				DHObject p = (DHObject)trays[i];
				trayview = trayholder.FindObjectView(p);
				p.Center = new CCPoint(50, i * -7 - (o ? 7 : 0));
				trayview.UpdatePosition();
				trayview.layoutController.SetLayerIndex(i * 10);
				trayview.SetTouchEnabled(false);
				p.State = ResourceDecoder.ReadResourceString(20342);
				trayview.UpdateImage();
				trayview.GetParentNode().SendToBack(trayview);
			}
			if (trayview != null) {
				// Only the last tray placed becomes touchable again. Its State is left as set in
				// the loop.
				trayview.SetTouchEnabled(true);
			}
		}

		/// <summary>
		/// Stacks plates 4 units apart downward (y = -4i) around x = 28, with a small random x
		/// offset, and leaves only the last one touchable.
		/// </summary>
		public static void Platestack(ObjectView trayholder) {
			DHObject trayholder2 = trayholder.Object;
			ObjectList trays = ((ObjectList)trayholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(20020))).Copy();
			foreach (DHObject n in (ObjectList)trayholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(20020))) {
				if (n.Moving) trays.Remove(n);
			}
			if (trays.Count == 0) {
				return;
			}
			ObjectView trayview = null;
			for (int i = 0; i < trays.Count; i++) {
				DHObject p = (DHObject)trays[i];
				trayview = trayholder.FindObjectView(p);
				// A plate is moved only when its y differs from its slot. A plate already in the
				// right slot keeps its earlier random x, so repeated layouts do not make the stack
				// jitter.
				if (p.Center.Y != i * -4) {
					// The x offset is NextRandom() % 3, so it adds 0 to 2 when NextRandom returns
					// a non-negative value.
					p.Center = new CCPoint(28 + (PlatformHelper.NextRandom() % 3), i * -4);
				}
				trayview.UpdatePosition();
				trayview.layoutController.SetLayerIndex(i * 10);
				trayview.SetTouchEnabled(false);
				trayview.GetParentNode().SendToBack(trayview);
			}
			// The early return above guarantees at least one pass through the loop, so trayview
			// holds the last plate's view here.
			trayview.SetTouchEnabled(true);
		}

		/// <summary>
		/// Stacks cups at x = 28, 4 units apart downward, each rotated 180 degrees. Only the last
		/// one is touchable afterwards.
		/// </summary>
		public static void Cupstack(ObjectView cupholder) {
			DHObject cupholder2 = cupholder.Object;
			ObjectList trays = ((ObjectList)cupholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(20044))).Copy();
			foreach (DHObject n in (ObjectList)cupholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(20044))) {
				if (n.Moving) trays.Remove(n);
			}
			if (trays.Count == 0) return;
			ObjectView trayview = null;
			for (int i = 0; i < trays.Count; i++) {
				DHObject f = (DHObject)trays[i];
				trayview = cupholder.FindObjectView(f);
				f.Center = new CCPoint(28, (i * -4));
				trayview.UpdatePosition();
				trayview.layoutController.SetLayerIndex(i * 10);
				trayview.SetTouchEnabled(false);
				trayview.GetParentNode().SendToBack(trayview);
				trayview.SetRotationDegrees(180);
			}
			trayview.SetTouchEnabled(true);
		}

		/// <summary>
		/// Scatters forks around the holder's horizontal middle. x = Width/2 + (NextRandom() % 5) -
		/// 2 and y = 25 - (NextRandom() % 7). With non-negative random values that is -2..+2 around
		/// the middle and y from 19 to 25.
		/// </summary>
		public static void Forkstack(ObjectView cupholder) {
			DHObject cupholder2 = cupholder.Object;
			ObjectList trays = ((ObjectList)cupholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(20082))).Copy();
			foreach (DHObject n in (ObjectList)cupholder2.GetObjectsOn(ResourceDecoder.ReadResourceString(20082))) {
				if (n.Moving) trays.Remove(n);
			}
			if (trays.Count == 0) return;
			ObjectView trayview = null;
			for (int i = 0; i < trays.Count; i++) {
				DHObject f = (DHObject)trays[i];
				trayview = cupholder.FindObjectView(f);
				f.Center = new CCPoint(cupholder.Object.Width / 2f + (PlatformHelper.NextRandom() % 5) - 2, 25 - (PlatformHelper.NextRandom() % 7));
				// The pivot is set before the rotation below, so each fork turns about a point 80%
				// of the way up its height, not about its center.
				trayview.layoutController.SetPivot(new CCPoint(0.5f, 0.8f));
				trayview.UpdatePosition();
				trayview.layoutController.SetLayerIndex(i * 10);
				// The rotation is (NextRandom() % 30) - 15, i.e. -15 to 14 degrees for
				// non-negative random values, and it is redrawn on every call.
				trayview.SetRotationDegrees((PlatformHelper.NextRandom() % 30) - 15);
			}
			trayview.SetTouchEnabled(true);
		}

		/// <summary>
		/// Stacks every object after index 0 upward at x = 12. Index 0 is never moved, and nothing
		/// is done with fewer than two holdings.
		/// </summary>
		public static void Cupholder(ObjectView cone) {
			ObjectList holdings = (ObjectList)cone.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(19282));
			if (holdings.Count < 2) return;
			ObjectView coneView = null;
			// n counts only placed objects, so a skipped moving object leaves no gap. Example:
			// holdings [base, a, moving, b] put a at y = 5 and b at y = 10.
			int n = 1;
			for (int i = 1; i < holdings.Count; i++) {
				DHObject m = (DHObject)holdings[i];
				if (m.Moving) continue;
				coneView = cone.FindObjectView(m);
				m.Center = new CCPoint(12, n * 5);
				coneView.SetLogicalPosition(m.Center);
				coneView.layoutController.SetLayerIndex(200 + (n * 10));
				coneView.SetTouchEnabled(false);
				n++;
			}
			if (coneView != null) {
				// Only the last object placed becomes touchable again.
				coneView.SetTouchEnabled(true);
			}
		}

		/// <summary>
		/// Sets each subview's layer index from its top edge, Center.Y + Height/2, truncated to
		/// int. Example: Center.Y 40 and Height 30 give index 55.
		/// </summary>
		public static void Conveyer(ObjectView trolley) {
			foreach (ObjectView view in trolley.GetSubviewList()) {
				if (view != null) {
					view.layoutController.SetLayerIndex((int)(view.Object.Center.Y + (view.Object.Height / 2)));
				}
			}
		}

		/// <summary>
		/// Objects in the bucket's holding set for the resource key are parked at (Width/2 + 3, 0).
		/// The others get a fan of tilts that starts at -19 degrees.
		/// </summary>
		public static void Bucket(ObjectView bucket) {
            float unBlocked = -19;
			foreach (ObjectView view in bucket.GetSubviewList()) {
				if (view != null) {
					if (((ObjectList)bucket.Object.Holding.GetObjectsFor(ResourceDecoder.ReadResourceString(22506))).Contains(view.Object)) {
						view.Object.Center = new CCPoint(bucket.Object.Width / 2f + 3, 0);
					}
					else {
                        // A view with rotation 0 has not been tilted yet and gets the current
                        // angle. Each view that is already tilted pushes the angle for later views
                        // up by 20.
                        if (view.GetRotationDegrees() == 0) {
							view.layoutController.SetLayerIndex(0);
							view.SetRotationDegrees(unBlocked);
							// The angle is exactly 1 only after one step from -19. Example: an
							// already-tilted view followed by a new one gives the new one rotation
							// 1 and layer 10.
							if (unBlocked == 1) {
								view.layoutController.SetLayerIndex(10);
                            }
						}
						else {
							unBlocked += 20;
						}
					}
				}
			}
        }

		/// <summary>
		/// Puts objects in the crib's holding set at (84, 23), tilted 10 degrees on layer 1. Other
		/// subviews keep their position and are shrunk to 0.8.
		/// </summary>
		public static void Cribholder(ObjectView crib) {
			foreach (ObjectView view in crib.GetSubviewList()) {
				if (view != null) {
					if (((ObjectList)crib.Object.Holding.GetObjectsFor(ResourceDecoder.ReadResourceString(32854))).Contains(view.Object)) {
						view.layoutController.SetLayerIndex(1);
						view.SetLogicalPosition(new CCPoint(84, 23));
						view.SetRotationDegrees(10);
					}
					else {
						view.ApplyUniformScale(0.8f);
					}
					// Runs for both branches, so the model Center always follows whatever position
					// the view now has.
					view.Object.Center = view.GetLogicalPosition();
				}
			}
        }

		/// <summary>
		/// Uses an `as` cast, so subviews that are not ObjectViews are skipped. Held objects go to
		/// (84, 110) on layer 1 and the others are scaled to 0.97. Every view gets a 5 degree tilt.
		/// </summary>
		public static void Cribshelf(ObjectView crib) {
			foreach (SceneNode mm in crib.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					if (((ObjectList)crib.Object.Holding.GetObjectsFor(ResourceDecoder.ReadResourceString(32878))).Contains(view.Object)) {
						view.layoutController.SetLayerIndex(1);
						view.SetLogicalPosition(new CCPoint(84, 110));
					}
					else {
						view.ApplyUniformScale(0.97f);
					}
					view.Object.Center = view.GetLogicalPosition();
					view.SetRotationDegrees(5);
				}
			}
        }

		/// <summary>
		/// Hides objects in the bucket's holding set for the resource key and moves them far
		/// outside the scene to (3000, 3000), with the model Center matching. Other subviews are
		/// not touched.
		/// </summary>
		public static void Stash(ObjectView bucket) {
			foreach (ObjectView view in bucket.GetSubviewList()) {
				if (view != null) {
					if (((ObjectList)bucket.Object.Holding.GetObjectsFor(ResourceDecoder.ReadResourceString(22522))).Contains(view.Object)) {
						view.SetHidden(true);
						view.SetLogicalPosition(new CCPoint(3000, 3000));
						view.Object.Center = view.GetLogicalPosition();
					}
				}
			}
		}

		/// <summary>
		/// Uses exactly the same layout as Baghook.
		/// </summary>
		public static void Bagshadow(ObjectView tray) {
			Baghook(tray);
		}

		/// <summary>
		/// Every subview is scaled to 0.9 at (9, 47). The one whose name matches the resource
		/// string is shown or faded out depending on whether anything is on the hook.
		/// </summary>
		public static void Baghook(ObjectView hook) {
			ObjectList holding = (ObjectList)hook.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27334));
			bool keepVisible = holding.Count > 0;
			// The && short-circuits, so holding[0] is read only when the list is non-empty. Only
			// the first object decides the image variant.
			bool isCopies = keepVisible && ((DHObject)holding[0]).IsType(ResourceDecoder.ReadResourceString(27620));
			foreach (ObjectView view in hook.GetSubviewList()) {
				if (view != null) {
					view.ApplyUniformScale(0.9f);
					view.Object.Center = new CCPoint(9, 47);
					view.UpdatePosition();
					if (view.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(32900))) {
						view.layoutController.SetLayerIndex(0);
						if (keepVisible) {
							if (isCopies) {
								view.Object.Position_state = ResourceDecoder.ReadResourceString(27620);
							}
							else {
								view.Object.Position_state = "";
							}
							view.UpdateImage();
							// Fades in over 0.5 after the image is chosen. With an empty hook it
							// fades out over 0.1 instead, and the view stays in place with its
							// image unchanged.
							SceneNode.RunAnimation(0.5f, () => {
								view.SetOpacityValue(1);
							});
						}
						else {
							SceneNode.RunAnimation(0.1f, () => {
								view.SetOpacityValue(0);
							});
						}
					}
					else {
						view.layoutController.SetLayerIndex(1);
					}
				}
			}
        }

		/// <summary>
		/// Objects of the resource type get scale 0.9 on layer 10, and all others get 0.8 on layer
		/// 1. Both are centered horizontally with their bottom edge at the hook's vertical middle.
		/// </summary>
		public static void Hook(ObjectView hook) {
			foreach (ObjectView view in hook.GetSubviewList()) {
				if (view != null) {
					if (view.Object.IsType(ResourceDecoder.ReadResourceString(31348))) {
						// UpdatePosition runs before the Center is assigned below, so this call
						// uses the Center the object had before.
						view.UpdatePosition();
						view.ApplyUniformScale(0.9f);
						view.layoutController.SetLayerIndex(10);
					}
					else {
						view.UpdatePosition();
						view.ApplyUniformScale(0.8f);
						view.layoutController.SetLayerIndex(1);
					}
					// y = view Height/2 + hook Height/2. Example: a 20-tall view on a 40-tall hook
					// gets y = 30.
					view.Object.Center = new CCPoint(hook.Object.Width / 2, (view.Object.Height / 2) + (hook.Object.Height / 2));
				}
			}
        }

		/// <summary>
		/// Places each subview 3 units lower than the one before it. The step is added before use,
		/// so the first lands at y = 32, then 29, then 26, at x = 38.
		/// </summary>
		public static void Inbox(ObjectView inbox) {
			int number = 0;
			foreach (ObjectView view in inbox.GetSubviewList()) {
				if (view != null) {
					view.UpdateImage();
					number += 3;
					view.Object.Center = new CCPoint(38, 35 - number);
					view.UpdatePosition();
					// The position state is set after UpdateImage, so the drawn image reflects it
					// only from the next image update.
					view.Object.Position_state = ResourceDecoder.ReadResourceString(32924);
				}
			}
        }

		/// <summary>
		/// Sets each subview's position state and image first, then places it at (15, -11), partly
		/// below the dock's origin.
		/// </summary>
		public static void Phonedock(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Position_state = ResourceDecoder.ReadResourceString(32938);
					view.UpdateImage();
					view.Object.Center = new CCPoint(15, -11);
					view.UpdatePosition();
				}
			}
		}

		/// <summary>
		/// Places every subview at the fixed point (52, 55).
		/// </summary>
		public static void Coffeepot(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(52, 55);
					view.UpdatePosition();
				}
			}
		}

		/// <summary>
		/// Centers each subview horizontally with its top at the dock's top, given that the view is
		/// drawn at 0.8. y = Height - (view Height/2) * 0.8, so a 100-tall dock and a 50-tall view
		/// give y = 80.
		/// </summary>
		public static void Vend(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(dock.Object.Width / 2f, dock.Object.Height - ((view.Object.Height / 2f) * 0.8f)); // vend scales the image to 0.8
					view.UpdatePosition();
					view.Object.Hidden = true;
					// Stores 0.8 under the resource-8224 value. Rail reads that same key back and
					// applies it as the uniform scale.
					view.Object.ValueValue(ResourceDecoder.ReadResourceString(8224), 0.8f);
				}
			}
		}

		/// <summary>
		/// Turns every subview a quarter turn and leaves its position alone.
		/// </summary>
		public static void Vendbucket(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.SetRotationDegrees(90);
				}
			}
        }

		/// <summary>
		/// Centers each subview horizontally and puts its bottom edge on the dock's y = 0, at 0.9
		/// scale, after switching its position state.
		/// </summary>
		public static void Fileholder(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Position_state = ResourceDecoder.ReadResourceString(32954);
					view.UpdateImage();
					view.Object.Center = new CCPoint(dock.Object.Width / 2, (view.Object.Height / 2) + 0);
					view.ApplyUniformScale(0.9f);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Only subviews of the resource type are moved to y = 35. Their x is kept.
		/// </summary>
		public static void Fileonbed(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					if (view.Object.IsType(ResourceDecoder.ReadResourceString(30266))) {
						view.Object.Center = new CCPoint(view.Object.Center.X, 35);
						view.UpdatePosition();
					}
				}
			}
        }

		/// <summary>
		/// Puts each subview at the dock's center plus a random offset, NextRandom() % 20 in x and
		/// % 12 in y. That is 0–19 and 0–11 for non-negative random values, so bags spread right
		/// and up, never left or down.
		/// </summary>
		public static void Carbags(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(dock.Object.Width / 2 + (PlatformHelper.NextRandom() % 20), dock.Object.Height / 2 + (PlatformHelper.NextRandom() % 12));
					view.UpdatePosition();
				}
			}
		}

		/// <summary>
		/// Centers every subview on the dock.
		/// </summary>
		public static void Default(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(dock.Object.Width / 2, dock.Object.Height / 2);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Centers horizontally and aligns each subview's top edge with the dock's top: y = Height
		/// - view Height/2.
		/// </summary>
		public static void Defaultbase(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(dock.Object.Width / 2, dock.Object.Height - (view.Object.Height / 2));
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Same as Defaultbase but 4 units lower, so the object sits slightly inside the top edge.
		/// </summary>
		public static void Onsaucer(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(dock.Object.Width / 2, dock.Object.Height - (view.Object.Height / 2) - 4);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Centers every subview and gives it layer index -100 so it draws behind the dock's other
		/// content.
		/// </summary>
		public static void Defaultbehind(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(dock.Object.Width / 2, dock.Object.Height / 2);
					view.UpdatePosition();
					view.layoutController.SetLayerIndex(-100);
				}
			}
        }

		/// <summary>
		/// Centers horizontally at the fixed height y = 5.
		/// </summary>
		public static void Helium(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(dock.Object.Width / 2, 5);
					view.UpdatePosition();
				}
			}
		}

		/// <summary>
		/// Puts every subview at the dock's origin.
		/// </summary>
		public static void Pump_holder(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(0, 0);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Uses the same position state as Payphone, but at (18, 23). The view is moved with
		/// SetLogicalPosition from the model Center.
		/// </summary>
		public static void Phone_holder(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(18, 23);
					view.Object.Position_state = ResourceDecoder.ReadResourceString(32970);
					view.UpdateImage();
					view.SetLogicalPosition(view.Object.Center);
				}
			}
		}

		/// <summary>
		/// Same as Phone_holder at (25, 50).
		/// </summary>
		public static void Payphone(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(25, 50);
					view.Object.Position_state = ResourceDecoder.ReadResourceString(32970);
					view.UpdateImage();
					view.SetLogicalPosition(view.Object.Center);
				}
			}
		}

		/// <summary>
		/// Puts every subview at the dock's origin, like Pump_holder.
		/// </summary>
		public static void Fuel_tank(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(0, 0);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Places every subview at the fixed point (10, 35).
		/// </summary>
		public static void Stethoscope_holder(ObjectView dock) {
			foreach (ObjectView view in dock.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(10, 35);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Positions each occupant of the bed. The horizontal shift n depends on the bed flag and a
		/// stored value, and the vertical lift v depends on the occupant's person type.
		/// </summary>
		public static void Hospitalbed(ObjectView bed) {
			foreach (SceneNode mm in bed.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					int v = 40;
					int n = 0;
					// When the flag is false, occupants shift left by 26 plus the bed's stored
					// value. Example: a value of 4 gives n = -30.
					if (!bed.Object.Bool(ResourceDecoder.ReadResourceString(13332))) {
						n = -26;
						n -= (int)bed.Object.Value(ResourceDecoder.ReadResourceString(32986));
					}
					if (view.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(16086))) {
						v = 15;
					}
					// These two person types override both offsets, so they ignore the flag shift
					// and sit higher (v = 70).
					if (view.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(13390)) || view.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						v = 70;
						n = 0;
					}
					// Center = (W/2 + 16 + n, H/2 + v - 10). Example: a bed of 200 x 100 with the
					// flag false, value 4 and a default type gives (86, 80).
					view.Object.Center = new CCPoint(bed.Object.Width / 2 + 16 + n, bed.Object.Height / 2 + v - 10);
					view.ApplyUniformScale(0.8f);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Same person-type offsets as Hospitalbed without the flag shift, at x offset +6 and scale
		/// 0.9. n is never non-zero here.
		/// </summary>
		public static void Hospitalroombed(ObjectView bed) {
			foreach (SceneNode mm in bed.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					int v = 40;
					int n = 0;
					if (view.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(16086))) {
						v = 15;
					}
					if (view.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(13390)) || view.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						v = 70;
						n = 0;
					}
					view.Object.Center = new CCPoint(bed.Object.Width / 2 + 6 + n, (bed.Object.Height / 2) + v - 10);
					view.ApplyUniformScale(0.9f);
					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Puts every ObjectView subview at (0, 20) and sets its position state and image. Non-view
		/// nodes are skipped by the second null check.
		/// </summary>
		public static void Mixerbowl(ObjectView dock) {
			foreach (SceneNode mm in dock.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					view.Object.Center = new CCPoint(0, 20);
					view.UpdatePosition();
				}
				if (view == null) {
					continue;
				}
				view.Object.Position_state = ResourceDecoder.ReadResourceString(33008);
				view.UpdateImage();
			}
        }

		/// <summary>
		/// Places every ObjectView subview at the fixed point (10, 35).
		/// </summary>
		public static void Otoscope_holder(ObjectView dock) {
			foreach (SceneNode mm in dock.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					view.Object.Center = new CCPoint(10, 35);
					view.UpdatePosition();
				}
			}
		}

		/// <summary>
		/// Moves every subview to (0, -500), far below the holder.
		/// </summary>
		public static void Stethoscope_cable(ObjectView stethoscope) {
			foreach (ObjectView view in stethoscope.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(0, -500);
					view.SetLogicalPosition(view.Object.Center);
				}
			}
        }

		/// <summary>
		/// Switches the held object's image state only when its position state matches and its
		/// holder has the matching person type. The &amp;&amp; short-circuits, so held_by is read
		/// only after the first match.
		/// </summary>
		public static void Stethoscope(ObjectView stethoscope) {
			if ((stethoscope.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(31222))) && (stethoscope.Object.held_by.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(24634)))) {
				stethoscope.Object.Position_state = ResourceDecoder.ReadResourceString(33026);
				stethoscope.UpdateImage();
			}
		}

		/// <summary>
		/// Puts items on the drawer surface near its right side, 15 units in, with a small random
		/// lift. It then keeps them inside the surface horizontally and shrinks them to 0.8 over
		/// 0.1 seconds.
		/// </summary>
		public static void Principaldrawer(ObjectView surface) {
			foreach (SceneNode maniac7 in surface.GetSubviewList()) {
				ObjectView view = maniac7 as ObjectView;
				if (view != null) {
					view.layoutController.SetLayerIndex(7);
					// Uses the display rect width, so the current drawn size, not the model Width,
					// decides how far from the edge the center goes.
					view.Object.Center = new CCPoint(surface.Object.Width - 15 - (view.GetDisplayRect().size.Width / 2), view.Object.Center.Y);
					view.Object.Center = new CCPoint(view.Object.Center.X, view.GetDisplayRect().size.Height / 2 + (PlatformHelper.NextRandom() % 5));
					// The view's position is converted from the surface's space to the parent
					// node's space before the edge tests below.
					CCPoint v = surface.ConvertPointTo(view.GetLogicalPosition(), view.GetParentNode());
					if ((v.X - (view.GetDisplayRect().size.Width / 2)) < 0) {
						view.Object.Center = new CCPoint(view.GetDisplayRect().size.Width / 2, view.Object.Center.Y);
					}
					// The right-hand limit is Width - 15, the same margin used to place the item.
					if ((v.X + (view.GetDisplayRect().size.Width / 2)) > surface.Object.Width - 15) {
						view.Object.Center = new CCPoint(surface.Object.Width - 15 - (view.GetDisplayRect().size.Width / 2), view.Object.Center.Y);
					}
					SceneNode.RunAnimation(0.1f, () => {
						view.ApplyUniformScale(0.8f);
					});
				}
			}
        }

		/// <summary>
		/// Keeps the current position in the model, then draws each umbrella at the surface's
		/// bottom center, turned to 171–190 degrees (for non-negative random values).
		/// </summary>
		public static void Umbrellas(ObjectView surface) {
			foreach (ObjectView view in surface.GetSubviewList()) {
				if (view != null) {
					// The model Center takes the view position from before this call, so the model
					// stays where it was while the view is moved.
					view.Object.Center = view.GetLogicalPosition();
					view.SetRotationDegrees(190 - (PlatformHelper.NextRandom() % 20));
					view.SetLogicalPosition(new CCPoint(surface.Object.Width / 2, 0));
				}
			}
		}

		/// <summary>
		/// Right-aligns each item on the locker surface, with its top at the surface top shifted by
		/// the item's stored offset. It then switches its position state, shrinks it to 0.8 over
		/// 0.1 seconds and clamps it inside [0, Width].
		/// </summary>
		public static void Lockersurface(ObjectView surface) {
			foreach (SceneNode mm in surface.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view == null) {
					continue;
				}
				view.layoutController.SetLayerIndex(7);
				// The height uses Height * 0.8, the scale the animation below reaches, so the item
				// lines up with the top once the shrink ends.
				view.Object.Center = new CCPoint(view.Object.Center.X, surface.Object.Height - ((view.Object.Height * 0.8f) / 2) + view.Object.Value(ResourceDecoder.ReadResourceString(5072)));
				view.Object.Center = new CCPoint(surface.Object.Width - view.GetDisplayRect().Size.Width / 2, view.Object.Center.Y);
				view.UpdatePosition();
				view.Object.Position_state = ResourceDecoder.ReadResourceString(20606);
				SceneNode.RunAnimation(0.1f, () => {
					view.ApplyUniformScale(0.8f);
				});
				view.UpdateImage();
				CCPoint v = surface.ConvertPointTo(view.GetLogicalPosition(), view.GetParentNode());
				if ((v.X - view.GetDisplayRect().Size.Width / 2) < 0) {
					view.Object.Center = new CCPoint(view.GetDisplayRect().Size.Width / 2, view.Object.Center.Y);
				}
				if ((v.X + view.GetDisplayRect().Size.Width / 2) > surface.Object.Width) {
					view.Object.Center = new CCPoint(surface.Object.Width - (view.GetDisplayRect().Size.Width / 2), view.Object.Center.Y);
				}
			}
		}

		/// <summary>
		/// Seats whose string field does not match the resource string are detached from the cabin.
		/// The remaining seats are placed at (150, 80).
		/// </summary>
		public static void Cabinseats(ObjectView cabin) {
			using (CCRawList<SceneNode>.Enumerator enumerator3 = cabin.GetSubviewList().GetEnumerator()) {
				while (enumerator3.MoveNext()) {
					SceneNode item = enumerator3.Current;
					if (item is ObjectView) {
						ObjectView seat2 = item as ObjectView;
						if (!seat2.Object.String(ResourceDecoder.ReadResourceString(10790)).IsEqualToString(ResourceDecoder.ReadResourceString(13332))) {
							seat2.RemoveFromSuperview();
							continue;
						}
						seat2.Object.Center = new CCPoint(150, 80);
						seat2.SetLogicalPosition(seat2.Object.Center);
					}
				}
			}
		}

		/// <summary>
		/// Passes each ObjectView subview of the resource type to Bandage. Other nodes are skipped.
		/// </summary>
		public static void Bandages(ObjectView person) {
			foreach (SceneNode maniac in person.GetSubviewList()) {
				if ((maniac is ObjectView) == false) {
					continue;
				}
				if (!((ObjectView)maniac).Object.IsType(ResourceDecoder.ReadResourceString(29138))) {
					continue;
				}
				Bandage(maniac as ObjectView);
			}
		}

		/// <summary>
		/// Places a bandage on its holder by side, holder pose and person type. It is made visible
		/// first and is hidden again only for holder poses it has no placement for.
		/// </summary>
		public static void Bandage(ObjectView bandage) {
			bandage.SetHidden(false);
			if (!bandage.Object.IsHeld) {
				return;
			}
			// A holder of any other type gets the plain image and keeps its current position.
			if (!bandage.Object.held_by.IsType(ResourceDecoder.ReadResourceString(5042))) {
				bandage.Object.Position_state = "";
				bandage.UpdateImage();
				return;
			}
			bandage.ApplyUniformScale(1);
			bandage.layoutController.SetLayerIndex(0);
			bandage.GetSceneParent().SendToBack(bandage);
			// Saves the model Center and position state. When forFetcher holds, they are restored
			// at the end, so only the view moves.
			CCPoint center = bandage.Object.Center;
			string positionOriginal = bandage.Object.Position_state.Copy();
			bool forFetcher = bandage.ForFetcher;
			// Having a holder of the resource-10766 type turns off the restore, so the bandage's
			// model state is changed too.
			if (forFetcher && bandage.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(10766)) != null) {
				forFetcher = false;
			}
			DHObject holder = bandage.Object.held_by;
			// This variant is placed relative to the holder's rect for that key: its midpoint plus
			// (3, 30). It is hidden in two of the holder's poses.
			if (bandage.Object.String(ResourceDecoder.ReadResourceString(33060)).IsEqualToString(ResourceDecoder.ReadResourceString(17668))) {
				bandage.Object.Center = new CCPoint(CGRect.GetMidX(holder.GetRectFor(ResourceDecoder.ReadResourceString(17668)).GetRect()) + 3, CGRect.GetMidY(holder.GetRectFor(ResourceDecoder.ReadResourceString(17668)).GetRect()) + 30);
				bandage.Object.Position_state = ResourceDecoder.ReadResourceString(33082);
				bandage.SetLogicalPosition(bandage.Object.Center);
				bandage.UpdateImage();
				if (holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(13776)) || holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(29066))) {
					bandage.SetHidden(true);
				}
				return;
			}
			string personType = holder.PersonType;
			// Shrinks the bandage to 0.85 when the holder has this flag. The same flag picks the
			// alternative points below.
			if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
				bandage.ApplyUniformScale(0.85f);
			}
			if (bandage.Object.String(ResourceDecoder.ReadResourceString(33060)).IsEqualToString(ResourceDecoder.ReadResourceString(33118))) {
				// The null test comes before any IsEqualToString call on holder.Position_state.
				// The else-if branches are reached only with a non-null pose.
				if (forFetcher || holder.Position_state == null || holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(5942)) || holder.Position_state.IsEqualToString("") || holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(25774))) {
					// The image state is built as the person type followed by a suffix for the
					// pose.
					bandage.Object.Position_state = personType + ResourceDecoder.ReadResourceString(33136);
					bandage.UpdateImage();
					// Person types not listed keep the Center the bandage already had, but still
					// get the new image state.
					if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24634))) {
						bandage.Object.Center = new CCPoint(33, 119);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(40, 146);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24648))) {
						bandage.Object.Center = new CCPoint(38, 129);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(44, 146);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13390))) {
						bandage.Object.Center = new CCPoint(34, 120);
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						bandage.Object.Center = new CCPoint(33, 103);
					}
				}
				else if (holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(13412))) {
					bandage.Object.Position_state = personType + ResourceDecoder.ReadResourceString(33170);
					bandage.UpdateImage();
					if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24634))) {
						bandage.Object.Center = new CCPoint(52, 121);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(59, 145);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24648))) {
						bandage.Object.Center = new CCPoint(49, 131);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(54, 148);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13390))) {
						bandage.Object.Center = new CCPoint(37, 117);
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						bandage.Object.Center = new CCPoint(32, 107);
					}
				}
				else if (holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(13360))) {
					bandage.Object.Position_state = personType + ResourceDecoder.ReadResourceString(33200);
					bandage.UpdateImage();
					// Scale actions are stopped before the mirror is set. In this pose x is
					// measured back from the holder's Width so the placement follows the holder's
					// size.
					bandage.StopScaleActions();
					((CCNode)bandage).ScaleX = -1;
					if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24634))) {
						bandage.Object.Center = new CCPoint(holder.Width - 151, 135);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(holder.Width - 145, 156);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24648))) {
						bandage.Object.Center = new CCPoint(holder.Width - 160, 140);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(51, 156);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13390))) {
						bandage.Object.Center = new CCPoint(holder.Width - 107, 124);
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						bandage.Object.Center = new CCPoint(holder.Width - 107, 114);
					}
				}
				else {
					// A pose with no placement hides the bandage. The code still goes on to the
					// SetLogicalPosition at the end.
					bandage.SetHidden(true);
				}
			}
			else if (bandage.Object.String(ResourceDecoder.ReadResourceString(33060)).IsEqualToString(ResourceDecoder.ReadResourceString(33232))) {
				if (forFetcher || holder.Position_state == null || holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(5942)) || holder.Position_state.IsEqualToString("") || holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(25774))) {
					bandage.Object.Position_state = personType + ResourceDecoder.ReadResourceString(33252);
					bandage.UpdateImage();
					if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24634))) {
						bandage.Object.Center = new CCPoint(138, 123);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(130, 147);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24648))) {
						bandage.Object.Center = new CCPoint(152, 127);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(146, 144);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13390))) {
						bandage.Object.Center = new CCPoint(113, 117);
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						bandage.Object.Center = new CCPoint(116, 102);
					}
				}
				else if (holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(13412))) {
					bandage.Object.Position_state = personType + ResourceDecoder.ReadResourceString(33200);
					bandage.UpdateImage();
					if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24634))) {
						bandage.Object.Center = new CCPoint(148, 135);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(142, 157);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24648))) {
						bandage.Object.Center = new CCPoint(158, 139);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(154, 157);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13390))) {
						bandage.Object.Center = new CCPoint(106, 123);
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						bandage.Object.Center = new CCPoint(106, 112);
					}
				}
				else if (holder.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(13360))) {
					bandage.Object.Position_state = personType + ResourceDecoder.ReadResourceString(33170);
					bandage.StopScaleActions();
					((CCNode)bandage).ScaleX = -1;
					bandage.UpdateImage();
					if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24634))) {
						bandage.Object.Center = new CCPoint(holder.Width - 55, 121);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							bandage.Object.Center = new CCPoint(holder.Width - 64, 144);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(24648))) {
						bandage.Object.Center = new CCPoint(holder.Width - 50, 131);
						if (holder.Bool(ResourceDecoder.ReadResourceString(33098))) {
							// This one point is absolute rather than measured from holder.Width,
							// as on the first side at its matching branch.
							bandage.Object.Center = new CCPoint(150, 148);
						}
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13390))) {
						bandage.Object.Center = new CCPoint(holder.Width - 36, 118);
					}
					else if (personType.IsEqualToString(ResourceDecoder.ReadResourceString(13400))) {
						bandage.Object.Center = new CCPoint(holder.Width - 31, 108);
					}
				}
				else {
					bandage.SetHidden(true);
				}
			}
			else {
				// Any other side value leaves the bandage unmoved.
				return;
			}
			// Moves the view to the chosen Center. When forFetcher holds, the model Center and
			// Position_state are then put back to the values saved above.
			bandage.SetLogicalPosition(bandage.Object.Center);
			if (forFetcher) {
				bandage.Object.Center = center;
				bandage.Object.Position_state = positionOriginal;
			}
		}

		/// <summary>
		/// Like Lockersurface but sized by model Width and Height at 0.85, with the top 10 units
		/// lower. The clamp to [0, Width] also uses the 0.85-scaled width.
		/// </summary>
		public static void Closet(ObjectView surface) {
			foreach (ObjectView view in surface.GetSubviewList()) {
				if (view == null) {
					continue;
				}
				view.Object.Center = new CCPoint(surface.Object.Width - (view.Object.Width * 0.85f / 2), view.Object.Center.Y);
				view.Object.Center = new CCPoint(view.Object.Center.X, surface.Object.Height - ((view.Object.Height * 0.85f) / 2) + view.Object.Value(ResourceDecoder.ReadResourceString(5072)) - 10);
				view.UpdatePosition();
				SceneNode.RunAnimation(0.1f, () => {
					view.ApplyUniformScale(.85f);
				});
				CCPoint v = surface.ConvertPointTo(view.GetLogicalPosition(), view.GetParentNode());
				if ((v.X - view.Object.Width * 0.85f / 2) < 0) {
					view.Object.Center = new CCPoint(view.Object.Width * 0.85f / 2, view.Object.Center.Y);
				}
				if ((v.X + view.Object.Width * 0.85f / 2) > surface.Object.Width) {
					view.Object.Center = new CCPoint(surface.Object.Width - (view.Object.Width * 0.85f / 2), view.Object.Center.Y);
				}
			}
		}

		/// <summary>
		/// Turns objects of the first resource type by -90 degrees and layers subviews by type: 10,
		/// 100, or 1000 for everything else.
		/// </summary>
		public static void Tray(ObjectView tray) {
			foreach (SceneNode maniac in tray.GetSubviewList()) {
				ObjectView view = maniac as ObjectView;
				if (view == null) {
					continue;
				}
				if (view.Object.IsType(ResourceDecoder.ReadResourceString(27922))) {
					view.SetRotationDegrees(-90);
				}
				if (view.Object.IsType(ResourceDecoder.ReadResourceString(16964))) {
					view.layoutController.SetLayerIndex(10);
				}
				else if (view.Object.IsType(ResourceDecoder.ReadResourceString(13504))) {
					view.layoutController.SetLayerIndex(100);
				}
				else {
					view.layoutController.SetLayerIndex(1000);
				}
				// UpdateImage runs before the position state is cleared, so the cleared state is
				// drawn only on a later image update.
				view.UpdateImage();
				view.Object.Position_state = "";
			}
		}

		/// <summary>
		/// Gives the first object on each of three keys layer 10, 0 or 1.
		/// </summary>
		public static void Food1(ObjectView tray) {
			ObjectList a = (ObjectList)tray.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(29972));
			if (a.Count > 0) {
				tray.FindObjectView((DHObject)a[0]).layoutController.SetLayerIndex(10);
			}
			a = (ObjectList)tray.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(28666));
			if (a.Count > 0) {
				ObjectView burger = tray.FindObjectView((DHObject)a[0]);
				burger.layoutController.SetLayerIndex(0);
			}
			a = (ObjectList)tray.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(30014));
			if (a.Count > 0) {
				ObjectView burger = tray.FindObjectView((DHObject)a[0]);
				burger.layoutController.SetLayerIndex(1);
			}

			// This loop runs last and gives every subview 15 when Movable or 5 otherwise. Any of
			// the three objects above that is a subview takes this later value.
			foreach (ObjectView view in tray.GetSubviewList()) {
				if (view.Object.Movable) {
					view.layoutController.SetLayerIndex(15);
				}
				else {
					view.layoutController.SetLayerIndex(5);
				}
			}
		}

		/// <summary>
		/// Food2, Food3, Food4, Foodegg and Onplate all use the Food1 layout unchanged.
		/// </summary>
		public static void Food2(ObjectView tray) {
			Food1(tray);
		}

		public static void Food3(ObjectView tray) {
			Food1(tray);
		}

		public static void Food4(ObjectView tray) {
			Food1(tray);
		}

		public static void Foodegg(ObjectView tray) {
			Food1(tray);
		}

		public static void Onplate(ObjectView tray) {
			Food1(tray);
		}

		/// <summary>
		/// Sets the layer from the top edge, shifted down by 105. Example: Center.Y 120 and Height
		/// 40 give layer 120 - 105 + 20 = 35.
		/// </summary>
		public static void Trolley(ObjectView trolley) {
			foreach (ObjectView view in trolley.GetSubviewList()) {
				if (view != null) {
					view.layoutController.SetLayerIndex((int)view.Object.Center.Y - 105 + (int)(view.Object.Height / 2));
				}
			}
		}

		/// <summary>
		/// Shrinks every subview to 0.9 without moving it.
		/// </summary>
		public static void Copies(ObjectView trolley) {
			foreach (ObjectView view in trolley.GetSubviewList()) {
				if (view != null) {
					view.ApplyUniformScale(0.9f);
				}
			}
		}

		/// <summary>
		/// Places each subview at (60, 10) with a new position state. The image is updated before
		/// the position.
		/// </summary>
		public static void Mopbucket(ObjectView bucket) {
			foreach (ObjectView view in bucket.GetSubviewList()) {
				if (view != null) {
					view.Object.Center = new CCPoint(60, 10);
					view.Object.Position_state = ResourceDecoder.ReadResourceString(33288);

					view.UpdateImage();

					view.UpdatePosition();
				}
			}
        }

		/// <summary>
		/// Subviews of the resource type are left alone. The others sit at (26, 17) at 0.7 scale in
		/// the named pan, or at (26, 13) at full scale in any other pan.
		/// </summary>
		public static void Fryingpan(ObjectView pan) {
			foreach (ObjectView view in pan.GetSubviewList()) {
				if (view.Object.IsType(ResourceDecoder.ReadResourceString(29622))) {
					continue;
				}
				if (pan.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(33308))) {
					view.Object.Center = new CCPoint(26, 17);
					view.ApplyUniformScale(0.7f);
				}
				else {
					view.Object.Center = new CCPoint(26, 13);
				}
				view.UpdatePosition();
			}
        }

		/// <summary>
		/// The first named subview goes to layer -20 and the second named one is left untouched.
		/// All others go to layer -30 if right of x = 26, else -10.
		/// </summary>
		public static void Toaster(ObjectView toaster) {
			foreach (ObjectView view in toaster.GetSubviewList()) {
				if (view != null) {
					if (view.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(33340))) {
						view.layoutController.SetLayerIndex(-20);
					}
					else if (!view.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(33370))) {
						view.layoutController.SetLayerIndex(view.Object.Center.X > 26 ? -30 : -10);
						// Objects above y = 10 lose touch. The code never turns touch back on for
						// them.
						if (view.Object.Center.Y > 10) {
							view.SetTouchEnabled(false);
						}
					}
				}
			}
        }

		/// <summary>
		/// Uses the Toaster layout unchanged.
		/// </summary>
		public static void Toaster2(ObjectView toaster) {
			Toaster(toaster);
		}

		/// <summary>
		/// Here the view is moved to the model Center, the opposite direction from routines that
		/// copy the view back into the model. Each item is cleared of its position state, layered
		/// at 10, tilted 5 degrees and scaled to 0.9.
		/// </summary>
		public static void Breadpacket(ObjectView toaster) {
			foreach (ObjectView view in toaster.GetSubviewList()) {
				if (view != null) {
					view.SetLogicalPosition(view.Object.Center);
					view.Object.Position_state = "";
					view.layoutController.SetLayerIndex(10);
					view.SetRotationDegrees(5);
					view.ApplyUniformScale(0.9f);
					view.UpdateImage();
				}
			}
		}

		/// <summary>
		/// Only the first object on the key is handled. It is centered horizontally at y = 10 and
		/// sent behind the cup's other children.
		/// </summary>
		public static void Straw(ObjectView cup) {
			ObjectList a = (ObjectList)cup.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27896));
			if (a.Count == 0) {
				return;
			}
			ObjectView b = cup.FindObjectView((DHObject)a[0]);
			b.Object.Center = new CCPoint(cup.Object.Width / 2, 10);
			b.UpdatePosition();
			cup.SendToBack(b);
			b.layoutController.SetLayerIndex(-100);
        }

		/// <summary>
		/// Index 0 and moving straws are skipped. Every other straw is drawn at the cup's center on
		/// layer -100.
		/// </summary>
		public static void Straws(ObjectView cup) {
			ObjectList a = (ObjectList)cup.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(19304));
			if (a.Count == 0) {
				return;
			}
			for (int i = 1; i < a.Count; i++) {
				DHObject b = (DHObject)(a[i]);
				if (b.Moving == true) {
					continue;
				}
				ObjectView d = cup.FindObjectView(b);
				d.SetLogicalPosition(new CCPoint(cup.Object.Width / 2, cup.Object.Height / 2));
				d.layoutController.SetLayerIndex(-100);
			}
        }

		/// <summary>
		/// Squashes each subview vertically to 0.6 before applying 0.8 to those of the resource
		/// type. The bag's fill state is then chosen from how many objects it holds.
		/// </summary>
		public static void Bag(ObjectView bag) {
			foreach (SceneNode mm in bag.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					view.ScaleX = 1;
					view.ScaleY = 0.6f;
					if (view.Object.IsType(ResourceDecoder.ReadResourceString(27664))) {
						view.ApplyUniformScale(0.8f);
					}
				}
			}
			int n = ((ObjectList)bag.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(19108))).Count;
			// The first threshold is checked first, so it wins when both apply. Example:
			// thresholds 6 and 3 give the second state for 4 items and the first state for 7.
			if (n >= bag.Object.Value(ResourceDecoder.ReadResourceString(27702))) {
				bag.Object.State = ResourceDecoder.ReadResourceString(13790);
			}
			else if (n >= bag.Object.Value(ResourceDecoder.ReadResourceString(33402))) {
				bag.Object.State = ResourceDecoder.ReadResourceString(33426);
			}
			else {
				bag.Object.State = "";
			}
			bag.UpdateImage();
		}

		/// <summary>
		/// Items of the resource type at rest are scaled to 0.68, and ones being moved are turned
		/// 90 degrees. The fill state uses the same two thresholds as Bag.
		/// </summary>
		public static void Schoolbag(ObjectView bag) {
			foreach (SceneNode mm in bag.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					if (view.Object.IsType(ResourceDecoder.ReadResourceString(27664))) {
						if ((view.Object.Moving == false)) {
							view.ApplyUniformScale(0.68f);
						}
						else {
							view.SetRotationDegrees(90);
						}
					}
				}
			}
			int n = ((ObjectList)bag.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(19108))).Count;
			if (n >= bag.Object.Value(ResourceDecoder.ReadResourceString(27702))) {
				bag.Object.State = ResourceDecoder.ReadResourceString(13790);
			}
			else if (n >= bag.Object.Value(ResourceDecoder.ReadResourceString(33402))) {
				bag.Object.State = ResourceDecoder.ReadResourceString(33426);
			}
			else {
				bag.Object.State = "";
			}
			bag.UpdateImage();
		}

		/// <summary>
		/// Moves only the first subview to the fork's horizontal middle. It goes to y = 3 when the
		/// fork is in the matching state, else to y = 17.
		/// </summary>
		public static void Fork(ObjectView fork) {
			if (fork.GetSubviewList().Count == 0) {
				return;
			}
			ObjectView a = (ObjectView)fork.GetSubviewList()[0];
			if (fork.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(20130))) {
				a.Object.Center = new CCPoint(fork.Object.Width / 2, 3);
			}
			else {
				a.Object.Center = new CCPoint(fork.Object.Width / 2, 17);
			}
			a.SetLogicalPosition(a.Object.Center);
        }

		/// <summary>
		/// Puts every subview at (80, 24), mirrors that into the model and draws it at 1.5 scale.
		/// </summary>
		public static void Flag(ObjectView holder) {
			foreach (SceneNode mm in holder.GetSubviewList()) {
				ObjectView view = mm as ObjectView;
				if (view != null) {
					view.SetLogicalPosition(new CCPoint(80, 24));
					view.Object.Center = view.GetLogicalPosition();
					view.ApplyUniformScale(1.5f);
				}
			}
		}

		/// <summary>
		/// Tilts the item itself by 4 degrees. Its subviews are not touched.
		/// </summary>
		public static void Rollers(ObjectView item) {
			item.SetRotationDegrees(4);
		}

		/// <summary>
		/// Orders riders along the rail so riders further left get higher layers. It then
		/// re-parents them in that order and positions each one with its model's rail placement and
		/// stored scale.
		/// </summary>
		public static void Rail(ObjectView rail) {
			if (rail == null) {
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(33440));
				return;
			}
			// Works on a copy because AddSubview and InsertSubviewAt below change the rail's own
			// subview list.
			List<SceneNode> a = new List<SceneNode>(rail.GetSubviewList());
			foreach (ObjectView rider in a) {
				if (rider.Object.Moving) continue;
				// The layer is the negated x. Example: x values 10, 50 and 30 give -10, -50 and
				// -30.
				float offs = -rider.GetLogicalPosition().X;
				rider.layoutController.SetLayerIndex((int)offs);
				rider.Object.Position_state = ResourceDecoder.ReadResourceString(8238);
				rider.Object.StringValue(ResourceDecoder.ReadResourceString(10754), ResourceDecoder.ReadResourceString(33464));
				rider.UpdateImage();
			}

			int b = a.Count;
			// The comparator returns 1 when f1 < f2, so the sort is descending: the leftmost rider
			// comes first.
			a.Sort((v1, v2) => {
				float f1 = v1.layoutController.GetLayerIndex();
				float f2 = v2.layoutController.GetLayerIndex();
				if (f1 < f2) return 1;
				if (f1 > f2) return -1;
				return 0;
			});

			// b starts at the full count including moving riders, and only placed riders decrement
			// it. Example: three resting riders get layers 600, 400 and 200 from left to right.
			foreach (ObjectView m in a) {
				if (m.Object.Moving) {
					continue;
				}
				if (rail.Object.Bool(ResourceDecoder.ReadResourceString(33490))) {
					rail.AddSubview(m);
					m.layoutController.SetLayerIndex(0);
				}
				else {
					// Each rider is inserted at index 0, so the child order ends up reversed from
					// the sorted order.
					rail.InsertSubviewAt(m, 0);
					m.layoutController.SetLayerIndex(b * 200);
					b--;
				}
				// The pivot is at the bottom middle. The scale comes from the resource-8224 value,
				// which Vend sets to 0.8.
				m.layoutController.SetPivot(new CCPoint(0.5f, 0));
				m.Object.SetPositionOnRail();
				m.ApplyUniformScale(m.Object.Value(ResourceDecoder.ReadResourceString(8224)));
				m.UpdatePosition();
			}
        }

		/// <summary>
		/// Puts every subview at (19, 24) and mirrors that into the model.
		/// </summary>
		public static void Candyfloss(ObjectView holder) {
			foreach (ObjectView view in holder.GetSubviewList()) {
				if (view != null) {
					view.SetLogicalPosition(new CCPoint(19, 24));
					view.Object.Center = view.GetLogicalPosition();
				}
			}
        }

		/// <summary>
		/// The layer is 100 plus the bottom of the view's display rect plus its stored offset.
		/// Example: MaxY 50 with offset 5 gives 155.
		/// </summary>
		public static void Surface(ObjectView surface) {
			foreach (ObjectView view in surface.GetSubviewList()) {
				view.layoutController.SetLayerIndex((int)(100 + CGRect.GetMaxY(view.GetDisplayRect()) + view.Object.Value(ResourceDecoder.ReadResourceString(8208))));
			}
		}
	}
}
