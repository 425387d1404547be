// Stand-in for Xamarin.Android's Android.Media.MediaPlayer: plays an asset's sound on the host clock, with looping, volume, position, completion and a next player.
using Android.Content;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object, IPumped
    {
        string source;
        Playback playback;
        bool looping;
        float volume = 1f;
        MediaPlayer next;
        IOnCompletionListener completionListener;

        public MediaPlayer()
        {
        }

        /// <summary>A player for a raw resource: the host's app ships no raw resources, so there is none (null, as Android answers when creation fails).</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            return null;
        }

        public virtual void Reset()
        {
            Stop();
            source = null;
            playback = null;
        }

        public virtual void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            source = fd.Path;
        }

        /// <summary>Decodes the source's length; Java.IO.IOException if it is not a sound the host can read.</summary>
        public virtual void Prepare()
        {
            if (source == null)
                throw new Java.Lang.IllegalStateException("prepare called in state 1");
            playback = new Playback(source) { Looping = looping };
            playback.SetVolume(volume);
        }

        public virtual void Start()
        {
            Prepared("start").Play();
            if (playback.IsPlaying)
                MediaEvents.Add(this);
        }

        public virtual void Pause()
        {
            Prepared("pause").Hold();
        }

        public virtual void SeekTo(int msec)
        {
            Prepared("seekTo").Seek(msec / 1000.0);
        }

        public virtual void Release()
        {
            Stop();
            playback = null;
            source = null;
            next = null;
            completionListener = null;
        }

        public virtual void SetNextMediaPlayer(MediaPlayer next)
        {
            this.next = next;
        }

        public virtual void SetOnCompletionListener(IOnCompletionListener listener)
        {
            completionListener = listener;
        }

        public virtual void SetVolume(float leftVolume, float rightVolume)
        {
            volume = (leftVolume + rightVolume) / 2;
            if (playback != null)
                playback.SetVolume(volume);
        }

        public virtual bool IsPlaying
        {
            get { return playback != null && playback.IsPlaying; }
        }

        public virtual bool Looping
        {
            get { return looping; }
            set
            {
                looping = value;
                if (playback != null)
                    playback.Looping = value;
            }
        }

        /// <summary>Milliseconds into the sound.</summary>
        public virtual int CurrentPosition
        {
            get { return playback == null ? 0 : (int)(playback.Position * 1000); }
        }

        /// <summary>The sound's length in milliseconds; -1 before it is prepared.</summary>
        public virtual int Duration
        {
            get { return playback == null ? -1 : (int)(playback.Length * 1000); }
        }

        Playback Prepared(string call)
        {
            if (playback == null)
                throw new Java.Lang.IllegalStateException(call + " called in an unprepared state");
            return playback;
        }

        void Stop()
        {
            if (playback != null)
                playback.End();
            MediaEvents.Remove(this);
        }

        /// <summary>When the sound has run to its end: the next player (if set) goes on from that moment, then the completion listener hears of it.</summary>
        void IPumped.Pump()
        {
            if (playback == null || !playback.TakeCompletion())
                return;
            MediaEvents.Remove(this);
            if (next != null && next.playback != null)
            {
                next.playback.Continue(playback.EndedAt);
                MediaEvents.Add(next);
            }
            completionListener?.OnCompletion(this);
        }

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }
    }
}
