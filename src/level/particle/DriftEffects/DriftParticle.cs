/*
 * Moves a particle that starts at a random horizontal offset from its start point and, each frame,
 * climbs by a small random amount while its horizontal speed wanders randomly without damping.
 */
using Assets;
using CocosSharp;
using BriroVia;
using Resources;
using Utilities;

namespace DriftEffects
{
    class DriftParticle : BriroVia.ParticleView
    {
        public DriftParticle(CocosSharp.CCPoint a, BriroVia.ParticleEmitter b) : base(a, b)
        {
            var c = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32760));

            float d = 1.0f;
            // A factor of 1 keeps the texture's own size.
            Bounds = new CGRect(0, 0, c.GetContentSize().Width * d, c.GetContentSize().Height * d);

            Contents = c.GetSprite();
        }

        public override void Reset()
        {
            Alpha = 1f;
            vector_x = PlatformHelper.NextRandom() % 8 / 8.0f - 0.5f;
            Vector_y = PlatformHelper.NextRandom() % 8 / 16.0f - 1;
            // Horizontal offset is a multiple of 16, 0 to 112 for nonnegative draws.
            this.Position = new CCPoint(
                start.X + (PlatformHelper.NextRandom()) % 8 * 16,
                start.Y);
            Update();
        }

        public override void Update()
        {
            // Vertical speed is replaced each frame with 0 to 0.9.
            vector_y = (PlatformHelper.NextRandom() % 10) / 10f;
            // Horizontal speed takes a random step of -1 to +0.9 that adds up over frames, so
            // drift grows.
            vector_x += (PlatformHelper.NextRandom() % 20) / 10f - 1f;

            this.Position = new CocosSharp.CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y);
        }
    }
}
