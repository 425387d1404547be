/*
 * Static interaction handlers run when one scene object is applied to another: putting a person on
 * a table, putting people and pets to sleep or waking them, sending an object into a tube, blowing
 * bubbles, and hanging clothes or towels. Each handler gets the acting view and the target view
 * and returns whether the interaction was accepted. State is shared through each object's
 * Position_state string, which handlers read to decide and set before UpdateImage redraws the
 * view. Parenting is changed with Hold and Drop, and carried child views are hidden or shown by
 * setting their opacity to 0 or 1.
 */
using BoxingTypes;
using CocosSharp;
using Collections2;
using DictionaryTypes;
using ExtensionMethods;
using PageGallery;
using Scene;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace BriroVia
{
    partial class Interactions
    {
        public static bool Lie_on_xray_bed(ObjectView person, ObjectView subject)
        {
            if (person.Object.IsType("Pet"))
            {
                return false;
            }
            // The person's logical position must fall inside the subject's display rectangle, or
            // the drop is rejected before anything changes.
            if (!CGRect.ContainsPoint(subject.GetDisplayRect(), person.GetLogicalPosition()))
            {
                return false;
            }
            // The person is parented to the room's view named Table, not to the subject that
            // received the drop.
            ObjectView subject2 = subject.RoomView.FindViewByName("Table");
            ObjectList objectsOn = subject2.Object.GetObjectsOn("stand") as ObjectList;
            // Only the first object in the table's "stand" slot is evicted and made visible again.
            // Its new X is 500 plus a random remainder of 200 (a value of 350 gives 650), and Y
            // puts its bottom at 720: a height of 100 gives Y = 670.
            if (objectsOn != null && objectsOn.Count > 0)
            {
                DHObject subject3 = objectsOn[0] as DHObject;
                ObjectView objectView = subject2.FindObjectView(subject3);
                subject2.Drop(objectView);
                subject3.Center = new CCPoint(500 + PlatformHelper.NextRandom() % 200, 720 - subject3.Height / 2);
                objectView.SetLogicalPosition(subject3.Center);
                using (CCRawList<SceneNode>.Enumerator enumerator = objectView.GetSubviewList().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.SetOpacityValue(1);
                    }
                }
            }
            // The Center values below are built from the table's height, so they are relative to
            // the table that now holds the person.
            subject2.Hold(person, "stand");
            person.Object.Drop_position_state = "";
            // A hero lies in the "sleep" state, 80 in from the table's edge and 25 lower; anyone
            // else stands 22 in. With a table height of 300 and a hero height of 200, Y = 300 -
            // 100 - 25 = 175.
            if (person.Object.PersonType.IsEqualToString("hero"))
            {
                person.Object.Position_state = "sleep";
                person.UpdateImage();
                person.Object.Center = new CCPoint(person.Object.Width / 2 + 80, subject2.Object.Height - person.Object.Height / 2 - 25);
            }
            else
            {
                person.Object.Position_state = "stand";
                person.UpdateImage();
                person.Object.Center = new CCPoint(person.Object.Width / 2 + 22, subject2.Object.Height - person.Object.Height / 2);
            }
            // Any running movement is stopped so that it cannot override the position set next.
            person.StopPositionAction();
            person.SetLogicalPosition(person.Object.Center);
            // Everything the person carries is hidden; Sleep and Wakeup set these subviews back to
            // opacity 1.
            using (CCRawList<SceneNode>.Enumerator enumerator = person.GetSubviewList().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.SetOpacityValue(0);
                }
            }
            person.layoutController.SetLayerIndex(10);
            return true;
        }

        /// <summary>
        /// Passes in every state except "liedown", which is the state Wakeup leaves behind.
        /// </summary>
        public static bool No_sleep_test(DHObject Object, DHObject subject)
        {
            if (!Object.Position_state.IsEqualToString("liedown"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always accepts and changes nothing.
        /// </summary>
        public static bool No_sleep(ObjectView Object, ObjectView subject)
        {
            return true;
        }

        /// <summary>
        /// Accepts only Person objects whose Position_state is non-empty.
        /// </summary>
        public static bool Sleep_only_test(DHObject Object, DHObject subject)
        {
            if (Object.IsType("Person"))
            {
                if (Object.Position_state.IsEqualToString(""))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool Sleep_only(ObjectView Object, ObjectView subject)
        {
            return Sleep(Object, subject);
        }

        /// <summary>
        /// Non-persons and persons already asleep are accepted unchanged, and so are hero or adult
        /// persons dropped on a Crib. Otherwise carried items are shown, every carried item except
        /// a Blanket is put down on the floor, and the person goes to sleep.
        /// </summary>
        public static bool Sleep(ObjectView Object, ObjectView subject)
        {
            if (!Object.Object.IsType("Person"))
            {
                return true;
            }
            if (Object.Object.Position_state.IsEqualToString("sleep"))
            {
                return true;
            }
            if (subject.Object.Name.IsEqualToString("Crib"))
            {
                if (Object.Object.PersonType.IsEqualToString("hero"))
                {
                    return true;
                }
                if (Object.Object.PersonType.IsEqualToString("adult"))
                {
                    return true;
                }
            }
            using (CCRawList<SceneNode>.Enumerator enumerator = Object.GetSubviewList().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.SetOpacityValue(1);
                }
            }
            bool flag = false;
            // The loop walks a copy of the subview list, so it is unaffected if Drop changes the
            // person's subviews.
            using (List<SceneNode>.Enumerator enumerator = new List<SceneNode>(Object.GetSubviewList()).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SceneNode current = enumerator.Current;
                    if (current is ObjectView && !((ObjectView)current).Object.IsType("Blanket"))
                    {
                        // The item's position is converted into room coordinates before Drop, so
                        // it keeps its X on screen; PlaceAt then uses that X with the sleeper's Y.
                        current.SetLogicalPosition(subject.RoomView.ConvertPointTo(current.GetLogicalPosition(), current.GetParentNode()));
                        Object.Drop((ObjectView)current);
                        ((ObjectView)current).Object.PlaceAt(new CCPoint()
                        {
                            X = current.GetLogicalPosition().X,
                            Y = Object.GetLogicalPosition().Y,
                        });
                        ((ObjectView)current).UpdatePosition();
                        ((ObjectView)current).UpdateImage();
                        // The layer comes from depth and Position: Depth 2 with Position 15 gives
                        // 2 * 200 + 15 = 415.
                        current.layoutController.SetLayerIndex((int)(((ObjectView)current).Object.Depth * 200 + ((ObjectView)current).Object.Value("Position")));
                        flag = true;
                    }
                }
            }
            // The object is flagged as updated and a layout is requested only when at least one
            // item was put down.
            if (flag)
            {
                Object.Object.Updated();
                Object.Object.NeedsFetcherUpdate = true;
                PageGalleryView.Current.MarkLayoutPending();
            }
            Object.Object.Position_state = "sleep";
            Object.UpdateImage();
            if (subject.Object.Name.IsEqualToString("Crib"))
            {
                // In a crib the sleeper is moved to 15 points right of the crib's X and keeps its
                // own Y.
                Object.Object.Center = new CCPoint(subject.GetLogicalPosition().X + 15, Object.GetLogicalPosition().Y);
            }
            // A sleeping pet copies the subject's "Status" value into its own "Value".
            if (Object.Object.IsType("Pet"))
            {
                Object.Object.ValueValue("Value", (double)subject.Object.Value("Status"));
            }
            return true;
        }

        /// <summary>
        /// Only pets change; any other object is accepted without change.
        /// </summary>
        public static bool Petsleep(ObjectView Object, ObjectView subject)
        {
            if (Object.Object.IsType("Pet"))
            {
                if (Object.Object.Position_state.IsEqualToString("sleep"))
                {
                    return true;
                }
                Object.Object.Position_state = "sleep";
                Object.UpdateImage();
                if (subject.Object.Name.IsEqualToString("Crib"))
                {
                    Object.Object.Center = new CCPoint(subject.GetLogicalPosition().X + 15, Object.GetLogicalPosition().Y);
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts only objects named cat or dog that are not already asleep; their horizontal
        /// speed is zeroed so they stay in place.
        /// </summary>
        public static bool Liedown(ObjectView Object, ObjectView subject)
        {
            if (!Object.Object.Name.IsEqualToString("cat") && !Object.Object.Name.IsEqualToString("dog"))
            {
                return false;
            }
            if (Object.Object.Position_state.IsEqualToString("sleep"))
            {
                return false;
            }
            Object.Object.Vector_x = 0;
            Object.Object.Position_state = "sleep";
            Object.UpdateImage();
            return true;
        }

        /// <summary>
        /// Any state containing "sleep" becomes "liedown", which makes No_sleep_test fail. Carried
        /// items become visible again. It always returns true.
        /// </summary>
        public static bool Wakeup(ObjectView Object, ObjectView subject)
        {
            if (Object.Object.Position_state.Contains("sleep"))
            {
                Object.Object.Position_state = "liedown";
                Object.Object.Drop_position_state = "";
                Object.UpdateImage();
                using (CCRawList<SceneNode>.Enumerator enumerator = Object.GetSubviewList().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.SetOpacityValue(1);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The subject switches to the "fly" state; Put_in_tube_stop resets it to the empty state.
        /// </summary>
        public static bool Put_in_tube(ObjectView Object, ObjectView subject)
        {
            subject.Object.Position_state = "fly";
            subject.UpdateImage();
            Object.PlaySound();
            return true;
        }

        public static void Put_in_tube_stop(ObjectView subject)
        {
            subject.Object.Position_state = "";
            subject.UpdateImage();
        }

        /// <summary>
        /// The actor's position is converted into the subject's space. It is accepted only if Y is
        /// at least half the actor's height minus 90 and X lies in the middle half of the subject's
        /// width: for a width of 200, X must be between 50 and 150.
        /// </summary>
        public static bool Blow_bubbles(ObjectView Object, ObjectView subject)
        {
            CCPoint cCPoint = Object.GetLogicalPosition();
            CCPoint localPoint = Object.GetParentNode().ConvertPointBetween(cCPoint, subject);
            if (localPoint.Y < Object.Object.Height / 2 - 90)
            {
                return false;
            }
            if (localPoint.X < subject.Object.Width / 4)
            {
                return false;
            }
            if (localPoint.X > 3 * subject.Object.Width / 4)
            {
                return false;
            }
            if (Object.Object.Value("Position") == 0)
            {
                return false;
            }
            // BubbleDieTime limits the rate. With no stamp, one is set and a bubble is made. If
            // the stamp is at most 500 ms old, a bubble is made. Between 500 and 2000 ms the call
            // is rejected. Past 2000 ms the stamp is reset to now but this call is still rejected,
            // so the next 500 ms allow bubbles again.
            DateTime utcNow = DateTime.UtcNow;
            DateTime? dateTime = subject.Object.ObjectValue("BubbleDieTime").Unbox() as DateTime?;
            if (dateTime != null)
            {
                TimeSpan timeSpan = utcNow.Subtract(dateTime.Value);
                if (timeSpan.TotalMilliseconds > 2000)
                {
                    subject.Object.ObjectValue("BubbleDieTime", DateTime.UtcNow);
                }
                if (timeSpan.TotalMilliseconds > 500)
                {
                    return false;
                }
            }
            else
            {
                subject.Object.ObjectValue("BubbleDieTime", DateTime.UtcNow);
            }
            subject.PlaySound();
            // Describes the new Bubble object that the DHObject constructor builds.
            PlistDictionary dictionary = new PlistDictionary();
            dictionary.SetObjectForKey("Bubble", "Type");
            dictionary.SetObjectForKey("0", "IntPosition");
            dictionary.SetObjectForKey("1", "Hors");
            dictionary.SetObjectForKey("0", "Ver");
            // The bubble starts at the subject's position in room coordinates, 10 to the left and
            // raised by the subject's height minus 10.
            dictionary.SetValueForKey(ValueBoxer.FromDouble(subject.RoomView.ConvertPointTo(subject.GetLogicalPosition(), subject.GetParentNode()).X - 10), "X");
            dictionary.SetValueForKey(ValueBoxer.FromDouble(subject.RoomView.ConvertPointTo(subject.GetLogicalPosition(), subject.GetParentNode()).Y - subject.Object.Height + 10), "Y");
            dictionary.SetValueForKey(ValueBoxer.FromLong(1001), "Dying");
            // Dietime is now plus a random remainder of 5000 ms plus 2 seconds, so about 2 to 7
            // seconds ahead.
            DateTime dieTime = DateTime.UtcNow.AddMilliseconds(PlatformHelper.NextRandom() % 5000);
            dictionary.SetValueForKey(ValueBoxer.FromObject(dieTime.AddSeconds(2)), "Dietime");
            // Scalestep is (random % 100) / 200 + 0.5; a remainder of 40 gives 0.7.
            dictionary.SetValueForKey(ValueBoxer.FromDouble((float)(PlatformHelper.NextRandom() % 100) / 200d + 0.5), "Scalestep");
            DHObject dHObject = new DHObject(dictionary, Object.Object.Room);
            Object.Object.Room.AddObject(dHObject);
            // Horizontal speed is 10 plus a remainder of 15 and vertical speed is -10 minus a
            // remainder of 10; horizontal speed is negated when the subject is right of room X
            // 512.
            dHObject.Vector_x = 10 + PlatformHelper.NextRandom() % 15;
            dHObject.Vector_y = -10 - PlatformHelper.NextRandom() % 10;
            if (subject.RoomView.ConvertPointTo(subject.GetLogicalPosition(), subject.GetParentNode()).X > 512)
            {
                dHObject.Vector_x = -dHObject.Vector_x;
            }
            ObjectView o = new ObjectView(dHObject);
            subject.RoomView.AddView(o);
            return true;
        }

        public static bool Hang_clothes(ObjectView clothes, ObjectView rail)
        {
            // The clothes may overhang each end of the rail by up to half their width. For a rail
            // width of 300 and clothes width of 100, the left edge must be at least -50 and the
            // right edge at most 350.
            int num = (int)(clothes.Object.Width / 2);
            CCPoint cCPoint = rail.ConvertPointTo(new CCPoint(clothes.GetDisplayRect().origin.X, 0), clothes.GetParentNode());
            if (cCPoint.X < -num)
            {
                return false;
            }
            CCPoint cCPoint2 = rail.ConvertPointTo(new CCPoint(clothes.GetDisplayRect().origin.X + clothes.GetDisplayRect().Size.Width, 0), clothes.GetParentNode());
            if (cCPoint2.X > rail.Object.Width + num)
            {
                return false;
            }
            // Raised by half its height before the rail takes hold of it.
            clothes.SetLogicalPosition(new CCPoint(clothes.GetLogicalPosition().X, clothes.GetLogicalPosition().Y - clothes.Object.Height / 2));
            rail.PlaySound();
            rail.Hold(clothes, "Jacket");
            // If the clothes overhang an end, they are moved fully onto the rail at Y 0: against
            // the left end at half their width, or against the right end at the rail width minus
            // half their width.
            if (cCPoint.X < 0)
            {
                clothes.Object.Center = new CCPoint(clothes.Object.Width / 2, 0);
            }
            else if (cCPoint2.X > rail.Object.Width)
            {
                clothes.Object.Center = new CCPoint(rail.Object.Width - clothes.Object.Width / 2, 0);
            }
            // SetPositionOnRail runs on the final Center before UpdatePosition applies it to the
            // view.
            clothes.Object.SetPositionOnRail();
            clothes.UpdatePosition();
            return true;
        }

        /// <summary>
        /// Accepts only Towel objects. The towel's center goes to the hook's X and to the hook's Y
        /// plus half the towel's height minus 10. It takes the hook's depth and the "hanged" state.
        /// </summary>
        public static bool Hang_towel(ObjectView xObject, ObjectView subject)
        {
            if (!xObject.Object.IsType("Towel"))
            {
                return false;
            }
            xObject.Object.Center = new CCPoint(subject.GetLogicalPosition().X, subject.GetLogicalPosition().Y + xObject.Object.Height / 2 - 10);
            xObject.Object.Depth = subject.Object.Depth;
            xObject.UpdatePosition();
            xObject.Object.Position_state = "hanged";
            return true;
        }
    }
}
