/*
 * A smoke variant of FadingParticle with its own texture. It spawns at the emitter's current
 * point, moves with a large negative y speed, grows 2 units per frame and peaks near 0.4 opacity.
 */
using CocosSharp;
using Effects.Fading;
using BriroVia;

namespace Effects.Smoke
{
	internal class SmokePuff : FadingParticle
	{
		public SmokePuff(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
			Contents = Assets.TextureSprite.FromTextureName(Resources.ResourceDecoder.ReadResourceString(32672)).GetSprite();
		}

		public override void Reset()
		{
			Vector_x = Utilities.PlatformHelper.NextRandom() % 40 / 100f;
			Vector_y = -3f + Utilities.PlatformHelper.NextRandom() % 50 / 100f;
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
				if (Alpha < 0.4)
				{
					Alpha += 0.05f;
				}
			}
			else
			{
				Alpha -= 0.005f;
				// Once opacity drops under 0.1 this adds back 0.0045, so the net loss becomes
				// 0.0005 per frame and the last 0.1 takes about 200 frames. The size reaches 90
				// after 20 frames.
				if (Alpha < 0.1)
				{
					Alpha += 0.0045f;
				}
				if (Alpha <= 0f)
				{
					this.Position = new CCPoint(50000f, 50000f);
					return;
				}
			}
			CurrentSize += 2f;
			RotationX += 2f;
			Bounds = new CGRect(0f, 0f, CurrentSize, CurrentSize);
			RotationX = FrameCount;
			this.Position = new CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y);
		}
	}
}
