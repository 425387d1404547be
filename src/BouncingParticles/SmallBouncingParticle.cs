/*
 * Smaller variant of the bouncing particle that spawns over a narrower range, is half the size and
 * stays visible wherever it is.
 */
namespace BouncingParticles
{
    using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;

	internal class SmallBouncingParticle : Bounce.BouncingParticle
	{
		public SmallBouncingParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
		}

		public override void Reset()
		{
			base.Reset();
			this.Position = new CCPoint((float)(Utilities.PlatformHelper.NextRandom() % ((int)this.emitter.RoomView().Level.GetScaleFactor() + 200)), 1f);
			// Halves the size base.Reset just chose, so it must run after that call.
			base.Bounds = CGRect.Make(0f, 0f, base.Bounds.size.Width * 0.5f, base.Bounds.size.Height * 0.5f);
		}

		public override void Update()
		{
			base.Update();
			// Replaces the visibility test that base.Update just applied.
			this.Visible = true;
		}
	}
}
