// Stand-in for CocosSharp 1.6's drawable nodes: CCSprite (texture, rectangle, quads), CCLabel (text and size), CCDrawNode (records what is drawn).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CocosSharp
{
    public class CCSprite : CCNode
    {
        CCTexture2D texture;
        CCRect textureRectInPixels;
        CCV3F_C4B_T2F_Quad[] quads = new CCV3F_C4B_T2F_Quad[1];

        protected bool texQuadDirty = true;

        /// <summary>Texels per unit of content size; a sprite's ContentSize is its texture rectangle divided by it.</summary>
        public static CCSize DefaultTexelToContentSizeRatios { get; set; } = CCSize.One;

        public CCSprite()
        {
            anchorPoint = new CCPoint(0.5f, 0.5f);
            BlendFunc = CCBlendFunc.AlphaBlend;
        }

        public CCSprite(CCTexture2D texture = null, CCRect? texRectInPixels = null, bool rotated = false) : this()
        {
            if (texture != null)
                SetTexture(texture, texRectInPixels ?? new CCRect(0, 0, texture.PixelsWide, texture.PixelsHigh));
        }

        public CCSprite(CCSpriteFrame spriteFrame) : this()
        {
            SpriteFrame = spriteFrame;
        }

        public CCSprite(CCSize contentSize, CCSpriteFrame spriteFrame) : this(spriteFrame)
        {
            ContentSize = contentSize;
        }

        /// <summary>The image from the content folders (".png" added when the name has none); a missing image gives an empty sprite.</summary>
        public CCSprite(string fileName, CCRect? texRectInPixels = null) : this(CCTexture2D.FromFile(fileName), texRectInPixels)
        {
        }

        void SetTexture(CCTexture2D value, CCRect rectInPixels)
        {
            texture = value;
            textureRectInPixels = rectInPixels;
            CCSize ratio = DefaultTexelToContentSizeRatios;
            ContentSize = new CCSize(rectInPixels.Size.Width / ratio.Width, rectInPixels.Size.Height / ratio.Height);
            texQuadDirty = true;
        }

        /// <summary>Setting a texture on a sprite that has no texture rectangle yet takes the whole texture.</summary>
        public CCTexture2D Texture
        {
            get { return texture; }
            set
            {
                if (value != null && textureRectInPixels.Size.Width == 0 && textureRectInPixels.Size.Height == 0)
                {
                    SetTexture(value, new CCRect(0, 0, value.PixelsWide, value.PixelsHigh));
                    return;
                }
                texture = value;
                texQuadDirty = true;
            }
        }

        public CCSpriteFrame SpriteFrame
        {
            get { return new CCSpriteFrame(texture, textureRectInPixels); }
            set { SetTexture(value.Texture, value.TextureRectInPixels); }
        }

        public CCBlendFunc BlendFunc { get; set; }

        public bool FlipY { get; set; }

        public bool IsAntialiased { get; set; }

        public override CCSize ContentSize
        {
            get { return base.ContentSize; }
            set
            {
                base.ContentSize = value;
                texQuadDirty = true;
            }
        }

        /// <summary>Rebuilds the quad when it is dirty, letting subclasses adjust it.</summary>
        protected override void VisitRenderer(ref CCAffineTransform worldTransform)
        {
            if (!texQuadDirty)
                return;
            CCSize size = ContentSize;
            quads[0].BottomLeft.Vertices = new CCVertex3F(0, 0, 0);
            quads[0].BottomRight.Vertices = new CCVertex3F(size.Width, 0, 0);
            quads[0].TopLeft.Vertices = new CCVertex3F(0, size.Height, 0);
            quads[0].TopRight.Vertices = new CCVertex3F(size.Width, size.Height, 0);
            UpdateSpriteTextureQuadsCallback(ref quads);
            texQuadDirty = false;
        }

        protected virtual void UpdateSpriteTextureQuadsCallback(ref CCV3F_C4B_T2F_Quad[] quads)
        {
        }
    }

    public sealed class CCLabelFormat
    {
        public static CCLabelFormat SystemFont { get; } = new CCLabelFormat();

        CCLabelFormat()
        {
        }
    }

    /// <summary>A text; without fixed dimensions its size is estimated from the font size (0.6 em a character, 1.2 em a line).</summary>
    public class CCLabel : CCNode
    {
        string text;
        float systemFontSize;
        readonly CCSize dimensions;

        public CCLabel(string str, string fntFile, float size) : this(str, size, CCSize.Zero)
        {
        }

        public CCLabel(string str, string fntFile, CCSize dimensions, CCLabelFormat labelFormat) : this(str, 12, dimensions)
        {
        }

        CCLabel(string str, float size, CCSize dimensions)
        {
            AnchorPoint = new CCPoint(0.5f, 0.5f);
            this.dimensions = dimensions;
            systemFontSize = size;
            Text = str;
        }

        public virtual string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                Measure();
            }
        }

        public float SystemFontSize
        {
            get { return systemFontSize; }
            set
            {
                systemFontSize = value;
                Measure();
            }
        }

        public CCTextAlignment HorizontalAlignment { get; set; }

        void Measure()
        {
            if (dimensions.Width > 0 || dimensions.Height > 0)
            {
                ContentSize = dimensions;
                return;
            }
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            ContentSize = new CCSize(longest * systemFontSize * 0.6f, lines.Length * systemFontSize * 1.2f);
        }
    }

    /// <summary>Records what is drawn on it, one line a shape.</summary>
    public class CCDrawNode : CCNode
    {
        internal readonly List<string> Drawn = new List<string>();

        public CCDrawNode()
        {
        }

        public CCBlendFunc BlendFunc { get; set; }

        public void Clear()
        {
            Drawn.Clear();
        }

        public void DrawRect(CCRect rect, CCColor4B fillColor)
        {
            Drawn.Add(Format("rect ({0},{1} {2}x{3}) fill {4}", rect.Origin.X, rect.Origin.Y, rect.Size.Width, rect.Size.Height, fillColor));
        }

        public void DrawLine(CCPoint from, CCPoint to, float lineWidth, CCColor4B color, CCLineCap lineCap = CCLineCap.Butt)
        {
            Drawn.Add(Format("line ({0},{1})-({2},{3}) width {4} colour {5}", from.X, from.Y, to.X, to.Y, lineWidth, color));
        }

        public void DrawSegment(CCPoint from, CCPoint to, float radius, CCColor4F color, CCLineCap lineCap = CCLineCap.Round)
        {
            Drawn.Add(Format("segment ({0},{1})-({2},{3}) radius {4} colour {5}", from.X, from.Y, to.X, to.Y, radius, color));
        }

        public void DrawPolygon(CCPoint[] verts, int count, CCColor4F fillColor, float borderWidth, CCColor4F borderColor, bool closePolygon = true)
        {
            string points = "";
            for (int i = 0; i < count; i++)
                points += Format(" ({0},{1})", verts[i].X, verts[i].Y);
            Drawn.Add(Format("polygon{0} fill {1} border {2} {3}", points, fillColor, borderWidth, borderColor));
        }

        static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
