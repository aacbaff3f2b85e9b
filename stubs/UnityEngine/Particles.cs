// Stand-in for Unity's ParticleSystem (with MainModule and Particle). Nothing is emitted: Play/Stop/Pause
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
        internal bool _playOnAwake = true;
        internal float _startDelay;
        internal float _simulationSpeed = 1f;

        public ParticleSystem() { }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            public float constantMin { get => constant; set => constant = value; }
            public float constantMax { get => constant; set => constant = value; }
            public float Evaluate(float time) => constant;
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>A view on the system's main settings (a struct, as in Unity: writes go to the system).</summary>
        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public float duration { get => _ps != null ? _ps._duration : 1f; set { if (_ps != null) _ps._duration = value; } }
            public bool loop { get => _ps != null && _ps._loop; set { if (_ps != null) _ps._loop = value; } }
            public bool playOnAwake { get => _ps == null || _ps._playOnAwake; set { if (_ps != null) _ps._playOnAwake = value; } }
            public MinMaxCurve startDelay { get => _ps?._startDelay ?? 0f; set { if (_ps != null) _ps._startDelay = value.constant; } }
            public MinMaxCurve startLifetime { get => _ps?.startLifetime ?? 5f; set { if (_ps != null) _ps.startLifetime = value.constant; } }
            public MinMaxCurve startSpeed { get => _ps?.startSpeed ?? 5f; set { if (_ps != null) _ps.startSpeed = value.constant; } }
            public MinMaxCurve startSize { get => _ps?.startSize ?? 1f; set { if (_ps != null) _ps.startSize = value.constant; } }
            public MinMaxGradient startColor { get => _ps?.startColor ?? Color.white; set { if (_ps != null) _ps.startColor = value.color; } }
            public float simulationSpeed { get => _ps?._simulationSpeed ?? 1f; set { if (_ps != null) _ps._simulationSpeed = value; } }
            public int maxParticles { get => _ps?.maxParticles ?? 1000; set { if (_ps != null) _ps.maxParticles = value; } }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color startColor { get; set; }
            public float rotation { get; set; }
            public uint randomSeed { get; set; }
        }

        public MainModule main => new MainModule(this);

        // legacy properties (used by the effect script rotation.cs)
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public float duration => _duration;
        public bool loop { get => _loop; set => _loop = value; }
        public float playbackSpeed { get => _simulationSpeed; set => _simulationSpeed = value; }
        public int maxParticles { get; set; } = 1000;
        public bool enableEmission { get; set; } = true;
        public float time => _playing ? Elapsed : 0f;

        float Elapsed => Time.time - _playedAt + _simulated;

        public bool isPlaying => _playing && !_paused && !Finished;
        public bool isPaused => _paused;
        public bool isStopped => !_playing || Finished;
        public bool isEmitting => isPlaying && (_loop || Elapsed < _duration);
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

        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            if (_playing) _paused = true;
            if (withChildren) ForChildren(p => p.Pause(false));
        }

        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { _particles = new Particle[0]; if (withChildren) ForChildren(p => p.Clear(false)); }

        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => (_playing && !Finished) || (withChildren && AnyChild(p => p.IsAlive(false)));

        public void Emit(int count) { }

        public void Simulate(float t) => Simulate(t, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true);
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
