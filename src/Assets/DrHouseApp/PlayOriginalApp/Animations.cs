/*
 * Static per-object behaviours, each taking an ObjectView and adjusting its look, placement,
 * holding or Box2D body from the state of its DHObject. Xray builds a back image the first time it
 * runs, then sets skew and scale from Position_state and links or unlinks an extra image by the
 * sign of the result. Toggle_lightbox flips an object's state between "no_flicker" and empty, and
 * Xray copies that state from whoever holds it. Stethoscope, Balloon_init and Balloon reposition
 * attached objects and finish through Rope; Balloon also needs Rope_init to succeed once before
 * its joint and force logic run.
 */
using System;
using CocosSharp;
using ExtensionMethods;

namespace BriroVia
{
    partial class Animations
    {
        public static void Xray(ObjectView xray)
        {
            Scene.SceneNode backView = null;
            // The back view is built only when the x-ray has no subviews, so later calls reuse it
            // as subview 0 at the backView lookup below.
            if (xray.GetSubviewList().Count == 0)
            {
                // Inset by one unit and shrunk by three, so a 100 by 80 object gets a 97 by 77
                // frame at (1, 1).
                Scene.SceneNode backImageView = new Scene.SceneNode(CGRect.Make(1, 1, xray.Object.Width - 3, xray.Object.Height - 3));
                backImageView.SetTouchSwallowed(true);
                xray.AddSubview(backImageView);
                string backImageName = xray.Object.String("backImageName");
                if (backImageName == null)
                {
                    backImageName = "xray.png";
                }
                Display.PageFlipper d = new Display.PageFlipper(Assets.TextureSprite.FromTextureName(backImageName));
                backImageView.AddSubview(d);
                // A negative layer index keeps the back image beneath the x-ray's own image.
                backImageView.layoutController.SetLayerIndex(-10);
                xray.SetOpacityValue(0.9f);
                // The flipper is placed at the object's "created_at" and "updated_at" values, used
                // as x and y.
                d.SetLogicalPosition(new CCPoint(xray.Object.Value("created_at"), xray.Object.Value("updated_at")));
            }
            // A null or empty Position_state takes the default skew and flattened vertical scale.
            if (xray.Object.Position_state == null || xray.Object.Position_state.IsEqualToString(""))
            {
                xray.SkewX = -1.5f;
                xray.ScaleY = 0.4f;
            }
            else if (xray.Object.Position_state.IsEqualToString("moon_xray_pivot"))
            {
                xray.SkewX = 0f;
                xray.ApplyUniformScale(1.2f);
                // Sets the flag named by the decoded resource string to true on the object.
                xray.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(10712), true);
            }
            else if (xray.Object.Position_state.IsEqualToString("moon_xray_on"))
            {
                xray.SkewX = -1.35f;
                xray.ScaleY = 0.45f;
                xray.ScaleX = 0.95f;
            }
            else
            {
                xray.SkewX = 0f;
                xray.ApplyUniformScale(1f);
            }
            // SkewX is scaled by half the object width, so the default -1.5 on a 100-wide object
            // becomes -75, and the pivot and fallback states stay at 0.
            xray.SkewX = xray.SkewX * xray.Object.Width * 0.5f;
            backView = xray.GetSubviewList()[0];
            // A positive skew links a second image to the back view once, while a zero or negative
            // skew removes it if present.
            if (xray.SkewX > 0f)
            {
                if (backView.layoutController.GetLinkedNode() == null)
                {
                    Drawing.SpriteNode backImage = new Drawing.SpriteNode();
                    Assets.TextureSprite BackImageData = Assets.TextureSprite.FromTextureName(Resources.ResourceDecoder.ReadResourceString(23326));
                    backImage.SetFrame(CGRect.Make(0, 0, BackImageData.GetContentSize().Width, BackImageData.GetContentSize().Height));
                    backImage.SetContent(BackImageData.GetSprite());
                    backView.layoutController.SetLinkedNode(backImage);
                    // With the linked image shown the x-ray drops to half opacity, and both views
                    // stop swallowing touches so input passes through.
                    xray.SetOpacityValue(0.5f);
                    backView.SetTouchSwallowed(false);
                    xray.SetTouchSwallowed(false);
                }
            }
            else if (backView.layoutController.GetLinkedNode() != null)
            {
                // Returns to the 0.9 opacity set when the back view was first built.
                xray.SetOpacityValue(0.9f);
                backView.layoutController.SetLinkedNode(null);
            }
            // The state is cleared and then set to "no_flicker" only when a holder currently has
            // that state, so the x-ray follows its holder.
            xray.Object.State = "";
            if (xray.Object.Held)
            {
                if (xray.Object.Held_by.State.IsEqualToString("no_flicker"))
                {
                    xray.Object.State = "no_flicker";
                }
            }
            xray.UpdateImage();
        }
        public static void Toggle_lightbox(ObjectView box)
        {
            // Any state other than "no_flicker", including empty, switches to "no_flicker".
            if (box.Object.State.IsEqualToString("no_flicker"))
            {
                box.Object.State = "";
            }
            else
            {
                box.Object.State = "no_flicker";
            }
            box.UpdateImage();
        }
        public static void Otoscope(ObjectView scope)
        {
            // A held or moving otoscope is left alone, and otherwise the "pnpage" view takes hold
            // of it at the "otoscope" place.
            if (scope.Object.Held)
            { return; }
            if (scope.Object.Moving)
            { return; }
            ObjectView page = scope.RoomView.FindViewByName("pnpage");
            page.Hold(scope, "otoscope");
            return;
        }
        public static void Return_payphone_to_holder(ObjectView phone)
        {
            if (phone.Object.Held)
            { return; }
            bool m = phone.Object.Moving;
        }
        public static void Return_deskphone_to_holder(ObjectView phone)
        {
            if (phone.Object.Held)
            { return; }
            bool m = phone.Object.Moving;
        }
        public static void Wheelchair_init(ObjectView wheelchair)
        {
        }
        public static void Stethoscope(ObjectView stethoscope)
        {
            // The heart is put back at (46, 302) on every call, whatever else happens.
            CCPoint oP = new CCPoint(46, 302);
            // Takes the first object on the "drhouse:doll:heart" list, so that list must not be
            // empty.
            DHObject heart = (stethoscope.Object.GetObjectsOn("drhouse:doll:heart") as Collections2.ObjectList)[0] as DHObject;
            ObjectView breathView4 = stethoscope.FindObjectView(heart);
            heart.Center = oP;
            // The stethoscope counts as in use only when it is held at the place named by the
            // decoded resource string.
            if (stethoscope.Object.Held && stethoscope.Object.Held_by.WhereHolding(stethoscope.Object).IsEqualToString(Resources.ResourceDecoder.ReadResourceString(17668)))
            {
                // A player holder does not keep it here: the parent view drops it and its view is
                // moved back to its logical centre.
                if (stethoscope.Object.Held_by.PersonType.IsEqualToString("player"))
                {
                    (stethoscope.GetParentNode() as ObjectView).Drop(stethoscope);
                    stethoscope.SetLogicalPosition(stethoscope.Object.Center);
                    return;
                }
                foreach (Scene.SceneNode o2 in stethoscope.GetSubviewList())
                {
                    o2.SetHidden(false);
                }
                // The lung follows the holder's "active" rect when the "active" flag is set,
                // otherwise its "sound" rect, unless the lung is already moving.
                DHObject lung = (stethoscope.Object.GetObjectsOn("drhouse:doll:lung") as Collections2.ObjectList)[0] as DHObject;
                if (!lung.Moving)
                {
                    CGRect r;
                    if (stethoscope.Object.Bool("active"))
                    {
                        r = stethoscope.Object.Held_by.GetRectFor("active").GetRect();
                    }
                    else
                    {
                        r = stethoscope.Object.Held_by.GetRectFor("sound").GetRect();
                    }
                    CCPoint center1 = new CCPoint(CGRect.GetMidX(r), CGRect.GetMidY(r));
                    // The rect centre is in the stethoscope's coordinates and is converted to its
                    // parent's before being assigned.
                    center1 = stethoscope.ConvertPointTo(center1, stethoscope.GetParentNode());
                    lung.Center = center1;
                }
                Rope(breathView4);
                return;
            }
            // When not in use, all subviews of the stethoscope are hidden.
            foreach (Scene.SceneNode o2 in stethoscope.GetSubviewList())
            {
                o2.SetHidden(true);
            }
        }
        public static void Balloon_init(ObjectView holder)
        {
            // The balloon is looked up by name in the cached objects through the holder's
            // "balloon_name" string.
            DHObject balloon = App.Options.DeviceReport.GetCachedObject(holder.Object.String("balloon_name"));
            if (balloon.Room != holder.Object.Room)
            {
                // A balloon left in another room is brought into the holder's room and placed 150
                // units off the holder's centre in Y, converted into room view coordinates.
                balloon.Room.RestoreHeldObjects(balloon, holder.Object.Room);
                if (!holder.Object.Held)
                {
                    holder.Object.Center = new CCPoint(holder.Object.Center.X, 600);
                }
                balloon.Center = holder.GetParentNode().ConvertPointBetween(new CCPoint(holder.Object.Center.X, holder.Object.Center.Y - 150), holder.RoomView);
                holder.RoomView.SyncViewsWithLevel();
            }
            // Life is reset to 30 on every init call, and Balloon counts it down.
            balloon.ValueValue("life", 30);
        }
        public static void Balloon(ObjectView balloon)
        {
            DHObject balloonData = App.Options.DeviceReport.GetCachedObject(balloon.Object.String("name"));
            // If the cached object under this balloon's name is in another room, the balloon is
            // restored there and its view is removed from this room.
            if (balloonData.Room != balloon.Object.Room)
            {
                balloon.Object.Room.RestoreHeldObjects(balloon.Object, balloonData.Room);
                balloon.RemoveFromSuperview();
                return;
            }
            ObjectView needle = balloon.RoomView.FindViewByName(balloon.Object.String("name"));
            if (needle == null) { return; }
            needle.RoomView.FindViewByName("needle_balloon_joint");

            // Physics setup runs once, while the needle still has no body, and is abandoned if
            // Rope_init fails.
            if (needle.B2Body == null)
            {
                if (!Rope_init(balloon, needle))
                {
                    return;
                }
                for (var f = balloon.B2Body.FixtureList; f != null; f = f.Next)
                {
                    Box2D.Dynamics.b2Filter pFilter = new Box2D.Dynamics.b2Filter();
                    // Category 4 with mask 5 lets the balloon collide only with categories 1 and 4
                    // under Box2D filtering.
                    pFilter.categoryBits = 4;
                    pFilter.maskBits = 5;
                    f.SetFilterData(pFilter);
                }
                balloon.B2Body.LinearDamping = 2;
                balloon.Object.BoolValue("bfix", false);
                Box2D.Dynamics.b2BodyDef ground = new Box2D.Dynamics.b2BodyDef();
                Box2D.Dynamics.b2World world = needle.B2Body.World;
                Box2D.Dynamics.b2Body groundBody = world.CreateBody(ground);
                Box2D.Dynamics.Joints.b2MouseJointDef md = new Box2D.Dynamics.Joints.b2MouseJointDef();
                md.BodyA = groundBody;
                md.BodyB = balloon.B2Body;
                md.target.Set(balloon.B2Body.Position.x, balloon.B2Body.Position.y);
                // The mouse joint starts with zero force, anchored to a new ground body and aimed
                // at the balloon's current position; later code raises or zeroes its force.
                md.maxForce = 0;
                md.frequencyHz = 60f;
                Box2D.Dynamics.Joints.b2MouseJoint joint = world.CreateJoint(md) as Box2D.Dynamics.Joints.b2MouseJoint;
                balloon.Object.TempObject("joint", joint);
                for (var f = needle.B2Body.FixtureList; f != null; f = f.Next)
                {
                    Box2D.Dynamics.b2Filter pFilter = new Box2D.Dynamics.b2Filter();
                    pFilter.categoryBits = 0;
                    // Zeroed category and mask bits make the needle collide with nothing.
                    pFilter.maskBits = 0;
                    f.SetFilterData(pFilter);
                }
            }

            // Grabbing the balloon hands the needle over instead: the balloon is dropped, the
            // needle is moved to the balloon's centre, and the same holder takes it at the same
            // place.
            if (balloon.Object.Held)
            {
                string holdPlace1 = balloon.Object.Held_by.WhereHolding(balloon.Object);
                ObjectView oV1 = balloon.GetParentNode() as ObjectView;
                oV1.Drop(balloon);
                if (needle.Object.Held)
                {
                    ObjectView oV2 = needle.GetParentNode() as ObjectView;
                    oV2.Drop(needle);
                }
                needle.Object.Center = balloon.Object.Center;
                needle.SetLogicalPosition(needle.Object.Center);
                oV1.Hold(needle, holdPlace1);
                return;
            }

            Box2D.Dynamics.Joints.b2MouseJoint j2 = balloon.Object.TempObject("joint") as Box2D.Dynamics.Joints.b2MouseJoint;
            // The joint pulls at 3000 while the needle is held and the balloon is still, and goes
            // slack whenever the needle is not moving.
            if (needle.Object.Held && !balloon.Object.Moving)
            {
                j2.SetMaxForce(3000);
            }
            else if (!needle.Object.Moving)
            {
                j2.SetMaxForce(0);
            }
            int life = (int)balloon.Object.Value("life");
            balloon.B2Body.SetType(Box2D.Dynamics.b2BodyType.b2_dynamicBody);
            // Life counts down but is stored only while it stays at or above zero, so from 30 it
            // reaches 0 and stays there.
            life--;
            if (life >= 0)
            {
                balloon.Object.ValueValue("life", life);
            }
            if (!needle.Object.Held)
            {
                balloon.Object.Depth = 1000;
            }

            double m = balloon.B2Body.Mass;
            // An upward force of 3.5 times 9.8 times the mass acts as lift, so a mass of 2 gives
            // 68.6.
            float p = (float)(9.8 * m * 3.5);

            balloon.B2Body.ApplyForce(new Box2D.Common.b2Vec2(0, p), balloon.B2Body.WorldCenter);

            // This flag from the room properties chooses between keeping the balloon inside the
            // view and letting it leave.
            bool t = balloon.Object.Room.GetProperties().ValueForKey("layout_allow_outside_env").BoolValue();
            if (!needle.Object.Held)
            {
                if (balloon.GetLogicalPosition().Y < 0 && !t)
                {
                    balloon.Object.Center = new CCPoint(balloon.GetLogicalPosition().X, 100);
                    // Dividing by 90 converts view units to body units, so a view height of 1000
                    // puts the body at y = 10.
                    balloon.B2Body.SetTransform(new Box2D.Common.b2Vec2(balloon.GetLogicalPosition().X / 90, (balloon.Object.Room.GetViewHeight() - 100) / 90), 0);
                }
                if (needle.GetLogicalPosition().Y < 0 && t)
                {
                    // A needle that drops below zero while leaving is allowed is handed to the
                    // "layout_room_foyer" object, and both views are removed.
                    App.Options.DeviceReport.GetCachedObject("layout_room_foyer").HoldOn(needle.Object, "needle_on_floor");
                    needle.Object.Center = new CCPoint(0, 0);
                    needle.RemoveFromSuperview();
                    balloon.RemoveFromSuperview();
                    return;
                }
            }

            if (!needle.Object.Held && !needle.Object.Moving)
            {
                // Sideways pushes of 12 keep a free balloon between x = 110 and 60 units short of
                // the room's GetScaleFactor value.
                if (balloon.GetLogicalPosition().X < 110)
                {
                    balloon.B2Body.ApplyForce(new Box2D.Common.b2Vec2(12, 0), balloon.B2Body.WorldCenter);
                }
                if (balloon.GetLogicalPosition().X > balloon.Object.Room.GetScaleFactor() - 60)
                {
                    balloon.B2Body.ApplyForce(new Box2D.Common.b2Vec2(-12, 0), balloon.B2Body.WorldCenter);
                }
            }
            if (t)
            {
                if (App.Options.DeviceReport.GetIsFullscreen())
                {
                    // For non-negative random values, 7 of the 10 residues pass, and the gust
                    // ranges from 0 to -79 in x and -40 to -79 in y.
                    if (Utilities.PlatformHelper.NextRandom() % 10 > 2)
                    {
                        balloon.B2Body.ApplyForce(new Box2D.Common.b2Vec2(-1 * (Utilities.PlatformHelper.NextRandom() % 80), -40 - Utilities.PlatformHelper.NextRandom() % 40), balloon.B2Body.WorldCenter);
                    }
                }
                else
                {
                    // Outside fullscreen, 3 of 10 residues pass, giving an x push from 0 to 19.5.
                    if (Utilities.PlatformHelper.NextRandom() % 10 > 6)
                    {
                        balloon.B2Body.ApplyForce(new Box2D.Common.b2Vec2(Utilities.PlatformHelper.NextRandom() % 40 / 2f, 0), balloon.B2Body.WorldCenter);
                    }
                }
            }
            else
            {
                if (needle.Object.Held)
                {
                    // While the needle is held, half the residues pass, giving a small x push from
                    // 0 to about 2.6.
                    if (Utilities.PlatformHelper.NextRandom() % 10 > 4)
                    {
                        balloon.B2Body.ApplyForce(new Box2D.Common.b2Vec2(Utilities.PlatformHelper.NextRandom() % 40 / 15f, 0), balloon.B2Body.WorldCenter);
                    }
                }
            }
            Rope(balloon);
            Engine.ObjectActions u = Engine.ObjectActions.GetInstance();
            // While the ObjectActions instance is active the balloon is frozen as a static body
            // with fixed rotation.
            if (u != null && u.IsActive())
            {
                balloon.B2Body.SetFixedRotation(true);
                balloon.B2Body.SetType(Box2D.Dynamics.b2BodyType.b2_staticBody);
            }
            else
            {
                balloon.B2Body.SetType(Box2D.Dynamics.b2BodyType.b2_dynamicBody);
                balloon.B2Body.SetFixedRotation(false);
            }

            if (!balloon.Object.Held && !balloon.Object.Moving)
            {
                // When leaving is allowed and a free balloon is below y = 50, its fixtures become
                // sensors so nothing blocks it.
                if (t && balloon.GetLogicalPosition().Y < 50)
                {
                    for (var f = balloon.B2Body.FixtureList; f != null; f = f.Next)
                    {
                        f.IsSensor = true;
                    }
                }
            }
            // The layer index is derived from the needle's depth, so depth 3 gives (3 + 5) * 200 +
            // 10 = 1610, and it is raised to 400000 while the needle's holder is moving.
            balloon.layoutController.SetLayerIndex(((int)(needle.Object.Depth + 5f)) * 200 + 10);
            balloon.Object.Depth = needle.Object.Depth;
            if (needle.Object.Held_by?.Moving ?? false)
            {
                balloon.layoutController.SetLayerIndex(400000);
            }
            CCPoint center = needle.RoomView.ConvertPointTo(needle.GetLogicalPosition(), needle.GetSceneParent());
            float x = center.X - balloon.GetLogicalPosition().X;
            float y = center.Y - balloon.GetLogicalPosition().Y;
            // The squared distance to the needle is compared with three times "chord": with chord
            // 100, a distance over about 17.3 snaps the balloon onto the needle as a static body.
            float f2 = x * x + y * y;
            if (f2 > balloon.Object.Value("chord") * 3)
            {
                Utilities.PlatformHelper.LogMessage("Destory Needle!!!");
                Utilities.PlatformHelper.LogMessage("Destory Needle!!!chordValue:" + balloon.Object.Value("chord") + "__f2:" + f2);
                balloon.B2Body.SetType(Box2D.Dynamics.b2BodyType.b2_staticBody);
                balloon.B2Body.SetTransform(needle.B2Body.Position, 0);
                balloon.SetLogicalPosition(center);
            }
            else
            {
                balloon.B2Body.SetType(Box2D.Dynamics.b2BodyType.b2_dynamicBody);
            }
        }
    }
}
