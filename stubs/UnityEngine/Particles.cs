// Stand-in for Unity's ParticleSystem (with MainModule and Particle). Nothing is emitted: Play/Stop
// keep isPlaying, main.duration (1 s unless set) is readable as a wait time, and a non-looping system stops
// being alive once its duration plus start lifetime of game time has passed since Play.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        bool _playing, _paused;
        float _playedAt;
        float _simulated;           // extra time from Simulate
        Particle[] _particles = new Particle[0];

        internal float _duration = 1f;
        internal bool _loop;
        internal float _startDelay;

        public ParticleSystem() { }

        /// <summary>A view on the system's main settings (a struct, as in Unity: writes go to the system).</summary>
        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get => _ps != null ? _ps._duration : 1f; set { if (_ps != null) _ps._duration = value; } }
        }

        /// <summary>
        /// An empty struct in this stub, unlike Unity's Particle, which carries position, velocity,
        /// lifetime and more.
        /// </summary>
        public struct Particle
        {
        }

        public MainModule main => new MainModule(this);

        // legacy properties (used by the effect script rotation.cs)
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public bool loop { get => _loop; set => _loop = value; }

        float Elapsed => Time.time - _playedAt + _simulated;

        public bool isPlaying => _playing && !_paused && !Finished;
        /// <summary>
        /// Counts only what SetParticles stored, so it stays 0 after Play; Unity counts the
        /// particles actually emitted.
        /// </summary>
        public int particleCount => _particles.Length;

        bool Finished => !_loop && _playing && Elapsed >= _startDelay + _duration + startLifetime;

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            if (!_playing || Finished) { _playedAt = Time.time; _simulated = 0f; }
            _playing = true; _paused = false;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            _playing = false; _paused = false;
            if (withChildren) ForChildren(p => p.Stop(false, stopBehavior));
        }

        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => (_playing && !Finished) || (withChildren && AnyChild(p => p.IsAlive(false)));

        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart) { _playedAt = Time.time; _simulated = 0f; }
            _playing = true; _paused = true;
            _simulated += t;
            if (withChildren) ForChildren(p => p.Simulate(t, false, restart));
        }

        public int GetParticles(Particle[] particles)
        {
            if (particles == null) return 0;
            int n = Math.Min(particles.Length, _particles.Length);
            Array.Copy(_particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            size = particles == null ? 0 : Math.Max(0, Math.Min(size, particles.Length));
            _particles = new Particle[size];
            if (size > 0) Array.Copy(particles, _particles, size);
        }

        void ForChildren(Action<ParticleSystem> act)
        {
            if (gameObject == null) return;
            foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(p, this)) act(p);
        }

        bool AnyChild(Func<ParticleSystem, bool> test)
        {
            if (gameObject == null) return false;
            foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(p, this) && test(p)) return true;
            return false;
        }
    }
}
