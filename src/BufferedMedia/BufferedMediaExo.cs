/*
 * Wraps one of three audio backends and picks it on each Load from the Android SDK level and the
 * asset's size. The choice per normalized file name is cached in a static dictionary that every
 * instance shares. Load must run before any member that forwards to _Player, since _Player stays
 * null until then. Volume, position, duration, playing state and play/stop/release go straight to
 * the chosen backend.
 */
using System;
using System.Collections.Generic;
using Audio;
using Resources;
using Utilities;

namespace BufferedMedia
{
	internal class BufferedMediaExo
    {
        /// <summary>
        /// Replaced by a new backend on every Load.
        /// </summary>
        private IAudioPlayer _Player;
        /// <summary>
        /// Kept only on this object and not passed to _Player here.
        /// </summary>
        private float _NumberOfLoops;
        private bool _EnableRate;

        #region Property
        public void SetReadyListener(Action<BufferedMediaExo> listener)
        {
            _Player.readyListener = listener;
        }
        public float GetVolume()
        {
            return _Player.Volume;
        }
        public void SetVolume(float value)
        {
            _Player.Volume = value;
        }
        public float GetNumberOfLoops()
        {
            return _NumberOfLoops;
        }
        public void SetNumberOfLoops(float value)
        {
            _NumberOfLoops = value;
        }
        public bool GetEnableRate()
        {
            return _EnableRate;
        }
        public void SetEnableRate(bool value)
        {
            _EnableRate = value;
        }
        public bool GetIsPlaying()
        {
            return _Player.IsPlaying;
        }
        public void Load(string path)
        {
            // Drops folder and extension, then appends a suffix read from resources, so the cache
            // key and the loaded name are the same string.
            path = System.IO.Path.GetFileNameWithoutExtension(path) + ResourceDecoder.ReadResourceString(32186);
            // The first decision for a name is kept for the life of the process, even if the asset
            // changes later.
            if (!_bufferReady.ContainsKey(path))
            {
                // On SDK 26 or lower the buffered player is never used.
                if ((int)Android.OS.Build.VERSION.SdkInt <= 26)
                {
                    _bufferReady[path] = false;
                }
                else
                {
                    // Example: an 80,000-byte asset on SDK 28 gives true, and a 150,000-byte asset
                    // gives false.
                    _bufferReady[path] = PlatformHelper.GetAssetLength(ResourceDecoder.ReadResourceString(32198) + path) < 100000;
                }
            }

            if (_bufferReady[path])
            {
                _Player = new App.Audio.AudioPlayer(this);
            }
            else if ((int)Android.OS.Build.VERSION.SdkInt > 17)
            {
                // Reached for files that are not buffered, on SDK 18 through the current level.
                _Player = new AudioPlayback.AudioPlayer(this);
            }
            else
            {
                // Reached only on SDK 17 or lower.
                _Player = new MediaPlayback.MediaPlayerWrapper(this);
            }
            _Player.LoadFile(path);
        }
        public float GetCurrentTime()
        {
            return _Player.CurrentTime;
        }
        public void SetCurrentTime(float value)
        {
            _Player.CurrentTime = value;
        }
        public float GetDuration()
        {
            return _Player.Duration;
        }
        #endregion
        #region Method
        public void PlayClip()
        {
            _Player.Play();
        }
        public void StopClip()
        {
            _Player.Stop();
        }
        public void ReleaseClip()
        {
            _Player.Release();
        }
        #endregion
        /// <summary>
        /// Static, so every instance shares one cache keyed by the normalized name.
        /// </summary>
        private static Dictionary<string, bool> _bufferReady = new Dictionary<string, bool>();
    }
}
