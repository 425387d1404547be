/*
 * Plays one asset through its own Android SoundPool and keeps each asset's length, measured once
 * with a MediaPlayer, in a static cache keyed by asset name. Create sets volume and rate, builds a
 * pool suited to the running API level, opens the asset descriptor, takes the length from the
 * cache or measures it, and loads the descriptor into the pool. Play starts a stream, and when the
 * pool returns stream 0 because loading hasn't finished, a LoadCompleteListener calls Play again
 * once it has. IsPlaying is worked out from the wall-clock start time and the cached length, not
 * asked of the pool. Dispose stops playback and releases the pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Media;
using Android.OS;
using Resources;
using AudioTracks;
using SoundListeners;
using Utilities;

namespace SoundEffects
{
    /// <summary>
    /// A sound effect played through an Android <see cref="SoundPool"/>.
    /// </summary>
    internal class SoundEffect2 : IAudioTrack, IDisposable
    {
        protected string AssetName;
        protected int Priority;
        protected double Offset;

        /// <summary>
        /// Null means stopped: Play sets it and Stop clears it.
        /// </summary>
        private DateTime? startTime;
        private bool looping;
        private float volume;
        private float rate;
        private int soundId;
        private int duration;
        /// <summary>
        /// Zero means there is no active stream, and SetVolume, SetRate and Stop all check for
        /// that.
        /// </summary>
        private int streamId;
        private bool disposed;
        private SoundPool pool;

        /// <summary>
        /// Durations of already measured assets, in milliseconds.
        /// </summary>
        private static Dictionary<string, int> durationCache = new Dictionary<string, int>(200);

        private static Dictionary<string, SoundPool> poolCache = new Dictionary<string, SoundPool>();

        public SoundEffect2()
        {
        }

        public static void ClearCache()
        {
            poolCache.Clear();
        }

        protected void InitializePool()
        {
            if (pool != null)
            {
                return;
            }

            // SoundPool.Builder and AudioAttributes only exist from Lollipop on, so older devices
            // use the three-argument constructor.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                CreateLegacyPool();
            }
            else
            {
                CreatePoolWithAttributes();
            }
        }

        protected void CreatePoolWithAttributes()
        {
            var attributes = new AudioAttributes.Builder()
                .SetUsage(AudioUsageKind.Media)
                .SetContentType(AudioContentType.Music)
                .Build();
            pool = new SoundPool.Builder()
                .SetAudioAttributes(attributes)
                .SetMaxStreams(5)
                .Build();
        }

        protected void CreateLegacyPool()
        {
            pool = new SoundPool(5, Android.Media.Stream.Music, 0);
        }

        public float GetVolume()
        {
            return volume;
        }

        public void SetVolume(float value)
        {
            // Example: 1.5 is stored as 0.99 and -0.2 as 0, so Create's SetVolume(1f) stores 0.99.
            if (value > 0.99)
            {
                value = 0.99f;
            }
            else if (value < 0f)
            {
                value = 0f;
            }

            volume = value;
            // With no stream yet, only the field changes, and Play passes it later as both the
            // left and right volume.
            if (streamId != 0)
            {
                pool.SetVolume(streamId, volume, volume);
            }
        }

        public bool GetLooping()
        {
            return looping;
        }

        public void SetLooping(bool value)
        {
            // The loop mode is fixed when Play starts a stream, so a change restarts playback,
            // which also starts an effect that was stopped.
            if (value != looping)
            {
                looping = value;
                Stop();
                Play();
            }
        }

        /// <summary>
        /// Length of the sound in milliseconds.
        /// </summary>
        public float Duration
        {
            get { return duration; }
        }

        public float GetRate()
        {
            return rate;
        }

        public void SetRate(float value)
        {
            rate = value;
            // A live stream is updated at once; otherwise the value is only stored.
            if (streamId != 0)
            {
                pool.SetRate(streamId, rate);
            }
        }

        public static SoundEffect2 CreateWithLoopFlag(string assetName, int loopCount)
        {
            // A loop count of 0 or 1 gives a non-looping effect, and 2 or more gives a looping
            // one.
            return Create(assetName, loopCount > 1);
        }

        public static SoundEffect2 Create(string assetName, bool loop = true)
        {
            var effect = new SoundEffect2();
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(42028) + assetName);
            effect.AssetName = assetName;
            effect.SetVolume(1f);
            effect.SetRate(1f);
            effect.startTime = null;
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(41682) + assetName);
            effect.InitializePool();

            var assets = Application.Context.Assets;
            Android.Content.Res.AssetFileDescriptor descriptor = null;
            try
            {
                // Only the bare file name goes between the two resource strings, so "a/b.wav"
                // contributes "b".
                descriptor = assets.OpenFd(ResourceDecoder.ReadResourceString(32198) + Path.GetFileNameWithoutExtension(assetName) + ResourceDecoder.ReadResourceString(32186));
                // A missing key leaves duration at 0, which sends control into the measuring block
                // below.
                durationCache.TryGetValue(assetName, out effect.duration);

                if (effect.duration == 0)
                {
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(42068) + assetName);
                    // The player reads the same descriptor range the pool will load, and its
                    // result is cached so later effects for this asset skip it.
                    using (var player = new MediaPlayer())
                    {
                        player.Reset();
                        player.SetDataSource(descriptor.FileDescriptor, descriptor.StartOffset, descriptor.Length);
                        player.Prepare();
                        effect.duration = player.Duration;
                        durationCache[assetName] = player.Duration;
                        player.Release();
                    }
                }

                // Loading is asynchronous, so Play may run before the sample is ready.
                effect.soundId = effect.pool.Load(descriptor, 1);
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the effect is still returned, possibly with
                // soundId and duration left at 0.
                PlatformHelper.LogMessage(ex.Message);
            }
            finally
            {
                if (descriptor != null)
                {
                    descriptor.Close();
                }
            }

            return effect;
        }

        public bool GetIsPlaying()
        {
            return IsPlaying;
        }

        public bool IsPlaying
        {
            get
            {
                if (!startTime.HasValue)
                {
                    return false;
                }

                // A looping effect counts as playing until Stop.
                if (looping)
                {
                    return true;
                }

                DateTime now = DateTime.Now;
                TimeSpan elapsed = now.Subtract(startTime.Value);
                // Example: with duration 1500, a start 1.2 s ago gives true and one 1.6 s ago
                // gives false.
                return elapsed.TotalMilliseconds < duration;
            }
        }

        public void Play()
        {
            // After Dispose the pool is null, so this returns early.
            if (pool == null)
            {
                return;
            }

            // A loop value of -1 repeats until stopped and 0 plays once.
            streamId = pool.Play(soundId, volume, volume, 1, looping ? -1 : 0, 1f);
            if (streamId == 0)
            {
                // Not loaded yet; play as soon as loading completes.
                var listener = new LoadCompleteListener();
                listener.Owner = this;
                // The pool holds one listener, which is replaced on each call, and its callback
                // runs Play again.
                pool.SetOnLoadCompleteListener(listener);
            }

            // This is set even when no stream started yet, so IsPlaying counts from the request.
            startTime = DateTime.Now;
        }

        public void Stop()
        {
            // Cleared first so IsPlaying reports false even if the pool call throws.
            startTime = null;
            try
            {
                if (streamId != 0)
                {
                    pool.Stop(streamId);
                }
                else
                {
                    // With no stream, removing the listener stops a later load completion from
                    // starting playback.
                    pool.SetOnLoadCompleteListener(null);
                }
            }
            catch (Exception ex)
            {
                PlatformHelper.LogMessage(ex.Message);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does any work, and when disposing is false only the flag is set.
            if (disposed)
            {
                return;
            }

            if (disposing && pool != null)
            {
                PlatformHelper.LogMessage(string.Concat(ResourceDecoder.ReadResourceString(42112), AssetName));
                Stop();
                SoundPool soundPool = pool;
                if (soundPool != null)
                {
                    soundPool.Release();
                }

                // A null pool makes any later Play return without doing anything.
                pool = null;
            }

            disposed = true;
        }
    }
}
