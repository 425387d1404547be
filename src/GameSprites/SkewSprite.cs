/*
 * Tilts a sprite into a fake 3D slant by moving the corners of its first texture quad after the
 * base sprite has laid them out. SkewX and SkewY are angles in degrees, and setting either one
 * flags the quad for a rebuild. The rebuild callback pulls one edge toward the opposite edge by
 * the cosine of the angle and moves it along Z by the sine. Offset picks which edge stays fixed.
 * Depth is scaled down by a factor taken from the screen's aspect ratio, which is read once and
 * shared by every instance.
 */
using System;
using CocosSharp;
using App.Options;

namespace GameSprites {
	internal class SkewSprite : CocosSharp.CCSprite
	{
		private float skewX;
		private float skewY;
		/// <summary>
		/// Screen width divided by height, shared by all instances; zero means it has not been read
		/// yet.
		/// </summary>
		private static float aspectRatio;
		private CCPoint offset;

		public new float RotationX {
			get {
				return base.RotationX;
			}
			set {
				base.Rotation = value;
			}
		}

		public float SkewX {
			get {
				return this.skewX;
			}
			set {
				this.skewX = value;
				this.texQuadDirty = true;
				this.MarkQuadsDirty();
			}
		}

		public float SkewY {
			get {
				return this.skewY;
			}
			set {
				this.skewY = value;
				this.texQuadDirty = true;
				this.MarkQuadsDirty();
			}
		}

		public CCPoint Offset {
			get {
				return this.offset;
			}
			set {
				this.offset = value;
				this.MarkQuadsDirty();
			}
		}

		static SkewSprite() {
			// This is a static on CCSprite, so it affects every sprite, not only this type, once
			// this class is first used.
			CCSprite.DefaultTexelToContentSizeRatios = CCSize.One;
		}

		public SkewSprite() {
		}

		public SkewSprite( CCTexture2D texture = null, CCRect? rectInPixels = null, bool rotated = false ) : base( texture, rectInPixels, rotated ) {
		}

		public SkewSprite( CCSpriteFrame spriteFrame ) : base( spriteFrame ) {
		}

		public SkewSprite( CCSize size, CCSpriteFrame spriteFrame ) : base( size, spriteFrame ) {
		}

		public SkewSprite( string filename, CCRect? rect = null ) : base( filename, rect ) {
		}

		protected void MarkQuadsDirty() {
		}

		protected override void UpdateSpriteTextureQuadsCallback( ref CCV3F_C4B_T2F_Quad[] texQuads ) {
			// The base call builds the flat quad first; the steps below overwrite only X, Y or Z
			// on two corners and leave colors and texture coordinates alone.
			base.UpdateSpriteTextureQuadsCallback( ref texQuads );
			if( aspectRatio == 0f ) {
				CCSize screenSize = DeviceReport.GetScreenSize();
				aspectRatio = screenSize.Width / screenSize.Height;
			}
			// A 16:9 screen gives 1.78² / 2 ≈ 1.58, squared ≈ 2.50, which is clamped to 1.9; a 4:3
			// screen gives 0.89² ≈ 0.79, which deepens the tilt.
			double depthDivisor = aspectRatio * aspectRatio / 2f;
			depthDivisor *= depthDivisor;
			if( depthDivisor > 1.9 ) {
				depthDivisor = 1.9;
			}
			if( this.SkewX != 0f ) {
				// With SkewX at 60 and a width of 100, the moved edge lands at X 50 and Z 86.6
				// before the divisor is applied.
				double width = Math.Cos( this.SkewX / 180d * Math.PI ) * ( ( CCNode )this ).ContentSize.Width;
				double depth = Math.Sin( this.SkewX / 180d * Math.PI ) * ( ( CCNode )this ).ContentSize.Width;
				depth /= depthDivisor;
				// A nonzero Offset.X keeps the right edge fixed and pulls the left edge in with
				// negated depth; otherwise the left edge is the pivot.
				if( this.Offset.X != 0f ) {
					CCVertex3F vertices = texQuads[ 0 ].BottomLeft.Vertices;
					vertices.X = ( float )( ( ( CCNode )this ).ContentSize.Width - width );
					vertices.Z = ( float )( -depth );
					texQuads[ 0 ].BottomLeft.Vertices = vertices;
					vertices = texQuads[ 0 ].TopLeft.Vertices;
					vertices.X = ( float )( ( ( CCNode )this ).ContentSize.Width - width );
					vertices.Z = ( float )( -depth );
					texQuads[ 0 ].TopLeft.Vertices = vertices;
				} else {
					CCVertex3F vertices = texQuads[ 0 ].BottomRight.Vertices;
					vertices.X = ( float )width;
					vertices.Z = ( float )depth;
					texQuads[ 0 ].BottomRight.Vertices = vertices;
					vertices = texQuads[ 0 ].TopRight.Vertices;
					vertices.X = ( float )width;
					vertices.Z = ( float )depth;
					texQuads[ 0 ].TopRight.Vertices = vertices;
				}
			}
			// This runs after the SkewX changes, so a corner moved by both takes its Z from SkewY.
			if( this.SkewY == 0f ) {
				return;
			}
			double height = Math.Cos( this.SkewY / 180d * Math.PI ) * ( ( CCNode )this ).ContentSize.Height;
			double depthY = Math.Sin( this.SkewY / 180d * Math.PI ) * ( ( CCNode )this ).ContentSize.Height;
			depthY /= depthDivisor;
			// A nonzero Offset.Y pivots on the top edge and raises the bottom edge with positive
			// Z; the other branch uses negative Z.
			if( this.Offset.Y != 0f ) {
				CCVertex3F vertices = texQuads[ 0 ].BottomRight.Vertices;
				vertices.Y = ( float )( ( ( CCNode )this ).ContentSize.Height - height );
				vertices.Z = ( float )depthY;
				texQuads[ 0 ].BottomRight.Vertices = vertices;
				vertices = texQuads[ 0 ].BottomLeft.Vertices;
				vertices.Y = ( float )( ( ( CCNode )this ).ContentSize.Height - height );
				vertices.Z = ( float )depthY;
				texQuads[ 0 ].BottomLeft.Vertices = vertices;
			} else {
				CCVertex3F vertices = texQuads[ 0 ].TopRight.Vertices;
				vertices.Y = ( float )height;
				vertices.Z = ( float )( -depthY );
				texQuads[ 0 ].TopRight.Vertices = vertices;
				vertices = texQuads[ 0 ].TopLeft.Vertices;
				vertices.Y = ( float )height;
				vertices.Z = ( float )( -depthY );
				texQuads[ 0 ].TopLeft.Vertices = vertices;
			}
		}
	}

}
