/*
 * Spawns, moves and recycles particles of a chosen ParticleView subclass inside its content
 * rectangle, driven by a scheduled UpdateParticles tick. StartAtParticle sets type, cap, rate and
 * sound, and Start schedules the tick. Each tick steps every particle, resets or removes those
 * that left the rectangle, then spawns by rate. Stop only blocks spawning, so the tick unschedules
 * itself once no particles remain. Hold, Resume and Freeze keep the running state in Resumestate,
 * and the particle count drives the volume of the nearest ObjectView ancestor's background sound.
 */
using Game.Levels;
using GameSprites;
using App.Options;
using Resources;
using Scene;
using System;
using System.Collections.Generic;
using CocosSharp;
using Utilities;

namespace BriroVia
{
	partial class ParticleEmitter : SceneNode
	{
		protected int max_particles;
		protected float rate;
		protected float rate_counter;		
		protected List<ParticleView> particles;
		protected bool stop;
		protected string Sound;
		public readonly CCNode spriteBatchNode;
		protected Type ParticleClass;
		/// <summary>
		/// -1 means not held. While held, 0 means the emitter was stopped and 1 that it was running
		/// or was started during the hold.
		/// </summary>
		protected int Resumestate;
		protected ObjectView parentObjectView;

		public int Max_particles {
			get {
				return max_particles;
			}
			set {
				max_particles = value;
			}
		}


		public ObjectView ParentObjectView {
			get {
				return parentObjectView;
			}
			set {
				parentObjectView = value;
			}
		}
		private CCPoint point;

		public CCPoint Point {
			get {
				return point;
			}
			private set {
				point = value;
			}
		}

		public ParticleEmitter(CGRect frame) : base(frame)
		{

			this.ParentObjectView = null;
			this.Max_particles = 0;
			rate = 0.0f;
			rate_counter = 0.0f;			
			stop = true;
			this.Resumestate = -1;
			this.spriteBatchNode = new CCNode();

			this.AttachChild(this.spriteBatchNode);
			this.spriteBatchNode.Position = new CCPoint (
			    -GetContentRect ().Size.Width / 2,
			    - GetContentRect ().Size.Height / 2
			);
			this.particles = new List<ParticleView>();
			this.spriteBatchNode.IsOpacityCascaded = true;
			this.IsOpacityCascaded = true;
		}

		private void MPCinit()
		{
		}


		public void StartAtParticle(CCPoint start, Type particle, int max, float maxrate, string soundfile)
		{
			this.StartAtParticle (start, particle, max, maxrate, soundfile, null);
		}

		public void StartAtParticle(CCPoint start, Type particle, int max, float maxrate, string soundfile, ObjectView parent)
		{
			if (parent != null && parent != this.parentObjectView) 
				this.parentObjectView = parent;
			this.Point = start;
			this.ParticleClass = particle;
			this.max_particles = max;
			this.rate = maxrate;
			this.rate_counter = 0.0f;
			// A null sound file keeps the previous sound.
			if (soundfile != null)
				this.Sound = soundfile != null ? soundfile : "";
		}

		public void Source(CCPoint newpoint)
		{
			CCPoint origpoint = this.Point;
			if (origpoint.Equals (newpoint))
				return;
			this.Point = newpoint;
		}

		public void Stop()
		{
			while (!this.stop) {
				this.stop = true;
				break;
			}
		}

		public void Start()
		{
			// While held, Start only records that Resume should start the emitter.
			if (this.Resumestate > -1) {
				this.Resumestate = 1;
				return;
			}
			if (!this.stop)
				return;
			this.stop = false;
			rate_counter = 0.0f;
			this.Schedule (UpdateParticles);
		}

		public void Hold()
		{
			// Only the first Hold records the state, so repeated holds keep it.
			if (Resumestate == -1)
				this.Resumestate = this.stop ? 0 : 1;
			Stop ();
		}

		public void Resume()
		{
			if (this.Resumestate == 1) {
				// Cleared before Start so its held check doesn't just record again.
				this.Resumestate = -1;
				Start ();
				this.Resumestate = -1;
				return;
			}
			this.Resumestate = -1;
		}

