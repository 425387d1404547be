/*
 * Drives a car view frame by frame and moves cached objects between neighbouring rooms. Ambulance
 * reads and writes flags and values stored on car.Object ("reverse", "progress.ambulance",
 * "direction", "casts.shadows", the "path" list and "light angle"), so each call builds on the
 * previous one. A "mark" on the front or back part turns the light-and-sound mode on and off, the
 * X history in "path" decides which way the car faces, and facing sets the mirrored scales, wheel
 * angles and part states. When the car is not being moved, it applies damped horizontal velocity
 * with edge rules that depend on adjacent tiles. Exhaust_init adds a stopped particle emitter and
 * then passes three cached objects to _find_vehicleView, which re-homes an object into the view's
 * room when it has crossed over from a neighbour.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using ExtensionMethods;
using Utilities;
using Collections2;
using App.Options;
using App.Playback;
using AnimationPlayback;
using Engine;
using PageGallery;
using Vehicles;
using Effects.Debris;

namespace BriroVia
{
    partial class Animations
    {
        /// <summary>
        /// Returns before touching anything when the car has no "door" temp object; every other
        /// temp object fetched below is used without a null check.
        /// </summary>
        public static void Ambulance(ObjectView car)
        {
            ObjectView _lights = (ObjectView)car.Object.TempObject("backlights");

            ObjectView door = (ObjectView)car.Object.TempObject("door");
            if (door == null)
                return;

            DHObject player = door != null ? door.Object.GetObjectOn("วรุณ") : null;
            // Backlights show only while an object found on the door exists and its PersonType is
            // not "child".
            _lights.SetHidden(player == null || player.PersonType.IsEqualToString("child"));

            ObjectView flash_right                  = (ObjectView)car.Object.TempObject("flash_right");
            ObjectView flash_left                   = (ObjectView)car.Object.TempObject("flash_left");
            
            ObjectView windows_reflect              = (ObjectView)car.Object.TempObject("windows reflect");
            ObjectView windows_reflect_original     = (ObjectView)car.Object.TempObject("windows reflect.. original");
            ObjectView extra_reflect                = (ObjectView)car.Object.TempObject("extra reflect");
            ObjectView extra_reflect_original       = (ObjectView)car.Object.TempObject("extra reflect.. original");
            ObjectView settings_reflect             = (ObjectView)car.Object.TempObject("settings reflect");
            ObjectView settings_reflect_original    = (ObjectView)car.Object.TempObject("settings reflect.. original");

            if (car.Object.Bool("progress.ambulance"))
            {
                // Seconds elapsed since DateTime.MinValue, as a fraction, so the blink phases
                // below follow wall-clock time rather than frame count.
                double _now = DateTime.UtcNow.Ticks / 1e7;
                // v counts twentieths of a second, so one 20-step cycle lasts 1 s. Right is
                // visible when v%20 <= 10 and v is even, left when v%20 >= 10 and v is even: v=4
                // shows right only, v=14 left only, v=10 both, and any odd v hides both, which
                // gives the strobe.
                ulong v = (ulong)(_now * 20);
                flash_right.SetHidden((v % 20 > 10) || (v % 2 != 0));
                flash_left.SetHidden((v % 20 < 10) || (v % 2 != 0));

                // Same pattern at 16 steps per second (a 1.25 s cycle); each "original" overlay
                // copies the visibility of its partner.
                v = (ulong)(_now * 16);
                windows_reflect.SetHidden((v % 20 > 10) || (v % 2 != 0));
                windows_reflect_original.SetHidden(windows_reflect.IsHidden());
                extra_reflect.SetHidden((v % 20 < 10) || (v % 2 != 0));
                extra_reflect_original.SetHidden(extra_reflect.IsHidden());

                // A 25-steps-per-second cycle (0.8 s) in which the settings pair alternates.
                v = (ulong)(_now * 25);
                settings_reflect.SetHidden((v % 20 > 10) || (v % 2 != 0));
                settings_reflect_original.SetHidden((v % 20 < 10) || (v % 2 != 0));

                Bother_dog(car);
            }
            else
            {
                flash_right.SetHidden(true);
                flash_left.SetHidden(true);
                windows_reflect.SetHidden(true);
                windows_reflect_original.SetHidden(true);
                extra_reflect.SetHidden(true);
                extra_reflect_original.SetHidden(true);
                settings_reflect.SetHidden(true);
                settings_reflect_original.SetHidden(true);
            }

            ObjectView front_wheel  = (ObjectView)car.Object.TempObject("front_wheel");
            ObjectView front        = (ObjectView)car.Object.TempObject("front");
            ObjectView back         = (ObjectView)car.Object.TempObject("back");
            ObjectView back_wheel   = (ObjectView)car.Object.TempObject("back_wheel");

            bool _reverse = car.Object.Bool("reverse");
            // The first frame with a mark switches the mode on and requests the start sound; the
            // vertical shake runs on every marked frame.
            if (front.Object.GetObjectOn("mark") != null
             || back.Object.GetObjectOn("mark") != null)
            {
                if (!_reverse)
                {
                    car.Object.BoolValue("reverse", true);
                    car.Object.BoolValue("progress.ambulance", true);
                    car.RoomView.GetSound("ambulance_start", true);
                }

                // Remainder of NextRandom() by 2, divided by 2.5, which for a non-negative result
                // gives 0 or 0.4.
                float _delta = PlatformHelper.NextRandom() % 2 / 2.5f;

                // The body and the wheels move by opposite offsets around their stored centres, so
                // the body appears to bounce on its wheels.
                car.SetLogicalPosition(new CCPoint(car.GetLogicalPosition().X, car.Object.Center.Y + _delta));
                front_wheel.SetLogicalPosition(new CCPoint(front_wheel.GetLogicalPosition().X, front_wheel.Object.Center.Y - _delta));
                back_wheel.SetLogicalPosition(new CCPoint(back_wheel.GetLogicalPosition().X, back_wheel.Object.Center.Y - _delta));
            }
            else if (_reverse)
            {
                car.Object.BoolValue("reverse", false);
                car.Object.BoolValue("progress.ambulance", false);
            }

            // Holds logical X values, newest at index 0, and is trimmed back to 30 entries. _dif
            // compares the current X with the oldest entry: at 900 now and 650 then, _dif is 250,
            // so "direction" becomes false, but only while the car is being moved.
            ObjectList path = car.Object.ObjectValue("path") as ObjectList;
            path.Insert(0, (int)car.GetLogicalPosition().X);
            if (path.Count > 30)
            {
                path.RemoveAt(path.Count - 1);
                int _dif = (int)car.GetLogicalPosition().X - path[path.Count - 1].IntValue();
                if (car.Object.Moving)
                {
                    if (_dif > 200)
                        car.Object.BoolValue("direction", false);
                    else if (_dif < -200)
                        car.Object.BoolValue("direction", true);
                }

            }

            bool _dir = car.Object.Bool("direction");

            // Direction true mirrors the car: ScaleX is negative and ScaleY equals -ScaleX, which
            // is positive. Wheel angle is X/1.2/ScaleY truncated and taken mod 360: at X=600 and
            // ScaleY=1 that is 500, giving -140 here and 140 in the other branch.
            if (_dir)
            {
                car.ScaleX = -Math.Abs(car.ScaleX);
                car.ScaleY = -car.ScaleX;
                float _wheel_angle = -(int)(car.GetLogicalPosition().X / 1.2 / (float)car.ScaleY) % 360;
                back_wheel.SetRotationDegrees(_wheel_angle);
                front_wheel.SetRotationDegrees(_wheel_angle);
            }
            else
            {
                car.ScaleX = Math.Abs(car.ScaleX);
                car.ScaleY = car.ScaleX;
                float _wheel_angle = (int)(car.GetLogicalPosition().X / 1.2 / (float)car.ScaleY) % 360;
                back_wheel.SetRotationDegrees(_wheel_angle);
                front_wheel.SetRotationDegrees(_wheel_angle);
            }

            string p = _dir ? "direction" : "front";
            string pushed_state = _dir ? "close" : "close2";
            
            // Each bumper stores the facing word as its "mark" string, mirrors with the car, and
            // pushes the matching position state into its first subview.
            foreach (ObjectView v in new List<ObjectView>() { front, back})
            {
                v.Object.StringValue("mark", p);

                v.ScaleX = _dir ? -Math.Abs(v.ScaleX) : Math.Abs(v.ScaleX);
                v.ScaleY = Math.Abs(v.ScaleX);

                if (v.GetSubviewList().Count > 0)
                {
                    ObjectView f = (ObjectView)v.GetSubviewList()[0];
                    f.Object.Position_state = pushed_state;
                    f.UpdateImage();
                }
            }

            // "casts.shadows" tracks the direction, so Ambulance_init runs again only on the frame
            // where facing changes.
            if (car.Object.Bool("casts.shadows") != _dir)
            {
                car.Object.BoolValue("casts.shadows", _dir);

                Ambulance_init(car);
            }

            // Sums consecutive differences of the first five entries, which equals path[0] -
            // path[4], the X travel over the last four frames; a path of 100, 90, 80, 70, 60 gives
            // 40.
            float summ = 0;
            if (path.Count > 5)
            {
                for (int i = 1; i < 5; i++)
                {
                    summ += path[i - 1].IntValue() - path[i].IntValue();
                }
            }

            AudioPlayer _light = car.RoomView.GetSound("progress.ambulance", true); 

            float _last_angle = car.Object.Value("light angle");
            _light.Looping = true;


            // Target rises with speed: a summ of 40 gives 1.08. The stored value eases toward it
            // by 0.01 per frame, and Math.Min stops the rise at the target.
            float _delta_angle = Math.Abs(summ) / 500 + 1;

            if (_last_angle < _delta_angle)
            {
                _last_angle = Math.Min(_delta_angle, _last_angle + 0.01f);
            }
            else if (_last_angle > _delta_angle)
                _last_angle -= 0.01f;


            float _angle = _light.Volume;
            // While the mode is on, volume aims at _last_angle - 0.5 but can climb at most 0.05
            // per frame; with _last_angle 1.08 and volume 0.2, volume becomes 0.25. While off,
            // volume drops by 0.01 per frame and _last_angle follows it at +0.5.
            if (car.Object.Bool("progress.ambulance"))
            {
                _angle = _last_angle - 0.5f;
                if (_angle > _light.Volume)
                {
                    _angle = _light.Volume + 0.05f;
                }
            }
            else
            {
                _angle -= 0.01f;
                _last_angle = _angle + 0.5f;
            }

            _angle = Math.Min(_angle, 1);
            _angle = Math.Max(_angle, 0);

            _light.Volume = _angle;
            _light.Position = _last_angle;

            // Persisted so the next frame continues easing from this value.
            car.Object.ValueValue("light angle", _last_angle);

            if (!car.Object.Moving)
            {
                // Depth is the bottom edge (centre Y plus half the scaled height), and it also
                // orders the layer.
                car.Object.Depth = car.Object.Center.Y + car.Object.Height * (float)car.ScaleY / 2;

                car.layoutController.SetLayerIndex(200 * (int)car.Object.Depth);

                // Frame time in 20 ms steps, so the decay is frame-rate independent: a 40 ms frame
                // gives _time 2 and a factor of 0.95^2 = 0.9025.
                double _time = AnimationPlayer.ComputeFrameDelta() / 0.02;
                float _gip = 0.95f;

                bool _not_prop = false;
                // Past the left edge: at full scale with a left neighbour, the car may keep going
                // and only stops once it is moving left faster than 1 and below X -500. Otherwise,
                // leftward motion is damped harder (0.8), and once the car stops or moves right it
                // gets a velocity of 6 that pushes it back in.
                if (car.Object.Center.X < 0)
                {
                    if (car.ScaleY > 0.99 && DeviceReport.GetInstance().GetAdjacentTile(car.Object.Room, -1, 0) != null)
                    {
                        if (car.Object.Vector_x < -1 && car.GetLogicalPosition().X < -500)
                        {
                            car.Object.Vector_x = 0;
                        }
                    }
                    else
                    {
                        if (car.Object.Vector_x < 0)
                            _not_prop = true;

                        if (car.Object.Vector_x >= 0)
                            car.Object.Vector_x = 6f;
                    }

                }

                // The right edge mirrors the left, using the room's scale factor as its width and
                // X 1524 as the stop point.
                if (car.Object.Center.X > car.Object.Room.GetScaleFactor())
                {
                    if (DeviceReport.GetInstance().GetAdjacentTile(car.Object.Room, 1, 0) != null)
                    {
                        if (car.Object.Vector_x > 1 && car.GetLogicalPosition().X > 1024 + 500)
                        {
                            car.Object.Vector_x = 0;
                        }
                    }
                    else
                    {
                        if (car.Object.Vector_x > 0)
                            _not_prop = true;

                        if (car.Object.Vector_x <= 0)
                            car.Object.Vector_x = -6f;
                    }
                }

                if (_not_prop)
                    _gip = 0.8f;

                car.Object.Vector_x *= (float)Math.Pow(_gip, _time);
                // Residual velocity under 0.01 snaps to zero so the car comes to rest.
                if (Math.Abs(car.Object.Vector_x) < 0.01)
                    car.Object.Vector_x = 0;

                // Only X advances; the logical Y is kept, which leaves any shake offset in place.
                car.Object.Center = new CCPoint(car.Object.Center.X + car.Object.Vector_x, car.Object.Center.Y);
                car.SetLogicalPosition(new CCPoint(car.Object.Center.X, car.GetLogicalPosition().Y));
            }
        }

        public static void Exhaust_init(ObjectView view)
        {
            // The emitter area runs from (-1024, -768) to (2048, 1000). It is started at (1024,
            // 768) and stopped at once.
            ParticleEmitter stars = new ParticleEmitter(CGRect.Make(-1024, -768, 1024 * 3, 768 * 2 + 232));
            view.AddSubview(stars);

            stars.StartAtParticle(new CCPoint(1024, 768), typeof(FadingDebris), 5, 0.4f);
            stars.Stop();

            _find_vehicleView(DeviceReport.GetCachedObject("светофор"), view);
            _find_vehicleView(DeviceReport.GetCachedObject("วรุณ"), view);
            _find_vehicleView(DeviceReport.GetCachedObject("светофор2"), view);
        }

        /// <summary>
        /// Does nothing while an enabled ObjectActions instance exists, when car is null, or when
        /// car is already in the view's room.
        /// </summary>
        public static void _find_vehicleView(DHObject car, ObjectView view)
        {
            ObjectActions _actions = ObjectActions.GetInstance();
            if (_actions != null && _actions.IsEnabled)
                return;

            if (car == null)
                return;

            if (car.Room == view.Object.Room)
                return;

            // Moving between the room at origin (4, -1) and the room at (101, 100) places the
            // object at a fixed point and sets its "scale" value to 0.3. The reverse move (next
            // case) applies only when the object's centre Y is under 500, and it restores scale 1.
            if (view.Object.Room.GetOriginY() == -1 && view.Object.Room.GetOriginX() == 4
             && car.Room.GetOriginY() == 100 && car.Room.GetOriginX() == 101)
            {
                car.Center = new CCPoint(700, 300);
                car.Room.RestoreHeldObjects(car, view.Object.Room);
                view.RoomView.MarkLayoutDirty();
                PageGalleryView.Current.MarkLayoutPending();
                car.ValueValue("scale", 0.3);

                return;
            }

            if (view.Object.Room.GetOriginY() == 100 && view.Object.Room.GetOriginX() == 101
             && car.Center.Y < 500
             && car.Room.GetOriginY() == -1 && car.Room.GetOriginX() == 4)
            {
                car.Center = new CCPoint(600, 700);
                car.Room.RestoreHeldObjects(car, view.Object.Room);
                view.RoomView.MarkLayoutDirty();
                PageGalleryView.Current.MarkLayoutPending();
                car.ValueValue("scale", 1d);

                return;
            }

            // A raised object, whose bottom edge is above 680, must be entirely past the edge plus
            // 50; a lower one counts as across once it overlaps. Example: with a width of 100, a
            // scale factor of 1024 and centre X 1000 in the left tile, only the low case moves it,
            // to X -24.
            bool _raised = car.Center.Y + car.Height / 2f < 680;

            Room2 _left = DeviceReport.GetInstance().GetAdjacentTile(view.Object.Room, -1, 0);
            if (_left != null && car.Room == _left)
            {
                bool _outside = _raised
                    ? car.Center.X - car.Width / 2f > car.Room.GetScaleFactor() + 50
                    : car.Center.X + car.Width / 2f > car.Room.GetScaleFactor();
                if (!_outside)
                    return;

                car.Center = new CCPoint(car.Center.X - car.Room.GetScaleFactor(), car.Center.Y);
                // Lifts the centre so the bottom edge sits at least at 820 after the move.
                if (car.Center.Y + car.Height / 2f < 820)
                {
                    car.Center = new CCPoint(car.Center.X, 820 - car.Height / 2f);
                }
                _left.RestoreHeldObjects(car, view.Object.Room);
                view.RoomView.MarkLayoutDirty();
                PageGalleryView.Current.MarkLayoutPending();

                return;
            }

            Room2 _right = DeviceReport.GetInstance().GetAdjacentTile(view.Object.Room, 1, 0);
            if (_right == null || car.Room != _right)
                return;

            // Mirror of the left case. The object is shifted by the view room's scale factor and
            // re-homed from the right tile.
            bool _outside_right = _raised
                ? car.Center.X + car.Width / 2f < -50
                : car.Center.X - car.Width / 2f < 0;
            if (!_outside_right)
                return;

            car.Center = new CCPoint(car.Center.X + view.Object.Room.GetScaleFactor(), car.Center.Y);
            if (car.Center.Y + car.Height / 2f < 820)
            {
                car.Center = new CCPoint(car.Center.X, 820 - car.Height / 2f);
            }
            _right.RestoreHeldObjects(car, view.Object.Room);
            view.RoomView.MarkLayoutDirty();
            PageGalleryView.Current.MarkLayoutPending();
        }
    }
}
