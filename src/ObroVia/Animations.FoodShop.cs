/*
 * Animation handlers for a shop room, each driven by an ObjectView: init handlers set up emitters,
 * copies or cached views, and their paired handlers act on each call. State passes between a pair
 * through temp slots ("particleemitter", "light", "red light") and stored values ("sound",
 * "speed"), so the init handler must run first. The basket pair keeps a pile of garbage copies,
 * and the refresh side trims same-named objects to five. The door, hydrant and conveyer handlers
 * move views or switch particle emitters on each call.
 */
using System.Collections.Generic;
using System.Linq;
using App.Options;
using AnimationPlayback;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using Sparks;
using TextParticles;

namespace BriroVia
{
	partial class Animations
	{
		public static void Fs_init_basket(ObjectView view)
		{
			// The first existing garbage object acts as a hidden, untouchable template. Copies are
			// added until the basket holds eight, so three existing objects yield five copies,
			// each placed at the horizontal center, 20 below the basket and grounded.
			var garbage = view.Object.GetObjectsOn("garbage_on_basket") as Collections2.ObjectList;
			if (garbage.Count == 0)
				return;
			DHObject original = garbage[0] as DHObject;
			ObjectView originalView = view.FindObjectView (original);
			originalView.SetHidden (true);
			originalView.SetTouchEnabled (false);
			for (int i = garbage.Count; i < 8; i++)
			{
				DHObject garbage_obj = original.Copy ();
				var objv = new ObjectView (garbage_obj);
				view.Hold (objv, "garbage_on_basket");
				objv.Object.Center = new CCPoint (view.Object.Width / 2f, -20f);
				objv.SetLogicalPosition (objv.Object.Center);
				garbage_obj.Position_state = "grounded";
				objv.UpdateImage ();
			}
		}

		public static void Fs_refresh_basket(ObjectView item)
		{
			if (!item.Object.Held)
				return;
			// Only an item whose parent view is a garbage basket continues past this point.
			if (!((ObjectView)item.GetParentNode()).Object.IsType("garbage_on_basket"))
				return;
			item.Object.StartMoving();
			item.RoomView.GetSound(item.Object.String(ResourceDecoder.ReadResourceString(20232)), false);
			Fs_init_basket((ObjectView)item.GetParentNode());
			// Every level object with this name is gathered in sort-key order, so trimming removes
			// the earliest entries first.
			List<DHObject> trash = item.RoomView.Level.FindObjectsByName(item.Object.Name).OrderBy (SortKeyCache.Default.ReadSeventhState).ToList ();
			if (item.Object.IsType("fs_basket"))
			{
				// Iterates a copy because matches are removed from trash inside the loop.
				foreach (DHObject go in new List<DHObject>(trash)) {
					var held = go.Holding?.GetValue("fs_basket") as Collections2.ObjectList;
					if (held != null && held.Count > 0)
						trash.Remove(go);
				}
			}
			// Keeps at most five, so eight matches lose three: each fades over 0.5 seconds if it
			// has a view, otherwise it is destroyed directly.
			while (trash.Count > 5)
			{
				var removal = new FadeOutAndRemove();
				var garbage = trash [0];
				removal.view = item.RoomView.FindViewForObject(garbage);
				if (removal.view != null)
					SceneNode.RunAnimationWithCallback(0.5, removal.FadeOutAndRemoveView, removal.RemoveView);
				else
					garbage.Destroy();
				trash.RemoveAt (0);
			}
		}

		public static void Fs_togglemusic(ObjectView v)
		{
			DHObject toggle = DeviceReport.GetCachedObject ("MusicPlayerPlay");
			// Any state other than "pointerup" becomes "pointerup".
			if (!toggle.String ("state").IsEqualToString ("pointerup"))
				toggle.StringValue ("state", "pointerup");
			else
				toggle.StringValue ("state", "pointerdown");
			Roomsound (v.RoomView.FindViewForObject (toggle));
		}

