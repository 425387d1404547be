/*
 * Implements IAudioPlayer over ExoPlayer's SimpleExoPlayer, with the wrapper registered as its own
 * event listener. The constructor builds a default data source factory and track selector from
 * DeviceReport.CurrentActivity. LoadFile creates an extractor media source from a resource prefix
 * plus the path, sets repeat-all and prepares with PlayWhenReady off. Playback is controlled only
 * through PlayWhenReady: Play clears defaultConfigTrack and reapplies Volume, Stop sets the flag
 * again and pauses, and the Volume setter decides whether playback may run. On the first ready
 * state the stored listener runs and the wrapper unregisters itself. Release stops and frees the
 * player, and the finalizer calls it too.
 */
using System;
using BufferedMedia;
using App.Options;
using Audio;
using Com.Google.Android.Exoplayer2;
using Resources;
using Utilities;

namespace ExoPlayback
{
    internal class ExoPlayerWrapper : Java.Lang.Object, IPlayerEventListener, IAudioPlayer
	{
		private SimpleExoPlayer player;
        private Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory mediaDataSourceFactory;
        private Com.Google.Android.Exoplayer2.Trackselection.FixedTrackSelection.Factory trackSelector;
        private Com.Google.Android.Exoplayer2.Trackselection.DefaultTrackSelector trackSelectorFactory;
        private BufferedMediaExo xnaAudioPlayer;
        private Action<BufferedMediaExo> _readyListener;

        private float _volume;
        private bool loaded;
        private float numberOfLoops;
        /// <summary>
        /// True until Play and again after Stop. While it is true, a nonzero volume does not start
        /// playback.
        /// </summary>
        private bool defaultConfigTrack = true;
        public Action<BufferedMediaExo> readyListener { set => this._readyListener = value; }
        public float Volume
		{
			get => this._volume;
			set
			{
				this._volume = value;
				// Zero or negative volume pauses. Otherwise playback runs only after Play and
				// while loaded is false; for example, after Play with loaded false, setting 0.5
				// makes PlayWhenReady true.
				if (this._volume <= 0.0)
				{
					player.PlayWhenReady = false;
				}
				else
				{
					player.PlayWhenReady = !defaultConfigTrack && !loaded;
				}
				player.Volume = value;
			}
		}
		public float NumberOfLoops
		{
			get => this.numberOfLoops;
			set => this.numberOfLoops = value;
		}

		private bool _enableRate = false;
        public bool EnableRate
        {
            get => this._enableRate;
            set => this._enableRate = value;
        }

        /// <summary>
        /// A zero-volume player counts as playing whatever PlayWhenReady says.
        /// </summary>
        public bool IsPlaying => player.PlayWhenReady || _volume == 0;

        public ExoPlayerWrapper(BufferedMediaExo xnaAudioPlayer)
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39148));
			this.mediaDataSourceFactory = new Com.Google.Android.Exoplayer2.Upstream.DefaultDataSourceFactory(DeviceReport.CurrentActivity, Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(DeviceReport.CurrentActivity, ResourceDecoder.ReadResourceString(39224)));
			this.trackSelector = new Com.Google.Android.Exoplayer2.Trackselection.FixedTrackSelection.Factory();
			this.trackSelectorFactory = new Com.Google.Android.Exoplayer2.Trackselection.DefaultTrackSelector(this.trackSelector);
			player = Com.Google.Android.Exoplayer2.ExoPlayerFactory.NewSimpleInstance(DeviceReport.CurrentActivity, this.trackSelectorFactory);
			this._volume = 1f;
			this.xnaAudioPlayer = xnaAudioPlayer;
			player.AddListener(this);
		}

		public void LoadFile(string filepath)
        {
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39244) + filepath);

            // The factory is read through GetDataSourceFactory, so a replacement set by
            // SetDataSourceFactory applies from the next LoadFile.
            Com.Google.Android.Exoplayer2.Source.IMediaSource uri = new Com.Google.Android.Exoplayer2.Source.ExtractorMediaSource.Factory(GetDataSourceFactory()).CreateMediaSource(Android.Net.Uri.Parse(ResourceDecoder.ReadResourceString(39264) + filepath));
            player.PlayWhenReady = false;
			player.RepeatMode = Player.RepeatModeAll;
            player.Prepare(uri);

            // loaded is assigned only here, so once true it stays true for this instance.
            if (filepath.Equals(ResourceDecoder.ReadResourceString(39314)))
            {
				loaded = true;
            }
		}

        public float CurrentTime
        {
            get
            {
                if (loaded)
                {
                    return 0;
                }
                return player.CurrentPosition / 1000f;
            }
            set
            {
                if (loaded)
                {
                    return;
                }
                // Seconds become milliseconds, for example 3.2 gives 3200.
                player.SeekTo((long)(value * 1000));
            }
        }

        public float Duration => loaded ? 1 : player.Duration / 1000f;
        public Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory GetDataSourceFactory() {
            return this.mediaDataSourceFactory;
        } 
        public void SetDataSourceFactory(Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory mediaDataSourceFactory)
        {
            this.mediaDataSourceFactory = mediaDataSourceFactory;
        }
		public void Play()
		{
            this.defaultConfigTrack = false;
            // Assigning Volume to itself reruns the setter, which now sees defaultConfigTrack
            // false.
            this.Volume = Volume;
        }

		public void Stop()
        {
            this.defaultConfigTrack = true;
            player.PlayWhenReady = false;
        }

        public void Release()
		{
			// Nulling the field makes repeat calls do nothing, so the finalizer after an explicit
			// Release does not touch a freed player.
			if (this.player != null)
			{
				this.player.Stop();
				this.player.Release();
				this.player = null;
			}
		}

		~ExoPlayerWrapper()
		{
			this.Release();
		}

		public void OnPlayerStateChanged(bool playWhenReady, int playbackState)
		{
			// Only the ready state is acted on. Because the listener is removed afterwards, a
			// listener assigned after that point is stored but never called.
			if (playbackState != Player.StateReady)
			{
				return;
			}
			if (this._readyListener != null)
			{
                this._readyListener(this.xnaAudioPlayer);
			}
			this.player.RemoveListener(this);
		}

		/// <summary>
		/// These remaining callbacks are required by IPlayerEventListener and deliberately do
		/// nothing.
		/// </summary>
		public void OnLoadingChanged(bool isLoading)
		{
		}

		public void OnPlaybackParametersChanged(PlaybackParameters playbackParameters)
		{
		}

		public void OnPlayerError(ExoPlaybackException error)
		{
		}

		public void OnIsPlayingChanged(bool isPlaying)
		{
		}

		public void OnPositionDiscontinuity(int reason)
		{
		}

		public void OnRepeatModeChanged(int repeatMode)
		{
		}

		public void OnSeekProcessed()
		{
		}

		public void OnShuffleModeEnabledChanged(bool shuffleModeEnabled)
		{
		}

		public void OnTimelineChanged(Com.Google.Android.Exoplayer2.Timeline timeline, Java.Lang.Object manifest, int reason)
		{
		}

		public void OnTimelineRefreshed(Com.Google.Android.Exoplayer2.Timeline timeline, int reason)
		{
		}

		public void OnTracksChanged(Com.Google.Android.Exoplayer2.Source.TrackGroupArray p0, Com.Google.Android.Exoplayer2.Trackselection.TrackSelectionArray p1)
		{
		}
    }
}
