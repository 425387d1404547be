/*
 * Static handlers for several room props: a chopstick holder, a sushi counter, a slurpee stream
 * and burger chutes. Each handler keeps its state in values stored on the objects (SushiClone,
 * shouldFlow, StreamLevel and a TimeStamp under "Array"), so it can be called again and again. The
 * restock handlers only act once that stored time has passed; they then set a new time and refill
 * through Init_sushi_counter or Addburgertochute. The init handlers hide the first object held
 * under a category and clone it to make the visible copies.
 */
using TimeStamps;
using CocosSharp;
using Utilities;
using Engine;
using Scene;
using Effects.Streaks;
using System;
using System.Collections.Generic;
using System.Linq;
using static ExtensionMethods.MyExtensions;

namespace BriroVia
{
    partial class Animations
    {
        /// <summary>
        /// Acts only when the chopstick is held by a parent named "Chopsticks". It tops the holder
        /// back up, turns touch back on for the copy listed just before the taken one, and then
        /// trims the level-wide count to 20.
        /// </summary>
        public static void Take_chopsticks(ObjectView straw) // animation for taking chopsticks
        {
            if (!straw.Object.Held)
                return;
            var p = (ObjectView)straw.GetParentNode();
            if (!p.Object.Name.IsEqualToString("Chopsticks"))
                return;
            straw.Object.StartMoving();
            DHObject lastOne = p.Object;
            Init_chopsticks((ObjectView)straw.GetParentNode());
            var chopsticksOnBase = lastOne.GetObjectsOn("Chopsticks") as Collections2.ObjectList;
            if (chopsticksOnBase.Count < 2)
                return;
            ObjectView find = null;
            // Index 0 is skipped because it is the hidden template. For the list [template, A, B,
            // straw, C], find ends as B's view. If straw is not listed, find ends as the last
            // entry's view.
            for (int i = 1; i < chopsticksOnBase.Count; i++)
            {
                DHObject referenceChopstick = chopsticksOnBase[i] as DHObject;
                if (referenceChopstick == straw.Object)
                    break;
                find = p.FindObjectView(referenceChopstick);
            }
            find?.SetTouchEnabled(true);

            // Sorting by ascending Y means the lowest chopsticks are removed first. With 23 in the
            // level, the loop removes three.
            var chopsticks = straw.RoomView.Level.FindObjectsByName(straw.Object.Name).OrderBy(v => v.Center.Y).ToList();
            while (chopsticks.Count > 20)
            {
                var state = new ChopstickState();
                DHObject first = chopsticks[0];
                state.View = straw.RoomView.FindViewForObject(first);
                // An object with no view is destroyed at once. One with a view gets a 0.5 s
                // ChopstickState animation instead, with OnDone as its callback.
                if (state.View == null)
                    first.Destroy();
                else
                    SceneNode.RunAnimationWithCallback(0.5, state.Tick, state.OnDone);
                chopsticks.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns without changing anything while an ObjectActions instance is active. The first
        /// sushi becomes the hidden, untouchable template, and every one of the 24 slots not yet
        /// claimed gets a faded-in copy.
        /// </summary>
        public static void Init_sushi_counter(ObjectView view)
        {
            var sequence = new ScaleOnlySequence();
            var actions = ObjectActions.GetInstance();
            if (actions != null && actions.IsActive())
                return;

            DHObject sushi_copy;
            Collections2.ObjectList sushis = (Collections2.ObjectList)view.Object.GetObjectsOn("Sushi");
            sushi_copy = (DHObject)sushis[0];

            ObjectView vw = view.FindObjectView(sushi_copy);
            vw.SetHidden(true);
            vw.SetTouchEnabled(false);
            sequence.View = null;
            int slots = 24;
            var free = new Dictionary<int, bool>(28);
            for (int i = 0; i < slots; i++)
                free[i] = true;
            // Entries from index 1 mark their SushiClone slot as taken. If clones hold slots 3 and
            // 7, the loop below creates 22 copies.
            for (int i = 1; i < sushis.Count; i++)
                free[(int)((DHObject)sushis[i]).Value("SushiClone")] = false;
            for (int i = 0; i < slots; i++)
            {
                if (!free[i])
                    continue;
                DHObject sushi = sushi_copy.Copy();
                sequence.View = new ObjectView(sushi);
                view.Hold(sequence.View, ("Sushi"));
                sushi.ValueValue("SushiClone", (double)i);
                sequence.View.SetOpacityValue(0f);
                SceneNode.RunAnimation(0.5, sequence.ApplyFullScale);
            }
            Arrange_sushi(view);
        }
        public static void Arrange_sushi(ObjectView view)
        {
            foreach (ObjectView sushi in view.GetSubviewList())
            {
                int sclone = (int)sushi.Object.Value("SushiClone");
                sushi.Object.State = (("Sushi" + (sclone / 4 + 1)));
                sushi.UpdateImage();
                // The x value is the column (sclone / 2) times 24, plus 9 for even clones; the y
                // value is -6 for odd clones and -14 for even ones. For sclone 5: state "Sushi2",
                // position (48, -6), layer 40. For sclone 4: state "Sushi2", position (57, -14),
                // layer 20.
                sushi.SetLogicalPosition(new CCPoint((sclone / 2 * 24 + ((sclone % 2 > 0) ? 0 : 9)), ((sclone % 2 > 0) ? (-6f) : (-14f))));
                sushi.Object.Center = sushi.GetLogicalPosition();
                sushi.layoutController.SetLayerIndex((sclone % 2 > 0) ? 40 : 20);
            }
        }
        /// <summary>
        /// The first call only stores a due time 34 s ahead. Later calls do nothing until that time
        /// has passed; then they store a new time 34 s ahead and refill the counter.
        /// </summary>
        public static void Restock_sushi(ObjectView view)
        {
            DateTime d;
            var arrtime = view.Object.ObjectValue("Array") as TimeStamp;
            if (arrtime == null)
            {
                d = DateTime.UtcNow;
                arrtime = new TimeStamp(d.AddSeconds(34));
                view.Object.ObjectValue("Array", arrtime);
                return;
            }
            var newtime = new TimeStamp(DateTime.UtcNow);
            if (newtime.ToDateTime() < arrtime.ToDateTime())
                return;
            d = DateTime.UtcNow;
            arrtime = new TimeStamp(d.AddSeconds(34));
            view.Object.ObjectValue("Array", arrtime);
            Init_sushi_counter(view);
        }
        /// <summary>
        /// Fills the holder up to 10 entries, the hidden template included. With 4 already present,
        /// 6 copies are made; with 10 or more, none. Each copy is marked "Held" and placed at half
        /// the width and a quarter of the height.
        /// </summary>
        public static void Init_chopsticks(ObjectView view)
        {
            var actions = ObjectActions.GetInstance();
            if (actions != null && actions.IsActive())
                return;

            DHObject chopball;
            var base2 = (Collections2.ObjectList)view.Object.GetObjectsOn("Chopsticks");
            chopball = (DHObject)base2[0];
            var vw = view.FindObjectView(chopball);
            vw.SetHidden(true);
            vw.SetTouchEnabled(false);
            ObjectView copyChopstick = null;
            var num = base2.Count;

            for (int i = num; i < 10; i++)
            {
                DHObject copyChopballz = chopball.Copy();
                copyChopstick = new ObjectView(copyChopballz);
                view.Hold(copyChopstick, ("Chopsticks"));
                copyChopballz.Position_state = ("Held");

                copyChopstick.UpdateImage();
                copyChopstick.Object.Center = new CCPoint((view.Object.Width / 2f), (view.Object.Height / 4f));
                copyChopstick.SetLogicalPosition(copyChopstick.Object.Center);
            }
        }

        // slurpee stuff below

        public static void Mall_slurpee_init(ObjectView view)
        {
            // Reuses the last ParticleEmitter found among the subviews. If there is none, it
            // creates one spanning the view minus 5 units of height, emitting FallingStreak
            // particles from the bottom center.
            ParticleEmitter particle = null;
            var view2 = view;
            foreach (SceneNode item in view2.GetSubviewList())
            {
                if (item is ParticleEmitter)
                    particle = item as ParticleEmitter;
            }
            if (particle == null)
            {
                particle = new ParticleEmitter(CGRect.Make(0f, 0f, view.Object.Width, view.Object.Height - 5f));
                view2.AddSubview(particle);
                particle.StartAtParticle(new CCPoint(view.Object.Width / 2f, 0f), typeof(FallingStreak), 10, 1f, ("Slurpee"));
            }
            if (view2.Object.Bool("shouldFlow"))
                particle.Start();
            else
                particle.Stop();
        }

        public static void Mall_slurpee_fill(ObjectView stream)
        {
            // A flow is wanted only when a mug sits on the stream under "Mugs" and its StreamLevel
            // is below 85. Ic_slurpee runs only when that wanted state differs from the stored
            // shouldFlow.
            bool shouldFlow = stream.Object.Bool("shouldFlow");
            DHObject mug = stream.Object.GetObjectOn("Mugs");
            bool flag = mug != null && mug.Value("StreamLevel") < 85f;
            if (shouldFlow != flag)
            {
                stream.Object.BoolValue("shouldFlow", flag);
                Ic_slurpee(stream);
            }
            foreach (SceneNode item in stream.GetSubviewList())
            {
                if (!(item is ObjectView))
                    continue;

                var ov = item as ObjectView;
                ObjectView me = stream;
                // The mug's rect is converted from its own parent's space into the stream's
                // parent's space, so both rects are compared in one coordinate space.
                if (flag && ov.Object.Movable && ov.Object.IsType("Mug") &&
                    CGRect.IntersectsRect(me.GetParentNode().ConvertRectFrom(ov.GetDisplayRect(), ov.GetParentNode()), me.GetDisplayRect()))
                    Ic_slurpee_fillFrom(ov, me);
            }
        }

        /// <summary>
        /// The first call stores a due time 4 s ahead. After that, each firing waits 11 s before
        /// the next. When fewer than two "Burgers" objects exist in the level, nothing is
        /// restocked.
        /// </summary>
        public static void Restock_burgers(ObjectView view)
        {
            System.DateTime d;
            TimeStamp arrtime = view.Object.ObjectValue("Array") as TimeStamp;
            if (arrtime == null)
            {
                d = DateTime.UtcNow;
                arrtime = new TimeStamp(d.AddSeconds(4));
                view.Object.ObjectValue("Array", arrtime);
                return;
            }
            var newtime = new TimeStamp(DateTime.UtcNow);
            if (newtime.ToDateTime() < arrtime.ToDateTime())
                return;
            d = DateTime.UtcNow;
            arrtime = new TimeStamp(d.AddSeconds(11));
            view.Object.ObjectValue("Array", arrtime);
            List<DHObject> burgers = view.RoomView.Level.FindObjectsByName("Burgers");
            uint num = (uint)burgers.Count;
            if (num <= 1)
                return;
            int i = 0;
            while (i < (num - 1))
            {
                // This is a Fisher–Yates shuffle: position i is swapped with a random index from i
                // to num - 1.
                int num3 = i + (int)(PlatformHelper.NextRandom() % (int)(num - i));
                DHObject burgerbase = burgers[i];
                burgers[i] = burgers[num3];
                burgers[num3] = burgerbase;
                i++;
            }

            // Only objects that have an ObjectView are tried. The loop stops at the first chute
            // that accepts a burger, so each firing adds at most one burger.
            foreach (var c in burgers)
                if (view.RoomView.FindViewForObject(c) is ObjectView chute && Addburgertochute(chute))
                    break;
        }

        /// <summary>
        /// Returns false when more than 3 burgers are already held (the template counts). Otherwise
        /// it clones the first burger at 90% scale and full transparency, and fades it in over 0.3
        /// s.
        /// </summary>
        public static bool Addburgertochute(ObjectView chute)
        {
            var state = new BurgerChuteState();
            int num = ((Collections2.ObjectList)chute.Object.GetObjectsOn("Burgers")).Count;
            DHObject copyfrombase;
            if (num > 3)
                return false;
            copyfrombase = ((Collections2.ObjectList)chute.Object.GetObjectsOn("Burgers"))[0] as DHObject;
            chute.FindObjectView(copyfrombase);
            DHObject copybase = copyfrombase.Copy();
            state.View = new ObjectView(copybase);
            chute.Hold(state.View, ("Burgers"));
            copybase.Center = new CCPoint((chute.Object.Width / 2f) + 21f, chute.Object.Height - 57f);
            state.View.SetLogicalPosition(copybase.Center);
            state.View.ApplyUniformScale(0.9f);
            state.View.SetOpacityValue(0f);
            SceneNode.RunAnimation(0.3, state.ApplyFullScale);
            // With num = 1, Step is 3, the offset runs for 0.9 s and the layer index is 900. With
            // num = 3, Step is 1, the offset runs for 0.3 s and the layer index is 700.
            state.Step = 4 - num;
            state.View.layoutController.SetLayerIndex(1000 - num * 100);
            SceneNode.RunAnimationCore(0.3 * state.Step, 0d, Easing.EaseType.CurveEaseIn, state.OffsetView, null);

            return true;
        }
    }
}
