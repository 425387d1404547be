// Stand-in for the ExoPlayer 2 binding (Com.Google.Android.Exoplayer2.*): a player of one media source that plays on the host clock like MediaPlayer.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Media;

namespace Com.Google.Android.Exoplayer2
{
    public abstract class Player
    {
        public const int RepeatModeAll = 2;
        public const int StateIdle = 1;
        public const int StateReady = 3;
        public const int StateEnded = 4;
    }

    public interface IPlayerEventListener
    {
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);

        void OnPlayerError(ExoPlaybackException error);
    }

    public class ExoPlaybackException : Java.Lang.Throwable
    {
        internal ExoPlaybackException(string message) : base(message)
        {
        }
    }

    public class PlaybackParameters : Java.Lang.Object
    {
    }

    public abstract class Timeline : Java.Lang.Object
    {
    }

    public static class ExoPlayerFactory
    {
        public static SimpleExoPlayer NewSimpleInstance(Context context, Trackselection.ITrackSelector trackSelector)
        {
            return new SimpleExoPlayer();
        }
    }

    /// <summary>
    /// Prepare(source) reads the source's length; the player is ready at the next pump (listeners hear StateReady) and plays
    /// while PlayWhenReady; RepeatModeAll loops; without it the player ends (StateEnded) when the sound has run.
    /// </summary>
    public class SimpleExoPlayer : Java.Lang.Object, IPumped
    {
        readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();
        Source.ExtractorMediaSource source;
        Playback playback;
        int state = Player.StateIdle;
        bool playWhenReady;
        int repeatMode;
        float volume = 1f;

        internal SimpleExoPlayer()
        {
        }

        public virtual void AddListener(IPlayerEventListener listener)
        {
            listeners.Add(listener);
        }

        public virtual void RemoveListener(IPlayerEventListener listener)
        {
            listeners.Remove(listener);
        }

        public virtual void Prepare(Source.IMediaSource mediaSource)
        {
            Stop();
            source = (Source.ExtractorMediaSource)mediaSource;
            MediaEvents.Add(this);
        }

        public virtual bool PlayWhenReady
        {
            get { return playWhenReady; }
            set
            {
                playWhenReady = value;
                Update();
            }
        }

        public virtual int RepeatMode
        {
            get { return repeatMode; }
            set
            {
                repeatMode = value;
                if (playback != null)
                    playback.Looping = value == Player.RepeatModeAll;
            }
        }

        public virtual float Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                if (playback != null)
                    playback.SetVolume(value);
            }
        }

        /// <summary>Milliseconds into the sound.</summary>
        public virtual long CurrentPosition
        {
            get { return playback == null ? 0 : (long)(playback.Position * 1000); }
        }

        /// <summary>The sound's length in milliseconds; C.TIME_UNSET before the player is ready.</summary>
        public virtual long Duration
        {
            get { return playback == null ? -9223372036854775807L : (long)(playback.Length * 1000); }
        }

        public virtual void SeekTo(long positionMs)
        {
            if (playback == null)
                return;
            playback.Seek(positionMs / 1000.0);
            if (state == Player.StateEnded)
                SetState(Player.StateReady);
            Update();
        }

        public virtual void Stop()
        {
            if (playback != null)
                playback.End();
            playback = null;
            source = null;
            MediaEvents.Remove(this);
            SetState(Player.StateIdle);
        }

        public virtual void Release()
        {
            Stop();
            listeners.Clear();
        }

        /// <summary>Plays exactly while ready and PlayWhenReady.</summary>
        void Update()
        {
            if (playback == null || state != Player.StateReady)
                return;
            if (playWhenReady && !playback.IsPlaying)
                playback.Play();
            else if (!playWhenReady)
                playback.Hold();
        }

        void SetState(int newState)
        {
            if (newState == state)
                return;
            state = newState;
            foreach (IPlayerEventListener listener in listeners.ToArray())
                listener.OnPlayerStateChanged(playWhenReady, state);
        }

        void IPumped.Pump()
        {
            if (source != null && playback == null)
            {
                try
                {
                    string path = source.Path();
                    playback = new Playback(path) { Looping = repeatMode == Player.RepeatModeAll };
                    playback.SetVolume(volume);
                }
                catch (Exception e) when (e is Java.IO.IOException || e is Java.Lang.SecurityException)
                {
                    source = null;
                    MediaEvents.Remove(this);
                    foreach (IPlayerEventListener listener in listeners.ToArray())
                        listener.OnPlayerError(new ExoPlaybackException(e.Message));
                    return;
                }
                SetState(Player.StateReady);
                Update();
            }
            else if (playback != null && playback.TakeCompletion())
                SetState(Player.StateEnded);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource
    {
    }

    /// <summary>A media file by URI: asset:///path and file:///android_asset/path are assets, file:///path a file, content://… via the content resolver.</summary>
    public class ExtractorMediaSource : Java.Lang.Object, IMediaSource
    {
        readonly global::Android.Net.Uri uri;

        ExtractorMediaSource(global::Android.Net.Uri uri)
        {
            this.uri = uri;
        }

        internal string Path()
        {
            string text = uri.ToString();
            const string androidAsset = "file:///android_asset/";
            if (text.StartsWith("asset:///", StringComparison.Ordinal))
                return global::Android.Content.Res.AssetManager.PathOf(text.Substring("asset:///".Length));
            if (text.StartsWith(androidAsset, StringComparison.Ordinal))
                return global::Android.Content.Res.AssetManager.PathOf(text.Substring(androidAsset.Length));
            if (text.StartsWith("file://", StringComparison.Ordinal))
                return text.Substring("file://".Length);
            using (var stream = (System.IO.FileStream)global::Android.Content.ContentResolver.Instance.OpenInputStream(uri))
                return stream.Name;
        }

        public class Factory : Java.Lang.Object
        {
            public Factory(Upstream.IDataSourceFactory f)
            {
            }

            public ExtractorMediaSource CreateMediaSource(global::Android.Net.Uri uri)
            {
                return new ExtractorMediaSource(uri);
            }
        }
    }

    public class TrackGroupArray : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public interface ITrackSelector
    {
    }

    public interface ITrackSelectionFactory
    {
    }

    public class DefaultTrackSelector : Java.Lang.Object, ITrackSelector
    {
        public DefaultTrackSelector(ITrackSelectionFactory f)
        {
        }
    }

    public class FixedTrackSelection : Java.Lang.Object
    {
        public class Factory : Java.Lang.Object, ITrackSelectionFactory
        {
            public Factory()
            {
            }
        }
    }

    public class TrackSelectionArray : Java.Lang.Object
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IDataSourceFactory
    {
    }

    public class DefaultDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public DefaultDataSourceFactory(global::Android.Content.Context context, string userAgent)
        {
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public class Util : Java.Lang.Object
    {
        /// <summary>"app/version (Linux;Android sdk) ExoPlayerLib", as ExoPlayer builds it.</summary>
        public static string GetUserAgent(global::Android.Content.Context context, string applicationName)
        {
            var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            return applicationName + "/" + info.VersionName + " (Linux;Android " + StandIns.HostEnvironment.SdkInt + ") ExoPlayerLib";
        }
    }
}
