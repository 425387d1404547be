/*
 * Advances one frame of bouncing-ball physics for the object behind a view, and returns at once
 * while the object is moving, held or hidden. Every step is scaled by the frame time. It applies
 * damping and device tilt, then checks each sibling view for obstacles of several types, a spring
 * and a round deflector. It then handles landing on the surface found by MoveToSurface, the room
 * edges and rotation. Center, Vector_x, Vector_y, Rotation and stored values carry state between
 * frames, and a sound plays when any collision occurred.
 */
using System;
using System.Reflection;
using CocosSharp;
using Resources;
using Scene;
using App.Options;
using AnimationPlayback;

namespace BriroVia 
{
    partial class Animations
    {
        /// <summary>
        /// The collision tests move the view to last frame's position and back, so the view's
        /// position is only final once it is set from Center at the end.
        /// </summary>
        public static void Bouncer(ObjectView objectView)
        {
            DHObject o = objectView.Object;
            float bouncespeed;
            float surfaceY;
            bool doCollision;
            double tilt;
            DHObject restingSurface;

            if (o.Moving || o.IsHeld || o.Hidden)
            {
                return ;
            }

            // dT is 1 for a 0.02 s frame. A 0.04 s frame gives 2, so a per-frame factor such as
            // 0.99 becomes 0.99^2 = 0.9801.
            double dT = AnimationPlayer.ComputeFrameDelta() / 0.02;
            CCPoint oldLocation, previousLocation;
            // Last frame's position is recovered by subtracting the velocity, and is used below to
            // tell a fresh contact from one that already existed.
            previousLocation = new CCPoint(o.Center.X - o.Vector_x, o.Center.Y - o.Vector_y);
            oldLocation = o.Center;
            // MoveToSurface moves Center onto a surface chosen from the stored Y value, so its Y
            // is kept as surfaceY and Center is restored. restingSurface may be null when no
            // surface was returned.
            restingSurface = o.MoveToSurface(o.Value(DHstrings.Y));
            surfaceY = o.Center.Y;
            o.Center = oldLocation;

            bouncespeed = 0.8f;
            o.Vector_x = o.Vector_x * (float)Math.Pow(0.99, dT);
            doCollision = false;

            // The gravity reading is halved, with a dead zone: a reading of 0.15 gives 0.075,
            // which is zeroed, so small tilts don't drift the ball.
            tilt = DeviceReport.GetInstance().GetGravity() / 2d;
            if (tilt > 0d && tilt < 0.1)
            {
                tilt = 0d;
            }
            if (tilt < 0d && tilt > -0.1)
            {
                tilt = 0d;
            }
            o.Vector_x += (float)(tilt * dT);

            foreach (ObjectView other in objectView.GetParentNode().GetSubviewList())
            {
                if (ReferenceEquals(other, objectView))
                {
                    continue;
                }

                // A hit counts only if the view overlaps the other now but did not at
                // previousLocation, and the view is put back at oldLocation before the response.
                // Here the horizontal speed is reflected at 80% plus the other's speed (5 against
                // 1 gives -3), and a positive vertical speed is reversed.
                if (other.Object.IsType(ResourceDecoder.ReadResourceString(5042)) && other.IntersectsWith(objectView))
                {
                    objectView.SetLogicalPosition(previousLocation);
                    bool stillTouching = other.IntersectsWith(objectView);
                    objectView.SetLogicalPosition(oldLocation);
                    if (!stillTouching)
                    {
                        o.Vector_x = -o.Vector_x * bouncespeed + other.Object.Vector_x;
                        doCollision = true;
                        if (o.Vector_y > 0f)
                        {
                            o.Vector_y = -o.Vector_y + other.Object.Vector_y;
                        }
                    }
                }

                if (other.Object.IsType(ResourceDecoder.ReadResourceString(16334)) && other.IntersectsWith(objectView))
                {
                    objectView.SetLogicalPosition(previousLocation);
                    bool stillTouching = other.IntersectsWith(objectView);
                    objectView.SetLogicalPosition(oldLocation);
                    if (!stillTouching)
                    {
                        doCollision = true;
                        if (o.Vector_y > 0f)
                        {
                            o.Vector_y = -o.Vector_y + other.Object.Vector_y;
                        }
                    }
                }

                // This type only turns a positive horizontal speed negative, and the next type
                // only turns a negative one positive, so each blocks from one side.
                if (other.Object.IsType(ResourceDecoder.ReadResourceString(16348)) && other.IntersectsWith(objectView))
                {
                    objectView.SetLogicalPosition(previousLocation);
                    bool stillTouching = other.IntersectsWith(objectView);
                    objectView.SetLogicalPosition(oldLocation);
                    if (!stillTouching)
                    {
                        doCollision = true;
                        if (o.Vector_x > 0f)
                        {
                            o.Vector_x = -o.Vector_x;
                        }
                    }
                }

                if (other.Object.IsType(ResourceDecoder.ReadResourceString(16370)) && other.IntersectsWith(objectView))
                {
                    objectView.SetLogicalPosition(previousLocation);
                    bool stillTouching = other.IntersectsWith(objectView);
                    objectView.SetLogicalPosition(oldLocation);
                    if (!stillTouching)
                    {
                        doCollision = true;
                        if (o.Vector_x < 0f)
                        {
                            o.Vector_x = -o.Vector_x;
                        }
                    }
                }

                // While the ball falls onto this object, it is pulled toward the object's X by a
                // tenth of the gap (30 apart gives 3). Its vertical speed halves toward 1 (9
                // becomes 5), and the named spring view is stretched from a bottom-centre pivot.
                if (other.Object.IsType(ResourceDecoder.ReadResourceString(16394)))
                {
                    if (o.Vector_y > 0d && other.IntersectsWith(objectView))
                    {
                        o.Vector_x = (other.GetLogicalPosition().X - objectView.GetLogicalPosition().X) / 10f;
                        o.Vector_y += (1f - o.Vector_y) / 2f;
                        o.Depth = 600f;
                        ObjectView springView = objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(16410));
                        springView.layoutController.SetPivot(new CCPoint(0.5f, 0f));
                        springView.SetLogicalPosition(new CCPoint(springView.GetLogicalPosition().X, springView.Object.Center.Y - springView.Object.Height / 2f));
                        if (o.Center.Y > other.GetLogicalPosition().Y)
                        {
                            // This runs only when the ball is past the object's Y, so the ratio
                            // grows above 1: 60 past gives 1 + 60/600 = 1.1.
                            springView.ScaleY = 1f - (other.GetLogicalPosition().Y - o.Center.Y) / 600f;
                        }
                        // The flag marks the spring as stretched, so once the ball leaves, the
                        // else branch clears it and schedules ResetScaleY after 0.1.
                        other.Object.BoolValue(ResourceDecoder.ReadResourceString(16442), true);
                    }
                    else if (other.Object.Bool(ResourceDecoder.ReadResourceString(16442)))
                    {
                        BounceState bounce = new BounceState();
                        bounce.View = objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(16410));
                        other.Object.BoolValue(ResourceDecoder.ReadResourceString(16442), false);
                        SceneNode.RunAnimation(0.1, new Action(bounce.ResetScaleY));
                    }
                }

