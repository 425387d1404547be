/*
 * Animation handlers for a lab room, each called with an ObjectView and working through the room
 * and object it belongs to. Init handlers add subviews (particle emitters, a text label) or
 * objects, and the matching per-tick handlers later read those subviews back by index or as a temp
 * object on the DHObject, so the init must run first. Beaker_smoke drives two emitters from flags
 * on a cached object, Atm counts presses and then spawns a held copy of a number object, and
 * Moving_chair moves an object with damping, gravity and edge bounces scaled by frame time.
 */
using System;
using CocosSharp;
using  BriroVia;
using ExtensionMethods;
using App.Options;
using App.Playback;
using AnimationPlayback;
using Collections2;
using ColorPalette;
using DictionaryTypes;
using Easing;
using Effects.Fading;
using Effects.Smoke;
using Effects.Sparks;
using LabelControls;
using NamedValues;
using Resources;
using Scene;

namespace BriroVia
{
	partial class Animations
	{
		public static void Beaker_smoke_init (ObjectView view){
			DHObject oxigen = DeviceReport.GetCachedObject ("Oxigen");

            // With no cached object, a new DHObject is built from a plist definition in the view's
            // room; otherwise the cached one is added. Both paths resync views so the room view
            // shows the added object.
            if (oxigen == null)
            {
				PlistDictionary definition = new PlistDictionary();
				definition.SetObjectForKey ("Oxigen", "Class");
				definition.SetObjectForKey ("Oxigen", "Name");
				definition.SetObjectForKey ("Potassium.bmp", "Image");
				definition.SetObjectForKey ("POTASSIUM(K), SOLID", "Desc");
				definition.SetValueForKey (0L, "NotUsed");
				definition.SetValueForKey (0L, "Location");
				definition.SetValueForKey (1L, "Position");
				definition.SetValueForKey (1L, "Always_Visible");
				definition.SetValueForKey (999L, "Ammount");
				definition.SetValueForKey (1L, "Stackable");
				DHObject a_chemicalIngredient = new DHObject(definition, view.Object.Room);
				view.Object.Room.AddObject (a_chemicalIngredient);
				view.RoomView.SyncViewsWithLevel ();
				return;
            }
			view.Object.Room.AddObject (oxigen);	

			view.RoomView.SyncViewsWithLevel ();
		}

		public static void Beaker_create_emitter(ObjectView view){
			ParticleEmitter emitter = new ParticleEmitter(CGRect.Make(-500, -500, 2048, 1536));
			view.AddSubview(emitter);
			// A ReturnOne result above 1 picks the denser setting: 55 particles at 0.10 instead of
			// 25 at 0.08.
			if (DeviceReport.ReturnOne () > 1) {
				emitter.StartAtParticle (new CCPoint (1024, 768), typeof(SmokePuff), 55, 0.10f);
			} else {
				emitter.StartAtParticle (new CCPoint (1024, 768), typeof(SmokePuff), 25, 0.08f);
			};
			// Both emitters are configured and then stopped, and Beaker_smoke starts them. The
			// smoke emitter is added first and the spark emitter second, so they are subviews 0
			// and 1.
			emitter.Stop ();
			emitter = new ParticleEmitter(CGRect.Make(-500, -500, 2048, 1536));
			view.AddSubview(emitter);
			if (DeviceReport.ReturnOne () > 1) {
				emitter.StartAtParticle (new CCPoint (1024, 768), typeof(SparkBurst), 55, 0.10f);
			} else {
				emitter.StartAtParticle (new CCPoint (1024, 768), typeof(SparkBurst), 25, 0.0f);
			};
			emitter.Stop ();
		}

