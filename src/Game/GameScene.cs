using System;
using App.Options;
using Assets;
using BriroVia;
using CocosSharp;
using GameOverlays;
using Resources;
using Scene;
using TouchInput;
using TouchEvents;
using AlignModes;

namespace Game
{
	// The menu and session screen: a root layer holding the world (the content layer, shown as a thumbnail while
	// the menu is up), the menu with its play button, and the progress indicator shown while the house loads.
	internal class GameScene
	{
		// Where the world sits while the menu is up (GameAppDelegate puts it there first).
		private static readonly CCPoint ThumbnailPosition = new CCPoint(765f, 236f);
		private const float ThumbnailScale = 0.3659f;
		private const float ThumbnailRotation = 3.6f;

		private DragController director;
		private SceneNode rootLayer;
		private SceneNode contentLayer;
		private SceneNode menuLayer;
		private TouchSprite playButton;
		private TouchSprite progress;
		private CCActionState spin;
		private bool isMenuShown;
		private bool isReady;
		private bool isLoadPending;

		public GameScene()
		{
			this.rootLayer = new SceneNode(CGRect.Make(0f, 0f, 1024f, 768f));
		}

		public void SetMenu(DragController director)
		{
			this.director = director;
		}

		public SceneNode GetRootLayer()
		{
			return this.rootLayer;
		}

		public SceneNode GetContentLayer()
		{
			return this.contentLayer;
		}

		public void BuildInterface()
		{
			this.contentLayer = new SceneNode(CGRect.Make(0f, 0f, 1024f, 768f));
			this.rootLayer.AddSubview(this.contentLayer);

			this.menuLayer = new SceneNode(CGRect.Make(0f, 0f, 1024f, 768f));
			this.rootLayer.AddSubview(this.menuLayer);
			this.playButton = new TouchSprite();
			this.playButton.SetPage(TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9684)), AlignMode.Center);
			this.menuLayer.AddSubview(this.playButton);
			this.playButton.SetLogicalPosition(new CCPoint(300f, 420f));
			this.playButton.AddHandler(new Action(this.HideMenu), AnimationOptions.TouchUpInside);
			this.isMenuShown = true;

			this.progress = new TouchSprite();
			this.progress.SetPage(TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9824)), AlignMode.Center);
			this.rootLayer.AddSubview(this.progress);
			this.progress.SetLogicalPosition(ThumbnailPosition);
			this.progress.SetHidden(true);
		}

		// The house is loading: the progress indicator turns until HideWithTransition.
		public void StartSpinner()
		{
			this.ShowProgress();
			this.isLoadPending = true;
			if (this.spin == null)
			{
				this.spin = this.progress.RunAction(new CCRepeatForever(new CCRotateBy(1f, 360f)));
			}
		}

		// The world is not there to be played (loading, or the app going to the background).
		public void ShowProgress()
		{
			this.isReady = false;
			this.progress.SetOpacityValue(1f);
			this.progress.SetHidden(false);
		}

		// The house is loaded: the indicator fades out and the world appears where it stands.
		public void HideWithTransition()
		{
			SceneNode.RunAnimationWithCallback(0.5, delegate
			{
				this.progress.SetOpacityValue(0f);
				this.contentLayer.SetOpacityValue(1f);
			}, delegate(bool finished)
			{
				this.StopProgress();
			});
			this.isReady = true;
			this.isLoadPending = false;
		}

		// Back from the background or a launch: when the house is ready, nothing covers it any more.
		public void ResetLayers()
		{
			DeviceReport report = DeviceReport.GetInstance();
			if (!report.GetIsReady() || report.GetIsLoading())
			{
				return;
			}
			this.StopProgress();
			this.contentLayer.SetOpacityValue(1f);
			this.isReady = true;
			// A link to a room came to the running app (ProcessLaunchExtra saved its place and set IsEnabled): once the room
			// that the app came back to stands, the director enters the linked one as after a load (UpdateStatus).
			// A load that has yet to show its house (HideWithTransition) enters the linked room itself.
			if (this.director.IsEnabled && !this.isLoadPending)
			{
				this.rootLayer.Schedule(this.EnterLinkedRoom);
			}
		}

		private void EnterLinkedRoom(float dt)
		{
			DeviceReport report = DeviceReport.GetInstance();
			// CanNavigate is true while the director switches rooms or a room view moves
			if (!report.GetIsReady() || report.GetIsLoading() || this.director.CanNavigate())
			{
				return;
			}
			this.rootLayer.Unschedule(this.EnterLinkedRoom);
			if (this.director.IsEnabled)
			{
				this.director.UpdateStatus();
			}
		}

		// Play: the menu goes and the world fills the screen.
		public void HideMenu()
		{
			if (!this.isMenuShown)
			{
				return;
			}
			this.isMenuShown = false;
			SceneNode.RunAnimation(0.5, delegate
			{
				this.menuLayer.SetOpacityValue(0f);
				this.contentLayer.SetLogicalPosition(new CCPoint(512f, 384f));
				this.contentLayer.ApplyUniformScale(1f);
				this.contentLayer.SetRotationDegrees(0f);
				this.contentLayer.SetOpacityValue(1f);
			});
			this.menuLayer.SetTouchEnabled(false);
			this.contentLayer.SetTouchEnabled(true);
		}

		// The home button of the room: the world goes back into the menu as its thumbnail.
		public void HideProgress()
		{
			if (this.isMenuShown)
			{
				return;
			}
			this.isMenuShown = true;
			this.contentLayer.SetTouchEnabled(false);
			this.menuLayer.SetTouchEnabled(true);
			SceneNode.RunAnimation(0.5, delegate
			{
				this.menuLayer.SetOpacityValue(1f);
				this.contentLayer.SetLogicalPosition(ThumbnailPosition);
				this.contentLayer.ApplyUniformScale(ThumbnailScale);
				this.contentLayer.SetRotationDegrees(ThumbnailRotation);
			});
		}

		public bool IsReady()
		{
			return this.isReady;
		}

		// While the progress indicator is up, touches don't reach the world.
		public bool areHelpBubblesDisplayed()
		{
			return !this.progress.IsHidden();
		}

		public SceneNode GetHelpBalloon()
		{
			return this.progress;
		}

		private void StopProgress()
		{
			if (this.spin != null)
			{
				this.progress.StopAction(this.spin);
				this.spin = null;
			}
			this.progress.SetHidden(true);
		}
	}
}
