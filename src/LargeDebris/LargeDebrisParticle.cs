/*
 * Debris with its own texture and a 25 by 25 size; it moves the same way as the base debris.
 */
namespace LargeDebris
{
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;
    using Resources;

	internal class LargeDebrisParticle : Debris.DebrisParticle
	{
		public LargeDebrisParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Contents = Assets.TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32488)).GetSprite();
		}

		public override void Reset()
		{
			base.Reset();
			// Set after base.Reset so it replaces the base's 8 by 8 bounds.
			this.Bounds = new CGRect(0f, 0f, 25f, 25f);
		}
	}
}
