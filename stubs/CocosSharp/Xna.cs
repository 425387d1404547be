// Stand-in for the Microsoft.Xna.Framework part that MonoGame for Android gives CocosSharp: vectors, Color, textures, sound effects (timed on the host clock), the back button.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using StandIns;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
    }

    public struct Vector3
    {
    }

    /// <summary>Four bytes in memory: R, G, B, A.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Color
    {
        byte r, g, b, a;

        public byte A
        {
            get { return a; }
        }
    }

    public enum PlayerIndex
    {
        One
    }

    public class GraphicsDeviceManager
    {
        internal GraphicsDeviceManager()
        {
            GraphicsDevice = new Graphics.GraphicsDevice();
        }

        public Graphics.GraphicsDevice GraphicsDevice { get; }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        internal GraphicsDevice()
        {
        }
    }

    public enum SurfaceFormat
    {
        Color,
        Bgr565
    }

    /// <summary>Pixels kept in memory: 4 bytes a pixel (R, G, B, A) for Color, 2 for Bgr565.</summary>
    public class Texture2D
    {
        readonly byte[] data;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipmap, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            data = new byte[width * height * (format == SurfaceFormat.Bgr565 ? 2 : 4)];
        }

        internal int Width { get; }

        internal int Height { get; }

        public void GetData<T>(T[] data) where T : struct
        {
            Span<byte> target = MemoryMarshal.AsBytes(data.AsSpan());
            int length = Math.Min(target.Length, this.data.Length);
            this.data.AsSpan(0, length).CopyTo(target);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(data, 0, data.Length);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            ReadOnlySpan<byte> source = MemoryMarshal.AsBytes(data.AsSpan(startIndex, elementCount));
            int length = Math.Min(source.Length, this.data.Length);
            source.Slice(0, length).CopyTo(this.data);
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioChannels
    {
        Mono = 1,
        Stereo = 2
    }

    public enum SoundState
    {
        Playing,
        Stopped
    }

    /// <summary>16-bit PCM; its Duration follows from the length, rate and channels.</summary>
    public sealed class SoundEffect : IDisposable
    {
        static float masterVolume = 1;

        public SoundEffect(byte[] buffer, int sampleRate, AudioChannels channels)
        {
            Duration = TimeSpan.FromSeconds((double)buffer.Length / (2 * (int)channels * sampleRate));
        }

        public TimeSpan Duration { get; }

        public static float MasterVolume
        {
            get { return masterVolume; }
            set
            {
                if (masterVolume != value)
                    HostLog.Write(string.Format(CultureInfo.InvariantCulture, "sound master volume {0:0.##}", value));
                masterVolume = value;
            }
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(this);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Playing from Play() until its sound's Duration has run on the host clock (forever when looped).</summary>
    public class SoundEffectInstance : IDisposable
    {
        readonly SoundEffect effect;
        float volume = 1;
        bool playing;
        double startedAt;

        internal SoundEffectInstance(SoundEffect effect)
        {
            this.effect = effect;
        }

        public virtual bool IsLooped { get; set; }

        public float Pitch { get; set; }

        public float Volume
        {
            get { return volume; }
            set
            {
                if (volume != value && State == SoundState.Playing)
                    HostLog.Write(string.Format(CultureInfo.InvariantCulture, "sound volume {0:0.##}", value));
                volume = value;
            }
        }

        public virtual SoundState State
        {
            get
            {
                if (playing && (IsLooped || HostClock.Now - startedAt < effect.Duration.TotalSeconds))
                    return SoundState.Playing;
                return SoundState.Stopped;
            }
        }

        public virtual void Play()
        {
            if (State == SoundState.Playing)
                return;
            playing = true;
            startedAt = HostClock.Now;
            HostLog.Write(string.Format(CultureInfo.InvariantCulture, "sound start ({0:0.##} s{1}, volume {2:0.##})",
                effect.Duration.TotalSeconds, IsLooped ? ", looped" : "", volume));
        }

        public virtual void Stop()
        {
            if (State == SoundState.Stopped)
                return;
            playing = false;
            HostLog.Write("sound stop");
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct GamePadButtons
    {
        internal GamePadButtons(ButtonState back)
        {
            Back = back;
        }

        public ButtonState Back { get; }
    }

    public struct GamePadState
    {
        internal GamePadState(GamePadButtons buttons)
        {
            Buttons = buttons;
        }

        public GamePadButtons Buttons { get; }
    }

    /// <summary>Android's back button arrives as the gamepad's Back button (the host sets StandIns.HostInput.BackPressed).</summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState(new GamePadButtons(HostInput.BackPressed ? ButtonState.Pressed : ButtonState.Released));
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>Only so that `using Microsoft.Xna.Framework.Media;` compiles: the game takes nothing from this namespace.</summary>
    public sealed class MediaQueue
    {
    }
}
