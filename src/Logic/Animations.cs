/*
 * Per-object behaviours for room objects: each method takes an ObjectView and reads or writes its
 * Object's state, open flag and named values, then updates images, sounds, subviews or opacity.
 * Mixer and Fridgelight change volume or opacity by a small step per call, so they only reach
 * their targets when called repeatedly. Dotoaster and Toaster share the "time" value: Dotoaster
 * stores it and Toaster calls Poptoaster once more than five seconds have passed. Oven_door and
 * Microwave_door switch State between "op" and "" and emit smoke puffs.
 */
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using System;
using ValueParticles;

namespace BriroVia;

partial class Animations {
    public static void Flush(ObjectView view) {
        // Any view not named "particle" hands the effect to the room's view named "particle".
        if (!view.Object.Name.IsEqualToString("particle")) {
            Flush(view.RoomView.FindViewByName("particle"));
            return;
        }
        // While the sound is still playing, a repeated trigger does nothing.
        if (view.SoundPlaying) return;
        view.PlaySound();
        ParticleEmitter particle = null;
        // If several emitters exist, the last one in the subview list is used.
        foreach (var o in view.GetSubviewList()) {
            if (o is ParticleEmitter particle2) {
                particle = particle2;
            }
        }
        // The emitter is built and sized to the object only on first use; later calls reuse it.
        if (particle == null) {
            particle = new ParticleEmitter(CGRect.Make(0, 0, view.Object.Width, view.Object.Height));
            view.AddSubview(particle);
            particle.StartAtParticle(new CCPoint(1, 5), typeof(ValueBurnParticle), 15, 1, null, view);
        }
        view.Object.ValueValue("particle", 200);
        particle.Start();
    }

    public static void Oven_door(ObjectView door) {
        ObjectView view = door.RoomView.FindViewByName("oven");
        bool covered = false;
        // The oven counts as covered when another movable view with a smaller Depth overlaps its
        // display rect.
        foreach (var o in door.RoomView.GetSubviewList()) {
            if (door == o) continue;
            ObjectView x = o as ObjectView;
            if (!x.Object.Movable) continue;
            if (!(x.Object.Depth < view.Object.Depth)) continue;
            if (!CGRect.IntersectsRect(x.GetDisplayRect(), view.GetDisplayRect())) continue;
            covered = true;
        }

        if (!covered) { view.Object.State = ""; view.UpdateImage(); return; }
        view.Object.State = "op";
        view.UpdateImage();
        // Smoke appears only while the door is closed; the first puff's vertical vector is divided
        // by 1.5, and the second is left unchanged.
        if (door.Object.Open) return;
        CreateSmokePuff(view).Vector_y /= 1.5f;
        CreateSmokePuff(view).Vector_y /= 1f;
    }

    public static void Microwave_door(ObjectView view) {
        if (!view.Object.Open) {
            view.RoomView.FindViewByName("cooking_timer").StopSound();
            // This runs only when the door is closed and the state is "op". Subviews flagged
            // "lightning" switch to the "li" image, and the others get "li" set to 1000.
            if (view.Object.State.IsEqualToString("op")) {
                view.Object.State = "";
                //microwave contains the lightning...
                ObjectView inner = view.RoomView.FindViewByName("microwave");
                CreateSmokePuff(inner).Vector_y /= 2;
                CreateSmokePuff(inner).Vector_y /= 2;
                CreateSmokePuff(inner).Vector_y /= 2;
                foreach (var o in inner.GetSubviewList()) {
                    ObjectView dore = (ObjectView)o;
                    if (dore.Object.Bool("lightning")) {
                        dore.Object.State = "li";
                        dore.UpdateImage();
                        continue;
                    }
                    dore.Object.ValueValue("li", 1000);
                }
            }
        }
        // Runs in every case, including when the door is open.
        view.UpdateImage();
    }

    public static void Mixer_toggle(ObjectView mixer) {
        bool b = !mixer.Object.Bool("op");
        mixer.Object.BoolValue("op", b);
        // Turning the mixer off mutes its background sound and requests the "bother_dog" sound.
        if (b) return;
        mixer.BackgroundSound.SetVolume(0);
        mixer.RoomView.GetSound("bother_dog", false);
    }

    public static void Mixer(ObjectView mixer) {
        bool b2 = mixer.Object.Bool("op");
        bool a = true;
        // The background sound starts at volume 0 and then fades in.
        if (mixer.BackgroundSound == null) {
            mixer.PlayBackgroundSound("roomToneBright").SetVolume(0);
        }
        // While the mixer is on, each part's hidden flag flips every call. The value a stays true
        // only if every part was hidden before the flip; in that case the first part is hidden
        // again, so all parts are never shown at once.
        foreach (SceneNode part in mixer.GetSubviewList()) {
            if (b2) {
                if (!part.IsHidden()) a = false;
                part.SetHidden(!part.IsHidden());
            }
            else {
                part.SetHidden(true);
            }
        }
        if (b2 & a) {
            mixer.GetSubviewList()[0].SetHidden(true);
        }
        if (!b2) return;
        var sound = mixer.BackgroundSound;
        // Volume rises by 0.01 per call, so it takes about 100 calls from 0 to reach 1; after
        // that, each call runs Bother_dog.
        if (sound.GetVolume() < 1) {
            sound.SetVolume(sound.GetVolume() + 0.01f);
            return;
        }
        Bother_dog(mixer);
    }

