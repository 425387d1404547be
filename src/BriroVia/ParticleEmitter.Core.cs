using System;
using CocosSharp;

namespace BriroVia
{
	partial class ParticleEmitter
	{
		/// <summary>
		/// Starts emitting without a sound of its own.
		/// </summary>
		public void StartAtParticle(CCPoint start, Type particle, int max, float maxrate)
		{
			this.StartAtParticle (start, particle, max, maxrate, null, null);
		}
	}
}
