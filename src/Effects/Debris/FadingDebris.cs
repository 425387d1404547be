/*
 * A short-lived debris particle that reuses FadingParticle's texture and fields but replaces its
 * lifecycle. Reset gives it a sideways push and a small size, and each Update drops opacity
 * quickly while the sprite grows and spins.
 */
using CocosSharp;
using Effects.Fading;
using BriroVia;

namespace Effects.Debris
{
	internal class FadingDebris : FadingParticle
	{
		public FadingDebris(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
			Contents = Assets.TextureSprite.FromTextureName(Resources.ResourceDecoder.ReadResourceString(14242)).GetSprite();
		}

		public override void Reset()
		{
			// NextRandom() % 50 / 50f adds 0 to 0.98, so the x speed is between -2 and -2.98; a
			// roll of 25 gives -2.5.
			Vector_x = -2f - Utilities.PlatformHelper.NextRandom() % 50 / 50f;
			Vector_y = -(Utilities.PlatformHelper.NextRandom() % 50 / 50f);
			this.Position = emitter.Point;
			RotationX = 0f;
			CurrentSize = 10f;
			Alpha = 0.5f;
			Update();
		}

		public override void Update()
		{
			// Opacity starts at 0.5 and loses 0.03 per call, so it reaches zero on the 17th
			// Update, counting the one that Reset makes.
			Alpha -= 0.03f;
			if (Alpha <= 0f)
			{
				this.Position = new CCPoint(50000f, 50000f);
				return;
			}
			CurrentSize += 1.5f;
			RotationX += 6f;
			Bounds = new CGRect(0f, 0f, CurrentSize, CurrentSize);
			// The flag is read on every frame, so changing it on the parent object mirrors the
			// horizontal travel mid-flight.
			if (emitter.ParentObjectView.Object.BoolValue(Resources.ResourceDecoder.ReadResourceString(13320)))
			{
				this.Position = new CCPoint(this.Position.X - vector_x, this.Position.Y + vector_y);
			}
			else
			{
				this.Position = new CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y);
			}
		}
	}
}