    public static void Fridgedoor(ObjectView door) {
        // Open stores 0, and closed stores the current Unix seconds.
        if (door.Object.Open) {
            door.Object.NumberValue("state", 0);
            return;
        }
        door.Object.NumberValue("state", System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }

    public static void Fridgelight(ObjectView dark) {
        ObjectView light;
        // The "fridgelight" view is looked up once, then cached in TempObject.
        light = dark.Object.TempObject("fridgelight") as ObjectView;
        if (light == null) {
            light = dark.RoomView.FindViewByName("fridgelight");
            dark.Object.TempObject("fridgelight", light);
        }

        DHObject time = light.Object;
        DateTimeOffset date = System.DateTimeOffset.FromUnixTimeSeconds((long)time.NumberValue("state"));
        // A stored value of 0 fades the dark overlay toward opaque by 0.01 per call.
        if (time.NumberValue("state") == 0) {
            if (dark.GetOpacityValue() < 1)
                dark.SetOpacityValue(dark.GetOpacityValue() + 0.01f);
            return;
        }
        var elasped = System.DateTimeOffset.UtcNow - date;
        // More than 20 seconds after the stored time, the overlay flickers. On even seconds it
        // darkens by 0.1; on odd seconds it lightens by 0.1, playing a sound if opacity is above
        // 0.9.
        if (elasped.TotalSeconds > 20)
        {
            if (elasped.Seconds % 2 <= 0)
            {
                if (dark.GetOpacityValue() < 1) dark.SetOpacityValue(dark.GetOpacityValue() + 0.1f);
                return;
            }
            if (dark.GetOpacityValue() > 0.9)
            {
                dark.PlaySound();
            }
            if (dark.GetOpacityValue() > 0) dark.SetOpacityValue(dark.GetOpacityValue() - 0.1f);
            return;
        }
        // During the first 20 seconds, the overlay fades by 0.03 per call.
        if (dark.GetOpacityValue() > 0)
            dark.SetOpacityValue(dark.GetOpacityValue() - 0.03f);
    }

    public static void Dotoaster(ObjectView toaster) {
        var anim = new CenterSync();
        DateTime? time = toaster.Object.ObjectValue("time").Unbox() as DateTime?;
        // If a time is already stored, the press pops the toaster instead.
        if (time.HasValue) {
            Poptoaster(toaster);
            return;
        }

        anim.FirstObject = toaster.Object.GetObjectOn(ResourceDecoder.ReadResourceString(18916));
        anim.SecondObject = toaster.Object.GetObjectOn(ResourceDecoder.ReadResourceString(18934));
        // At least one of the first two objects must be present.
        if (anim.FirstObject == null && anim.SecondObject == null) return;

        anim.FirstView = toaster.FindObjectView(anim.FirstObject);
        anim.SecondView = toaster.FindObjectView(anim.SecondObject);
        anim.ThirdObject = toaster.Object.GetObjectOn(ResourceDecoder.ReadResourceString(18954));
        anim.ThirdView = toaster.FindObjectView(anim.ThirdObject);

        toaster.RoomView.GetSound("oventimeout", false);

        anim.ThirdObject.Center = new CCPoint(anim.ThirdObject.Center.X, anim.ThirdObject.Center.Y + 13);

        if (anim.FirstObject != null) { anim.FirstObject.Center = new CCPoint(anim.FirstObject.Center.X, anim.FirstObject.Center.Y + 13); }

        if (anim.SecondObject != null)
        { anim.SecondObject.Center = new CCPoint(anim.SecondObject.Center.X, anim.SecondObject.Center.Y + 13); }

        // A 0.25-second linear animation moves the views to the centers that were shifted 13 on Y.
        SceneNode.RunAnimationCore(0.25, 0, Easing.EaseType.Linear, anim.SyncCenters, null);

        // Touch is disabled on the loaded items while toasting.
        if (anim.FirstView != null) anim.FirstView.SetTouchEnabled(false);
        if (anim.SecondView != null) anim.SecondView.SetTouchEnabled(false);

        toaster.Object.ObjectValue("time", System.DateTime.UtcNow);
    }

    public static void Toaster(ObjectView toaster) {
        DateTime? time = toaster.Object.ObjectValue("time").Unbox() as DateTime?;
        // The "op" image shows while a time is stored; for example, at 6 seconds the toaster pops.
        if (!time.HasValue) return;
        toaster.Object.State = "op";
        toaster.UpdateImage();
        var diff = System.DateTime.UtcNow.Subtract(time.Value);
        if (diff.TotalSeconds > 5) {
            Poptoaster(toaster);
        }
    }
}
