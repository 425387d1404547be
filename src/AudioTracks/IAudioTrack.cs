using System;

namespace AudioTracks
{
    /// <summary>
    /// A loaded sound effect that App.Playback.AudioPlayer plays: SoundEffects.SoundEffect2 (SoundPool) below Android 8,
    /// SoundPlayback.SoundPlayer (decoded Vorbis through Xna) from Android 8 on.
    /// </summary>
    internal interface IAudioTrack : IDisposable
    {
        float Duration { get; }
        bool IsPlaying { get; }
        bool GetIsPlaying();
        float GetVolume();
        void SetVolume(float value);
        bool GetLooping();
        void SetLooping(bool value);
        float GetRate();
        void SetRate(float value);
        void Play();
        void Stop();
    }
}
