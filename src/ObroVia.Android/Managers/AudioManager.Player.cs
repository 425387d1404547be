/*
 * Wraps one platform audio track behind a small player API. The static Create factory picks the
 * track implementation by Android version, and every property and method then forwards to that
 * track. Create must run before any other member is used.
 */
using System;

namespace App.Playback
{
    internal class AudioPlayer : IDisposable
    {
        /// <summary>
        /// The track every member forwards to, assigned only in Create.
        /// </summary>
        private AudioTracks.IAudioTrack Player;

        public float Volume
        {
            get => Player.GetVolume();
            set => Player.SetVolume(value);
        }

        public bool Looping
        {
            get => Player.GetLooping();
            set => Player.SetLooping(value);
        }

        public float Duration => Player.Duration;

        public float Position
        {
            get => Player.GetRate();
            set => Player.SetRate(value);
        }

        /// <summary>
        /// maxInstances becomes the isMusic flag: 1 gives false, 2 or more gives true.
        /// </summary>
        public static AudioPlayer Create(string rFilename, int maxInstances)
        {
            return Create(rFilename, maxInstances > 1);
        }

        public static AudioPlayer Create(string rFilename, bool isMusic = true)
        {
            var player = new AudioPlayer();

            // Android O and later use SoundPlayer.LoadPlayer, while older versions use
            // SoundEffect2.Create.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                player.Player = SoundPlayback.SoundPlayer.LoadPlayer(rFilename, isMusic);
            }
            else
            {
                player.Player = SoundEffects.SoundEffect2.Create(rFilename, isMusic);
            }

            return player;
        }

        public bool TryPrepare()
        {
            return Player.GetIsPlaying();
        }

        public bool IsPlaying => Player.IsPlaying;

        public void Play()
        {
            Player.Play();
        }

        public void Stop()
        {
            Player.Stop();
        }

        /// <summary>
        /// Releasing the wrapped track is the only cleanup this wrapper does.
        /// </summary>
        public void Dispose()
        {
            Player.Dispose();
        }
    }
}
