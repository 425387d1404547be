/*
 * Static interaction handlers that decide whether a dragged or hovering view interacts with
 * another view and, if so, change the models' state, position, layer, scale, rotation or sound.
 * Methods ending in "_test" take only the models (DHObject) and return a yes/no answer; the others
 * take views (ObjectView) and perform the change, usually returning true only when they acted.
 * Positions are compared after converting points between the views' coordinate spaces. Layer index
 * 200000 is set by both Drag_perspective_stop and Yellow_slide_hover_stop.
 */
using System;
using System.Linq;
using CocosSharp;
using ExtensionMethods;
using Collections2;
using Resources;
using Utilities;

namespace BriroVia
{
    internal partial class Interactions
    {
        /// <summary>
        /// Rejects untouchable trays, one resource type, and things wider or taller than 100. It
        /// then descends a chain of stacked objects to the topmost one and drops the thing there.
        /// Every rejection happens before Hold, so a false result leaves the thing unattached.
        /// </summary>
        public static Boolean Hold_on_round_tray (ObjectView thing, ObjectView trayView) {
            DHObject		a;
            ObjectList		b;
            CCPoint			c, d, e;

            if (!trayView.IsTouchEnabled ())
                return (false);
            if (thing.Object.IsType (ResourceDecoder.ReadResourceString (27868)))
                return (false);
            if (thing.Object.Height > 100)
                return (false);
            if (thing.Object.Width > 100)
                return (false);

            a = trayView.Object;
            b = null;
            // Follows the first entry of each object's list under the same key until a list is
            // empty or missing. The view is switched to that topmost object, so later bounds and
            // clamping use its size, not the original tray's.
            if (a.Holding != null)
                b = a.Holding.Find (ResourceDecoder.ReadResourceString (26980)) as ObjectList;
            while (b != null && b.Count > 0) {
                a = b [0] as DHObject;
                b = a.GetObjectsOn (ResourceDecoder.ReadResourceString (26980)) as ObjectList;
            }
            if (a != trayView.Object)
                trayView = trayView.FindObjectView (a);

            c = trayView.RoomView.ConvertPointTo (trayView.GetLogicalPosition (), trayView.GetParentNode ());
            d = trayView.RoomView.ConvertPointTo (thing.GetLogicalPosition (), thing.GetParentNode ());

            // Horizontal overlap test with a 40-unit margin on each side. Example: tray centre
            // 100, width 200 gives a right limit of 240. A thing at centre 220 with width 60
            // reaches 250, so it is rejected.
            if (c.X + trayView.GetDisplayRect ().Size.Width / 2 + 40 < d.X + thing.GetDisplayRect ().Size.Width / 2)
                return (false);
            if (c.X - trayView.GetDisplayRect ().Size.Width / 2 - 40 > d.X - thing.GetDisplayRect ().Size.Width / 2)
                return (false);

            // The thing's top-centre point in tray coordinates is captured before Hold, while the
            // thing is still in its old parent.
            e = trayView.ConvertPointTo (new CCPoint (thing.Object.Width / 2, thing.Object.Height), thing);
            trayView.Hold (thing, ResourceDecoder.ReadResourceString (30086));

            // Clamps X so the thing stays inside the tray's width. Example: tray width 200, thing
            // width 60, centre X 190 gives a right edge of 220, so centre X becomes 170. The Y of
            // 0 set here is always replaced below.
            if (thing.Object.Center.X + thing.Object.Width / 2 > trayView.Object.Width) {
                thing.Object.Center = new CCPoint (trayView.Object.Width - thing.Object.Width / 2, 0);
            }

            if (thing.Object.Center.X < thing.Object.Width / 2) {
                thing.Object.Center = new CCPoint (thing.Object.Width / 2, 0);
            }

            // If the captured point lies inside the tray, the thing keeps its dropped height.
            // Otherwise it is placed 24 units below the tray's Height edge, offset by
            // PlatformHelper.NextRandom() % 20.
            if (CGRect.ContainsPoint (trayView.GetContentRect (), e))
                thing.Object.Center = new CCPoint (thing.Object.Center.X, e.Y - thing.Object.Height / 2);
            else
                thing.Object.Center = new CCPoint (thing.Object.Center.X, trayView.Object.Height - 24 - thing.Object.Height / 2 + PlatformHelper.NextRandom () % 20);

            // Draw order follows vertical position, so lower-placed items layer consistently
            // against each other.
            thing.layoutController.SetLayerIndex((int)thing.Object.Center.Y + 50);

            // One type is rotated, given a new state and image, passed to Holders.Fork, and then
            // re-pinned 15 units from the tray's Height edge.
            if (thing.Object.IsType (ResourceDecoder.ReadResourceString (27922))) {
                thing.SetRotationDegrees (-90f);
                thing.Object.State = ResourceDecoder.ReadResourceString (20130);
                thing.UpdateImage ();
                Holders.Fork (thing);
                thing.Object.Center = new CCPoint (thing.Object.Center.X, trayView.Object.Height - 15);
            }

            if (thing.Object.IsType (ResourceDecoder.ReadResourceString (16964))) {
                thing.Object.Center = new CCPoint (thing.Object.Center.X, 2);
            }

            thing.UpdatePosition ();
            thing.PlayDropSound ();
            return (true);
        }

