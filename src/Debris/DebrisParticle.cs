/*
 * An 8 by 8 debris sprite that starts with a random sideways speed and a negative vertical speed,
 * then gains a fixed vertical step every frame.
 */
namespace Debris
{
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;
    using Resources;

	internal class DebrisParticle : ParticleView
	{
		public DebrisParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Contents = Assets.TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32442)).GetSprite();
		}

		public override void Reset()
		{
			base.Reset();
			base.Bounds = new CGRect(0f, 0f, 8f, 8f);
			// Horizontal speed lies in (-3, 3]: remainder 0 gives 3, remainder 1199 gives -2.995.
			this.Vector_x = 3f - (float)(Utilities.PlatformHelper.NextRandom() % 1200) / 200f;
			this.Vector_y = -13f - (float)(Utilities.PlatformHelper.NextRandom() % 80) / 45f;
		}

		public override void Update()
		{
			// The integer division of 0–3 by 8 is always 0, so the added step is exactly 0.7.
			this.vector_y += 0.7f + (float)(Utilities.PlatformHelper.NextRandom() % 4 / 8);
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}
	}
}
