/*
 * Runs a drop that starts in one of eight columns, 16 px apart, to the right of the emitter's
 * start. Its vertical speed is negative and keeps growing. Each Update also draws a new sideways
 * speed, and the drop's size grows as its speed grows.
 */
using BriroVia;
using CocosSharp;
using Assets;
using Resources;
using Utilities;

namespace DropParticles
{
	internal class ShrinkingDropParticle : ParticleView
	{
		public ShrinkingDropParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			this.Contents = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32324)).GetSprite();
		}

		public override void Reset()
		{
			this.Vector_x = 0f;
			this.Vector_y = -0.3f - (float)(PlatformHelper.NextRandom() % 4) / 10f;
			// The columns sit at start.X plus 18, 34 and so on up to 130.
			this.Position = new CCPoint(this.start.X + (float)(PlatformHelper.NextRandom() % 8 * 16) + 18f, this.start.Y);
			this.Update();
		}

		public override void Update()
		{
			this.vector_y -= 0.02f;
			this.Vector_x = (float)(PlatformHelper.NextRandom() % 8) / 4f - 1f;
			// The vertical speed starts at -0.3 to -0.6 and drops by 0.02 per call, so the size 1
			// - 2·vy grows; e.g. -0.5 gives a size of 2.
			this.Bounds = new CGRect(0f, 0f, 1f - this.vector_y * 2f, 1f - this.vector_y * 2f);
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}
	}
}
