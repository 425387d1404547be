/*
 * Per-call animation handlers for a room's weather and cooking objects, each taking the ObjectView
 * it drives. Rain fades the shower, its particle emitters and a tinted node toward targets chosen
 * from DeviceReport flags. It switches the layer's plot and stores the prior one, and once the
 * shower is fully opaque in fullscreen it may flash and raises wetness values on other objects.
 * Cook_pizza advances progress and clears the state, which Pizza reads to set overlay opacity.
 * Pizzafire counts damage down before picking a new frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using BriroVia;
using Utilities;
using Shapes;
using App.Options;
using Resources;
using Scene;
using HomeLayout.Scenes;
using Easing;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Rain(ObjectView shower)
		{
			var sequence = new LabelColorSequence();
			sequence.View = shower;

			// Returns before any fading when the shower has no room view or its parent yields
			// null.
			var layer = (RoomLayer)shower.RoomView?.GetParentNode();

			if (layer == null)
			{
				return;
			}

			var plot = layer.PlotKey();

			sequence.Node = (PolygonNode)shower.GetSubviewList()[0];

			if (!DeviceReport.GetIsFullscreen())
			{
				if (!DeviceReport.GetIsOnline())
				{
					((ParticleEmitter)shower.Object.TempObject(ResourceDecoder.ReadResourceString(12600))).Stop();

					if (shower.GetOpacityValue() > 0f)
					{
						// Fades out five times slower than the 0.01 fade-in steps below.
						shower.SetOpacityValue(shower.GetOpacityValue() - 0.002f);
					}
				}

				var emitter = (ParticleEmitter)shower.Object.TempObject(ResourceDecoder.ReadResourceString(26484));

				if (emitter != null)
				{
					emitter.Stop();
				}

				// Undoes the fullscreen branch's plot switch by loading the plot saved on the
				// shower object.
				if (ExtensionMethods.MyExtensions.IsEqualToString(layer.PlotKey(), ResourceDecoder.ReadResourceString(26542)))
				{
					layer.LoadPlot(shower.Object.String(ResourceDecoder.ReadResourceString(26562)), true);
				}
			}

			// Online wins over fullscreen: when both flags are set, only this branch runs.
			if (DeviceReport.GetIsOnline())
			{
				if (sequence.Node.GetOpacityValue() < 0.6f)
				{
					sequence.Node.SetOpacityValue(sequence.Node.GetOpacityValue() + 0.01f);
				}

				if (shower.GetOpacityValue() > 0.5)
				{
					((ParticleEmitter)shower.Object.TempObject(ResourceDecoder.ReadResourceString(12600))).Start();
				}

				if (shower.GetOpacityValue() < 1f)
				{
					shower.SetOpacityValue(shower.GetOpacityValue() + 0.01f);
				}
			}
			else if (DeviceReport.GetIsFullscreen())
			{
				if (sequence.Node.GetOpacityValue() > 0.4)
				{
					sequence.Node.SetOpacityValue(sequence.Node.GetOpacityValue() - 0.01f);
				}

				((ParticleEmitter)shower.Object.TempObject(ResourceDecoder.ReadResourceString(12600))).Stop();

				// Saves the current plot only on the first switch, so later calls don't overwrite
				// it with the replacement.
				if (!ExtensionMethods.MyExtensions.IsEqualToString(layer.PlotKey(), ResourceDecoder.ReadResourceString(26542)))
				{
					shower.Object.StringValue(ResourceDecoder.ReadResourceString(26562), plot);
					layer.LoadPlot(ResourceDecoder.ReadResourceString(26542), true);
				}

				if (shower.GetOpacityValue() > 0.5)
				{
					var emitter = (ParticleEmitter)shower.Object.TempObject(ResourceDecoder.ReadResourceString(26484));

					if (emitter != null)
					{
						emitter.Start();
					}
				}

				if (shower.GetOpacityValue() < 1f)
				{
					shower.SetOpacityValue(shower.GetOpacityValue() + 0.01f);
				}
			}

			// Only past this point when fullscreen and the shower has reached full opacity.
			if (!DeviceReport.GetIsFullscreen() || shower.GetOpacityValue() < 1f)
			{
				return;
			}

			// Only a remainder of 999 passes, so about one call in a thousand if the random values
			// are non-negative and evenly spread.
			if (PlatformHelper.NextRandom() % 1000 > 998)
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(26572));

				// Sets the node grey at 0.2 opacity, then runs a short animation that the
				// sequence's ApplyDimScale and OnFinish drive.
				sequence.Node.SetFillColor(new CCColor4F(0.66f, 0.66f, 0.66f, 1f));
				sequence.Node.SetOpacityValue(0.2f);

				SceneNode.RunAnimationCore(0.1, 0.1, default(EaseType), sequence.ApplyDimScale, sequence.OnFinish);
			}

			// Walks every other view in the room and each of its descendant ObjectViews, skipping
			// the shower itself.
			foreach (var item in shower.RoomView.GetSubviewList())
			{
				if (shower == item)
				{
					continue;
				}

				foreach (var n in item.CollectDescendants())
				{
					if (!(n is ObjectView p))
					{
						continue;
					}

					if (p.Object.IsType(ResourceDecoder.ReadResourceString(5042)))
					{
						bool isHeld;

						// The object counts as covered, via isHeld, when whatever sits on it
						// through the 11360 link, or else the 11380 link, is of type 26594.
						var top = p.Object.GetObjectOn(ResourceDecoder.ReadResourceString(11360));

						if (top != null && top.IsType(ResourceDecoder.ReadResourceString(26594)))
						{
							isHeld = true;
						}
						else
						{
							var below = p.Object.GetObjectOn(ResourceDecoder.ReadResourceString(11380));

							isHeld = below != null && below.IsType(ResourceDecoder.ReadResourceString(26594));
						}

						// When held by an object of the same type, the holder's coverage replaces
						// the object's own.
						if (p.Object.Held && p.Object.Held_by.IsType(ResourceDecoder.ReadResourceString(5042)))
						{
							isHeld = p.Object.Held_by.GetObjectOn(ResourceDecoder.ReadResourceString(11360))?.IsType(ResourceDecoder.ReadResourceString(26594)) == true
								|| p.Object.Held_by.GetObjectOn(ResourceDecoder.ReadResourceString(11380))?.IsType(ResourceDecoder.ReadResourceString(26594)) == true;
						}

						if (!isHeld)
						{
							if (!p.Object.Held
								|| p.Object.Held_by.String(ResourceDecoder.ReadResourceString(10790)) == null
								|| p.Object.Held_by.Bool(ResourceDecoder.ReadResourceString(26614)))
							{
								// Uncovered objects get wetter by 0.1 per call while below 50, so
								// 49.95 becomes 50.05 and then stops; type 5718 jumps straight to
								// 100.
								var num = p.Object.Value("wetT");

								if (p.Object.IsType(ResourceDecoder.ReadResourceString(5718)))
								{
									p.Object.ValueValue("wetT", 100);
								}
								else if (num < 50f)
								{
									p.Object.ValueValue("wetT", num + 0.1);
								}
							}
						}
					}
					else if (p.Object.IsType(ResourceDecoder.ReadResourceString(26594)))
					{
						// Objects of type 26594 are pinned at 15 each call.
						p.Object.ValueValue("wetT", 15);
					}

					if (ExtensionMethods.MyExtensions.IsEqualToString(p.Object.Name, ResourceDecoder.ReadResourceString(12716)))
					{
						p.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
						p.Object.GetObjectOn(ResourceDecoder.ReadResourceString(12176)).BoolValue(ResourceDecoder.ReadResourceString(12150), false);
					}
				}
			}
		}

		public static void Snow(ObjectView snow)
		{
			snow.SetOpacityValue(Math.Min(DeviceReport.GetBrightness(), 1f));
		}

		private static void RemoveOldestObjectsMax(ObjectView thing, int max)
		{
			// Gathers every level object sharing this name, ordered by the ReadEighthState key.
			List<DHObject> list = thing.RoomView.Level.FindObjectsByName(thing.Object.Name)
				.OrderBy<DHObject, object>(SortKeyCache.Default.ReadEighthState)
				.ToList<DHObject>();

			// Removes from the front until at most max remain: with 7 objects and max 5, the first
			// two go.
			while (list.Count > max)
			{
				var sequence = new DestroySequence();

				DHObject dhobject = list[0];

				sequence.View = thing.RoomView.FindViewForObject(dhobject);

				if (sequence.View == null)
				{
					// With no view there is nothing to animate, so the object is destroyed at
					// once.
					dhobject.Destroy();
				}
				else
				{
					SceneNode.RunAnimationWithCallback(0.5, sequence.Tick, sequence.OnDone);
				}

				list.RemoveAt(0);
			}
		}

		public static void MPC_pizza(ObjectView pizza)
		{
			Pizza(pizza);
		}

		public static void Pizza(ObjectView pizza)
		{
			// Progress is truncated to an int before scaling.
			var val = (int)(pizza.Object.Value("progress"));
			CocosSharp.CCSprite cCSprite = pizza.Overlaysprite;

			// The last subview that is not an ObjectView replaces the default overlay sprite.
			for (int i = 0; i < pizza.GetSubviewList().Count; i++)
			{
				if (!(pizza.GetSubviewList()[i] is ObjectView))
				{
					cCSprite = pizza.GetSubviewList()[i];
				}
			}

			if (cCSprite == null || cCSprite is ObjectView)
			{
				return;
			}

			if (ExtensionMethods.MyExtensions.IsEqualToString(pizza.Object.State, ResourceDecoder.ReadResourceString(26650)))
			{
				((CocosSharp.CCNode)cCSprite).Opacity = (byte)((float)val / 1000f * 255f);
				return;
			}

			((CocosSharp.CCNode)cCSprite).Opacity = (byte)0;
		}

		public static void Cook_pizza(ObjectView oven)
		{
			if (oven.GetSubviewList().Count == 0)
			{
				return;
			}

			var p = oven.GetSubviewList()[0] as ObjectView;

			p.SetTouchEnabled(true);

			if (!ExtensionMethods.MyExtensions.IsEqualToString(p.Object.State, ResourceDecoder.ReadResourceString(26650)))
			{
				return;
			}

			// At 2 per call, progress from 0 first exceeds 1000 on the 501st call, reaching 1002.
			p.Object.ValueValue("progress", p.Object.Value("progress") + 2.0f);

			if (!(p.Object.Value("progress") > 1000f))
			{
				return;
			}

			// Clearing the state stops both further cooking here and the overlay in Pizza, which
			// drops to opacity 0.
			p.Object.State = "";
			p.UpdateImage();

			p.RoomView.GetSound("audio_oven", false);
		}

		public static void MPC_pizzafire(ObjectView fire)
		{
			Pizzafire(fire);
		}

		public static void Pizzafire(ObjectView fire)
		{
			// Counts damage down by 1 per call; starting from 5, the frame changes on every sixth
			// call.
			if (!(fire.Object.Value("damage") < 1f))
			{
				fire.Object.ValueValue("damage", fire.Object.Value("damage") - 1f);
				return;
			}

			var current = (int)fire.Object.Value("currentState");

			int a;
			a = PlatformHelper.NextRandom() % 4;

			// Redraws until the new frame differs from the current one, so the same image never
			// repeats twice in a row.
			while (a == current)
			{
				a = PlatformHelper.NextRandom() % 4;
			}

			fire.Object.ValueValue("currentState", a);

			fire.Object.ValueValue("damage", 5.0);

			// The state string is the chosen frame number, which UpdateImage then shows.
			fire.Object.State = a.ToString();

			fire.UpdateImage();
		}
	}
}
