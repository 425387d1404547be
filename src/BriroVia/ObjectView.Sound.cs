/*
 * Sets up animations for nested object views and manages each view's foreground sound and a
 * looping background track. initialiseAnimators walks all descendant views, runs a resolved
 * animation once per view, queues animator methods and replays selected interactions. Foreground
 * audio lives in one of two players, `sound` or `finishingSound`, which PlaySound builds lazily
 * from SoundFile and ChangeSound discards. Background audio reuses the current clip when the same
 * file is requested, otherwise it releases that clip first.
 */
using System;
using System.Collections.Generic;
using BufferedMedia;
using App.Playback;
using AnimationPlayback;
using Actions;
using Engine;
using Scene;
using ExtensionMethods;

namespace BriroVia
{
    partial class ObjectView : SceneNode
    {
		public void initialiseAnimators()
		{
			foreach (SceneNode child in CollectDescendants())
				{
					if (child is ObjectView)
					{
						ObjectView ovw = (ObjectView)child;
						// The flag is set even when there is no animation name or the animation
						// throws, so a failing animation is not retried. The enqueue and
						// interaction replay below run on every call.
						if (!ovw.Anims_initialised)
						{
							if (ovw.Object.animation_name != null)
							{
								var work = AnimationPlayer.ResolveAnimation(ovw.Object.animation_name);

								try
								{
									if (work != null) work(ovw);
								}
								catch (Exception e)
								{
									// Below Lollipop the exception is swallowed without being
									// reported.
									if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
									{
										var properties = new Dictionary<string, string>();
										properties.Add(nameof(ovw.Object.animation_name), ovw.Object.animation_name);
										Microsoft.AppCenter.Crashes.Crashes.TrackError(e, properties);
									}
								}
							}
							ovw.Anims_initialised = true;
						}

						if (ovw.Object.Animator_method != null)
						{
							AnimationPlayer.Instance.Enqueue(ovw, ovw.Object.Animator_method);
						}

						foreach (SpriteConfig hk in ovw.Object.Interactions)
						{
							if (hk.GetIsSelected())
							{
								AnimationPlayer.Instance.OnPlaybackEvent(ovw, hk);
							}
						}
					}
				}
		}

		public void ChangeSound(string soundname)
		{
			if (soundname == null) return;
			// An unchanged name keeps the existing players. Otherwise both are disposed and nulled
			// so the next PlaySound recreates one for the new file.
			if (soundname.IsEqualToString(SoundFile)) return;
			else Object.ChangeSound(soundname);
			if (sound != null) sound.Dispose();
			if (finishingSound != null) finishingSound.Dispose();
			sound = null;
			finishingSound = null;
			SoundFile = soundname.Copy();
		}

		public AudioPlayer PlaySound()
		{
			ObjectActions.GetInstance();
			if (sound == null && finishingSound == null)
			{
				// "noise.wav" is treated like no sound and no player is created.
				if (SoundFile == null || SoundFile.Equals("noise.wav")) return null;
				// The looping flag decides which of the two fields holds the player.
				if (Object.BoolValue("ObjectSoundLooping"))
				{
					sound = null;
					finishingSound = AudioPlayer.Create(SoundFile, 1);
				}
				else
				{
					finishingSound = null;
					sound = AudioPlayer.Create(SoundFile, 10);
				}
			}
			if (finishingSound != null)
			{
				// Only `finishingSound` is checked for IsPlaying first. `sound` gets Play on every
				// call.
				if (!finishingSound.IsPlaying) finishingSound.Play();
				return finishingSound;
			}
			if (sound != null) sound.Play();
			return sound;
		}

		public void StopSound()
		{
			if (finishingSound != null) finishingSound.Stop();
			if (sound != null) sound.Stop();
		}

		public bool SoundPlaying
		{
			get
			{
				// Only `finishingSound` is reported, so a sound held in `sound` always reads
				// false.
				if (finishingSound != null) return finishingSound.IsPlaying;
				return false;
			}
		}

		public bool HasObjectChanged()
		{
			return ObjectSyncVal != Object.ObjectSyncVal;
		}

		public BufferedMedia.BufferedMediaExo PlayBackgroundSound(string file)
		{
			if (file == null) return null;
			// The directory and extension are dropped, so "music/theme.mp3" becomes "theme.ogg".
			file = System.IO.Path.GetFileNameWithoutExtension(file);
			file += ".ogg";
			if (BackgroundSound != null)
			{
				if (file.IsEqualToString(BackgroundSoundFile))
				{
					BackgroundSound.PlayClip();
					return BackgroundSound;
				}
			}
			if (BackgroundSound != null)
			{
				BackgroundSound.StopClip();
				BackgroundSound.ReleaseClip();
				BackgroundSound = null;
			}
			BackgroundSoundFile = file;
			BufferedMediaExo player = new BufferedMediaExo();
			player.Load(file);
			player.SetNumberOfLoops(-1);
			player.SetEnableRate(true);
			player.PlayClip();
			BackgroundSound = player;
			return BackgroundSound;
		}

		public void StopBackgroundSound()
		{
			if (BackgroundSound == null) return;
			// The clip is stopped but not released, so a later request for the same file resumes
			// it with PlayClip.
			BackgroundSound.StopClip();
		}

		public void ToggleVideo()
        {

        } 

		/// <summary>
		/// Depth-first search that checks each ObjectView child and then its subtree before the
		/// next sibling. Non-ObjectView nodes are skipped, including their children. Returns null
		/// when nothing matches.
		/// </summary>
		public ObjectView FindObjectView(DHObject ob)
		{
			foreach (SceneNode child in GetSubviewList())
			{
				ObjectView o = child as ObjectView; if (o == null) continue;
				if (o.Object == ob) return o;
				ObjectView o1 = o.FindObjectView(ob);
				if (o1 != null) return o1;

			}
			return null;
		}

	}
}
