/*
 * Same flicker as the base blink but in the first half-second: even slots 0 to 10, so slot 10 is
 * shared with the base.
 */
namespace InvertedBlink
{
	using System;
    using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;

	internal class InvertedBlinkParticle : Blink.BlinkingParticle
	{
		public InvertedBlinkParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
		}

		public override void Update()
		{
			DateTime now = DateTime.UtcNow;
			int num = (int)((float)now.Millisecond / 1000f * 20f);
			this.Visible = (num % 20 <= 10 && num % 2 <= 0);
		}
	}
}