		public static void Fs_juicer_init(ObjectView view)
		{
			ParticleEmitter emitter = null;
			// Reuses an existing emitter subview so repeated init calls do not stack emitters.
			foreach (var i in view.GetSubviewList())
				if (i is ParticleEmitter particle)
					emitter = particle;
			if (emitter == null)
			{
				emitter = new ParticleEmitter (CGRect.Make (0f, 0f, view.Object.Width, view.Object.Height));
				view.AddSubview (emitter);
				emitter.StartAtParticle (new CCPoint (1f, 5f), typeof(TextFallParticle), 15, 1f, ResourceDecoder.ReadResourceString (16938), view);
			}
			// Clears "sound" and stops the emitter so the juicer starts idle.
			view.Object.BoolValue ("sound", false);
			emitter.Stop ();
			DeviceReport.GetObjectsByName ()[ResourceDecoder.ReadResourceString (22230)].TempObject ("particleemitter", emitter);
		}

		public static void Fs_juicer (ObjectView juicer)
		{
			var temp = new JuicerState();
			temp.view = juicer;
			string path = temp.view.Object.String("particle");
			temp.target = DeviceReport.GetObjectsByName()[ResourceDecoder.ReadResourceString(22270)];
			// The path is written to the target before the null check, so a null path is still
			// stored.
			temp.target.StringValue("particle", path);
			if (path == null)
				return;
			// The target's "sound" flag lets a burst start only once until something clears it.
			if (temp.target.Bool("sound"))
				return;
			temp.emitter = temp.view.Object.TempObject ("particleemitter") as ParticleEmitter;
			if (temp.emitter == null)
				return;
			temp.emitter.Start();
			temp.target.BoolValue("sound", true);
			temp.view.PlaySound();
			SceneNode.RunAnimationCore (0.05, 0d, Easing.EaseType.EaseOut, temp.PlayBurstAndRise, temp.StartDrift);
		}

		public static void Sm_open_door_init(ObjectView door) {
			door.Object.TempObject ("light", val: door.RoomView.FindViewByName ("light"));
		}

		public static void Sm_open_door(ObjectView door)
		{
			DHObject light = (door.Object.TempObject ("light") as ObjectView).Object;
			float edgeX, startX;
			if (light.Bool ("light"))
			{
				edgeX = door.Object.Value("edge1");
				startX = door.Object.Value("edge2");
			}
			else
			{
				edgeX = door.Object.Value("edge2");
				startX = door.Object.Value("edge1");
			}
			edgeX += door.Object.Width / 2f;
			startX += door.Object.Width / 2f;
			double hingeX, xDiff, speed;
			hingeX = door.Object.Center.X;
			// This is the remaining distance to the edge as a fraction of the full travel. With
			// edgeX 200, startX 100 and hingeX 150 the fraction is 0.5, and the step is (0.35 +
			// 0.125) * 2 = 0.95 at a 0.02 frame delta.
			xDiff = -(hingeX - edgeX) / (edgeX - startX);
			xDiff = (0.35f + xDiff * xDiff * xDiff) * 2d;
			// Scales the step to frame time, so a 0.04 delta doubles it.
			speed = AnimationPlayer.ComputeFrameDelta() / 0.02;
			// The door counts as open only when it travels toward the larger edge and is within 65
			// of it.
			if (startX < edgeX && hingeX > edgeX - 65f)
				door.Object.Open = true;
			else
				door.Object.Open = false;
			if (hingeX < edgeX)
			{
				hingeX += xDiff * speed;
				// Clamps at the edge and swaps the light's sound for the door's own sound.
				if (hingeX >= edgeX)
				{
					hingeX = edgeX;
					door.RoomView.FindViewForObject(light).StopSound();
					door.PlaySound();
				}
			}
			if (hingeX > edgeX)
				hingeX -= xDiff * speed;
			door.Object.Center = new CCPoint ((float)hingeX, door.Object.Center.Y);
			door.SetLogicalPosition (door.Object.Center);
		}

