/*
 * Runs a bubble fed by a counter on the emitter's parent object. Each Reset takes 3 off the
 * counter, sets the emitter's cap from what is left, and places the bubble at a random opaque
 * point near the bottom. Update grows the bubble with Age and moves it off screen after Age 150.
 * It stops early while the bubble is hidden and the counter is zero.
 */
using System;
using BriroVia;
using CocosSharp;
using Assets;
using Resources;
using Utilities;

namespace BubbleParticles
{
	internal class RisingBubbleParticle : ParticleView
	{
		public RisingBubbleParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			this.Contents = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(32726)).GetSprite();
		}

		public override void Reset()
		{
			float num = this.Emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(25946));
			num -= 3f;
			bool flag = num < 0f;
			if (flag)
			{
				num = 0f;
			}
			this.Emitter.ParentObjectView.Object.NumberValue(ResourceDecoder.ReadResourceString(25946), (double)num);
			// Example: a counter of 47 becomes 44 and gives a cap of (int)4.4 + 1 = 5; below 10
			// the cap is 1 and the bubble is hidden.
			this.Emitter.Max_particles = (int)(num / 10f) + 1;
			base.Alpha = 1f;
			this.vector_y = 0f;
			this.vector_x = 0f;
			bool flag2 = this.Emitter.Max_particles == 1;
			if (flag2)
			{
				base.Alpha = 0f;
				this.Vector_y = 40f;
			}
			else
			{
				base.Alpha = 1f;
			}
			this.Age = 0;
			int num3 = 20;
			// Objects of the type named by resource 5718 start their bubbles 40 higher, at y 40 to
			// 69 instead of 0 to 29.
			int num4 = this.emitter.ParentObjectView.Object.IsType(ResourceDecoder.ReadResourceString(5718)) ? 40 : 0;
			int num5;
			// Makes up to 21 tries at a spot, and stops at the first one where the parent is not
			// transparent.
			do
			{
				this.Position = new CCPoint((float)(PlatformHelper.NextRandom() % ((int)this.Emitter.ParentObjectView.Object.Width + 1)), (float)(PlatformHelper.NextRandom() % 30 + num4));
				bool flag3 = !this.Emitter.ParentObjectView.IsTransparentAtXAndY((int)this.Position.X, (int)this.Position.Y);
				if (flag3)
				{
					break;
				}
				num5 = num3;
				num3 = num5 - 1;
			}
			while (num5 > 0);
			base.Bounds = new CGRect(0f, 0f, 15f, 15f);
			this.Update();
		}

		public override void Update()
		{
			bool flag = this.Alpha == 0f && this.Emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(25946)) == 0f;
			if (flag)
			{
				return;
			}
			// Age grows by 1 to 3 per call, and the size is 10 plus Age/15, so at Age 150 the
			// bubble is 20 across.
			this.Age += 1 + (int)((float)(PlatformHelper.NextRandom() % 10) / 4f);
			base.Bounds = new CGRect(0f, 0f, 10f + (float)this.Age / 15f, 10f + (float)this.Age / 15f);
			// While the value under resource 14758 is exactly 100, the vertical speed is drawn
			// afresh on each call, from 0 to 3.25.
			bool flag2 = this.Emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(14758)) == 100f;
			if (flag2)
			{
				this.vector_y = (float)(PlatformHelper.NextRandom() % 14) / 4f;
			}
			this.Position = new CCPoint(base.Position.X + this.vector_x, base.Position.Y + this.vector_y);
			// Past Age 150 the bubble is moved to (-100, -100), outside the object.
			bool flag3 = this.Age > 150;
			if (flag3)
			{
				this.Position = new CCPoint(-100f, -100f);
			}
			// While the flag from resource 31576 is set, each call lowers alpha by 0.1 and sets a
			// leftward speed.
			bool flag4 = this.Emitter.ParentObjectView.Object.BoolValue(ResourceDecoder.ReadResourceString(31576));
			if (flag4)
			{
				this.Vector_x = -1f;
				this.Alpha -= 0.1f;
			}
		}

		/// <summary>
		/// Counts calls to Update with random steps; it sets the bubble's size and lifetime, and
		/// Reset sets it back to 0.
		/// </summary>
		protected int Age = 0;
	}
}
