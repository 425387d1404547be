// Stand-in support for the Android.Media players: a sound's play state on the host clock (as Xna's SoundEffect keeps it), its length decoded from the asset.
using System;
using System.Collections.Generic;
using System.Globalization;
using StandIns;

namespace Android.Media
{
    /// <summary>
    /// One sound playing on StandIns.HostClock: started at a time, from a position, at a rate; it plays until its length has
    /// run (then a completion is due, for the owner's next pump to take) unless it loops.
    /// </summary>
    internal sealed class Playback
    {
        static readonly Dictionary<string, double> lengths = new Dictionary<string, double>();

        internal readonly string Name;
        internal readonly double Length;
        internal bool Looping;
        internal float Volume { get; private set; } = 1f;
        internal double EndedAt;

        float rate = 1f;
        bool playing;
        bool completionDue;
        double startedAt;
        double startPosition;

        internal Playback(string name, double length)
        {
            Name = name;
            Length = length;
        }

        /// <summary>The sound of the file at path, named as NameOf names it; Java.IO.IOException if it is not a sound the host can read.</summary>
        internal Playback(string path) : this(NameOf(path), LengthOf(path))
        {
        }

        /// <summary>The length in seconds of the Ogg Vorbis file at path (decoded with NVorbis); Java.IO.IOException if it is not one.</summary>
        static double LengthOf(string path)
        {
            lock (lengths)
            {
                double length;
                if (lengths.TryGetValue(path, out length))
                    return length;
                try
                {
                    using (var reader = new NVorbis.VorbisReader(path))
                        length = reader.TotalTime.TotalSeconds;
                }
                catch (Exception e)
                {
                    throw new Java.IO.IOException("Prepare failed.: status=0x1 (" + path + ": " + e.Message + ")");
                }
                lengths[path] = length;
                return length;
            }
        }

        /// <summary>The asset path of a file under the assets folder, for the log; other files by their full path.</summary>
        static string NameOf(string path)
        {
            string root = System.IO.Path.GetFullPath(HostEnvironment.AssetsRoot);
            string full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal) ? full.Substring(root.Length).TrimStart('/', '\\').Replace('\\', '/') : full;
        }

        internal bool IsPlaying
        {
            get
            {
                Update();
                return playing;
            }
        }

        /// <summary>Seconds into the sound.</summary>
        internal double Position
        {
            get
            {
                Update();
                if (!playing)
                    return startPosition;
                double position = startPosition + (HostClock.Now - startedAt) * rate;
                return Looping && Length > 0 ? position % Length : Math.Min(position, Length);
            }
        }

        internal float Rate
        {
            get { return rate; }
            set
            {
                startPosition = Position;
                startedAt = HostClock.Now;
                rate = value;
            }
        }

        /// <summary>Starts (or resumes) playing at the given clock time; a sound that had ended starts over.</summary>
        internal void Start(double at)
        {
            Update();
            if (playing)
                return;
            if (startPosition >= Length)
                startPosition = 0;
            startedAt = at;
            playing = true;
            completionDue = false;
        }

        internal void Pause()
        {
            startPosition = Position;
            playing = false;
        }

        /// <summary>Paused part-way (not stopped, not run to its end).</summary>
        bool Held
        {
            get { return !IsPlaying && startPosition > 0 && startPosition < Length; }
        }

        /// <summary>Starts or resumes the sound now, and records it (in the words Xna's SoundEffectInstance stand-in uses).</summary>
        internal void Play()
        {
            if (IsPlaying)
                return;
            bool resuming = Held;
            Start(HostClock.Now);
            if (!playing)
                return;
            HostLog.Write(resuming ? "sound resume: " + Name : string.Format(CultureInfo.InvariantCulture,
                "sound start: {0} ({1:0.##} s{2}, volume {3:0.##})", Name, Length, Looping ? ", looped" : "", Volume));
        }

        internal void Hold()
        {
            if (!IsPlaying)
                return;
            Pause();
            HostLog.Write("sound pause: " + Name);
        }

        /// <summary>Stops a playing or paused sound; it starts over when played again.</summary>
        internal void End()
        {
            bool heard = IsPlaying || Held;
            playing = false;
            startPosition = 0;
            if (heard)
                HostLog.Write("sound stop: " + Name);
        }

        internal void SetVolume(float volume)
        {
            volume = Math.Max(0f, Math.Min(volume, 1f));
            if (volume != Volume && IsPlaying)
                HostLog.Write(string.Format(CultureInfo.InvariantCulture, "sound volume {0:0.##}: {1}", volume, Name));
            Volume = volume;
        }

        internal void Seek(double seconds)
        {
            startPosition = Math.Max(0, Math.Min(seconds, Length));
            startedAt = HostClock.Now;
            HostLog.Write(string.Format(CultureInfo.InvariantCulture, "sound seek {0:0.##} s: {1}", startPosition, Name));
        }

        /// <summary>Starts at the clock time a player before it ended (a next player taking over without a gap), and records it.</summary>
        internal void Continue(double at)
        {
            Start(at);
            HostLog.Write(string.Format(CultureInfo.InvariantCulture, "sound start: {0} ({1:0.##} s, gapless, volume {2:0.##})", Name, Length, Volume));
        }

        void Update()
        {
            if (!playing || Looping)
                return;
            double end = startedAt + (Length - startPosition) / rate;
            if (HostClock.Now < end)
                return;
            playing = false;
            startPosition = Length;
            EndedAt = end;
            completionDue = true;
        }

        /// <summary>True once after the sound has run to its end (for the owner's pump to deliver the completion).</summary>
        internal bool TakeCompletion()
        {
            if (IsPlaying || !completionDue)
                return false;
            completionDue = false;
            return true;
        }
    }

    /// <summary>A player with callbacks (completion, load done, ready) that Android delivers later on the app's main thread: StandIns.AndroidSystem.Pump delivers them.</summary>
    internal interface IPumped
    {
        void Pump();
    }

    internal static class MediaEvents
    {
        static readonly List<IPumped> active = new List<IPumped>();

        internal static void Add(IPumped player)
        {
            lock (active)
            {
                if (!active.Contains(player))
                    active.Add(player);
            }
        }

        internal static void Remove(IPumped player)
        {
            lock (active)
                active.Remove(player);
        }

        internal static void Pump()
        {
            IPumped[] players;
            lock (active)
                players = active.ToArray();
            foreach (IPumped player in players)
                player.Pump();
        }
    }
}
