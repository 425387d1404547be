// Stands in for b2Fixture, b2FixtureDef and b2Filter of CocosSharp's Box2D port (Box2D.Dynamics): a shape on a body with its density, friction, restitution, filter and sensor flag.
using Box2D.Collision.Shapes;

namespace Box2D.Dynamics
{
    public struct b2Filter
    {
        public ushort categoryBits;
        public ushort maskBits;
    }

    public class b2FixtureDef
    {
        public b2Shape shape;
        public float density;
        public float friction;
        public float restitution;

        public b2FixtureDef()
        {
            friction = 0.2f;
        }
    }

    public class b2Fixture
    {
        public b2Body Body;
        public b2Fixture Next;
        public float Friction;
        public float Restitution;

        internal readonly b2Shape shape;
        internal readonly float density;
        internal readonly int id;
        internal b2Filter filter;

        internal b2Fixture(b2Body body, b2FixtureDef def, int id)
        {
            Body = body;
            shape = def.shape.Copy();
            density = def.density;
            Friction = def.friction;
            Restitution = def.restitution;
            this.id = id;
            filter = new b2Filter { categoryBits = 0x0001, maskBits = 0xFFFF };
        }

        public bool IsSensor { get; set; }

        public virtual void SetFilterData(b2Filter filter)
        {
            this.filter = filter;
        }

        /// <summary>Each fixture's mask must take the other's category.</summary>
        internal bool Accepts(b2Fixture other)
        {
            return (filter.maskBits & other.filter.categoryBits) != 0 && (other.filter.maskBits & filter.categoryBits) != 0;
        }
    }
}
