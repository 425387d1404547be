/*
 * Per-object handlers for kitchen and barbecue room objects: each takes an ObjectView, reads or
 * writes named values on its DHObject, then refreshes the image, sound or particle emitters.
 * Handlers share state through those values: Toast advances "toast_bar", which MPC_toast also
 * reads, and Bbq toggles the "down" flag that Bbqinit and Bbq_smoke_init check. Poptoaster swaps
 * in replacement views and runs a short slide animation. Take_pencil keeps at most ten same-named
 * pencils by removing the first ones in sort order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using ExtensionMethods;
using App.Options;
using Scene;

namespace BriroVia
{
	partial class Animations
	{

		public static void Poptoaster(ObjectView toaster)
		{
			var sequence = new SlideInSequence();

			DHObject butter = toaster.Object.GetObjectOn("toaster"),
			         rubber = toaster.Object.GetObjectOn("pop_lever");

			// Nothing to pop when neither slot holds an object.
			if (butter == null && rubber == null)
			{
				return;
			}

			// "held_by" stores the start time read below; without it no elapsed time can be
			// computed.
			if (toaster.Object.ObjectValue("held_by") == null)
			{
				return;
			}

			sequence.FirstView = toaster.FindObjectView(butter);
			sequence.ThirdView = toaster.FindObjectView(rubber);
			sequence.Reference = toaster.Object.GetObjectOn("toast2");
			sequence.SecondView = toaster.FindObjectView(sequence.Reference);

			var toasted = toaster.Object.ObjectValue("held_by").Unbox() as DateTime?;

			var temp = DateTime.UtcNow;

			var elapsed = temp.Subtract((DateTime)toasted);

			// Views are replaced only if more than 2.5 seconds have passed since the stored time;
			// for example, a value stored 3 seconds ago replaces both views and emits two smoke
			// puffs.
			if (elapsed.TotalSeconds > 2.5)
			{
				if (sequence.FirstView != null)
				{
					// The copy inherits position state and state from the old view's object. The
					// new view takes over the old view's linked layout node before the old view is
					// destroyed, so the sequence keeps pointing at a live view.
					var butter_obj = toaster.Object.GetObjectOn("butter").Copy();
					butter_obj.Position_state = sequence.FirstView.Object.Position_state;
					butter_obj.State = sequence.FirstView.Object.State;

					toaster.Object.HoldOn(butter_obj, "toaster");
					butter_obj.Center = sequence.FirstView.Object.Center;

					ObjectView butter_ov = new ObjectView(butter_obj);
					butter_ov.SetLogicalPosition(butter_ov.Object.Center);
					toaster.AddSubview(butter_ov);
					butter_ov.layoutController.SetLinkedNode(sequence.FirstView.layoutController.GetLinkedNode());

					sequence.FirstView.Destroy();
					sequence.FirstView = butter_ov;
				}

				if (sequence.ThirdView != null)
				{
					var rubber_obj = toaster.Object.GetObjectOn("butter").Copy();
					rubber_obj.Position_state = sequence.ThirdView.Object.Position_state;
					rubber_obj.State = sequence.ThirdView.Object.State;

					toaster.Object.HoldOn(rubber_obj, "pop_lever");
					rubber_obj.Center = sequence.ThirdView.Object.Center;

					ObjectView slat_view = new ObjectView(rubber_obj);
					slat_view.SetLogicalPosition(slat_view.Object.Center);
					toaster.AddSubview(slat_view);
					slat_view.layoutController.SetLinkedNode(sequence.ThirdView.layoutController.GetLinkedNode());

					sequence.ThirdView.Destroy();
					sequence.ThirdView = slat_view;
				}

				// Each call creates a separate puff, and its vertical speed is halved.
				CreateSmokePuff(toaster).Vector_y /= 2f;
				CreateSmokePuff(toaster).Vector_y /= 2f;
			}

			if (sequence.FirstView != null)
			{
				sequence.FirstView.Object.Center = new CCPoint(26f, 7f);
			}

			if (sequence.ThirdView != null)
			{
				sequence.ThirdView.Object.Center = new CCPoint(32f, 5f);
			}

			// Moves the reference object 13 units down, relative to where it was, before the slide
			// runs.
			sequence.Reference.Center = new CCPoint(sequence.Reference.Center.X, sequence.Reference.Center.Y - 13f);

			// A 0.12 second linear animation driven by the sequence's two callbacks.
			SceneNode.RunAnimationCore(0.12, 0, Easing.EaseType.Linear, sequence.RunSlideIn, sequence.StartSlideIn);

			// Clearing the timestamp makes later calls return early until it is set again.
			toaster.Object.ObjectValue("held_by", null);

			if (sequence.FirstView != null)
			{
				sequence.FirstView.SetTouchEnabled(true);
			}

			if (sequence.ThirdView != null)
			{
				sequence.ThirdView.SetTouchEnabled(true);
			}

			toaster.Object.State = "";

			toaster.UpdateImage();
			toaster.RoomView.GetSound("bread", false);
			Bother_dog(toaster);
		}

		public static void Bread_packet(ObjectView packet)
		{
			// Position state becomes "Packet" in a bbq room or when held by a "packet_type"
			// object; otherwise it stays unchanged.
			if (packet.RoomView.Level.GetRoomType().IsEqualToString("bbq"))
			{
				packet.Object.Position_state = "Packet";
			}

			if (packet.Object.Held_by is DHObject x && x.IsType("packet_type"))
			{
				packet.Object.Position_state = "Packet";
			}

			packet.UpdateImage();
		}

		public static void Toast(ObjectView bread)
		{
			float toast_bar_total_dimen;
			CCSprite toast_sprite;

			Cook(bread);

			toast_bar_total_dimen = bread.Object.Value("toast_bar");
			toast_sprite = bread.Overlaysprite;

			// 50 is the toast threshold that MPC_toast also uses.
			if (toast_bar_total_dimen >= 50)
			{
				// isVisible is true only when the overlay was hidden, so the flag reset, opacity
				// reset and sound change happen once per crossing of the threshold.
				bool isVisible = !toast_sprite.Visible;
				toast_sprite.Visible = true;

				if (isVisible)
				{
					bread.Object.BoolValue("firebn", false);
					toast_sprite.Opacity = (byte)0;
					bread.ChangeSound("bread_toast");
				}

				// Opacity rises by 2 per call; starting from 0, it takes 127 calls to reach 254,
				// where it stops.
				if (toast_sprite.Opacity < 254)
				{
					toast_sprite.Opacity = (byte)(toast_sprite.Opacity + 2);
				}
			}

			else
			{
				toast_sprite.Visible = false;

				// The bar grows only when "timed_out" is exactly 300; a bar at 49 becomes 50, and
				// the next call shows the overlay.
				if (bread.Object.Value("timed_out") == 300)
				{
					toast_bar_total_dimen++;
					bread.Object.ValueValue("toast_bar", (double)toast_bar_total_dimen);
				}
			}
		}

		public static void MPC_toast(ObjectView bread)
		{
			var fade = new FadeInOnce();
			float toast_bar = bread.Object.Value("toast_bar");
			// With no subview there is no overlay to fade.
			if (bread.GetSubviewList().Count == 0)
			{
				return;
			}
			fade.Target = bread.GetSubviewList()[0];
			if (toast_bar >= 50f)
			{
				// The 3 second fade starts only when the target was hidden, so it runs once per
				// crossing.
				bool flag = fade.Target.IsHidden();
				fade.Target.SetHidden(false);
				if (flag)
				{
					fade.Target.SetOpacityValue(0f);
					SceneNode.RunAnimation(3.0, fade.ShowTarget);
				}
			}
			else
			{
				// Below the threshold, the target is hidden and its opacity reset, so the next
				// crossing fades in from zero.
				fade.Target.SetHidden(true);
				fade.Target.SetOpacityValue(0f);
			}
		}

		public static void Microwave(ObjectView view)
		{
			// Ignored while the sound plays or while the knob object is open.
			if (view.SoundPlaying)
			{
				return;
			}
			ObjectView objectView = view.RoomView.FindViewByName("knob");
			if (objectView.Object.Open)
			{
				return;
			}
			view.PlaySound();
			objectView.Object.State = "down";
			objectView.UpdateImage();
		}

		public static void Waterfall(ObjectView fire)
		{
			if (DeviceReport.ReturnOne() == 0)
			{
				return;
			}
			// After a change the countdown is 5, so the next five calls only decrement it and the
			// sixth picks a new state.
			if (fire.Object.Value("countdown_number") >= 1f)
			{
				fire.Object.ValueValue("countdown_number", (double)(fire.Object.Value("countdown_number") - 1f));
				return;
			}
			int num2 = (int)fire.Object.Value("last_num");
			// Rerolls until the value from 0 to 3 differs from the last one; with last_num 2, only
			// 0, 1 or 3 are accepted.
			int num = Utilities.PlatformHelper.NextRandom() % 4;
			while (num == num2)
			{
				num = Utilities.PlatformHelper.NextRandom() % 4;
			}
			fire.Object.ValueValue("last_num", (double)num);
			fire.Object.ValueValue("countdown_number", 5.0);
			fire.Object.State = num.ToString();
			fire.UpdateImage();
		}

		public static void Bbq_smoke_init(ObjectView view)
		{
			ParticleEmitter particleEmitter;
			// The emitter rectangle spans x from -1024 to 1024 and y from -768 to 1000 relative to
			// the view.
			particleEmitter = new ParticleEmitter(CGRect.Make(-1024f, -768f, 2048f, 1768f));
			view.AddSubview(particleEmitter);
			// 25 particles when ReturnOne reports more than 1, otherwise 15.
			if (DeviceReport.ReturnOne() > 1)
			{
				particleEmitter.StartAtParticle(new CCPoint(1024f, 768f), typeof(Effects.Orbs.GlowOrb), 25, 0.01f, null);
			}
			else
			{
				particleEmitter.StartAtParticle(new CCPoint(1024f, 768f), typeof(Effects.Orbs.GlowOrb), 15, 0.01f, null);
			}
			// Emission starts only if the named object's "down" flag is set; Bbq starts and stops
			// the same object's emitter.
			if (view.RoomView.Level.FindObjectByName("ae7f9406-b9f9-4d0c-9583-00aa6a82a57d").Bool("down"))
			{
				particleEmitter.Start();
			}
		}

		public static void Bbqinit(ObjectView view)
		{
			ParticleEmitter particleEmitter = null;
			// Keeps the last emitter among the subviews and creates one sized to the object if
			// none exists, so repeated calls reuse it.
			foreach (CCNode ccnode in view.GetSubviewList())
			{
				if (ccnode is ParticleEmitter)
				{
					particleEmitter = (ParticleEmitter)ccnode;
				}
			}
			if (particleEmitter == null)
			{
				particleEmitter = new ParticleEmitter(CGRect.Make(0f, 0f, view.Object.Width, view.Object.Height));
				view.AddSubview(particleEmitter);
			}
			if (view.Object.Bool("down"))
			{
				// Particles start at the horizontal center, 40 units up.
				particleEmitter.StartAtParticle(new CCPoint(view.Object.Width / 2f, 40f), typeof(ParticleTypes.RaindropParticle), 12, 12f, "fire_particle16x161");
				return;
			}
			particleEmitter.Stop();
		}

		public static void Bbq(ObjectView bbq)
		{
			ParticleEmitter particleEmitter = null;
			foreach (CCNode ccnode in bbq.GetSubviewList())
			{
				if (ccnode is ParticleEmitter)
				{
					particleEmitter = (ParticleEmitter)ccnode;
				}
			}

			ParticleEmitter particleEmitter2 = null;
			foreach (CCNode ccnode2 in bbq.RoomView.FindViewByName("ae7f9406-b9f9-4d0c-9583-00aa6a82a57d").GetSubviewList())
			{
				if (ccnode2 is ParticleEmitter)
				{
					particleEmitter2 = (ParticleEmitter)ccnode2;
				}
			}

			// Toggles between on and off: a stopped emitter sets "down" true and starts both
			// emitters, otherwise "down" becomes false and both stop.
			if (particleEmitter.Stopped())
			{
				bbq.Object.BoolValue("down", true);
				particleEmitter.Start();
				particleEmitter2.Start();
				return;
			}
			bbq.Object.BoolValue("down", false);
			particleEmitter.Stop();
			particleEmitter2.Stop();
		}

		public static void Take_pencil(ObjectView pencil)
		{
			// Acts only on a held pencil whose parent view's object is named "Pencil_box".
			if (pencil.Object.Held is true)
			{
				if (pencil.GetParentNode() is ObjectView ObjVw)
				{
					if (ObjVw.Object.Name.IsEqualToString("Pencil_box"))
					{
						pencil.Object.StartMoving();
					}
					else
					{
						return;
					}
				}
				else
				{
					return;
				}

				pencil.Object.ObjectValue("eraser_time", DateTime.UtcNow);
				Init_pencil_box(pencil.GetParentNode() as ObjectView);


				// All objects sharing this pencil's name, ordered by the ReadFirstState key.
				List<DHObject> pencils = pencil.RoomView.Level.FindObjectsByName(pencil.Object.Name).OrderBy<DHObject, object>(SortKeyCache.Default.ReadFirstState).ToList();

				// While more than ten remain, the first in order is removed: it is destroyed at
				// once if it has no view, otherwise it fades for 0.5 seconds before its view is
				// destroyed. With 13 pencils, the first 3 go.
				while (pencils.Count > 10)
				{
					var pencil_state = new PencilState();
					DHObject pencil_data = pencils[0];
					pencil_state.View = pencil.RoomView.FindViewForObject(pencil_data);

					if (pencil_state.View == null)
					{
						pencil_data.Destroy();
					}
					else
					{
						SceneNode.RunAnimationWithCallback(0.5, pencil_state.FadeAndMarkDestroyed, pencil_state.DestroyView);
					}

					pencils.RemoveAt(0);
				}
			}
		}
	}
}
