/*
 * Drops a textured streak from near its start point, moving it each frame by its velocity plus a
 * small random upward jitter.
 */
using Assets;
using CocosSharp;
using BriroVia;
using Resources;
using Utilities;

namespace ParticleTypes
{
    class RaindropParticle : BriroVia.ParticleView
    {
        public RaindropParticle(CocosSharp.CCPoint a, BriroVia.ParticleEmitter b) : base(a, b)
        {
            Contents = TextureSprite.FromTextureName(
                ResourceDecoder.ReadResourceString(32802)).GetSprite();

            Alpha = 1f;

            // Random height of 16 to 25 for nonnegative draws, with a fixed width of 11.
            float c = 16 + (PlatformHelper.NextRandom() % 10);
            Bounds = new CGRect(0, 0, 11, c);
        }

        public override void Reset()
        {
            Vector_x = 0;
            Vector_y = -30;
            // Spreads the start horizontally from 25 left to 24 right of the start point.
            this.Position = new CocosSharp.CCPoint(
                start.X + (PlatformHelper.NextRandom() % 50) - 25,
                start.Y);
            Update();
        }

        public override void Update()
        {
            // The 0 to 3 jitter slightly slows each fall step by a random amount.
            this.Position = new CocosSharp.CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y + (PlatformHelper.NextRandom() % 4));
        }
    }
}
