/*
 * Static interaction handlers, each taking two object views. Each checks flags, types, sizes or
 * positions, and either returns false to refuse or changes the views and returns true. Putting an
 * item in a bag holds it on a named spot, shrinks it and clamps it inside the bag; once the bag is
 * full it may animate a drop from its holder. The entrance handlers work out a target room from
 * the door's offsets and move the person there. Other handlers seat a person on a swing, reset a
 * sitting pose, stop trying on, and pour fish food through a particle emitter.
 */
namespace BriroVia
{
	using System;
	using CocosSharp;
	using ExtensionMethods;
	using Easing;
	using App.Options;
	using Resources;
	using Vehicles;
	using Scene;
	using Utilities;
	using GravityEffects;

	internal partial class Interactions
	{
		public static bool School_put_in_bag(ObjectView item, ObjectView bag)
		{
			FloatingLabel floatingLabel;
			CCPoint point;
			CCPoint source_spot;
			bool flag;
			string copy;
			floatingLabel = new FloatingLabel();
			floatingLabel.view = bag;
			if (item.Object.Bool(ResourceDecoder.ReadResourceString(10802)))
			{
				return false;
			}
			if (item.Object.Bool(ResourceDecoder.ReadResourceString(27588)))
			{
				return false;
			}
			// An item wider than 70 gets a second check after its position state is cleared and
			// its image refreshed. If it is still too wide, the saved state is restored, so a
			// refused item is left as it was.
			if (item.Object.Width > 70f)
			{
				copy = MyExtensions.Copy(item.Object.Position_state);
				item.Object.Position_state = "";
				item.UpdateImage();
				if (item.Object.Width > 70f)
				{
					item.Object.Position_state = copy;
					item.UpdateImage();
					return false;
				}
			}
			if (bag.Object.IsHeld && bag.Object.held_by.IsType(ResourceDecoder.ReadResourceString(16394)))
			{
				return false;
			}
			point = item.GetLogicalPosition();
			// The item's position is converted into bag coordinates. It must lie no higher than
			// half the bag's height and at least 10 or 20 from the left edge, depending on the
			// bag's type.
			source_spot = item.GetParentNode().ConvertPointBetween(point, bag);
			if (source_spot.Y > bag.Object.Height / 2f)
			{
				return false;
			}
			flag = bag.Object.IsType(ResourceDecoder.ReadResourceString(27620));
			if (source_spot.X < (flag ? 10 : 20))
			{
				return false;
			}
			bag.Hold(item, ResourceDecoder.ReadResourceString(27642));
			if (item.Object.IsType(ResourceDecoder.ReadResourceString(27664)))
			{
				item.Object.Position_state = "";
				item.UpdateImage();
			}
			item.ApplyUniformScale(0.68f);
			// Items of this type use their height as horizontal extent, others their width.
			// Center.X is clamped to stay 1 inside the right edge, then past the left margin. For
			// example, bag width 200, extent 40, X 190: 190+20 > 199, so X becomes 179. The left
			// clamp runs last, so it wins when the item is too wide for both.
			if (item.Object.IsType(ResourceDecoder.ReadResourceString(27664)))
			{
				if (item.Object.Center.X + item.Object.Height / 2f > bag.Object.Width - 1f)
				{
					item.Object.Center = new CCPoint(bag.Object.Width - item.Object.Height / 2f - 1f, 0f);
				}
				if (item.Object.Center.X < item.Object.Height / 2f + 20f)
				{
					item.Object.Center = new CCPoint(item.Object.Height / 2f + 20f, 0f);
				}
			}
			else
			{
				if (item.Object.Center.X + item.Object.Width / 2f > bag.Object.Width - 1f)
				{
					item.Object.Center = new CCPoint(bag.Object.Width - item.Object.Width / 2f - 1f, 0f);
				}
				if (item.Object.Center.X < item.Object.Width / 2f + (flag ? 10 : 20))
				{
					item.Object.Center = new CCPoint(item.Object.Width / 2f + (flag ? 10 : 20), 0f);
				}
			}
			item.RoomView.GetSound(ResourceDecoder.ReadResourceString(27682), false);
			if (flag)
			{
				item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Height / 2f + PlatformHelper.NextRandom() % 4 - 4f);
			}
			else
			{
				// The offset 40 - X/2 shrinks as X grows: X 40 adds 20, X 80 adds 0. Items further
				// right therefore get a smaller Y.
				item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Height / 2f + PlatformHelper.NextRandom() % 4 + (40f - item.Object.Center.X / 2f));
			}
			if (item.Object.Height > 100f)
			{
				item.Object.Center = new CCPoint(item.Object.Center.X, item.Object.Center.Y - 15f);
			}
			// Uses the scaled height so the item's top stays at least 10 inside the bag's height.
			if (item.Object.Center.Y + item.Object.Height * ((CCNode)item).ScaleY / 2f > bag.Object.Height - 10f)
			{
				item.Object.Center = new CCPoint(item.Object.Center.X, bag.Object.Height - 10f - item.Object.Height * ((CCNode)item).ScaleY / 2f);
			}
			item.UpdatePosition();
			// Reached once the count of objects on the spot meets the bag's capacity value. A
			// moving bag returns without the drop.
			if (((Collections2.ObjectList)bag.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27642))).Count >= bag.Object.Value(ResourceDecoder.ReadResourceString(27702)))
			{
				if (bag.Object.Moving)
				{
					return true;
				}
				if (bag.Object.IsHeld && bag.Object.held_by.IsType(ResourceDecoder.ReadResourceString(5042)))
				{
					DropContext dropContext = new DropContext();
					dropContext.label = floatingLabel;
					dropContext.label.view.SetTouchEnabled(false);
					// Touch on the bag is disabled before the 1.5 s animation. It raises the label
					// above the holder's view, then PlaceAndDrop runs on completion.
					dropContext.target = dropContext.label.view.RoomView.FindViewForObject(dropContext.label.view.Object.held_by);
					SceneNode.RunAnimationCore(1.5, 0.0, EaseType.CurveEaseIn | EaseType.AllowUserInteraction, new Action(dropContext.label.RaiseAboveTarget), new Action<bool>(dropContext.PlaceAndDrop));
				}
			}
			return true;
		}
		
		/// <summary>
		/// Refuses when the person's MaxY exceeds the door's. Otherwise it sets the person's
		/// logical Y to 2000 before delegating to Entrance, whose own MaxY check sees that new
		/// position.
		/// </summary>
		public static bool Entrance_downstairs(ObjectView person, ObjectView door)
		{
			if (CGRect.GetMaxY(person.GetDisplayRect()) > CGRect.GetMaxY(door.GetDisplayRect()))
			{
				return false;
			}
			person.SetLogicalPosition(new CCPoint(person.GetLogicalPosition().X, 2000f));
			return BriroVia.Interactions.Entrance(person, door);
		}
		
		public static bool Entrance(ObjectView person, ObjectView door)
		{
			FadeOutRemover remover = new FadeOutRemover();
			remover.view = person;
			// Only these three person types may pass.
			if (!person.Object.IsType(ResourceDecoder.ReadResourceString(5042)) && !person.Object.IsType(ResourceDecoder.ReadResourceString(10766)) && !person.Object.IsType(ResourceDecoder.ReadResourceString(12706)))
			{
				return false;
			}
			// A linked door found by name must be open. An unnamed or unknown link does not block.
			DHObject doorObject = door.RoomView.Level.FindObjectByName(door.Object.String(ResourceDecoder.ReadResourceString(11916)));
			if (doorObject != null && !doorObject.Open)
			{
				return false;
			}
			if (MyExtensions.IsEqualToString(door.Object.State, ResourceDecoder.ReadResourceString(11870)))
			{
				return false;
			}
			if (MyExtensions.IsEqualToString(door.Object.State, ResourceDecoder.ReadResourceString(11888)))
			{
				return false;
			}
			DeviceReport obj = DeviceReport.GetInstance();
			// The vertical room offset comes from one value. A non-zero absolute value replaces
			// it, minus the room's origin Y: absolute 5 in a room at origin 3 gives offset 2.
			int num2 = (int)door.Object.Value(ResourceDecoder.ReadResourceString(12114));
			int num = (int)door.Object.Value(ResourceDecoder.ReadResourceString(12028));
			if (num != 0)
			{
				num2 = num - door.Object.Room.GetOriginY();
			}
			// A non-negative offset requires the person's MaxY not to exceed the door's. A
			// negative offset requires MidY to reach the door's MaxY, except for the third type.
			if (num2 >= 0 && CGRect.GetMaxY(person.GetDisplayRect()) > CGRect.GetMaxY(door.GetDisplayRect()))
			{
				return false;
			}
			if (num2 < 0 && CGRect.GetMidY(person.GetDisplayRect()) < CGRect.GetMaxY(door.GetDisplayRect()) && !person.Object.IsType(ResourceDecoder.ReadResourceString(12706)))
			{
				return false;
			}
			int num3 = (int)door.Object.Value(ResourceDecoder.ReadResourceString(12072));
			int num5 = (int)door.Object.Value(ResourceDecoder.ReadResourceString(11978));
			if (num5 != 0)
			{
				num3 = num5 - door.Object.Room.GetOriginX();
			}
			Room2 targetRoom = obj.GetAdjacentTile(door.Object.Room, num3, num2);
			// Refuses and logs when the target room has a type whose flag is off.
			if (targetRoom.GetRoomType() != null && !DeviceReport.GetFlag(targetRoom.GetRoomType(), true))
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(27724) + targetRoom.GetRoomType());
				return false;
			}
			// Horizontal shift is the value times 512, dropped to 0 when both rooms share a scale
			// factor.
			int num4 = (int)door.Object.Value(ResourceDecoder.ReadResourceString(27758)) * 512;
			if (targetRoom.GetScaleFactor() == person.RoomView.Level.GetScaleFactor())
			{
				num4 = 0;
			}
			person.RoomView.Level.RestoreHeldObjects(person.Object, targetRoom);
			// Places the person around Y 650 with NextRandom() % 100 jitter, and shifts X by the
			// offset plus jitter less 50. The third type is instead set at 830 less half its
			// height.
			person.Object.Center = new CCPoint(person.Object.Center.X + num4 + PlatformHelper.NextRandom() % 100 - 50f, 650 + PlatformHelper.NextRandom() % 100 - person.Object.Height / 2f);
			if (person.Object.IsType(ResourceDecoder.ReadResourceString(12706)))
			{
				person.Object.Center = new CCPoint(person.Object.Center.X, 830f - person.Object.Height / 2f);
			}
			// Depth is the person's bottom edge, Center.Y plus half the height.
			person.Object.Depth = person.Object.Center.Y + person.Object.Height / 2f;
			// A locally touched person switches the page, then fades over 0.3 s before removal.
			// Otherwise the view is removed at once.
			if (person.MPCisLocalTouch)
			{
				DeviceReport.GetCurrentConfig().SwitchToPage(targetRoom, (int)door.Object.Value(ResourceDecoder.ReadResourceString(27758)), false);
				SceneNode.RunAnimationWithCallback(0.3, new Action(remover.SetAlphaZero), new Action<bool>(remover.RemoveView));
				return true;
			}
			person.RemoveFromSuperview();
			return true;
		}
		
		public static void TryOn_stop(ObjectView Object)
		{
			Object.InteractingWith.StopTryingOn(Object);
		}
		
		/// <summary>
		/// Held objects keep their pose. Others get a fixed position state.
		/// </summary>
		public static void Sitting_stop(ObjectView Object)
		{
			if (Object.Object.IsHeld)
			{
				return;
			}
			Object.Object.Position_state = ResourceDecoder.ReadResourceString(5942);
			Object.UpdateImage();
		}
		
		public static bool Swing(ObjectView person, ObjectView swing)
		{
			CCPoint ccpoint = person.GetLogicalPosition();
			CCPoint point = person.GetParentNode().ConvertPointBetween(ccpoint, swing);
			// The person must be inside the swing's named rect, measured in swing coordinates.
			if (!CGRect.ContainsPoint(swing.Object.GetRectFor(ResourceDecoder.ReadResourceString(10790)).GetRect(), point))
			{
				return false;
			}
			// Any current occupant is stopped and has its flag cleared before the person takes the
			// spot.
			DHObject objectOn = swing.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
			if (objectOn != null)
			{
				objectOn.StopMoving();
				objectOn.BoolValue(ResourceDecoder.ReadResourceString(10736), false);
			}
			swing.Hold(person, ResourceDecoder.ReadResourceString(10790));
			person.Object.BoolValue(ResourceDecoder.ReadResourceString(10736), true);
			CGRect ccpoint2 = swing.Object.GetRectFor(ResourceDecoder.ReadResourceString(10790)).GetRect();
			// Centres the person on the rect and copies that to the model's Center.
			person.SetLogicalPosition(new CCPoint(CGRect.GetMidX(ccpoint2), CGRect.GetMidY(ccpoint2)));
			person.Object.Center = person.GetLogicalPosition();
			swing.Object.StopMoving();
			// The stored value is treated as radians and converted to degrees for the view
			// rotation.
			person.SetRotationDegrees((float)(swing.Object.Value(ResourceDecoder.ReadResourceString(11038)) * 180.0 / Math.PI));
			person.Object.BoolValue(ResourceDecoder.ReadResourceString(11134), false);
			return true;
		}
		
		public static bool Fishfoodpour(ObjectView obj, ObjectView subject)
		{
			FishfoodContext context = new FishfoodContext();
			context.view = obj;
			ObjectView objectView = subject;
			if (objectView == null)
			{
				return false;
			}
			ParticleEmitter particleEmitter = null;
			// Keeps the last ParticleEmitter found among the subject's subviews.
			foreach (SceneNode node in objectView.GetSubviewList())
			{
				if (node is ParticleEmitter)
				{
					particleEmitter = (ParticleEmitter)node;
				}
			}
			// The 0.3 s animation starts only while both flags are clear. Setting the second flag
			// at once keeps it from restarting on later calls.
			if (!obj.Object.Bool(ResourceDecoder.ReadResourceString(27792)) && !obj.Object.Bool(ResourceDecoder.ReadResourceString(27808)))
			{
				SceneNode.RunAnimationCore(0.3, 0.0, EaseType.AllowUserInteraction, new Action(context.ScaleAndLower), new Action<bool>(context.SetBoolValues));
				obj.Object.BoolValue(ResourceDecoder.ReadResourceString(27808), true);
			}
			// Pours only when the first flag is set, Vector_y is negative and the previous call
			// stored a positive Vector_y. This means a change from positive to negative velocity.
			if (obj.Object.Bool(ResourceDecoder.ReadResourceString(27792)) && obj.Object.Vector_y < 0f && obj.Object.Value(ResourceDecoder.ReadResourceString(27826)) > 0f)
			{
				// Particles spawn at the bottom middle of the object, converted into the subject's
				// coordinates.
				CCPoint spawn_location = obj.ConvertPointBetween(new CCPoint(obj.Object.Width / 2f, 0f), subject);
				particleEmitter.StartAtParticle(spawn_location, typeof(GravityParticle), DeviceReport.ReturnOne() == 0 ? 2 : 5, DeviceReport.ReturnOne() == 0 ? 2f : 5f, null);
				obj.PlaySound();
				particleEmitter.Start();
				particleEmitter.UpdateParticles(0f);
				particleEmitter.Stop();
				// Records the current UTC time on a named view in the room.
				obj.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(14778)).Object.ObjectValue(ResourceDecoder.ReadResourceString(25732), DateTime.UtcNow);
			}
			// Stores this call's Vector_y for the sign check on the next call.
			obj.Object.ValueValue(ResourceDecoder.ReadResourceString(27826), (double)obj.Object.Vector_y);
			return true;
		}
	}
}
