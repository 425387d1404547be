/*
 * Refills holders with random copies of hidden template objects, trims surplus copies of a taken
 * item, picks a tray image from its horizontal screen position, and unlocks the next item in a
 * stack when one is lifted off. Canteen_refresh_basket calls Canteen_init_basket on the item's
 * parent view, so the holder is topped up before extra copies are destroyed. Take_tray, Take_plate
 * and Take_cup share one scheme: copy the holder's slot list, drop moving entries, skip a hidden
 * first entry, then enable touch on the entry just before the taken one. Setup_finished_tray falls
 * back through named trays and places items on the chosen one through Interactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnimationPlayback;
using Collections2;
using ExtensionMethods;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
	partial class Animations
    {
        /// <summary>
        /// Acts only when the item is held and its parent view's object has the slot type. It
        /// starts the item moving, plays its sound and refills the parent, then gathers every level
        /// object with the item's name and destroys them from the front until at most five remain.
        /// </summary>
        public static void Canteen_refresh_basket(ObjectView item)
        {
            if (!item.Object.Held)
            {
                return;
            }
            if (!(item.GetParentNode() as ObjectView).Object.IsType(ResourceDecoder.ReadResourceString(16394)))
            {
                return;
            }
            item.Object.StartMoving();
            item.RoomView.GetSound(item.Object.String(ResourceDecoder.ReadResourceString(20232)), false);
            Canteen_init_basket(item.GetParentNode() as ObjectView);
            List<DHObject> objectlist = item.RoomView.Level.FindObjectsByName(item.Object.Name);
            // The loop below always removes index 0, so this ordering (by name, then the cached
            // key) decides which copies are destroyed first.
            objectlist = objectlist.OrderBy(x => (x.Name, SortKeyCache.Default.ReadSeventhState(x))).ToList();
            // For items of this type, copies that still hold something in that slot are excluded,
            // so they are never destroyed. Iterating a copy of the list lets entries be removed
            // inside the loop.
            if (item.Object.IsType(ResourceDecoder.ReadResourceString(19108)))
            {
                foreach (DHObject basket in new List<DHObject>(objectlist))
                {
                    if ((basket.Holding.ValueForKey(ResourceDecoder.ReadResourceString(19108)) as ObjectList).Count > 0)
                    {
                        objectlist.Remove(basket);
                    }
                }
            }
            // Example: eight remaining copies lead to three passes, each removing the current
            // index 0, which leaves five.
            while (objectlist.Count > 5)
            {
                DHObject destroy = objectlist[0];

                ObjectView change = item.RoomView.FindViewForObject(destroy);
                if (change != null)
                {
                    // A copy with a view is flagged destroyed over a 0.5 animation and fully
                    // destroyed in the completion callback. A copy with no view is destroyed at
                    // once.
                    SceneNode.RunAnimationWithCallback(0.5, () => change.Object.Destroyed = true, (b) => change.Object.Destroy());
                }
                else
                {
                    destroy.Destroy();
                }
                objectlist.RemoveAt(0);
            }
        }

        /// <summary>
        /// Hides every template in the template slot and disables touch on it, then adds random
        /// template copies to the holder's slot until it holds eight. With no templates it returns
        /// early, which also keeps the modulo below from dividing by zero.
        /// </summary>
        public static void Canteen_init_basket(ObjectView view)
        {
            ObjectList objectlist = view.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(20260)) as ObjectList;
            if (objectlist.Count == 0)
            {
                return;
            }
            for (int i = 0; i < objectlist.Count; i++)
            {
                ObjectView templateView = view.FindObjectView(objectlist[i] as DHObject);
                templateView.SetHidden(true);
                templateView.SetTouchEnabled(false);
            }
            // The starting count is read once. Example: with five already held, the loop runs for
            // i = 5, 6 and 7 and adds three copies.
            for (int i = (view.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(16394)) as ObjectList).Count; i < 8; i++)
            {
                DHObject basketObj = objectlist[PlatformHelper.NextRandom() % objectlist.Count] as DHObject;
                DHObject basket = basketObj.Copy();
                ObjectView viewBasket = new ObjectView(basket);
                view.Hold(viewBasket, ResourceDecoder.ReadResourceString(16394));
                // The copy is placed at y = -20 and centred horizontally with a random offset of
                // -25 to 24 when NextRandom is non-negative. Example: width 100 and a random value
                // of 60 give 50 + 10 - 25 = 35.
                viewBasket.Object.Center = new CocosSharp.CCPoint(view.Object.Width / 2 + PlatformHelper.NextRandom() % 50 - 25, -20);
                viewBasket.SetLogicalPosition(viewBasket.Object.Center);
                // The position state is set before UpdateImage so the new view is drawn in that
                // state.
                basket.Position_state = ResourceDecoder.ReadResourceString(19320);

                viewBasket.UpdateImage();
            }
        }
        /// <summary>
        /// Sets the tray's image state when it is at rest or held by one of two named holders. A
        /// tray that is moving otherwise gets the empty state. In every other case it returns
        /// without redrawing.
        /// </summary>
        public static void Tray_perspective(ObjectView tray)
        {
            bool holding = tray.Object.Held && tray.Object.Held_by.Name.IsEqualToString(ResourceDecoder.ReadResourceString(20286));
            if ((!tray.Object.Held && !tray.Object.Moving) || holding || tray.Object.IsHeld && tray.Object.held_by.Name.IsEqualToString(ResourceDecoder.ReadResourceString(20316)))
            {
                // Converts the tray's logical position into room coordinates and divides by the
                // display width to get a horizontal fraction. Example: x = 300 in a 1000-wide
                // display gives 0.3, which falls in the second band.
                float position = tray.GetParentNode().ConvertPointBetween(tray.GetLogicalPosition(), tray.RoomView).X / tray.RoomView.GetDisplayRect().Size.Width;
                if (position < 0.2)
                {
                    tray.Object.State = ResourceDecoder.ReadResourceString(20342);
                }
                else if (position < 0.4)
                {
                    tray.Object.State = ResourceDecoder.ReadResourceString(13320);
                }
                else if (position < 0.6)
                {
                    // The middle fifth uses the empty state, the same state a moving tray gets.
                    tray.Object.State = "";
                }
                else if (position < 0.8)
                {
                    tray.Object.State = ResourceDecoder.ReadResourceString(13332);
                }
                else
                {
                    tray.Object.State = ResourceDecoder.ReadResourceString(20358);
                }
            }
            else if (tray.Object.Moving)
            {
                tray.Object.State = "";
            }
            else
            {
                return;
            }
            tray.UpdateImage();
        }
        /// <summary>
        /// Runs only for a tray held by the named holder. The parent view is treated as that
        /// holder, and its tray slot is used to find the next tray to make touchable.
        /// </summary>
        public static void Take_tray(ObjectView tray)
        {
            if (!tray.Object.Held)
            {
                return;
            }
            if (!tray.Object.Held_by.Name.IsEqualToString(ResourceDecoder.ReadResourceString(20316)))
            {
                return;
            }
            ObjectView wasHeldBy = tray.GetParentNode() as ObjectView;
            DHObject holder = wasHeldBy.Object;
            // Filtering a mutable copy leaves the holder's own list unchanged during the
            // enumeration below. Moving trays are not counted.
            ObjectList trayStack = (holder.GetObjectsOn(ResourceDecoder.ReadResourceString(19948)) as ObjectList).MutableCopy();
            foreach (DHObject trayObject in holder.GetObjectsOn(ResourceDecoder.ReadResourceString(19948)) as ObjectList)
            {
                if (trayObject.Moving)
                {
                    trayStack.Remove(trayObject);
                }
            }
            // When the first counted entry's view is hidden, it is skipped and at least two
            // entries are needed. Otherwise one entry is enough.
            bool firstVisible = true;
            if (trayStack.Count > 0)
            {
                DHObject firstTray = trayStack[0] as DHObject;
                if ((tray.GetParentNode() as ObjectView).FindObjectView(firstTray).IsHidden())
                {
                    firstVisible = false;
                }
            }
            if (trayStack.Count < (firstVisible ? 1 : 2))
            {
                return;
            }
            ObjectView viewOfPlatestray = null;
            // Walks from the first counted entry up to the taken tray, without including it, and
            // keeps the view of the entry just before it. Example: for [A, B, C] with A visible,
            // taking C enables B. If the taken tray is the first counted entry, nothing is
            // enabled.
            for (int i = firstVisible ? 0 : 1; i < trayStack.Count; i++)
            {
                DHObject trayObject = trayStack[i] as DHObject;
                if (trayObject == tray.Object)
                {
                    break;
                }
                viewOfPlatestray = wasHeldBy.FindObjectView(trayObject);
            }
            if (viewOfPlatestray != null)
            {
                viewOfPlatestray.SetTouchEnabled(true);
            }
        }
        /// <summary>
        /// Same scheme as Take_tray for the plate slot. Here the parent view's object name is
        /// checked, not the held-by name.
        /// </summary>
        public static void Take_plate(ObjectView tray)
        {
            if (!tray.Object.Held)
            {
                return;
            }
            ObjectView wasHeldBy = tray.GetParentNode() as ObjectView;
            if (!wasHeldBy.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(20376))) 
            {
                return; 
            }
            DHObject holder = wasHeldBy.Object;
            ObjectList plateStack = (holder.GetObjectsOn(ResourceDecoder.ReadResourceString(20020)) as ObjectList).MutableCopy();
            foreach (DHObject plateObject in holder.GetObjectsOn(ResourceDecoder.ReadResourceString(20020)) as ObjectList)
            {
                if (plateObject.Moving)
                {
                    plateStack.Remove(plateObject);
                }
            }
            bool firstVisible = true;
            if (plateStack.Count > 0)
            {
                DHObject firstPlate = plateStack[0] as DHObject;
                if ((tray.GetParentNode() as ObjectView).FindObjectView(firstPlate).IsHidden())
                {
                    firstVisible = false;
                }
            }
            if (plateStack.Count < (firstVisible ? 1 : 2))
            {
                return;
            }
            ObjectView nextPlate = null;
            for (int i = firstVisible ? 0 : 1; i < plateStack.Count; i++)
            {
                DHObject plateObject = plateStack[i] as DHObject;
                if (plateObject == tray.Object)
                {
                    break;
                }
                nextPlate = wasHeldBy.FindObjectView(plateObject);
            }
            if (nextPlate != null)
            {
                nextPlate.SetTouchEnabled(true);
            }
        }
        /// <summary>
        /// Same scheme for the cup slot. It also resets the cup's rotation and plays the parent's
        /// sound before the stack is examined.
        /// </summary>
        public static void Take_cup(ObjectView cup)
        {
            if (!cup.Object.Held)
            {
                return;
            }
            ObjectView wasHeldBy = cup.GetParentNode() as ObjectView;
            if (!wasHeldBy.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(20404)))
            {
                return;
            }
            cup.SetRotationDegrees(0);
            ((ObjectView)cup.GetParentNode()).PlaySound();
            DHObject holder = wasHeldBy.Object;
            ObjectList cupStack = (holder.GetObjectsOn(ResourceDecoder.ReadResourceString(20044)) as ObjectList).MutableCopy();
            foreach (DHObject cupObject in holder.GetObjectsOn(ResourceDecoder.ReadResourceString(20044)) as ObjectList)
            {
                if (cupObject.Moving)
                {
                    cupStack.Remove(cupObject);
                }
            }
            bool firstVisible = true;
            if (cupStack.Count > 0)
            {
                DHObject firstCup = cupStack[0] as DHObject;
                if ((cup.GetParentNode() as ObjectView).FindObjectView(firstCup).IsHidden())
                {
                    firstVisible = false;
                }
            }
            if (cupStack.Count < (firstVisible ? 1 : 2))
            {
                return;
            }
            ObjectView nextCup = null;
            for (int i = firstVisible ? 0 : 1; i < cupStack.Count; i++)
            {
                DHObject cupObject = cupStack[i] as DHObject;
                if (cupObject == cup.Object)
                {
                    break;
                }
                nextCup = wasHeldBy.FindObjectView(cupObject);
            }
            if (nextCup != null)
            {
                nextCup.SetTouchEnabled(true);
            }
            // Reached only when the stack check above passes, so an early return skips queuing the
            // cup's animator method.
            AnimationPlayer.Instance.Enqueue(cup, cup.Object.Animator_method);
        }
        /// <summary>
        /// Picks a tray and an item to place on it by view name. If either of the first pair is
        /// missing, it does nothing.
        /// </summary>
        public static void Setup_finished_tray(ObjectView holder)
        {
            ObjectView tray;

            tray = holder.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(20428));
            ObjectView onTray = holder.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(20442));
            if (tray == null)
            {
                return;
            }
            if (onTray == null)
            {
                return;
            }
#pragma warning disable CS0618
            // If the first tray is held, the second pair is tried. If the second tray is missing
            // or held, the third pair is used without further checks. When the second tray is
            // chosen, an item from another named view is also placed on it.
            if (tray.Object.Held)
            {
                tray = holder.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(20476));
                onTray = holder.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(20490));
                if (tray == null || tray.Object.Held)
                {
                    tray = holder.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(20524));
                    onTray = holder.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(20538));
                }
                else
                {
                    Interactions.Hold_on_tray(holder.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(20572)), tray);
                }
            }
            // The item is placed on the tray before the tray is given to the holder.
            Interactions.Hold_on_tray(onTray, tray);
            Interactions.Hold_tray(tray, holder);
#pragma warning restore CS0618
        }
        /// <summary>
        /// Works like Canteen_init_basket, but each copy's random horizontal offset ranges from -10
        /// to 9 when NextRandom is non-negative.
        /// </summary>
        public static void Init_lollipops(ObjectView view)
        {
            ObjectList lollipopobjectlist = view.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(20260)) as ObjectList;
            if (lollipopobjectlist.Count == 0)
            {
                return;
            }
            for (int i = 0; i < lollipopobjectlist.Count; i++)
            {
                ObjectView templateView = view.FindObjectView(lollipopobjectlist[i] as DHObject);
                templateView.SetHidden(true);
                templateView.SetTouchEnabled(false);
            }
            ObjectView viewLollipop = null;
            for (int i = (view.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(16394)) as ObjectList).Count; i < 8; i++)
            {
                DHObject lollipopobj = lollipopobjectlist[PlatformHelper.NextRandom() % lollipopobjectlist.Count] as DHObject;
                DHObject lollipop = lollipopobj.Copy();
                viewLollipop = new ObjectView(lollipop);
                view.Hold(viewLollipop, ResourceDecoder.ReadResourceString(16394));
                viewLollipop.Object.Center = new CocosSharp.CCPoint(view.Object.Width / 2 + PlatformHelper.NextRandom() % 20 - 10, -20);
                viewLollipop.SetLogicalPosition(viewLollipop.Object.Center);
                lollipop.Position_state = ResourceDecoder.ReadResourceString(19320);

                viewLollipop.UpdateImage();
            }
        }
    }
}
