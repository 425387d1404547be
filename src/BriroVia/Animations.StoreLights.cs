/*
 * Animation handlers that each take a view and update its transform, opacity, flags or sounds,
 * using named objects in the room or level as shared state. Cot_mobile_animal places a view on an
 * ellipse around a named object and derives its depth, scale and skew from one angle. Ps_till and
 * its init methods share a busy flag that blocks new slides until it is cleared. Flourescentswitch
 * fills two per-slot lists that Flourescent then counts down on each call, darkening an overlay as
 * its slots go out.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using System.Collections.Generic;
using System.Linq;
using App.Options;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
	partial class Animations
	{
		static public void Cot_mobile_animal(ObjectView horse)
		{
			// The angle sums a value on this shared object with a per-view offset, so every view
			// using this handler moves together while keeping its own phase.
			DHObject variables = horse.RoomView.Level.FindObjectByName(ResourceDecoder.ReadResourceString(21628));

			// The angle is in degrees. A negative sum stays negative after %, matches no quadrant
			// branch below, and leaves header_add equal to a.
			float a = (variables.Value(ResourceDecoder.ReadResourceString(10988)) + horse.Object.Value(ResourceDecoder.ReadResourceString(21652))) % 360f;

			float r = 40;
			float sin_r = 4f;

			float dx, dy;

			float cos_a = (float) Math.Cos(a / 180d * Math.PI);
			float sin_a = (float) Math.Sin(a / 180d * Math.PI);

			// These trace an ellipse 80 wide and 8 tall. For a=30: cos 0.866 and sin 0.5 give
			// dx≈34.6 and dy=2.
			dx = r * cos_a;
			dy = sin_r * sin_a;

			float scalex = sin_a / 10f + 0.7f;

			// Depth runs from 1 to 101 with sin_a, so the back half of the orbit draws behind the
			// front. For a=30, depth is 76 and the layer index is 15200, since the cast applies
			// before the multiply.
			horse.Object.Depth = sin_a * 50f + 51f;
			horse.layoutController.SetLayerIndex((int) horse.Object.Depth * 200);

			float header_add = a;
			float header_a = 10f;
			// Each quadrant of a is squeezed into 80 degrees and shifted so sin(header_add) never
			// reaches 0. At a=0 it gives 10, at a=30 about 36.7, and near 360 about 350, so ScaleX
			// flips sign without collapsing to zero width.
			float header_mult = (90 - header_a) / 90;

			if (a >= 0 && a < 90)
			{
				header_add = a * header_mult + header_a;
			}
			else if (a >= 90 && a < 180)
			{
				header_add = (a - 90) * header_mult + 90;
			}
			else if (a >= 180 && a < 270)
			{
				header_add = (a - 180) * header_mult + 180 + header_a;
			}
			else if (a >= 270 && a < 360)
			{
				header_add = (a - 270) * header_mult + 270;
			}

			horse.ScaleX = (float) Math.Sin(header_add / 180d * Math.PI) * scalex;
			horse.ScaleY = scalex;
			// This is cos(a)/3 turned into an angle. For a=30 that is 0.289, asin gives about
			// 16.8, so SkewY is -16.8.
			horse.SkewY = (float) Math.Sin((a + 90) / 180d * Math.PI) / 3f;
			horse.SkewY = -(float) (Math.Asin(horse.SkewY) * 180 / Math.PI);

			horse.SetLogicalPosition(new CCPoint(variables.Center.X + dx, variables.Center.Y + dy + 20));
		}

		static public void Toggle_mobile(ObjectView v)
		{
			DHObject cached = DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(21678));
			DHObject variables = v.Object.Room.FindObjectByName(ResourceDecoder.ReadResourceString(21628));

			// The flag and the cached object's string are flipped together, so the two always
			// match after each toggle.
			if (!variables.Bool(ResourceDecoder.ReadResourceString(12150)))
			{
				variables.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
				cached.StringValue(ResourceDecoder.ReadResourceString(14380), ResourceDecoder.ReadResourceString(21702));
			}
			else
			{
				variables.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
				cached.StringValue(ResourceDecoder.ReadResourceString(14380), ResourceDecoder.ReadResourceString(19674));
			}
			
			Roomsound(v.RoomView.FindViewForObject(cached));
		}

		static public void Ic_swirl(SceneNode view)
		{
			// Each step rotates -45 degrees over 0.20 to 0.29 seconds, repeated 10000 times.
			CCRepeat r = new CCRepeat(new CCRotateBy(0.2f + PlatformHelper.NextRandom()%10/100f, -45), 10000);
			view.RunAction(r);
		}

		static public void Ic_straw(ObjectView straw)
		{
			if (!straw.Object.Held) return;

			ObjectView target_swipe = (ObjectView) straw.GetParentNode();

			DHObject target;
			
			// The handler acts only when the held straw sits directly on the object with this
			// name.
			if (!target_swipe.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(21728))) return;
			
			straw.Object.StartMoving();

			target = target_swipe.Object;

			// Values 1 to 3 each pick a state, while 0 leaves the current one.
			int s = PlatformHelper.NextRandom()%4;

			if (s == 1)
			{
				straw.Object.State = ResourceDecoder.ReadResourceString(17062);
			}
			else if (s == 2)
			{
				straw.Object.State = ResourceDecoder.ReadResourceString(17050);
			}
			else if (s == 3)
			{
				straw.Object.State = ResourceDecoder.ReadResourceString(17036);
			}

			Ic_init_straws((ObjectView) straw.GetParentNode());

			Collections2.ObjectList target_items = target.GetObjectsOn(ResourceDecoder.ReadResourceString(19304)) as Collections2.ObjectList;

			if (target_items.Count < 2) return;

			ObjectView below = null;

			// Starting at index 1, this keeps the last item before the straw in the list. That
			// item gets touch back, and the first entry is never chosen.
			for (int i=1; i<target_items.Count; i++)
			{
				DHObject item = target_items[i] as DHObject;

				if (item == straw.Object)
				{
					break;
				}

				below = target_swipe.FindObjectView(item);
			}

			if (below != null)
			{
				below.SetTouchEnabled(true);
			}

			// Every element shares the same name, so the stable orderby keeps the order in which
			// FindObjectsByName returned them.
			List<DHObject> straws = (from el in straw.RoomView.Level.FindObjectsByName(straw.Object.Name)
									 orderby el.Name
									 select el).ToList();
			
			// Only the first seven survive. Those with a view fade over 0.5 s before removal, and
			// the rest are destroyed at once.
			while (straws.Count > 7)
			{
				DestroyObjectAnimation action = new DestroyObjectAnimation();

				DHObject fitem = straws[0];

				action.view = straw.RoomView.FindViewForObject(fitem);

				if (action.view != null)
				{
					SceneNode.RunAnimationWithCallback(0.5, new Action(action.DestroyAfterFade), new Action<bool>(action.DestroyView));
				}
				else
				{
					fitem.Destroy();
				}

				straws.RemoveAt(0);
			}
		}
		
		static public void Ps_init_till_reverse(ObjectView till)
		{
			Ps_init_till(till);
			// The busy flag is cleared first so Reverse starts from a state that Ps_till will
			// accept.
			Reverse(till);
		}
		
		static public void Ps_init_till(ObjectView till)
		{
			till.Object.BoolValue(ResourceDecoder.ReadResourceString(5942), false);
		}
		
		static public void Ps_till(ObjectView till)
		{
			var me = new CenterObject();

			me.targetView = till;

			string name = me.targetView.Object.String(ResourceDecoder.ReadResourceString(21756));

			if (name == null)
			{
				name = ResourceDecoder.ReadResourceString(21768);
			}

			me.view = me.targetView.RoomView.FindViewByName(name);

			if (me.view == null) return;

			// While the busy flag is set, further calls are ignored. It is set before any
			// animation starts.
			if (me.targetView.Object.Bool(ResourceDecoder.ReadResourceString(5942))) return;

			bool reverse = !me.targetView.Object.Bool(ResourceDecoder.ReadResourceString(21464));

			me.targetView.Object.BoolValue(ResourceDecoder.ReadResourceString(21464), reverse);
			me.targetView.Object.BoolValue(ResourceDecoder.ReadResourceString(5942), true);

			// Both branches move the view by the stored offset, then animate it back. The reverse
			// slide takes 1 s and the other 0.6 s, each with its own sound and completion
			// callback.
			if (reverse)
			{
				me.view.Object.Center = new CCPoint(me.view.Object.Center.X + me.targetView.Object.Value(ResourceDecoder.ReadResourceString(21794)), me.view.Object.Center.Y + me.targetView.Object.Value(ResourceDecoder.ReadResourceString(21808)));

				me.targetView.RoomView.GetSound(ResourceDecoder.ReadResourceString(21822), false);

				SceneNode.RunAnimationCore(1d, 0d, Easing.EaseType.SineInOut, new Action(me.CenterView), new Action<bool>(me.HideFlag));
			}
			else
			{
				me.view.Object.Center = new CCPoint(me.view.Object.Center.X - me.targetView.Object.Value(ResourceDecoder.ReadResourceString(21794)), me.view.Object.Center.Y - me.targetView.Object.Value(ResourceDecoder.ReadResourceString(21808)));

				me.targetView.RoomView.GetSound(ResourceDecoder.ReadResourceString(21844), false);

				SceneNode.RunAnimationCore(0.6, 0d, Easing.EaseType.SineInOut, new Action(me.CenterViewNow), new Action<bool>(me.ClearFlag));
			}
		}

		static public void Storesdaynight(ObjectView darkness)
		{
			ObjectView darknessview = darkness.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(19492));

			// The stored master volume is stepped by 0.01 per call, toward 0 in debug mode and
			// toward 1 otherwise, clamped, and written back.
			float opacity = DeviceReport.GetMasterVolume();

			if (DeviceReport.GetIsDebugMode())
			{
				opacity -= 0.01f;
				if (opacity < 0) opacity = 0;
			}
			else
			{
				opacity += 0.01f;
				if (opacity > 1) opacity = 1;
			}

			DeviceReport.SetMasterVolume(opacity);

			if (darknessview.Object.Bool(ResourceDecoder.ReadResourceString(12150)) == false)
			{
				// This maps 0..1 onto 0.75..1. For example, 0.4 gives 0.85. The flag is read from
				// the named view, but the opacity is set on the argument.
				darkness.SetOpacityValue(1 - (1 - opacity) / 4);
			}
			else
			{
				darkness.SetOpacityValue(0);
			}
		}

		static public void Flourescentswitch(ObjectView objectView)
		{
			ObjectView broken = objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(19492));

			broken.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), !broken.Object.Bool(ResourceDecoder.ReadResourceString(12150)));

			// Only switching on seeds the lists. Switching off leaves them for Flourescent to
			// ignore.
			if (!broken.Object.Bool(ResourceDecoder.ReadResourceString(12150))) return;

			Collections2.ObjectList sflicker = new Collections2.ObjectList(1);
			Collections2.ObjectList flicker = new Collections2.ObjectList(1);

			broken.Object.ObjectValue(ResourceDecoder.ReadResourceString(21868), flicker);
			broken.Object.ObjectValue(ResourceDecoder.ReadResourceString(21894), sflicker);

			// Six slots each start at stage 3 with a random countdown from 0 to 44.
			for (int i = 0; i < 6; i++)
			{
				sflicker.Add(BoxingTypes.ValueBoxer.Box(PlatformHelper.NextRandom()%45));
				flicker.Add(BoxingTypes.ValueBoxer.Box(3L));
			}
		}

		static public void Flourescent(ObjectView objectView)
		{
			float opacity;
			ObjectView v;
			
			Collections2.ObjectList olist, introlist;
			int c;

			int n, p;

			DeviceReport.GetInstance();

			opacity = DeviceReport.GetMasterVolume();

			if (DeviceReport.GetIsDebugMode())
			{
				opacity -= 0.01f;
				if (opacity < 0) opacity = 0;
			}
			else
			{
				opacity += 0.01f;
				if (opacity > 1) opacity = 1;
			}

			DeviceReport.SetMasterVolume(opacity);

			v = objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12508));

			if (v == null) return;

			// On the first call the overlay's scale is still 1, so it is scaled up and positioned
			// once.
			if (v.GetScaleXValue() == 1f)
			{
				v.ApplyUniformScale(4f);
				v.SetLogicalPosition(new CCPoint(1024, 384));
			}

			if (objectView.Object.Bool(ResourceDecoder.ReadResourceString(12150)) == false)
			{
				v.SetOpacityValue(1 - (1 - opacity) / 4);
				return;
			}

			c = 0;

			introlist = objectView.Object.ObjectValue(ResourceDecoder.ReadResourceString(21894)) as Collections2.ObjectList;
			olist = objectView.Object.ObjectValue(ResourceDecoder.ReadResourceString(21868)) as Collections2.ObjectList;

			if (introlist == null)
			{
				v.SetOpacityValue(0);
				return;
			}

			// Stage 0 adds 2 and stage 2 adds 1, so stages 3 and 1 count as lit, 2 as half dark
			// and 0 as dark. These counts use the stage from before this call's decrement.
			for (int i = 0; i < introlist.Count; i++)
			{
				n = olist[i].IntValue();

				if (n == 0)
				{
					c += 2;
				}

				if (n == 2)
				{
					c++;
				}

				if (n <= 0)
				{
					continue;
				}

				p = introlist[i].IntValue();
				p--;

				// When a countdown runs out, the stage drops. Reaching 2 plays a sound and waits 5
				// to 14 calls, reaching 1 waits 25 to 69, and reaching 0 plays a sound.
				if (p < 0)
				{
					n--;

					if (n == 2)
					{
						p = 5 + PlatformHelper.NextRandom()%10;
						v.PlaySound();
					}
					else if (n == 1)
					{
						p = PlatformHelper.NextRandom()%45 + 25;
					}
					else if (n == 0)
					{
						v.PlaySound();
					}

					olist[i] = BoxingTypes.ValueBoxer.Box(n);
				}

				introlist[i] = BoxingTypes.ValueBoxer.Box(p);
			}

			// With six slots at stages [0,0,2,3,3,3], c=5 and opacity is 1-5/12≈0.58. All dark
			// gives c=12 and opacity 0.
			v.SetOpacityValue(1f - c / (introlist.Count * 2f));

			// Once fully dark, the lists are dropped, so later calls take the null branch and keep
			// opacity at 0.
			if (v.GetOpacityValue() == 0f)
			{
				objectView.Object.ObjectValue(ResourceDecoder.ReadResourceString(21894), null);
				objectView.Object.ObjectValue(ResourceDecoder.ReadResourceString(21868), null);
			}
		}
	}
}
