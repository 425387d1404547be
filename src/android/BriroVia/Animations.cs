/*
 * Static callbacks that each take one ObjectView and adjust its visibility, opacity, scale,
 * position or state from the object model and the wall clock. Several of them change opacity or
 * state by a step on every call, so blinking, fading and cycling appear only when they are called
 * repeatedly. The pizza-screen helpers share the cached "pizzascreen" and "hand" objects from
 * DeviceReport, and they react to whatever object sits on the "pizza" or "hand" slot. Others build
 * views: they fill a stack from a template, spawn a held copy, or start a burger moving.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Scene;
using Drawing;
using Assets;
using Engine;
using App.Options;
using TimeStamps;
using Collections2;
using Resources;
using static ExtensionMethods.MyExtensions;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Peel_add_raw_pizza(ObjectView v)
		{
			// Each guard returns early, so nothing is spawned while this object moves, its hand is
			// occupied or the pizza screen already shows a pizza.
			if(v.Object.Moving)
				return;
			if(v.Object.GetObjectOn("hand") != null)
				return;
			if(v.Object.Room.FindObjectByName("pizzascreen").GetObjectOn("pizza") != null)
				return;
			List<string> slices = new List<string>() {"pizza_raw_1","pizza_raw_2","pizza_raw_3"};
			bool can_add = false;
			// can_add becomes true if any of the three slices has something on "box" whose
			// "in_box" value is zero. The loop does not stop at the first match.
			foreach (string slice in slices){
				DHObject slicedo = v.Object.Room.FindObjectByName(slice).GetObjectOn("box");
				if(slicedo == null)
					continue;
				if(slicedo.Value("in_box") != 0f)
					continue;
				can_add = true;
			}
			if(!can_add)
				return;
			foreach (DHObject other in v.RoomView.Level.FindObjectsByName(ResourceDecoder.ReadResourceString(26870)))
			{
				if(other.Moving)
					return;
			}
			AnimationState peeled_v = new AnimationState();
			// The copy is held in "hand" at zero opacity and shifted 10 units left and down, then
			// handed to a two-second animation.
			DHObject peeled = v.Object.GetObjectOn("box").Copy();
			peeled.BoolValue(ResourceDecoder.ReadResourceString(26924), false);
			peeled_v.View = new ObjectView(peeled);
			v.RoomView.AddView(peeled_v.View);
			v.Hold(peeled_v.View,"hand");
			peeled_v.View.SetOpacityValue(0f);
			peeled_v.View.SetLogicalPosition(new CCPoint(peeled_v.View.GetLogicalPosition().X -10f,peeled_v.View.GetLogicalPosition().Y - 10f));
			SceneNode.RunAnimation(2d, new Action(peeled_v.Nudge));
		}

		public static void Pizzascreen_pizza_flame(ObjectView flame)
		{
			DHObject action = DeviceReport.GetCachedObject("pizzascreen").GetObjectOn("pizza");
			if(action == null || !action.State.IsEqualToString("active"))
			{
				flame.SetHidden(true);
				return;
			}
			flame.SetHidden(false);
			// Milliseconds divided by 100, mod 10, give the tenth of the current second. From 0.4
			// s onward the flame fades by 0.1 per call, then snaps back to full opacity at the
			// next second.
			if(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d * 10d % 10d > 4d )
				flame.SetOpacityValue(flame.GetOpacityValue() - 0.1f);
			else
				flame.SetOpacityValue(1f);
		}

		public static void Pizzascreen_pizza_tick(ObjectView tick)
		{
			DHObject action = DeviceReport.GetCachedObject("pizzascreen").GetObjectOn("pizza");
			if(action == null || !action.State.IsEqualToString(""))
			{
				tick.SetHidden(true);
				return;
			}
			tick.SetHidden(false);
			// This is a two-second cycle. For example, 1.0 s into it gives 5, which is above 3, so
			// the tick dims to 0.6 for 70% of each cycle.
			if(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d * 5d % 10d > 3d )
				tick.SetOpacityValue(0.6f);
			else
				tick.SetOpacityValue(1f);
		}

		public static void Pizzascreen_pizza_chevron(ObjectView arrow)
		{
			DHObject action = DeviceReport.GetCachedObject("hand").GetObjectOn("hand");
			if(action == null || !action.State.IsEqualToString("active"))
			{
				arrow.SetHidden(true);
				return;
			}
			arrow.SetHidden(false);
			// This is a 1.8-second cycle of values 0 to 9. For example, t = 7 falls in step3, t =
			// 4 in step2 and t = 1 in step1.
			double t = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d * 5d % 9d;
			if(t > 2d && t < 6d)
				arrow.Object.State = "step2";
			else if(t >= 6d )
				arrow.Object.State = "step3";
			else
				arrow.Object.State = "step1";
			arrow.UpdateImage();
		}

		public static void MPC_pizzascreen_pizza(ObjectView iconholder)
		{
			Pizzascreen_pizza(iconholder);
		}
		public static void Pizzascreen_pizza(ObjectView iconholder)
		{
			// With no pizza on the screen, the holder is shown only while the hand is active, with
			// its first subview centered.
			DHObject action = DeviceReport.GetCachedObject("pizzascreen").GetObjectOn("pizza");
			if(action == null)
			{
				action = DeviceReport.GetCachedObject("hand").GetObjectOn("hand");
				if(action == null || !action.State.IsEqualToString("active"))
				{
					iconholder.SetHidden(true);
					return;
				}
				iconholder.SetTouchSwallowed(false);
				iconholder.SetHidden(false);
				(iconholder.GetSubviewList()[0] as ObjectView).SetLogicalPosition(new CCPoint(iconholder.Object.Width /2f,iconholder.Object.Height / 2f));
				return;
			}
			iconholder.SetHidden(false);
			// The sprite node is created once and then reused on later calls.
			if(iconholder.layoutController.GetLinkedNode() == null)
			{
				TextureSprite texture = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(26938));
				SpriteNode node = new SpriteNode();
				node.SetFrame(CGRect.Make(0f,0f,texture.GetContentSize().Width,texture.GetContentSize().Height));
				node.SetContent(texture.GetSprite());
				iconholder.layoutController.SetLinkedNode(node);
			}
			// "t_z" is read as a per-mille progress value. At p = 1 the icon sits centered. At p =
			// 0.5 the first subview drops by half the height and the holder rises by half the
			// height.
			float p = action.Value("t_z") / 1000f;
			(iconholder.GetSubviewList()[0] as ObjectView).SetLogicalPosition(new CCPoint(iconholder.Object.Width /2f,iconholder.Object.Height / 2f - (1f - p) * iconholder.Object.Height));
			iconholder.SetLogicalPosition(new CCPoint(iconholder.GetLogicalPosition().X, iconholder.Object.Center.Y + (1f -p)* iconholder.Object.Height));
		}

		public static void Pizzascreen_pizza_raw(ObjectView pizzaicon)
		{
			if(DeviceReport.GetCachedObject("pizzascreen").GetObjectOn("pizza") == null)
			{
				// Opacity drifts 0.01 per call and stops once it is at or below 0.3, or at or
				// above 0.8.
				if(pizzaicon.GetOpacityValue() <= 0.3 )
					return;
				pizzaicon.SetOpacityValue(pizzaicon.GetOpacityValue() - 0.01f);
			}
			else{
				if(pizzaicon.GetOpacityValue() >= 0.8)
					return;
				pizzaicon.SetOpacityValue(pizzaicon.GetOpacityValue() + 0.01f);
			}
		}

		public static void MPC_rolling_hotdog(ObjectView hotdog)
		{
			Rolling_hotdog(hotdog);
		}
		public static void Rolling_hotdog(ObjectView hotdog)
		{
			hotdog.Object.BoolValue(ResourceDecoder.ReadResourceString(18480), true);
			// The cast covers the whole sum before mod 10. For example, at 700 ms with Depth 2:
			// 3.5 + 2 = 5.5, which gives 5 and flips both axes.
			int counter = (int)(DateTime.UtcNow.Millisecond / 200d + hotdog.Object.Depth)% 10;
			if(counter < 3)
			{
				hotdog.ApplyUniformScale(1f);
			}else{
			if(counter < 6)
			{
				((CCNode)hotdog).ScaleX = -1f;
				((CCNode)hotdog).ScaleY = -1f;
			}else{
			if(counter < 8)
			{
				((CCNode)hotdog).ScaleX = -1f;
				((CCNode)hotdog).ScaleY = 1f;
			}else{
			((CCNode)hotdog).ScaleX = 1f;
			((CCNode)hotdog).ScaleY = -1f;
			}
			}
			}
		}

		public static void Init_stack(ObjectView view)
		{
			ObjectActions actions = ObjectActions.GetInstance();
			// Nothing is rebuilt while object actions are active.
			if(actions != null && actions.IsActive())
				return;
			string state = view.Object.String(ResourceDecoder.ReadResourceString(26980));
			ObjectList objs = view.Object.GetObjectsOn(state) as ObjectList;
			// The first object on the slot is a hidden, untouchable template that the stack
			// copies.
			DHObject stack = objs[0] as DHObject;
			ObjectView sview = view.FindObjectView(stack);
			sview.SetHidden(true);
			sview.SetTouchEnabled(false);
			int t = (int)view.Object.Value("stack_rules");
			if(t == 0)
				t = 10;
			// i counts independently of the list. With 3 objects and t = 10, copies are added for
			// i = 3 to 10, which makes eight copies.
			int i = objs.Count;
			while (i <= t)
			{
				ObjectView newview = new ObjectView(stack.Copy());
				view.Hold(newview,state);
				i++;
			}
		}

		public static void Hotdog(ObjectView hotdog)
		{
			foreach (ObjectView k in hotdog.GetSubviewList())
			{
				if(!k.IsHidden())
				{
					k.SetLogicalPosition(new CCPoint(hotdog.Object.Width/2f,hotdog.Object.Height / 2f));
					k.Object.State = hotdog.Object.State;
					k.UpdateImage();
				}
				// Only the subview at sibling index 0 gets the sauce handling. Once shown, it is
				// moved to index 1.
				if(k.GetSiblingIndex() != 0)
					continue;
				if(k.Object.Name.IsEqualToString("hotdog_meat_sausage_0"))
				{
					int mustard = (int)hotdog.Object.Value("hotdog_mustard_progress");
					if(mustard <= 0)
					{
						k.SetHidden(true);
						continue;
					}
					k.SetHidden(false);
					// The layer index grows with progress, so a progress of 3 gives layer 300.
					k.layoutController.SetLayerIndex(mustard * 100);
					k.SetSiblingIndex(1);
					continue;
				}
				if(!k.Object.Name.IsEqualToString("hotdog_meat_sausage_1"))
					continue;
				int ketchup = (int)hotdog.Object.Value("hotdog_ketchup_progress");
				if(ketchup <= 0){
					k.SetHidden(true);
					continue;
				}
				k.SetHidden(false);
				k.layoutController.SetLayerIndex(ketchup * 100);
				k.SetSiblingIndex(1);
			}
		}

		public static void Take_burger(ObjectView burger)
		{
			if (!burger.Object.Held)
				return;
			// Only a burger held by "kitchen_holder" is taken.
			if(!burger.Object.Held_by.Name.IsEqualToString("kitchen_holder"))
				return;
			burger.Object.State = "";
			burger.Object.StartMoving();
			burger.Object.ObjectValue("timestamp",new TimeStamp(DateTime.UtcNow));
			// The burger is timestamped first, so it is counted when the limit of 20 is applied.
			RemoveOldestObjectsMax(burger, 20);
			Burgerchute(burger);
		}
	}
}
