/*
 * Spark with a negative starting speed on both axes. Its horizontal speed decays by 1% per frame,
 * and its size follows that speed.
 */
namespace Sparks
{
	using System;
	using System.Runtime.CompilerServices;
	using CocosSharp;
	using BriroVia;

	internal class FallingSpark : ParticleView
	{
		public FallingSpark(CCPoint a, ParticleEmitter b) : base(a, b)
		{
		}

		public override void Reset()
		{
			base.Reset();
			// Horizontal start speed runs from -13 down to about -27.995.
			this.Vector_x = -13f - (float)(Utilities.PlatformHelper.NextRandom() % 3000) / 200f;
			this.Vector_y = -15f - (float)(Utilities.PlatformHelper.NextRandom() % 80) / 15f;
		}

		public override void Update()
		{
			this.vector_x = 0.99f * this.vector_x;
			this.vector_y += (float)(1 + Utilities.PlatformHelper.NextRandom() % 4 / 8);
			// The square's side is twice the horizontal speed, e.g. -20 gives 40 by 40, so the
			// spark shrinks as the speed decays.
			base.Bounds = new CGRect(0f, 0f, Math.Abs(this.vector_x * 2f), Math.Abs(this.vector_x * 2f));
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}
	}
}
