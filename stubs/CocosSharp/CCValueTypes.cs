// Stand-in for CocosSharp 1.6's value types (CCPoint, CCSize, CCRect, colours, blend function, affine transform, vertices) and small enums.
using System;
using System.Globalization;

namespace CocosSharp
{
    public struct CCPoint
    {
        internal static readonly CCPoint Zero = new CCPoint(0, 0);

        public float X;
        public float Y;

        public CCPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(CCPoint p)
        {
            return X == p.X && Y == p.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is CCPoint && Equals((CCPoint)obj);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "CCPoint : (x={0}, y={1})", X, Y);
        }

        public static bool operator ==(CCPoint p1, CCPoint p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        public static bool operator !=(CCPoint p1, CCPoint p2)
        {
            return !(p1 == p2);
        }
    }

    public struct CCSize
    {
        internal static readonly CCSize Zero = new CCSize(0, 0);
        public static readonly CCSize One = new CCSize(1, 1);

        public float Width;
        public float Height;

        public CCSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", Width, Height);
        }
    }

    public struct CCRect
    {
        public CCPoint Origin;
        public CCSize Size;

        public CCRect(float x, float y, float width, float height)
        {
            Origin = new CCPoint(x, y);
            Size = new CCSize(width, height);
        }
    }

    public struct CCColor3B
    {
        public byte R;
        public byte G;
        public byte B;

        public CCColor3B(byte red, byte green, byte blue)
        {
            R = red;
            G = green;
            B = blue;
        }
    }

    public struct CCColor4B
    {
        public static readonly CCColor4B Black = new CCColor4B(0, 0, 0, 255);
        public static readonly CCColor4B Transparent = new CCColor4B(0, 0, 0, 0);

        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public CCColor4B(byte red, byte green, byte blue, byte alpha)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        /// <summary>Components from 0 to 1.</summary>
        public CCColor4B(float red, float green, float blue, float alpha)
        {
            R = ToByte(red);
            G = ToByte(green);
            B = ToByte(blue);
            A = ToByte(alpha);
        }

        internal static byte ToByte(float unit)
        {
            return (byte)Math.Round(Math.Clamp(unit, 0f, 1f) * 255f);
        }

        public static bool operator ==(CCColor4B p1, CCColor4B p2)
        {
            return p1.R == p2.R && p1.G == p2.G && p1.B == p2.B && p1.A == p2.A;
        }

        public static bool operator !=(CCColor4B p1, CCColor4B p2)
        {
            return !(p1 == p2);
        }

        public override bool Equals(object obj)
        {
            return obj is CCColor4B && this == (CCColor4B)obj;
        }

        public override int GetHashCode()
        {
            return (R << 24) | (G << 16) | (B << 8) | A;
        }

        public static explicit operator CCColor4B(CCColor4F color)
        {
            return new CCColor4B(color.R, color.G, color.B, color.A);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2},{3})", R, G, B, A);
        }
    }

    public struct CCColor4F
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public CCColor4F(float red, float green, float blue, float alpha)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        public bool Equals(CCColor4F other)
        {
            return R == other.R && G == other.G && B == other.B && A == other.A;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2},{3})", R, G, B, A);
        }
    }

    public struct CCBlendFunc
    {
        // GL blend factors: ONE = 1, SRC_ALPHA = 770, ONE_MINUS_SRC_ALPHA = 771.
        internal static readonly CCBlendFunc AlphaBlend = new CCBlendFunc(1, 771);
        public static readonly CCBlendFunc NonPremultiplied = new CCBlendFunc(770, 771);
        public static readonly CCBlendFunc Opaque = new CCBlendFunc(1, 0);

        public int Source;
        public int Destination;

        public CCBlendFunc(int src, int dst)
        {
            Source = src;
            Destination = dst;
        }
    }

    /// <summary>x' = A·x + C·y + Tx, y' = B·x + D·y + Ty.</summary>
    public struct CCAffineTransform
    {
        internal static readonly CCAffineTransform Identity = new CCAffineTransform(1, 0, 0, 1, 0, 0);

        public float A;
        public float B;
        public float C;
        public float D;
        public float Tx;
        public float Ty;

        public CCAffineTransform(float a, float b, float c, float d, float tx, float ty)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            Tx = tx;
            Ty = ty;
        }

        public CCPoint Transform(CCPoint point)
        {
            return new CCPoint(A * point.X + C * point.Y + Tx, B * point.X + D * point.Y + Ty);
        }

        /// <summary>The bounding rectangle of the transformed rectangle.</summary>
        internal CCRect Transform(CCRect rect)
        {
            float left = rect.Origin.X, bottom = rect.Origin.Y;
            float right = left + rect.Size.Width, top = bottom + rect.Size.Height;
            CCPoint p1 = Transform(new CCPoint(left, bottom));
            CCPoint p2 = Transform(new CCPoint(right, bottom));
            CCPoint p3 = Transform(new CCPoint(left, top));
            CCPoint p4 = Transform(new CCPoint(right, top));
            float minX = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
            float maxX = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
            float minY = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
            float maxY = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
            return new CCRect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>t1 applied first, then t2.</summary>
        public static void Concat(ref CCAffineTransform t1, ref CCAffineTransform t2, out CCAffineTransform tOut)
        {
            float a = t1.A * t2.A + t1.B * t2.C;
            float b = t1.A * t2.B + t1.B * t2.D;
            float c = t1.C * t2.A + t1.D * t2.C;
            float d = t1.C * t2.B + t1.D * t2.D;
            float tx = t1.Tx * t2.A + t1.Ty * t2.C + t2.Tx;
            float ty = t1.Tx * t2.B + t1.Ty * t2.D + t2.Ty;
            tOut = new CCAffineTransform(a, b, c, d, tx, ty);
        }

        internal static CCAffineTransform Concat(CCAffineTransform t1, CCAffineTransform t2)
        {
            CCAffineTransform result;
            Concat(ref t1, ref t2, out result);
            return result;
        }

        /// <summary>Translates by (tx, ty) first, then applies t.</summary>
        internal static CCAffineTransform Translate(CCAffineTransform t, float tx, float ty)
        {
            return new CCAffineTransform(t.A, t.B, t.C, t.D, t.Tx + t.A * tx + t.C * ty, t.Ty + t.B * tx + t.D * ty);
        }

        internal CCAffineTransform Inverse
        {
            get
            {
                float determinant = 1 / (A * D - B * C);
                return new CCAffineTransform(determinant * D, -determinant * B, -determinant * C, determinant * A,
                    determinant * (C * Ty - D * Tx), determinant * (B * Tx - A * Ty));
            }
        }
    }

    public struct CCVertex3F
    {
        public float X;
        public float Y;
        public float Z;

        internal CCVertex3F(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct CCV3F_C4B_T2F
    {
        public CCVertex3F Vertices;
    }

    public struct CCV3F_C4B_T2F_Quad
    {
        public CCV3F_C4B_T2F TopLeft;
        public CCV3F_C4B_T2F BottomLeft;
        public CCV3F_C4B_T2F TopRight;
        public CCV3F_C4B_T2F BottomRight;
    }

    public enum CCSurfaceFormat
    {
        Color
    }

    public enum CCDepthFormat
    {
        None
    }

    public enum CCRenderTargetUsage
    {
        DiscardContents
    }

    public enum CCLineCap
    {
        Butt,
        Round
    }

    public enum CCTextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum CCSceneResolutionPolicy
    {
        NoBorder
    }
}
