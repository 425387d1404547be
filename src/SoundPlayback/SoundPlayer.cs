/*
 * Plays one named sound: a handle is returned at once, and a background thread loads the audio.
 * The loader first tries a compressed PCM cache file in the app's cache directory. On a miss it
 * decodes the Ogg Vorbis asset with NVorbis, converts it to 16-bit PCM and writes the cache for
 * later runs. Play draws from a small pool of SoundEffectInstance objects in turn, so a sound can
 * overlap itself, and Volume, Pitch and IsLooped are applied to the current instance. A call to
 * Play that comes before loading has finished is saved in playPending, and the loader thread plays
 * it when it is done.
 */
using Utilities;
using ExtensionMethods;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Android.App;
using Android.Content;
using Android.OS;
using App.Options;
using AudioTracks;

namespace SoundPlayback
{
    partial class SoundPlayer : IAudioTrack, IDisposable
    {
        #region Внутренние поля

        protected string FileName;
        /// <summary>
        /// Pool of instances; its Capacity (5 or 1, set in LoadPlayer) is the most copies that can
        /// sound at once, and Play never adds past it.
        /// </summary>
        protected List<Microsoft.Xna.Framework.Audio.SoundEffectInstance> Instances;
        /// <summary>
        /// Slot in Instances that the next Play reuses once the pool is full.
        /// </summary>
        protected int nextIndex;
        protected Microsoft.Xna.Framework.Audio.SoundEffectInstance currentInstance;
        protected double StartTime;

        /// <summary>
        /// One entry for each file name being loaded by any player, so two threads never decode or
        /// write the same cache file at the same time.
        /// </summary>
        private static ConcurrentDictionary<string, bool> loadingFiles =
            new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Set by the loader thread; stays null until loading succeeds, after a failed load and
        /// after disposal.
        /// </summary>
        private Microsoft.Xna.Framework.Audio.SoundEffect soundEffect;
        private bool isLoading;
        private bool playPending;
        private bool isLooped;
        private float volume;
        private float pitch;
        private bool isSilent;

        #endregion

        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                // Clamped to 0..1, e.g. 1.5 is stored as 1 and -0.2 as 0. Only the current
                // instance changes now; Play gives the stored value to the next instance it
                // starts.
                if (value < 0f)
                {
                    value = 0f;
                }
                else if (value > 1f)
                {
                    value = 1f;
                }

                volume = value;

