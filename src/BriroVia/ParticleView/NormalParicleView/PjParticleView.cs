/*
 * Spawns particles from a counter on the parent object, which each Reset lowers by 0.3. Once it
 * would drop below zero, it is clamped to 0 and the emitter is stopped. Each particle starts near
 * the top edge with a vertical speed of 4 to 7, and each Update adds to that speed.
 */
using System;
using BriroVia;
using CocosSharp;
using Resources;
using Utilities;

namespace ValueParticles
{
	internal class ValueBurnParticle : ParticleView
	{
		public ValueBurnParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Bounds = new CGRect(0f, 0f, 11f, 25f);
		}

		public override void Reset()
		{
			float num = this.Emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(18672));
			num -= 0.3f;
			bool flag = num < 0f;
			if (flag)
			{
				num = 0f;
				this.Emitter.Stop();
			}
			this.Emitter.ParentObjectView.Object.NumberValue(ResourceDecoder.ReadResourceString(18672), (double)num);
			// The cap follows the counter, e.g. 7.5 gives 8, but never goes above 20.
			this.Emitter.Max_particles = ((num > 20f) ? 20 : ((int)num + 1));
			this.Vector_x = 0f;
			this.Vector_y = (float)(PlatformHelper.NextRandom() % 4 + 4);
			// X runs from 10 to Width-11, so particles keep clear of the edges; this needs Width
			// above 20.
			this.Position = new CCPoint((float)(PlatformHelper.NextRandom() % (int)(this.Emitter.ParentObjectView.Object.Width - 20f) + 10), (float)(4 + PlatformHelper.NextRandom() % 4));
			this.Update();
		}

		public override void Update()
		{
			this.vector_y += 1f + (float)(PlatformHelper.NextRandom() % 4) / 4f;
			this.Position = new CCPoint(base.Position.X + this.vector_x, base.Position.Y + this.vector_y);
		}
	}
}
