/*
 * A translucent glow that follows the same fade-in, fade-out curve as ExpandingRing: it starts at
 * size 180 and peaks near 0.225 opacity. Unlike ExpandingRing, it drifts with random negative x
 * and y speeds and spawns within 49 units right of start.
 */
using CocosSharp;
using BriroVia;

namespace Effects.Orbs
{
	internal class GlowOrb : ParticleView
	{
		protected float Age;

		protected float CurrentSize;

		public GlowOrb(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
			Contents = Assets.TextureSprite.FromTextureName(Resources.ResourceDecoder.ReadResourceString(14242)).GetSprite();
		}

		public override void Reset()
		{
			Vector_y = -1f - Utilities.PlatformHelper.NextRandom() % 50 / 50f;
			// NextRandom() % 50 / 50f gives 0 to 0.98, so the x speed is 0 to -0.98 and the y
			// speed is -1 to -1.98.
			Vector_x = -(Utilities.PlatformHelper.NextRandom() % 50 / 50f);
			this.Position = new CCPoint(start.X + Utilities.PlatformHelper.NextRandom() % 50, start.Y);
			RotationX = 0f;
			CurrentSize = 180f;
			Alpha = 0f;
			Update();
		}

		public override void Update()
		{
			if (CurrentSize < 220f)
			{
				if (Alpha < 0.225)
				{
					Alpha += 0.01f;
				}
			}
			else
			{
				Alpha -= 0.003f;
				if (Alpha <= 0f)
				{
					// Fading from about 0.225 at 0.003 per frame parks the orb roughly 75 frames
					// after its size passes 220.
					this.Position = new CCPoint(50000f, 50000f);
					return;
				}
			}
			CurrentSize += 0.1f;
			RotationX += 2f;
			Bounds = new CGRect(0f, 0f, CurrentSize, CurrentSize);
			this.Position = new CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y);
		}
	}
}
