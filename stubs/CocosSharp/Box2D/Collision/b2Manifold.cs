// Stands in for Box2D.Collision.b2Manifold of CocosSharp's Box2D port: how many points two touching fixtures share.
namespace Box2D.Collision
{
    public class b2Manifold
    {
        public int pointCount;

        internal b2Manifold Copy()
        {
            return new b2Manifold { pointCount = pointCount };
        }
    }
}
