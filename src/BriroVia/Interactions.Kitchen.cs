/*
 * Static interaction handlers for kitchen and classroom props, each taking the moved view and the
 * view it meets (or their model objects) and mostly returning a bool. The subview checks only test
 * a local point against height thresholds; the other handlers first run guard checks and return
 * false when one fails. On success they attach the item with Hold under a slot key, set
 * Position_state or State followed by UpdateImage, move Center and depth or layer index, and play
 * a sound. Salt and Salt_stop pair up: one turns the shaker while pouring, the other clears that
 * rotation.
 */
using System;
using CocosSharp;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using Java.Security;
using Microsoft.Xna.Framework.Audio;
using Android.Media;
using Android.Widget;
using NVorbis;
using System.Linq;
using Android.OS;
using ExtensionMethods;
using Markers;
using Resources;
using Scene;

namespace BriroVia
{
    partial class Interactions
    {
        /// <summary>
        /// Points below Y 75 always count; from 75 up to 205 they count only when X is at least
        /// 180. For example, (200,150) returns true and (100,150) returns false.
        /// </summary>
        public static bool Ambulance_subview_check(ObjectView chair, CCPoint p)
        {
            if (p.Y < 75f)
            {
                return true;
            }
            if (p.X < 180f)
            {
                return false;
            }
            return p.Y < 205f;
        }
        public static bool Schoolbus_subview_check(ObjectView chair, CCPoint p)
        {
            return p.Y < 180f;
        }
        /// <summary>
        /// The limit depends on the bag's height: for a bag 100 high, points below Y 60 count.
        /// </summary>
        public static bool Schoolbag_subview_check(ObjectView bag, CCPoint p)
        {
            if (p.Y < bag.Object.Height - 40f)
            {
                return true;
            }
            return false;
        }
        public static bool Mopbucket_subview_check(ObjectView bag, CCPoint p)
        {
            if (p.Y < 70f)
            {
                return true;
            }
            return false;
        }
        public static bool Tray_subview_check(ObjectView bag, CCPoint p)
        {
            if (p.Y < 24f)
            {
                return true;
            }
            return false;
        }
        public static bool Vase_subview_check(ObjectView bag, CCPoint p)
        {
            if (p.Y < 2f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lowers a Plate by 8 units; any other type is left in place, but the handler still
        /// returns true.
        /// </summary>
        public static bool Plate_hack(ObjectView Object, ObjectView subject)
        {
            if (Object.Object.IsType("Plate"))
            {
                Object.Object.Center = new CCPoint(Object.Object.Center.X, Object.Object.Center.Y - 8f);
            }
            return true;

        }
        /// <summary>
        /// The drop sound plays for any object. Only a Plate holding no subviews switches to the
        /// plate_stand image and is lowered 2 units.
        /// </summary>
        public static bool Plate_stand(ObjectView Object, ObjectView subject)
        {
            Object.PlayDropSound();
            if (Object.Object.IsType("Plate") && Object.GetSubviewList().Count <= 0)
            {
                Object.Object.Position_state = "plate_stand";
                Object.UpdateImage();
                Object.Object.Center = new CCPoint(Object.Object.Center.X, Object.Object.Center.Y - 2f);
            }
            return true;
        }
        public static bool Mixer_bowl_hold(ObjectView bowl, ObjectView mixer)
        {
            mixer.Hold(bowl, "mixer");
            bowl.PlayDropSound();
            return true;
        }

        /// <summary>
        /// Rejects the pair when the shaker is already interacting with a different food, or when
        /// it is held by something that is not a Thing_brain.
        /// </summary>
        public static bool Salt(ObjectView food, ObjectView shaker)
        {
            NegativeTurnRotator rotator = new NegativeTurnRotator();
            rotator.target = shaker;
            if (shaker.InteractingWith != null && shaker.InteractingWith != food)
            {
                return false;
            }
            if (shaker.Object.Held && !shaker.Object.Held_by.IsType("Thing_brain"))
            {
                return false;
            }
            // Sound plays only while the shaker moves with negative Vector_y and its salt_level is
            // above zero.
            if (shaker.Object.Vector_y < 0f && shaker.Object.Value("salt_level") > 0f)
            {
                shaker.PlaySound();
            }
            // The current Vector_y is written under salt_level on every accepted call, before the
            // 0.3 second turn animation starts.
            shaker.Object.ValueValue("salt_level", shaker.Object.Vector_y);
            SceneNode.RunAnimation(0.3, rotator.TurnBackward);
            return true;
        }
        /// <summary>
        /// Runs a 0.3 second animation that clears the rotation Salt applied.
        /// </summary>
        public static void Salt_stop(ObjectView shaker)
        {
            SaltStopState state = new SaltStopState();
            state.target = shaker;
            SceneNode.RunAnimation(0.3, state.ClearRotation);
        }

        /// <summary>
        /// Accepts food passing one of three checks: two type tests and one name test against
        /// resource strings.
        /// </summary>
        public static bool Put_in_pot(ObjectView food, ObjectView pot)
        {
            CenterThenScaleSequence sequence = new CenterThenScaleSequence();
            sequence.target = food;
            if (food.Object.IsType(ResourceDecoder.ReadResourceString(29608))
                || food.Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString(28586))
                || food.Object.IsType(ResourceDecoder.ReadResourceString(29622)))
            {
                pot.PlaySound();
                pot.Hold(food, "pot");
                // X is fixed at 18, and Y sits a quarter of the food's height below the pot's top:
                // for a pot 60 high and food 20 high, Y is 55.
                food.Object.Center = new CCPoint(18f, (float)pot.Object.Height - (float)food.Object.Height / 4f);
                // The eased 0.3 second centre-and-scale runs first, then ResetOrDestroy runs as
                // the completion step.
                SceneNode.RunAnimationCore(0.3, 0.0, Easing.EaseType.EaseOut, sequence.CenterAndScale, sequence.ResetOrDestroy);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up the bug_splash sound through the room view and returns false.
        /// </summary>
        public static bool Garden_splash(ObjectView v1, ObjectView v2)
        {
            v1.RoomView.GetSound("bug_splash", false);
            return false;
        }

        public static bool Bread_in_toaster(ObjectView bread, ObjectView toaster)
        {
            string text;
            float offsetX;
            CCPoint queryLocalPoint;
            // The bread's top corner (0, height) is converted into toaster space. Bread whose top
            // lies above half the toaster's height is refused.
            if (bread.ConvertPointBetween(new CCPoint(0f, bread.Object.Height), toaster).Y > toaster.Object.Height / 2f)
            {
                return false;
            }
            // The toaster has two slots named by resource strings; when both already hold
            // something, the bread is refused.
            if (((Collections2.ObjectList)toaster.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(18916))).Count > 0
                && ((Collections2.ObjectList)toaster.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(18934))).Count > 0)
            {
                return false;
            }
            // The first slot is chosen when it is free, otherwise the second. Each slot has its
            // own local point and layer offset.
            if (((Collections2.ObjectList)toaster.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(18916))).Count <= 0)
            {
                text = ResourceDecoder.ReadResourceString(18916);
                queryLocalPoint = new CCPoint(26f, 7f);
                offsetX = -10f;
            }
            else
            {
                text = ResourceDecoder.ReadResourceString(18934);
                queryLocalPoint = new CCPoint(32f, 5f);
                offsetX = -30f;
            }
            toaster.Hold(bread, text);
            // Any value other than EmptyMarker under that key raises the placement point by 13
            // units.
            if (!(toaster.Object.ObjectValue(ResourceDecoder.ReadResourceString(18896)) is EmptyMarker))
            {
                queryLocalPoint = new CCPoint(queryLocalPoint.X, queryLocalPoint.Y + 13f);
            }

            // Logical position and model Center get the same point, so the view and the model
            // agree.
            bread.SetLogicalPosition(queryLocalPoint);
            bread.Object.Center = queryLocalPoint;
            bread.layoutController.SetLayerIndex((int)offsetX);
            bread.SetTouchEnabled(true);

            return true;
        }

