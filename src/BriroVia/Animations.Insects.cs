/*
 * Animation callbacks that each take an ObjectView and drive room objects by reading and writing
 * named flags and values on its DHObject, with every name fetched through ResourceDecoder. One
 * routine ties a particle emitter to another view and starts or stops it from a flag, and another
 * scales a sliding door's sound to its horizontal speed. A group toggles a laundry view between
 * spinning with music and stopped. The rest spawn, steer, fade and knock down an insect view,
 * sharing an active flag and a killed flag.
 */
using CocosSharp;
using Effects.Debris;
using Resources;
using Utilities;

namespace BriroVia
{
	partial class Animations
	{
		public static void Exhaust(ObjectView view)
		{
			ParticleEmitter emitter = view.GetSubviewList()[0] as ParticleEmitter;
			ObjectView bath;
			if ((bath = view.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12706))) != null)
			{
				// The emitter is started with FadingDebris particles only while ParentObjectView
				// is null, so later calls just move and toggle it.
				if (emitter.ParentObjectView == null)
				{
					emitter.StartAtParticle(new CCPoint(1024, 768), typeof(FadingDebris), 5, 0.4f, null, bath);
				}
				// Recomputed on every call so the emission source keeps following bath.
				var emitterPos = emitter.ConvertPointTo(new CCPoint(11, 186), bath);
				emitter.Source(emitterPos);
				if (bath.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
				{
					emitter.Start();
				}
				else
				{
					emitter.Stop();
				}
				// Keeps this view one layer index below bath.
				view.layoutController.SetLayerIndex(bath.layoutController.GetLayerIndex() - 1);
			}
		}

		public static void MPC_slidingDoor(ObjectView objectView)
		{
			float door_xCurrent;

			DHObject doorObject = objectView.Object;
			if (!objectView.SoundPlaying)
				return;
			var soundPlayback = objectView.PlaySound();

			if (doorObject.Moving && soundPlayback.Volume > 0f &&
			    doorObject.Value(ResourceDecoder.ReadResourceString(16120)) > 0f &&
			    doorObject.Vector_x == 0f)
			{
				// Left edge from center and width, e.g. center 300 and width 200 give 200,
				// compared against two stored positions.
				door_xCurrent = doorObject.Center.X - (doorObject.Width / 2f);
				if (door_xCurrent == doorObject.Value(ResourceDecoder.ReadResourceString(11290)) ||
				    door_xCurrent == doorObject.Value(ResourceDecoder.ReadResourceString(11314)))
				{
					objectView.RoomView.GetSound(ResourceDecoder.ReadResourceString(16146), false).Volume = soundPlayback.Volume;
				}
			}

			// Volume follows speed: Vector_x of -0.12 gives 0.04, which is below 0.05 and stops
			// playback once the door is no longer moving.
			soundPlayback.Volume = System.Math.Abs(doorObject.Vector_x) / 3f;
			if (soundPlayback.Volume < 0.05 && !doorObject.Moving)
			{
				soundPlayback.Stop();
			}
		}

		public static void Washing_machine_init(ObjectView view)
		{
			ObjectView laundry;
			if ((laundry = view.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(16168))) != null)
			{
				// Clearing the flag first makes Washing_machine take its start branch, so music
				// and rotation restart.
				if (laundry.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
				{
					laundry.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
					Washing_machine(view);
				}
			}
		}

