// Stands in for Box2D.Dynamics.b2World of CocosSharp's Box2D port: keeps bodies and joints; Step moves them plainly and reports touching boxes to the contact listener (not a physics engine).
using System;
using System.Collections.Generic;
using Box2D.Common;
using Box2D.Dynamics.Contacts;
using Box2D.Dynamics.Joints;

namespace Box2D.Dynamics
{
    public class b2World
    {
        // Boxes nearer than this (metres) touch.
        const float Slop = 0.005f;
        // Below this closing speed (m/s) nothing bounces.
        const float BounceSpeed = 1.0f;
        // A dynamic body slower than this (m/s) for TimeToSleep seconds falls asleep: it stops moving and its contacts are not
        // solved (no PreSolve/PostSolve) until something wakes it (a force, a new mouse-joint target, SetAwake, a contact
        // beginning or ending).
        const float SleepTolerance = 0.01f;
        const float TimeToSleep = 0.5f;

        readonly b2Vec2 gravity;
        b2ContactListener listener;
        b2Body bodyList;
        int fixtureCount;
        readonly List<b2Joint> joints = new List<b2Joint>();
        readonly Dictionary<(b2Fixture, b2Fixture), b2Contact> contacts = new Dictionary<(b2Fixture, b2Fixture), b2Contact>();

        public b2World(b2Vec2 gravity)
        {
            this.gravity = gravity;
        }

        public b2Body BodyList
        {
            get { return bodyList; }
        }

        public void SetContactListener(b2ContactListener listener)
        {
            this.listener = listener;
        }

        public void SetContinuousPhysics(bool flag)
        {
        }

        internal int NextFixtureId()
        {
            return ++fixtureCount;
        }

        public b2Body CreateBody(b2BodyDef def)
        {
            var body = new b2Body(def, this);
            body.Next = bodyList;
            bodyList = body;
            return body;
        }

        /// <summary>Ends the body's contacts, destroys its joints and takes it out of the body list.</summary>
        public void DestroyBody(b2Body b)
        {
            while (b.JointList != null)
                DestroyJoint(b.JointList.Joint);
            foreach (var contact in new List<b2Contact>(contacts.Values))
                if (contact.fixtureA.Body == b || contact.fixtureB.Body == b)
                    EndContact(contact);
            if (bodyList == b)
                bodyList = b.Next;
            else
                for (var prev = bodyList; prev != null; prev = prev.Next)
                    if (prev.Next == b)
                    {
                        prev.Next = b.Next;
                        break;
                    }
            b.destroyed = true;
        }

        public b2Joint CreateJoint(b2JointDef def)
        {
            b2Joint joint;
            if (def is b2MouseJointDef)
                joint = new b2MouseJoint((b2MouseJointDef)def);
            else if (def is b2RevoluteJointDef)
                joint = new b2RevoluteJoint((b2RevoluteJointDef)def);
            else
                joint = new b2WeldJoint((b2WeldJointDef)def);
            joints.Add(joint);
            def.BodyA.JointList = new b2JointEdge { Joint = joint, other = def.BodyB, Next = def.BodyA.JointList };
            def.BodyB.JointList = new b2JointEdge { Joint = joint, other = def.BodyA, Next = def.BodyB.JointList };
            return joint;
        }

        public void DestroyJoint(b2Joint j)
        {
            joints.Remove(j);
            j.destroyed = true;
            RemoveEdge(j.bodyA, j);
            RemoveEdge(j.bodyB, j);
        }

        static void RemoveEdge(b2Body body, b2Joint j)
        {
            if (body.JointList == null)
                return;
            if (body.JointList.Joint == j)
            {
                body.JointList = body.JointList.Next;
                return;
            }
            for (var e = body.JointList; e.Next != null; e = e.Next)
                if (e.Next.Joint == j)
                {
                    e.Next = e.Next.Next;
                    return;
                }
        }

