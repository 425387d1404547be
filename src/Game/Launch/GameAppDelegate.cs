/*
 * Runs the game's application lifecycle on CocosSharp and Android. The first launch sets content
 * paths and design resolution, builds the home scene and a DragController, and nests a hidden
 * GameScene inside it. It then turns an Android launch-intent string extra into integer settings.
 * Going to the background calls into the controller and scene, then pauses the application. Coming
 * back unpauses it and runs ResumeSession, which can start another activity, run a background
 * check that ends in a delayed callback, or reload the session. Director, the isInitialized guard
 * and DeviceReport's current config link these steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content;
using AnimationPlayback;
using App.Options;
using CocosSharp;
using Game;
using Game.HomeScene;
using GameOverlays;
using BriroVia;
using Resources;
using Scene;
using Scheduling;
using Utilities;

namespace Game.Launch
{
	/// <summary>
	/// Holds one DragController in Director and remembers which targets ResumeSession has already
	/// launched.
	/// </summary>
	internal class GameAppDelegate : CCApplicationDelegate
	{
		public Action GetResumeAction()
		{
			return this.resumeAction;
		}

		public void SetResumeAction(Action action)
		{
			this.resumeAction = action;
		}

		public override void ApplicationDidFinishLaunching(CCApplication application, CCWindow mainWindow)
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6508));
			// Captured before SetupScene sets isInitialized, so the session load and the
			// launch-extra handling run only on the first call.
			bool flag = !this.isInitialized;
			SceneNode.GameApp = application;
			this.SetupScene(application, mainWindow);
			if (flag)
			{
				DeviceReport.GetCurrentConfig().LoadSession(false);
				this.ProcessLaunchExtra();
			}
			// Runs on every launch callback, including repeats.
			DeviceReport.RunAsync();
		}

		private void SetupScene(CCApplication a, CCWindow b)
		{
			if (this.isInitialized)
			{
				return;
			}
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6218));
			this.isInitialized = true;
			a.PreferMultiSampling = false;
			a.ContentRootDirectory = ResourceDecoder.ReadResourceString(6264);
			a.ContentSearchPaths.Add(ResourceDecoder.ReadResourceString(6282));
			CCContentManager.SharedContentManager.SearchPaths.Add(ResourceDecoder.ReadResourceString(6296));
			CCContentManager.SharedContentManager.SearchPaths.Add(ResourceDecoder.ReadResourceString(6314));
			CCContentManager.SharedContentManager.SearchPaths.Add(ResourceDecoder.ReadResourceString(6328));
			CCTexture2D.OptimizeForPremultipliedAlpha = false;
			CCSize windowSizeInPixels = b.WindowSizeInPixels;
			// The design resolution equals the window's pixel size, so at startup one scene unit
			// is one pixel.
			CCScene.SetDefaultDesignResolution(windowSizeInPixels.Width, windowSizeInPixels.Height, CCSceneResolutionPolicy.NoBorder);
			DeviceReport.GetInstance().WriteStateKeys();
			CCScene scene = HomeLayer.CreateScene(b);
			b.RunWithScene(scene);
			// A controller left from an earlier setup is about to be replaced, so playback is
			// stopped and a collection forced first.
			if (DeviceReport.GetCurrentConfig() != null)
			{
				AnimationPlayer.Instance.Stop();
				System.GC.Collect();
			}
			DeviceReport.SetCurrentConfig(new DragController());
			// Director and DeviceReport's current config are the same object, and later methods
			// reach it either way.
			this.Director = DeviceReport.GetCurrentConfig();
			this.Director.InitializeScene();
			SceneNode rootNode = this.Director.ScaleRootToFit();
			GameScene gameScene = new GameScene();
			gameScene.SetMenu(this.Director);
			// HomeLayer.CreateScene must give a scene whose first child has a SceneNode as its
			// first child, or this index or cast throws.
			SceneNode sceneNode = (SceneNode)scene.Children[0].Children[0];
			sceneNode.AddSubview(gameScene.GetRootLayer());
			// Handler links the controller back to the scene, and every later method reaches the
			// scene through it.
			this.Director.Handler = gameScene;
			gameScene.BuildInterface();
			gameScene.GetContentLayer().AddSubview(rootNode);
			// The content layer starts invisible and ignores touches: 1024x768 scaled by 0.3659
			// gives about 374.7x281, rotated 3.6 degrees.
			gameScene.GetContentLayer().SetLogicalPosition(new CCPoint(765f, 236f));
			gameScene.GetContentLayer().SetContentRect(new CGRect(0f, 0f, 1024f, 768f));
			float scale = 0.3659f;
			gameScene.GetContentLayer().ApplyUniformScale(scale);
			gameScene.GetContentLayer().SetRotationDegrees(3.6f);
			gameScene.GetContentLayer().SetOpacityValue(0f);
			gameScene.GetContentLayer().SetTouchEnabled(false);
			// Both halves are divided by the X scale. Example: a 2048x1536 rect at scale 2 puts
			// the root at (512, -384).
			gameScene.GetRootLayer().SetLogicalPosition(new CCPoint(sceneNode.GetContentRect().size.Width / sceneNode.GetScaleXValue() / 2f, -sceneNode.GetContentRect().size.Height / sceneNode.GetScaleXValue() / 2f));
			PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(6342), true);
			PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(6384), true);
			// Defaults to true when unset. When the flag is false only the second setting is set,
			// to true; otherwise the first is set true and the second false.
			if (!DeviceReport.GetFlag(ResourceDecoder.ReadResourceString(6412), true))
			{
				PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(6482), true);
				return;
			}
			PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(6448), true);
			PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(6482), false);
		}

		/// <summary>
		/// Splits the extra on '/'. If the first segment matches, segments 1, 2 and optionally 3
		/// are stored as ints and Director is enabled. Example: "key/4/7/2" stores 4, 7 and 2. With
		/// fewer than three segments, or a non-numeric segment, this throws.
		/// </summary>
		private void ProcessLaunchExtra()
		{
			string text = this.GetLaunchExtra();
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6570) + text);
			// Cleared up front so a value from an earlier call does not carry over.
			this.hasLaunchExtra = false;
			if (text != null)
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6600));
				string[] array = text.Split(new char[]
				{
					'/'
				});
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6626) + array.ToString());
				if (array.Length != 0 && array[0].Equals(ResourceDecoder.ReadResourceString(5662)))
				{
					PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6644), Convert.ToInt32(array[1]));
					PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6664), Convert.ToInt32(array[2]));
					if (array.Length > 3)
					{
						PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6680), Convert.ToInt32(array[3]));
					}
					this.hasLaunchExtra = true;
					this.Director.IsEnabled = true;
				}
				// The extra is removed whether or not it matched, so later calls from
				// ResumeSession or OnDelayedResume do not apply it again.
				DeviceReport.CurrentActivity.Intent.RemoveExtra(ResourceDecoder.ReadResourceString(6704));
			}
			// ResetLayers runs on every call that has a scene, with or without an extra. Director
			// must already be set here.
			GameScene gameScene = this.Director.Handler;
			if (gameScene != null)
			{
				gameScene.ResetLayers();
				if (this.hasLaunchExtra)
				{
					this.hasLaunchExtra = false;
				}
			}
		}

		public override void ApplicationDidEnterBackground(CCApplication application)
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6728));
			// Without a controller only the log line runs, and the application is not marked
			// paused.
			if (this.Director == null)
			{
				return;
			}
			this.Director.Handler.ShowProgress();
			this.Director.BeginTransition();
			this.Director.ShowErrorAndRetry();
			DeviceReport.StartBackgroundThread();
			PlatformHelper.DismissDialog();
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6790));
			application.Paused = true;
		}

		public override void ApplicationWillEnterForeground(CCApplication application)
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6834));
			// Unpaused before ResumeSession so the resume work runs on a live application.
			application.Paused = false;
			this.ResumeSession();
		}

		private string GetLaunchExtra()
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6898));
			Intent intent = DeviceReport.CurrentActivity.Intent;
			// An intent reopened from recents keeps its old extras, so null is returned and they
			// are not applied twice.
			if ((intent.Flags & ActivityFlags.LaunchedFromHistory) != (ActivityFlags)0)
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6932));
				return null;
			}
			return intent.GetStringExtra(ResourceDecoder.ReadResourceString(6704));
		}

		private void ResumeSession()
		{
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(6974));
			if (this.Director == null)
			{
				// Refilled from DeviceReport when a background or launch callback ran before
				// Director was set.
				this.Director = DeviceReport.GetCurrentConfig();
			}
			Directory.CreateDirectory(PlatformHelper.GetFilesDirectory() + ResourceDecoder.ReadResourceString(7030));
			DeviceReport.GrantFilePermissions();
			// Parallel to list2: flag name i pairs with target i, so both lists must have the same
			// length.
			List<string> list = new List<string>(new string[]
			{
				ResourceDecoder.ReadResourceString(7052),
				ResourceDecoder.ReadResourceString(5534),
				ResourceDecoder.ReadResourceString(6412),
				ResourceDecoder.ReadResourceString(5138)
			});
			List<string> list2 = new List<string>(new string[]
			{
				ResourceDecoder.ReadResourceString(7086),
				ResourceDecoder.ReadResourceString(7114),
				ResourceDecoder.ReadResourceString(7156),
				ResourceDecoder.ReadResourceString(7198)
			});
			string text = null;
			string text2 = "";
			// A pair is skipped when its flag is the excluded name, its target was handled before,
			// its flag is off (default false) or its target file exists. The first surviving
			// target becomes text and is recorded; later ones are appended to text2 after a
			// separator.
			for (int i = 0; i < list.Count; i++)
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7244) + list[i]);
				if (list[i].Equals(ResourceDecoder.ReadResourceString(5138)) || this.handledTargets.Contains(list2[i]))
				{
					continue;
				}
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7264) + list[i]);
				if (!DeviceReport.GetFlag(list[i], false))
				{
					continue;
				}
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7282) + list[i]);
				if (DeviceReport.FileExists(list2[i] ?? ""))
				{
					PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7334) + list[i]);
					continue;
				}
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7302) + list[i]);
				if (text != null)
				{
					text2 += ResourceDecoder.ReadResourceString(4786);
					text2 += list2[i];
				}
				else
				{
					text = list2[i] ?? "";
					this.handledTargets.Add(list2[i]);
				}
			}
			if (text != null)
			{
				// The other targets are wrapped and sent under the same extra key that
				// ProcessLaunchExtra reads.
				string text3 = ResourceDecoder.ReadResourceString(7394) + text2 + ResourceDecoder.ReadResourceString(7408);
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7456) + text + ResourceDecoder.ReadResourceString(7528) + text3);
				Intent intent = new Intent(text + ResourceDecoder.ReadResourceString(7544));
				intent.PutExtra(ResourceDecoder.ReadResourceString(6704), text3);
				// Hands off only if some activity resolves the intent; otherwise the normal resume
				// below runs. The early return skips all of it.
				if (intent.ResolveActivity(DeviceReport.CurrentActivity.PackageManager) != null)
				{
					PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7596) + text);
					GameAppDelegate.pendingRestart = true;
					DeviceReport.CurrentActivity.StartActivityForResult(intent, 42);
					return;
				}
			}
			DeviceReport.GetInstance().RefreshVersionFlags();
			// Shows progress and a spinner, then finishes on a worker thread that ends in
			// OnDelayedResume.
			if (DeviceReport.GetInstance().GetIsInitialized())
			{
				DragController dragController = DeviceReport.GetCurrentConfig();
				if (dragController != null)
				{
					GameScene gameScene = dragController.Handler;
					if (gameScene != null)
					{
						gameScene.ShowProgress();
					}
				}
				DragController dragController2 = DeviceReport.GetCurrentConfig();
				if (dragController2 != null)
				{
					GameScene gameScene2 = dragController2.Handler;
					if (gameScene2 != null)
					{
						gameScene2.StartSpinner();
					}
				}
				new Thread(new ThreadStart(this.RunBackgroundCheck)).Start();
				return;
			}
			Tuple<string, int> tuple = DeviceReport.GetLatestEntry(0);
			string text4 = (tuple != null) ? tuple.Item1 : null;
			// With no latest entry, or one whose name matches the checked name, only the
			// transition is finished; otherwise the session is reloaded with progress shown.
			if (text4 == null || text4.Equals(ResourceDecoder.ReadResourceString(7198)))
			{
				if (this.Director != null)
				{
					this.Director.FinishTransition();
				}
			}
			else
			{
				DragController dragController3 = DeviceReport.GetCurrentConfig();
				if (dragController3 != null)
				{
					GameScene gameScene3 = dragController3.Handler;
					if (gameScene3 != null)
					{
						gameScene3.ShowProgress();
					}
				}
				DragController dragController4 = DeviceReport.GetCurrentConfig();
				if (dragController4 != null)
				{
					dragController4.LoadSession(false);
				}
			}
			System.GC.Collect();
			if (this.Director != null)
			{
				// Guarded because ProcessLaunchExtra reads Director.Handler.
				this.ProcessLaunchExtra();
			}
		}

		/// <summary>
		/// Called back after RunBackgroundCheck to hide the scene, end the transition and apply any
		/// launch extra.
		/// </summary>
		private void OnDelayedResume()
		{
			DragController dragController = DeviceReport.GetCurrentConfig();
			if (dragController != null)
			{
				GameScene gameScene = dragController.Handler;
				if (gameScene != null)
				{
					gameScene.HideWithTransition();
				}
			}
			DragController dragController2 = DeviceReport.GetCurrentConfig();
			if (dragController2 != null)
			{
				dragController2.FinishTransition();
			}
			this.ProcessLaunchExtra();
		}

		/// <summary>
		/// Runs on the thread started by ResumeSession. It checks the same name used in the
		/// latest-entry comparison, then passes OnDelayedResume and 0.2f to DelayedInvoker.
		/// </summary>
		private void RunBackgroundCheck()
		{
			DeviceReport.IsCacheExpired(ResourceDecoder.ReadResourceString(7198));
			new DelayedInvoker<int>(new Action(this.OnDelayedResume), 0.2f);
		}

		public void RefreshView()
		{
			DeviceReport.GetCurrentConfig().RefreshTiles();
		}

		/// <summary>
		/// Resets the static flag that ResumeSession sets when it starts the hand-off activity.
		/// </summary>
		public static void ClearPendingRestart()
		{
			GameAppDelegate.pendingRestart = false;
		}

		/// <summary>
		/// Kept for the life of this delegate, so a target is launched at most once across resumes.
		/// </summary>
		private List<string> handledTargets = new List<string>();

		public DragController Director;

		private static bool pendingRestart;

		private bool hasLaunchExtra;

		private bool isInitialized;

		private Action resumeAction;
	}
}