        public static bool Bookshelf(ObjectView Object, ObjectView subject)
        {
            Object.PlayDropSound();
            // Only objects of the resource-named type switch to the bookshelf image. The drop
            // sound plays regardless.
            if (Object.Object.IsType(ResourceDecoder.ReadResourceString(29496)))
            {
                Object.Object.Position_state = "bookshelf";
                Object.UpdateImage();
            }
            return true;
        }
        public static bool Bookshelf_test(DHObject Object, DHObject subject)
        {
            return true;
        }
        /// <summary>
        /// Accepts only targets of type Pencil_box.
        /// </summary>
        public static bool Return_pencil_test(DHObject Object, DHObject subject)
        {
            if (!Object.IsType("Pencil_box")) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The pencil takes the box's logical position, and its depth is set one below the box's.
        /// Its layer index is that depth times 200.
        /// </summary>
        public static bool Return_pencil(ObjectView pencil, ObjectView box)
        {
            pencil.Object.Position_state = "pencil_case";
            pencil.UpdateImage();
            pencil.Object.Center = new CCPoint(box.GetLogicalPosition().X, box.GetLogicalPosition().Y);
            pencil.Object.Depth = box.Object.Depth - 1;
            pencil.layoutController.SetLayerIndex((int)(pencil.Object.Depth * 200f));
            // Wide pencils are shrunk to 50 units: a width of 80 gives a ratio of 0.625.
            if (pencil.Object.Width > 50f)
            {
                float ratio = 50f / pencil.Object.Width;
                pencil.ApplyUniformScale(ratio);
            }
            box.PlaySound();
            // Destruction waits 0.25 seconds, after the sound starts and the pencil_case image is
            // set.
            pencil.ScheduleOnce(pencil.Destroy, 0.25f);
            return true;
        }

        /// <summary>
        /// Rejects tissues moving faster than 80 and people whose Nostrils slot is already
        /// occupied.
        /// </summary>
        public static bool Blow_nose(ObjectView person, ObjectView tissue)
        {
            if (tissue.Object.MovingSpeed() > 80.0)
            {
                return false;
            }
            if (person.Object.GetObjectOn("Nostrils") != null)
            {
                return false;
            }
            // A nostrils_y of zero falls back to 65. Non-zero values are truncated to int.
            int nostrilsY = (int)person.Object.Value("nostrils_y");
            if (nostrilsY == 0)
            {
                nostrilsY = 65;
            }
            // The target is a 2x2 square at the horizontal middle: for a person 40 wide it spans X
            // 19 to 21.
            CGRect noseRect = CGRect.Make((float)person.Object.Width / 2f - 1f, nostrilsY, 2f, 2f);
            if (!CGRect.IntersectsRect(tissue.GetParentNode().ConvertRectBetween(tissue.GetDisplayRect(), person), noseRect))
            {
                return false;
            }
            // Sound and the in_hand state start only when the tissue is not already playing, so
            // repeated calls don't restart them. The call still returns true.
            if (!tissue.SoundPlaying)
            {
                tissue.PlaySound();
                tissue.Object.State = "in_hand";
                tissue.UpdateImage();
            }
            return true;
        }
        public static bool Perspective_drag(ObjectView person, ObjectView v)
        {
            if (!person.Object.IsType("Thing_brain") && !person.Object.IsType("Watching"))
            {
                return false;
            }
            DHObject dhobject = person.Object;
            // The model Center is moved to the view's logical position only while MoveToSurface
            // and the front_z test run, then restored.
            CCPoint savedCenter = dhobject.Center;
            dhobject.Center = person.GetLogicalPosition();
            DHObject surface = dhobject.MoveToSurface();
            float centerY = dhobject.Center.Y;
            float frontZ = dhobject.Value("front_z");
            // With no surface, a non-zero front_z greater than the centre Y becomes the depth.
            if (surface == null && frontZ != 0f && frontZ > centerY)
            {
                dhobject.Depth = frontZ;
            }
            dhobject.Center = savedCenter;
            float scale = 1f;
            // Without a surface, or with a zero top_persp, scale stays 1 and the layer index is
            // fixed at 400000.
            if (surface == null || surface.Value("top_persp") == 0f)
            {
                person.layoutController.SetLayerIndex(400000);
            }
            else
            {
                // A non-zero floor depth from the room acts as a lower bound: depth is raised to
                // one past it.
                int floorIndex = person.RoomView.GetDepthAt(person.GetLogicalPosition());
                if (floorIndex != 0 && dhobject.Depth < floorIndex)
                {
                    dhobject.Depth = floorIndex + 1;
                }
                float topPersp = surface.Value("top_persp");
                float bottomPersp = surface.Value("bottom_persp");
                float surfaceTop = surface.Center.Y - surface.Height / 2f;
                // Linear interpolation between top_persp and bottom_persp across the surface
                // height. With top 0.5, bottom 1.0, surface centre Y 200 and height 100, the top
                // edge is 150, so depth 175 gives 0.5 + 25/100 × 0.5 = 0.625.
                scale = topPersp + (dhobject.Depth - surfaceTop) / surface.Height * (bottomPersp - topPersp);
                // Depth is recomputed as logical Y plus half the scaled height. If that drops
                // under the floor depth, it is clamped again and the scale is recomputed from the
                // clamped depth.
                dhobject.Depth = person.GetLogicalPosition().Y + person.Object.Height * scale / 2f;
                if (floorIndex != 0 && dhobject.Depth < floorIndex)
                {
                    dhobject.Depth = floorIndex + 1;
                    scale = topPersp + (dhobject.Depth - surfaceTop) / surface.Height * (bottomPersp - topPersp);
                }
                person.layoutController.SetLayerIndex((int)(dhobject.Depth * 200f));
            }
            // The scale applied is also stored under object_persp. The handler returns false even
            // after adjusting.
            person.ApplyUniformScale(scale);
            dhobject.ValueValue("object_persp", scale);
            return false;
        }

        public static bool Coffee_pot_dock(ObjectView phone, ObjectView dock)
        {
            // The phone is held under the Coffee_pot_dock key, and the phone's drop sound plays.
            dock.Hold(phone, "Coffee_pot_dock");
            phone.PlayDropSound();
            return true;
        }
        public static bool Dock_phone(ObjectView phone, ObjectView dock)
        {
            // The same pairing held under Dial_coffee instead plays the dock's own sound.
            dock.Hold(phone, "Dial_coffee");
            dock.PlaySound();
            return true; 
        }
    }
}