        /// <summary>
        /// One step of dt seconds. Awake dynamic bodies fall by gravity and move by their velocity (forces given with
        /// ApplyForce change it, LinearDamping slows it); mouse joints with a force above 0 put their body on the target;
        /// revolute and weld joints put the joined body on its partner's anchor. Then fixtures whose boxes touch are
        /// reported (Begin/End; and, unless one is a sensor, PreSolve and PostSolve with the impulse from the closing
        /// speed; not while both bodies are asleep), and dynamic bodies are stopped on static ones (edges, boxes) and
        /// bounce by restitution. Last, bodies that have been still long enough fall asleep. The iteration counts are not used.
        /// </summary>
        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            var bodies = new List<b2Body>();
            for (var b = bodyList; b != null; b = b.Next)
                bodies.Add(b);

            foreach (var b in bodies)
            {
                b.stepStart = b.position;
                b.placed = false;
                if (b.Moves)
                {
                    b.linearVelocity.x += dt * (gravity.x + b.force.x / b.Mass);
                    b.linearVelocity.y += dt * (gravity.y + b.force.y / b.Mass);
                    float damping = 1f / (1f + dt * b.LinearDamping);
                    b.linearVelocity.x *= damping;
                    b.linearVelocity.y *= damping;
                    b.position.x += dt * b.linearVelocity.x;
                    b.position.y += dt * b.linearVelocity.y;
                }
                b.force = new b2Vec2(0, 0);
            }

            var stepJoints = joints.ToArray();
            foreach (var j in stepJoints)
                if (j is b2MouseJoint && !j.destroyed)
                    j.Solve(dt);
            foreach (var j in stepJoints)
                if (!(j is b2MouseJoint) && !j.destroyed)
                    j.Solve(dt);

            Collide(bodies);

            foreach (var b in bodies)
            {
                if (!b.Moves)
                    continue;
                float speed = (float)Math.Sqrt(b.linearVelocity.x * b.linearVelocity.x + b.linearVelocity.y * b.linearVelocity.y);
                b.sleepTime = speed < SleepTolerance ? b.sleepTime + dt : 0;
                if (b.sleepTime >= TimeToSleep)
                {
                    b.awake = false;
                    b.linearVelocity = new b2Vec2(0, 0);
                }
            }
        }

        static void Wake(b2Body b)
        {
            if (b.type != b2BodyType.b2_dynamicBody || b.awake)
                return;
            b.awake = true;
            b.sleepTime = 0;
        }

        void Collide(List<b2Body> bodies)
        {
            var fixtures = new List<b2Fixture>();
            foreach (var b in bodies)
                for (var f = b.FixtureList; f != null; f = f.Next)
                    fixtures.Add(f);

            var touching = new List<b2Contact>();
            var began = new List<b2Contact>();
            for (int i = 0; i < fixtures.Count; i++)
                for (int k = i + 1; k < fixtures.Count; k++)
                {
                    b2Fixture fa = fixtures[i], fb = fixtures[k];
                    if (!ShouldCollide(fa, fb) || !Touch(fa, fb))
                        continue;
                    var key = fa.id < fb.id ? (fa, fb) : (fb, fa);
                    b2Contact contact;
                    if (!contacts.TryGetValue(key, out contact))
                    {
                        contact = new b2Contact(key.Item1, key.Item2);
                        contacts.Add(key, contact);
                        began.Add(contact);
                    }
                    touching.Add(contact);
                }

            var stillTouching = new HashSet<b2Contact>(touching);
            foreach (var contact in new List<b2Contact>(contacts.Values))
                if (!stillTouching.Contains(contact))
                    EndContact(contact);
            foreach (var contact in began)
            {
                Wake(contact.fixtureA.Body);
                Wake(contact.fixtureB.Body);
                if (!contact.ended && listener != null)
                    listener.BeginContact(contact);
            }

            var solid = new List<b2Contact>();
            foreach (var contact in touching)
                if (!contact.ended && !contact.IsSensor && (contact.fixtureA.Body.Moves || contact.fixtureB.Body.Moves))
                    solid.Add(contact);
            foreach (var contact in solid)
            {
                var oldManifold = contact.manifold.Copy();
                contact.manifold.pointCount = Math.Min(contact.fixtureA.shape.PointCount, contact.fixtureB.shape.PointCount);
                if (!contact.ended && listener != null)
                    listener.PreSolve(contact, oldManifold);
            }
            foreach (var contact in solid)
                if (!contact.ended)
                    contact.impulse = Solve(contact);
            foreach (var contact in solid)
            {
                if (contact.ended || listener == null)
                    continue;
                var impulse = new b2ContactImpulse { normalImpulses = new float[2] };
                for (int i = 0; i < contact.manifold.pointCount; i++)
                    impulse.normalImpulses[i] = contact.impulse / contact.manifold.pointCount;
                listener.PostSolve(contact, ref impulse);
            }
        }

