/*
 * Particle with its own texture that keeps a fixed 5 by 5 square. Its Update damps horizontal
 * speed by 10% and adds to vertical speed but, unlike the base, never resizes.
 */
using CocosSharp;
using Assets;
using BriroVia;
using Resources;
using Utilities;

namespace GravityEffects
{
	class GravityParticle : ParticleView
	{
		public GravityParticle(CCPoint point, ParticleEmitter parent) : base(point, parent)
		{
			this.Contents = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString(32344)).GetSprite();
		}

		public override void Update()
		{
			vector_x =(float) (0.9 * vector_x);
			vector_y += 0.5f + PlatformHelper.NextRandom() % 4 / 8;
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}

		public override void Reset()
		{
			base.Reset();

			// The base Reset has already run Update once with the unreversed speed.
			this.Vector_x = -Vector_x / 1.8f;
			this.Vector_y = 0.0f;
			this.Bounds = new CGRect(0.0f, 0.0f, 5f, 5f);

		}
	}
}
