/*
 * Variant of BounceEffects.BouncingParticle that negates the horizontal speed after every base
 * reset.
 */
namespace Mirror
{
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;

	internal class MirroredParticle : BounceEffects.BouncingParticle
	{
		public MirroredParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
		}

		public override void Reset()
		{
			base.Reset();
			this.Vector_x = -this.Vector_x;
		}
	}
}
