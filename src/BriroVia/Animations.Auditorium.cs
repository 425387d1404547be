/*
 * Sets up and runs the interactive props of one room: holders refilled with cloned items, stage
 * backdrops, a lever that cycles them, a light switch, a piano, a music toggle and a bell. The
 * holder fillers share one pattern: the first object on a named slot becomes a hidden, untouchable
 * template, and copies are held on that slot until a target count is reached. Take_syringe calls
 * Init_pencil_box to refill the box after a pencil leaves it, then caps how many pencils exist.
 * Change_backdrop advances the "stage_set" value that Init_stage_backdrop reads to choose which
 * backdrop starts raised.
 */
using System.Collections.Generic;
using System.Linq;
using App.Options;
using CocosSharp;
using Collections2;
using Easing;
using Engine;
using HomeLayout.Scenes;
using ExtensionMethods;
using Scene;
using Utilities;

namespace BriroVia
{
    internal partial class Animations
    {
        public static void Take_syringe(ObjectView pencil)
        {
            // Only a pencil that is still held and whose parent is named "pencil_holder" is taken
            // out; any other case returns without changes.
            if (pencil.Object.Held)
            {
                if (!(((ObjectView)pencil.GetParentNode()).Object.Name.IsEqualToString("pencil_holder")))
                    return;

                pencil.Object.StartMoving();

                // The box is refilled after the pencil starts moving, so the refill counts the
                // pencil being taken along with those still in the box.
                Init_pencil_box((ObjectView)pencil.GetParentNode());

                var desktop_items = pencil.RoomView.Level;
                var pencils = desktop_items.FindObjectsByName(pencil.Object.Name);

                // Every pencil in the level is ordered by the cached sort key, so the front of the
                // list holds the pencils that are removed first.
                var pencils_ordered = ((IEnumerable<DHObject>)pencils).OrderBy<DHObject, object>(SortKeyCache.Default.ReadSecondState).ToList();

                // Each pass removes the front pencil until seven remain. For example, with 9
                // pencils the first two in sort order are faded out or destroyed.
                while (pencils_ordered.Count > 7)
                {
                    var top_pencil = pencils_ordered[0];

                    var fading = new MarkDestroyedAndFade();
                    fading.View = pencil.RoomView.FindViewForObject(top_pencil);

                    // A pencil with a view fades over half a second and is destroyed when the
                    // animation completes; one without a view is destroyed at once.
                    if (fading.View != null)
                        SceneNode.RunAnimationWithCallback(0.5, fading.FadeAndMark, fading.DestroyOnComplete);
                    else
                        top_pencil.Destroy();

                    pencils_ordered.RemoveAt(0);
                }
            }
        }

        public static void Ic_init_cone_stack(ObjectView view)
        {
            ObjectActions.GetInstance();

            // The first object on the slot is used as the template, so the holder must already
            // carry at least one cone.
            var objects_on = view.Object.GetObjectsOn("cone_holder") as ObjectList;
            var last = objects_on[0] as DHObject;
            var last_view = view.FindObjectView(last);
            last_view.SetHidden(true);
            last_view.SetTouchEnabled(false);

            // Starting from the current count means nothing is added once five or more cones are
            // on the holder; with 2 cones, three copies are added.
            for (var i = objects_on.Count; i < 5; i++)
            {
                var clone = last.Copy();
                var clone_view = new ObjectView(clone);
                view.Hold(clone_view, "cone_holder");
            }
        }

        public static void Ic_init_cup_stack(ObjectView view)
        {
            ObjectActions.GetInstance();

            var objects_on = view.Object.GetObjectsOn("cup_holder") as ObjectList;
            var last = objects_on[0] as DHObject;
            var last_view = view.FindObjectView(last);
            last_view.SetHidden(true);
            last_view.SetTouchEnabled(false);

            // Count the objects on the holder that are not still moving
            var count = 0;
            foreach (DHObject obj in objects_on)
            {
                if (!obj.Moving)
                    count++;
            }

            for (var i = count; i < 10; i++)
            {
                var clone = last.Copy();
                // Each copy gets the current time as its "Datestamp".
                clone.ObjectValue("Datestamp", System.DateTime.UtcNow);

                var clone_view = new ObjectView(clone);
                view.Hold(clone_view, "cup_holder");
            }
        }

        public static void Ic_init_straws(ObjectView view)
        {
            ObjectActions.GetInstance();

            var objects_on = view.Object.GetObjectsOn("straw_holder") as ObjectList;
            var last = objects_on[0] as DHObject;
            var last_view = view.FindObjectView(last);
            last_view.SetHidden(true);
            last_view.SetTouchEnabled(false);

            for (var i = objects_on.Count; i < 10; i++)
            {
                var clone = last.Copy();

                var clone_view = new ObjectView(clone);
                view.Hold(clone_view, "straw_holder");
                // Every straw copy is placed at the middle of the holder and marked "held" before
                // its image is refreshed, so it shows in its held state.
                clone_view.SetLogicalPosition(new CCPoint(view.Object.Width / 2, view.Object.Height / 2));

                clone.Position_state = "held";
                clone_view.UpdateImage();
            }
        }

