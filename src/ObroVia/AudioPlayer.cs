/*
 * Plays a sound asset through a SoundPlayer and exposes volume, position, duration and a one-shot
 * ready callback that receives the BufferedMediaExo given to the constructor. LoadFile must run
 * before Play, because Play prepares the player from the asset descriptor that LoadFile opens. If
 * the asset cannot be opened, a fallback asset is opened and missingFile is set. From then on,
 * position and duration return fixed values and Play skips preparing. Zero volume pauses playback
 * instead of stopping it, and IsPlaying still counts that muted pause as playing.
 */
using System;
using Android.Content;
using Android.Content.Res;

namespace AudioPlayback
{
    internal class AudioPlayer : Audio.IAudioPlayer
	{
		AudioPlayback2.SoundPlayer player;
		AssetFileDescriptor descriptor;

		float volume;
		System.Action<BufferedMedia.BufferedMediaExo> readyCallback;
		BufferedMedia.BufferedMediaExo sound;

		public System.Action<BufferedMedia.BufferedMediaExo> readyListener
		{
			set
			{
				// When the player already counts as playing, the callback runs at once and is not
				// stored. Otherwise it waits for Play to run it once.
				if (IsPlaying)
                {
					value(sound);
					return;
				}

				readyCallback = value;
            }            
		}
        
	    public void Release()
		{
			player.Stop();
		}

		public float Volume
		{
			get
			{
				return volume;
			}
			set
			{
				// Returning early on an unchanged value keeps repeated assignments from issuing
				// extra pause or resume calls.
				if (volume == value)
					return;

				volume = value;
                
				// Volume acts as a mute switch: zero or less pauses playback, and a positive value
				// resumes only when the player is in the paused state.
				if (volume <= 0)
				{
					player.Pause2();
				}
				else
				{
					if (player.GetState() == AudioPlayback2.SoundPlayer.StatePaused)
                    {
						player.Resume();
					}
				}
                
				player.SetVolume2(volume);
			}
		}

		float loops;
		public float NumberOfLoops
		{
			get
			{
				return loops;
			}
			set
			{
				loops = value ;
			}
		}

		bool rateEnabled;
		public bool EnableRate 
		{ 
			get => rateEnabled;
			set => rateEnabled = value; 
		}

		public bool IsPlaying
		{
			get
			{
				if (player.GetState() == AudioPlayback2.SoundPlayer.StatePlaying)
					return true;

				if (player.GetState() != AudioPlayback2.SoundPlayer.StatePaused)
					return false;
                
				// A pause with volume at zero counts as playing, so Play will not prepare again. A
				// pause from Stop with nonzero volume reports not playing.
				return volume == 0;
			}
		}

		bool missingFile;

		public AudioPlayer(BufferedMedia.BufferedMediaExo a) : base()
		{
			Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(41462));
			player = new AudioPlayback2.SoundPlayer(Android.App.Application.Context);
			volume = 1f;
			sound = a;
		}

		public void LoadFile(string a)
		{
			AssetManager assets = Android.App.Application.Context.Assets;

			// Names longer than five characters lose their last four characters, which are
			// replaced by a resource suffix. For example, the nine-character "sound.xyz" becomes
			// "sound" plus that suffix.
			if (a != null && a.Length > 5)
			{
				a = a.Substring(0, a.Length - 4);
				a = a + Resources.ResourceDecoder.ReadResourceString(32186); 
			}

			if(a.Equals(Resources.ResourceDecoder.ReadResourceString(39314)))
                missingFile = true;

		    Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(39244) + a);
            
			player.SourcePath = a;

			// On any failure to open the asset, a fallback asset descriptor is used instead, and
			// missingFile makes the timing members and Play skip the player.
			try
			{
				descriptor = assets.OpenFd(Resources.ResourceDecoder.ReadResourceString(32198) + a);
			}
			catch(Exception)
			{
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(39420));
				descriptor = assets.OpenFd(Resources.ResourceDecoder.ReadResourceString(39484));
				missingFile = true;
			}
		}

		public float CurrentTime
		{
			get
			{
				if(missingFile)
					return 0;
				
				return player.GetPosition();
			}
			set
			{
				if (missingFile)
					return;

				player.SeekTo2(value);
            }
		}

		public float Duration
		{
			get
			{
				// A missing file reports a fixed duration of 1, while CurrentTime reports 0.
				if (missingFile)
					return 1;
				
				return player.GetDuration();
			}
		}

		public void Play()
		{
			if (IsPlaying)
				return;

			// The ready callback is cleared after running, so each assignment fires at most once.
			if (!missingFile)
				player.PrepareFromDescriptor(descriptor);
			

			if (readyCallback != null)
			{
				readyCallback(sound);
            }

            readyCallback = null;
		}
        
		public void Stop()
		{
			player.Pause2();
		}

		/// <summary>
		/// The finalizer pauses the player through Stop.
		/// </summary>
		~AudioPlayer()
		{
			Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(39570));
			Stop();
		}
	}
}
