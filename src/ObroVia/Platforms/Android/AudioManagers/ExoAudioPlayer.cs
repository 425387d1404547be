/*
 * Plays looping audio assets through Android's MediaPlayer behind IAudioPlayer. LoadFile opens an
 * asset file descriptor, falling back to a second asset if that fails, then sets it as the data
 * source with looping on and prepares synchronously, so it must run before Play. The loaded flag
 * is set for one special file name or for the fallback. While it is set, position reads 0,
 * duration reads 1, seeks are ignored and Play does not start the player. isPlaying records
 * requested playback, so Volume can pause at zero and resume when raised. The ready listener fires
 * at most once per assignment: immediately if the player is already playing, otherwise on the next
 * Play.
 */
using System;
using Android.Media;
using BufferedMedia;
using Audio;
using Resources;
using Utilities;

namespace MediaPlayback
{
	internal class MediaPlayerWrapper : IAudioPlayer
	{
		MediaPlayer player = new MediaPlayer();
		Android.Content.Res.AssetFileDescriptor fd;
		private float _volume;
		private Action<BufferedMediaExo> _readyListener;
		private BufferedMediaExo xnaAudioPlayer;
		private bool loaded = false;
		private bool isPlaying = false;
		private string assetFileName;


        public Action<BufferedMediaExo> readyListener
        {
            // Setter only. The listener is either called right away with xnaAudioPlayer or stored,
            // never both.
            set {
				if (IsPlaying)
				{
					value(xnaAudioPlayer);
				}else {
					
					_readyListener = value;
				}
				
			}
		}

		public void Release()
		{
			player.Release();
		}

		public float Volume
        {
            get
            {
                return this._volume;
            }
            set
            {
				// A negative volume is clamped to 0, and an unchanged value returns before
				// touching the player.
				if (value < 0)
				{
					value = 0;
				}
                if (this._volume == value)
                {
                    return;
                }
                this._volume = value;
                // Zero volume pauses the player. A positive volume restarts it only if Play was
                // called and Stop has not been called since.
                if (this._volume <= 0f && player.IsPlaying)
                {
                    player.Pause();
                }
                else if (isPlaying)
                {
                    player.Start();
                }
                player.SetVolume(_volume, _volume);
            }
        }

		private float _numberOfLoops;

        public float NumberOfLoops
        {
            get
            {
                return this._numberOfLoops;
            }
            set
            {
                this._numberOfLoops = value;
            }
        }


        private bool _enableRate = false;

        public bool EnableRate
        {
            get
            {
                return this._enableRate;
            }
            set
            {
                this._enableRate = value;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return player.IsPlaying;
            }
        }

        public MediaPlayerWrapper(BufferedMediaExo xnaAudioPlayer)
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39340));
			this._volume = 1;
			this.xnaAudioPlayer = xnaAudioPlayer;
		}

		public void LoadFile(string filepath)
		{
			// A matching name sets loaded but the file is still opened and prepared.
			if (filepath.Equals(ResourceDecoder.ReadResourceString(39314)))
			{
				loaded = true;
			}
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39244) + filepath);
			assetFileName = filepath;

			try
			{
				fd = Android.App.Application.Context.Assets.OpenFd(ResourceDecoder.ReadResourceString(32198) + filepath);
			}
			catch (Exception)
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39420));
				// If the fallback asset also fails to open, the exception leaves LoadFile and the
				// player stays unprepared.
				fd = Android.App.Application.Context.Assets.OpenFd(ResourceDecoder.ReadResourceString(39484));
				loaded = true;
			}

			// The offset and length are passed because an asset descriptor can point into a larger
			// packaged file.
			player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
			player.Looping = true;
			player.Prepare();
		}

        public float CurrentTime
        {
            get
            {
                if(loaded)
                {
					return 0;
                }
				try
				{
					// Milliseconds become seconds, for example 2500 ms gives 2.5.
					return player.CurrentPosition / 1000f;
				}catch (Exception)
				{
					return 0;
				}

            }
            set
            {
				if (loaded)
				{
					return;
				}

				// Seconds become milliseconds, truncated, for example 1.25 gives 1250.
				player.SeekTo((int) (value * 1000));
            }
        }

        public float Duration
        {
            get
            {
				if (loaded)
				{
					return 1;
				}
				return player.Duration / 1000f;
            }
        }

		public void Play()
        {
			// Returning early here also leaves any stored ready listener uncalled.
			if (IsPlaying)
			{
				return;
			}

			isPlaying = true;
			if (!loaded)
			{
				player.Start();
			}
			if (_readyListener != null)
			{
				_readyListener(this.xnaAudioPlayer);
			}
			// Clearing the listener means it is not called again on later Play calls.
			_readyListener = null;
		}

		public void Stop()
		{
			// isPlaying is cleared first, so a later Volume change does not restart playback.
			isPlaying = false;
			if (player == null)
			{
				return;
			}

            try
            {
                if (player.IsPlaying)
                {
                    // Pause rather than Stop keeps the player prepared, so Play can Start it again
                    // without another Prepare.
                    player.Pause();
                }
            }
            catch (Exception e)
            {
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39538) + e.Message);
            }
            
		}

	}
}
