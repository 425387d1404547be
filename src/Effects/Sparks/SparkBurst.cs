/*
 * A spark variant of FadingParticle. Reset throws it from the emitter's point with an x speed of
 * -2 to 1.98 and a y speed of -5 to -4.51. Update adds 0.3 to the y speed each frame, so its y
 * motion reverses after about 16 frames.
 */
using CocosSharp;
using BriroVia;

namespace Effects.Sparks
{
	internal class SparkBurst : Effects.Fading.FadingParticle
	{
		private SparkBurst(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
		}

		public override void Reset()
		{
			Vector_x = -2f + Utilities.PlatformHelper.NextRandom() % 200 / 50f;
			Vector_y = -5f + Utilities.PlatformHelper.NextRandom() % 50 / 100f;
			Bounds = new CGRect(0f, 0f, 66f, 66f);
			Position = emitter.Point;
			RotationX = 0f;
			CurrentSize = 50f;
			Alpha = 0f;
			Update();
		}

		public override void Update()
		{
			if (CurrentSize < 90f)
			{
				// Two steps of 0.05 cap opacity near 0.1. The size then hits 90 after 20 frames,
				// and a fade of 0.001 per frame parks the spark about 100 frames later.
				if (Alpha < 0.1f)
				{
					Alpha += 0.05f;
				}
			}
			else
			{
				Alpha -= 0.001f;
				if (Alpha <= 0f)
				{
					this.Position = new CCPoint(50000f, 50000f);
					return;
				}
			}
			CurrentSize += 2f;
			RotationX += 2f;
			Vector_y += 0.3f;
			Bounds = new CGRect(0f, 0f, CurrentSize, CurrentSize);
			RotationX = FrameCount;
			this.Position = new CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y);
		}
	}
}
