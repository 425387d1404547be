// Stand-in for CocosSharp 1.6's textures and content: CCTexture2D (PNG decoded to RGBA), CCSpriteFrame(Cache), CCRenderTexture (blank pixels; what is drawn into it kept as text), CCContentManager (content folders).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace CocosSharp
{
    public class CCGraphicsResource : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class CCTexture2D : CCGraphicsResource
    {
        static readonly Dictionary<string, CCTexture2D> loaded = new Dictionary<string, CCTexture2D>();

        public static bool OptimizeForPremultipliedAlpha = true;

        public CCTexture2D(Texture2D texture)
        {
            XNATexture = texture;
            PixelsWide = texture.Width;
            PixelsHigh = texture.Height;
        }

        /// <summary>A blank (transparent) texture.</summary>
        public CCTexture2D(int pixelsWide, int pixelsHigh, CCSurfaceFormat pixelFormat = CCSurfaceFormat.Color, bool premultipliedAlpha = true, bool mipMap = false)
            : this(new Texture2D(CCApplication.XnaDeviceManager.GraphicsDevice, pixelsWide, pixelsHigh, mipMap, SurfaceFormat.Color))
        {
        }

        /// <summary>An empty texture: what a sprite gets when its image is missing.</summary>
        CCTexture2D()
        {
        }

        /// <summary>Null for an empty texture.</summary>
        public Texture2D XNATexture { get; }

        public bool IsAntialiased { get; set; } = true;

        public int PixelsWide { get; private set; }

        public int PixelsHigh { get; private set; }

        /// <summary>The image name it was loaded from, or what it is (for the scene dump).</summary>
        internal string Name { get; set; }

        /// <summary>A render texture's: what has been drawn into it (see CCRenderTexture); null for other textures.</summary>
        internal List<string> Drawn { get; set; }

        /// <summary>Loads (once) and decodes the named image; an empty texture when it cannot be found or read.</summary>
        internal static CCTexture2D FromFile(string fileName)
        {
            string path = CCContentManager.SharedContentManager.Find(fileName, ".png");
            if (path == null)
                return new CCTexture2D { Name = fileName };
            lock (loaded)
            {
                CCTexture2D texture;
                if (loaded.TryGetValue(path, out texture))
                    return texture;
                ImageResult image;
                try
                {
                    image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
                }
                catch (Exception)
                {
                    return new CCTexture2D { Name = fileName };
                }
                Texture2D pixels = new Texture2D(CCApplication.XnaDeviceManager.GraphicsDevice, image.Width, image.Height, false, SurfaceFormat.Color);
                pixels.SetData(image.Data);
                texture = new CCTexture2D(pixels) { Name = fileName };
                loaded[path] = texture;
                return texture;
            }
        }
    }

    public class CCSpriteFrame
    {
        internal CCSpriteFrame(CCTexture2D texture, CCRect textureRectInPixels)
        {
            Texture = texture;
            TextureRectInPixels = textureRectInPixels;
        }

        public CCTexture2D Texture { get; set; }

        internal CCRect TextureRectInPixels { get; }
    }

    public class CCSpriteFrameCache
    {
        readonly Dictionary<string, CCSpriteFrame> frames = new Dictionary<string, CCSpriteFrame>();

        public static CCSpriteFrameCache SharedSpriteFrameCache { get; } = new CCSpriteFrameCache();

        CCSpriteFrameCache()
        {
        }

        public bool AllowFrameOverwrite { get; set; }

        /// <summary>Null when no frame has that name.</summary>
        public CCSpriteFrame this[string name]
        {
            get
            {
                CCSpriteFrame frame;
                return frames.TryGetValue(name, out frame) ? frame : null;
            }
        }

        /// <summary>Frames of a sprite-sheet plist; their texture is the sheet's image (metadata textureFileName, else the plist's name as .png).</summary>
        public void AddSpriteFrames(string plistFileName)
        {
            AddSpriteFrames(plistFileName, null);
        }

        public void AddSpriteFrames(string plistFileName, CCTexture2D pobTexture)
        {
            string path = CCContentManager.SharedContentManager.Find(plistFileName, ".plist");
            if (path == null)
                throw new FileNotFoundException("Sprite sheet not found: " + plistFileName, plistFileName);
            Dictionary<string, object> root = (Dictionary<string, object>)Plist.Read(path);

            if (pobTexture == null)
            {
                string textureName = null;
                object metadata;
                if (root.TryGetValue("metadata", out metadata))
                {
                    Dictionary<string, object> meta = (Dictionary<string, object>)metadata;
                    object name;
                    if (meta.TryGetValue("realTextureFileName", out name) || meta.TryGetValue("textureFileName", out name))
                        textureName = Path.Combine(Path.GetDirectoryName(plistFileName) ?? "", (string)name);
                }
                if (textureName == null)
                    textureName = Path.ChangeExtension(plistFileName, ".png");
                pobTexture = CCTexture2D.FromFile(textureName);
            }

            foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)root["frames"])
            {
                if (frames.ContainsKey(entry.Key) && !AllowFrameOverwrite)
                    continue;
                Dictionary<string, object> frame = (Dictionary<string, object>)entry.Value;
                CCRect rect;
                object text;
                if (frame.TryGetValue("frame", out text) || frame.TryGetValue("textureRect", out text))
                {
                    float[] numbers = ((string)text).Split(new[] { '{', '}', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                    rect = new CCRect(numbers[0], numbers[1], numbers[2], numbers[3]);
                }
                else
                {
                    rect = new CCRect(Convert.ToSingle(frame["x"], CultureInfo.InvariantCulture), Convert.ToSingle(frame["y"], CultureInfo.InvariantCulture),
                        Convert.ToSingle(frame["width"], CultureInfo.InvariantCulture), Convert.ToSingle(frame["height"], CultureInfo.InvariantCulture));
                }
                frames[entry.Key] = new CCSpriteFrame(pobTexture, rect);
            }
        }
    }

    /// <summary>Reads an XML property list into dictionaries, lists, strings, numbers and booleans.</summary>
    static class Plist
    {
        internal static object Read(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            using (XmlReader reader = XmlReader.Create(path, settings))
                return Value(XDocument.Load(reader).Root.Elements().First());
        }

        static object Value(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "dict":
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    XElement[] items = element.Elements().ToArray();
                    for (int i = 0; i + 1 < items.Length; i += 2)
                        dict[items[i].Value] = Value(items[i + 1]);
                    return dict;
                case "array":
                    return element.Elements().Select(Value).ToList();
                case "integer":
                case "real":
                    return double.Parse(element.Value, CultureInfo.InvariantCulture);
                case "true":
                    return true;
                case "false":
                    return false;
                default:
                    return element.Value;
            }
        }
    }

    /// <summary>
    /// Its texture's pixels stay blank, of the size asked for; what is drawn into it between Begin and End is kept as text
    /// in the texture (Drawn: each image, label and shape once, in the order first drawn), which the scene dump shows.
    /// </summary>
    public class CCRenderTexture
    {
        // the render textures begun and not yet ended on this thread, the innermost last
        [ThreadStatic]
        static List<CCRenderTexture> begun;

        public CCRenderTexture(CCSize contentSize, CCSize textureSizeInPixels, CCSurfaceFormat colorFormat = CCSurfaceFormat.Color,
            CCDepthFormat depthFormat = CCDepthFormat.None, CCRenderTargetUsage usage = CCRenderTargetUsage.DiscardContents)
        {
            Texture = new CCTexture2D((int)textureSizeInPixels.Width, (int)textureSizeInPixels.Height) { Name = "(render texture)" };
            Texture.Drawn = new List<string>();
            Sprite = new CCSprite(Texture);
            Sprite.ContentSize = contentSize;
        }

        public CCSprite Sprite { get; private set; }

        public CCTexture2D Texture { get; private set; }

        public void Begin()
        {
            (begun ?? (begun = new List<CCRenderTexture>())).Add(this);
        }

        public void BeginWithClear(byte r, byte g, byte b, byte a, float depth = 1, int stencil = 0)
        {
            Texture.Drawn.Clear();
            Begin();
        }

        public void End()
        {
            if (begun != null)
                begun.Remove(this);
        }

        /// <summary>A node visited while a render texture is begun is drawn into the innermost one.</summary>
        internal static void Draw(CCNode node)
        {
            if (begun == null || begun.Count == 0)
                return;
            List<string> drawn = begun[begun.Count - 1].Texture.Drawn;
            List<string> shapes = new List<string>();
            if (node is CCDrawNode)
                shapes.AddRange(((CCDrawNode)node).Drawn);
            else if (node is CCLabel)
                shapes.Add("label \"" + ((CCLabel)node).Text + "\"");
            else if (node is CCSprite && ((CCSprite)node).Texture != null)
            {
                CCTexture2D texture = ((CCSprite)node).Texture;
                if (texture.Drawn != null)
                    shapes.AddRange(texture.Drawn);
                else
                    shapes.Add("image \"" + StandIns.SceneDump.NameOf(texture) + "\"");
            }
            foreach (string shape in shapes)
            {
                if (!drawn.Contains(shape))
                    drawn.Add(shape);
            }
        }

        public void ForceRender()
        {
        }
    }

    public class CCContentManager
    {
        public static CCContentManager SharedContentManager = new CCContentManager();

        CCContentManager()
        {
            SearchPaths = new List<string>();
        }

        public List<string> SearchPaths { get; }

        /// <summary>Folder under the app's assets that holds the content (CCApplication.ContentRootDirectory).</summary>
        internal string RootDirectory { get; set; } = "";

        /// <summary>The file for a content name: looked up in each search path, then in the root; `extension` is added when the name has none.</summary>
        internal string Find(string name, string extension)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            List<string> names = new List<string> { name };
            if (!Path.HasExtension(name))
                names.Add(name + extension);
            string root = Path.Combine(StandIns.HostEnvironment.AssetsRoot, RootDirectory ?? "");
            List<string> folders = SearchPaths.Select(p => Path.Combine(root, p)).ToList();
            folders.Add(root);
            foreach (string folder in folders)
            {
                foreach (string candidate in names)
                {
                    string path = Path.Combine(folder, candidate);
                    if (File.Exists(path))
                        return path;
                }
            }
            return null;
        }
    }
}
