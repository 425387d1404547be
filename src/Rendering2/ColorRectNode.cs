/*
 * Draws a fixed-size rectangle through a child draw node that UpdateColor rebuilds; setting
 * Opacity calls UpdateColor, so the rectangle's alpha follows the node's displayed opacity.
 */
using CocosSharp;

namespace Rendering2
{
    class ColorRectNode : CCNode
    {
        public ColorRectNode(CCColor4B color, int width, int height) : base(new CCSize(width, height))
        {
            this.width = width;
            this.height = height;
            fillColor = color;
            IsOpacityCascaded = true;
            ContentSize = new CCSize(width, height);
            Color = new CCColor3B(0, 0, 0);
        }

        public override void UpdateColor()
        {
            if (drawNode != null)
            {
                // Removes the old draw node so that repeated updates leave only one rectangle.
                RemoveChild(drawNode);
            }

            drawNode = new CCDrawNode();
            AddChild(drawNode);

            // The color channels come from fillColor, not from Color; the alpha comes from
            // DisplayedOpacity.
            drawNode.DrawRect(new CCRect(0, 0, width, height), new CCColor4B(fillColor.R, fillColor.G, fillColor.B, DisplayedOpacity));
        }

        int width;
        int height;
        CCColor4B fillColor;
        CCDrawNode drawNode;

        public override byte Opacity
        {
            get => RealOpacity;
            set
            {
                base.Opacity = value;
                UpdateColor();
            }
        }
    }
}