        /// <summary>
        /// True for either of two types when taller than 190.
        /// </summary>
        public static	Boolean  Floor_test_test (DHObject Object, DHObject subject) {
            if (Object.IsType (ResourceDecoder.ReadResourceString (5042))) {
                if (Object.Height > 190) {
                    return (true);
                }
            }

            if (Object.IsType (ResourceDecoder.ReadResourceString (10766))) {
                if (Object.Height > 190) {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Performs no change and always reports no interaction; Addfishtest returns this same
        /// result.
        /// </summary>
        public static	Boolean  Addfish (ObjectView bag, ObjectView tank) {           
            return (false);

        }

        public static	Boolean  Addfishtest (ObjectView bag, ObjectView subject) {
            return (Addfish (bag, subject));
        }

        /// <summary>
        /// Matches on the object's exact name rather than its type.
        /// </summary>
        public static	Boolean  Addfishtest_test (DHObject Object, DHObject subject) {
            return (Object.Name.IsEqualToString(ResourceDecoder.ReadResourceString (30108)));
        }

        /// <summary>
        /// For the same two types as Floor_test_test, objects of height 190 or less are snapped
        /// onto the subject. Example: subject centre Y 300 and height 100 give 350; an object of
        /// height 80 moves to centre 312. The method always returns false, even after moving the
        /// object.
        /// </summary>
        public static Boolean Floor_test(ObjectView Object,
            ObjectView subject)
        {
            if (Object.Object.IsType(ResourceDecoder.ReadResourceString (5042)) ||
                Object.Object.IsType(ResourceDecoder.ReadResourceString (10766)))
            {
                if (Object.Object.Height <= 190)
                {
                    Object.Object.Center = new CCPoint(Object.Object.Center.X, subject.Object.Center.Y + subject.Object.Height / 2 - Object.Object.Height / 2 + 2);
                    Object.SetLogicalPosition(Object.Object.Center);
                }
            }

            return (false);
        }

        /// <summary>
        /// Height threshold here is strictly below 260.
        /// </summary>
        public static	Boolean  Floor_test_no_parents_test (DHObject Object, DHObject subject) {
            if (Object.IsType (ResourceDecoder.ReadResourceString (5042))) {
                if (Object.Height < 260) {
                    return (true);
                }
            }

            if (Object.IsType (ResourceDecoder.ReadResourceString (10766))) {
                if (Object.Height < 260) {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Accepts every pair unconditionally.
        /// </summary>
        public static	Boolean  Floor_test_pets_test (DHObject Object, DHObject subject) {
            return (true);
        }

        /// <summary>
        /// Applies the same snap as Floor_test to anything not of one type; that type is left
        /// untouched. Always returns false.
        /// </summary>
        public static Boolean Floor_test_pets(ObjectView Object,
            ObjectView subject)
        {
            if (!Object.Object.IsType(ResourceDecoder.ReadResourceString (5718)))
            {
                Object.Object.Center = new CCPoint(Object.Object.Center.X, subject.Object.Center.Y + subject.Object.Height / 2 - Object.Object.Height / 2 + 2);
                Object.SetLogicalPosition(Object.Object.Center);
            }

            return (false);
        }

        /// <summary>
        /// Snaps only objects of 260 or more for the two types. Always returns false.
        /// </summary>
        public static	Boolean  Floor_test_no_parents (ObjectView Object, ObjectView subject) {
            if (Object.Object.IsType (ResourceDecoder.ReadResourceString (5042)) ||
                Object.Object.IsType (ResourceDecoder.ReadResourceString (10766))) {
                if (Object.Object.Height >= 260) {
                    Object.Object.Center = new CCPoint (Object.Object.Center.X, subject.Object.Center.Y + subject.Object.Height / 2 - Object.Object.Height / 2 + 2);
                    Object.SetLogicalPosition (Object.Object.Center);
                }
            }

            return (false);
        }

        /// <summary>
        /// Tests a point offset from the person's logical position by half its display height,
        /// converted into floor coordinates. When the point lies inside the floor's content rect, a
        /// string property is set and true is returned.
        /// </summary>
        public static	Boolean  Drag_perspective (ObjectView person, ObjectView floor) {
            CCPoint a;

            if (person.Object.IsType (ResourceDecoder.ReadResourceString (30128)))
                return (false);

            a = person.GetParentNode ().ConvertPointBetween (
                new CCPoint (person.GetLogicalPosition ().X,
                    person.GetLogicalPosition ().Y + person.GetDisplayRect ().Size.Height / 2),
                floor);
            if (CGRect.ContainsPoint (floor.GetContentRect (), a)) {
                person.Object.StringValue (ResourceDecoder.ReadResourceString (10754), ResourceDecoder.ReadResourceString (30144));
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Writes a different value to the same property Drag_perspective sets, then moves the view
        /// to layer 200000.
        /// </summary>
        public static	Boolean  Drag_perspective_stop (ObjectView Object) {
            Object.Object.StringValue (ResourceDecoder.ReadResourceString (10754), ResourceDecoder.ReadResourceString (30158));
            Object.layoutController.SetLayerIndex(200000);
            return (true);
        }

        /// <summary>
        /// The property value plus half the drawer height must sit at least 10 below the drawer's
        /// centre Y. Example: value 50, height 40 gives 70, and a centre Y of 75 differs by only 5,
        /// so the drop is refused.
        /// </summary>
        public static	Boolean  Principal_drawer (ObjectView thing, ObjectView drawer) {
            int a;
            CCPoint b;

            a = (int)(drawer.Object.Value (ResourceDecoder.ReadResourceString (29572)) + drawer.Object.Height / 2);
            if (drawer.Object.Center.Y - a < 10)
                return (false);
            if (thing.Object.Width > drawer.Object.Width)
                return (false);

            // The thing's position in drawer coordinates must have X between 0 and the drawer
            // width. Its centre plus half its height must not exceed the drawer height, and the
            // thing may be at most 20 taller than the drawer.
            b = drawer.ConvertPointTo (thing.GetLogicalPosition (), thing.GetParentNode ());
            if (b.X > drawer.Object.Width)
                return (false);
            if (thing.Object.Height > drawer.Object.Height + 20)
                return (false);
            if (b.X < 0)
                return (false);
            if (b.Y + thing.Object.Height / 2 > drawer.Object.Height)
                return (false);

            drawer.Hold (thing, ResourceDecoder.ReadResourceString (30182));
            thing.PlayDropSound ();
            return (true);
        }

        /// <summary>
        /// Accepts only an object with one exact name, and only while the inbox has at most 10
        /// subviews. The position check has no lower bound on Y.
        /// </summary>
        public static	Boolean  Intray (ObjectView paper, ObjectView inbox) {
            CCPoint a, b;

            if (paper.Object.Name.IsEqualToString (ResourceDecoder.ReadResourceString (30216))) {
                if (inbox.GetSubviewList ().Count <= 10) {
                    a = paper.GetLogicalPosition ();
                    b = paper.GetParentNode ().ConvertPointBetween (a, inbox);
                    if (b.Y > inbox.Object.Height)
                        return (false);
                    if (b.X > inbox.Object.Width)
                        return (false);
                    if (b.X < 0)
                        return (false);
                    inbox.Hold (paper, ResourceDecoder.ReadResourceString (30238));
                    paper.PlayDropSound();
                    return (true);
                }
            }
            return (false);
        }

        public static	Boolean  Return_lollipop_test (DHObject lollipop, DHObject basket) {
            if (lollipop.IsType (ResourceDecoder.ReadResourceString (20586))) {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// The basket's own sound is played, not the lollipop's. Destruction is scheduled 0.25
        /// seconds later, so the lollipop is briefly visible at 70% scale, drawn 10 depth units
        /// behind the basket and offset from its centre by half the basket's height.
        /// </summary>
        public static	Boolean  Return_lollipop (ObjectView lollipop, ObjectView basket) {
            lollipop.Object.Position_state = ResourceDecoder.ReadResourceString (5942);
            lollipop.UpdateImage ();
            lollipop.Object.Center = new CCPoint (
                basket.GetLogicalPosition ().X,
                basket.GetLogicalPosition ().Y - basket.Object.Height / 2);
            lollipop.Object.Depth = basket.Object.Depth - 10;
            lollipop.ApplyUniformScale (0.7f);
            basket.PlaySound ();
            lollipop.ScheduleOnce (new Action<float> (lollipop.Destroy), 0.25f);

            return (true);
        }

        /// <summary>
        /// Only three book types qualify, and the first of them also needs one of three position
        /// states. The point 2 units inside the pencil's Height edge at X 0, converted into book
        /// coordinates, must fall within the book's content rect.
        /// </summary>
        public static Boolean Scribble(ObjectView book, ObjectView pencil)
        {
            CCPoint a, b;
            Single c;

            if (!book.Object.IsType(ResourceDecoder.ReadResourceString (29496)) &&
                !book.Object.IsType(ResourceDecoder.ReadResourceString (30252)) &&
                !book.Object.IsType(ResourceDecoder.ReadResourceString (30266))) {
                return (false);
            }

            if (book.Object.IsType(ResourceDecoder.ReadResourceString (29496))) {
                if (!book.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString (21464)) &&
                    !book.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString (21496)) &&
                    !book.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString (21476))) {
                    return (false);
                }
            }

            a = new CCPoint(0, pencil.Object.Height - 2);
            b = book.ConvertPointTo(a, pencil);
            if (!CGRect.ContainsPoint(book.GetContentRect(), b)) {
                return (false);
            }

            // Each qualifying call adds 0.3 to a stored value and wraps to 0 past 100. Example:
            // 99.9 becomes 100.2, so it resets to 0. For the first book type a wrap also stops the
            // pencil sound and fetches another sound from the room view.
            c = book.Object.Value(ResourceDecoder.ReadResourceString (21610));
            c += 0.3f;
            if (c > 100) {
                c = 0;
                if (book.Object.IsType(ResourceDecoder.ReadResourceString (29496))) {
                    pencil.StopSound();
                    pencil.RoomView.GetSound(ResourceDecoder.ReadResourceString (30294), false);
                }
            }
            book.Object.ValueValue(ResourceDecoder.ReadResourceString (21610), (double)c);

            // Starting from 0, the pencil sound plays from the 17th call onward, since 17 × 0.3 =
            // 5.1.
            if (c > 5) {
                pencil.PlaySound();
            }
            return (true);
        }

        public static void Scribble_stop(ObjectView pencil)
        {
            pencil.StopSound();
        }

        /// <summary>
        /// A person not currently held, within 25 units horizontally and 45 vertically of the
        /// slide, is posed on it. Y is set from the horizontal offset: 15 units right of the slide
        /// gives 225 + 10 = 235, and 15 left gives 215.
        /// </summary>
        public static	Boolean  Yellow_slide_hover (ObjectView person, ObjectView slide) {
            if (!person.Object.Held) {
                if (Math.Abs (slide.GetLogicalPosition ().X - person.GetLogicalPosition ().X) <= 25) {
                    if (Math.Abs (slide.GetLogicalPosition ().Y - person.GetLogicalPosition ().Y) <= 45) {
                        person.Object.Position_state = ResourceDecoder.ReadResourceString (13360);
                        person.UpdateImage ();
                        person.ApplyUniformScale (0.8f);
                        person.layoutController.SetLayerIndex(19800);
                        person.SetRotationDegrees (-35f);
                        person.SetLogicalPosition (new CCPoint (person.GetLogicalPosition ().X, 225 + (person.GetLogicalPosition ().X - slide.GetLogicalPosition ().X) / 1.5f));
                        return (true);
                    }
                    return (false);
                }
                return (false);
            } else {
                return (false);
            }
        }

        /// <summary>
        /// Resets the pose only for touch-enabled views but returns true either way.
        /// </summary>
        public static	Boolean  Yellow_slide_hover_stop (ObjectView person) {
            if (person.IsTouchEnabled()) {
                person.Object.Position_state = "";
                person.UpdateImage ();
                person.layoutController.SetLayerIndex(200000);
                person.SetRotationDegrees (0f);
            }
            return (true);
        }
    }
}
