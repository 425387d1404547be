/*
 * Runs one particle fed by a numeric counter on the emitter's parent object. Each Reset lowers the
 * counter by 0.1, sets the emitter's particle cap from what is left, shows or hides the particle
 * by that cap, and picks a speed and a start point on an opaque pixel. Update then adds to the
 * vertical speed on every call, and stops only once the particle is hidden and the counter is
 * zero.
 */
using System;
using BriroVia;
using CocosSharp;
using Resources;
using Utilities;
using App.Options;

namespace CounterParticles
{
	internal class CounterDrainParticle : ParticleView
	{
		public CounterDrainParticle(CCPoint a, ParticleEmitter b) : base(a, b)
		{
			base.Bounds = new CGRect(0f, 0f, 11f, 15f);
		}

		public override void Reset()
		{
			float num = base.Emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(14758));
			num -= 0.1f;
			bool flag = num < 0f;
			if (flag)
			{
				num = 0f;
			}
			base.Emitter.ParentObjectView.Object.NumberValue(ResourceDecoder.ReadResourceString(14758), (double)num);
			// Example: a counter of 24.95 gives a cap of (int)2.495 + 1 = 3, cut to 3/3 + 1 = 2
			// when DeviceReport.ReturnOne() is 0; below 10 the cap is 1 and the particle is
			// hidden.
			base.Emitter.Max_particles = (int)(num / 10f) + 1;
			bool flag2 = DeviceReport.ReturnOne() == 0;
			if (flag2)
			{
				base.Emitter.Max_particles = base.Emitter.Max_particles / 3 + 1;
			}
			bool flag3 = base.Emitter.Max_particles != 1;
			if (flag3)
			{
				base.Alpha = 1f;
			}
			else
			{
				base.Alpha = 0f;
			}
			this.Vector_x = 0f;
			this.Vector_y = PlatformHelper.NextRandom() % 4;
			// With the flag from resource 25992 set, the vertical speed is reversed and tripled,
			// and a sideways speed of -8 to 6 in steps of 2 is added.
			bool flag4 = this.emitter.ParentObjectView.Object.Bool(ResourceDecoder.ReadResourceString(25992));
			if (flag4)
			{
				this.vector_y = -this.vector_y * 3f;
				this.vector_x = (PlatformHelper.NextRandom() % 8 - 4) * 2;
				base.Bounds = new CGRect(0f, 0f, 11f, 11f);
			}
			else
			{
				base.Bounds = new CGRect(0f, 0f, 11f, this.vector_y + 11f);
			}
			int num2 = 20;
			// Makes up to 21 tries at a spot within the object's width and 0 to 99 high, and stops
			// at the first one that is not transparent; if every try is transparent, the last spot
			// is kept.
			do
			{
				this.Position = new CCPoint((float)(PlatformHelper.NextRandom() % ((int)base.Emitter.ParentObjectView.Object.Width + 1)), (float)(PlatformHelper.NextRandom() % 100));
				bool flag5 = !base.Emitter.ParentObjectView.IsTransparentAtXAndY((int)this.Position.X, (int)this.Position.Y);
				if (flag5)
				{
					break;
				}
			}
			while (num2-- > 0);
			bool flag6 = DeviceReport.ReturnOne() > 0;
			if (flag6)
			{
				base.Bounds = new CGRect(0f, 0f, 11f, this.vector_y + 11f);
			}
			this.Update();
		}

		public override void Update()
		{
			bool flag = base.Alpha == 0f && base.Emitter.ParentObjectView.Object.Value(ResourceDecoder.ReadResourceString(14758)) == 0f;
			if (flag)
			{
				return;
			}
			// Each call adds 1 to 1.75 to the vertical speed, so the motion speeds up.
			this.vector_y += 1f + (float)(PlatformHelper.NextRandom() % 4) / 4f;
			this.Position = new CCPoint(base.Position.X + this.vector_x, base.Position.Y + this.vector_y);
			bool flag2 = base.Emitter.ParentObjectView.Object.BoolValue(ResourceDecoder.ReadResourceString(31576));
			if (flag2)
			{
				this.Vector_x = -3f;
			}
		}
	}
}