		public static void MPC_washing_machine_mpc(ObjectView laundry)
		{
			bool newBuzzer = laundry.Object.Bool(ResourceDecoder.ReadResourceString(16186));
			bool on = laundry.Object.Bool(ResourceDecoder.ReadResourceString(12150));
			// When the two flags differ, on is inverted and the other flag takes on's old value
			// before Washing_machine toggles the named view.
			if (on != newBuzzer)
			{
				laundry.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), !on);
				laundry.Object.BoolValue(ResourceDecoder.ReadResourceString(16186), on);
				Washing_machine(laundry);
			}
		}

		public static void Washing_machine_mpc(ObjectView laundry)
		{
			if (laundry.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
			{
				Bother_dog(laundry);
			}
		}

		public static void Washing_machine(ObjectView view)
		{
			ObjectView laundry;
			if ((laundry = view.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(16168))) != null)
			{
				if (laundry.Object.Bool(ResourceDecoder.ReadResourceString(12150)))
				{
					laundry.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
					laundry.StopAllActions();
					laundry.RoomView.StopMusic();
				}
				else
				{
					string sound = ResourceDecoder.ReadResourceString(16200);
					laundry.RoomView.LoadMusic(sound);
					laundry.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
					// Spins 90 degrees every 0.1 seconds until StopAllActions in the other branch
					// cancels it.
					CCRepeatForever action = new CCRepeatForever(new CCRotateBy(0.1f, -90));
					laundry.RunAction(action);
				}
			}
		}

		public static void Killbee(ObjectView objectView)
		{
			// Insect sees this killed flag and adds 1 to Vector_y each call, so the upward-left
			// push of -5 reverses over five calls.
			objectView.Object.BoolValue(ResourceDecoder.ReadResourceString(16242), true);
			objectView.Object.Vector_x = -5f;
			objectView.Object.Vector_y = -5f;
			objectView.RoomView.GetSound(ResourceDecoder.ReadResourceString(16254), false);
		}

		public static void Start_insect(ObjectView objectView)
		{
			ObjectView insect;
			// The active-flag check stops a second spawn while the insect is already flying.
			if ((insect = objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(16278))) != null
				&& !insect.Object.Bool(ResourceDecoder.ReadResourceString(16288)))
			{
				insect.Object.BoolValue(ResourceDecoder.ReadResourceString(16288), true);
				insect.Object.BoolValue(ResourceDecoder.ReadResourceString(16242), false);
				insect.SetOpacityValue(1f);
				// X is objectView's left edge plus a random fraction of its width: X 500, width
				// 200 and a remainder of 25 give 450.
				CCPoint randomisedPosition = new CCPoint(objectView.GetLogicalPosition().X - objectView.Object.Width / 2f + PlatformHelper.NextRandom() % 100 / 100f * objectView.Object.Width, objectView.GetLogicalPosition().Y);
				insect.SetLogicalPosition(randomisedPosition);
				insect.Object.Vector_x = 0f;
				insect.Object.Vector_y = 0f;
			}
		}

		public static void Insect(ObjectView objectView)
		{
			if (objectView.Object.Bool(ResourceDecoder.ReadResourceString(16288)))
			{
				var sound = objectView.BackgroundSound;
				if (sound == null)
					sound = objectView.PlayBackgroundSound(ResourceDecoder.ReadResourceString(16304));
				DHObject physicsObject = objectView.Object;
				// Off the screen area, volume drops by 0.02 per call; at zero the active flag
				// clears and later calls take the hide branch.
				if (objectView.GetLogicalPosition().X > 1034 || objectView.GetLogicalPosition().X < -10
					|| objectView.GetLogicalPosition().Y < -10 || objectView.GetLogicalPosition().Y > 778)
				{
					if (sound.GetVolume() > 0f)
						sound.SetVolume(sound.GetVolume() - 0.02f);
					else
					{
						sound.SetVolume(0f);
						objectView.Object.BoolValue(ResourceDecoder.ReadResourceString(16288), false);
					}
				}
				else sound.SetVolume(1f);
				if (physicsObject.Bool(ResourceDecoder.ReadResourceString(16242)))
				{
					if (sound.GetVolume() > 0f)
						sound.SetVolume(0.02f);
					physicsObject.Vector_y += 1f;
				}
				else
				{
					// Each axis gets jitter in [-0.2, 0.198]: a remainder of 150 adds (1.5 - 1) /
					// 5 = 0.1.
					physicsObject.Vector_y += (PlatformHelper.NextRandom() % 200 / 100f - 1) / 5f;
					physicsObject.Vector_x += (PlatformHelper.NextRandom() % 200 / 100f - 1) / 5f;
				}
				// Mirrors the view to face its travel direction, with zero speed treated as
				// rightward.
				if (physicsObject.Vector_x < 0)
					objectView.ScaleX = -1;
				else
					objectView.ScaleX = 1;
				objectView.SetLogicalPosition(new CCPoint(
						objectView.GetLogicalPosition().X + physicsObject.Vector_x,
						objectView.GetLogicalPosition().Y + physicsObject.Vector_y));
			}
			else
			{
				objectView.SetOpacityValue(0f);
			}
		}
	}
}
