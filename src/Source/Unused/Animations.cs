/*
 * Per-frame animation routines that each take an ObjectView and adjust scene nodes or values
 * stored on its object. Mirror keeps a set of flipped, inert ghost views inside a mirror view in
 * step with movable objects in the same room. Grow advances a plant's stored scale by elapsed time
 * and can add a sway. The curtain routines record a closed percentage and set a darkness view's
 * opacity. xDaynight steps DeviceReport's master volume, which the curtain routines also read as a
 * lighting floor. View and value names come from ResourceDecoder by id.
 */
namespace BriroVia;

using App.Options;
using TimeStamps;
using CocosSharp;
using ExtensionMethods;
using Markers;
using Resources;
using Scene;
using System;
using System.Collections.Generic;

partial class Animations {
    /// <summary>
    /// Works in three passes: collect reflectable objects from the room, reconcile the mirror's
    /// existing child ghosts against them, then place each ghost. Placement negates ScaleX and
    /// multiplies it by 0.9 to flip the ghost, while ScaleY takes the source's X scale.
    /// </summary>
    public static void Mirror(ObjectView mirror) {
        // When ReturnOne yields zero the mirror is left as it is, existing ghosts included.
        if (DeviceReport.ReturnOne() == 0) {
            return;
        }

        List<SceneNode> reflectedViews = new List<SceneNode>();
        List<DHObject> alsoInMyRoom = new List<DHObject>();
        foreach (ObjectView onTopOfMirror in mirror.RoomView.GetSubviewList()) {
            // Only objects matching either of two resource types are candidates.
            if (!onTopOfMirror.Object.IsType(ResourceDecoder.ReadResourceString(5042))
                && !onTopOfMirror.Object.IsType(ResourceDecoder.ReadResourceString(10766))) {
                continue;
            }
            if (onTopOfMirror.Object.Movable) {
                // Views that are themselves ghosts (GhostOf set) are skipped, so ghosts are never
                // reflected again.
                if (onTopOfMirror.GhostOf == null) {
                    reflectedViews.Add(onTopOfMirror);
                    alsoInMyRoom.Add(onTopOfMirror.Object);
                }
            }
        }

        foreach (ObjectView ghost in mirror.GetSubviewList()) {
            // A ghost is kept only if its object is still reflected and unchanged, and its object
            // is then dropped from alsoInMyRoom. What remains in that list is exactly the set of
            // objects still lacking a ghost.
            if (alsoInMyRoom.Contains(ghost.Object) && !ghost.HasObjectChanged()) {
                alsoInMyRoom.Remove(ghost.Object);
            } else {
                ghost.RemoveFromSuperview();
            }
        }

        foreach (DHObject missing in alsoInMyRoom) {
            // New ghosts take no touches, interactions or animations, and get a 10x10 rect until
            // they are positioned below.
            ObjectView ghost = new ObjectView(missing, false, ResourceDecoder.ReadResourceString(12270));
            mirror.AddSubview(ghost);
            ghost.SetTouchEnabled(false);
            ghost.InteractionsDisabled = true;
            ghost.AnimationsDisabled = true;
            ghost.DrawRect(CGRect.Make(0, 0, 10, 10));
        }

        foreach (ObjectView onTopOfMirror in reflectedViews) {
            ObjectView ghostMirror = null;
            // A linear search over the mirror's children; if several share the object, the last
            // one found is used.
            foreach (ObjectView candidate in mirror.GetSubviewList()) {
                if (candidate.Object == onTopOfMirror.Object) {
                    ghostMirror = candidate;
                }
            }

            // Each mirror name selects an axis (860, 760, 440, 300, default 830), and x is that
            // axis minus the object's X, corrected by overlap. Overlap is how far the object's top
            // passes a line at 600 or 550, clamped to zero or below. Example, first branch with
            // Y=580 and height 80: overlap = 600 - 620 = -20, so x = 860 - X + 40. The 440 and 300
            // branches add overlap*2 instead, and the default divides overlap by 1.4 before
            // clamping.
            string mirrorName = mirror.Object.Name;
            float overlap;
            float x;
            if (mirrorName.IsEqualToString(ResourceDecoder.ReadResourceString(12270))) {
                overlap = 600f - (onTopOfMirror.GetLogicalPosition().Y + onTopOfMirror.GetContentRect().size.Height / 2f);
                if (overlap > 0f) {
                    overlap = 0f;
                }
                x = 860f - onTopOfMirror.GetLogicalPosition().X - overlap * 2f;
            } else if (mirrorName.IsEqualToString(ResourceDecoder.ReadResourceString(12286))) {
                overlap = 550f - (onTopOfMirror.GetLogicalPosition().Y + onTopOfMirror.GetContentRect().size.Height / 2.1f);
                if (overlap > 0f) {
                    overlap = 0f;
                }
                x = 760f - onTopOfMirror.GetLogicalPosition().X - overlap * 2f;
            } else if (mirrorName.IsEqualToString(ResourceDecoder.ReadResourceString(12312))) {
                overlap = 550f - (onTopOfMirror.GetLogicalPosition().Y + onTopOfMirror.GetContentRect().size.Height / 2.1f);
                if (overlap > 0f) {
                    overlap = 0f;
                }
                x = 440f - onTopOfMirror.GetLogicalPosition().X + overlap * 2f;
            } else if (mirrorName.IsEqualToString(ResourceDecoder.ReadResourceString(12342))) {
                overlap = 550f - (onTopOfMirror.GetLogicalPosition().Y + onTopOfMirror.GetContentRect().size.Height / 2.1f);
                if (overlap > 0f) {
                    overlap = 0f;
                }
                x = 300f - onTopOfMirror.GetLogicalPosition().X + overlap * 2f;
            } else {
                overlap = 600f - (onTopOfMirror.GetLogicalPosition().Y + onTopOfMirror.GetContentRect().size.Height / 2f);
                overlap /= 1.4f;
                if (overlap > 0f) {
                    overlap = 0f;
                }
                x = 830f - onTopOfMirror.GetLogicalPosition().X - overlap * 2f;
            }

            // Place the ghost
            ghostMirror.SetLogicalPosition(new CCPoint(x, onTopOfMirror.GetLogicalPosition().Y - mirror.GetDisplayRect().origin.Y));
            ((CCNode)ghostMirror).ScaleX = -0.9f * onTopOfMirror.GetScaleXValue();
            ((CCNode)ghostMirror).ScaleY = onTopOfMirror.GetScaleXValue();
            // The ghost takes the source's layer index so it sorts at the same depth. Its Y is
            // shifted by the mirror's display origin, which places it in the mirror's own space.
            ghostMirror.layoutController.SetLayerIndex(onTopOfMirror.layoutController.GetLayerIndex());

            // Each part of the ghost copies position and scale from the source part holding the
            // same object. If that part has a Ghost, the Ghost's values are used instead, with the
            // position passed through ConvertPointTo using the part's scene parent.
            foreach (ObjectView ghostPart in ghostMirror.GetSubviewList()) {
                if (ghostPart == null) {
                    continue;
                }
                ObjectView hidden = null;
                foreach (SceneNode subview in onTopOfMirror.GetSubviewList()) {
                    ObjectView part = subview as ObjectView;
                    if (part == null || part.Object != ghostPart.Object) {
                        continue;
                    }
                    hidden = part;
                    if (hidden.Ghost != null) {
                        hidden = hidden.Ghost;
                    }
                }
                if (hidden != null) {
                    ghostPart.SetLogicalPosition(onTopOfMirror.ConvertPointTo(hidden.GetLogicalPosition(), hidden.GetSceneParent()));
                    ghostPart.ApplyUniformScale(hidden.GetScaleXValue());
                }
            }
        }
    }

