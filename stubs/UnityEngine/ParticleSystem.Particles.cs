// Stand-in for the Unity engine's ParticleSystem.Particle and GetParticles: the particles emitted, as a caller reads them back.
using System;

namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float startSize { get; set; }
        }

        /// <summary>Copies the live particles (every one emitted, since none dies here) into the array; returns how many it copied.</summary>
        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, emitted.Count);
            for (int i = 0; i < count; i++)
            {
                var e = emitted[i];
                particles[i] = new Particle { position = e.position, startSize = e.startSize };
            }
            return count;
        }
    }
}
