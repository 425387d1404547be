/*
 * Lays out and animates stacks of food items and a set of rotating screens, plus small holders
 * whose methods serve as touch, animation and completion bodies. Burgerchute and Init_fries_stack
 * share one pattern: the first object on a named slot becomes a hidden, untouchable template,
 * copies of it top the slot up to a fixed count of resting items, and the visible subviews are
 * then placed in a stack or grid. Both return early while ObjectActions reports an active
 * instance. Init_burgerscreens clears the obstate flags for screens 1 to 4, and Burgerscreens sets
 * each flag when it starts that screen's transition and skips screens whose flag is already set.
 */
using System;
using System.Collections.Generic;
using App.Options;
using BoxingTypes;
using CocosSharp;
using Collections2;
using Easing;
using Engine;
using Resources;
using Scene;
using Utilities;
using Vehicles;

namespace BriroVia
{
    partial class Animations
    {
        /// <summary>
        /// Which branch runs depends on the tapped view's object name. A child item, whose name is
        /// not "burger", makes its parent's resting items slide along. The "burger" holder itself
        /// is refilled to four resting items and restacked.
        /// </summary>
        public static void Burgerchute(ObjectView view)
        {
            ObjectActions actions = ObjectActions.GetInstance();
            // While an object action is in progress the stack is left exactly as it is.
            if (actions != null && actions.IsActive())
                return;

            ObjectView obb = view;
            if (!ExtensionMethods.MyExtensions.IsEqualToString(view.Object.Name, "burger"))
                obb = (ObjectView)view.GetParentNode();

            ObjectList burgers = (ObjectList)obb.Object.GetObjectsOn("burger");
            // The first item on the slot is the template. It is hidden, parked at (200, 0), made
            // untouchable and rotated, so it is never shown but can still be copied.
            DHObject cobs = (DHObject)(object)burgers[0];
            ObjectView obstack = obb.FindObjectView(cobs);
            obstack.SetHidden(true);
            obstack.SetLogicalPosition(new CCPoint(200f, 0f));
            // Center is read back from the view so the model and the view agree on the parked
            // spot.
            cobs.Center = obstack.GetLogicalPosition();
            obstack.SetTouchEnabled(false);
            cobs.Rotation = 40f;

            // Counts items that are not moving, including the template when it is at rest. With
            // only the template and one other item at rest, resting is 2, so two copies are added
            // below and three visible items result.
            int resting = 0;
            foreach (object burger in burgers)
            {
                if (!((DHObject)burger).Moving)
                    resting++;
            }

            // Reached only for a child item. Each resting sibling runs ShiftAndCenter with the
            // second argument rising by 0.3 per view (0, 0.3, 0.6 …), and only the first of them
            // stays touchable.
            if (view != obb)
            {
                bool touchable = true;
                float l = 0;
                foreach (ObjectView p in obb.GetSubviewList())
                {
                    PositionSequence ts = new PositionSequence();
                    ts.View = p;
                    // Skips the parked template and any item already moving.
                    if (ts.View == obstack || ts.View.Object.Moving)
                        continue;

                    SceneNode.RunAnimationCore(0.5, l, EaseType.CurveEaseIn, ts.ShiftAndCenter, null);
                    ts.View.SetTouchEnabled(touchable);
                    touchable = false;
                    l += 0.3f;
                }
                return;
            }

            // New copies start at the drop point (w/2 + 21, h - 57) at 0.9 scale. The layout loop
            // below then moves every resting item, these copies included.
            for (var s = resting; s < 4; s++)
            {
                var co = cobs.Copy();
                ObjectView ob = new ObjectView(co);
                obb.Hold(ob, "burger");
                co.Center = new CCPoint(obb.Object.Width / 2f + 21f, obb.Object.Height - 57f);
                ob.SetLogicalPosition(co.Center);
                ob.ApplyUniformScale(0.9f);
            }

            // Resting items fan down and to the right from the top centre. The first sits at (w/2,
            // h - 15) on layer 1000 and the second at (w/2 + 7, h - 29) on layer 900, so earlier
            // items draw above later ones.
            CCPoint cp = new CCPoint(view.Object.Width / 2f, view.Object.Height - 15);
            int time = 1000;
            bool first = true;
            foreach (ObjectView obv in view.GetSubviewList())
            {
                if (obv == obstack || obv.Object.Moving)
                    continue;

                // Only the first laid-out item keeps touch, so the top of the stack is the only
                // one that can be picked.
                if (first)
                    first = false;
                else
                    obv.SetTouchEnabled(false);

                obv.Object.Center = cp;
                obv.SetLogicalPosition(cp);
                obv.layoutController.SetLayerIndex(time);
                time = time - 100;
                cp = new CCPoint(cp.X + 7, cp.Y - 14);
                obv.ApplyUniformScale(0.9f);
            }
        }
        /// <summary>
        /// Applies the same template-and-refill pattern as Burgerchute to the friesscale slot,
        /// topping it up to 16 items at rest. Every subview that is not hidden is then arranged in
        /// a grid.
        /// </summary>
        public static void Init_fries_stack(ObjectView view)
        {
            ObjectActions actions = ObjectActions.GetInstance();
            if (actions != null && actions.IsActive())
                return;

            ObjectList fries = view.Object.GetObjectsOn("friesscale") as ObjectList;
            DHObject bob = (object)fries[0] as DHObject;
            ObjectView template = view.FindObjectView(bob);
            template.SetHidden(true);
            template.SetTouchEnabled(false);

            int maxobs = 0;
            foreach (object cobv in fries)
            {
                if (!((DHObject)cobv).Moving)
                    maxobs++;
            }

            for (int s = maxobs; s < 16; s++)
            {
                var co = bob.Copy();
                ObjectView obb = new ObjectView(co);
                view.Hold(obb, "friesscale");
                // New copies start in the "hidden" position state, and UpdateImage refreshes them
                // to match.
                co.Position_state = "hidden";
                obb.UpdateImage();
            }

            // Rows hold five items spaced 30 apart. Because c is tested before it is incremented,
            // the fifth item (c = 4) ends a row. The second row starts at x -7, y 8 and the third
            // at x -14, y 16. The layer index equals the row's y, so later rows draw above earlier
            // ones.
            CCPoint cp = new CCPoint(0, 0);
            int c = 0;
            int x = 0;
            foreach (ObjectView vv in view.GetSubviewList())
            {
                if (vv.IsHidden())
                    continue;

                vv.SetLogicalPosition(cp);
                vv.layoutController.SetLayerIndex((int)cp.Y);
                cp = new CCPoint(cp.X + 30, cp.Y);
                if (c++ > 3)
                {
                    x -= 7;
                    cp = new CCPoint(x, cp.Y + 8);
                    c = 0;
                }
                vv.ApplyUniformScale(0.9f);
            }
        }
        private static Dictionary<string, Action<ObjectView>> DelegateCache = new Dictionary<string, Action<ObjectView>>();
        /// <summary>
        /// Marks screens 1 to 4 as not transitioning, so Burgerscreens will treat each of them as
        /// free to switch.
        /// </summary>
        public static void Init_burgerscreens(ObjectView screen)
        {
            for (int ovv = 1; ovv < 5; ovv++)
            {
                screen.Object.BoolValue("obstate" + ovv, false);
            }
        }
        /// <summary>
        /// For each of four screens, swaps the current image for a randomly chosen different one.
        /// The swap is a delayed scale animation, with the incoming image layered above the
        /// outgoing one.
        /// </summary>
        public static void Burgerscreens(ObjectView screen)
        {
            ViewHolder holder = new ViewHolder();
            holder.View = screen;

            for (int ov = 1; ov < 5; ov++)
            {
                // A set flag means a transition is underway, so that screen is skipped. The flag
                // is set before any work, so a repeat call cannot start a second transition on the
                // same screen.
                if (holder.View.Object.Bool("obstate" + ov))
                    continue;

                ChainedViewHolder tv = new ChainedViewHolder();
                tv.Holder = holder;
                tv.Holder.View.Object.BoolValue("obstate" + ov, true);

                int oc = (int)tv.Holder.View.Object.Value("obscr" + ov);
                // Draws an image index from 1 to 5 that differs from the current one stored in
                // obscr. With a current index of 3, it redraws until it gets 1, 2, 4 or 5.
                int next;
                do
                {
                    next = PlatformHelper.NextRandom() % 5 + 1;
                } while (next == oc);

                ObjectView ooo = null;
                tv.View = null;
                // Makes every image of this screen transparent while keeping references to the
                // current and next images. Names that find no view are skipped.
                for (int mmk = 1; mmk < 6; mmk++)
                {
                    var v = tv.Holder.View.RoomView.FindViewByName("obscr" + ov + ResourceDecoder.ReadResourceString(5028) + mmk);

                    if (v == null)
                        continue;

                    v.SetOpacityValue(0f);
                    if (mmk == oc)
                        ooo = v;
                    if (mmk == next)
                        tv.View = v;
                }

                // With no target image the screen is only logged. Its obstate flag stays true, so
                // later calls skip that screen.
                if (tv.View == null)
                {
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(27324));
                    continue;
                }

                VisibilitySequence fs = new VisibilitySequence();
                fs.Holder = tv;
                // The new index is stored before the animation runs, so the next call treats it as
                // the current image.
                fs.Holder.Holder.View.Object.ValueValue("obscr" + ov, (double)next);

                // The outgoing image is shown fully opaque on layer 20000, and the incoming one
                // sits above it on layer 22000 at half scale. Each records its layer index in
                // obscreen.
                if (ooo != null)
                {
                    ooo.SetOpacityValue(1f);
                    ooo.layoutController.SetLayerIndex(20000);
                    ooo.Object.ValueValue("obscreen", (double)ooo.layoutController.GetLayerIndex());
                }

                fs.Holder.View.layoutController.SetLayerIndex(22000);
                fs.Holder.View.Object.ValueValue("obscreen", (double)fs.Holder.View.layoutController.GetLayerIndex());
                fs.Holder.View.ApplyUniformScale(0.5f);
                fs.Text = "obstate" + ov;

                // Runs ApplyScaleAndSize with a duration of 1.5 and a second argument of
                // NextRandom() % 7 + 4, which is 4 to 10 for a non-negative random value, so the
                // screens change at staggered times. The flag name reaches the step handler
                // through fs.Text.
                SceneNode.RunAnimationCore(1.5, PlatformHelper.NextRandom() % 7 + 4, EaseType.CurveEaseOut, fs.Holder.ApplyScaleAndSize, fs.OnStep);
            }
        }

