/*
 * Touch-drag handlers for single scene objects. Each static method casts the TouchTracker's Target
 * to an ObjectView and moves or restyles it based on the touch phase and the delta between the
 * current and previous touch location. Each method returns a bool to its caller; Mop always
 * returns false. Values written to the view's Object, such as Vector_x, Vector_y, Position_state
 * and named flags, persist between calls, so later frames read what earlier frames wrote.
 */
using System;
using CocosSharp;
using App.Input;
using App.Playback;
using Scene;
using Game.Levels;
using HomeLayout.Scenes;
using Easing;
using Resources;
using Utilities;
using ExtensionMethods;

namespace BriroVia
{
	using TouchPhase;

	internal partial class CustomDrags
	{
		/// <summary>
		/// Acts only on Moved. It picks one of three position states from height and horizontal
		/// velocity, and plays a sound only when that state changes during a fast move.
		/// </summary>
		public static bool Mop(TouchTracker touch)
		{
			ObjectView mop = (ObjectView)touch.Target;
			AudioPlayer soundPlaying;
			if (touch.Phase() != TouchPhase.Moved)
			{
				return false;
			}
			// Copied before it is overwritten so the comparison below still sees last frame's
			// state.
			string previousState = MyExtensions.Copy(mop.Object.Position_state);
			// Vector_x is only read here. Example: Y 500 with Vector_x 5 takes the first branch,
			// and with Vector_x 0 it takes the last.
			if (mop.GetLogicalPosition().Y > 450 && mop.Object.Vector_x > 3)
			{
				mop.Object.Position_state = ResourceDecoder.ReadResourceString(13332);
			}
			else if (mop.GetLogicalPosition().Y > 450 && mop.Object.Vector_x < -3)
			{
				mop.Object.Position_state = ResourceDecoder.ReadResourceString(13320);
			}
			else
			{
				mop.Object.Position_state = ResourceDecoder.ReadResourceString(5942);
			}
			// All three must hold, so sliding fast without the state changing does not restart the
			// sound.
			if (Math.Abs(mop.Object.Vector_x) > 3 && !mop.SoundPlaying && !MyExtensions.IsEqualToString(previousState, mop.Object.Position_state))
			{
				soundPlaying = mop.PlaySound();
				soundPlaying.Position = 1f;
				// The flag is inverted each time a sound starts, so consecutive plays alternate
				// between position 1 and 0.7.
				bool alternate = !mop.Object.Bool(ResourceDecoder.ReadResourceString(34056));
				if (alternate)
				{
					soundPlaying.Position = 0.7f;
				}
				mop.Object.BoolValue(ResourceDecoder.ReadResourceString(34056), alternate);
			}
			mop.UpdateImage();
			return false;
		}

