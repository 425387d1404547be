// Stands in for b2Body, b2BodyDef and b2BodyType of CocosSharp's Box2D port (Box2D.Dynamics): a body keeps its place, angle, type, fixtures and joints.
using Box2D.Collision.Shapes;
using Box2D.Common;
using Box2D.Dynamics.Joints;

namespace Box2D.Dynamics
{
    public enum b2BodyType
    {
        b2_staticBody = 0,
        b2_dynamicBody = 2
    }

    public class b2BodyDef
    {
        public b2BodyType type;
        public b2Vec2 position;
        public float angle;
        public object userData;

        public b2BodyDef()
        {
            type = b2BodyType.b2_staticBody;
        }
    }

    public class b2Body
    {
        public b2Body Next;
        public b2Fixture FixtureList;
        public b2JointEdge JointList;
        public b2World World;
        public float LinearDamping;
        public float Mass;
        public object UserData;

        internal b2BodyType type;
        internal b2Vec2 position;
        internal float angle;
        internal b2Vec2 linearVelocity;
        internal b2Vec2 force;
        internal bool awake = true;
        // How long the body has been still (slower than the world's sleep tolerance); asleep after the world's time to sleep.
        internal float sleepTime;
        internal bool destroyed;
        // Where the body stood when the current step began, and whether a joint has placed it in this step.
        internal b2Vec2 stepStart;
        internal bool placed;

        internal b2Body(b2BodyDef def, b2World world)
        {
            World = world;
            type = def.type;
            position = def.position;
            angle = def.angle;
            UserData = def.userData;
            ResetMass();
        }

        public b2Vec2 Position
        {
            get { return position; }
        }

        /// <summary>Every shape the game puts on a moving body is centred on the body, so its centre of mass is its position.</summary>
        public b2Vec2 WorldCenter
        {
            get { return position; }
        }

        public float Angle
        {
            get { return angle; }
        }

        internal bool Moves
        {
            get { return type == b2BodyType.b2_dynamicBody && awake && !destroyed; }
        }

        public virtual b2Fixture CreateFixture(b2FixtureDef def)
        {
            var fixture = new b2Fixture(this, def, World.NextFixtureId());
            fixture.Next = FixtureList;
            FixtureList = fixture;
            ResetMass();
            return fixture;
        }

        public virtual b2Fixture CreateFixture(b2Shape shape, float density)
        {
            var def = new b2FixtureDef();
            def.shape = shape;
            def.density = density;
            return CreateFixture(def);
        }

        /// <summary>The force acts over the next step (at the centre: bodies here do not turn).</summary>
        public virtual void ApplyForce(b2Vec2 force, b2Vec2 point)
        {
            if (type != b2BodyType.b2_dynamicBody)
                return;
            awake = true;
            sleepTime = 0;
            this.force.x += force.x;
            this.force.y += force.y;
        }

        public virtual void SetAwake(bool flag)
        {
            awake = flag;
            sleepTime = 0;
        }

        public virtual void SetFixedRotation(bool flag)
        {
        }

        public virtual void SetTransform(b2Vec2 position, float angle)
        {
            this.position = position;
            this.angle = angle;
        }

        public virtual void SetType(b2BodyType type)
        {
            if (this.type == type)
                return;
            this.type = type;
            if (type == b2BodyType.b2_staticBody)
            {
                linearVelocity = new b2Vec2(0, 0);
                force = new b2Vec2(0, 0);
            }
            awake = true;
            sleepTime = 0;
            ResetMass();
        }

        /// <summary>A dynamic body weighs density × area of its fixtures (1 when that is 0); a static one weighs nothing.</summary>
        void ResetMass()
        {
            Mass = 0;
            if (type != b2BodyType.b2_dynamicBody)
                return;
            for (var f = FixtureList; f != null; f = f.Next)
                Mass += f.density * f.shape.Area;
            if (Mass <= 0)
                Mass = 1;
        }
    }
}
