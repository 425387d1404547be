/*
 * Static handlers that toggle and animate room objects through flags and values stored on each
 * view's Object. Lamp flips an "off" flag and picks the image state to match. The slurpee handlers
 * find or create a ParticleEmitter subview and keep it running or stopped in line with the "off"
 * flag. Ic_slurpee_fill passes each movable cup that overlaps the dispenser to
 * Ic_slurpee_fillFrom, and Ic_slurpee_cup redraws a cup's fill from its stored level and colour
 * values.
 */
using System.Linq;
using CocosSharp;
using System;
using Shapes;
using Effects.Bars;

namespace BriroVia
{
    partial class Animations
    {

        public static void Lamp(ObjectView objectView)
        {
            // Acts on the view named "Swing" in the same room rather than on objectView itself.
            var v = objectView.RoomView.FindViewByName("Swing");

            v.Object.BoolValue("off", !v.Object.Bool("off"));

            if (v.Object.Bool("off"))
                v.Object.State = "light-off";
            else
                v.Object.State = "";

            // The new State is only shown once the image is rebuilt.
            v.UpdateImage();
        }

        public static void Fishfood(ObjectView view)
        {
            ParticleEmitter e = null;
            // If several emitters exist, the last one in the list is kept.
            foreach (var el in view.GetSubviewList())
            {
                if (el is ParticleEmitter)
                    e = (ParticleEmitter)el;
            }
            if (e == null)
            {
                // Created only on the first call; later calls reuse the existing emitter and leave
                // it as it is.
                e = new ParticleEmitter(view.GetContentRect());
                view.AddSubview(e);
                e.StartAtParticle(new CocosSharp.CCPoint(10, 10), typeof(ParticleView), 5, 5);
            }
            view.Object.BoolValue("off", false);
        }

        public static void Ic_slurpee_cup(ObjectView view)
        {
            var fillHeight = view.Object.Value("level");
            // A level of zero returns early and leaves any existing fill polygon unchanged.
            if (fillHeight == 0)
                return;

            var fillPolygon = view.Children.LastOrDefault(child => child is PolygonNode) as PolygonNode;
            if (fillPolygon == null)
            {
                fillPolygon = new PolygonNode(view.GetContentRect());
                view.AttachChild(fillPolygon);
            }

            // A level of 110 gives 1, where the top edge runs from (-12,18) to (12,18); at 0 the
            // shape collapses onto the bottom edge at y = -18.
            var fillPerc = fillHeight / 110;
            var fillPoints = new CocosSharp.CCPoint[]
                {
                    new CocosSharp.CCPoint(-6, -18),
                    new CocosSharp.CCPoint(8, -18),
                    new CocosSharp.CCPoint(8 + 4 * fillPerc, -18 + 36 * fillPerc),
                    new CocosSharp.CCPoint(-6 - 6 * fillPerc, -18 + 36 * fillPerc)
                };

            fillPolygon.SetPoints(fillPoints);
            // The stored red, green and blue values are inverted, and the fill is drawn at 0.9
            // alpha.
            fillPolygon.SetFillColor(new CocosSharp.CCColor4F(1 - view.Object.Value("red"), 1 - view.Object.Value("green"), 1 - view.Object.Value("blue"), 0.9f));
        }

        public static void Ic_slurpee(ObjectView view)
        {
            ParticleEmitter pe = null;
            foreach (var child in view.GetSubviewList())
            {
                if (!(child is ParticleEmitter))
                    continue;
                pe = (ParticleEmitter)child;
            }

            // A true "off" flag goes with a running emitter; this branch starts it and the other
            // stops it.
            if (pe.Stopped())
            {
                view.Object.BoolValue("off", true);
                pe.Start();
                return;
            }

            pe.Stop();
            view.Object.BoolValue("off", false);
        }

        public static void Ic_slurpee_init(ObjectView view)
        {
            ParticleEmitter pe = null;
            foreach (var child in view.GetSubviewList())
            {
                if (!(child is ParticleEmitter))
                    continue;
                pe = (ParticleEmitter)child;
            }
            if (pe == null)
            {
                pe = new ParticleEmitter(CGRect.Make(0, view.Object.Height / 2f, view.Object.Width, view.Object.Height / 2f));
                view.AddSubview(pe);
                pe.StartAtParticle(
                    new CocosSharp.CCPoint(view.Object.Width / 2f, 0),
                    typeof(GrowingBar), 10, 1, "ic_game_liquid");
            }

            // Brings the emitter in line with the saved flag, so a reloaded object resumes its
            // previous state.
            if (view.Object.Bool("off"))
                pe.Start();
            else
                pe.Stop();
        }

        public static void Ic_slurpee_fill(ObjectView shower)
        {
            // Cups are only filled while the flag is true, which is when the emitter is running.
            if (!shower.Object.Bool("off"))
                return;

            foreach (var node in shower.RoomView.GetSubviewList())
            {
                if (ReferenceEquals(shower, node))
                    continue;

                // The cast expects every other subview of the room to be an ObjectView.
                var child = (ObjectView)(object)node;
                if (!child.Object.Movable)
                    continue;
                if (!child.Object.IsType("ic_slurpee_cup"))
                    continue;

                // The cup's rectangle is converted into the dispenser's parent space, so that both
                // rectangles are compared in the same coordinates.
                var childRect = shower.GetParentNode().ConvertRectFrom(child.GetDisplayRect(), child.GetParentNode());

                if (!CGRect.IntersectsRect(childRect, shower.GetDisplayRect()))
                    continue;

                Ic_slurpee_fillFrom(child, shower);
            }
        }
    }
}