		public static bool Ic_scoop(TouchTracker touch)
		{
			ObjectView scoop = (ObjectView)touch.Target;
			float vectorY;
			float vectorX;
			float speed;
			bool holding = false;
			bool aboveHole = false;
			CCPoint offset;
			int tolerance;
			string desiredContainer = null;
			string containerInWater = null;

			// When a ghost exists, every later step works on the ghost instead of the touched
			// view.
			if (scoop.Ghost != null)
			{
				scoop = scoop.Ghost;
			}
			DragContext3 context = new DragContext3();
			context.setterView = scoop;

			if (scoop.InteractingWith != null)
			{
				// Both container strings are read under the same key; each stays null when there
				// is no interacting view or no subview.
				containerInWater = scoop.InteractingWith.Object.String(ResourceDecoder.ReadResourceString(30550));
			}
			if (scoop.GetSubviewList().Count > 0)
			{
				desiredContainer = (scoop.GetSubviewList()[0] as ObjectView).Object.String(ResourceDecoder.ReadResourceString(30550));
			}
			// Taken before this frame's move, so the depth and zone checks use last frame's
			// position.
			offset = scoop.GetParentNode().ConvertPointBetween(scoop.GetLogicalPosition(), scoop.RoomView);

			// Vector_y here is the value stored on the previous frame, so an upward move in the
			// matching container clears the flag.
			if (containerInWater != null && MyExtensions.IsEqualToString(containerInWater, desiredContainer) && scoop.Object.Vector_y > 0)
			{
				scoop.Object.BoolValue(ResourceDecoder.ReadResourceString(28150), false);
			}

			// Example: flag false, offset (300, 400) and no subview gives depth 621 and aboveHole;
			// offset X 600 gives 2000.
			if (!scoop.Object.Bool(ResourceDecoder.ReadResourceString(28150)) && offset.X < 500 && offset.Y < 451 && (desiredContainer == null || MyExtensions.IsEqualToString(containerInWater, desiredContainer)))
			{
				scoop.Object.Depth = 621f;
				aboveHole = true;
			}
			else
			{
				scoop.Object.Depth = 2000f;
			}
			// 621 maps to 124200 and 2000 maps to 400000.
			scoop.layoutController.SetLayerIndex((int)scoop.Object.Depth * 200);

			// Began and Moved fall through to the movement code. Cancelled and Ended return false,
			// and any other phase returns true.
			if (touch.Phase() == TouchPhase.Began)
			{
				scoop.StartMoving();
				scoop.ApplyUniformScale(1.2f);
			}
			else if (touch.Phase() != TouchPhase.Moved)
			{
				if (touch.Phase() == TouchPhase.Cancelled)
				{
					return false;
				}
				return touch.Phase() != TouchPhase.Ended;
			}

			CCPoint location = touch.ConvertLocation(scoop.RoomView);
			CCPoint previousLocation = touch.ConvertPreviousLocation(scoop.RoomView);
			// Stored on the object so the check near the top of the next call can read it.
			vectorY = location.Y - previousLocation.Y;
			vectorX = location.X - previousLocation.X;
			scoop.Object.Vector_x = vectorX;
			scoop.Object.Vector_y = vectorY;

			if (aboveHole && offset.Y > 420 && offset.Y < 500 && containerInWater != null && (desiredContainer == null || MyExtensions.IsEqualToString(containerInWater, desiredContainer)))
			{
				if (vectorY > 0)
				{
					// Set only to true in this method, so once an upward move occurs it stays on
					// for later frames.
					scoop.Object.BoolValue(ResourceDecoder.ReadResourceString(29926), true);
				}
				if (scoop.Object.Bool(ResourceDecoder.ReadResourceString(29926)))
				{
					// Example at offset Y 445: vectorY 12 becomes 12/3/4 = 1 and vectorX 6 becomes
					// 6/2/3 = 1. A downward move with the touch at Y 600 or above freezes vertical
					// motion.
					if (vectorY > 0 || touch.ConvertLocation(scoop.RoomView).Y < 600)
					{
						vectorY /= 3f;
						vectorX /= 2f;
						if (offset.Y > 440)
						{
							vectorY /= 4f;
							vectorX /= 3f;
						}
					}
					else
					{
						vectorY = 0;
					}
					holding = true;
				}
			}

			scoop.SetLogicalPosition(new CCPoint(scoop.GetLogicalPosition().X + vectorX, scoop.GetLogicalPosition().Y + vectorY));

			// Pins a held scoop at Y 450 while it sits inside the zone.
			if (aboveHole && holding && scoop.GetLogicalPosition().Y > 450 && scoop.GetLogicalPosition().Y < 500 && scoop.GetLogicalPosition().X < 500)
			{
				scoop.SetLogicalPosition(new CCPoint(scoop.GetLogicalPosition().X, 450));
			}

			// While held, the finger-follow logic below is skipped.
			if (holding)
			{
				return true;
			}

			// The target sits 90 plus half the object's height below the finger.
			context.setterPoint = touch.ConvertLocation(scoop.GetParentNode());
			tolerance = 90;
			context.setterPoint = new CCPoint(context.setterPoint.X, context.setterPoint.Y - tolerance - scoop.Object.Height / 2f);
			// Despite its name, this is the squared distance between the target and the current
			// position.
			speed = (float)(Math.Pow(context.setterPoint.X - scoop.GetLogicalPosition().X, 2) + Math.Pow(context.setterPoint.Y - scoop.GetLogicalPosition().Y, 2));

			// No reposition happens while the squared distance is between 8100 and 8200 (about 90
			// to 90.55 units). On Began the move is eased over 0.2 through context.SetPosition; on
			// Moved it snaps.
			if (speed > tolerance * tolerance + 100 || speed < tolerance * tolerance)
			{
				if (touch.Phase() == TouchPhase.Began)
				{
					SceneNode.RunAnimationCore(0.2, 0, EaseType.EaseOut, new Action(context.SetPosition), null);
				}
				else
				{
					scoop.SetLogicalPosition(context.setterPoint);
				}
			}
			return true;
		}

