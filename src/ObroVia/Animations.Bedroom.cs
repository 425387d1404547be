/*
 * Per-frame animation handlers for bedroom objects such as blankets, an alarm, bubbles, candles
 * and a sliding door, each taking the ObjectView it animates. The blanket handlers read the first
 * subview as the blanket's parent and set its State from the beds in the same room that are not
 * moving, have position state "F" and have zero vertical velocity. MPC_blanket and
 * Blanket_bottom_bunk then rebuild a linked sprite from the parent's current image. The other
 * handlers keep per-object state in the object's named values, so it persists from one frame to
 * the next.
 */
using System;

using CocosSharp;
using ExtensionMethods;
using Utilities;
using Assets;
using Resources;
using Scene;
using AnimationPlayback;
using Drawing;
using Easing;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Blanket_nextdoor(ObjectView view)
		{
			if (view.GetSubviewList().Count == 0)
				return;

			// The cast runs before the null check, so a subview of another type fails here rather
			// than returning.
			var parent = (ObjectView)view.GetSubviewList()[0];

			if (parent == null)
				return;

			bool left = false;
			bool right = false;

			foreach (DHObject child in parent.Object.Room.Objects) {
				if (!child.IsType("Bed")) 
					continue;

				if (child.Moving)
					continue;

				if (!child.Position_state.IsEqualToString("F"))
					continue;

				if (child.Depth == 585 && child.Vector_y == 0) left = true;
				else if (child.Depth == 586 && child.Vector_y == 0) right = true;
			}

			// The old State is copied first so the image is redrawn only when State actually
			// changes.
			string state = parent.Object.State.Copy();
	
			if (left || right)
			{
				parent.Object.State = "L";
			}
			else
			{
				parent.Object.State = "";
			}

			// The blanket is squashed only when the depth-586 bed alone is present; if both are
			// present, ScaleY stays 1.
			if (right && !left)
			{
				view.ScaleY = 0.8f;
			}
			else
			{
				view.ScaleY = 1f;
			}

			if (!state.IsEqualToString(parent.Object.State))
				parent.UpdateImage();
		}


		public static void MPC_blanket_nextdoor(ObjectView view)
		{
			MPC_blanket(view);
		}

		public static void MPC_blanket_top_bunk(ObjectView view)
		{
			MPC_blanket(view);
		}

		public static void MPC_blanket_bottom_bunk(ObjectView view)
		{
			MPC_blanket(view);
		}

		/// <summary>
		/// The last image file used is cached in "MPC Blanket.image_file", so the texture and
		/// sprite node are rebuilt only when the parent's image changes, not on every frame.
		/// </summary>
		public static void MPC_blanket(ObjectView view)
		{
			if (view.GetSubviewList().Count == 0)
				return;

			var parent = (ObjectView)view.GetSubviewList()[0];

			if (parent == null)
				return;

			string before = view.Object.String("MPC Blanket.image_file");
			string current = parent.Object.CurrentImageFile();

			if (!before.IsEqualToString(current))
			{
				view.Object.StringValue("MPC Blanket.image_file", current);
				var image = TextureSprite.FromTextureName(current);

				var spriteNode = new SpriteNode();
				spriteNode.SetFrame(CGRect.Make(0f, 0f, image.GetContentSize().Width, image.GetContentSize().Height));
				spriteNode.SetContent(image.GetSprite());
				view.layoutController.SetLinkedNode(spriteNode);
			}
		}

		public static void Blanket_bottom_bunk(ObjectView view)
		{
			if (view.GetSubviewList().Count == 0)
				return;

			var parent = (ObjectView)view.GetSubviewList()[0];

			if (parent == null)
				return;

			bool lying = false;
			bool horizontal = false;
			foreach (DHObject child in parent.Object.Room.Objects) {
				if (!child.IsType("Bed")) 
					continue;

				if (child.Moving) continue;
				if (!child.Position_state.IsEqualToString("F")) continue;

				if (child.Depth == 479 && child.Vector_y == 0) lying = true;
				if (child.Depth == 480 && child.Vector_y == 0) horizontal = true;
			}
			
			var state = parent.Object.State.Copy();
			if (lying)
				parent.Object.State = "L";
			else
				parent.Object.State = "";

			// ScaleY is 1.14 only when a depth-480 bed is present and no depth-479 bed is; every
			// other combination gives 1.0.
			if (horizontal)
			{
				if (lying)
					view.ScaleY = 1.0f;
				else 
					view.ScaleY = 1.14f;
			}
			else
			{
				view.ScaleY = 1.0f;
			}
			
			if (!state.IsEqualToString(parent.Object.State))
			{
				parent.UpdateImage();

				view.Object.StringValue("Blanket_bottom_bunk.image_file", parent.Object.CurrentImageFile());

				var image = TextureSprite.FromTextureName(parent.Object.CurrentImageFile());

				var spriteNode = new SpriteNode();
				spriteNode.SetFrame(CGRect.Make(0f, 0f, image.GetContentSize().Width, image.GetContentSize().Height));
				spriteNode.SetContent(image.GetSprite());
				view.layoutController.SetLinkedNode(spriteNode);
			}
		}


		public static void Alarm(ObjectView objectView)
		{
			var state = new AlarmState();
			state.View = objectView;

			// While the sound is still playing, the call returns early, so repeated calls do not
			// start overlapping shakes.
			if (state.View.SoundPlaying)
				return;

			state.View.PlaySound();

			SceneNode.RunAnimationCore(0.1, 0d, EaseType.ShakeRepeat,
			                           state.PlaySoundAndOffset, state.StartSlideAnimation);
			Bother_dog(state.View);
		}

		public static void Blowbubble(ObjectView objectView)
		{
			DHObject o = objectView.Object;
			// Once "it's popped" is set, the boundary and timeout checks are skipped, but the
			// bubble keeps drifting until it is removed.
			if (!objectView.Object.Bool("it's popped"))
			{
				objectView.ApplyUniformScale(o.Value(ResourceDecoder.ReadResourceString(8224)));

				if (o.ObjectValue("time").UtcDateTimeValue() < DateTime.UtcNow)
					Bubblepop(objectView);

				// The bounds are 1024 by 768. Only an eighth of the height is added to Y, so a
				// bubble can pass partway off the top.
				if ((o.Center.X + o.Width / 2) > 1024)
					Bubblepop(objectView);

				if (o.Center.X < o.Width / 2)
					Bubblepop(objectView);

				if ((o.Center.Y + o.Height / 8) > 768)
					Bubblepop(objectView);

				if ((o.Center.Y + o.Height / 8) < 0)
					Bubblepop(objectView);

				if ((o.Center.Y + o.Height / 8) < 0)
					Bubblepop(objectView);
			}

			o.Vector_x *= 0.95f;
			// A random draw is reduced mod 100, halved and offset. For example, 40 gives 40/200 -
			// 0.2 = 0 extra speed, while the 0.95 damping keeps the speed bounded.
			o.Vector_x += (float)((PlatformHelper.NextRandom() % 100) / 200.0f - 0.2f);

			o.Vector_y *= 0.95f;
			o.Vector_y += (float)((PlatformHelper.NextRandom() % 100) / 200.0f - 0.22f);
			
			o.Center = new CCPoint(o.Center.X + o.Vector_x, o.Center.Y + o.Vector_y);
			objectView.layoutController.SetLayerIndex((int)(o.Depth * 200.0f));
			objectView.SetLogicalPosition(o.Center);
		}

		public static void Bubblepop(ObjectView objectView)
		{
			var state = new BubbleState();
			state.View = objectView;

			state.View.Object.BoolValue("it's popped", true);
			SceneNode.RunAnimationCore(0.05, 0d, EaseType.EaseOut,
			                           state.ScaleAndFadeIn, state.DestroyOnFinish);

			var sound = state.View.RoomView.GetSound(ResourceDecoder.ReadResourceString(17642), true);

			// An expired timer gives a quiet pop at a random position: a draw of 75 gives 25/50 =
			// 0.5, so Position is 1.0. An early pop, forced by the bounds, plays at full volume.
			if (state.View.Object.ObjectValue("time").UtcDateTimeValue() < DateTime.UtcNow)
			{
				sound.Volume = 0.3f;
				sound.Position = 0.5f + PlatformHelper.NextRandom() % 50 / 50.0f;
			}
			else
			{
				sound.Volume = 1f;
				sound.Position = 1f;
			}
		}

		public static void Candle(ObjectView candle)
		{
			bool wasLit = candle.Object.Bool(ResourceDecoder.ReadResourceString(16186));
			bool lit = candle.Object.Bool("on/off");

			// The stored flag mirrors "on/off", so the off transition below is seen on only one
			// frame.
			if (wasLit != lit)
				candle.Object.BoolValue(ResourceDecoder.ReadResourceString(16186), lit);

			if (wasLit && !lit)
			{
				candle.Object.State = "";
				candle.UpdateImage();

				CreateSmokePuff(candle).Vector_y /= 2;
				CreateSmokePuff(candle).Vector_y /= 2;
				return;
			}

			if (!lit)
				return;

			Heat(candle);
			
			// "pixels" counts down once per call from 5, so the flame picks a new frame on every
			// sixth call.
			if (candle.Object.Value("pixels") < 1)
			{
				int before = (int)candle.Object.Value("frame");
				int current = PlatformHelper.NextRandom() % 4 + 1;

				// The loop redraws until the frame differs from the last one. If the last frame
				// was 3 and the draw is 3, it redraws until it gets 1, 2 or 4.
				while (current == before)
					current = PlatformHelper.NextRandom() % 4 + 1;

				candle.Object.ValueValue("frame", current);
				candle.Object.ValueValue("pixels", 5);
				candle.Object.State = current.ToString();
				candle.UpdateImage();
			}
			else
			{
				candle.Object.ValueValue("pixels", candle.Object.Value("pixels") - 1);
			}
		}

		public static void Candle_toggle(ObjectView flag)
		{
			flag.Object.BoolValue("on/off", !flag.Object.Bool("on/off"));

			// A held flag also copies the new value onto its holder.
			if (flag.Object.Held)
			{
				flag.Object.Held_by.BoolValue("on/off", flag.Object.Bool("on/off"));
			}
		}


		public static void SlidingDoor(ObjectView objectView)
		{

			DHObject o = objectView.Object;

			if (objectView.SoundPlaying)
			{
				var sound = objectView.PlaySound();

				if (o.Moving && sound.Volume > 0f && o.Value("last_click_vel") > 0.0f && o.Vector_x == 0f)
				{
					if (o.Center.X - o.Width / 2 == o.Value("leftmost_x") ||
					    o.Center.X - o.Width / 2 == o.Value("rightmost_x"))
						objectView.RoomView.GetSound("latch tink", false).Volume = sound.Volume;
				}

				// The volume follows speed, so a speed of 1.5 gives a volume of 0.5.
				sound.Volume = Math.Abs(o.Vector_x) / 3.0f;

				if (sound.Volume < 0.05 && !o.Moving)
					sound.Stop();
			}
			else if (o.Moving && o.Center.X != o.Value("last x"))
			{
				objectView.PlaySound();
			}

			o.ValueValue("last_click_vel", Math.Abs(o.Vector_x));
			o.ValueValue("last x", o.Center.X);

			// The physics below runs only when Moving is false.
			if (o.Moving)
				return;

			// Damping is scaled to frame time in units of 0.02 s. A frame delta of 0.04 gives t =
			// 2, so the velocity is multiplied by 0.95² ≈ 0.9025.
			double t = AnimationPlayer.ComputeFrameDelta() / 0.02;	

			o.Vector_x = o.Vector_x * (float)Math.Pow(0.95, t);

			if (Math.Abs(o.Vector_x) < 0.01)
				o.Vector_x = 0;

			bool playsound = false;

			// Passing either limit snaps the door back to it and reverses its velocity at 70%. A
			// rebound slower than 3 then stops the door.
			if (o.Center.X - o.Width / 2 < o.Value("leftmost_x"))
			{
				o.Vector_x = -o.Vector_x * 0.7f;
				o.Center = new CCPoint(o.Value("leftmost_x") + o.Width / 2, o.Center.Y);
				playsound = true;
			}
			else if (o.Center.X - o.Width / 2 > o.Value("rightmost_x"))
			{
				o.Vector_x = -o.Vector_x * 0.7f;
				o.Center = new CCPoint(o.Value("rightmost_x") + o.Width / 2, o.Center.Y);
				playsound = true;
			}

			if (playsound)
			{
				objectView.RoomView.GetSound("latch tink", false);

				if (Math.Abs(o.Vector_x) < 3.0f)
					o.Vector_x = 0;
			}

			o.Center = new CCPoint(o.Center.X + o.Vector_x, o.Center.Y);

			objectView.SetLogicalPosition(o.Center);

			objectView.layoutController.SetLayerIndex((int)(o.Depth * 200.0f));
		}

	}
}