                // On the round deflector, only a hit within half the ball's width of its centre
                // counts, and the 16480 flag keeps one overlap from deflecting twice.
                if (o.Vector_y > 0f && other.Object.IsType(ResourceDecoder.ReadResourceString(16456)) && other.IntersectsWith(objectView))
                {
                    double dx = objectView.GetLogicalPosition().X - other.GetLogicalPosition().X;
                    double dy = objectView.GetLogicalPosition().Y - other.GetLogicalPosition().Y;
                    float radius = objectView.Object.Width / 2f;
                    if (dx * dx + dy * dy < radius * radius)
                    {
                        if (!o.Bool(ResourceDecoder.ReadResourceString(16480)))
                        {
                            // The slope dx/dy sets the angle, and a zero dy turns it into ±1,
                            // which is 45 degrees. For dx = dy the angle is -π/4, so vy becomes
                            // -0.707·vy and vx becomes -0.707·vx - 3.54.
                            if (dy != 0d)
                            {
                                dx /= dy;
                            }
                            else if (dx > 0d)
                            {
                                dx = 1d;
                            }
                            else if (dx < 0d)
                            {
                                dx = -1d;
                            }
                            double angle = -Math.Atan(dx);
                            o.Vector_y = -(float)Math.Cos(angle) * o.Vector_y;
                            o.Vector_x = (float)Math.Sin(angle) * o.Vector_x;
                            o.Vector_x += (float)Math.Sin(angle) * 5f;
                            doCollision = true;
                            o.BoolValue(ResourceDecoder.ReadResourceString(16480), true);
                        }
                        // Skipping the flag reset at the end of the loop keeps the flag set for
                        // this overlap. Every iteration that reaches that reset clears it.
                        continue;
                    }
                }
                o.BoolValue(ResourceDecoder.ReadResourceString(16480), false);
            }

            // Spin follows horizontal speed: vx 2 at dT 1 adds 2.9 degrees.
            o.Rotation += o.Vector_x * 1.45f * (float)dT;
            objectView.SetRotationDegrees(o.Rotation);

