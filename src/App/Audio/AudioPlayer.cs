/*
 * Wraps one playback player for a single buffered sound. LoadFile swaps in a looping player built
 * from a file name, and Play starts it. Play then hands the sound to a one-shot ready callback,
 * which readyListener either runs at once or stores until then. A file name matching a marker read
 * from resources makes the player silent.
 */
using System;
using Android.Content.Res;
using BufferedMedia;
using Audio;
using Resources;
using Utilities;
using PlaybackPlayer = App.Playback.AudioPlayer;

namespace App.Audio
{
	internal class AudioPlayer : IAudioPlayer
	{
		public Action<BufferedMediaExo> readyListener
		{
			set
			{
				// If already playing, the callback runs immediately with the sound; otherwise it
				// replaces any stored callback.
				if (IsPlaying)
				{
					value(sound);
					return;
				}
				onReady = value;
			}
		}

		public void Release()
		{
			player.Dispose();
		}

		public float Volume
		{
			get
			{
				return volume;
			}
			set
			{
				// Negative values clamp to zero (for example, -0.5 becomes 0); there is no upper
				// clamp, and the player is updated only on change.
				if (value < 0f)
				{
					value = 0f;
				}
				if (volume != value)
				{
					volume = value;
					player.Volume = volume;
				}
			}
		}

		public float NumberOfLoops
		{
			get
			{
				return numberOfLoops;
			}
			set
			{
				numberOfLoops = value;
			}
		}

		public bool EnableRate
		{
			get
			{
				return enableRate;
			}
			set
			{
				enableRate = value;
			}
		}

		public bool IsPlaying
		{
			get
			{
				return player.IsPlaying;
			}
		}

		public AudioPlayer(BufferedMediaExo sound)
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(41546));
			player = new PlaybackPlayer();
			volume = 1f;
			this.sound = sound;
		}

		public void LoadFile(string fileName)
		{
			_ = Android.App.Application.Context.Assets;
			// When silent, Play skips the player and Duration reports 1 instead of asking the
			// player.
			if (fileName.Equals(ResourceDecoder.ReadResourceString(39314)))
			{
				isSilent = true;
			}
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39244) + fileName);
			this.fileName = fileName;
			// Looping is always enabled here, whatever NumberOfLoops holds.
			player = PlaybackPlayer.Create(fileName, false);
			player.Looping = true;
		}

		public float CurrentTime
		{
			get
			{
				return 0f;
			}
			set
			{
			}
		}

		public float Duration
		{
			get
			{
				if (!isSilent)
				{
					return player.Duration;
				}
				return 1f;
			}
		}

		public void Play()
		{
			if (IsPlaying)
			{
				return;
			}
			shouldPlay = true;
			if (!isSilent)
			{
				player.Play();
			}
			// The callback fires even for silent files, then is cleared so later Play calls do not
			// repeat it.
			if (onReady != null)
			{
				onReady(sound);
			}
			onReady = null;
		}

		public void Stop()
		{
			shouldPlay = false;
			if (player == null)
			{
				return;
			}
			// Errors while stopping are logged rather than propagated.
			try
			{
				if (player.IsPlaying)
				{
					player.Stop();
				}
			}
			catch (Exception exception)
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(39538) + exception.Message);
			}
		}

		private PlaybackPlayer player;

		private AssetFileDescriptor assetFileDescriptor;

		private float volume;

		private Action<BufferedMediaExo> onReady;

		private BufferedMediaExo sound;

		private bool isSilent;

		private bool shouldPlay;

		private string fileName;

		private float numberOfLoops;

		private bool enableRate;
	}
}