    /// <summary>
    /// Runs only when the object's position state equals one resource string. A stored timestamp
    /// marks the last update, so growth depends on elapsed time rather than on how often this is
    /// called.
    /// </summary>
    public static void Grow(ObjectView plant) {
        if (!plant.Object.Position_state.Equals(ResourceDecoder.ReadResourceString(8238))) {
            return;
        }
        object item = plant.Object.ObjectValue(ResourceDecoder.ReadResourceString(12386));
        DateTime prev;
        // On the first call there is no stamp (EmptyMarker), so one is seeded 20 ms in the past,
        // making the first step one 20 ms tick.
        if (item is EmptyMarker) {
            prev = DateTime.UtcNow.AddMilliseconds(-20);
            plant.Object.ObjectValue(ResourceDecoder.ReadResourceString(12386), new TimeStamp(prev));
        } else {
            prev = ((TimeStamp)item).GetTime();
        }

        var frameEnd = DateTime.UtcNow;
        TimeSpan time;
        // When ReturnOne yields zero, updates are throttled. Under one second since the stamp
        // returns early without restamping, so time accumulates until a full second has passed.
        if (DeviceReport.ReturnOne() == 0) {
            time = frameEnd.Subtract(prev);
            if (time.TotalMilliseconds / 1000.0 < 1) {
                return;
            }
        }
        plant.Object.ObjectValue(ResourceDecoder.ReadResourceString(12386), new TimeStamp(frameEnd));

        // Growth per 20 ms tick is 0.0001, or 0.0006 while a flag value is nonzero, and the flag
        // is cleared after one use. Example: 1000 ms is 50 ticks, giving 0.005 normally or 0.03
        // with the flag.
        float resize = 0.0001f;
        time = frameEnd.Subtract(prev);
        float distance = resize * (float)(time.TotalMilliseconds / 20.0);
        if (plant.Object.NumberValue(ResourceDecoder.ReadResourceString(12408)) != 0) {
            float growFactor = 0.0006f;
            time = frameEnd.Subtract(prev);
            distance = growFactor * (float)(time.TotalMilliseconds / 20.0);
        }
        plant.Object.NumberValue(ResourceDecoder.ReadResourceString(12408), 0);

        var size = (float)plant.Object.NumberValue(ResourceDecoder.ReadResourceString(8224));
        size += distance;
        // Scale is capped at 0.95, and a negative result resets to 0.3 rather than zero.
        if (size > 0.95) {
            size = 0.95f;
        }
        if (size < 0) {
            float minSize = 0.3f;
            size = minSize;
        }
        plant.Object.NumberValue(ResourceDecoder.ReadResourceString(8224), size);
        plant.ApplyUniformScale(size);

        if (!plant.Object.BoolValue(ResourceDecoder.ReadResourceString(12420))) {
            return;
        }
        // The pivot moves to the top centre whenever the sway flag is set, even if the sway below
        // is then skipped.
        plant.layoutController.SetPivot(new CCPoint(0.5f, 1));
        if (DeviceReport.ReturnOne() <= 0) {
            return;
        }

        // The sway is a cosine of wall-clock seconds (Ticks / 10^7) at 1.5 rad/s with amplitude
        // 0.1 rad. Converted to degrees for SkewX, that is about ±5.7°.
        double tiltFreq = 1.5;
        float tiltAmp = 0.1f;
        float tiltAngle = (float)Math.Cos(DateTime.UtcNow.Ticks / (10.0 * 1000 * 1000) * tiltFreq) * tiltAmp;
        ((CCNode)plant).SkewX = (float)(tiltAngle * 180f / Math.PI); // rad to deg
    }