        void EndContact(b2Contact contact)
        {
            contacts.Remove((contact.fixtureA, contact.fixtureB));
            contact.ended = true;
            Wake(contact.fixtureA.Body);
            Wake(contact.fixtureB.Body);
            if (listener != null)
                listener.EndContact(contact);
        }

        /// <summary>At least one body dynamic, both filters agree, and no joint between them that keeps them apart.</summary>
        static bool ShouldCollide(b2Fixture fa, b2Fixture fb)
        {
            b2Body a = fa.Body, b = fb.Body;
            if (a == b || a.destroyed || b.destroyed)
                return false;
            if (a.type != b2BodyType.b2_dynamicBody && b.type != b2BodyType.b2_dynamicBody)
                return false;
            if (!fa.Accepts(fb))
                return false;
            for (var e = a.JointList; e != null; e = e.Next)
                if (e.other == b && !e.Joint.collideConnected)
                    return false;
            return true;
        }

        /// <summary>Do the two boxes touch? Against a static body a dynamic one counts the whole way it went this step.</summary>
        static bool Touch(b2Fixture fa, b2Fixture fb)
        {
            b2Vec2 lowerA, upperA, lowerB, upperB;
            Box(fa, fa.Body.type != fb.Body.type, out lowerA, out upperA);
            Box(fb, fa.Body.type != fb.Body.type, out lowerB, out upperB);
            return lowerA.x <= upperB.x + Slop && lowerB.x <= upperA.x + Slop && lowerA.y <= upperB.y + Slop && lowerB.y <= upperA.y + Slop;
        }

        static void Box(b2Fixture f, bool swept, out b2Vec2 lower, out b2Vec2 upper)
        {
            b2Body body = f.Body;
            f.shape.ComputeBox(body.position, body.angle, out lower, out upper);
            if (!swept || body.type != b2BodyType.b2_dynamicBody)
                return;
            b2Vec2 lower0, upper0;
            f.shape.ComputeBox(body.stepStart, body.angle, out lower0, out upper0);
            lower = new b2Vec2(Math.Min(lower.x, lower0.x), Math.Min(lower.y, lower0.y));
            upper = new b2Vec2(Math.Max(upper.x, upper0.x), Math.Max(upper.y, upper0.y));
        }

