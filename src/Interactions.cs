/*
 * Static interaction handlers that take one or two object views, check their types, flags and
 * positions through values keyed by resource strings, and then change stored values, move views
 * between parents, play sounds or start animations. Each returns true when the interaction took
 * effect and false when a guard fails, though some guards run after values have already been
 * written. Eat follows the food reference through containers, holders and stacks to the item
 * actually bitten, then either moves that item to its next eaten stage or resets or destroys it at
 * the final stage.
 */
using CocosSharp;
using Serilog;
using System;
using System.Linq;
using ExtensionMethods;
using static ExtensionMethods.MyExtensions;
using AnimationPlayback;
using TimeStamps;
using Collections2;
using Easing;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
    partial class Interactions
    {
        public static bool Fishfoodpour_stop(ObjectView obj)
        {
            // The context carries the view into the ResetOffset callback that the animation calls
            // later.
            var context = new InteractionContext();
            context.view = obj;
            if (obj.InteractingWith == null)
                return false;
            // Both flags are cleared before the rotation check, so they end up false even when the
            // method then returns false.
            obj.Object.BoolValue(ResourceDecoder.ReadResourceString(27792), false);
            obj.Object.BoolValue(ResourceDecoder.ReadResourceString(27808), false);
            // At zero rotation there is nothing to animate back, so no animation starts.
            if (obj.GetRotationDegrees() == 0f)
                return false;
            // Runs a 0.3-second ease-out animation with context.ResetOffset as the per-step
            // callback and no completion callback.
            SceneNode.RunAnimationCore(0.3, 0d, EaseType.EaseOut, context.ResetOffset, null);
            return true;
        }

        public static bool Changecd(ObjectView newcd, ObjectView stereo)
        {
            var context = new CdPlacementContext();
            context.labelView = newcd;
            context.source = stereo;
            if (!newcd.Object.IsType(ResourceDecoder.ReadResourceString(16626)))
                return false;
            // The position is converted into the stereo's coordinate space before reparenting, so
            // the view keeps its on-screen place when it becomes a subview.
            newcd.SetLogicalPosition(newcd.GetParentNode().ConvertPointBetween(newcd.GetLogicalPosition(), stereo));
            stereo.AddSubview(newcd);
            stereo.Object.BoolValue(ResourceDecoder.ReadResourceString(14318), true);
            Animations.Stereo(stereo);
            // A 1.2-second exponential-out animation calls MoveLabelBelow on each step and
            // PlayStereo when it ends.
            SceneNode.RunAnimationCore(1.2, 0d, EaseType.ExponentialOut, context.MoveLabelBelow, context.PlayStereo);
            newcd.SetTouchEnabled(false);

            ObjectView oldcd = stereo.RoomView.FindViewByName(stereo.Object.String(ResourceDecoder.ReadResourceString(16626)));
            oldcd.SetTouchEnabled(true);
            oldcd.SetLogicalPosition(stereo.RoomView.ConvertPointTo(oldcd.GetLogicalPosition(), stereo));
            stereo.RoomView.AddView(oldcd);
            stereo.Object.StringValue(ResourceDecoder.ReadResourceString(16626), newcd.Object.Name);
            // When NextRandom returns a non-negative value, the x offset lies in -60 to 59; with a
            // result of 250, for example, 250 % 120 - 60 = -50.
            oldcd.Object.PlaceAt(new CCPoint(oldcd.GetLogicalPosition().X + PlatformHelper.NextRandom() % 120 - 60f, oldcd.GetLogicalPosition().Y));
            oldcd.UpdatePosition();
            return true;
        }

        public static bool Vase(ObjectView xobject, ObjectView subject)
        {
            if (!xobject.Object.IsType(ResourceDecoder.ReadResourceString(27852)))
                return false;
            // Only an xobject of the checked type is taken; the subject holds it under the given
            // key and stops moving.
            subject.Hold(xobject, ResourceDecoder.ReadResourceString(10790));
            subject.Object.StopMoving();
            xobject.Object.Position_state = ResourceDecoder.ReadResourceString(25774);
            xobject.UpdateImage();
            subject.PlaySound();
            xobject.UpdatePosition();
            // The held item's image, position and layer index are refreshed after the state change
            // so it draws with the new state.
            xobject.layoutController.SetLayerIndex(1);
            return true;
        }

        public static bool Eat(ObjectView person, ObjectView food)
        {
            // Food moving faster than 80 is rejected before any hit test.
            if (food.Object.MovingSpeed() > 80)
                return false;

            if (food.Object.IsType(ResourceDecoder.ReadResourceString(24288))
                && !food.Object.IsType(ResourceDecoder.ReadResourceString(16964))
                && ExtensionMethods.MyExtensions.IsEqualToString(food.Object.State, ""))
                return false;

            if (food.Object.IsHeld && food.Object.held_by.IsType(ResourceDecoder.ReadResourceString(27868)))
                return false;
            if (food.Object.Bool(ResourceDecoder.ReadResourceString(17392)))
                return false;
            if (person.Object.GetObjectOn(ResourceDecoder.ReadResourceString(13802)) != null)
                return false;

            // A stored value of 0 falls back to 65 as the target height.
            int mouthY = (int)person.Object.Value(ResourceDecoder.ReadResourceString(27880));
            if (mouthY == 0)
                mouthY = 65;
            // Default target is a 2 by 2 box centred on the person's width; for a width of 100 it
            // spans x 49 to 51.
            CGRect b = CGRect.Make(person.Object.Width / 2f - 1f, mouthY, 2f, 2f);
            if (person.Object.IsType(ResourceDecoder.ReadResourceString(14768)))
            {
                if (ExtensionMethods.MyExtensions.IsEqualToString(person.Object.Position_state, ResourceDecoder.ReadResourceString(13776)))
                    return false;
                // For this person type the target becomes a 5-wide strip from mid-height to the
                // top edge, at one third or two thirds of the width depending on the flag; for a
                // width of 90 that is x 30 or x 60.
                if (person.Object.Bool(ResourceDecoder.ReadResourceString(26090)))
                    b = CGRect.Make(person.Object.Width / 3f, person.Object.Height / 2f, 5f, person.Object.Height / 2f);
                else
                    b = CGRect.Make(person.Object.Width / 3f * 2f, person.Object.Height / 2f, 5f, person.Object.Height / 2f);
            }
            // The food's display rect is converted into the person's coordinates so it can be
            // compared with the target box.
            if (!CGRect.IntersectsRect(food.GetParentNode().ConvertRectBetween(food.GetDisplayRect(), person), b))
                return false;

            if (ExtensionMethods.MyExtensions.IsEqualToString(food.Object.Name, ResourceDecoder.ReadResourceString(27896)))
            {
                if (!food.Object.Held || !food.Object.held_by.IsType(ResourceDecoder.ReadResourceString(16964)))
                    return false;
                // This named item counts only while held by the container type, and the container
                // then becomes the food.
                food = (ObjectView)food.GetParentNode();
            }

            if (food.Object.IsType(ResourceDecoder.ReadResourceString(16964)))
            {
                // The container's remaining count must be at least 1 and is decremented here,
                // before the later guards, which can still return false.
                float remaining = food.Object.Value(ResourceDecoder.ReadResourceString(13790));
                if (remaining < 1f)
                    return false;
                remaining--;
                if (remaining < 0f)
                    remaining = 0f;
                food.Object.ValueValue(ResourceDecoder.ReadResourceString(13790), remaining);
            }

            if (food.Object.IsType(ResourceDecoder.ReadResourceString(27910))
                && ((ObjectList)food.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27910))).Count > 0)
                return false;

            if (food.Object.IsType(ResourceDecoder.ReadResourceString(27922)))
            {
                var contents = (ObjectList)food.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27940));
                if (contents == null || contents.Count == 0)
                    return false;
                DateTime spawndatetime = DateTime.UtcNow;
                // A stored timestamp less than 3 seconds old blocks the bite; otherwise the
                // timestamp is renewed and the first subview becomes the food.
                if (food.Object.ObjectValue(ResourceDecoder.ReadResourceString(27952)) is TimeStamp)
                {
                    TimeSpan span1 = spawndatetime.Subtract(((TimeStamp)food.Object.ObjectValue(ResourceDecoder.ReadResourceString(27952))).ToDateTime());
                    if (span1.TotalSeconds < 3d)
                        return false;
                }
                food.Object.ObjectValue(ResourceDecoder.ReadResourceString(27952), DateTime.UtcNow);
                food = (ObjectView)food.GetSubviewList()[0];
            }

            if (food.Object.IsType(ResourceDecoder.ReadResourceString(27972)))
            {
                if (food.GetSubviewList().Count == 0)
                    return false;
                DateTime datetime = DateTime.UtcNow;
                if (food.Object.ObjectValue(ResourceDecoder.ReadResourceString(27952)) is TimeStamp)
                {
                    TimeSpan span2 = datetime.Subtract(((TimeStamp)food.Object.ObjectValue(ResourceDecoder.ReadResourceString(27952))).ToDateTime());
                    if (span2.TotalSeconds < 3d)
                        return false;
                }
                food.Object.ObjectValue(ResourceDecoder.ReadResourceString(27952), DateTime.UtcNow);
                food = (ObjectView)food.GetSubviewList()[0];
            }

            if (food.Object.IsType(ResourceDecoder.ReadResourceString(27986)))
            {
                // This type accepts only slower movement (30) and passes the bite to the object
                // held on top of it.
                if (food.Object.MovingSpeed() > 30d)
                    return false;
                DHObject topObject = food.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
                if (topObject == null)
                    return false;
                food = food.FindObjectView(topObject);
            }

            if (food.Object.IsType(ResourceDecoder.ReadResourceString(28004)))
            {
                var parent = (ObjectView)food.GetParentNode();
                // Only the first object in the parent's list under that key may be eaten.
                var first = ((ObjectList)parent.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(27910))).FirstItem();
                if (!ReferenceEquals(first, food.Object))
                    return false;
            }

            // Waiting for the person's current sound keeps bites from overlapping.
            if (person.SoundPlaying)
                return false;

            if (!food.Object.IsType(ResourceDecoder.ReadResourceString(16964)))
            {
                if (food.Object.IsType(ResourceDecoder.ReadResourceString(24288)))
                    food.Object.State = "";
                else
                {
                    // The final stage number defaults to 3 when the stored value is 0.
                    int stateyet = (int)food.Object.Value(ResourceDecoder.ReadResourceString(22574));
                    if (stateyet == 0)
                        stateyet = 3;
                    // A state of the stage prefix followed by the final number means this bite
                    // finishes the item.
                    if (food.Object.State.Length > 5
                        && ExtensionMethods.MyExtensions.IsEqualToString(food.Object.State.Substring(0, 6), ResourceDecoder.ReadResourceString(22938) + stateyet.ToString()))
                    {
                        if (food.Object.Bool(ResourceDecoder.ReadResourceString(28034)))
                            return false;
                        person.ChangeSound(food.Object.SoundFile);
                        person.Object.BoolValue(ResourceDecoder.ReadResourceString(28076), true);
                        person.Object.BoolValue(ResourceDecoder.ReadResourceString(10712), true);
                        person.PlaySound();
                        // Reset is used only when the item's flag and the platform setting are
                        // both true; otherwise the item is detached, removed from animation, moved
                        // to (500, 0) and destroyed.
                        bool reusable = PlatformHelper.GetBoolSetting(ResourceDecoder.ReadResourceString(6482));
                        if (food.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042)) != null)
                            food.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042)).NeedsFetcherUpdate = true;
                        if (food.Object.Bool(ResourceDecoder.ReadResourceString(28114)) & reusable)
                            food.Reset();
                        else
                        {
                            // A holder of the stack type has its flag cleared before the item is
                            // destroyed.
                            if (food.Object.Held && food.Object.Held_by.IsType(ResourceDecoder.ReadResourceString(27986)))
                                food.Object.Held_by.BoolValue(ResourceDecoder.ReadResourceString(28150), false);
                            AnimationPlayer.Instance.RemoveView(food);
                            food.SetLogicalPosition(new CCPoint(500f, 0f));
                            food.Destroy();
                        }
                        person.Object.UpdateHunger(food.Object);
                        return true;
                    }
                    if (!food.Object.Bool(ResourceDecoder.ReadResourceString(28168)))
                    {
                        if (food.Object.State.Length > 5
                            && ExtensionMethods.MyExtensions.IsEqualToString(food.Object.State.Substring(0, 5), ResourceDecoder.ReadResourceString(22938)))
                        {
                            // Reads the single stage digit after the five-character prefix; a
                            // state of prefix plus "1" plus the rest becomes prefix plus "2" plus
                            // the same rest.
                            int next = int.Parse(food.Object.State.Substring(5, 1));
                            next++;
                            food.Object.State = ResourceDecoder.ReadResourceString(22938) + next.ToString() + food.Object.State.Substring(6);
                        }
                        else
                            food.Object.State = ResourceDecoder.ReadResourceString(22602) + food.Object.State;
                    }
                }
            }

            food.UpdateImage();
            // For this type the food's sound is chosen by whether its new state contains the given
            // substring, before the person takes over that sound.
            if (food.Object.IsType(ResourceDecoder.ReadResourceString(28196)))
            {
                if (food.Object.State.Contains(ResourceDecoder.ReadResourceString(28208)))
                    food.ChangeSound(ResourceDecoder.ReadResourceString(28220));
                else
                    food.ChangeSound(ResourceDecoder.ReadResourceString(19118));
            }
            person.ChangeSound(food.Object.SoundFile);
            person.Object.BoolValue(ResourceDecoder.ReadResourceString(28076), true);
            person.Object.BoolValue(ResourceDecoder.ReadResourceString(10712), true);
            person.PlaySound();
            // A holder of that type, if present, is marked as needing an update, matching the
            // final-stage path above.
            if (food.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042)) != null)
                food.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042)).NeedsFetcherUpdate = true;
            person.Object.UpdateHunger(food.Object);
            return true;
        }
    }
}
