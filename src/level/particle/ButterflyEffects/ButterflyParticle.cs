/*
 * Animates a sprite that wanders inside the emitter's content rectangle, switching between an
 * active phase and an idle drift based on values read from the emitter's parent object. The
 * constructor picks a texture, a random size and a life span; Reset picks a random start and
 * velocity and runs Update once. Each Update decides whether the particle is active, advances or
 * winds down PhaseCounter and IdleFrames, damps and rerolls the velocity, mirrors and tilts the
 * sprite, bounces off the rectangle's edges and finally moves.
 */
using Assets;
using CocosSharp;
using BriroVia;
using Resources;
using System;
using Utilities;

namespace ButterflyEffects
{
    class ButterflyParticle : BriroVia.ParticleView
    {
        /// <summary>
        /// Number of active frames PhaseCounter may reach before the active phase ends; set once
        /// per instance.
        /// </summary>
        protected int LifeSpan;
        protected int PhaseCounter;
        /// <summary>
        /// Frames left during which the timestamp check is skipped, which forces the idle
        /// behaviour.
        /// </summary>
        protected int IdleFrames;

        public ButterflyParticle(CocosSharp.CCPoint a, BriroVia.ParticleEmitter b)
            : base(a, b, ResourceDecoder.ReadResourceString(32760))
        {
            TextureSprite c;

            // Chooses between two textures by how many sprites the emitter's batch node already
            // holds.
            if (b.spriteBatchNode.ChildrenCount < 4)
            {
                c = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32760));
            }
            else
            {
                c = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32780));
            }

            // Random scale factor; for nonnegative draws it runs 0.5 to 0.95, e.g. a draw of 7
            // gives 0.5 + 7/20 = 0.85.
            float d = 0.5f + ((PlatformHelper.NextRandom()) % 10 / 20.0f);
            // For nonnegative draws this gives 200 to 699 frames.
            LifeSpan = PlatformHelper.NextRandom() % 500 + 200;

            PhaseCounter = 0;
            IdleFrames = 0;
            // Draw order grows with the emitter's child count, so particles created later stack
            // higher.
            ZPosition = b.ChildrenCount * 20;
            Contents = c.GetSprite();
            Bounds = new CGRect(0, 0, ContentSize.Width * d, ContentSize.Height * d);
        }

        public override void Reset()
        {
            vector_x = (PlatformHelper.NextRandom()) % 8 / 8.0f - 0.5f;
            Vector_y = (PlatformHelper.NextRandom()) % 8 / 16.0f - 1;
            Alpha = 1f;
            this.Position = new CCPoint(
                start.X + (PlatformHelper.NextRandom()) % 8 * 16,
                start.Y + (PlatformHelper.NextRandom()) % 6 * 8);
            Update();
        }

        public override void Update()
        {
            bool a = false;

            // A zero value means no countdown is running, so the timestamp decides the phase;
            // otherwise the else branch runs the countdown.
            if (emitter.ParentObjectView.Object.NumberValue(ResourceDecoder.ReadResourceString(14790)) == 0)
            {
                if (IdleFrames == 0 && emitter.ParentObjectView.Object.ObjectValue(ResourceDecoder.ReadResourceString(25732)) is TimeStamps.TimeStamp)
                {
                    DateTime b = ((TimeStamps.TimeStamp)emitter.ParentObjectView.Object.ObjectValue(ResourceDecoder.ReadResourceString(25732))).GetDate();
                    TimeSpan c = b.Subtract(DateTime.Now);

                    // True while the stored date is in the future or at most 10 seconds in the
                    // past.
                    if (c.TotalSeconds > -10)
                    {
                        a = true;

                        // Once the active phase outlasts LifeSpan it ends and up to 490 idle
                        // frames (multiples of 10) follow.
                        if (PhaseCounter > LifeSpan)
                        {
                            a = false;
                            IdleFrames = PlatformHelper.NextRandom() % 50 * 10;
                        }
                    }
                }
            } else
            {
                // While the countdown is above 392, each frame reverses and triples the horizontal
                // speed, clamped to ±5; e.g. 1.2 becomes -3.6, and 2 becomes -6 and is clamped to
                // -5.
                if (emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(14790)) > 392f)
                {
                    vector_x *= -3f;

                    if (vector_x > 5)
                    {
                        vector_x = 5f;
                    }

                    if (vector_x < -5)
                    {
                        vector_x = -5f;
                    }

                    vector_y = PlatformHelper.NextRandom() % 8 / 8.0f - 0.5f;
                }

                // Lowers the parent object's countdown by one each frame.
                emitter.ParentObjectView.Object.NumberValue(ResourceDecoder.ReadResourceString(14790), emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(14790)) - 1);
            }

            if (a)
            {
                PhaseCounter++;
            } else
            {
                PhaseCounter--;
            }

            if (PhaseCounter < 0)
            {
                PhaseCounter = 0;
            }

            IdleFrames--;

            if (IdleFrames < 0)
            {
                IdleFrames = 0;
            }

            // Per-frame damping: after 100 frames about 0.37 of the velocity remains.
            vector_y *= 0.99f;
            vector_x *= 0.99f;

            if (a)
            {
                // Every active frame picks a fresh negative vertical speed of 0 to about 0.54.
                vector_y = -(PlatformHelper.NextRandom() % 8 / 13.0f);

                if (Math.Abs(vector_x) < 0.0002 + PlatformHelper.NextRandom() % 8 / 30.0)
                {
                    vector_x = PlatformHelper.NextRandom() % 50 / 40.0f;

                    if (PlatformHelper.NextRandom() % 100 > 50)
                    {
                        vector_x = -vector_x;
                    }

                    vector_y = PlatformHelper.NextRandom() % 8 / 8.0f - 0.5f;
                }
            } else
            {
                // Idle mode uses a larger threshold, so it rerolls more often, and keeps a
                // leftward heading or else turns left on draws 81 to 99.
                if (Math.Abs(vector_x) < 0.2 + PlatformHelper.NextRandom() % 8 / 30.0)
                {
                    float d = vector_x;
                    vector_x = PlatformHelper.NextRandom() % 50 / 40.0f;

                    if (d < 0 || PlatformHelper.NextRandom() % 100 > 80)
                    {
                        vector_x = -vector_x;
                    }

                    vector_y = PlatformHelper.NextRandom() % 8 / 8.0f - 0.5f;
                }
            }

            // Mirrors the sprite so it faces the direction of horizontal travel.
            if (vector_x < 0)
            {
                this.ScaleX = -Math.Abs(this.ScaleX);
            }
            else
            {
                this.ScaleX = Math.Abs(this.ScaleX);
            }

            // Tilts the sprite 55 degrees toward its heading while it is active and near the
            // bottom edge.
            if (a && this.Position.Y < 5f)
            {
                if (this.ScaleX < 0)
                {
                    RotationX = -55f;
                }
                else
                {
                    RotationX = 55f;
                }
            }
            else
            {
                RotationX = 0f;
            }

            // Each bounce test reverses a component when the next step would leave the range 0 to
            // the rectangle's maximum on that axis.
            if (this.Position.X + vector_x < 0)
            {
                vector_x = -vector_x;
            }

            if (this.Position.X + vector_x > CGRect.GetMaxX(emitter?.GetContentRect()))
            {
                vector_x = -vector_x;
            }

            if (this.Position.Y + vector_y < 0)
            {
                vector_y = -vector_y;
            }

            if (this.Position.Y + vector_y > CGRect.GetMaxY(emitter?.GetContentRect()))
            {
                vector_y = -vector_y;
            }

            this.Position = new CocosSharp.CCPoint(this.Position.X + vector_x, this.Position.Y + vector_y);
        }
    }
}
