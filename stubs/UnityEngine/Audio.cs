// Stand-in for Unity's audio (AudioClip, AudioSource) and UnityEngine.Audio (AudioMixer,
// AudioMixerGroup). No sound: each keeps what is written and reads it back; AudioSource.isPlaying follows
// Play/Stop and turns false once a non-looping clip's length of game time has passed.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool _playing;
        float _playedAt;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!_playing) return false;
                if (clip == null) return false;
                if (!loop && Time.realtimeSinceStartup - _playedAt >= clip.length) _playing = false;
                return _playing;
            }
        }

        public void Play() { _playing = clip != null; _playedAt = Time.realtimeSinceStartup; }
        public void Stop() { _playing = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>Keeps the exposed parameter's value (in the game: volumes in dB, -80 = muted).</summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
    }
}