        /// <summary>
        /// Holds state for a touch handler. A local touch on TouchedView switches to the page keyed
        /// by ItemKey, using a number read from the touched object. Any other touch only makes
        /// HighlightView opaque, and only when one is set.
        /// </summary>
        private sealed class InteractionState
        {
            public ObjectView TouchedView;
            public Room2 ItemKey;
            public ObjectView HighlightView;

            internal void HandleTouch(bool f)
            {
                if (TouchedView.MPCisLocalTouch)
                {
                    DeviceReport.GetCurrentConfig().SwitchToPage(ItemKey, (int)TouchedView.Object.NumberValue(ResourceDecoder.ReadResourceString(27758)), false);
                }
                else if (HighlightView != null)
                {
                    HighlightView.SetOpacityValue(1f);
                }
            }
        }

        private sealed class ActionContext
        {
            public ObjectView FadeInView;
            public InteractionState Interaction;

            /// <summary>
            /// Sets the end state of a cross-fade: FadeInView becomes opaque and the touched view
            /// transparent.
            /// </summary>
            internal void CrossFade()
            {
                FadeInView.SetOpacityValue(1f);
                Interaction.TouchedView.SetOpacityValue(0f);
            }
        }

        /// <summary>
        /// Holds static delegate slots and a shared Default instance. Every Read…State method
        /// returns the same value, the sort key of the object stored under a single resource-named
        /// property, and the On… handlers have empty bodies.
        /// </summary>
        [Serializable]
        private sealed class SortKeyCache
        {
            public static Action OnStart;
            public static Action<bool> OnEnd;
            public static Action<bool> OnStep;
            public static Func<DHObject, object> ReadFirstValue;
            public static Func<DHObject, object> ReadSecondValue;
            public static Action<bool> OnPause;
            public static Action<bool> OnResume;
            public static Func<DHObject, object> ReadThirdValue;
            public static Func<DHObject, object> ReadFourthValue;
            public static Func<DHObject, object> ReadFifthValue;
            public static Func<DHObject, object> ReadSixthValue;
            public static Func<DHObject, object> ReadSeventhValue;
            public static Action<bool> OnHide;
            public static Func<DHObject, object> ReadEighthValue;
            public static Func<DHObject, object> ReadNinthValue;
            public static readonly SortKeyCache Default = new SortKeyCache();