        public static void Init_pencil_box(ObjectView view)
        {
            ObjectActions.GetInstance();

            var objects_on = view.Object.GetObjectsOn("pencil_holder") as ObjectList;
            var last = objects_on[0] as DHObject;
            var last_view = view.FindObjectView(last);
            last_view.SetHidden(true);
            last_view.SetTouchEnabled(false);

            // The box is filled up to twenty pencils, each with a fresh "Datestamp" and centred on
            // the holder.
            for (var i = objects_on.Count; i < 20; i++)
            {
                var clone = last.Copy();

                var clone_view = new ObjectView(clone);
                view.Hold(clone_view, "pencil_holder");
                clone_view.Object.ObjectValue("Datestamp", System.DateTime.UtcNow);

                // The object's Center and the view's logical position are both set, so model and
                // view agree on where the pencil sits.
                clone_view.Object.Center = new CCPoint(view.Object.Width / 2, view.Object.Height / 2);
                clone_view.SetLogicalPosition(clone_view.Object.Center);

                clone.Position_state = "held";
                clone_view.UpdateImage();
            }
        }

        public static void Init_stage_backdrop(ObjectView view)
        {
            // The four backdrops are handled in a fixed order, and a missing one ends the method,
            // so the backdrops after it are not set up either.
            ObjectView scene_image = view.RoomView.FindViewByName("stage_image");
            if (scene_image == null)
                return;

            view.AddSubview(scene_image);
            view.SetTouchSwallowed(true);
            // The x value right-aligns the image with the stage (for example, a width of 800 and
            // an image 300 wide give 650), and y = -100 parks it below the stage.
            scene_image.SetLogicalPosition(new CCPoint(view.GetContentRect().Size.Width - scene_image.GetDisplayRect().Size.Width / 2, -100));
            // Only the backdrop whose index (1 to 4) matches "stage_set" is raised, with its top
            // edge at the top of the stage; a value of 0 leaves every backdrop lowered.
            if (view.Object.Value("stage_set") == 1)
                scene_image.SetLogicalPosition(new CCPoint(scene_image.GetLogicalPosition().X, CGRect.GetMaxY(view.GetContentRect()) - scene_image.Object.Height / 2));

            scene_image = view.RoomView.FindViewByName("beachbackdrop");
            if (scene_image == null)
                return;

            view.AddSubview(scene_image);
            scene_image.SetLogicalPosition(new CCPoint(view.GetContentRect().Size.Width - scene_image.GetDisplayRect().Size.Width / 2, -100));
            if (view.Object.Value("stage_set") == 2)
                scene_image.SetLogicalPosition(new CCPoint(scene_image.GetLogicalPosition().X, CGRect.GetMaxY(view.GetContentRect()) - scene_image.Object.Height / 2));

            scene_image = view.RoomView.FindViewByName("beachbackdrop_winter");
            if (scene_image == null)
                return;

            view.AddSubview(scene_image);
            scene_image.SetLogicalPosition(new CCPoint(view.GetContentRect().Size.Width - scene_image.GetDisplayRect().Size.Width / 2, -100));
            if (view.Object.Value("stage_set") == 3)
                scene_image.SetLogicalPosition(new CCPoint(scene_image.GetLogicalPosition().X, CGRect.GetMaxY(view.GetContentRect()) - scene_image.Object.Height / 2));

            scene_image = view.RoomView.FindViewByName("beachbackdrop_safari");
            if (scene_image == null)
                return;

            view.AddSubview(scene_image);
            scene_image.SetLogicalPosition(new CCPoint(view.GetContentRect().Size.Width - scene_image.GetDisplayRect().Size.Width / 2, -100));
            if (view.Object.Value("stage_set") == 4)
                scene_image.SetLogicalPosition(new CCPoint(scene_image.GetLogicalPosition().X, CGRect.GetMaxY(view.GetContentRect()) - scene_image.Object.Height / 2));
        }

