// Stands in for the shapes of CocosSharp's Box2D port (Box2D.Collision.Shapes): circle, edge and box, kept as given; the world uses their boxes (AABBs).
using System;
using Box2D.Common;

namespace Box2D.Collision.Shapes
{
    public abstract class b2Shape
    {
        public float Radius;

        /// <summary>The shape's box (AABB) in world space when its body stands at position, turned by angle.</summary>
        internal abstract void ComputeBox(b2Vec2 position, float angle, out b2Vec2 lower, out b2Vec2 upper);

        internal abstract float Area { get; }

        /// <summary>Points a contact with this shape has (a circle touches in one point, a box or edge in two).</summary>
        internal virtual int PointCount
        {
            get { return 2; }
        }

        /// <summary>A fixture keeps its own copy: the game reuses one shape object for several fixtures.</summary>
        internal abstract b2Shape Copy();
    }

    public class b2CircleShape : b2Shape
    {
        public b2CircleShape()
        {
        }

        internal override void ComputeBox(b2Vec2 position, float angle, out b2Vec2 lower, out b2Vec2 upper)
        {
            lower = new b2Vec2(position.x - Radius, position.y - Radius);
            upper = new b2Vec2(position.x + Radius, position.y + Radius);
        }

        internal override float Area
        {
            get { return (float)(Math.PI * Radius * Radius); }
        }

        internal override int PointCount
        {
            get { return 1; }
        }

        internal override b2Shape Copy()
        {
            return new b2CircleShape { Radius = Radius };
        }
    }

    public class b2EdgeShape : b2Shape
    {
        b2Vec2 vertex1, vertex2;

        public b2EdgeShape()
        {
        }

        public virtual void Set(b2Vec2 v1, b2Vec2 v2)
        {
            vertex1 = v1;
            vertex2 = v2;
        }

        internal override void ComputeBox(b2Vec2 position, float angle, out b2Vec2 lower, out b2Vec2 upper)
        {
            b2Vec2 a = b2Vec2.Rotate(angle, vertex1), b = b2Vec2.Rotate(angle, vertex2);
            lower = new b2Vec2(position.x + Math.Min(a.x, b.x), position.y + Math.Min(a.y, b.y));
            upper = new b2Vec2(position.x + Math.Max(a.x, b.x), position.y + Math.Max(a.y, b.y));
        }

        internal override float Area
        {
            get { return 0; }
        }

        internal override b2Shape Copy()
        {
            var copy = new b2EdgeShape { Radius = Radius };
            copy.Set(vertex1, vertex2);
            return copy;
        }
    }

    public class b2PolygonShape : b2Shape
    {
        float halfWidth, halfHeight;

        public b2PolygonShape()
        {
        }

        /// <summary>A box of half-width hx and half-height hy centred on the body.</summary>
        public void SetAsBox(float hx, float hy)
        {
            halfWidth = hx;
            halfHeight = hy;
        }

        internal override void ComputeBox(b2Vec2 position, float angle, out b2Vec2 lower, out b2Vec2 upper)
        {
            float c = Math.Abs((float)Math.Cos(angle)), s = Math.Abs((float)Math.Sin(angle));
            float ex = c * halfWidth + s * halfHeight, ey = s * halfWidth + c * halfHeight;
            lower = new b2Vec2(position.x - ex, position.y - ey);
            upper = new b2Vec2(position.x + ex, position.y + ey);
        }

        internal override float Area
        {
            get { return 4 * halfWidth * halfHeight; }
        }

        internal override b2Shape Copy()
        {
            var copy = new b2PolygonShape { Radius = Radius };
            copy.SetAsBox(halfWidth, halfHeight);
            return copy;
        }
    }
}
