/*
 * Loops one sound without gaps by rotating three MediaPlayer instances that are all loaded from
 * either a raw resource id or an asset file descriptor. Each player is chained to the next with
 * SetNextMediaPlayer, so playback passes to the next player as soon as one finishes. OnCompletion
 * then rebuilds the player two steps ahead and extends the chain by one link, so there is always a
 * successor waiting. Pause, resume, seek and position all act on the player at currentIndex, and
 * the stored volume is applied to every newly built player.
 */
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Utilities;
using Microsoft.AppCenter.Crashes;
using System;
using static Resources.ResourceDecoder;

namespace AudioPlayback2
{
	internal class SoundPlayer :
		Java.Lang.Object, MediaPlayer.IOnCompletionListener
	{
		readonly Context context;
		AssetFileDescriptor descriptor;
		int resourceId;
		float volume;
		MediaPlayer[] players;
		int sourceKind;
		/// <summary>
		/// state begins as StateStopped (3), because the static constructor runs before any
		/// instance field initializer. currentIndex stays at -1 until a Prepare method runs.
		/// </summary>
		int state = StateStopped, currentIndex = -1;
		public string SourcePath;
		public static int SourceKindDescriptor;
		public static int SourceKindResource;
		public static int StatePlaying;
		public static int StatePaused;
		public static int StateStopped;

		static SoundPlayer()
		{
			SourceKindDescriptor = 1;
			SourceKindResource = 2;
			StatePlaying = 1;
			StatePaused = 2;
			StateStopped = 3;
		}
		public SoundPlayer(Context ctx)
		{
			context = ctx;
			players = new MediaPlayer[3];
			volume = 1.0f;
		}
		public void PrepareFromResource(int res)
		{
			resourceId = res;
			sourceKind = SourceKindResource;
			// Releases and nulls any players from an earlier source before the new set of three is
			// built.
			Stop();
			for(int i = 0; i < players.Length; i++)
			{
				players[i] = MediaPlayer.Create(context, res);
				players[i].SetOnCompletionListener(this);
				players[i].SetVolume(volume, volume);
			}
			// Only the links 0→1→2 are set here. OnCompletion adds each later link, including the
			// link back to 0, one step ahead of playback.
			players[0].SetNextMediaPlayer(players[1]);
			players[1].SetNextMediaPlayer(players[2]);
			players[0].Start();
			currentIndex = 0;
			state = StatePlaying;
		}
		public void PrepareFromDescriptor(AssetFileDescriptor afd)
		{
			descriptor = afd;
			sourceKind = SourceKindDescriptor;
			Stop();
			for(int i = 0; i < players.Length; i++)
			{
				players[i] = new MediaPlayer();
				players[i].SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
				players[i].Prepare();
				players[i].SetOnCompletionListener(this);
				players[i].SetVolume(volume, volume);
			}
			players[0].SetNextMediaPlayer(players[1]);
			players[1].SetNextMediaPlayer(players[2]);
			players[0].Start();
			currentIndex = 0;
			state = StatePlaying;
		}
		public void Stop()
		{
			for(int i = 0; i < players.Length; i++)
			{
				if(players[i] != null)
				{
					try
					{
						players[i].Release();
					}
					catch(Exception e)
					{
						PlatformHelper.LogMessage(ReadResourceString(32230));
						Crashes.TrackError(e);
					}
					// The slot is nulled even when Release throws, so later calls skip it.
					players[i] = null;
				}
			}
			state = StateStopped;
		}
		public int GetState()
		{
			return state;
		}
		public void Resume()
		{
			if(state != StatePaused)
			{
				return;
			}
			players[currentIndex].Start();
			state = StatePlaying;
		}
		public void Pause2()
		{
			if(state != StatePlaying)
			{
				return;
			}
			try
			{
				players[currentIndex].Pause();
			}
			catch(Exception exc)
			{
				PlatformHelper.LogMessage(((object)exc).ToString());
			}
			state = StatePaused;
		}
		public void SetVolume2(float vol)
		{
			volume = vol;
			// Only players that are playing change their volume at once. The others take the
			// stored volume when OnCompletion rebuilds or re-chains them.
			for(int i = 0; i < players.Length; i++)
			{
				var p = players[i];
				if(p != null && p.IsPlaying)
				{
					p.SetVolume(vol, vol);
				}
			}
		}
		public float GetDuration()
		{
			// Converts milliseconds to seconds, so 2500 ms becomes 2.5.
			return players[currentIndex].Duration / 1000f;
		}
		public float GetPosition()
		{
			return players[currentIndex].CurrentPosition / 1000f;
		}
		public void SeekTo2(float sec)
		{
			// The cast truncates, so 1.2345 s seeks to 1234 ms.
			players[currentIndex].SeekTo((int)(sec * 1000f));
		}
		~SoundPlayer()
		{
			Stop();
		}

		public void OnCompletion(MediaPlayer mp)
		{
			if(SourcePath != null)
			{
				PlatformHelper.LogMessage(ReadResourceString(32260) + SourcePath);
			}
			// For example, when players[1] finishes, playback moves to players[2], and players[0]
			// is rebuilt and chained after it.
			int next = 0;
			int following = 0;
			if(mp == players[0])
			{
				next = 1;
				following = 2;
			}
			else if(mp == players[1])
			{
				next = 2;
				following = 0;
			}
			else if(mp == players[2])
			{
				next = 0;
				following = 1;
			}
			currentIndex = next;
			try
			{
				if(players[following] != null)
				{
					players[following].Release();
					players[following] = null;
				}
				if(sourceKind == SourceKindDescriptor)
				{
					players[following] = new MediaPlayer();
					players[following].SetDataSource(descriptor.FileDescriptor, descriptor.StartOffset, descriptor.Length);
					players[following].Prepare();
				}
				else
				{
					players[following] = MediaPlayer.Create(context, resourceId);
				}
				players[following].SetOnCompletionListener(this);
				players[following].SetVolume(volume, volume);
				players[next].SetNextMediaPlayer(players[following]);
				// This is needed because SetVolume2 skips players that were not playing when it
				// was called.
				players[next].SetVolume(volume, volume);
			}
			catch(Exception exc)
			{
				PlatformHelper.LogMessage(ReadResourceString(32298));
				Crashes.TrackError(exc);
			}
		}
	}
}
