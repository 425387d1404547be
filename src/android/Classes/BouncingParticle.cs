/*
 * After the base reset, reverses horizontal speed, divides it by 1.8 and zeroes vertical speed.
 */
using CocosSharp;
using BriroVia;
using Resources;

namespace BounceEffects
{
	class BouncingParticle : ParticleView
	{
		public BouncingParticle(CCPoint point, ParticleEmitter parent) : base(point, parent)
		{
		}

		public override void Reset()
		{
			base.Reset();

			Vector_x = -Vector_x / 1.8f;
			Vector_y = 0.0f;

		}
	}
}