                if (currentInstance != null)
                {
                    currentInstance.Volume = value;
                }
            }
        }

        public bool IsLooped
        {
            get
            {
                return isLooped;
            }
            set
            {
                if (value == isLooped)
                {
                    return;
                }

                isLooped = value;

                if (currentInstance != null)
                {
                    currentInstance.IsLooped = value;
                }

                // Restarts playback under the new loop setting. If the sound is not loaded yet,
                // Play only marks playPending.
                Stop();
                Play();
            }
        }

        public float Pitch
        {
            get
            {
                return pitch;
            }
            set
            {
                pitch = value;

                if (currentInstance == null)
                {
                    return;
                }

                // The stored pitch is a ratio, and its natural log becomes the instance pitch,
                // clamped to -1..1: 1 gives 0 (no change), 2 gives about 0.69, 0.5 about -0.69,
                // and 0 gives negative infinity, which is clamped to -1.
                float b = ((float) Math.Log(value));
                if (b > 1f)
                {
                    b = 1f;
                }
                else if (b < -1f)
                {
                    b = -1f;
                }

                currentInstance.Pitch = b;
            }
        }

        public static IAudioTrack LoadPlayerRepeat(string path, int count)
        {
            // A repeat count above 1 allows overlapping copies; 1 or less gives a single instance
            // that restarts on each Play.
            return LoadPlayer(path, count > 1);
        }

        public static IAudioTrack LoadPlayer(string path, bool allowOverlap = true)
        {
            var player = new SoundPlayer();

            // Keeps only the bare file name and adds a fixed suffix, so every path to the same
            // sound maps to the same asset and cache entry.
            path = Path.GetFileNameWithoutExtension(path) + Resources.ResourceDecoder.ReadResourceString(32186);

            PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41618) + path);

            player.FileName = path;

            player.Instances = new List<SoundEffectInstance>(allowOverlap ? 5 : 1);

            // No instance exists yet, so these setters only store their values.
            player.Volume = 1f;

            player.Pitch = 1f;

            if (path.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(39314)))
            {
                PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41154));

                // A silent player never loads anything; Play returns at once and Duration stays 1.
                player.isSilent = true;

                return player;
            }

            PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41682) + path);

            player.isLoading = true;

            // isLoading and playPending are shared with the calling thread. If Play ran during
            // loading, this thread starts playback once soundEffect is set.
            new Thread(delegate ()
            {
                player.soundEffect = LoadSoundEffect(path);

                player.isLoading = false;

                if (player.playPending)
                {
                    player.playPending = false;

                    player.Play();
                }
            }).Start();

            return player;
        }

        public bool CheckIsPlaying()
        {
            return IsPlaying;
        }

        public bool IsPlaying
        {
            get
            {
                // Once an instance exists, its state is the answer. Before that, a play request
                // made while loading counts as playing, so callers do not start it again.
                if (currentInstance != null)
                {
                    return currentInstance.State == Microsoft.Xna.Framework.Audio.SoundState.Playing;
                }

                if (!isLoading)
                {
                    return false;
                }

                return playPending;
            }
        }

        public float Duration
        {
            get
            {
                if (soundEffect == null)
                {
                    // Fallback of one second while the sound is unloaded, silent, failed or
                    // disposed.
                    return 1f;
                }

                var totalTime =
                    soundEffect.Duration;

                // E.g. 1500 ms returns 1.5.
                return (float) (totalTime.TotalMilliseconds / 1000d);
            }
        }

        #region Внутренние методы

        public void Play()
        {
            if (isSilent)
            {
                return;
            }

            if (soundEffect == null)
            {
                // Saved for the loader thread to pick up once loading ends.
                playPending = true;

                return;
            }

            // Creates instances until the pool reaches Capacity, then reuses them in turn. With
            // Capacity 5, Plays 1 to 5 add slots 0 to 4, and Play 6 reuses slot 0, stopping it
            // first if it is still playing.
            if (Instances.Count < Instances.Capacity)
            {
                PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41714) + FileName);

                currentInstance = soundEffect.CreateInstance();
                if (currentInstance == null)
                {
                    PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41762) + FileName +
                                              Resources.ResourceDecoder.ReadResourceString(41778));

                    // Returns before nextIndex moves, so the next Play tries the same slot again.
                    return;
                }

                Instances.Add(currentInstance);
            }
            else
            {
                currentInstance = Instances[nextIndex];

                if (currentInstance != null && currentInstance.State == Microsoft.Xna.Framework.Audio.SoundState.Playing)
                {
                    currentInstance.Stop();
                }
            }

            if (currentInstance == null)
            {
                PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41842));

                return;
            }

            // Stays equal to Instances.Count while the pool fills, and reaches 0 when it becomes
            // full.
            nextIndex = (nextIndex + 1) % Instances.Capacity;

            // Sets the global master volume for all sound effects, not only this one.
            Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume = 1f;

            currentInstance.IsLooped = isLooped;

            currentInstance.Volume = volume;

            // Same log mapping and clamp as the Pitch setter.
            float b = ((float) Math.Log(pitch));
            if (b < -1f)
            {
                b = -1f;
            }
            else if (b > 1f)
            {
                b = 1f;
            }

            currentInstance.Pitch = b;

            try
            {
                currentInstance.Play();
            }
            catch (Exception ex)
            {
                PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41762) + FileName +
                                          Resources.ResourceDecoder.ReadResourceString(41886) + ex.Message);
            }
        }

        public void Stop()
        {
            // Cleared first so that a load still in progress will not start playback afterwards.
            playPending = false;

            // Instances are created only after soundEffect is loaded, so there is nothing to stop
            // before that.
            if (soundEffect == null || Instances == null)
            {
                return;
            }

            for (int i = 0; i < Instances.Count; i++)
            {
                var soundEffectInstance = Instances[i];
                if (soundEffectInstance != null && soundEffectInstance.State == Microsoft.Xna.Framework.Audio.SoundState.Playing)
                {
                    soundEffectInstance.Stop();
                }
            }
        }

        public void Dispose()
        {
            playPending = false;

            DisposeResources(true);

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Защищённые методы

        /// <summary>
        /// Does nothing when dispose is false. Otherwise it stops and disposes every instance and
        /// the effect, then nulls soundEffect so a later Play only sets playPending.
        /// </summary>
        protected void DisposeResources(bool dispose)
        {
            if (!dispose)
            {
                return;
            }

            PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41924) + FileName);

            Stop();

            if (Instances != null)
            {
                for (int i = 0; i < Instances.Count; i++)
                {
                    var soundEffectInstance = Instances[i];

                    if (soundEffectInstance != null)
                    {
                        soundEffectInstance.Dispose();
                    }
                }

                Instances.Clear();
            }

            if (soundEffect != null)
            {
                soundEffect.Dispose();
            }

            soundEffect = null;
        }

        #endregion

        #region Внутренние методы

        private static SoundEffect LoadSoundEffect(string fileName)
        {
            fileName = Path.GetFileNameWithoutExtension(fileName) + Resources.ResourceDecoder.ReadResourceString(32186);

            // Polls every 10 ms until no other thread holds this name. Each return below removes
            // the entry again.
            while (!loadingFiles.TryAdd(fileName, true))
            {
                PlatformHelper.LogMessage(fileName + Resources.ResourceDecoder.ReadResourceString(41998));

                Thread.Sleep(10);
            }

            string cachePath = Path.Combine(new ContextWrapper(DeviceReport.CurrentActivity).CacheDir.AbsolutePath, fileName);

            try
            {
                if (File.Exists(cachePath + Resources.ResourceDecoder.ReadResourceString(42016)))
                {
                    SoundEffect cachedResult = null;

                    // Cache layout, in gzip: 4-byte sample rate, 4-byte length of the PCM data in
                    // bytes (named totalSamples here), a channel-count byte, then the PCM bytes.
                    // The writer at the end must keep this order.
                    using (var br = new BinaryReader(new GZipStream(
                        File.Open(cachePath + Resources.ResourceDecoder.ReadResourceString(42016), FileMode.Open),
                        CompressionMode.Decompress)))
                    {
                        int sampleRate = br.ReadInt32();

                        int totalSamples = br.ReadInt32();

                        byte numChannels = br.ReadByte();

                        var array = br.ReadBytes(totalSamples);

                        cachedResult = new SoundEffect(array, sampleRate,
                            numChannels == 1 ? AudioChannels.Mono : AudioChannels.Stereo);
                    }

                    bool b;

                    loadingFiles.TryRemove(fileName, out b);

                    return cachedResult;
                }
            }
            catch
            {
            }

            byte[] output;

            int channels;

            int sampleRate2;

            long totalSamples2;

            SoundEffect result;

            using (var memoryStream = new MemoryStream())
            {
                try
                {
                    using (var binaryReader = new BinaryReader(Application.Context.Assets.Open(
                        Resources.ResourceDecoder.ReadResourceString(32198) + fileName)))
                    {
                        byte[] buffer;

                        buffer = new byte[32768];

                        int count;

                        // Copies the whole asset into memory in 32 KiB blocks.
                        while ((count = binaryReader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            memoryStream.Write(buffer, 0, count);
                        }
                    }
                }
                catch
                {
                    bool b;

                    loadingFiles.TryRemove(fileName, out b);

                    return null;
                }

                // Writing left the position at the end, so it is rewound before decoding.
                memoryStream.Position = 0L;

                try
                {

                using (var vorbisReader = new NVorbis.VorbisReader(memoryStream, true))
                {
                    channels = vorbisReader.Channels;

                    sampleRate2 = vorbisReader.SampleRate;

                    // TotalSamples counts frames per channel; times channels gives the number of
                    // interleaved floats.
                    totalSamples2 = vorbisReader.TotalSamples * channels; // чтобы был объём

                    float[] samples = new float[totalSamples2]; // итого в буфере

                    int offset = 0;

                    // Reads 0.2 s at a time, e.g. stereo at 44100 Hz gives 17640 floats.
                    int chunkSize = channels * sampleRate2 / 5;

                    if (chunkSize > totalSamples2)
                    {
                        chunkSize = (int) totalSamples2;
                    }

                    int read;

                    while ((read = vorbisReader.ReadSamples(samples, offset, chunkSize)) > 0)
                    {
                        offset += read;

                        // E.g. with a total of 40000: reads of 17640 reach 35280, the next chunk
                        // shrinks to 4720 to reach 40000, then the chunk becomes 0 and the loop
                        // stops once a read returns 0.
                        if (offset + chunkSize > totalSamples2)
                        {
                            chunkSize = (int) (totalSamples2 - offset); // уменьшает подгружаемый объём до остатка
                        }
                    }

                    output =
                        new byte[totalSamples2 *
                                 2L]; // итого в выходном буфере вдвое больше

                    for (long i = 0L; i < totalSamples2; i++)
                    {
                        // Scales -1..1 floats to 16-bit PCM in the machine's byte order, e.g. 0.5
                        // becomes 16384.
                        byte[] bytes = BitConverter.GetBytes((short) (samples[i] * 32768f));

                        output[i * 2L] = bytes[0];

                        output[i * 2L + 1L] = bytes[1];
                    }
                }

                result = new SoundEffect(output, sampleRate2, channels == 1 ? AudioChannels.Mono : AudioChannels.Stereo);
                }
                catch
                {
                    bool b;

                    loadingFiles.TryRemove(fileName, out b);

                    return null;
                }
            }

            try
            {
            using (var bw = new BinaryWriter(new GZipStream(
                File.Open(cachePath + Resources.ResourceDecoder.ReadResourceString(42016),
                    FileMode.Create),
                CompressionMode.Compress)))
            {
                // Header in the order the cache reader expects; the length is the byte count of
                // output.
                bw.Write((uint) sampleRate2);
                bw.Write((uint) output.Length);
                bw.Write((byte) channels);
                bw.Write(output);
            }
            }
            catch
            {
            }

            bool b2;
            loadingFiles.TryRemove(fileName, out b2);

            return result;
        }

        #endregion
    }
}