		public static bool Shoppingbag(TouchTracker touch)
		{
			ShoppingDragContext context = new ShoppingDragContext();
			ObjectView bag = (ObjectView)touch.Target;
			float vectorX;
			float vectorY;
			PlayLayer furniture = bag.RoomView;
			int number;
			int capacity;
			int maximumObjectsCount;
			string objectInBag;
			if (bag.Ghost != null)
			{
				bag = bag.Ghost;
			}
			context.refreshView = bag;

			// The bag's name decides which key is used to count the objects it holds.
			objectInBag = ResourceDecoder.ReadResourceString(19108);
			if (MyExtensions.IsEqualToString(bag.Object.Name, ResourceDecoder.ReadResourceString(31348)))
			{
				objectInBag = ResourceDecoder.ReadResourceString(27642);
			}
			number = ((Collections2.ObjectList)bag.Object.GetObjectsOn(objectInBag)).Count;
			capacity = (int)bag.Object.Value(ResourceDecoder.ReadResourceString(33402));
			maximumObjectsCount = (int)bag.Object.Value(ResourceDecoder.ReadResourceString(27702));

			// Between capacity and maximum, the drag gets heavier. Example: capacity 3 and 5
			// objects gives number 3, so vectorX is divided by 1.6, a downward vectorY by 2.5, and
			// an upward one by 4 when the finger is less than 40 above the bag.
			if (touch.Phase() == TouchPhase.Moved && number >= capacity && number < maximumObjectsCount)
			{
				CCPoint offset = touch.ConvertLocation(furniture);
				CCPoint p = touch.ConvertPreviousLocation(furniture);
				number = number - capacity + 1;
				vectorY = offset.Y - p.Y;
				vectorX = (offset.X - p.X) / (1 + number / 5f);
				if (vectorY < 0)
				{
					vectorY /= (1 + number / 2f);
				}
				else if (touch.ConvertLocation(bag.GetParentNode()).Y < bag.GetLogicalPosition().Y + 40)
				{
					vectorY /= (1 + number);
				}
				bag.SetLogicalPosition(new CCPoint(bag.GetLogicalPosition().X + vectorX, bag.GetLogicalPosition().Y + vectorY));
				bag.Object.Center = bag.GetLogicalPosition();
				// Center is synced to the view before the room repositions the held object.
				bag.Object.Room.PositionHeldObject(bag.Object);
				return true;
			}

			// The code below runs only when the bag is not moving, not held, and holds at least
			// the maximum.
			if (bag.Object.Moving)
			{
				return false;
			}
			if (((Collections2.ObjectList)bag.Object.GetObjectsOn(objectInBag)).Count < maximumObjectsCount)
			{
				return false;
			}
			if (bag.Object.Held)
			{
				return false;
			}

			if (touch.Phase() == TouchPhase.Began)
			{
				bag.RoomView.GetSound(ResourceDecoder.ReadResourceString(18104), true);
			}
			if (touch.Phase() == TouchPhase.Moved)
			{
				CCPoint offset = touch.ConvertLocation(furniture);
				CCPoint p = touch.ConvertPreviousLocation(furniture);
				// The vertical follow uses a randomised divisor, which makes the motion uneven.
				vectorY = (offset.Y - p.Y) / (3 + PlatformHelper.NextRandom() % 10);
				vectorX = (offset.X - p.X) / 5f;
				// The bag stretches with vertical distance from Center: at 90 units, ScaleX is 0.9
				// and ScaleY is 1.1.
				bag.ScaleX = 1f - Math.Abs(bag.GetLogicalPosition().Y - bag.Object.Center.Y) / 900f;
				bag.ScaleY = 1f + Math.Abs(bag.GetLogicalPosition().Y - bag.Object.Center.Y) / 900f;
				bag.SetLogicalPosition(new CCPoint(bag.GetLogicalPosition().X + vectorX, bag.GetLogicalPosition().Y + vectorY));
			}

			double distanceY = bag.GetLogicalPosition().Y - bag.Object.Center.Y;
			double distanceX = bag.GetLogicalPosition().X - bag.Object.Center.X;
			// Releases when the bag is more than 50 units from Center (2500 is 50 squared), or
			// when the touch ends or is cancelled.
			if (distanceX * distanceX + distanceY * distanceY > 2500 || touch.Phase() == TouchPhase.Cancelled || touch.Phase() == TouchPhase.Ended)
			{
				AudioPlayer sound = bag.RoomView.GetSound(ResourceDecoder.ReadResourceString(18104), true);
				if (sound != null)
				{
					sound.Stop();
				}
				SceneNode parent = bag.GetParentNode();
				bag.RemoveFromSuperview();
				// Re-added to the same parent it was taken from.
				parent.AddSubview(bag);
				// Keeps the dragged X but restores the original Center Y before placing the bag.
				bag.Object.Center = new CCPoint(bag.GetLogicalPosition().X, bag.Object.Center.Y);
				bag.Object.PlaceAt(bag.Object.Center);
				SceneNode.RunAnimation(0.1, new Action(context.RefreshPosition));
				bag.RoomView.GetSound(ResourceDecoder.ReadResourceString(34072), false);
			}
			return true;
		}

