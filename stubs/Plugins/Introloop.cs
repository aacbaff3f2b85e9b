// Stands in for E7.Introloop (a BGM player that loops a song after its intro). No audio: the player keeps
// whether a song plays (IsPlaying true after Play/PlayFade, false after Stop/StopFade).
using UnityEngine;
using UnityEngine.Audio;

namespace E7.Introloop
{
    /// <summary>A song asset (loaded from an asset bundle by the game).</summary>
    public class IntroloopAudio : ScriptableObject
    {
    }

    public class IntroloopPlayer
    {
        private static IntroloopPlayer instance;
        public static IntroloopPlayer Instance => instance ??= new IntroloopPlayer();

        public bool IsPlaying { get; private set; }

        public void SetMixerGroup(AudioMixerGroup audioMixerGroup) { }
        public void Play(IntroloopAudio audio) { IsPlaying = audio != null; }
        public void PlayFade(IntroloopAudio audio, float fadeLengthSeconds) => Play(audio);
        public void Stop() { IsPlaying = false; }
        public void StopFade(float fadeLengthSeconds) => Stop();
    }
}
