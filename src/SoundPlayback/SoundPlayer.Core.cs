using AudioTracks;

namespace SoundPlayback
{
    // The IAudioTrack calls of App.Playback.AudioPlayer, on this player's properties.
    partial class SoundPlayer
    {
        bool IAudioTrack.GetIsPlaying()
        {
            return CheckIsPlaying();
        }

        float IAudioTrack.GetVolume()
        {
            return Volume;
        }

        void IAudioTrack.SetVolume(float value)
        {
            Volume = value;
        }

        bool IAudioTrack.GetLooping()
        {
            return IsLooped;
        }

        void IAudioTrack.SetLooping(bool value)
        {
            IsLooped = value;
        }

        float IAudioTrack.GetRate()
        {
            return Pitch;
        }

        void IAudioTrack.SetRate(float value)
        {
            Pitch = value;
        }
    }
}