		public static bool Trolley(TouchTracker touch)
		{
			ObjectView cart = (ObjectView)touch.Target;
			float vectorX;
			float vectorY;
			// Deltas are measured in the parent of RoomView, not in RoomView itself.
			RoomLayer furniture = (RoomLayer)cart.RoomView.GetParentNode();
			CCPoint offset;
			if (touch.Phase() == TouchPhase.Began)
			{
				cart.Object.StartMoving();
				return true;
			}
			else if (touch.Phase() != TouchPhase.Moved)
			{
				return false;
			}

			offset = touch.ConvertLocation(furniture);
			CCPoint p = touch.ConvertPreviousLocation(furniture);
			vectorX = offset.X - p.X;
			vectorY = offset.Y - p.Y;

			cart.SetLogicalPosition(new CCPoint(cart.GetLogicalPosition().X + vectorX, cart.GetLogicalPosition().Y + vectorY));
			cart.Object.Center = cart.GetLogicalPosition();

			cart.Object.Vector_x = vectorX;
			cart.Object.Vector_y = vectorY;

			// X is saved before MoveToSurface; afterwards only Center's Y is applied, so X follows
			// the finger and Y comes from Center after the call.
			CCPoint actualOffset = cart.GetLogicalPosition();

			cart.Object.MoveToSurface(cart.Object.Value(ResourceDecoder.ReadResourceString(16322)));

			cart.SetLogicalPosition(new CCPoint(actualOffset.X, cart.Object.Center.Y));

			// The layer is ordered by the bottom edge: Center Y 100 with Height 40 gives 200 * 120
			// = 24000.
			cart.layoutController.SetLayerIndex(200 * (int)(cart.Object.Center.Y + cart.Object.Height / 2f));
			return true;
		}
	}
}
