/*
 * Small 8 by 8 sprite that starts off to one side of its spawn point, drifts slowly sideways, and
 * gains 0.3 of vertical speed per frame.
 */
namespace Drift
{
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;
    using Resources;

	internal class DriftingParticle : ParticleView
	{
		public DriftingParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Contents = Assets.TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32402)).GetSprite();
		}

		public override void Reset()
		{
			base.Reset();
			base.Bounds = new CGRect(0f, 0f, 8f, 8f);
			// Base horizontal speed is (3 minus 0 to 2.9975) divided by 3, so it lies between
			// about 0.0008 and 1.
			this.Vector_x = (3f - (float)(Utilities.PlatformHelper.NextRandom() % 1200) / 400f) / 3f;
			// Remainders 0–4 shift it right by 17 and keep the speed positive. Remainders 5–9
			// negate the speed and shift it left by 22. Either way it moves away from the side it
			// starts on.
			if(Utilities.PlatformHelper.NextRandom() % 10 <= 4)
			{
				this.Position = new CCPoint(this.Position.X + 17f, this.Position.Y);
			}
			else
			{
				this.Vector_x = -this.Vector_x;
				this.Position = new CCPoint(this.Position.X - 22f, this.Position.Y);
			}
			// Vertical speed lies from -1 down to about -1.93.
			this.Vector_y = -1f - (float)(Utilities.PlatformHelper.NextRandom() % 80) / 85f;
		}

		public override void Update()
		{
			this.vector_y += 0.3f + (float)(Utilities.PlatformHelper.NextRandom() % 4 / 8);
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}
	}
}
