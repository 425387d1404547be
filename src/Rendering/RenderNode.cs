/*
 * Keeps an offscreen drawing surface sized at twice the node's Width and Height, with an optional
 * CPU-side copy of its pixels. Draw calls scale their coordinates by ASPECT_RATIO, queue
 * primitives in drawNode and mark the node dirty. RenderToTexture then composites the queued
 * primitives over the existing surface and clears the queue. When caching is on, it also reads the
 * pixels back into pixelData. Plist and the plist-based restore methods carry the size, flags and
 * pixels, and restored pixels are written into the texture on the next render.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using ManagedValues;
using App.Options;
using Utilities;
using Resources;
using DictionaryTypes;
using BoxingTypes;
using Collections2;
using BinaryBuffers;

namespace Rendering
{
	internal class RenderNode : ValueBoxer
	{
		public string uuid
		{
			get;
			private set;
		}

		/// <summary>
		/// Scale from logical units to texture pixels. A 100×50 node gets a 200×100 texture, and a
		/// point at (10, 5) is drawn at (20, 10).
		/// </summary>
		const float ASPECT_RATIO = 2.0f;

		protected char charValue;
		protected object userData;
		protected CCColor4F drawColor;
		protected ObjectList points;
		/// <summary>
		/// When true, RenderToTexture reads the texture back into pixelData so that Plist can save
		/// it.
		/// </summary>
		protected bool isCached;
		public CCDrawNode drawNode;
		private CCRenderTexture renderTexture2;
		private CCRenderTexture worldVisTexture;
		private CCSprite worldVisAll;
		/// <summary>
		/// Pixel bytes restored from a plist and not yet uploaded. RenderToTexture consumes them
		/// once and then sets this to null.
		/// </summary>
		private ManagedValue modTexture;
		private byte[] pixelData;
		private bool isVisible;
		private bool isDirty;

		public bool GetIsVisible()
		{
			return isVisible;
		}

		public void SetIsVisible(bool visible)
		{
			isVisible = visible;
		}

		public bool GetIsDirty()
		{
			return isDirty;
		}

		private void SetIsDirty(bool dirty)
		{
			isDirty = dirty;
		}

		public int Width
		{
			get;
			private set;
		}
		public int Height
		{
			get;
			private set;
		}

		public RenderNode() { }

		public RenderNode(int width, int height) : this(width, height, true) { }

		public RenderNode(int width, int height, bool canvasMode)
		{
			Width = width;
			Height = height;
			isCached = canvasMode;
			InitializeNodes();
		}

		public void InitializeNodes()
		{
			worldVisAll = new CCSprite();
			drawNode = new CCDrawNode();
			drawColor = new CCColor4F(1f, 1f, 1f, 1f);
			points = new ObjectList(Array.Empty<ValueBoxer>());
			DeviceReport report = DeviceReport.GetInstance();
			// A uuid restored from a plist is kept. Otherwise the loop builds label plus serial,
			// bumps the shared timestamp by one, and tries again while that id is already
			// registered.
			if (uuid == null)
			{
				do
				{
					string label = report.GetLabel();
					DeviceReport counter = DeviceReport.GetInstance();
					long serial = counter.GetTimestamp();
					counter.SetTimestamp(serial + 1L);
					uuid = label + serial;
				} while (DeviceReport.FindRegisteredObject(uuid) != null);
			}
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(40746) + uuid);
			DeviceReport.DoNothing(this);
		}

		public CCTexture2D RenderToTexture()
		{
			// Both render textures are created together on first use, so a check on
			// worldVisTexture alone covers renderTexture2 too.
			if (worldVisTexture == null)
			{
				worldVisTexture = new CCRenderTexture(new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), CCSurfaceFormat.Color, CCDepthFormat.None, CCRenderTargetUsage.DiscardContents);
				renderTexture2 = new CCRenderTexture(new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), CCSurfaceFormat.Color, CCDepthFormat.None, CCRenderTargetUsage.DiscardContents);
			}

			// With nothing drawn since the last render, the existing texture is returned without
			// any compositing.
			if (!GetIsDirty())
			{
				CCRenderTexture currentTexture = worldVisTexture;
				if (currentTexture != null)
				{
					return currentTexture.Texture;
				}
				return null;
			}

			// Restored pixels are uploaded before compositing, so queued primitives are drawn on
			// top of them.
			if (modTexture != null && modTexture.GetBytes() != null)
			{
				worldVisTexture.Texture.XNATexture.SetData(modTexture.GetBytes());
				modTexture = null;
			}

			// Copies the current surface into renderTexture2 first, because the surface cannot be
			// read as a sprite while it is also the render target. The sprite is centred at half
			// its content size, shifted by DeviceReport.ZeroScale() on each axis.
			CCSprite baseSprite = new CCSprite(worldVisTexture.Texture);
			baseSprite.Position = new CCPoint(baseSprite.ContentSize.Width / 2f - DeviceReport.ZeroScale(), baseSprite.ContentSize.Height / 2f + DeviceReport.ZeroScale());
			renderTexture2.Begin();
			baseSprite.Visit();
			renderTexture2.End();
			renderTexture2.ForceRender();
			worldVisTexture.Texture.IsAntialiased = false;

			// Draws the copy back, then the queued primitives over it. Clearing drawNode
			// afterwards stops them from being drawn again on the next render.
			CCSprite redrawSprite = new CCSprite(renderTexture2.Texture);
			redrawSprite.Position = new CCPoint(baseSprite.ContentSize.Width / 2f - DeviceReport.ZeroScale(), baseSprite.ContentSize.Height / 2f + DeviceReport.ZeroScale());
			worldVisTexture.Begin();
			redrawSprite.Visit();
			drawNode.Visit();
			worldVisTexture.End();
			worldVisTexture.ForceRender();
			drawNode.Clear();
			worldVisTexture.Texture.IsAntialiased = true;
			SetIsDirty(false);

			try
			{
				if (isCached)
				{
					if (pixelData == null)
					{
						// The buffer is allocated once at 4 bytes per pixel (a 200×100 texture
						// takes 80,000 bytes) and reused by later renders.
						pixelData = new byte[worldVisTexture.Texture.PixelsHigh * worldVisTexture.Texture.PixelsWide * 4];
					}
					worldVisTexture.Texture.XNATexture.GetData(pixelData);
				}
			}
			catch (Exception exception)
			{
				// A failed read-back is reported to App Center only on Lollipop and later, and is
				// ignored otherwise. The texture is still returned either way.
				if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
				{
					Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
				}
			}

			return worldVisTexture.Texture;
		}

		public void BeginRender()
		{
			if (worldVisTexture == null)
			{
				worldVisTexture = new CCRenderTexture(new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), CCSurfaceFormat.Color, CCDepthFormat.None, CCRenderTargetUsage.DiscardContents);
				renderTexture2 = new CCRenderTexture(new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), new CCSize(Width * ASPECT_RATIO, Height * ASPECT_RATIO), CCSurfaceFormat.Color, CCDepthFormat.None, CCRenderTargetUsage.DiscardContents);
			}
			// Clears the surface to transparent and marks the node dirty, so the next
			// RenderToTexture composites again.
			worldVisTexture.BeginWithClear(CCColor4B.Transparent.R, CCColor4B.Transparent.G, CCColor4B.Transparent.B, CCColor4B.Transparent.A, 1.0f, 0);
			worldVisTexture.End();
			worldVisTexture.ForceRender();
			SetIsDirty(true);
		}

		public void DrawHighlightSegment(float sx, float sy, float ex, float ey)
		{
			// This sets the alpha on the shared drawColor, so later DrawLine calls also use 0.7
			// until the colour is set again.
			drawColor.A = 0.7f;
			drawNode.BlendFunc = CCBlendFunc.NonPremultiplied;
			drawNode.DrawSegment(new CCPoint(sx * ASPECT_RATIO, sy * ASPECT_RATIO), new CCPoint(ex * ASPECT_RATIO, ey * ASPECT_RATIO), 3f, drawColor, CCLineCap.Round);
			SetIsDirty(true);
		}

		public void DrawLine(float sx, float sy, float ex, float ey)
		{
			DrawLineWidth(sx, sy, ex, ey, 3f);
		}

		public void DrawLineWidth(float sx, float sy, float ex, float ey, float width)
		{
			drawNode.DrawLine(new CCPoint(sx * ASPECT_RATIO, sy * ASPECT_RATIO), new CCPoint(ex * ASPECT_RATIO, ey * ASPECT_RATIO), width, (CCColor4B)drawColor, CCLineCap.Butt);
			SetIsDirty(true);
		}

		public void DrawShadowSegment(float sx, float sy, float ex, float ey)
		{
			drawNode.BlendFunc = CCBlendFunc.NonPremultiplied;
			drawNode.DrawSegment(new CCPoint(sx * ASPECT_RATIO, sy * ASPECT_RATIO), new CCPoint(ex * ASPECT_RATIO, ey * ASPECT_RATIO), 9f, new CCColor4F(0f, 0f, 0f, 0.6f), CCLineCap.Round);
			SetIsDirty(true);
		}

		public void DrawRectangle(int originX, int originY, int width, int height)
		{
			drawNode.BlendFunc = CCBlendFunc.NonPremultiplied;
			drawNode.DrawRect(new CCRect(originX * ASPECT_RATIO, originY * ASPECT_RATIO, width * ASPECT_RATIO, height * ASPECT_RATIO), (CCColor4B)new CCColor4F(0f, 0f, 0f, 1f));
			SetIsDirty(true);
		}

		public void SetDrawColor(CCColor4F drawColor)
		{
			this.drawColor = drawColor;
		}

		public void SetDrawColorFromBytes(CCColor4B drawColor)
		{
			// Converts 0–255 channels to 0–1. For example, 255 becomes 1.0 and 128 becomes about
			// 0.502.
			this.drawColor = new CCColor4F(drawColor.R / 255f, drawColor.G / 255f, drawColor.B / 255f, drawColor.A / 255f);
		}

		public PlistDictionary Plist()
		{
			PlistDictionary nSDictionary = new PlistDictionary();
			nSDictionary[ResourceDecoder.ReadResourceString(39930)] = WrapString(uuid);
			nSDictionary[ResourceDecoder.ReadResourceString(5224)] = WrapInt(Width);
			nSDictionary[ResourceDecoder.ReadResourceString(5306)] = WrapInt(Height);
			nSDictionary[ResourceDecoder.ReadResourceString(13894)] = WrapBool(GetIsVisible());
			nSDictionary[ResourceDecoder.ReadResourceString(13906)] = WrapBool(isCached);
			if (isCached)
			{
				// Pixels not yet uploaded take priority over pixelData, because they are newer
				// than any earlier read-back.
				if (modTexture != null)
				{
					nSDictionary[ResourceDecoder.ReadResourceString(40786)] = modTexture;
				}
				else if (pixelData != null)
				{
					nSDictionary[ResourceDecoder.ReadResourceString(40786)] = WrapBytes(pixelData);
				}
			}
			return nSDictionary;
		}

		public void InitWithPlist(PlistDictionary p)
		{
			uuid = p[ResourceDecoder.ReadResourceString(39930)].ToString();
			Width = MyExtensions.IntValue(p[ResourceDecoder.ReadResourceString(5224)]);
			Height = MyExtensions.IntValue(p[ResourceDecoder.ReadResourceString(5306)]);
			SetIsVisible(MyExtensions.BoolValue(p[ResourceDecoder.ReadResourceString(13894)]));
			isCached = MyExtensions.BoolValue(p[ResourceDecoder.ReadResourceString(13906)]);
			// The `as` cast leaves modTexture null when the entry is absent or is another type.
			// InitializeNodes then keeps the restored uuid, because uuid is already set.
			modTexture = (object)p[ResourceDecoder.ReadResourceString(40786)] as ManagedValue;
			InitializeNodes();
			SetIsDirty(true);
		}

		public RenderNode(PlistDictionary p)
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(40792));
			// uuid is set before InitializeNodes, so no new id is generated for the restored node.
			uuid = p[ResourceDecoder.ReadResourceString(39930)].ToString();
			Width = (int)MyExtensions.FloatValue(p[ResourceDecoder.ReadResourceString(5224)]);
			Height = (int)MyExtensions.FloatValue(p[ResourceDecoder.ReadResourceString(5306)]);
			SetIsVisible(MyExtensions.BoolValue(p[ResourceDecoder.ReadResourceString(13894)]));
			isCached = MyExtensions.BoolValue(p[ResourceDecoder.ReadResourceString(13906)]);
			InitializeNodes();
			// Unlike InitWithPlist, this uses a direct cast, so an entry of another type throws
			// InvalidCastException.
			modTexture = (ManagedValue)(object)p[ResourceDecoder.ReadResourceString(40786)];
			SetIsDirty(true);
		}

		public object AsObject()
		{
			return this;
		}

		public ObjectList CreateEmptyPoints()
		{
			return new ObjectList(Array.Empty<ValueBoxer>());
		}

		internal override void ToXml(System.Text.StringBuilder xml, int level) { }
		internal override void ToBinary(BinaryBuffer outPlist) { }
		internal override void ToASCII(System.Text.StringBuilder ascii, int level) { }
		internal override void ToASCIIGnuStep(System.Text.StringBuilder ascii, int level) { }
		public override bool Equals(ValueBoxer obj)
		{
			return object.ReferenceEquals(this, obj);
		}
	}
}
