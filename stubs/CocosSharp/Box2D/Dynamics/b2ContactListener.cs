// Stands in for b2ContactListener and b2ContactImpulse of CocosSharp's Box2D port (Box2D.Dynamics): what the world tells the game about touching fixtures.
using Box2D.Collision;
using Box2D.Dynamics.Contacts;

namespace Box2D.Dynamics
{
    public struct b2ContactImpulse
    {
        public float[] normalImpulses;
    }

    public abstract class b2ContactListener
    {
        public virtual void BeginContact(b2Contact contact)
        {
        }

        public virtual void EndContact(b2Contact contact)
        {
        }

        public abstract void PreSolve(b2Contact contact, b2Manifold oldManifold);

        public abstract void PostSolve(b2Contact contact, ref b2ContactImpulse impulse);
    }
}