            // When falling and about to reach surfaceY, the ball bounces if a surface was found or
            // if it is within one step of surfaceY. Otherwise it is only damped.
            if (o.Center.Y + o.Vector_y >= surfaceY && o.Vector_y > 0f)
            {
                if (restingSurface != null || o.Center.Y + o.Vector_y < surfaceY + o.Vector_y * 2f)
                {
                    // The bounce is at 80% with an offset of 2 toward the surface. A speed of 10
                    // becomes -6, while 2 becomes 0.4, which falls in the ±3·dT dead zone and
                    // settles the ball.
                    o.Vector_y = -o.Vector_y * bouncespeed + 2f;
                    if (o.Vector_y < 3d * dT && o.Vector_y > -3d * dT)
                    {
                        o.Vector_y = 0f;
                    }
                    o.Center = new CCPoint(o.Center.X, surfaceY + o.Vector_y);
                    doCollision = true;
                }
                else
                {
                    o.Vector_y *= (float)Math.Pow(0.9, dT);
                }

                if (restingSurface != null)
                {
                    // Each hidden interaction of the surface is run by reflection. Its identifier,
                    // with the first letter upper-cased, names a static method on Interactions,
                    // which is called with the ball's view and the surface's view. Names with no
                    // matching method are skipped.
                    restingSurface.Interactions.ForEach(i =>
                    {
                        if (i.GetIsHidden())
                        {
                            System.Reflection.MethodInfo method = typeof(Interactions).GetMethod(i.GetIdentifier().Substring(0, 1).ToUpper() + i.GetIdentifier().Substring(1));
                            if (method != null)
                            {
                                object[] parameters = new[] { objectView, objectView.RoomView.FindViewForObject(restingSurface) };
                                method.Invoke(null, parameters);
                            }
                        }
                    });
                    // Storing the surface's Depth as Y feeds the next frame's MoveToSurface call.
                    o.ValueValue(DHstrings.Y, (double)restingSurface.Depth);
                }
            }
            else if (o.Center.Y >= surfaceY && o.Vector_y <= 0f)
            {
                // When the ball rests at or past the surface with no positive speed, the speed
                // decays by 0.8 per unit of dT and the ball is snapped to the surface.
                o.Vector_y = o.Vector_y * (float)Math.Pow((double)bouncespeed, dT);
                if (restingSurface != null)
                {
                    o.Center = new CCPoint(o.Center.X, surfaceY);
                    o.ValueValue(DHstrings.Y, (double)restingSurface.Depth);
                }
            }
            else
            {
                // This is a constant pull toward surfaceY. The increment is 1.3^dT, so dT 2 adds
                // 1.69 rather than 2.6.
                o.Vector_y += (float)Math.Pow(1.3, dT);
            }

            // The room's scale factor serves as the right edge and 20 as the left. A hit on either
            // reverses and damps vx and places the ball just inside.
            if (o.Center.X + o.Width / 2f >= o.Room.GetScaleFactor())
            {
                o.Vector_x = -o.Vector_x * (float)Math.Pow((double)bouncespeed, dT);
                o.Center = new CCPoint(o.Room.GetScaleFactor() - o.Width / 2f + o.Vector_x * (float)dT, o.Center.Y);
                doCollision = true;
            }

            if (o.Center.X < 20f)
            {
                o.Vector_x = -o.Vector_x * (float)Math.Pow((double)bouncespeed, dT);
                o.Center = new CCPoint(20f + o.Vector_x * (float)dT, o.Center.Y);
                doCollision = true;
            }

            // Moving past 0 with negative speed, the ball has its speed reflected and its Y set to
            // that speed, just inside 0.
            if (o.Center.Y < 0f && o.Vector_y < 0f)
            {
                o.Vector_y = -o.Vector_y * (float)Math.Pow((double)bouncespeed, dT);
                o.Center = new CCPoint(o.Center.X, o.Vector_y);
                doCollision = true;
            }

            // Beyond 750 the vertical speed is forced to -1.
            if (o.Center.Y > 750f)
            {
                o.Vector_y = -1f;
            }

            // Horizontal speeds under 0.1·dT are zeroed so the ball stops rolling.
            if (o.Vector_x < 0.1 * dT && o.Vector_x > -0.1 * dT)
            {
                o.Vector_x = 0f;
            }

            o.Center = new CCPoint(o.Center.X + o.Vector_x * (float)dT, o.Center.Y + o.Vector_y * (float)dT);
            objectView.SetLogicalPosition(o.Center);
            // The cast applies to Depth before the multiply: a Depth of 600.7 gives 600 · 200 =
            // 120000.
            objectView.layoutController.SetLayerIndex((int)o.Depth * 200);

            if (doCollision)
            {
                // Volume follows speed: a Vector_squared of 625 gives 25/50 = 0.5.
                objectView.PlaySound().Volume = ((float)Math.Sqrt((double)o.Vector_squared) / 50f);
            }
        }
    }
}
