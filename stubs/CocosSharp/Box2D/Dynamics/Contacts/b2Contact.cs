// Stands in for Box2D.Dynamics.Contacts.b2Contact of CocosSharp's Box2D port: two fixtures whose boxes touch, and their manifold.
using Box2D.Collision;

namespace Box2D.Dynamics.Contacts
{
    public class b2Contact
    {
        internal readonly b2Fixture fixtureA;
        internal readonly b2Fixture fixtureB;
        internal b2Manifold manifold = new b2Manifold();
        internal bool ended;
        internal float impulse;

        internal b2Contact(b2Fixture fixtureA, b2Fixture fixtureB)
        {
            this.fixtureA = fixtureA;
            this.fixtureB = fixtureB;
        }

        public virtual b2Fixture GetFixtureA()
        {
            return fixtureA;
        }

        public virtual b2Fixture GetFixtureB()
        {
            return fixtureB;
        }

        public virtual b2Manifold GetManifold()
        {
            return manifold;
        }

        internal bool IsSensor
        {
            get { return fixtureA.IsSensor || fixtureB.IsSensor; }
        }
    }
}
