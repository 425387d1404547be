/*
 * Shows a half-transparent sprite whose texture name is built around a string value of the parent
 * object. Each Reset puts it back at the emitter's start with a sideways speed of 2. Each Update
 * slows that sideways speed by 1% and adds to the vertical speed.
 */
using System;
using BriroVia;
using CocosSharp;
using Assets;
using Resources;
using Utilities;

namespace TextParticles
{
	internal class TextFallParticle : ParticleView
	{
		public TextFallParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			this.Contents = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32706) + b.ParentObjectView.Object.StringValue(ResourceDecoder.ReadResourceString(17166)) + ResourceDecoder.ReadResourceString(11858)).GetSprite();
			this.Alpha = 0.5f;
		}

		public override void Reset()
		{
			this.Vector_x = 2f;
			this.Vector_y = 0f;
			this.Position = new CCPoint(this.start.X, this.start.Y);
			this.Bounds = new CGRect(0f, 0f, 7f, this.vector_y + 7f);
			this.Update();
		}

		public override void Update()
		{
			this.vector_x *= 0.99f;
			// At y 10 or below, only the random 0 to 0.75 is added, so the speed builds slowly
			// near the start.
			this.vector_y += (this.Position.Y > 10f ? 1 : 0) + (float)(PlatformHelper.NextRandom() % 4) / 4f;
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}
	}
}
