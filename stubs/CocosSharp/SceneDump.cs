// Stand-in support (no real counterpart): the running scene as text, what the host's `dump` command prints in place of the screen.
using System.Globalization;
using System.Text;
using CocosSharp;

namespace StandIns
{
    public static class SceneDump
    {
        /// <summary>
        /// The running scene tree, one line a node, indented two spaces a level: type, name (or texture, or label text),
        /// position of its bounding box's top-left corner on the screen (pixels, y down), size on screen, visible, displayed opacity, z-order.
        /// A draw node's shapes follow it, one line each.
        /// </summary>
        public static string Describe(CCApplication app)
        {
            CCScene scene = app != null && app.MainWindow != null ? app.MainWindow.RunningScene : null;
            if (scene == null)
                return "(no running scene)\n";
            StringBuilder text = new StringBuilder();
            Describe(scene, scene, CCAffineTransform.Identity, 0, text);
            return text.ToString();
        }

        static void Describe(CCScene scene, CCNode node, CCAffineTransform parentWorld, int depth, StringBuilder text)
        {
            CCAffineTransform local = node.AffineLocalTransform;
            CCAffineTransform world;
            CCAffineTransform.Concat(ref local, ref parentWorld, out world);

            CCSize size = node.ContentSize;
            CCRect box = world.Transform(new CCRect(0, 0, size.Width, size.Height));
            CCPoint topLeft = scene.WorldToScreenspace(new CCPoint(box.Origin.X, box.Origin.Y + box.Size.Height));
            float scale = scene.WorldToScreenScale;

            string indent = new string(' ', depth * 2);
            text.Append(indent).Append(node.GetType().FullName);
            string name = NameOf(node);
            if (!string.IsNullOrEmpty(name))
                text.Append(" \"").Append(name.Replace("\n", "\\n")).Append('"');
            text.Append(string.Format(CultureInfo.InvariantCulture, " at ({0:0.#}, {1:0.#}) size {2:0.#}x{3:0.#} visible={4} opacity={5} z={6}",
                topLeft.X, topLeft.Y, box.Size.Width * scale, box.Size.Height * scale, node.Visible ? "yes" : "no", node.DisplayedOpacity, node.ZOrder));
            text.Append('\n');

            if (node is CCDrawNode)
            {
                foreach (string shape in ((CCDrawNode)node).Drawn)
                    text.Append(indent).Append("  - ").Append(shape).Append('\n');
            }
            if (node is CCSprite && ((CCSprite)node).Texture != null && ((CCSprite)node).Texture.Drawn != null)
            {
                foreach (string shape in ((CCSprite)node).Texture.Drawn)
                    text.Append(indent).Append("  - ").Append(shape).Append('\n');
            }

            if (node.Children == null)
                return;
            for (int i = 0; i < node.Children.Count; i++)
                Describe(scene, node.Children[i], world, depth + 1, text);
        }

        static string NameOf(CCNode node)
        {
            if (!string.IsNullOrEmpty(node.Name))
                return node.Name;
            if (node is CCLabel)
                return ((CCLabel)node).Text;
            if (node is CCSprite && ((CCSprite)node).Texture != null)
                return NameOf(((CCSprite)node).Texture);
            return null;
        }

        /// <summary>The image a texture was loaded from, or what it is; a texture the game made from pixels of its own (a video frame): its size in pixels.</summary>
        internal static string NameOf(CCTexture2D texture)
        {
            if (texture.Name == null && texture.XNATexture != null)
                return string.Format(CultureInfo.InvariantCulture, "({0}x{1} pixels)", texture.PixelsWide, texture.PixelsHigh);
            return texture.Name;
        }
    }
}
