// Stand-in for UnityEngine.ParticleSystem (Shuriken) and the legacy ParticleEmitter: play state and stored particles, aged by Time.time; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float lifetime;
            public float startLifetime;
            public float size;
            public float rotation;
            public float angularVelocity;
            public Color32 color;
            public uint randomSeed;
        }

        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        /// <summary>
        /// In this stub emissionRate is stored but never read, so particles exist only after
        /// SetParticles; Unity emits them from the rate while playing.
        /// </summary>
        public float emissionRate = 10f;
        public float startLifetime = 5f;

        readonly List<Particle> _particles = new List<Particle>();
        float _particlesTime;
        bool _touched, _playing;
        float _playStart = float.NaN;

        public bool isPlaying
        {
            get
            {
                if (float.IsNaN(_playStart)) _playStart = Time.time;
                return (_touched ? _playing : playOnAwake) && (loop || Time.time - _playStart < duration);
            }
        }
        public float time { get { return isPlaying ? Time.time - _playStart : 0f; } }
        public int particleCount { get { Age(); return _particles.Count; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { if (!isPlaying) { _playStart = Time.time; } _touched = _playing = true; ForChildren(withChildren, p => p.Play(false)); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { _touched = true; _playing = false; ForChildren(withChildren, p => p.Stop(false)); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { _particles.Clear(); ForChildren(withChildren, p => p.Clear(false)); }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            if (isPlaying || particleCount > 0) return true;
            if (withChildren) foreach (ParticleSystem p in Children()) if (p.IsAlive(false)) return true;
            return false;
        }

        public int GetParticles(Particle[] particles)
        {
            Age();
            int n = System.Math.Min(particles.Length, _particles.Count);
            for (int i = 0; i < n; i++) particles[i] = _particles[i];
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            _particlesTime = Time.time;
            for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].lifetime > 0f) _particles.Add(particles[i]);
        }

        /// <summary>
        /// Only lifetimes are counted down, by the Time.time elapsed since the last call;
        /// positions, sizes and rotations never change here, unlike in Unity's simulation.
        /// </summary>
        void Age()
        {
            float dt = Time.time - _particlesTime;
            _particlesTime = Time.time;
            if (dt <= 0f) return;
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.lifetime -= dt;
                if (p.lifetime <= 0f) _particles.RemoveAt(i); else _particles[i] = p;
            }
        }

        List<ParticleSystem> Children()
        {
            List<ParticleSystem> list = new List<ParticleSystem>();
            if (gameObject == null) return list;
            foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) if (p != this) list.Add(p);
            return list;
        }
        void ForChildren(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (withChildren) foreach (ParticleSystem p in Children()) action(p);
        }
    }

    public class ParticleEmitter : Component
    {
        bool _emit = true;
        float _emitStart = float.NaN;
        public bool enabled = true;
        public bool oneShot;
        public float minEnergy = 3f, maxEnergy = 3f;
        public float minEmission = 50f, maxEmission = 50f;

        public bool emit { get { return _emit; } set { if (value && !_emit) _emitStart = Time.time; _emit = value; } }
        /// <summary>
        /// The count is estimated, not made of real particles: minEmission 40 and maxEmission 60
        /// give 50 while emitting, and for a oneShot or non-emitting emitter 50 until maxEnergy
        /// seconds after emission started, then 0.
        /// </summary>
        public int particleCount
        {
            get
            {
                if (!enabled) return 0;
                if (float.IsNaN(_emitStart)) _emitStart = Time.time;
                int rate = (int)((minEmission + maxEmission) * 0.5f);
                if (_emit && !oneShot) return Mathf.Max(1, rate);
                return Time.time - _emitStart < maxEnergy ? rate : 0;
            }
        }
    }
}
