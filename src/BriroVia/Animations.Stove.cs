/*
 * Maps handler names to static methods that take an ObjectView, and implements several such
 * handlers for room objects: a touch entry point, heating, a toggled burner with a flickering
 * flame, a Newton's cradle and a mirror setup. GetAction resolves a name once through reflection
 * and caches the delegate. Heating is shared state: Bunsen flips a boolean property on a named
 * view, Bunsen_flame and Heat read that same property, and Heat marks overlapping movable objects
 * with a numeric property. The cradle handlers must run in order: Newtons_cradle_init builds the
 * bodies and joints, and then MPC_newtons_cradle and Newtons_cradle switch those bodies between
 * static and dynamic.
 */
namespace BriroVia
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using global::App.Options;
    using global::App.Playback;
    using Box2D.Collision.Shapes;
    using Box2D.Common;
    using Box2D.Dynamics;
    using Box2D.Dynamics.Joints;
    using CocosSharp;
    using ExtensionMethods;
    using global::GameOverlays;
    using global::Resources;
    using global::Scene;
    using global::Utilities;

    internal partial class Animations
    {
        /// <summary>
        /// Upper-cases the first character and looks for a method with a single ObjectView
        /// parameter, so "bunsen_flame" resolves to Bunsen_flame and "heat" to Heat. An empty
        /// string throws from Substring before any lookup.
        /// </summary>
        public static Action<ObjectView> GetAction(string action)
        {
            Action<ObjectView> result;
            if (!DelegateCache.TryGetValue(action, out result))
            {
                var method = typeof(Animations).GetMethod(
                    action.Substring(0, 1).ToUpper() + action.Substring(1),
                    new Type[] { typeof(ObjectView) });

                if (method != null)
                {
                    result = (Action<ObjectView>)Delegate.CreateDelegate(typeof(Action<ObjectView>), method);
                }
                
                // A null result is cached too, so a name with no matching method is reflected only
                // once and then returns null from the cache.
                DelegateCache[action] = result;
            }

            return result;
        }

        public static void Entrance(object info)
        {
            DeviceReport report = DeviceReport.GetInstance();
            // Anything that is not an ObjectView is ignored, including null.
            if (!(info is ObjectView))
            {
                return;
            }

            InteractionState state = new InteractionState();
            state.TouchedView = info as ObjectView;

            // Each of these two state checks ends the touch early, so neither the highlight nor
            // the item lookup below runs for those states.
            if (state.TouchedView.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(11870)))
            {
                DragController.ShowFullscreenAlert();
                return;
            }

            if (state.TouchedView.Object.State.IsEqualToString(ResourceDecoder.ReadResourceString(11888)))
            {
                ActionContext context = new ActionContext();
                context.Interaction = state;
                // The fade-in view starts unhidden at opacity 0, so CrossFade can raise it over
                // the 0.4 second animation.
                context.FadeInView = context.Interaction.TouchedView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(11900));
                context.FadeInView.SetHidden(false);
                context.FadeInView.SetOpacityValue(0f);
                SceneNode.RunAnimation(0.4, new Action(context.CrossFade));
                return;
            }

            // The touched object names another level object. A closed one blocks the interaction,
            // while a missing one (null) does not.
            var room = state.TouchedView.RoomView.Level.FindObjectByName(state.TouchedView.Object.StringValue(ResourceDecoder.ReadResourceString(11916)));
            if (room != null && !room.Open)
            {
                return;
            }

            state.HighlightView = state.TouchedView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(11946));
            if (state.HighlightView != null)
            {
                state.HighlightView.SetOpacityValue(0.5f);
            }

            // A zero in this property selects a tile next to the object's own room, found from two
            // other numbers. Any other value is used with a second number to find a room by
            // position.
            if (state.TouchedView.Object.NumberValue(ResourceDecoder.ReadResourceString(11978)) == 0.0)
            {
                state.ItemKey = report.GetAdjacentTile(
                    state.TouchedView.Object.Room, (int)state.TouchedView.Object.NumberValue(ResourceDecoder.ReadResourceString(12072)), (int)state.TouchedView.Object.NumberValue(ResourceDecoder.ReadResourceString(12114)));
            }
            else
            {
                state.ItemKey = report.FindRoomByPosition(
                    (int)state.TouchedView.Object.NumberValue(ResourceDecoder.ReadResourceString(11978)), (int)state.TouchedView.Object.NumberValue(ResourceDecoder.ReadResourceString(12028)));
            }

            // The start action is built on first use and stored in SortKeyCache.OnStart, so later
            // touches reuse the same delegate. HandleTouch receives the completion flag.
            SceneNode.RunAnimationWithCallback(0.1, SortKeyCache.OnStart ?? (SortKeyCache.OnStart = new Action(SortKeyCache.Default.OnEnter)), new Action<bool>(state.HandleTouch));
        }

        public static void Ovenheat(ObjectView oven)
        {
            // Only a hidden oven passes on to Heat. A visible one does nothing.
            if (!oven.Object.Hidden)
            {
                return;
            }

            Heat(oven);
        }

        /// <summary>
        /// The same boolean that Bunsen toggles gates heating. When it is false, no object is
        /// touched.
        /// </summary>
        public static void Heat(ObjectView stove)
        {
            if (!stove.Object.BoolValue(ResourceDecoder.ReadResourceString(12150)))
            {
                return;
            }

            // The source rectangle is converted into RoomView coordinates once, then tested
            // against every sibling view in that room.
            CGRect cGRect = stove.RoomView.ConvertRectFrom(stove.GetDisplayRect(), stove.GetSceneParent());
            foreach (SceneNode child in stove.RoomView.GetSubviewList())
            {
                if (!((object)stove == (object)child))
                {
                    // Every sibling other than the source is cast directly, so the room's subviews
                    // are expected to be ObjectViews.
                    ObjectView objectView = (ObjectView)child;
                    // Only still, movable objects within a depth band of 2 below to 5 above the
                    // source qualify. With a source depth of 10, depths 8 through 15 inclusive are
                    // heated.
                    if (!objectView.Object.Moving && objectView.Object.Movable && objectView.Object.Depth >= stove.Object.Depth - 2f && objectView.Object.Depth <= stove.Object.Depth + 5f)
                    {
                        if (CGRect.IntersectsRect(objectView.GetDisplayRect(), cGRect))
                        {
                            // Sets the heat marker to 1 on the overlapping object and on each
                            // direct ObjectView child, so items resting inside it are marked as
                            // well. Deeper descendants are not visited.
                            objectView.Object.NumberValue(ResourceDecoder.ReadResourceString(12158), 1.0);
                            foreach (SceneNode item in objectView.GetSubviewList())
                            {
                                if (item is ObjectView)
                                {
                                    ((ObjectView)item).Object.NumberValue(ResourceDecoder.ReadResourceString(12158), 1.0);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void Bunsen(ObjectView bunsen)
        {
            AudioPlayer player = bunsen.PlaySound();
            ObjectView objectView = bunsen.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12176));
            // The flag lives on the separately named view, not on the burner. Each call flips it:
            // on means a looping sound at full volume, off means a muted, non-looping player.
            if (objectView.Object.BoolValue(ResourceDecoder.ReadResourceString(12150)))
            {
                objectView.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);
                player.Looping = false;
                player.Volume = 0f;
                return;
            }

            objectView.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);
            player.Looping = true;
            player.Volume = 1f;
            bunsen.RoomView.GetSound(ResourceDecoder.ReadResourceString(12190), false);
        }

        public static void Bunsen_flame(ObjectView flame)
        {
            if (!flame.Object.BoolValue(ResourceDecoder.ReadResourceString(12150)))
            {
                flame.SetOpacityValue(0f);
                return;
            }

            // With the pivot at top centre, the vertical scaling below changes the flame while its
            // top edge stays in place.
            flame.layoutController.SetPivot(new CCPoint(0.5f, 1f));
            // For a non-negative random value, x % 5 is 0 to 4. This gives opacity 0.5 to 0.9,
            // ScaleY 0.75 to 1.15 and ScaleX 1.0 to 1.2, picked anew on each call.
            flame.SetOpacityValue(0.5f + (PlatformHelper.NextRandom() % 5) / 10.0f);
            flame.ScaleY = 0.75f + (PlatformHelper.NextRandom() % 5) / 10.0f;
            flame.ScaleX = 1f + (PlatformHelper.NextRandom() % 5) / 20.0f;
            // A lit flame is itself a heat source, using its own rectangle and depth.
            Heat(flame);
        }

        public static void Newtons_cradle_init(ObjectView cradle)
        {
            // Strings and balls are paired by index, so the ball list needs at least as many
            // entries as the string list.
            List<DHObject> list = cradle.Object.Room.FindObjectsByName(ResourceDecoder.ReadResourceString(12214));
            List<DHObject> list2 = cradle.Object.Room.FindObjectsByName(ResourceDecoder.ReadResourceString(12244));
            cradle.RoomView.CreateBody(cradle);
            cradle.B2Body.SetType(b2BodyType.b2_staticBody);
            b2Vec2 position = cradle.B2Body.Position;
            // String spacing in view units. Offsets are divided by 90 to get body units: with a
            // width of 110, string 0 sits at -55/90 ≈ -0.611 and string 2 at (-55 + 36.7)/90 ≈
            // -0.203.
            float num = 18.35f;
            for (int i = 0; i < list.Count; i++)
            {
                float num2 = (-(cradle.Object.Width / 2f) + i * num) / 90f;
                ObjectView ball = cradle.RoomView.FindViewForObject(list2[i]);
                ObjectView objectView = cradle.RoomView.FindViewForObject(list[i]);
                Newtons_cradle_create(cradle, ball, objectView);
                objectView.B2Body.SetTransform(new b2Vec2(num2 + position.x, position.y), 0f);
                // Overrides the ball position set during creation, placing it 1 body unit (90 view
                // units) below its string.
                ball.B2Body.SetTransform(new b2Vec2(num2 + position.x, position.y - 1f), 0f);
                b2RevoluteJointDef b2RevoluteJointDef = new b2RevoluteJointDef();
                // Joins the string at half its height to the cradle frame at the string's
                // horizontal offset.
                b2RevoluteJointDef.localAnchorA.Set(0f, objectView.Object.Height / 2f / 90f);
                b2RevoluteJointDef.localAnchorB.Set(num2, 0f);
                b2RevoluteJointDef.enableLimit = true;
                // ±1.3962634 rad is ±80°, so each string swings at most 80° either way.
                b2RevoluteJointDef.lowerAngle = -1.3962634f;
                b2RevoluteJointDef.upperAngle = 1.3962634f;
                b2RevoluteJointDef.BodyB = cradle.B2Body;
                b2RevoluteJointDef.BodyA = objectView.B2Body;
                // Keeps each string from colliding with the frame it hangs from.
                b2RevoluteJointDef.CollideConnected = false;
                cradle.B2Body.World.CreateJoint(b2RevoluteJointDef);
            }
        }

        public static void MPC_newtons_cradle(ObjectView cradle)
        {
            List<DHObject> list = cradle.Object.Room.FindObjectsByName(ResourceDecoder.ReadResourceString(12214));
            List<DHObject> list2 = cradle.Object.Room.FindObjectsByName(ResourceDecoder.ReadResourceString(12244));
            for (int i = 0; i < list.Count; i++)
            {
                ObjectView objectView = cradle.RoomView.FindViewForObject(list[i]);
                ObjectView objectView2 = cradle.RoomView.FindViewForObject(list2[i]);
                // Freezes every string and ball in place. Newtons_cradle below is the counterpart
                // that makes them dynamic again.
                objectView.B2Body.SetType(b2BodyType.b2_staticBody);
                objectView2.B2Body.SetType(b2BodyType.b2_staticBody);
            }
        }

        public static void Newtons_cradle(ObjectView cradle)
        {
            List<DHObject> list = cradle.Object.Room.FindObjectsByName(ResourceDecoder.ReadResourceString(12214));
            List<DHObject> list2 = cradle.Object.Room.FindObjectsByName(ResourceDecoder.ReadResourceString(12244));
            for (int i = 0; i < list.Count; i++)
            {
                ObjectView objectView = cradle.RoomView.FindViewForObject(list[i]);
                ObjectView objectView2 = cradle.RoomView.FindViewForObject(list2[i]);
                objectView.B2Body.SetType(b2BodyType.b2_dynamicBody);
                objectView2.B2Body.SetType(b2BodyType.b2_dynamicBody);
            }
        }

        public static ObjectView Newtons_cradle_create(ObjectView cradle, ObjectView ball, ObjectView String)
        {
            cradle.RoomView.CreateBody(String);
            b2BodyDef b2BodyDef = new b2BodyDef();
            b2BodyDef.type = b2BodyType.b2_dynamicBody;
            CCPoint cCPoint = ball.GetLogicalPosition();
            // Converts to body units and flips Y against the room view height. With a height of
            // 768 and Y = 600, the body Y is 168/90 ≈ 1.87.
            b2BodyDef.position.Set(cCPoint.X / 90f, (cradle.Object.Room.GetViewHeight() - cCPoint.Y) / 90f);
            b2BodyDef.userData = ball;
            b2Body b2Body = String.B2Body.World.CreateBody(b2BodyDef);
            b2CircleShape b2CircleShape = new b2CircleShape();
            b2CircleShape.Radius = ball.Object.Width / 2f / 90f;
            b2FixtureDef b2FixtureDef = new b2FixtureDef();
            b2FixtureDef.shape = b2CircleShape;
            b2FixtureDef.density = 30f;
            b2FixtureDef.friction = 0f;
            // A restitution above 1 adds a little energy on each collision. The 0.2 linear damping
            // below takes some back, so motion does not grow without bound.
            b2FixtureDef.restitution = 1.02f;
            b2Body.CreateFixture(b2FixtureDef);
            b2Body.SetType(b2BodyType.b2_dynamicBody);
            b2Body.LinearDamping = 0.2f;
            ball.B2Body = b2Body;
            b2WeldJointDef b2WeldJointDef = new b2WeldJointDef();
            b2WeldJointDef.BodyA = ball.B2Body;
            b2WeldJointDef.BodyB = String.B2Body;
            b2WeldJointDef.CollideConnected = false;
            b2WeldJointDef.localAnchorA.Set(0f, 0f);
            // Welds the ball's centre to the lower end of the string, half the string height below
            // its centre.
            b2WeldJointDef.localAnchorB.Set(0f, (0f - String.Object.Height) / 2f / 90f);
            String.B2Body.World.CreateJoint(b2WeldJointDef);
            ball.Object.Depth = 311f;
            String.Object.Depth = 310f;
            // The ball gets a higher depth and layer index than its string, so the ball is drawn
            // on top.
            ball.layoutController.SetLayerIndex(62200);
            String.layoutController.SetLayerIndex(62000);
            return String;
        }

        public static void Mirror_init(ObjectView mirror)
        {
            // Touch is turned off before the first Mirror call, so the mirror view does not react
            // to taps.
            mirror.SetTouchEnabled(false);
            Mirror(mirror);
        }
    }
}
