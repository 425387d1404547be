/*
 * Base particle: a sprite with a velocity. Reset places it at the emitter's point with a random
 * speed, and Update damps and advances it each tick, sizing it by vertical speed. Alpha, Bounds,
 * Contents and ZPosition adapt the sprite's opacity, size, frame and draw order. The emitter calls
 * Reset and Update, which subclasses override, to recycle and step particles.
 */
using GameSprites;
using App.Options;
using Resources;
using System;
using CocosSharp;
using Utilities;

namespace BriroVia
{
	class ParticleView : SkewSprite
	{
		protected float vector_x;
		protected float vector_y;
		protected CCPoint start;
		protected ParticleEmitter emitter;

		public float Vector_x {
			get {
				return vector_x;
			}
			set {
				vector_x = value;
			}
		}

		public float Vector_y {
			get {
				return vector_y;
			}
			set {
				vector_y = value;
			}
		}

		public ParticleEmitter Emitter {
			get {
				return emitter;
			}
			set {
				emitter = value;
			}
		}

		/// <summary>
		/// Maps 0 to 1 onto the 0 to 255 byte opacity, clamping values outside that range; 0.5
		/// stores 127.
		/// </summary>
		public float Alpha {
			get {
				return this.Opacity / 255.0f;
			}
			set {
				if (value > 1.0) 
				{
					value = 1.0f;
				}
				if ((double)value < 0.0) 
				{
					value = 0.0f;
				}
				this.Opacity= (byte)(value * 255.0f);
			}
		}

		public int ZPosition {
			get {
				return this.ZOrder;
			}
			set {
				this.ZOrder = value;
			}
		}

		public CGRect Bounds {
			get {
				return new CGRect (0.0f, 0.0f, this.ContentSize.Width, ContentSize.Height);
			}
			set {
				this.ContentSize = new CCSize (value.Size.Width, value.Size.Height);
			}
		}

		public Object Contents {
			get {
				return this;
			}
			set {
				this.SpriteFrame = ((CCSprite)value).SpriteFrame;
			}
		}

		public CCNode Superlayer {
			get {
				return this.Parent;
			}
		}

		public ParticleView(CCPoint point, ParticleEmitter parent, string file)
			: base(file, null)
		{
			this.start = point;
			this.Emitter = parent;
			// For random values 0 to 79 this gives 0.2 to about 1.19, and the setter clamps
			// anything above 1.
			float alpha = (float)(PlatformHelper.NextRandom() % 80) / 80.0f + 0.2f;
			this.Alpha = alpha;
			this.FlipY = true;
			this.IsAntialiased = true;
			this.IsOpacityCascaded = true;
			// A subclass's Reset override runs here, before that subclass's constructor body.
			this.Reset();
		}

		public ParticleView(CCPoint point, ParticleEmitter parent)
			: this(point, parent, ResourceDecoder.ReadResourceString(32324))
		{
		}

		public virtual void Reset()
		{

			// Integer maths: for non-negative random values, horizontal speed is 10 to 24 and
			// vertical speed is 4 to 7.
			Vector_x = PlatformHelper.NextRandom() % 30 / 2 + 10;
			Vector_y = PlatformHelper.NextRandom() % 4 + 4;
			if (DeviceReport.ReturnOne() > 0)
				this.Bounds = new CGRect(0.0f, 0.0f, 15f, 15f);
			if (this.emitter != null)
				this.Position = this.emitter.Point;
			else
				this.Position = this.start;
			this.Update();
		}

		public virtual void Update()
		{
			vector_x = 0.9f * vector_x;
			vector_y += 1 + PlatformHelper.NextRandom() % 4 / 8;
			// Size follows vertical speed: at 6 the particle is 10 by 10.
			this.Bounds = new CGRect(0.0f, 0.0f, Math.Abs(this.vector_y) + 4f, Math.Abs(this.vector_y) + 4f);
			this.Position = new CCPoint(this.Position.X + this.vector_x, this.Position.Y + this.vector_y);
		}
		~ParticleView()
		{
		}
	}
}
