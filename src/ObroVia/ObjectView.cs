/*
 * Checks this object view against the other interaction views in its room and carries out the
 * first interaction that applies, either while the object is moving (moving true) or once it has
 * stopped (moving false). DoInteractions works in the room view's coordinate space and tries its
 * checks in a fixed order for each candidate: matching a held-in-hand dictionary against the
 * candidate (TryOn or Wear), placing into the candidate's named slots, attaching into its parts
 * through Hold, a point-distance test that ends in Sit, and last the SpriteConfig interactions
 * found by reflection on Interactions. The first check that succeeds returns true. Along the way
 * it sets InteractingWith, InteractingWithFrameLock and Position_state, and fills
 * Interactions.DelegateCache. When nothing matches, it clears InteractingWith and returns false.
 */
using Actions;
using BoxingTypes;
using CocosSharp;
using Collections2;
using DictionaryTypes;
using ExtensionMethods;
using Game.Levels;
using PageGallery;
using Resources;
using Scene;
using Identifiers;
using Markers;
using AttributeValues;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BriroVia
{
    internal partial class ObjectView : SceneNode
    {
        /// <summary>
        /// Returns true as soon as one interaction is handled. With moving set, the match is only
        /// previewed and recorded as the current partner, so the caller can keep calling this each
        /// time the object moves. With moving clear, the outcome is committed (Wear, Hold, Sit or
        /// an Interactions method) and no partner is kept.
        /// </summary>
        public bool DoInteractions(bool moving)
        {
            // A disabled, destroyed or room-less view does nothing. InteractingWith is left as it
            // was in this case, unlike the hidden and fast-moving exits below.
            if (InteractionsDisabled || Object.Destroyed || RoomView == null) return false;

            // vself keeps a fixed reference to this view, because v1 and v2 are swapped later
            // while interactions run. The partner bookkeeping at the end of a successful
            // interaction relies on vself to tell the two views apart.
            ObjectView vself = this;
            if (vself.Object.Hidden)
            {
                vself.InteractingWith = null;
                return false;
            }

            PlayLayer roomView = RoomView;

            // When the object is not moving, a Vector_squared above 500 ends the call and clears
            // the partner. For example, 600 exits here and 400 goes on. During a move this limit
            // does not apply.
            if (vself.Object.Vector_squared > 500 && !moving)
            {
                vself.InteractingWith = null;
                return false;
            }

            // Works on its own list built from the room's interaction views, so the removals below
            // change only this call's candidates.
            var objects = new CCRawList<ObjectView>(RoomView.GetInteractionViews(), false);
            if (moving)
            {
                CCRawList<ObjectView> objs = new CCRawList<ObjectView>(false);
                objs.Add(this);
            }

            // Every ObjectView that CollectDescendants returns is removed from the candidates, so
            // the object never interacts with views nested under it.
            foreach (SceneNode view in CollectDescendants())
            {
                if (view is ObjectView)
                {
                    objects.FastRemove((ObjectView)view);
                }
            }

            bool interacted = false;

            // This view's display rect is converted into room view coordinates when its parent is
            // some other node. All later overlap tests compare rects in that one space.
            CGRect rect = GetDisplayRect();
            if (GetSceneParent() != roomView)
            {
                rect = GetSceneParent().ConvertRectBetween(GetDisplayRect(), roomView);
            }
            // v1 is always the candidate and v2 is this view, except inside the SpriteConfig loop,
            // where the two can swap for a single iteration.
            foreach (ObjectView object1 in objects)
            {
                if (object1.Object.Hidden)
                    continue;

                ObjectView v1 = object1;
                ObjectView v2 = vself;

                // The interaction list depends on which object is asked. Here the candidate's
                // object is queried about this view's object, and moving is passed through.
                List<SpriteConfig> interactions = v1.Object.InteractsWithWhileMoving(v2.Object, moving);

                bool skip = false;
                // During a move, a candidate with no interactions is skipped unless one of three
                // things holds. This object has a dictionary under resource 27664, or the
                // candidate has a string under resource 10790, or this object is of type 29138.
                // Those are exactly the cases the held-in-hand, placement and Sit sections below
                // can still handle.
                if (moving)
                {
                    if (interactions.Count == 0)
                    {
                        skip = true;
                        if (v2.Object.ObjectValue(ResourceDecoder.ReadResourceString(27664)) is PlistDictionary)
                            skip = false;
                        else if (v1.Object.StringValue(ResourceDecoder.ReadResourceString(10790)) != null)
                            skip = false;
                        else if (v2.Object.IsType(ResourceDecoder.ReadResourceString(29138)))
                            skip = false;
                    }
                }

                CGRect intersectionRectObj1 = v1.GetDisplayRect();
                if (!skip)
                {

                    // The candidate's rect is converted into room space the same way as this
                    // view's rect, so the two can be compared.
                    if (v1.GetSceneParent() != roomView)
                    {
                        intersectionRectObj1 = v1.GetSceneParent().ConvertRectBetween(v1.GetDisplayRect(), roomView);
                    }
                    
                    // The rest of the checks need the two rects to overlap and the candidate to be
                    // not Open.
                    if (CGRect.IntersectsRect(intersectionRectObj1, rect) && !v1.Object.Open)
                    {
                        // A candidate whose Position_state equals resource 13776 is passed over,
                        // unless its PersonType equals resource 16086.
                        if (v1.Object.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(13776)) && !v1.Object.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(16086)))
                        {
                            continue;
                        }

                        // None of the following runs when this view is a direct child of the
                        // candidate.
                        if (v2.GetSceneParent() != v1)
                        {
                            if (v2.Object.Hidden)
                            {
                                continue;
                            }

                            // heldInHand is the dictionary this object stores under resource
                            // 27664. It is also read further down to decide whether part
                            // attachment is tried.
                            var heldInHand = v2.Object.ObjectValue(ResourceDecoder.ReadResourceString(27664)) as PlistDictionary;
                            if (heldInHand != null)
                            {
                                // Matching against heldInHand needs the candidate to be of type
                                // 5042 and IntersectsWith to report the two views as touching.
                                if (v1.Object.IsType(ResourceDecoder.ReadResourceString(5042)) && v1.IntersectsWith(v2))
                                {

                                    // The value under resource 41334 is either a single Identifier
                                    // or an ObjectList of them. ayy becomes true when the
                                    // candidate's PersonType equals that identifier, or any entry
                                    // of the list.
                                    var AnimationTypes = heldInHand.ObjectForKey(ResourceDecoder.ReadResourceString(41334));

                                    bool ayy = false;
                                    if (AnimationTypes is Identifier)
                                    {
                                        ayy = v1.Object.PersonType.IsEqualToString(AnimationTypes.ToString());
                                    }
                                    else
                                    {
                                        foreach (Identifier anim in (AnimationTypes as ObjectList))
                                        {
                                            if (!v1.Object.PersonType.IsEqualToString(anim.ToString()))
                                                continue;

                                            ayy = true;

                                        }
                                    }

                                    if (ayy)
                                    {
                                        // A match is cancelled when this object's flag 25458 and
                                        // the candidate's flag 33098 are both set.
                                        if (v2.Object.Bool(ResourceDecoder.ReadResourceString(25458)))
                                        {
                                            if (v1.Object.Bool(ResourceDecoder.ReadResourceString(33098)))
                                                ayy = false;
                                        }
                                    }

                                    if (ayy)
                                    {
                                        // This view's logical position is converted into the
                                        // candidate's space and compared with the centre of the
                                        // candidate's content rect. The squared distance must be
                                        // under 2500, meaning within 50 units. For example, an
                                        // offset of (30, 30) gives 1800 and passes, while (40, 40)
                                        // gives 3200 and fails.
                                        CCPoint newPoint = v2.GetSceneParent().ConvertPointBetween(v2.GetLogicalPosition(), v1);
                                        if (Math.Pow(v1.GetContentRect().size.Width / 2f - newPoint.X, 2) + Math.Pow(v1.GetContentRect().size.Height / 2f - newPoint.Y, 2) < 2500)
                                        {
                                            if (moving)
                                            {
                                                // While moving, TryOn runs only when the candidate
                                                // is not already the recorded partner, so repeated
                                                // calls during one move don't repeat it. The partner
                                                // and the interaction from resource 41344 are
                                                // recorded on every call.
                                                if (v2.Object.Moving)
                                                {
                                                    if (v2.InteractingWith != v1)
                                                    {
                                                        v1.TryOn(v2);
                                                    }
                                                    v2.InteractingWithInteraction(v1, SpriteConfig.FromIdentifier(ResourceDecoder.ReadResourceString(41344)));

                                                    return true;
                                                }

                                            }
                                            else
                                            {
                                                // When the object has stopped, Wear commits the
                                                // match and no other check runs.
                                                v1.Wear(v2);
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }

                            var ohc = v1.Object;

                            // Placement covers an unheld object of type 29138 over a candidate
                            // that is of type 5042 but not 5718 and has a rect named by resource
                            // 11360. A candidate whose flag 11234 is set, or whose PersonType is
                            // resource 16086, is left alone.
                            if (v2.Object.IsType(ResourceDecoder.ReadResourceString(29138)))
                            {
                                if (v2.Object.IsHeld)
                                {

                                }
                                else if (ohc.IsType(ResourceDecoder.ReadResourceString(5042)) && !ohc.IsType(ResourceDecoder.ReadResourceString(5718)) && ohc.GetRectFor(ResourceDecoder.ReadResourceString(11360)) != null)
                                {
                                    if (ohc.Bool(ResourceDecoder.ReadResourceString(11234)))
                                    {

                                    }
                                    else if (v1.IntersectsWith(v2) && ohc.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(16086)) == false)
                                    {

                                        // r2 is this view's display rect in the candidate's space,
                                        // because the slot rects from GetRectFor are compared in
                                        // that space.
                                        CGRect r2 = v2.GetSceneParent().ConvertRectBetween(v2.GetDisplayRect(), v1);

                                        string animType = ohc.PersonType;

                                        // objectsStandingOnRect records which slots are taken.
                                        // Each object that the candidate lists under resource
                                        // 11084 adds its own slot name, the string it keeps under
                                        // resource 33060. A lookup that yields EmptyMarker is
                                        // treated as a free slot.
                                        PlistDictionary objectsStandingOnRect = new PlistDictionary();

                                        
                                        if (ohc.GetObjectsOn(ResourceDecoder.ReadResourceString(11084)) is ObjectList)
                                        {
                                            foreach (DHObject obj in (ObjectList)ohc.GetObjectsOn(ResourceDecoder.ReadResourceString(11084)))
                                            {
                                                objectsStandingOnRect[obj.StringValue(ResourceDecoder.ReadResourceString(33060))] = new AttributeValue(true);
                                            }

                                        }

                                        // placed stops the later slots from being tried once a
                                        // free slot has matched during a move. After the move
                                        // ends, a match returns straight away instead.
                                        bool placed = false;

                                        // The first slot is checked first. Its rect is moved by
                                        // (+25, −25) before the overlap test, so a slot at origin
                                        // (100, 200) is tested at (125, 175).
                                        if (ohc.GetRectFor(ResourceDecoder.ReadResourceString(11360)) != null)
                                        {
                                            CGRect r = CGRect.Offset(ohc.GetRectFor(ResourceDecoder.ReadResourceString(11360)).GetRect(), 25f, -25f);
                                            if (CGRect.IntersectsRect(r, r2))
                                            {
                                                if (objectsStandingOnRect[ResourceDecoder.ReadResourceString(33118)] is EmptyMarker)
                                                {
                                                    // Position_state becomes the candidate's PersonType
                                                    // followed by resource 33136. This works as a
                                                    // preview while moving and as the final pose after
                                                    // the move ends.
                                                    v2.Object.Position_state = animType + ResourceDecoder.ReadResourceString(33136);
                                                    if (moving)
                                                    {
                                                        placed = true;
                                                    }
                                                    else
                                                    {
                                                        // When committing, the slot name is written into
                                                        // this object's 33060 string, so the next
                                                        // objectsStandingOnRect scan sees the slot as taken.
                                                        // The object is then held under resource 11084.
                                                        v2.Object.StringValue(ResourceDecoder.ReadResourceString(33060), ResourceDecoder.ReadResourceString(33118));
                                                        v1.Hold(v2, ResourceDecoder.ReadResourceString(11084));
                                                        return true;
                                                    }
                                                }
                                            }
                                        }

                                        // The second slot is tried only if the first did not
                                        // match. Its rect is moved by (−25, −25) and it needs the
                                        // slot 33232 to be free.
                                        if (!placed && ohc.GetRectFor(ResourceDecoder.ReadResourceString(11380)) != null)
                                        {
                                            CGRect r = CGRect.Offset(ohc.GetRectFor(ResourceDecoder.ReadResourceString(11380)).GetRect(), -25f, -25f);
                                            if (CGRect.IntersectsRect(r, r2) && objectsStandingOnRect[ResourceDecoder.ReadResourceString(33232)] is EmptyMarker)
                                            {
                                                v2.Object.Position_state = animType + ResourceDecoder.ReadResourceString(33252);
                                                if (moving)
                                                {
                                                    placed = true;
                                                }
                                                else
                                                {
                                                    v2.Object.StringValue(ResourceDecoder.ReadResourceString(33060), ResourceDecoder.ReadResourceString(33232));
                                                    v1.Hold(v2, ResourceDecoder.ReadResourceString(11084));
                                                    return true;
                                                }
                                            }
                                        }

                                        // The third slot uses its rect without any offset. It is
                                        // looked up by the same name, resource 17668, that is used
                                        // for its rect.
                                        if (!placed && ohc.GetRectFor(ResourceDecoder.ReadResourceString(17668)) != null)
                                        {
                                            if (CGRect.IntersectsRect(ohc.GetRectFor(ResourceDecoder.ReadResourceString(17668)).GetRect(), r2))
                                            {
                                                if (objectsStandingOnRect[ResourceDecoder.ReadResourceString(17668)] is EmptyMarker)
                                                {
                                                    v2.Object.Position_state = ResourceDecoder.ReadResourceString(33082);
                                                    if (moving)
                                                    {
                                                        placed = true;
                                                    }
                                                    else
                                                    {
                                                        v2.Object.StringValue(ResourceDecoder.ReadResourceString(33060), ResourceDecoder.ReadResourceString(17668));
                                                        v1.Hold(v2, ResourceDecoder.ReadResourceString(11084));
                                                        return true;
                                                    }
                                                }
                                            }
                                        }

                                        // When no slot matched, a moving object shows the state
                                        // from resource 5942, and a stopped object has both its
                                        // Position_state and its slot name cleared to empty
                                        // strings.
                                        if (!placed)
                                        {
                                            if (moving)
                                            {
                                                v2.Object.Position_state = ResourceDecoder.ReadResourceString(5942);
                                            }
                                            else
                                            {
                                                v2.Object.Position_state = "";
                                                v2.Object.StringValue(ResourceDecoder.ReadResourceString(33060), "");
                                            }
                                        }

                                        // Redraws this view so the image follows whatever
                                        // Position_state was set above. A placement made while
                                        // moving does not return here, so the checks below still
                                        // run.
                                        v2.UpdateImage();
                                    }
                                }
                            }

                            // Part attachment is tried on candidates of type 5042 or 41358, except
                            // those of type 5718. It runs only after the move ends, and only when
                            // this object has no heldInHand dictionary or no current partner.
                            if (v1.Object.IsType(ResourceDecoder.ReadResourceString(5042)) || v1.Object.IsType(ResourceDecoder.ReadResourceString(41358)))
                            {
                                if (v1.Object.IsType(ResourceDecoder.ReadResourceString(5718)))
                                {
                                }
                                else
                                {
                                    if (heldInHand == null || v2.InteractingWith == null)
                                    {
                                        if (moving)
                                        {

                                        }
                                        else
                                        {
                                            // Hats and objects of type 39808 are tested against
                                            // the candidate's 17668 rect, raised by 20 units. A
                                            // rect at origin (10, 100) is tested at (10, 120) with
                                            // the same width and height.
                                            if (v2.Object.Hat || v2.Object.IsType(ResourceDecoder.ReadResourceString(39808)))
                                            {
                                                CGRect tmp = v1.Object.GetRectFor(ResourceDecoder.ReadResourceString(17668))?.GetRect();
                                                if (tmp != null)
                                                {

                                                    tmp = CGRect.Make(tmp.origin.X, tmp.origin.Y + 20, CGRect.GetWidth(tmp), CGRect.GetHeight(tmp));
                                                    CGRect rect1 = v2.GetSceneParent().ConvertRectBetween(v2.GetDisplayRect(), v1);
                                                    if (CGRect.IntersectsRect(tmp, rect1))
                                                    {
                                                        // Attaching also needs IsTopmostInRect to accept the
                                                        // candidate for that rect, converted into room
                                                        // space, with this view passed as the third
                                                        // argument.
                                                        if (v1.RoomView.IsTopmostInRect(v1, v1.ConvertRectBetween(tmp, v1.RoomView), v2))
                                                        {
                                                            // A hat goes into part 17668 when the candidate has
                                                            // that part. Otherwise an object of type 39808 goes
                                                            // into part 39808 if the candidate has it. In both
                                                            // cases the partner is cleared because the move has
                                                            // ended.
                                                            if (v1.Object.HasPart(ResourceDecoder.ReadResourceString(17668)) && v2.Object.Hat)
                                                            {
                                                                v1.Hold(v2, ResourceDecoder.ReadResourceString(17668));
                                                                InteractingWith = null;
                                                                return true;
                                                            }
                                                            else if (v1.Object.HasPart(ResourceDecoder.ReadResourceString(39808)))
                                                            {
                                                                if (v2.Object.IsType(ResourceDecoder.ReadResourceString(39808)))
                                                                {
                                                                    v1.Hold(v2, ResourceDecoder.ReadResourceString(39808));
                                                                    InteractingWith = null;
                                                                    return true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (!moving)
                                            {
                                                // A second chance for type 39808. This time the
                                                // candidate's own 39808 rect is used, with no
                                                // 20-unit raise, and the candidate must have that
                                                // part.
                                                if (v2.Object.IsType(ResourceDecoder.ReadResourceString(39808)))
                                                {
                                                    CGRect tmp = v1.Object.GetRectFor(ResourceDecoder.ReadResourceString(39808))?.GetRect();

                                                    CGRect rect1 = v2.GetSceneParent().ConvertRectBetween(v2.GetDisplayRect(), v1);
                                                    if (v1.Object.HasPart(ResourceDecoder.ReadResourceString(39808)) && CGRect.IntersectsRect(tmp, rect1))
                                                    {
                                                        if (v1.RoomView.IsTopmostInRect(v1, v1.ConvertRectBetween(tmp, v1.RoomView), v2))
                                                        {
                                                            v1.Hold(v2, ResourceDecoder.ReadResourceString(39808));
                                                            InteractingWith = null;
                                                            return true;
                                                        }
                                                    }
                                                }
                                            }

                                            if (!moving)
                                            {
                                                // Glasses are attached into part 39740 using the
                                                // same overlap and topmost tests.
                                                if (v2.Object.Glasses)
                                                {
                                                    CGRect tmp = v1.Object.GetRectFor(ResourceDecoder.ReadResourceString(39740))?.GetRect();

                                                    CGRect rect1 = v2.GetSceneParent().ConvertRectBetween(v2.GetDisplayRect(), v1);
                                                    if (v1.Object.HasPart(ResourceDecoder.ReadResourceString(39740)))
                                                    {

                                                        if (CGRect.IntersectsRect(tmp, rect1))
                                                        {
                                                            if (v1.RoomView.IsTopmostInRect(v1, v1.ConvertRectBetween(tmp, v1.RoomView), v2))
                                                            {
                                                                v1.Hold(v2, ResourceDecoder.ReadResourceString(39740));
                                                                InteractingWith = null;
                                                                return true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (moving)
                                            {

                                            }
                                            else
                                            {
                                                // Holdable objects try part 11360 first and then
                                                // part 11380. The first part that exists, overlaps
                                                // and passes the topmost test receives the object.
                                                if (v2.Object.Holdable)
                                                {
                                                    CGRect tmp = v1.Object.GetRectFor(ResourceDecoder.ReadResourceString(11360))?.GetRect();

                                                    CGRect rect1 = v2.GetSceneParent().ConvertRectBetween(v2.GetDisplayRect(), v1);
                                                    if (v1.Object.HasPart(ResourceDecoder.ReadResourceString(11360)))
                                                    {

                                                        if (CGRect.IntersectsRect(tmp, rect1))
                                                        {
                                                            if (v1.RoomView.IsTopmostInRect(v1, v1.ConvertRectBetween(tmp, v1.RoomView), v2))
                                                            {
                                                                v1.Hold(v2, ResourceDecoder.ReadResourceString(11360));
                                                                InteractingWith = null;
                                                                return true;
                                                            }
                                                        }
                                                    }

                                                    tmp = v1.Object.GetRectFor(ResourceDecoder.ReadResourceString(11380))?.GetRect();

                                                    rect1 = v2.GetSceneParent().ConvertRectBetween(v2.GetDisplayRect(), v1);
                                                    if (v1.Object.HasPart(ResourceDecoder.ReadResourceString(11380)))
                                                    {

                                                        if (CGRect.IntersectsRect(tmp, rect1))
                                                        {
                                                            if (v1.RoomView.IsTopmostInRect(v1, v1.ConvertRectBetween(tmp, v1.RoomView), v2))
                                                            {
                                                                v1.Hold(v2, ResourceDecoder.ReadResourceString(11380));
                                                                InteractingWith = null;
                                                                return true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }



                            // The proximity section needs the views to intersect, a nonzero number
                            // under resource 29194 on this object, a string under resource 10790
                            // on the candidate, and this object not being held.
                            if (v1.IntersectsWith(v2))
                            {
                                if ((double)v2.Object.NumberValue(ResourceDecoder.ReadResourceString(29194)) != 0 && v1.Object.StringValue(ResourceDecoder.ReadResourceString(10790)) != null)
                                {
                                    if (!v2.Object.IsHeld)
                                    {
                                        bool c = true;
                                        // c decides whether this object's PersonType may use the
                                        // candidate. With no dictionary under resource 31476,
                                        // every type is allowed except type 10766. With the
                                        // dictionary, the entry for the PersonType decides. A type
                                        // 10766 object that fails that entry can still pass if the
                                        // dictionary's own 10766 entry is true and this object has
                                        // something on resource 10790.
                                        ValueBoxer kissRects = v1.Object.ObjectValue(ResourceDecoder.ReadResourceString(31476));
                                        if (!(kissRects is EmptyMarker))
                                        {
                                            c = ((PlistDictionary)kissRects).ObjectForKey(v2.Object.PersonType).BoolValue();

                                            if (!c && v2.Object.IsType(ResourceDecoder.ReadResourceString(10766)) && ((PlistDictionary)kissRects)[ResourceDecoder.ReadResourceString(10766)].BoolValue())
                                            {
                                                c = v2.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != null;
                                            }
                                        }
                                        else if (v2.Object.IsType(ResourceDecoder.ReadResourceString(10766)))
                                        {
                                            c = false;
                                        }

                                        if (c)
                                        { 
                                            // desiredPoint is the candidate's target point, read
                                            // from numbers 13346 and 20190. mouthObjCenterPoint is
                                            // this object's centre shifted by its numbers 41374
                                            // and 29194, then converted into the candidate's space
                                            // for comparison.
                                            CCPoint desiredPoint = new CCPoint((float)v1.Object.NumberValue(ResourceDecoder.ReadResourceString(13346)), (float)v1.Object.NumberValue(ResourceDecoder.ReadResourceString(20190)));
                                            CCPoint mouthObjCenterPoint = new CCPoint((float)(v2.Object.Width / 2f + v2.Object.NumberValue(ResourceDecoder.ReadResourceString(41374))), (float)(v2.Object.Height / 2f + v2.Object.NumberValue(ResourceDecoder.ReadResourceString(29194))));
                                            CCPoint mouthPoint = v2.ConvertPointBetween(mouthObjCenterPoint, v1);

                                            double num7 = Math.Pow(desiredPoint.X - mouthPoint.X, 2) + Math.Pow(desiredPoint.Y - mouthPoint.Y, 2);

                                            // The starting Position_state is copied so the view is
                                            // redrawn only if the state actually changes.
                                            string initialState = v2.Object.Position_state.Copy();

                                            // A range of 0 on the candidate falls back to 35, and
                                            // the squared distance is compared with the squared
                                            // range. With range 35 the limit is 1225: offsets of
                                            // (30, 20) give 1300 and miss, while (20, 20) give 800
                                            // and match.
                                            int kissRange = (int)v1.Object.NumberValue(ResourceDecoder.ReadResourceString(41392));
                                            if (kissRange == 0)
                                                kissRange = 35;
                                            if (num7 < (kissRange * kissRange))
                                            {
                                                // The new state joins resource 13300 with the
                                                // candidate's 10790 string. After the move ends, Sit
                                                // commits it. While moving, only the layer index is
                                                // raised to 400000 so the preview draws above other
                                                // views.
                                                v2.Object.Position_state = ResourceDecoder.ReadResourceString(13300) + v1.Object.StringValue(ResourceDecoder.ReadResourceString(10790));
                                                if (!moving)
                                                {
                                                    v2.Sit(v1);
                                                }
                                                else
                                                {
                                                    v2.layoutController.SetLayerIndex(400000);
                                                }

                                                v2.InteractingWithInteraction(v1, SpriteConfig.FromIdentifier(ResourceDecoder.ReadResourceString(25826)));

                                                if (!v2.Object.Position_state.IsEqualToString(initialState))
                                                    v2.UpdateImage();
                                                return true;
                                            }
                                        }
                                    }
                                }

                                if (interactions.Count > 0)
                                {
                                    // Each SpriteConfig is tried in list order, and the first
                                    // whose Interactions method returns true ends the call.
                                    // Transparent entries are skipped before any swap, so the
                                    // roles stay in order.
                                    foreach (SpriteConfig interaction in interactions)
                                    {
                                        if (interaction.GetIsTransparent())
                                            continue;
                                        // A visible entry swaps v1 and v2 so the Interactions
                                        // method gets the two views in the other order. The swap
                                        // is undone at the end of the iteration whenever the
                                        // method did not succeed.
                                        if (interaction.GetIsVisible())
                                        {
                                            var temmp = v1;
                                            v1 = v2;
                                            v2 = temmp;
                                        }

                                        // The type-5042 holders of both objects and their
                                        // ObjectSyncVal values are captured before the method
                                        // runs. After it succeeds, they are compared again to see
                                        // which holders changed.
                                        DHObject otherHolder1 = v1.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042));

                                        DHObject otherHolder2 = v2.Object.GetHolderOfType(ResourceDecoder.ReadResourceString(5042));

                                        int olderSyncVal1 = otherHolder1 != null ? otherHolder1.ObjectSyncVal : 0;
                                        int olderSyncVal2 = otherHolder2 != null ? otherHolder2.ObjectSyncVal : 0;


                                        bool passed = true;

                                        // A hint is a trial Position_state. v1 is redrawn in that
                                        // state, IntersectsWith is tested again, and then the old
                                        // state and image are restored. A failed test stops the
                                        // interaction from running.
                                        if (interaction.GetHint() != null)
                                        {
                                            var initialState = v1.Object.Position_state.Copy();

                                            v1.Object.Position_state = interaction.GetHint();
                                            v1.UpdateImage();

                                            CGRect intialRect = CGRect.Make(v1.GetLogicalPosition().X - v1.Object.Width / 2f, v1.GetLogicalPosition().Y - v1.Object.Height / 2f, v1.Object.Width, v1.Object.Height);

                                            intersectionRectObj1 = v1.GetSceneParent().ConvertRectBetween(intialRect, roomView);

                                            if (!v1.IntersectsWith(v2))
                                            {
                                                passed = false;
                                            }

                                            v1.Object.Position_state = initialState;
                                            v1.UpdateImage();
                                        }

                                        // A note is checked the same way as a hint. Both must pass
                                        // when both are present.
                                        if (interaction.GetNote() != null)
                                        {
                                            var initialState = v1.Object.Position_state.Copy();

                                            v1.Object.Position_state = interaction.GetNote();
                                            v1.UpdateImage();

                                            CGRect intialRect = CGRect.Make(v1.GetLogicalPosition().X - v1.Object.Width / 2f, v1.GetLogicalPosition().Y - v1.Object.Height / 2f, v1.Object.Width, v1.Object.Height);

                                            intersectionRectObj1 = v1.GetSceneParent().ConvertRectBetween(intialRect, roomView);

                                            if (!v1.IntersectsWith(v2))
                                            {
                                                passed = false;
                                            }

                                            v1.Object.Position_state = initialState;
                                            v1.UpdateImage();
                                        }

                                        if (passed)
                                        {
                                            Func<ObjectView, ObjectView, bool> method = null;

                                            if (interaction.GetIdentifier() != null)
                                            {

                                                // The identifier is turned into a method name by
                                                // uppercasing its first letter, so "abc" looks up
                                                // Interactions.Abc(ObjectView, ObjectView). The
                                                // result is cached even when no method is found. A
                                                // null in the cache then means no method, and
                                                // reflection is not repeated for that identifier.
                                                if (!Interactions.DelegateCache.TryGetValue(interaction.GetIdentifier(), out method))
                                                {
                                                    MethodInfo methodInfo = typeof(Interactions).GetMethod(interaction.GetIdentifier().Substring(0, 1).ToUpper() + interaction.GetIdentifier().Substring(1), new Type[] { typeof(ObjectView), typeof(ObjectView) });
                                                    if (methodInfo != null)
                                                    {
                                                        method = (Func<ObjectView, ObjectView, bool>)Delegate.CreateDelegate(typeof(Func<ObjectView, ObjectView, bool>), methodInfo);
                                                    }
                                                    Interactions.DelegateCache[interaction.GetIdentifier()] = method;
                                                }

                                            }
                                            if (method != null && method(v1, v2))
                                            {
                                                // A holder whose ObjectSyncVal differs from the
                                                // captured value is passed to
                                                // PageGalleryView.Current.TrackObject. When both
                                                // objects share one holder, it is checked only once.
                                                if (otherHolder1?.ObjectSyncVal != olderSyncVal1)
                                                {
                                                    PageGalleryView.Current.TrackObject(otherHolder1);
                                                }
                                                if ((otherHolder1 != otherHolder2))
                                                {
                                                    if (otherHolder2?.ObjectSyncVal != olderSyncVal2)
                                                    {
                                                        PageGalleryView.Current.TrackObject(otherHolder2);
                                                    }
                                                }

                                                if (!moving)
                                                {
                                                    v1.Object.StopMoving();
                                                }
                                                // While moving, the partner is recorded on vself,
                                                // along with InteractingWithFrameLock, and the
                                                // partner is always whichever swapped view is not
                                                // vself. After the move ends, the partner is cleared
                                                // instead, because the interaction has been
                                                // committed.
                                                if (moving)
                                                {
                                                    interacted = true;
                                                    InteractingWithFrameLock = true;
                                                    if (v1 == vself)
                                                    {
                                                        vself.InteractingWithInteraction(v2, interaction);
                                                    }
                                                    else
                                                    {
                                                        vself.InteractingWithInteraction(v1, interaction);
                                                    }
                                                }
                                                else
                                                {
                                                    vself.InteractingWith = null;
                                                }

                                                return true;
                                            }
                                        }
                                        // Undoes the swap from the start of this iteration so the
                                        // next SpriteConfig sees the candidate as v1 again.
                                        if (interaction.GetIsVisible())
                                        {
                                            var temmp = v2;
                                            v2 = v1;
                                            v1 = temmp;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Every path that sets interacted returns straight away. Reaching this point means no
            // candidate matched, so the partner is cleared and false is returned.
            if (!interacted)
                vself.InteractingWith = null;

            return interacted;
        }
    }
}
