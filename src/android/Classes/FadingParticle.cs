/*
 * Particle thrown opposite to its emitter's owning object. Each update damps its horizontal speed
 * by 5%, adds to its vertical speed and fades it out. Texture and square size are set once in the
 * constructor.
 */
using System;
using CocosSharp;
using Assets;
using BriroVia;
using Resources;
using Utilities;

namespace FadeEffects
{
	class FadingParticle : ParticleView
	{
		public FadingParticle(CCPoint point, ParticleEmitter parent) : base(point, parent)
		{
			this.Contents = TextureSprite.FromTextureName (ResourceDecoder.ReadResourceString(32374)).GetSprite();
			int f = 5 + (PlatformHelper.NextRandom() % 10);
			this.Bounds = CGRect.Make(0, 0, f,f);
		}

		public override void Reset()
		{  while (this.Opacity < 1) {
				this.Opacity = 0;
				break;
			}
			if (emitter != null) {
				// This is half the owner's velocity, reversed, plus a random offset. An owner
				// moving at 8 gives about -4 before the jitter.
				this.Vector_x = -emitter.ParentObjectView.Object.Vector_x / 2.0f + PlatformHelper.NextRandom() % 10 - 5;
				this.Vector_y = -emitter.ParentObjectView.Object.Vector_y / 2.0f + PlatformHelper.NextRandom() % 10 - 5;
			}
			if (emitter != null)
				this.Position = emitter.Point;
			else
				this.Position = start;

			this.Update();
		}

		public override void Update()
		{
			this.vector_x = (float)(0.95 * vector_x);
			vector_y += 0.5f + PlatformHelper.NextRandom() % 4 / 8;
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
			// Alpha falls 0.03 per update, about 34 updates from full opacity. Reset never raises
			// it, so a recycled particle stays faded.
			if (this.Alpha > 0f)
				this.Alpha -= 0.03f;

		}
	}
}
