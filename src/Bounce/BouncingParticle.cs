/*
 * Sprite particle that Reset re-randomises in start position, size, speed and sway phase; each
 * Update adds a periodic sideways sway to its straight velocity, fades it under two conditions and
 * hides it outside a horizontal band tied to the level's scale factor.
 */
namespace Bounce
{
	using System;
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;
    using Resources;

	internal class BouncingParticle : ParticleView
	{
		#region 字段

		private float lifeSpan;

		private float swayAmplitude;

		private float gustTicks;

		private float windStrength;

		private float swayPhase;
		#endregion

		public BouncingParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Contents = Assets.TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32578)).GetSprite();
		}

		public override void Reset()
		{
			base.Reset();
			// X is random in [0, scale+400), e.g. 0 to 1423 for scale 1024; Y starts at 1.
			this.Position = new CCPoint((float)(Utilities.PlatformHelper.NextRandom() % ((int)this.emitter.RoomView().Level.GetScaleFactor() + 400)), 1f);
			// num lies in 0.5 to 2.08, so the square is 5 to 20.8 units wide and bigger particles
			// move faster on both axes.
			float num = (float)(Utilities.PlatformHelper.NextRandom() % 20) / 12f;
			num += 0.5f;
			this.Alpha = 1f;
			base.Bounds = CGRect.Make(0f, 0f, 10f * num, 10f * num);
			this.vector_x = -num / 2f;
			this.vector_y = 4f * num;
			this.RotationX = Utilities.PlatformHelper.NextRandom() % 350;
			this.lifeSpan = 100f;
			this.swayAmplitude = (float)(Utilities.PlatformHelper.NextRandom() % 3 + 1);
			this.swayPhase = (float)(Utilities.PlatformHelper.NextRandom() % 350) / 180f;
			this.windStrength = 0f;
		}

		public override void Update()
		{
			// In fullscreen mode alpha drops 5% per update, sideways drift is multiplied by 5 and
			// vertical speed by 2.
			bool valueint = App.Options.DeviceReport.GetIsFullscreen();
			if(valueint)
			{
				this.Alpha *= 0.95f;
			}
			float num4 = this.vector_y;
			// Only slow particles (num under 1, so vector_y under 4) fade past Y 500, by 9% per
			// update.
			if(this.Position.Y > 500f && num4 < 4f)
			{
				this.Alpha *= 0.91f;
			}
			// Folds swayPhase into a periodic value from -1 to 1; phase 0 becomes -0.25 after the
			// fold, then -0.25*16*(0.25-0.5) = 1.
			float wave = this.swayPhase;
			wave *= 0.15915494f;
			wave -= (float)(0.25 + Math.Floor(wave + 0.25));
			wave *= 16f * (Math.Abs(wave) - 0.5f);
			if(this.gustTicks > 0f)
			{
				this.gustTicks -= 1f;
				if(this.gustTicks > 30f)
				{
					if(this.windStrength < 2f)
					{
						this.windStrength += 0.1f;
					}
				}
				else if(this.windStrength > 0f)
				{
					this.windStrength -= 0.05f;
				}
				this.Position = new CCPoint(this.Position.X + this.vector_y * (this.windStrength / 2.5f), this.Position.Y);
			}
			float sway = wave * this.swayAmplitude;
			this.swayPhase += 0.1f;
			int speedFactor = valueint ? 5 : 1;
			this.Position = new CCPoint(this.Position.X + sway + this.vector_x * speedFactor, this.Position.Y + this.vector_y * (valueint ? 2 : 1));
			// Visible only while X lies between 100 and scale+100.
			this.Visible = (this.Position.X > 100f && this.PositionX - 100f < this.emitter.RoomView().Level.GetScaleFactor());
		}
	}
}