        /// <summary>
        /// The impulse between the two fixtures: mass × the change of speed along the normal that the closing speed asks for
        /// (closing speed, plus the bounce by restitution above 1 m/s). A dynamic body against a static one is put back
        /// out of it and its velocity changed (friction takes off sideways speed); two dynamic bodies are only reported.
        /// </summary>
        float Solve(b2Contact contact)
        {
            b2Fixture fa = contact.fixtureA, fb = contact.fixtureB;
            b2Body a = fa.Body, b = fb.Body;
            float restitution = Math.Max(fa.Restitution, fb.Restitution);
            float friction = (float)Math.Sqrt(fa.Friction * fb.Friction);
            b2Vec2 lowerA, upperA, lowerB, upperB;
            fa.shape.ComputeBox(a.position, a.angle, out lowerA, out upperA);
            fb.shape.ComputeBox(b.position, b.angle, out lowerB, out upperB);

            if (a.type == b2BodyType.b2_dynamicBody && b.type == b2BodyType.b2_dynamicBody)
            {
                // Normal from A to B along the axis on which the boxes overlap least.
                float overlapX = Math.Min(upperA.x, upperB.x) - Math.Max(lowerA.x, lowerB.x);
                float overlapY = Math.Min(upperA.y, upperB.y) - Math.Max(lowerA.y, lowerB.y);
                b2Vec2 n = overlapX < overlapY
                    ? new b2Vec2(lowerB.x + upperB.x >= lowerA.x + upperA.x ? 1 : -1, 0)
                    : new b2Vec2(0, lowerB.y + upperB.y >= lowerA.y + upperA.y ? 1 : -1);
                float closing = -((b.linearVelocity.x - a.linearVelocity.x) * n.x + (b.linearVelocity.y - a.linearVelocity.y) * n.y);
                if (closing <= 0)
                    return 0;
                float change = closing + (closing > BounceSpeed ? closing * restitution : 0);
                return a.Mass * b.Mass / (a.Mass + b.Mass) * change;
            }

            b2Body moving = a.type == b2BodyType.b2_dynamicBody ? a : b;
            b2Fixture fm = moving == a ? fa : fb;
            b2Vec2 lower = moving == a ? lowerA : lowerB, upper = moving == a ? upperA : upperB;
            b2Vec2 lowerS = moving == a ? lowerB : lowerA, upperS = moving == a ? upperB : upperA;
            b2Vec2 lower0, upper0;
            fm.shape.ComputeBox(moving.stepStart, moving.angle, out lower0, out upper0);

            // Normal from the static box to the moving one: the side the moving box came from, else the least way out.
            b2Vec2 normal;
            float depth;
            float up = upperS.y - lower.y, down = upper.y - lowerS.y, right = upperS.x - lower.x, left = upper.x - lowerS.x;
            if (lower0.y >= upperS.y - Slop)
            {
                normal = new b2Vec2(0, 1);
                depth = up;
            }
            else if (upper0.y <= lowerS.y + Slop)
            {
                normal = new b2Vec2(0, -1);
                depth = down;
            }
            else if (lower0.x >= upperS.x - Slop)
            {
                normal = new b2Vec2(1, 0);
                depth = right;
            }
            else if (upper0.x <= lowerS.x + Slop)
            {
                normal = new b2Vec2(-1, 0);
                depth = left;
            }
            else
            {
                float least = Math.Min(Math.Min(up, down), Math.Min(right, left));
                if (least == up)
                    normal = new b2Vec2(0, 1);
                else if (least == down)
                    normal = new b2Vec2(0, -1);
                else if (least == right)
                    normal = new b2Vec2(1, 0);
                else
                    normal = new b2Vec2(-1, 0);
                depth = least;
            }
            if (depth > 0)
            {
                moving.position.x += normal.x * depth;
                moving.position.y += normal.y * depth;
            }

            float normalSpeed = moving.linearVelocity.x * normal.x + moving.linearVelocity.y * normal.y;
            if (normalSpeed >= 0)
                return 0;
            float closingSpeed = -normalSpeed;
            float speedChange = closingSpeed + (closingSpeed > BounceSpeed ? closingSpeed * restitution : 0);
            moving.linearVelocity.x += normal.x * speedChange;
            moving.linearVelocity.y += normal.y * speedChange;
            var tangent = new b2Vec2(-normal.y, normal.x);
            float sideSpeed = moving.linearVelocity.x * tangent.x + moving.linearVelocity.y * tangent.y;
            float slowDown = Math.Sign(sideSpeed) * Math.Min(Math.Abs(sideSpeed), friction * speedChange);
            moving.linearVelocity.x -= tangent.x * slowDown;
            moving.linearVelocity.y -= tangent.y * slowDown;
            return moving.Mass * speedChange;
        }
    }
}