		public bool Stopped()
		{
			return this.stop;
		}

		public void JumpFrames (int frames)
		{
			int framecount = 0;
			while (true) {
				if (framecount >= frames)
					break;
				// Each call is a full step, since UpdateParticles ignores its timer.
				this.UpdateParticles (0.0f);
				framecount++;
			}
		}

		public void UpdateParticles(float timer)
		{
			if (this.parentObjectView == null && this.GetParentNode () is ObjectView)
				this.parentObjectView = (ObjectView)this.GetParentNode ();
			// With an owner, the tick goes on only if the owner's room exists and is paused.
			// Otherwise it returns, first dropping an owner whose room is missing or not loaded.
			if (this.parentObjectView != null) {
				PlayLayer r = this.parentObjectView.RoomView;
				if (r == null || !r.IsPaused) {
					if (this.parentObjectView.RoomView == null || !DeviceReport.GetCurrentConfig().IsRoomLoaded (this.parentObjectView.RoomView.Level))
						this.parentObjectView = null;
					return;
				}
			}

			if (this.spriteBatchNode.Children != null) {
				foreach (ParticleView particleView in this.spriteBatchNode.Children) {
					particleView.Update ();
					if (CGRect.ContainsPoint (this.GetContentRect (), particleView.Position))
						continue;
					// Removals are queued in particles and done after the loop, so Children is not
					// changed during the foreach.
					if (this.spriteBatchNode.Children.Count > this.max_particles || this.stop || particleView.GetType () != this.ParticleClass)
						this.particles.Add (particleView);
					else
						particleView.Reset ();
				}
			}
			foreach (ParticleView particleView in this.particles) {
				particleView.RemoveFromParent (true);
			}
			this.particles.Clear();
			this.rate_counter += this.rate;
			// Fractional rates carry over. At 2.5 the counter runs 2.5, 1.5, 0.5 for three spawns
			// and ends at -0.5, so the next tick spawns two.
			for (; this.rate_counter > 0.0f; this.rate_counter -= 1f) {
				if (this.spriteBatchNode.ChildrenCount < this.max_particles && !this.stop) {
					// ParticleClass needs a (CCPoint, ParticleEmitter) constructor.
					ParticleView particleView = (ParticleView)Activator.CreateInstance (this.ParticleClass, new object[]{ this.Point, this });
					this.spriteBatchNode.AddChild (particleView, 0);
					particleView.Reset ();
				}
			}

			SceneNode node = this;
			while (node != null && !(node is ObjectView))
				node = node.GetSceneParent ();
			ObjectView ObjectViewof = node as ObjectView;

			// Once empty, the tick unschedules itself and silences the ancestor's sound. Start
			// schedules it again.
			if (this.spriteBatchNode.ChildrenCount == 0) {
				this.Unschedule (UpdateParticles);
				if (ObjectViewof != null && ObjectViewof.BackgroundSound != null)
					ObjectViewof.StopBackgroundSound ();
				return;
			}
			if (ObjectViewof == null)
				return;
			if (ObjectViewof.BackgroundSound == null && this.Sound != null)
				ObjectViewof.PlayBackgroundSound (this.Sound);
			if (this.Sound == null)
				return;
			ObjectViewof.BackgroundSound.PlayClip ();
			// Volume follows the fill level: 30 of 60 particles gives 0.5.
			float f1 = (float)this.spriteBatchNode.ChildrenCount / (float)this.max_particles;
			if (f1 != ObjectViewof.BackgroundSound.GetVolume ())
				ObjectViewof.BackgroundSound.SetVolume (f1);
		}

		private void RemoveFromSuperview()
		{
			this.Unschedule (UpdateParticles);
			base.RemoveFromSuperview();
		}
		public PlayLayer RoomView()
		{
			SceneNode node = this;
			while (node != null)
			{
				if (node is PlayLayer)
				{
					return node as PlayLayer;
				}
				node = node.GetParentNode();
			}
			return null;
		}
		/// <summary>
		/// Unlike Hold alone, this also stops existing particles from moving.
		/// </summary>
		public void Freeze()
		{
			this.Hold();
			this.Unschedule(UpdateParticles);
		}
	}
}