		public static void Hydrant_init(ObjectView view) {
			ParticleEmitter emitter = null;
			foreach (var i in view.GetSubviewList())
				if (i is ParticleEmitter particle)
					emitter = particle;
			if (emitter == null)
			{
				emitter = new ParticleEmitter (CGRect.Make (-890f, -666f, 920f, 850f));
				view.AddSubview (emitter);
				// The particle count and rate (150/2 or 350/5) depend on DeviceReport.ReturnOne().
				if (DeviceReport.ReturnOne () <= 1)
					emitter.StartAtParticle (new CCPoint (910f, 740f), typeof(FallingSpark), 150, 2f, ResourceDecoder.ReadResourceString (22350));
				else
					emitter.StartAtParticle (new CCPoint (910f, 740f), typeof(FallingSpark), 350, 5f, ResourceDecoder.ReadResourceString (22350));
			}
			// The emitter's running state follows the stored "sound" flag, which Hydrant keeps in
			// step.
			if (view.Object.Bool ("sound"))
				emitter.Start ();
			else
				emitter.Stop ();
		}

		public static void Hydrant(ObjectView view)
		{
			ParticleEmitter particles = null;
			var emitter = view.RoomView.FindViewByName ("emitter2");
			if (emitter == null)
				return;
			foreach (var i in emitter.GetSubviewList())
				if (i is ParticleEmitter particle)
					particles = particle;
			// Toggles the emitter and mirrors the new state into "sound" so Hydrant_init can
			// restore it.
			if (particles.Stopped()) 
			{
				emitter.Object.BoolValue ("sound", true);
				particles.Start();
			}
			else
			{
				particles.Stop();
				emitter.Object.BoolValue ("sound", false);
			}
		}

		public static void Sm_conveyer_init(ObjectView objectView) {
			DHObject info = objectView.Object;
			ObjectView light = objectView.RoomView.FindViewByName ("conveyerlight");
			info.TempObject ("red light", val: light);
			light.SetOpacityValue (0.5f);
			light.Object.ValueValue ("speed", 0);
		}

		public static void Sm_conveyer(ObjectView objectView) {
			DHObject info = objectView.Object;
			ObjectView light = info.TempObject("red light") as ObjectView;
			int speed = (int)light.Object.Value("speed");
			float start = 0, end = info.Width;
			// If any resting item straddles x = end - 5, the belt stalls for this call.
			foreach (ObjectView i in objectView.GetSubviewList())
			{
				if (i == objectView || i.Object.Moving)
					continue;
				if (i.Object.Center.X - i.Object.Width / 2f < end - 5 && i.Object.Center.X + i.Object.Width / 2f > end - 5)
					return;
			}
			foreach (ObjectView i in objectView.GetSubviewList())
			{
				if (i == objectView || i.Object.Moving)
					continue;
				// Items whose right edge lies between 0 and the belt width move right by one unit.
				if (i.Object.Center.X + i.Object.Width / 2f > start && i.Object.Center.X + i.Object.Width / 2f < end)
				{
					i.Object.Center = new CCPoint (i.Object.Center.X + 1, i.Object.Center.Y);
					i.SetLogicalPosition(i.Object.Center);
				}
			}
			light.SetLogicalPosition(new CCPoint(light.GetLogicalPosition().X + 1, light.GetLogicalPosition().Y));
			// The light moves one unit per step and jumps back 25 after the 25th step (counter 24
			// becomes 25, then resets to 0), so it loops in place. The counter is kept in the
			// light's "speed" value between calls.
			speed++;
			if (speed >= 25)
			{
				light.SetLogicalPosition (new CCPoint (light.GetLogicalPosition().X - 25, light.GetLogicalPosition().Y));
				speed = 0;
			}
			light.Object.ValueValue ("speed", speed);
		}
	}
}
