/*
 * A thin streak that uses the same parent-derived texture name as GrowingBar. Reset sets a y speed
 * of 4 and sizes it 6 wide and vector_y plus 8 tall, and each Update adds 0.5 to the y speed
 * before moving it.
 */
using CocosSharp;
using BriroVia;

namespace Effects.Streaks
{
	internal class FallingStreak : ParticleView
	{
		public FallingStreak(CCPoint a, ParticleEmitter b)
			: base(a, b)
		{
			Contents = Assets.TextureSprite.FromTextureName(Resources.ResourceDecoder.ReadResourceString(32652)
			        + b.ParentObjectView.Object.StringValue(Resources.ResourceDecoder.ReadResourceString(16990))
			        + Resources.ResourceDecoder.ReadResourceString(11858)).GetSprite();
		}

		public override void Reset()
		{
			Vector_x = 0f;
			Vector_y = 4f;
			this.Position = new CCPoint(start.X + Utilities.PlatformHelper.NextRandom() % 5, start.Y);
			// The height is fixed here at reset time, and Update never changes Bounds, so the
			// streak does not stretch as it speeds up.
			Bounds = new CGRect(0f, 0f, 6f, vector_y + 8f);
			Update();
		}

		public override void Update()
		{
			vector_y += 0.5f;
			Position = new CCPoint(Position.X + vector_x, Position.Y + vector_y);
		}
	}
}
