/*
 * Textured drop whose look depends on the device report: it is 32 by 32 when the report is not
 * positive, otherwise 60% opaque and sized in Reset.
 */
namespace EmitterDrop
{
    using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;
    using Resources;

	internal class EmitterDropParticle : Drop.DroppingParticle
	{
		public EmitterDropParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Contents = Assets.TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32618)).GetSprite();
			this.start = a;
			this.Emitter = b;
			if (App.Options.DeviceReport.ReturnOne() <= 0)
			{
				this.Bounds = new CGRect(0f, 0f, 32f, 32f);
			}
			else
			{
				this.Alpha = 0.6f;
			}
			// Reset runs last, after start is set, because it reads start to place the drop.
			this.Reset();
		}
	}
}
