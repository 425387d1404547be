/*
 * Drop that spawns at a random offset from its start point and moves at least 1 faster each frame.
 * It asks its emitter to refresh after every move.
 */
namespace Drop
{
	using System.Runtime.CompilerServices;
    using CocosSharp;
    using BriroVia;

	internal class DroppingParticle : ParticleView
	{
		public DroppingParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
		}

		public override void Reset()
		{
			this.Vector_x = 0f;
			this.Vector_y = (float)(Utilities.PlatformHelper.NextRandom() % 4 + 1);
			// The X offset is 0–9 from start, while Y starts exactly at start.
			this.Position = new CCPoint(this.start.X + (float)(Utilities.PlatformHelper.NextRandom() % 10), this.start.Y);
			if(App.Options.DeviceReport.ReturnOne() > 0)
			{
				// Height grows with the starting speed; e.g. speed 3 gives 14 by 17.
				base.Bounds = new CGRect(0f, 0f, 14f, this.vector_y + 14f);
			}
			// Runs one step at once, so the first drawn position has already moved.
			this.Update();
		}

		public override void Update()
		{
			// By precedence this is 1 + (0–3)/4. That integer division is 0, so the step is 1.
			this.vector_y += (float)(1 + Utilities.PlatformHelper.NextRandom() % 4 / 4);
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
			this.emitter.MarkNeedsRefresh();
		}
	}
}