            internal void OnEnter()
            {
            }

            internal void OnExit(bool f)
            {
            }

            internal void OnLoad(bool f3)
            {
            }

            internal object ReadFirstState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal object ReadSecondState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal void OnFinished(bool finished2)
            {
            }

            internal void OnCancel(bool f)
            {
            }

            internal object ReadThirdState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal object ReadFourthState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal object ReadFifthState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal object ReadSixthState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal object ReadSeventhState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal void OnSkip(bool f2)
            {
            }

            internal object ReadEighthState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }

            internal object ReadNinthState(DHObject a)
            {
                return a.ObjectValue(ResourceDecoder.ReadResourceString(12386)).GetSortKey();
            }
        }

        /// <summary>
        /// SlideIn and SlideOut each move the view horizontally, keep its y and make it
        /// transparent. SlideIn puts x at the room's scale factor plus half the parent width, and
        /// SlideOut puts it at minus half the width. Both Remove methods detach the view and ignore
        /// their flag.
        /// </summary>
        private sealed class ObjectViewPair
        {
            public ObjectView SlidingView;
            public DHObject ParentObject;

            internal void SlideIn()
            {
                SlidingView.SetLogicalPosition(new CCPoint(ParentObject.Room.GetScaleFactor() + ParentObject.Width / 2f, SlidingView.GetLogicalPosition().Y));
                SlidingView.SetOpacityValue(0f);
            }

            internal void RemoveView(bool f)
            {
                SlidingView.RemoveFromSuperview();
            }

            internal void SlideOut()
            {
                SlidingView.SetLogicalPosition(new CCPoint(-ParentObject.Width / 2f, SlidingView.GetLogicalPosition().Y));
                SlidingView.SetOpacityValue(0f);
            }

            internal void RemoveAfterSlide(bool f)
            {
                SlidingView.RemoveFromSuperview();
            }
        }

        private sealed partial class CarContext
        {
            public ObjectView View;
        }
    }
}
