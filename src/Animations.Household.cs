/*
 * Behaviour handlers for household objects, each taking an ObjectView and reading or writing named
 * values, flags and the state string on its DHObject before refreshing the affected images.
 * Handlers that run repeatedly keep their progress in those values, such as cooking progress, the
 * wheel's spin speed and the flag's countdown. The light switch handlers link the switch, the
 * light and every Boolob object in the level through their states. The blanket handlers set a
 * blanket's state from which parents are resting in the room.
 */
using AnimationPlayback;
using Assets;
using CocosSharp;
using Drawing;
using ExtensionMethods;
using System;
using Utilities;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Egg_cook(ObjectView egg)
		{
			// Cooked eggs are left alone; otherwise Cook runs before the progress checks.
			if (egg.Object.State.IsEqualToString(Strings.Cooked)) return;
			Cook(egg);

			float p = egg.Object.Value(Strings.Progress);
			// From 40 progress on, only the RawEgg flag is cleared and progress stops rising.
			if (p >= 40)
			{
				egg.Object.BoolValue(Strings.RawEgg, false);
				return;
			}
			// Progress rises by one only while Cook is exactly 300; e.g. 39 becomes 40, and the
			// next call clears RawEgg.
			if (egg.Object.Value(Strings.Cook) == 300)
			{
				p++;
				egg.Object.ValueValue(Strings.Progress, p);
			}
		}

		public static void Frozen_meal_cook(ObjectView egg)
		{
			Cook(egg);
			float p = egg.Object.Value(Strings.Progress);

			// The state check makes the switch at 70 happen once; later calls fall through and
			// progress keeps rising.
			if ((p >= 70) && !egg.Object.State.IsEqualToString(Strings.Progress))
			{
				egg.Object.State = Strings.Progress;
				egg.UpdateImage();
				return;
			}
			if (egg.Object.Value(Strings.Cook) == 300)
			{
				p++;
				egg.Object.ValueValue(Strings.Progress, p);
			}
		}

		public static void Lightswitch_back_init(ObjectView objectView)
		{
			ObjectView lightswitch = objectView.RoomView.FindViewByName(Strings.Lightswitch);
			// Overlay opacity and switch state follow the Off flag: 1 and On when set, 0 and empty
			// when clear.
			objectView.SetOpacityValue(0f);
			if (lightswitch.Object.Bool(Strings.Off))
			{
				objectView.SetOpacityValue(1f);
				lightswitch.Object.State = Strings.On;
			}
			else
			{
				lightswitch.Object.State = "";
			}
			lightswitch.UpdateImage();
		}

		public static void Lightswitch_back(ObjectView objectView)
		{
			ObjectView lightswitch = objectView.RoomView.FindViewByName(Strings.Lightswitch);
			// Flips the Off flag first, so everything below reflects the new value.
			lightswitch.Object.BoolValue(Strings.Off, !lightswitch.Object.Bool(Strings.Off));
			ObjectView light = objectView.RoomView.FindViewByName(Strings.Light);
			if (lightswitch.Object.Bool(Strings.Off))
			{
				objectView.SetOpacityValue(1f);
				lightswitch.Object.State = Strings.On;
			}
			else
			{
				objectView.SetOpacityValue(0f);
				lightswitch.Object.State = "";
				// With Off cleared, the switch shows the Light state when a Light view exists and
				// its own Off flag is set.
				if ((light != null) && light.Object.Bool(Strings.Off))
					lightswitch.Object.State = Strings.Light;
			}
			// Every Boolob object mirrors the switch; its view is used without a null check, so
			// each needs a view in this room.
			foreach (DHObject item in objectView.RoomView.Level.FindObjectsByType(Strings.Boolob))
			{
				if (lightswitch.Object.Bool(Strings.Off))
				{
					item.State = Strings.Off;
				}
				else
				{
					item.State = "";
				}

				objectView.RoomView.FindViewForObject(item).UpdateImage();
			}
			lightswitch.UpdateImage();
		}

		public static void Lightswitch_back2(ObjectView objectView)
		{
			// Passes the Lightswitch2 view as objectView, so the opacity changes land on that
			// view.
			Lightswitch_back(objectView.RoomView.FindViewByName(Strings.Lightswitch2));
		}

		public static void Ship_wheel(ObjectView objectView)
		{
			float a = objectView.Object.Value(Strings.Vector);
			if (a == 0) return;
			// A frame delta of 0.02 counts as one step.
			double elapsed = AnimationPlayer.ComputeFrameDelta() / 0.02;
			DHObject o = objectView.Object;
			var input = objectView.BackgroundSound;
			if (input == null)
				input = objectView.PlayBackgroundSound(Strings.Steering);

			// Speed decays by 0.99 per step, e.g. 0.1 over 2 steps gives 0.09801; values within
			// 0.001 snap to 0 so the early return ends the spin.
			a *= (float)Math.Pow(0.99, elapsed);
			if ((a > -0.001) && (a < 0.001))
				a = 0;

			// Direction accumulates in radians and is converted to degrees for the rotation below.
			o.ValueValue(Strings.Direction, o.Value(Strings.Direction) + a * elapsed);
			o.ValueValue(Strings.Vector, a);

			// Volume is four times the speed and halved below 0.15, e.g. speed 0.03 gives 0.12,
			// then 0.06.
			input.SetVolume(Math.Abs(a) * 4);
			if (input.GetVolume() < 0.15)
				input.SetVolume(input.GetVolume() / 2);

			objectView.SetRotationDegrees(o.Value(Strings.Direction) * 180 / 3.1415927f);
		}

		public static void Flag(ObjectView flag)
		{
			// Dunes counts down once per call; below 1 a new orientation 0 to 3, different from
			// the current one, is chosen and the count resets to 15.
			if (flag.Object.Value(Strings.Dunes) < 1)
			{
				int o = (int)flag.Object.Value(Strings.Orientation), i = PlatformHelper.NextRandom() % 4;
				while (i == o)
					i = PlatformHelper.NextRandom() % 4;
				flag.Object.ValueValue(Strings.Orientation, i);

				flag.Object.ValueValue(Strings.Dunes, 15);
				flag.Object.State = i.ToString();
				flag.UpdateImage();
				return;
			}
			flag.Object.ValueValue(Strings.Dunes, flag.Object.Value(Strings.Dunes) - 1);
		}

		public static void Wateringcan(ObjectView view)
		{
			ObjectView watercan = view;

			ParticleEmitter pe = null;
			// An existing emitter subview is reused, so repeated calls add no further emitters.
			foreach (var subview in watercan.GetSubviewList())
				if (subview is ParticleEmitter) pe = (ParticleEmitter)subview;
			if (pe == null)
			{
				pe = new ParticleEmitter(watercan.GetContentRect());
				watercan.AddSubview(pe);
				pe.StartAtParticle(new CCPoint(10, 10), typeof(ParticleView), 20, 1f, Strings.Water_ps);
			}
			watercan.Object.BoolValue(Strings.Off, false);
		}

		public static void Wateringcangrow(ObjectView shower)
		{
			// Only while Off is set and an emitter exists do overlapping pots whose position state
			// is Dirt get Growth 100.
			if (shower.Object.Bool(Strings.Off))
			{
				ParticleEmitter pe = null;
				foreach (var subview in shower.GetSubviewList())
					if (subview is ParticleEmitter) pe = (ParticleEmitter)subview;
				if (pe == null) return;
				foreach (ObjectView objectView in shower.RoomView.GetSubviewList())
				{
					if (objectView == shower) continue;
					if (!objectView.Object.IsType(Strings.Pot)) continue;
					if (!objectView.Object.Position_state.IsEqualToString(Strings.Dirt)) continue;
					if (CGRect.IntersectsRect(objectView.GetDisplayRect(), shower.GetDisplayRect()))
					{
						objectView.Object.ValueValue(Strings.Growth, 100);
					}
				}
			}
		}

		public static void Blanket(ObjectView view)
		{
			// The first subview is treated as the blanket object.
			if (view.GetSubviewList().Count == 0) return;
			ObjectView @object = (ObjectView)view.GetSubviewList()[0];
			if (@object == null) return;

			bool firstParent = false;
			bool secondParent = false;
			foreach (DHObject parent in @object.Object.Room.Objects)
			{
				if (!parent.IsType(Strings.Parent)) continue;
				if (parent.Moving) continue;
				// Only resting parents count: not moving, on the floor, with zero vertical vector;
				// depths 489 and 554 tell the two apart.
				if (!parent.Position_state.IsEqualToString(Strings.Floor) || (parent.Vector_y != 0)) continue;
				if (parent.Depth == 489)
				{
					firstParent = true;
				}
				else if (parent.Depth == 554)
				{
					secondParent = true;
				}
			}

			string previous = @object.Object.State.Copy();
			// Both parents give Right, 489 alone Left, 554 alone Middle, none empty.
			if (firstParent && secondParent) @object.Object.State = Strings.Right;
			else if (firstParent) @object.Object.State = Strings.Left;
			else if (secondParent) @object.Object.State = Strings.Middle;
			else @object.Object.State = "";
			// An unchanged state ends here; otherwise the image path is stored and a sprite sized
			// to the new texture is linked.
			if (previous.IsEqualToString(@object.Object.State)) return;

			@object.UpdateImage();
			view.Object.StringValue(Strings.Image_path, @object.Object.CurrentImageFile());
			TextureSprite texture = TextureSprite.FromTextureName(@object.Object.CurrentImageFile());
			SpriteNode sprite = new SpriteNode();
			sprite.SetFrame(CGRect.Make(0, 0, texture.GetContentSize().Width, texture.GetContentSize().Height));
			sprite.SetContent(texture.GetSprite());
			view.layoutController.SetLinkedNode(sprite);
		}

		public static void Parents_blanket(ObjectView view)
		{
			if (view.GetSubviewList().Count == 0) return;
			ObjectView @object = (ObjectView)view.GetSubviewList()[0];
			if (@object == null) return;

			bool firstParent = false;
			bool secondParent = false;
			foreach (DHObject parent in @object.Object.Room.Objects)
			{
				if (!parent.IsType(Strings.Parent)) continue;
				if (parent.Moving) continue;
				if (!parent.Position_state.IsEqualToString(Strings.Floor)) continue;
				if (parent.Vector_y != 0) continue;
				if (parent.Depth == 489)
				{
					firstParent = true;
				}
				else if (parent.Depth == 554)
				{
					secondParent = true;
				}
			}

			string previous = @object.Object.State.Copy();
			if (firstParent && secondParent) @object.Object.State = Strings.Right;
			else if (firstParent) @object.Object.State = Strings.Left;
			else if (secondParent) @object.Object.State = Strings.Middle;
			else @object.Object.State = "";
			// The image is refreshed only on a state change; no linked sprite is built here.
			if (!previous.IsEqualToString(@object.Object.State))
				@object.UpdateImage();
		}
	}
}
