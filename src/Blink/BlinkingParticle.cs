/*
 * Particle that shows a fixed 267 by 258 sprite without moving and flickers on and off by
 * wall-clock time, not by frame count.
 */
namespace Blink
{
	using System;
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;
    using Resources;

	internal class BlinkingParticle : ParticleView
	{
		public BlinkingParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Contents = Assets.TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32536)).GetSprite();
		}

		public override void Reset()
		{
			base.Reset();
			this.Bounds = new CGRect(0f, 0f, 267f, 258f);
			this.Vector_x = 0f;
			this.Vector_y = 0f;
		}

		public override void Update()
		{
			DateTime now = DateTime.UtcNow;
			// Maps the current millisecond (0–999) to a slot from 0 to 19; e.g. 537 ms gives 10,
			// 560 ms gives 11.
			int num = (int)((float)now.Millisecond / 1000f * 20f);
			// Visible only in the even slots of the second half-second: 10, 12, 14, 16 and 18.
			this.Visible = (num % 20 >= 10 && num % 2 <= 0);
		}
	}
}
