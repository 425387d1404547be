// Stands in for Box2D.Common.b2Vec2 of CocosSharp's Box2D port: a mutable 2-D vector (metres) whose fields the game sets in place.
using System;

namespace Box2D.Common
{
    public struct b2Vec2
    {
        public float x;
        public float y;

        public b2Vec2(float x_, float y_)
        {
            x = x_;
            y = y_;
        }

        public void Set(float x_, float y_)
        {
            x = x_;
            y = y_;
        }

        public float LengthSquared
        {
            get { return x * x + y * y; }
        }

        /// <summary>v turned by angle (radians), as a body's angle turns its local points.</summary>
        internal static b2Vec2 Rotate(float angle, b2Vec2 v)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new b2Vec2(c * v.x - s * v.y, s * v.x + c * v.y);
        }
    }
}