        public static void Change_backdrop(ObjectView lever)
        {
            var state = new BackdropState();
            state.Header = lever;
            state.Container = state.Header.RoomView.FindViewByName("stage_set");

            System.DateTime now = System.DateTime.UtcNow;

            // A second pull within two seconds of the last recorded pull is ignored, and the
            // timestamp is only renewed for a pull that goes ahead.
            var last_moved = state.Header.Object.ObjectValue("last_moved")?.nullable_datetime() as System.DateTime?;

            if (last_moved.HasValue)
            {
                var seconds_since_last_moved = now.Subtract(last_moved.Value);

                if (seconds_since_last_moved.TotalSeconds < 2)
                    return;
            }

            state.Header.Object.ObjectValue("last_moved", now);

            // Moving the pivot to the top-left corner and placing the lever at Center.X - Width/2,
            // Center.Y + Height/2 keeps it where it was on screen while its animation turns around
            // that corner.
            state.Header.layoutController.SetPivot(new CCPoint(0, 1));
            state.Header.SetLogicalPosition(new CCPoint(state.Header.Object.Center.X - state.Header.Object.Width / 2, state.Header.Object.Center.Y + state.Header.Object.Height / 2));

            SceneNode.RunAnimationCore(0.5, 0, EaseType.easeInSine, state.ShowHeader, state.StartHeaderTimer);

            state.Header.PlaySound();
            state.Container.PlaySound();

            // The old stage is kept in LayoutMode for the slot animation, and the new one wraps
            // after 4, so 3 becomes 4 and 4 becomes 0.
            state.Stage = (int)state.Container.Object.Value("stage_set");
            state.LayoutMode = state.Stage;
            state.Stage = (state.Stage + 1) % 5;

            state.Container.Object.ValueValue("stage_set", (double)state.Stage);

            state.LeftSlot = state.Container.RoomView.FindViewByName("stage_image");
            state.TopSlot = state.Container.RoomView.FindViewByName("beachbackdrop");
            state.RightSlot = state.Container.RoomView.FindViewByName("beachbackdrop_winter");
            state.BottomSlot = state.Container.RoomView.FindViewByName("beachbackdrop_safari");

            // The four backdrop views are gathered so the 1.9-second animation can move the old
            // backdrop and the new one.
            SceneNode.RunAnimation(1.9, state.LayoutSlots);
        }

        public static void Lightswitch_init(ObjectView objectView)
        {
            var lever = objectView.RoomView.FindViewByName("lever");
            if (lever == null)
                return;

            // The lever is fully opaque while the switch is off and hidden while it is on.
            lever.SetOpacityValue(1);

            if (objectView.Object.Bool("on"))
                lever.SetOpacityValue(0);
        }

        public static void Lightswitch(ObjectView objectView)
        {
            ObjectView light_switch = objectView.RoomView.FindViewByName("lightswitch");

            // The "on" flag lives on the view named "lightswitch", whichever view called the
            // method, and the lever then reflects the new state.
            light_switch.Object.BoolValue("on", !light_switch.Object.Bool("on"));

            ObjectView lever = objectView.RoomView.FindViewByName("lever");

            if (lever != null)
            {
                lever.SetOpacityValue(1);

                if (light_switch.Object.Bool("on"))
                    lever.SetOpacityValue(0);
            }
        }

        public static void Play_piano(ObjectView piano)
        {
            List<string> notes = new List<string>() { "c_chord", "d_chord", "e_chord", "f_chord", "g_chord" };

            // One of the five chords is chosen at random and played at 0.35 volume.
            piano.RoomView.GetSound(notes[PlatformHelper.NextRandom() % notes.Count], false).Volume = 0.35f;
        }

        public static void Auditorium_togglemusic(ObjectView v)
        {
            var music = DeviceReport.GetCachedObject("auditorium_music");

            // Only "Request" switches the music off, and that also loads the "Music_off" plot on
            // the parent room layer; any other value sets it back to "Request".
            if (music.String("music").IsEqualToString("Request"))
            {
                music.StringValue("music", "Music_off");
                ((RoomLayer)v.RoomView.GetParentNode()).LoadPlot("Music_off", false);
            }
            else
            {
                music.StringValue("music", "Request");
            }

            // The room sound is then refreshed through the view that shows the cached music
            // object.
            Roomsound(v.RoomView.FindViewForObject(music));
        }

        public static void School_bell_init(ObjectView bell)
        {
            var temp = bell.RoomView.FindViewByName("schoolbell_tongue");
            bell.AddSubview(temp);
            // The tongue is anchored at its own origin corner at offset (42, 8) inside the bell,
            // and the bell's pivot sits at its horizontal centre, 5% of its height from its origin
            // edge.
            temp.layoutController.SetPivot(new CCPoint(0, 0));
            temp.SetLogicalPosition(new CCPoint(42, 8));
            bell.layoutController.SetPivot(new CCPoint(0.5f, 0.05f));
        }

        public static void School_bell(ObjectView bell)
        {
            var the_bell = new BellState();
            the_bell.SecondView = bell;

            // While the bell's sound is still playing, a new ring is ignored, so the swing and the
            // dog reaction cannot stack.
            if (the_bell.SecondView.SoundPlaying)
                return;

            the_bell.SecondView.PlaySound();

            Bother_dog(the_bell.SecondView);

            the_bell.TitleView = the_bell.SecondView.RoomView.FindViewByName("schoolbell_tongue");

            // A short 0.04-second linear step starts the bell sequence, and StartFadeIn runs when
            // that step completes.
            SceneNode.RunAnimationCore(0.04, 0, EaseType.linear, the_bell.PlayStartupSequence, the_bell.StartFadeIn);
        }
    }
}
