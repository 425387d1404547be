/*
 * Sprite particle that moves in a straight line at a velocity chosen on each Reset, with no sway,
 * fading or hiding.
 */
namespace Scroll
{
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using ExtensionMethods;
    using BriroVia;
    using Resources;

	internal class ScrollingParticle : ParticleView
	{
		public ScrollingParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Contents = Assets.TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32598)).GetSprite();
			// Emitters narrower than 1024 units get a faint particle with alpha 0.2.
			if(b.GetContentRect().size.Width < 1024f)
			{
				this.Alpha = 0.2f;
			}
		}

		public override void Reset()
		{
			base.Reset();
			this.Position = new CCPoint((float)(Utilities.PlatformHelper.NextRandom() % ((int)this.emitter.RoomView().Level.GetScaleFactor() + 200)), 1f);
			float num2;
			// A boolean level property widens the size range: true gives num2 0.5 to 2.45, false
			// gives 0.5 to 0.975.
			if(this.Emitter.RoomView().Level.GetProperties()[ResourceDecoder.ReadResourceString(5516)].BoolValue())
			{
				num2 = (float)(Utilities.PlatformHelper.NextRandom() % 40) / 20f;
			}
			else
			{
				num2 = (float)(Utilities.PlatformHelper.NextRandom() % 20) / 40f;
			}
			num2 += 0.5f;
			// Size and speed share num2; num2 1.0 gives a 30-unit square with speeds -10 and 40.
			base.Bounds = new CGRect(0f, 0f, 30f * num2, 30f * num2);
			this.Vector_x = -10f * num2;
			this.Vector_y = 40f * num2;
		}

		public override void Update()
		{
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}
	}
}