    /// <summary>
    /// Reparents the named curtain view under view, and does nothing if the room has no such view.
    /// </summary>
    public static void Parent_curtain_init(ObjectView view) {
        ObjectView curtain = view.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12442));
        if (curtain == null) return;
        view.AddSubview(curtain);
    }

    /// <summary>
    /// Stores the current closed percentage under a named value, then recomputes darkness with the
    /// variant that also dims a parent view.
    /// </summary>
    public static void Curtain_parents(ObjectView objectView) {
        double newsize = objectView.Object.NumberValue(ResourceDecoder.ReadResourceString(12472));
        float percentageClosed = objectView.Object.GetPercentageClosed();
        objectView.Object.NumberValue(ResourceDecoder.ReadResourceString(12472), percentageClosed);
        Curtain_parents_darkness(objectView);
    }

    public static void Curtain_parents_darkness(ObjectView objectView) {
        ObjectView darkness = objectView.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12508));
        if (darkness == null) {
            return;
        }
        ObjectView curtainBack = objectView.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12528));
        ObjectView curtainFront = objectView.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12442));

        // The null-conditional reads make the average null when either curtain is missing, and the
        // method then leaves opacity unchanged.
        float? vector1 = curtainBack?.Object.GetPercentageClosed();
        float? vector2 = curtainFront?.Object.GetPercentageClosed();
        double? finalVector = (vector1 + vector2) / 2d;
        if (finalVector is null) {
            return;
        }

        // Opacity is the larger of master volume/1.2 and the curtain average, also applied to an
        // optional named view. Example: volume 0.6 gives 0.5, curtains 0.4 and 0.8 average 0.6, so
        // 0.6 is used.
        float percentageClosed = DeviceReport.GetMasterVolume()/1.2f;
        ObjectView modelParent = objectView.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12556));
        if (percentageClosed > finalVector) {
            darkness.SetOpacityValue(percentageClosed);
            modelParent?.SetOpacityValue(percentageClosed);
        } else {
            darkness.SetOpacityValue((float)finalVector);
            modelParent?.SetOpacityValue((float)finalVector);
        }
    }

    /// <summary>
    /// Same bookkeeping as Curtain_parents, but darkness comes from CurtainDarkness.
    /// </summary>
    public static void Curtain(ObjectView objectView) {
        double newsize = objectView.Object.NumberValue(ResourceDecoder.ReadResourceString(12472));
        float percentageClosed = objectView.Object.GetPercentageClosed();
        objectView.Object.NumberValue(ResourceDecoder.ReadResourceString(12472), percentageClosed);
        CurtainDarkness(objectView);
    }

    /// <summary>
    /// Needs only the front curtain and falls back to its value alone when there is no back
    /// curtain. Only the darkness view is updated.
    /// </summary>
    public static void CurtainDarkness(ObjectView objectView) {
        ObjectView darkness = objectView.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12508));
        ObjectView curtainBack = objectView.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12528));
        ObjectView curtainFront = objectView.RoomView.GetViewByName(ResourceDecoder.ReadResourceString(12442));
        if (darkness is null || curtainFront is null) {
            return;
        }

        float finalVector;
        if (curtainBack is not null) {
            float vector1 = curtainBack.Object.GetPercentageClosed();
            float vector2 = curtainFront.Object.GetPercentageClosed();
            finalVector = (vector1 + vector2) / 2;
        } else {
            finalVector = curtainFront.Object.GetPercentageClosed();
        }

        float percentageClosed = DeviceReport.GetMasterVolume()/1.2f;
        // Dividing by 1.4 weakens the curtain term. Example: front 0.7 gives 0.5, volume 0.48
        // gives 0.4, so 0.5 is used.
        finalVector /= 1.4f;
        if (percentageClosed > finalVector) {
            darkness.SetOpacityValue(percentageClosed);
        } else {
            darkness.SetOpacityValue(finalVector);
        }
    }

    /// <summary>
    /// objectView itself serves as the front view when its name matches; otherwise that view is
    /// looked up in its room.
    /// </summary>
    public static void xDaynight(ObjectView objectView) {
        var originalObject = objectView;
        ObjectView blindFront;
        if (objectView.Object.Name.Equals(ResourceDecoder.ReadResourceString(12508))) {
            blindFront = objectView;
        } else {
            blindFront = objectView.RoomView?.GetViewByName(ResourceDecoder.ReadResourceString(12508));
        }
        ObjectView blindBack = blindFront?.RoomView?.GetViewByName(ResourceDecoder.ReadResourceString(12574));

        Do_light_source(blindFront);

        // Each call moves the master volume 0.01 toward 0 in debug mode, or toward 1 otherwise,
        // clamped to that range.
        float lighting = DeviceReport.GetMasterVolume();
        if (DeviceReport.GetIsDebugMode()) {
            lighting -= 0.01f;
            if (lighting < 0) {
                lighting = 0f;
            }
        } else {
            lighting += 0.01f;
            if (lighting > 1) {
                lighting = 1f;
            }
        }
        // Writing the value back makes repeated calls ramp it: from 0.5, fifty normal-mode calls
        // reach 1 and it stays there. The curtain routines read this same value as their lower
        // bound.
        DeviceReport.SetMasterVolume(lighting);
        originalObject.SetOpacityValue(lighting);
        blindBack?.SetOpacityValue(lighting);
    }
}
