/*
 * Holds several small types that the engine uses around a shared plist and value-boxing layer.
 * RectShape and PointData wrap a CocosSharp rectangle and point. PointData can be written to and
 * rebuilt from a two-entry PlistDictionary. SpriteConfig is filled once from a dictionary of ten
 * keys. TextureSprite loads sprites and registers sprite sheets lazily: each sheet's frames are
 * first bound to a one-pixel-wide placeholder texture whose height records the sheet's position in
 * a list, and the real sheet is loaded the first time one of its frames is looked up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CocosSharp;

using CocosDenshion;
using Microsoft.AppCenter.Analytics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Random = System.Random;
using Microsoft.AppCenter.Crashes;
using System.Xml.XPath;
using BriroVia;
using DictionaryTypes;
using ExtensionMethods;

namespace Hitboxes
{
	using BoxingTypes;
	using Rendering.Points;
	using Rendering.Commands;
	using Engine;
	using BinaryBuffers;

	class RectShape : ValueBoxer
	{
		/// <summary>
		/// Copied component by component in the second constructor, so later changes to the
		/// caller's rectangle don't reach this field.
		/// </summary>
		protected CGRect rect;
		internal static RectShape DefaultShape;

		public RectShape (float a, float b, float c, float d){
            rect = CGRect.Make (a, b, c, d);
		}

		public RectShape (CGRect a){
            rect = CGRect.Make(a.origin.X, a.origin.Y, a.size.Width, a.size.Height);
		}

		public CGRect GetRect(){
			return rect;
		}

		internal override void ToXml (StringBuilder a, int b){
		}

		internal override void ToBinary (BinaryBuffer a){
		}

		internal override void ToASCII (StringBuilder a, int b){
		}

		internal override void ToASCIIGnuStep (StringBuilder a, int b){
		}

		/// <summary>
		/// Compares origin and size separately, so two RectShapes are equal exactly when all four
		/// values match; any other ValueBoxer type, including null, yields false.
		/// </summary>
		public override bool Equals (ValueBoxer a){
            bool b;
			if (!(a is RectShape)) {
				
                b = false;
				return b;
			}
            b = rect.origin.Equals (((RectShape)a).rect.origin) && rect.size.Equals (((RectShape)a).rect.size);
			return b;
		}

		/// <summary>
		/// Only reads the static field; nothing in this class creates or caches a default shape.
		/// </summary>
		internal static bool IsDefaultShapeNull(){
			return DefaultShape == null;
		}

		internal static RectShape GetDefaultShape(){
			return DefaultShape;
		}
	}
}


namespace Rendering.Points
{
	using BoxingTypes;
	using Hitboxes;
	using Rendering.Commands;
	using Engine;
	using Hosting;
    using CocosSharp;

	class PointData : HostContext
	{
        protected CCPoint point;
        internal static PointData DefaultPoint;

        public PointData()
        {
            
        }

        /// <summary>
        /// The parameterless constructor leaves point at its default value.
        /// </summary>
        public PointData(float a, float b)
        {
            point = new CCPoint(a, b);
        }

        public PointData(CCPoint a)
        {
            point = new CCPoint(a.X, a.Y);
        }

        public CCPoint GetPoint()
        {
            return point;
        }

        /// <summary>
        /// Returns the same field as GetPoint; IsSamePoint calls this one on the other instance.
        /// </summary>
        public CCPoint GetPointValue()
        {
            return point;
        }

        public bool IsSamePoint(PointData a)
        {
            return point.Equals(a.GetPointValue());
        }

        /// <summary>
        /// Both coordinates are stored as strings, formatted with the same format string, under two
        /// fixed keys; InitWithPlist reads those same keys back.
        /// </summary>
        public PlistDictionary Plist()
        {
            PlistDictionary a = new PlistDictionary
            {
                [Resources.ResourceDecoder.ReadResourceString(5294)] = ValueBoxer.Wrap(point.X.ToString(Resources.ResourceDecoder.ReadResourceString(5896))),
                [Resources.ResourceDecoder.ReadResourceString(5300)] = ValueBoxer.Wrap(point.Y.ToString(Resources.ResourceDecoder.ReadResourceString(5896)))
            };
            return a;
        }

        public void InitWithPlist(PlistDictionary p)
        {
            // The entries are parsed with FloatValue, so a dictionary produced by Plist restores
            // the point up to the precision kept by the format string.
            CCPoint a = new CCPoint(p.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(5294)).FloatValue(), p.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(5300)).FloatValue());
            point = a;
        }

        internal static bool IsDefaultPointNull()
        {
            return DefaultPoint == null;
        }

        internal static PointData GetDefaultPoint()
        {
            return DefaultPoint;
        }
    }
}

namespace Engine
{
	using Hitboxes;
	using Rendering.Points;
	using Rendering.Commands;
    using Scene;
	using   BriroVia;

	class ObjectActions
	{
        private static ObjectActions instance;
        public bool IsEnabled;

        public ObjectActions()
        {
        }

		/// <summary>
		/// Returns the static field as it stands; the public constructor doesn't assign it.
		/// </summary>
		public static ObjectActions GetInstance()
		{
			return instance;
		}

		public static void ApplyEffect(SceneNode a)
		{
		}

		public static void SwapEffects(SceneNode a, SceneNode b)
		{
		}

		/// <summary>
		/// Always reports inactive, whatever IsEnabled holds.
		/// </summary>
		public bool IsActive()
		{
			return false;
		}

        public static void ActivateObject(DHObject a)
		{
		}

		public static void DeactivateObject(DHObject a)
		{
		}

		public static void LoadScene(string a)
		{
		}

		public static void ShowView(ObjectView a)
		{
		}
	}
}



namespace Rendering.Commands
{
	using BoxingTypes;
	using Hitboxes;
	using Rendering.Points;
	using Engine;

	abstract class CommandBase : ValueBoxer
	{
		/// <summary>
		/// Subclasses build a new command from a dictionary rather than filling in the receiving
		/// instance.
		/// </summary>
		abstract public CommandBase CreateFromPlist(PlistDictionary p0);
	}
}

namespace Actions
{
	using BoxingTypes;

	class SpriteConfig
	{
		/// <summary>
		/// The setters for the string fields are private, so their values come only from the
		/// constructor, while the bool flags can also be changed afterwards through their public
		/// setters.
		/// </summary>
		private string identifier;
		[CompilerGenerated]
		public string GetIdentifier()
		{
			return identifier;
		}

		private static SpriteConfig current;

		[CompilerGenerated]
		private void SetIdentifier(string a)
		{
			identifier = a;
		}

		private string label;
		[CompilerGenerated]
		public string GetLabel()
		{
			return label;
		}

		[CompilerGenerated]
		private void SetLabel(string a)
		{
			label = a;
		}

		private string caption;
		[CompilerGenerated]
		public string GetCaption()
		{
			return caption;
		}

		[CompilerGenerated]
		private void SetCaption(string a)
		{
			caption = a;
		}

		private bool isVisible;
		[CompilerGenerated]
		public bool GetIsVisible()
		{
			return isVisible;
		}

		[CompilerGenerated]
		public void SetIsVisible(bool a)
		{
			isVisible = a;
		}

		private bool isLocked;
		[CompilerGenerated]
		public bool GetIsLocked()
		{
			return isLocked;
		}

		[CompilerGenerated]
		public void SetIsLocked(bool a)
		{
			isLocked = a;
		}

		private bool isSelected;
		[CompilerGenerated]
		public bool GetIsSelected()
		{
			return isSelected;
		}

		[CompilerGenerated]
		public void SetIsSelected(bool a)
		{
			isSelected = a;
		}

		private bool isHidden;
		[CompilerGenerated]
		public bool GetIsHidden()
		{
			return isHidden;
		}

		[CompilerGenerated]
		public void SetIsHidden(bool a)
		{
			isHidden = a;
		}

		private bool isFrozen;
		[CompilerGenerated]
		public bool GetIsFrozen()
		{
			return isFrozen;
		}

		[CompilerGenerated]
		public void SetIsFrozen(bool a)
		{
			isFrozen = a;
		}

		private bool isTransparent;
		[CompilerGenerated]
		public bool GetIsTransparent()
		{
			return isTransparent;
		}

		[CompilerGenerated]
		public void SetIsTransparent(bool a)
		{
			isTransparent = a;
		}

		private string note;
		[CompilerGenerated]
		public string GetNote()
		{
			return note;
		}

		[CompilerGenerated]
		private void SetNote(string a)
		{
			note = a;
		}

		private string hint;
		[CompilerGenerated]
		public string GetHint()
		{
			return hint;
		}

		[CompilerGenerated]
		private void SetHint(string a)
		{
			hint = a;
		}

		/// <summary>
		/// Reads ten keys: four are taken through ToString and five through BoolValue. isSelected
		/// is not read and keeps its default until SetIsSelected is called.
		/// </summary>
		public SpriteConfig(PlistDictionary a)
		{
			SetIdentifier(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(5908)).ToString());
			SetIsVisible(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(5924)).BoolValue());
			SetIsLocked(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(5942)).BoolValue());
			SetIsTransparent(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(5958)).BoolValue());
			SetIsFrozen(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(5980)).BoolValue());
			SetIsHidden(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(6004)).BoolValue());
			SetLabel(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(6018)).ToString());
			SetCaption(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(6038)).ToString());
			SetNote(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(6062)).ToString());
			SetHint(a.ObjectForKey(Resources.ResourceDecoder.ReadResourceString(6088)).ToString());
		}

		/// <summary>
		/// Supplies only the identifier key and sends that one-entry dictionary through the same
		/// constructor as a full entry.
		/// </summary>
		public static SpriteConfig FromIdentifier(string a)
		{
			return new SpriteConfig(new PlistDictionary
			{
				[Resources.ResourceDecoder.ReadResourceString(5908)] = ValueBoxer.Wrap(a)
			});
		}

		internal static bool IsCurrentNull()
		{
			return current == null;
		}

		internal static SpriteConfig GetCurrent()
		{
			return current;
		}
	}
}


namespace Assets
{
    using BoxingTypes;
    using Hitboxes;
    using Rendering.Points;
    using Rendering.Commands;
    using Engine;
    using Utilities;
    using CocosSharp;

    class TextureSprite
    {

        /// <summary>
        /// Order matters: a sheet's index here plus one is the height of the placeholder texture
        /// its frames were registered with.
        /// </summary>
        private static List<string> spriteSheets;
        internal static TextureSprite current;
        private CCSize contentSize;
        [CompilerGenerated]
        public CCSize GetContentSize()
        { 
            return contentSize;
        }

        [CompilerGenerated]
        private void SetContentSize(CCSize a)
        {
            contentSize = a;
        }

        private CCSprite sprite;
        public CCSprite GetSprite()
        {
            // A texture with no pixel width is treated as unloaded, and the sprite is rebuilt from
            // the stored texture name.
            if (sprite.Texture.PixelsWide <= 0)
            {
                sprite = CreateSprite(GetTextureName());
            }
            return sprite;
        }

        [CompilerGenerated]
        private void SetSprite(CCSprite a)
        {
            sprite = a;
        }

        private string textureName;
        [CompilerGenerated]
        public string GetTextureName()
        {
            return textureName;
        }

        [CompilerGenerated]
        private void SetTextureName(string a)
        {
            textureName = a;
        }

        public static TextureSprite FromTextureName(string a)
        {
            // Only null is rejected here; an empty name still returns an instance, whose sprite
            // LoadTexture leaves null.
            if (a == null)
            {
                return null;
            }
            TextureSprite b = new TextureSprite();
            b.LoadTexture(a);
            return b;
        }

        public TextureSprite()
        {

        }

        public static void RegisterFrames(string a)
        {
            if (spriteSheets == null)
            {
                spriteSheets = new List<string>();
            }
            // Builds a one-pixel-wide placeholder whose height encodes the sheet. For example,
            // with two sheets already registered the height is 3, and FindSpriteFrame later maps
            // that back to index 2.
            CCTexture2D b = new CCTexture2D(1, spriteSheets.Count + 1, CCSurfaceFormat.Color, true, false);
            CCSpriteFrameCache.SharedSpriteFrameCache.AddSpriteFrames(a, b);
            spriteSheets.Add(a);
        }

        public static CCSprite CreateSprite(string a)
        {
            CCSprite b = new CCSprite(a, null);
            return b;
        }

        /// <summary>
        /// Returns a frame only once its real texture is loaded. On a placeholder hit it loads the
        /// whole sheet and returns null, so callers must look the frame up again to get it.
        /// </summary>
        public static CCSpriteFrame FindSpriteFrame(string a)
        {
            CCSpriteFrame b = CCSpriteFrameCache.SharedSpriteFrameCache[a];
            if (b == null)
            {
                return null;
            }
            // Placeholders are exactly one pixel wide, so any wider texture means the sheet has
            // already been loaded.
            if (b.Texture.PixelsWide > 1)
            {
                return b;
            }
            string c = spriteSheets[b.Texture.PixelsHigh - 1];
            PlatformHelper.LogMessage("[SkaSprite info] spritesheet " + c + " used by " + a);
            // Overwrite must be allowed so the reload replaces the placeholder frames with the
            // same names. The premultiplied-alpha switch is static and stays false for every later
            // texture load.
            CCSpriteFrameCache.SharedSpriteFrameCache.AllowFrameOverwrite = true;
            CCTexture2D.OptimizeForPremultipliedAlpha = false;
            CCSpriteFrameCache.SharedSpriteFrameCache.AddSpriteFrames(c);
            return null;
        }

        private void LoadTexture(string a)
        {
            // For null or empty input the name and content size stay unset; otherwise the content
            // size is copied from the newly created sprite.
            if (a == null || a.Equals(""))
            {
                sprite = null;
            }
            else
            {
                SetTextureName(a);
                sprite = CreateSprite(a);
                SetContentSize(sprite.ContentSize);
            }
        }

        internal static bool IsCurrentNull()
        {
            return current == null;
        }

        internal static TextureSprite GetCurrent()
        {
            return current;
        }
    }
}
