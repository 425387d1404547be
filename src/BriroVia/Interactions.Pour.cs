/*
 * Handles pouring between scene objects. Each public method takes the poured item and its target
 * as ObjectViews. It checks speed, holder, relative position and string states, and returns false
 * to refuse. On success it changes states, flags, sounds and images, and starts a short animation
 * through a small context object. Pour_into_cup and Pour_into_cup_stop form a pair: the first call
 * stores the cup on the bottle under a temp key, and the stop call reads that key back to end the
 * cup's sound. Pour_dogfood_to_bowl and Pour_can both set state that Pour later reads.
 */
using System;
using App.Options;
using DictionaryTypes;
using Easing;
using ExtensionMethods;
using Resources;
using Scene;

namespace BriroVia {
    partial class Interactions {
        public static bool Pour_into_cup(ObjectView bottle, ObjectView cup) {
            var context = new PourContext {
				view = bottle,
			};
			// A cup whose value under this key is above 98 is treated as full: 99 refuses, while
			// 98 still pours.
			if (cup.Object.Value(ResourceDecoder.ReadResourceString(13790)) > 98f) {
				return false;
			}
			if (context.view.Object.Held) {
				if (!context.view.Object.Held_by.IsType(ResourceDecoder.ReadResourceString(5042))) {
					return false;
				}
			}
			// Converts a point half the bottle's width across and 5 up, in the cup's space, into
			// the bottle's space. A free-standing bottle is refused when that point's X is
			// negative.
			context.offset = cup.ConvertPointTo(new CocosSharp.CCPoint(context.view.Object.Width / 2f, 5f), context.view);
			if (!context.view.Object.Held && context.offset.X < 0f) {
				return false;
			}
			// The flag makes the shake, the sound start and the cup store happen once per pour.
			// Later calls only run the fill animation. Pour_into_cup_stop clears the flag and uses
			// the stored cup to stop the sound.
			if (!context.view.Object.Bool(ResourceDecoder.ReadResourceString(12150))) {
				SceneNode.RunAnimation(0.2, new Action(context.ShakeView));
				context.view.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
				cup.PlayBackgroundSound(ResourceDecoder.ReadResourceString(28240));
				context.view.Object.TempObject(ResourceDecoder.ReadResourceString(24288), cup);
			}
			Animations.Ic_slurpee_fillFrom(cup, context.view);
			return true;
		}
		public static void Pour_into_cup_stop(ObjectView bottle) {
			var context = new PourStopContext2 {
				view = bottle,
            };
			context.view.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
			SceneNode.RunAnimation(0.2, new Action(context.ResetView));
			// The cup is null when no pour was started since the flag was last cleared. In that
			// case only the flag reset and the view reset run.
			ObjectView cup = (ObjectView)context.view.Object.TempObject(ResourceDecoder.ReadResourceString(24288));
			if (cup == null) {
				return;
			}
			cup.StopBackgroundSound();
		}
		public static bool Pour_dogfood_to_bowl(ObjectView milk, ObjectView bowl) {
			// Pour takes the target first, so the bowl is the target and the poured item is the
			// subject. Sound and string are changed only when Pour accepts.
			if (Pour(bowl, milk)) {
				bowl.ChangeSound(ResourceDecoder.ReadResourceString(28260));
				bowl.Object.StringValue(ResourceDecoder.ReadResourceString(25732), ResourceDecoder.ReadResourceString(26220));
				return true;
			}
			return false;
		}
		/// <summary>
		/// Object is the target being filled and subject is the item poured. The context holds the
		/// subject so the closing animation can move it.
		/// </summary>
		public static bool Pour(ObjectView Object, ObjectView subject) {
			var context = new PourLiquidContext {
				view = subject
			};
			if (context.view.Object.MovingSpeed() > 80d) {
				return false;
			}
			if (context.view.Object.Held && !context.view.Object.Held_by.IsType(ResourceDecoder.ReadResourceString(5042))) {
				return false;
			}
			// Puts the target's position in the subject's space and compares it with half the
			// target's size. With a target height of 40, a c.Y of 25 refuses the first name but
			// passes every other name.
			var b = Object.GetLogicalPosition();
			var c = Object.GetParentNode().ConvertPointBetween(b, context.view);
			var name = context.view.Object.Name;
			if (name.IsEqualToString(ResourceDecoder.ReadResourceString(28272))) {
				if (c.Y > Object.Object.Height / 2f) {
					return false;
				}
			} else if (c.Y < Object.Object.Height / 2f) {
				return false;
			}
			if (c.X > Object.Object.Width / 2f) {
				return false;
			}
			// Together with the flag set near the end, this lets this name fill a target of this
			// type only once, until the branch for name 28330 clears the flag.
			if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17290)) && Object.Object.IsType(ResourceDecoder.ReadResourceString(28196)) && Object.Object.Bool(ResourceDecoder.ReadResourceString(28288))) {
				return false;
			}
			// Normalising this state first lets the Contains check for name 28394 below accept it.
			if (Object.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(28306))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(22026);
			}
			if (name.IsEqualToString(ResourceDecoder.ReadResourceString(28330))) {
				if (Object.Object.State.Contains(ResourceDecoder.ReadResourceString(28208))) {
					return false;
				}
				if (!Object.Object.State.Contains(ResourceDecoder.ReadResourceString(22938))) {
					return false;
				}
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(28360))) {
				if (!Object.Object.State.Contains(ResourceDecoder.ReadResourceString(22938))) {
					return false;
				}
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(28394))) {
				if (!Object.Object.State.Contains(ResourceDecoder.ReadResourceString(22026))) {
					return false;
				}
			} else if (!Object.Object.State.IsEqualToString("")) {
				if (!name.IsEqualToString(ResourceDecoder.ReadResourceString(17290))) {
					return false;
				}
				if (!Object.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(17122)) && !Object.Object.IsType(ResourceDecoder.ReadResourceString(28196))) {
					return false;
				}
			}
			// A one-shot guard on the subject. It is set before any effect, so a subject that has
			// poured once is refused from then on; nothing in this method clears it.
			if (context.view.Object.Bool(ResourceDecoder.ReadResourceString(28404))) {
				return false;
			}
			context.view.Object.BoolValue(ResourceDecoder.ReadResourceString(28404), true);
			var roomView = context.view.RoomView;
			if (name.IsEqualToString(ResourceDecoder.ReadResourceString(28360))) {
				roomView.GetSound(ResourceDecoder.ReadResourceString(28422), true);
				Object.Object.State = "";
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(28330))) {
				roomView.GetSound(ResourceDecoder.ReadResourceString(28422), true);
				// Copies the target's new state from a string the subject carries, using an empty
				// state when the subject has none.
				var str = context.view.Object.String(ResourceDecoder.ReadResourceString(28422));
				if (str == null) {
					str = "";
				}
				Object.Object.State = str;
				Object.Object.BoolValue(ResourceDecoder.ReadResourceString(28288), false);
				Object.UpdateImage();
			} else {
				roomView.GetSound(ResourceDecoder.ReadResourceString(28438), false);
			}
			// Every later branch sets the target's state by the subject's name. For this name,
			// 17122 becomes 17136, other targets not of type 28196 take the name itself, and
			// targets of that type keep their state.
			if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17290))) {
				if (Object.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(17122))) {
					Object.Object.State = ResourceDecoder.ReadResourceString(17136);
				} else if (!Object.Object.IsType(ResourceDecoder.ReadResourceString(28196))) {
					Object.Object.State = ResourceDecoder.ReadResourceString(17290);
				}
				Object.Object.BoolValue(ResourceDecoder.ReadResourceString(28288), true);
				Object.UpdateImage();
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17310))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(17008);
				Object.UpdateImage();
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17332))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(17036);
				Object.UpdateImage();
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17302))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(17094);
				Object.UpdateImage();
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17238))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(17122);
				Object.UpdateImage();
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17274))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(17122);
				Object.UpdateImage();
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(17250))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(17122);
				Object.UpdateImage();
			} else if (name.IsEqualToString(ResourceDecoder.ReadResourceString(28394))) {
				Object.Object.State = ResourceDecoder.ReadResourceString(28208);
				Object.UpdateImage();
			}
			SceneNode.RunAnimationCore(0.15, 0d, EaseType.QuadOut, new Action(context.LowerView), new Action<bool>(context.AnimateFade));
			return true;
		}
		public static bool Pour_soup(ObjectView bowl, ObjectView pot) {
			// This is the same state pair Pour checks for name 28394 and later sets.
			if (bowl.Object.State.Contains(ResourceDecoder.ReadResourceString(22026))) {
				bowl.Object.State = ResourceDecoder.ReadResourceString(28208);
				bowl.UpdateImage();
				return true;
			}
			return false;
		}
		public static bool Only_stack_self(ObjectView item, ObjectView can) {
			return false;
		}
		public static bool Pour_can(ObjectView can, ObjectView pot) {
			var context = new DualViewAnimator {
				firstView = can
			};
			// A can already in this state has been emptied and is refused.
			if (context.firstView.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(24450))) {
				return false;
			}
			if (context.firstView.Object.Vector_squared > (DeviceReport.AlwaysTrue() ? 2 : 8)) {
				return false;
			}
			var b = context.firstView.GetLogicalPosition();
			var c = pot.GetParentNode().ConvertPointBetween(b, pot);
			// The can must sit at or below the pot's origin and between half its width and 10
			// short of its edge. For a pot of width 60, X must be between 30 and 50.
			if (c.Y > 0f || c.X < pot.Object.Width / 2f || c.X > pot.Object.Width - 10f) {
				return false;
			}
			// The state, flag and sound change before the one-shot guard, so a guarded can is
			// still changed even though the method returns false.
			context.firstView.Object.State = ResourceDecoder.ReadResourceString(24450);
			context.firstView.Object.BoolValue(ResourceDecoder.ReadResourceString(5700), false);
			context.firstView.PlaySound();
			if (context.firstView.Object.Bool(ResourceDecoder.ReadResourceString(28404))) {
				return false;
			}
			context.firstView.Object.BoolValue(ResourceDecoder.ReadResourceString(28404), true);
			SceneNode.RunAnimationCore(0.15, 0d, EaseType.QuadOut, new Action(context.LowerFirst), new Action<bool>(context.AnimateSequence));
			// Builds a new object from a one-key dictionary and adds it to the room. The pot holds
			// it under the same key Pour uses for name 28394. It starts at quarter scale, and a
			// 0.4s animation after a 0.1s delay ends with DestroySecond.
			var dictionary = new PlistDictionary();
			dictionary.SetObjectForKey(ResourceDecoder.ReadResourceString(28450), ResourceDecoder.ReadResourceString(5210));
			var poured = new DHObject(dictionary, context.firstView.Object.Room);
			context.firstView.Object.Room.AddObject(poured);
			context.secondView = new ObjectView(poured);
			pot.Hold(context.secondView, ResourceDecoder.ReadResourceString(28394));
			context.secondView.SetLogicalPosition(new CocosSharp.CCPoint(c.X - 10f, c.Y));
			context.secondView.Object.Center = new CocosSharp.CCPoint(18f, pot.Object.Height - context.secondView.Object.Height / 4f);
			context.secondView.ApplyUniformScale(0.25f);
			SceneNode.RunAnimationCore(0.4, 0.1, EaseType.QuadOut, new Action(context.ScaleSecond), new Action<bool>(context.DestroySecond));
			return true;
		}
    }
}
