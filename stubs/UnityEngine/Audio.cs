// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener) and UnityEngine.Audio (AudioMixer,
// AudioMixerGroup). No sound: each keeps what is written and reads it back; AudioSource.isPlaying follows
// Play/Stop/Pause and turns false once a non-looping clip's length of game time has passed.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples => (int)(length * frequency);
        public int channels { get; set; } = 2;
        public int frequency { get; set; } = 44100;
        public bool preloadAudioData { get; set; } = true;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioSource : Behaviour
    {
        bool _playing, _paused;
        float _playedAt;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }

        /// <summary>The clip last started by PlayOneShot (kept for inspection).</summary>
        public AudioClip lastOneShot { get; private set; }
        public float lastOneShotVolume { get; private set; }

        public float time
        {
            get => _playing && clip != null ? (loop ? (Time.realtimeSinceStartup - _playedAt) % System.Math.Max(clip.length, 0.0001f) : System.Math.Min(Time.realtimeSinceStartup - _playedAt, clip.length)) : 0f;
            set { if (_playing) _playedAt = Time.realtimeSinceStartup - value; }
        }

        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused) return false;
                if (clip == null) return false;
                if (!loop && Time.realtimeSinceStartup - _playedAt >= clip.length / System.Math.Max(System.Math.Abs(pitch), 0.0001f)) _playing = false;
                return _playing;
            }
        }

        public void Play() { _playing = clip != null; _paused = false; _playedAt = Time.realtimeSinceStartup; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayScheduled(double time) => Play();
        public void Stop() { _playing = false; _paused = false; }
        public void Pause() { if (_playing) _paused = true; }
        public void UnPause() { _paused = false; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; lastOneShotVolume = volumeScale; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Keeps the exposed parameter's value (in the game: volumes in dB, -80 = muted).</summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => _values.Remove(name);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];
    }
}