		public static void Beaker_smoke(ObjectView view){
			DHObject oxigen = DeviceReport.GetCachedObject ("Potassium");
			if (oxigen == null) {
				return;
			}
			// These indexes depend on the order in which Beaker_create_emitter added the emitters.
			ParticleEmitter smoke_emitter = (view.GetSubviewList()[0] as ParticleEmitter); ParticleEmitter a_emitter = (view.GetSubviewList()[1] as ParticleEmitter);
			if (view.Object.Room == oxigen.Room) {
				if (oxigen.Bool ("Burning")) {
					smoke_emitter.Start ();
				} else {
					smoke_emitter.Stop ();
				}
				ObjectView beaker = view.RoomView.FindViewByName("Potassium");
				// The beaker's position is converted into emitter space on every tick, so the
				// particle source follows the beaker.
				CCPoint v = smoke_emitter.ConvertPointTo(beaker.GetLogicalPosition(), beaker.GetParentNode());
				smoke_emitter.Source(v);
				if (oxigen.Bool (ResourceDecoder.ReadResourceString (14152))) {
					a_emitter.Start ();
				} else {
					a_emitter.Stop ();
				}
				CCPoint p = a_emitter.ConvertPointTo (beaker.GetLogicalPosition (), beaker.GetParentNode ());
				a_emitter.Source (p);
			} else {
				// When the object is in another room, both emitters stop. The view is destroyed
				// only after both report zero running actions, and each tick returns early until
				// then.
				smoke_emitter.Stop ();
				a_emitter.Stop ();
				if (smoke_emitter.layoutController.NumberOfRunningActions != 0) {
					return;
				}
				if (a_emitter.layoutController.NumberOfRunningActions != 0) {
					return;
				}
				view.Destroy ();
			}	
		}

		public static void Smoke_init(ObjectView view){
			ParticleEmitter a_emitter = new ParticleEmitter (CGRect.Make (-1024, -768, 2048, 1768));
			view.AddSubview (a_emitter);
			a_emitter.StartAtParticle (new CCPoint (1024, 768), typeof(FadingParticle), 55,0.04f);
			a_emitter.Start();
			// JumpFrames(500) advances the emitter ahead, so the smoke first appears already built
			// up.
			if (DeviceReport.ReturnOne () > 1 ) {
				   a_emitter.JumpFrames(500);
			}	
		}

		public static void Ps_atm_init(ObjectView atm){
			TextLabel a_atm_field = new TextLabel (CGRect.Make (28, 65, 30, 12));
			a_atm_field.SetSelected (false);
			a_atm_field.SetData (NamedFloat.Create (ResourceDecoder.ReadResourceString (7858), 11f));
			a_atm_field.SetTextColor(Colors.Green ());
			a_atm_field.SetFillColor (Colors.Transparent ());
			a_atm_field.SetAlignment(CCTextAlignment.Center);
			a_atm_field.SetText ("0");
			atm.AddSubview (a_atm_field);
			// Atm reads the "atm" counter and the "atm_field" label stored here, so this init must
			// run first.
			atm.Object.ValueValue ("atm", 0d);
			atm.Object.TempObject ("atm_field", a_atm_field);
		}

		public static void Atm(ObjectView atm)
		{
			AtmState state = new AtmState ();
			// Presses are ignored while the object's sound is playing.
			if (atm.SoundPlaying) {
				return;
			}

			int a = (int)atm.Object.Value ("atm");
			state.action = (atm.Object.TempObject ("atm_field") as TextLabel);
			if (state.action == null) {
				return;
			}

			// Below 5, the counter goes up and the label shows one more than the new count. For
			// example, a stored 2 becomes 3 and the label shows "4".
			if (a < 5) {
				a++;
				atm.Object.ValueValue ("atm", (double)a);
				atm.RoomView.GetSound ("Movable_switch", false );
				switch (a) {
				case 1:
					{
						state.action.SetText("2");
						break;
					}
				case 2:
					{
						state.action.SetText ("3");
						break;
					}
				case 3:
					{
						state.action.SetText ("4");
						break;
					}
				case 4:
					{
						state.action.SetText ("5");
						break;
					}
				case 5:
					{
						state.action.SetText("1");
						break;
					}
				}
				return;
			}

			if (state.action != null) {
				state.action.SetText (ResourceDecoder.ReadResourceString (23182));
			}
			// On the press after the counter reaches 5, the counter resets to 0 and a copy of the
			// first "A_number" object held by this object is created and attached to the holder.
			atm.Object.ValueValue ("atm", 0d);
			atm.PlaySound();
			atm.RoomView.GetSound ("Movable_switch", false );
			ObjectList numbers = (atm.Object.Holding.ObjectsFor ("A_number") as ObjectList);
			state.target = ((DHObject)numbers[0]).Copy ();
			state.view = new ObjectView (state.target);
			atm.RoomView.AddView (state.view);
			state.view.SetLogicalPosition (new CCPoint (140, 400));
			atm.Hold( state.view, "Holder"); 
			state.target.Position_state = "Hold";
			state.view.UpdateImage ();
			state.target.Center = new CCPoint (90, 64);
			state.view.StopPositionAction ();
			state.view.SetLogicalPosition (state.target.Center);
			// The copy stops taking touch input while the eased animation below runs PlaceTarget
			// and RunAction2 on the shared state.
			state.view.SetTouchEnabled (false);
			SceneNode.RunAnimationCore (1d, 2.1, EaseType.SineInOut, state.PlaceTarget, state.RunAction2);
		}

