/*
 * Callbacks that find other views in the current room by name and change them: turning a pair of
 * particle emitters on or off, soaking movable items under an active shower, setting an aquarium's
 * traction and creating a steam emitter. They share state only through object values such as "on",
 * "value" and "traction".
 */
using System;
using CocosSharp;
using Box2D.Common;
using ExtensionMethods;
using Effects;
using App.Options;

namespace BriroVia
{
	partial class Animations
	{
		public static void Shower(ObjectView view)
		{
			ParticleEmitter toiletEmitter = null;
			ParticleEmitter drainEmitter = null;
			ObjectView toilet = view.RoomView.FindViewByName("Toilet");
			ObjectView draindrop = view.RoomView.FindViewByName("Draindrop");
			if (toilet == null) return;
			// If several ParticleEmitter subviews exist, the last one found is kept.
			foreach (var item in toilet.GetSubviewList())
			{
				if (item is ParticleEmitter emitter)
				{
					toiletEmitter = emitter;
				}
			}
			foreach (var item in draindrop.GetSubviewList())
			{
				if (item is ParticleEmitter emitter)
				{
					drainEmitter = emitter;
				}
			}

			// The toilet emitter's stopped state picks the branch, and both emitters and the "on"
			// flag then switch together; the fill color changes only when starting.
			if (toiletEmitter.Stopped())
			{
				toilet.Object.BoolValue("on", true);
				toiletEmitter.Start();
				drainEmitter.Start();
				view.RoomView.SetFillColor(new CCColor4B(51, 102, 102, 255));
			}
			else
			{
				toiletEmitter.Stop();
				drainEmitter.Stop();
				toilet.Object.BoolValue("on", false);
			}

		}
		public static void Wet(ObjectView shower)
		{
			if (!shower.Object.Bool("on")) return;
			foreach (var item in shower.RoomView.GetSubviewList())
			{
				ObjectView view = item as ObjectView;
				ObjectView icon = shower;
			
				// A view is soaked only if its Depth is below the shower's, it is movable and its
				// display rect overlaps the shower's.
				if (view.Object.Depth >= shower.Object.Depth) continue;
				if (shower == item) continue;
				if (!view.Object.Movable) continue;
				if (CGRect.IntersectsRect(view.GetDisplayRect(), icon.GetDisplayRect()))
				{
					// Every ObjectView descendant gets "value" 100, and Dog descendants are also
					// passed to Bother_dog.
					foreach (var child in view.CollectDescendants())
					{
						ObjectView childView = child as ObjectView;
						if (childView == null) continue;
						childView.Object.ValueValue("value", 100);
						if (childView.Object.Name.IsEqualToString( "blanket1" ))
						{
							childView.Object.BoolValue("on", false);
							childView.Object.GetObjectOn("bone").BoolValue("on", false);
						}
						if (!childView.Object.IsType("Dog")) continue;
						
						Bother_dog(childView);
					}
				}
			}

		}

		public static void Scare_fish(ObjectView objectView)
		{
			ObjectView aquarium = objectView.RoomView.FindViewByName("aquarium");
			// Setting traction only while it is 0 means repeated calls leave a running value
			// alone.
			if (aquarium.Object.Value("traction") == 0)
			{
				aquarium.Object.ValueValue("traction", 400);
			}
		}
		public static void Steam_init(ObjectView view)
		{
			ParticleEmitter steamEmitter = new ParticleEmitter(CGRect.Make(-1024, -768, 2048, 1768));
			view.AddSubview(steamEmitter);
			// A result of 1 or less gives 15 particles instead of 25.
			if (DeviceReport.ReturnOne() <= 1)
			{
				steamEmitter.StartAtParticle(new CCPoint(1024, 768), typeof(ExpandingRing), 15, 0.01f);
			}
			else
			{
				steamEmitter.StartAtParticle(new CCPoint(1024, 768), typeof(ExpandingRing), 25, 0.01f);
			}
			DHObject bath = view.RoomView.Level.FindObjectByName("Bath");
			if (bath == null) return;
			// The emitter is added in every case but starts only if Bath is on.
			if (bath.Bool("on"))
			{
				steamEmitter.Start();
			}
		}
	}
}
