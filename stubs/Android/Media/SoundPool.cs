// Stand-in for Xamarin.Android's Android.Media.SoundPool: loads asset sounds (done at the next pump, as Android loads them in the background) and plays streams of them on the host clock.
using System.Collections.Generic;
using Android.Content.Res;

namespace Android.Media
{
    public class SoundPool : Java.Lang.Object, IPumped
    {
        readonly Dictionary<int, string> loading = new Dictionary<int, string>();
        readonly Dictionary<int, Playback> samples = new Dictionary<int, Playback>();
        readonly Dictionary<int, Playback> streams = new Dictionary<int, Playback>();
        int lastSample;
        int lastStream;
        IOnLoadCompleteListener loadListener;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        /// <summary>A sample id at once; the sound can be played once it has loaded (the listener hears of it at the next pump).</summary>
        public virtual int Load(AssetFileDescriptor afd, int priority)
        {
            lock (loading)
            {
                loading[++lastSample] = afd.FileDescriptor.Path;
                MediaEvents.Add(this);
                return lastSample;
            }
        }

        /// <summary>A stream id, or 0 if the sample has not loaded (yet). loop: -1 forever, n: n more times; rate 0.5 to 2.</summary>
        public virtual int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            Playback sample;
            if (!samples.TryGetValue(soundID, out sample))
                return 0;
            var stream = new Playback(sample.Name, loop < 0 ? sample.Length : sample.Length * (loop + 1))
            {
                Looping = loop < 0,
                Rate = Clamped(rate)
            };
            stream.SetVolume((leftVolume + rightVolume) / 2);
            stream.Play();
            streams[++lastStream] = stream;
            MediaEvents.Add(this);
            return lastStream;
        }

        public virtual void Stop(int streamID)
        {
            Playback stream;
            if (!streams.TryGetValue(streamID, out stream))
                return;
            stream.End();
            streams.Remove(streamID);
        }

        public virtual void SetVolume(int streamID, float leftVolume, float rightVolume)
        {
            Playback stream;
            if (streams.TryGetValue(streamID, out stream))
                stream.SetVolume((leftVolume + rightVolume) / 2);
        }

        public virtual void SetRate(int streamID, float rate)
        {
            Playback stream;
            if (streams.TryGetValue(streamID, out stream))
                stream.Rate = Clamped(rate);
        }

        /// <summary>A playback rate within what SoundPool allows (0.5 to 2).</summary>
        static float Clamped(float rate)
        {
            return System.Math.Max(0.5f, System.Math.Min(rate, 2f));
        }

        public virtual void SetOnLoadCompleteListener(IOnLoadCompleteListener listener)
        {
            loadListener = listener;
        }

        public virtual void Release()
        {
            foreach (int id in new List<int>(streams.Keys))
                Stop(id);
            lock (loading)
                loading.Clear();
            samples.Clear();
            MediaEvents.Remove(this);
        }

        /// <summary>Finishes the loads (status 0, or 1 if the file is not a sound the host can read) and forgets streams that ended.</summary>
        void IPumped.Pump()
        {
            Dictionary<int, string> loaded;
            lock (loading)
            {
                loaded = new Dictionary<int, string>(loading);
                loading.Clear();
            }
            foreach (var load in loaded)
            {
                int status = 0;
                try
                {
                    samples[load.Key] = new Playback(load.Value);
                }
                catch (Java.IO.IOException)
                {
                    status = 1;
                }
                loadListener?.OnLoadComplete(this, load.Key, status);
            }
            foreach (var stream in new List<KeyValuePair<int, Playback>>(streams))
            {
                if (!stream.Value.IsPlaying)
                    streams.Remove(stream.Key);
            }
        }

        public interface IOnLoadCompleteListener
        {
            void OnLoadComplete(SoundPool soundPool, int sampleId, int status);
        }

        public class Builder : Java.Lang.Object
        {
            int maxStreams = 1;

            public Builder()
            {
            }

            public virtual Builder SetAudioAttributes(AudioAttributes a)
            {
                return this;
            }

            public virtual Builder SetMaxStreams(int n)
            {
                maxStreams = n;
                return this;
            }

            public virtual SoundPool Build()
            {
                return new SoundPool(maxStreams, Stream.Music, 0);
            }
        }
    }

    public class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder()
            {
            }

            public virtual Builder SetUsage(AudioUsageKind u)
            {
                return this;
            }

            public virtual Builder SetContentType(AudioContentType c)
            {
                return this;
            }

            public virtual AudioAttributes Build()
            {
                return new AudioAttributes();
            }
        }
    }

    /// <summary>The audio stream a sound plays on.</summary>
    public enum Stream
    {
        Music = 3
    }

    public enum AudioUsageKind
    {
        Media = 1
    }

    public enum AudioContentType
    {
        Music = 2
    }
}