		public static void Moving_chair(ObjectView objectView)
		{
			DHObject chair = objectView.Object;
			float oldVectorX = chair.Vector_x;

			// Nothing moves while the object is moving, held or hidden.
			if (chair.Moving)
			{
				return;
			}
    
			if (chair.Held)
			{
				return;
			}
    
			if (chair.Hidden)
			{
				return;
			} 

			// The frame delta is scaled to 0.02-second units. At 0.04 s, t is 2, so horizontal
			// damping is 0.96^2, about 0.92.
			float t_deltaTime = (float)AnimationPlayer.ComputeFrameDelta() / 0.02f;

			// MoveToSurface is used only to find the resting Y, and then the old center is put
			// back.
			CCPoint oldcenter = chair.Center;
			chair.MoveToSurface();
			float newY = chair.Center.Y;
			chair.Center = oldcenter;

			float bounce = 0.5f;
			chair.Vector_x = chair.Vector_x * (float)Math.Pow(0.96, t_deltaTime);
			bool moved = false;

			// If the next step reaches the surface Y, vertical speed decays by 0.86 per unit and
			// snaps to 0 below 0.5. Otherwise 1.3^t is added to it.
			if ((chair.Center.Y + chair.Vector_y) >= newY)
			{
				chair.Vector_y *= (float)Math.Pow(0.86, t_deltaTime);
				if (Math.Abs(chair.Vector_y) < 0.5)
				{
					chair.Vector_y = 0.0f;
				}
			}
			else
			{
				if ((chair.Center.Y + 5) < newY && chair.Vector_y < 0)
				{
					chair.Vector_y = 0.0f;
				}
				chair.Vector_y += (float)Math.Pow (1.3, t_deltaTime);
			}

			// At either horizontal edge, speed is reversed and scaled by 0.5^t, and the center is
			// clamped back inside the edge before the step.
			if (chair.Center.X + chair.Width / 2f >= chair.Room.GetScaleFactor())
			{
				chair.Vector_x = -chair.Vector_x * (float)Math.Pow(bounce, t_deltaTime);
				chair.Center = new CCPoint(chair.Room.GetScaleFactor() - chair.Width / 2f + chair.Vector_x * t_deltaTime, chair.Center.Y);
				moved = true;
			}
			if (chair.Center.X < chair.Width / 2f)
			{
				chair.Vector_x = -chair.Vector_x * (float)Math.Pow(bounce, t_deltaTime);
				chair.Center = new CCPoint(chair.Width / 2f + chair.Vector_x * t_deltaTime, chair.Center.Y);
				moved = true;
			}
			if (chair.Center.Y < 0 && chair.Vector_y < 0)
			{
				chair.Vector_y = -chair.Vector_y * (float)Math.Pow(bounce, t_deltaTime);
				chair.Center = new CCPoint(chair.Center.X, chair.Vector_y);
				moved = true;
			}
			if (chair.Center.Y > 750)
			{
				chair.Vector_y = -1;
			}

			// Horizontal speeds within ±0.1·t are set to 0, so small drifts come to rest.
			if ((chair.Vector_x > -0.1 * t_deltaTime) && (chair.Vector_x < 0.1 * t_deltaTime))
			{
				chair.Vector_x = 0;
			}

			chair.Center = new CCPoint(chair.Center.X + chair.Vector_x * t_deltaTime,
			chair.Center.Y + chair.Vector_y * t_deltaTime);
			objectView.SetLogicalPosition(chair.Center);

			chair.Depth = chair.Center.Y + chair.Height / 2f;
			// The cast binds to Depth before the multiply, so a depth of 300.7 gives layer index
			// 60000.
			objectView.layoutController.SetLayerIndex((int)chair.Depth * 200);

			if (moved)
			{
				AudioPlayer t_running_sound_channel = objectView.PlaySound();
				if (t_running_sound_channel != null)
				{
					// Volume follows the change in horizontal speed, so going from 8 to -4 gives
					// 0.3.
					t_running_sound_channel.Volume = Math.Abs(chair.Vector_x - oldVectorX) / 40f;
				}
			}

			// The room is told only when the center has changed this tick.
			if (oldcenter.Equals(chair.Center))
			{
				return;
			}

			chair.Room.NotifyObjectMoved(chair);
		}
	}
}
