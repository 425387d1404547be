/*
 * Drops a narrow untextured streak from near its start point, moving it each frame by its velocity
 * plus a small random upward jitter.
 */
using CocosSharp;
using BriroVia;
using Utilities;

namespace StreakEffects
{
    class StreakParticle : BriroVia.ParticleView
    {
        public StreakParticle(CocosSharp.CCPoint a, BriroVia.ParticleEmitter b) : base(a, b)
        {
            Alpha = 1f;

            // Random height of 6 to 15 for nonnegative draws, with a fixed width of 6.
            float c = 6 + (PlatformHelper.NextRandom() % 10);
            Bounds = new CGRect(0, 0, 6, c);
        }

        public override void Reset()
        {
            Vector_x = 0;
            Vector_y = -30;
            // Start lies between 11 left and 10 right of the start point.
            this.Position = new CocosSharp.CCPoint(
                start.X + (PlatformHelper.NextRandom() % 22) - 11,
                start.Y);
            Update();
        }

        public override void Update()
        {
            // Adds a jitter of 0 to 2 to each vertical step.
            this.Position = new CocosSharp.CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y + (PlatformHelper.NextRandom() % 3));
        }
    }
}
