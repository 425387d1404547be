/*
 * Base fading particle, which the debris, smoke and spark effects extend. Reset places it at
 * start, transparent, at size 50 with a slight drift, and each Update grows, rotates and moves it.
 * Opacity rises while the size is under 90 and falls after that, and the particle is parked at a
 * distant point once it is invisible.
 */
using CocosSharp;
using BriroVia;

namespace Effects.Fading
{
	internal class FadingParticle : ParticleView
	{
		/// <summary>
		/// Counts Updates and is used directly as the rotation angle.
		/// </summary>
		protected float FrameCount;

		protected float CurrentSize;

		public FadingParticle(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
			Contents = Assets.TextureSprite.FromTextureName(Resources.ResourceDecoder.ReadResourceString(14242)).GetSprite();
		}

		public override void Reset()
		{
			Vector_x = 0.1f + Utilities.PlatformHelper.NextRandom() % 40 / 100f;
			Vector_y = -0.07f + Utilities.PlatformHelper.NextRandom() % 50 / 1000f;
			Bounds = new CGRect(0f, 0f, 66f, 66f);
			this.Position = start;
			RotationX = 0f;
			CurrentSize = 50f;
			Alpha = 0f;
			Update();
		}

		public override void Update()
		{
			if (CurrentSize < 90f)
			{
				// Rising by 0.025 per frame, opacity reaches full in about 40 frames, long before
				// the size reaches 90 after about 400 frames.
				if (Alpha < 1.0)
				{
					Alpha += 0.025f;
				}
			}
			else
			{
				Alpha -= 0.003f;
				if (Alpha <= 0f)
				{
					// The early return stops size, rotation and movement once the particle is
					// parked.
					this.Position = new CCPoint(50000f, 50000f);
					return;
				}
			}
			CurrentSize += 0.1f;
			FrameCount += 1f;
			Bounds = new CGRect(0f, 0f, CurrentSize, CurrentSize);
			RotationX = FrameCount;
			this.Position = new CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y);
		}
	}
}
