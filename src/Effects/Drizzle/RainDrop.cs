/*
 * Two emitter particles that never fade. RainDrop launches with a positive x speed and a negative
 * y speed that per-frame increments reverse. GrowingBar builds its sprite name from the parent
 * object's data and then drifts along y with growing speed. Both set velocity and position in
 * Reset and call Update once, so the first frame already moves.
 */
using CocosSharp;
using BriroVia;

namespace Effects.Drizzle
{
	internal class RainDrop : ParticleView
	{
		public RainDrop(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
		}

		public override void Reset()
		{
			Vector_x = 6f - Utilities.PlatformHelper.NextRandom() % 4 / 4f;
			Vector_y = -(Utilities.PlatformHelper.NextRandom() % 4) / 4 - 11;
			Position = new CCPoint(start.X, start.Y);
			Update();
		}

		public override void Update()
		{
			Bounds = new CGRect(0f, 0f, 16f, 16f);
			// Each frame adds 1 to 1.75 to the y speed, so a drop starting near -11 reverses its y
			// direction after roughly seven to eleven frames.
			vector_y += 1f + Utilities.PlatformHelper.NextRandom() % 4 / 4f;
			// The 3% decay per frame shrinks a 6 unit x speed to about 4.4 after ten frames.
			vector_x *= 0.97f;
			Position = new CCPoint(Position.X + vector_x, Position.Y + vector_y);
		}
	}
}

namespace Effects.Bars
{
	internal class GrowingBar : ParticleView
	{
		public GrowingBar(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
			// The texture name joins three parts in order, and the middle part is read as a string
			// value from the parent object, so each parent can select its own sprite.
			Contents = Assets.TextureSprite.FromTextureName(Resources.ResourceDecoder.ReadResourceString(32652)
			        + b.ParentObjectView.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(16990))
			        + Resources.ResourceDecoder.ReadResourceString(11858)).GetSprite();
		}

		public override void Reset()
		{
			Vector_x = 0f;
			Vector_y = 0f;
			Position = new CCPoint(start.X + Utilities.PlatformHelper.NextRandom() % 5, start.Y);
			if (App.Options.DeviceReport.ReturnOne() > 0)
			{
				Bounds = new CGRect(0f, 0f, 14f, vector_y + 14f);
			}
			Update();
		}

		public override void Update()
		{
			// The y speed gains 0 to 0.75 each frame, plus 1 more once the bar's y position is
			// above 10.
			vector_y += (Position.Y > 10f ? 1 : 0) + Utilities.PlatformHelper.NextRandom() % 4 / 4f;
			Position = new CCPoint(Position.X + vector_x, Position.Y + vector_y);
		}
	}
}
