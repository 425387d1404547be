/*
 * Builds and lays out a drag overlay. InitializeScene creates four 1024x768 nodes under the scaled
 * root, masks the outside with black rectangles, then calls CreateControls. CreateControls adds
 * invisible touch sprites wired to navigation handlers and six hint bubbles split into active and
 * pending lists. Tile taps go through HandleTileChanged, which uses IsClosing to alternate between
 * opening the bubbles and applying the tapped tile's flags to DeviceReport. RefreshTiles moves the
 * bubble matching the current flags to the front of its list, mirrors that order in the other list
 * and runs a half-second fade.
 */
namespace GameOverlays
{
	using AlignModes;
	using TouchEvents;
	using App.Options;
	using Assets;
	using CocosSharp;
	using HomeLayout.Scenes;
	using PageGallery;
	using PlaybackStates;
	using Rendering2;
	using Resources;
	using Scene;
	using System;
	using System.Collections.Generic;
	using TouchInput;
	using Utilities;

	internal partial class DragController
	{
		/// <summary>
		/// Needs OverlayView and Controller from InitializeScene. Each panel is added to
		/// OverlayView and, except PanelFive, starts at opacity 0, so it is touchable but not
		/// drawn.
		/// </summary>
		private void CreateControls()
		{
			SceneNode a=OverlayView;

			PanelThree=new TouchSprite();
			TextureSprite b=TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9654));
			PanelThree.SetPage(b,AlignMode.Center);
			a.AddSubview(PanelThree);
			PanelThree.AddHandler(new Action(RebuildViews),AnimationOptions.TouchUpInside);
			PanelThree.SetOpacityValue(0f);

			PanelFour=new TouchSprite();
			TextureSprite c=TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9684));
			PanelFour.SetPage(c,AlignMode.Center);
			a.AddSubview(PanelFour);
			PanelFour.AddHandler(new Action(ShowNextPage),AnimationOptions.TouchUpInside);
			PanelFour.SetOpacityValue(0f);

			PanelOne=new TouchSprite();
			TextureSprite d=TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9716));
			// PanelOne is only textured, added and wired when its texture has a non-zero width,
			// but the sprite always exists, so the later SetDisplayRect and SetHidden calls act on
			// it either way.
			if(d.GetContentSize().Width>0f)
			{
				PanelOne.SetPage(d,AlignMode.Center);
				a.AddSubview(PanelOne);
				PanelOne.AddHandler(new Action(LoadNextNeighbor),AnimationOptions.TouchUpInside);
				PanelOne.SetOpacityValue(0f);
			}

			PanelTwo=new TouchSprite();
			TextureSprite e=TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9742));
			PanelTwo.SetPage(e,AlignMode.Center);
			a.AddSubview(PanelTwo);
			PanelTwo.AddHandler(new Action(LoadPreviousNeighbor),AnimationOptions.TouchUpInside);
			PanelTwo.SetOpacityValue(0f);
			PanelTwo.SetSiblingIndex(23);

			PendingView=new SceneNode();
			a.AddSubview(PendingView);
			PendingView.SetLogicalPosition(new CCPoint(230f,37f));

			// The first three bubbles (first argument true) form ActiveSlots and the last three
			// form PendingSlots; both lists must be filled before RefreshTiles runs.
			PageSlotOne=BuildHintBubble(true,false,false);
			PendingView.AddSubview(PageSlotOne);
			PageSlotTwo=BuildHintBubble(true,true,false);
			PendingView.AddSubview(PageSlotTwo);
			PageSlotThree=BuildHintBubble(true,false,true);
			PendingView.AddSubview(PageSlotThree);
			PageSlotFour=BuildHintBubble(false,false,false);
			PendingView.AddSubview(PageSlotFour);
			PageSlotFive=BuildHintBubble(false,true,false);
			PendingView.AddSubview(PageSlotFive);
			PageSlotSix=BuildHintBubble(false,false,true);
			PendingView.AddSubview(PageSlotSix);
			ActiveSlots=new List<PlaybackFlags>(new PlaybackFlags[]{PageSlotOne,PageSlotTwo,PageSlotThree});
			PendingSlots=new List<PlaybackFlags>(new PlaybackFlags[]{PageSlotFour,PageSlotFive,PageSlotSix});
			RefreshTiles();

			PanelFive=new TouchSprite();
			TextureSprite f=TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9770));
			PanelFive.SetPage(f,AlignMode.Center);
			a.AddSubview(PanelFive);
			PanelFive.SetLogicalPosition(new CCPoint(160f,40f));
			PanelFive.AddHandler(new Action(ClearSession),AnimationOptions.TouchUpInside);

			// The true branch uses full 1024x768 coordinates. The other branch uses roughly half
			// those values, halves PanelTwo's size and moves PendingView while scaling it to 0.5
			// to match.
			if(ShouldAnimate())
			{
				PanelThree.SetDisplayRect(BriroVia.CGRect.Make(-10f,260f,79f,80f));
				PanelFour.SetDisplayRect(BriroVia.CGRect.Make(954f,260f,79f,80f));
				PanelOne.SetDisplayRect(BriroVia.CGRect.Make(452f,0f,79f,80f));
				PanelTwo.SetDisplayRect(BriroVia.CGRect.Make(452f,689f,e.GetContentSize().Width,e.GetContentSize().Height));
				PanelFive.SetDisplayRect(BriroVia.CGRect.Make(0f,0f,f.GetContentSize().Width,f.GetContentSize().Height));
			}
			else
			{
				PanelThree.SetDisplayRect(BriroVia.CGRect.Make(-5f,110f,40f,40f));
				PanelFour.SetDisplayRect(BriroVia.CGRect.Make(445f,110f,40f,40f));
				PanelOne.SetDisplayRect(BriroVia.CGRect.Make(212f,0f,40f,40f));
				PanelTwo.SetDisplayRect(BriroVia.CGRect.Make(212f,280f,e.GetContentSize().Width/2f,e.GetContentSize().Height/2f));
				PendingView.SetLogicalPosition(new CCPoint(80f,14f));
				PendingView.ApplyUniformScale(0.5f);
				PanelFive.SetDisplayRect(BriroVia.CGRect.Make(0f,0f,f.GetContentSize().Width*0.3f,f.GetContentSize().Height*0.3f));
			}

			// When the root is scaled up, controls shift by n.Y, which is half the gap between 768
			// and the default zoom; a zoom of 640 gives n.Y 64. Controller is then pinned by its
			// bottom-right corner at x 1024 and scaled by zoom/768, here about 0.83.
			if(RootView.GetScaleXValue()>1f)
			{
				ScaleRootToFit();
				CCPoint n=new CCPoint(0f,(768f-DeviceReport.GetDefaultZoom())/2f);
				PanelOne.SetLogicalPosition(new CCPoint(PanelOne.GetLogicalPosition().X,PanelOne.GetLogicalPosition().Y+30f));
				PanelTwo.SetLogicalPosition(new CCPoint(PanelTwo.GetLogicalPosition().X,PanelTwo.GetLogicalPosition().Y-25f));
				PanelFive.SetLogicalPosition(new CCPoint(PanelFive.GetLogicalPosition().X,PanelFive.GetLogicalPosition().Y+n.Y));
				Controller.SetLogicalPosition(new CCPoint(Controller.GetLogicalPosition().X,Controller.GetLogicalPosition().Y-5f+n.Y));
				if(PendingView!=null)
					PendingView.SetLogicalPosition(new CCPoint(PendingView.GetLogicalPosition().X,PendingView.GetLogicalPosition().Y+3f+n.Y));
				Controller.AnchorPoint=new CCPoint(1f,0f);
				Controller.SetLogicalPosition(new CCPoint(1024f,(768f-DeviceReport.GetDefaultZoom())/2f));
				Controller.ApplyUniformScale(DeviceReport.GetDefaultZoom()/768f);
			}

			// PanelOne is hidden whether or not its texture loaded, and PanelTwo gets a final Y
			// offset of 20 or 15 depending on ShouldAnimate.
			PanelOne.SetHidden(true);
			PanelTwo.SetLogicalPosition(new CCPoint(PanelTwo.GetLogicalPosition().X,PanelTwo.GetLogicalPosition().Y+(ShouldAnimate()?20:15)));
		}

		/// <summary>
		/// Calls CreateControls last because the controls depend on OverlayView and Controller
		/// created here. Children go in as Levels, Controller, BackgroundView, and touch is turned
		/// off on BackgroundView.
		/// </summary>
		public void InitializeScene()
		{
			OverlayView=new SceneNode(BriroVia.CGRect.Make(0f,0f,1024f,768f));
			Levels=new RoomLayer(BriroVia.CGRect.Make(0f,0f,1024f,768f));
			Controller=new PageGalleryView(BriroVia.CGRect.Make(0f,0f,1024f,768f));
			BackgroundView=new SceneNode(BriroVia.CGRect.Make(0f,0f,1024f,768f));
			DeviceReport.SetSession(Controller);
			OverlayView.AddSubview(Levels);
			OverlayView.AddSubview(Controller);
			OverlayView.AddSubview(BackgroundView);
			BackgroundView.SetTouchEnabled(false);
			OverlayView.AnchorPoint=new CCPoint(0.5f,0.5f);
			Levels.AnchorPoint=new CCPoint(0.5f,0.5f);
			OverlayView.ApplyUniformScale(1f);

			SceneNode root=ScaleRootToFit();
			root.AddSubview(OverlayView);
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(9790)+(root.GetDisplayRect().size.Width*root.GetScaleXValue()).ToString()+ResourceDecoder.ReadResourceString(9806)+(root.GetContentRect().size.Width/1024d).ToString());
			// Scales the 1024-wide overlay to the root's on-screen width; a content width of 2048
			// at scale 1 gives a factor of 2.
			OverlayView.ApplyUniformScale(root.GetContentRect().size.Width*root.GetScaleXValue()/1024f);

			// Three black 1500x2500 rectangles at z order 1000000 sit at the edges of the 1024x768
			// area to cover what lies outside it. ScaleX -1 mirrors the first one so it extends
			// leftward from x -512.
			ColorRectNode left=new ColorRectNode(new CCColor4B(0,0,0,255),1500,2500);
			left.ScaleX=-1f;
			OverlayView.AttachChild(left);
			left.Position=new CCPoint(-512f,-500f);
			left.ZOrder=1000000;

			ColorRectNode bottom=new ColorRectNode(new CCColor4B(0,0,0,255),1500,2500);
			OverlayView.AttachChild(bottom);
			bottom.Position=new CCPoint(512f,-1000f);
			bottom.ZOrder=1000000;

			ColorRectNode side=new ColorRectNode(new CCColor4B(0,0,0,255),1500,2500);
			OverlayView.AttachChild(side);
			side.Position=new CCPoint(-512f,384f);
			side.ZOrder=1000000;

			if(!ShouldAnimate())
			{
				ScrollOffset=0.46875;
				Controller.SetDisplayRect(BriroVia.CGRect.Make(0f,35f,1024f,768f));
			}

			CreateControls();
		}

		/// <summary>
		/// IsClosing works as a toggle. A tap while it is false only opens the bubbles through
		/// BeginTransition2. A tap while it is true copies IsVisible, IsEnabled and IsLocked into
		/// DeviceReport's fullscreen, debug and online settings, and RefreshTiles then clears
		/// IsClosing.
		/// </summary>
		public void HandleTileChanged(PlaybackFlags tile)
		{
			if(!IsClosing)
			{
				BeginTransition2();
				return;
			}

			DeviceReport.SetIsFullscreen(tile.IsVisible);
			DeviceReport.SetIsDebugMode(tile.IsEnabled);
			DeviceReport.SetIsOnline(tile.IsLocked);
			RefreshTiles();
		}

		public void RefreshTiles()
		{
			// The closure carries this controller and the chosen bubble into the deferred fade.
			EntryFadeClosure closure=new EntryFadeClosure();
			closure.owner=this;
			IsClosing=false;

			// Debug mode picks from the active bubbles, otherwise from the pending ones.
			// Fullscreen wins over online, and with neither set the group's first bubble is
			// chosen.
			if(DeviceReport.GetIsDebugMode())
			{
				closure.targetEntry=DeviceReport.GetIsFullscreen()?PageSlotTwo:DeviceReport.GetIsOnline()?PageSlotThree:PageSlotOne;
				ActiveSlots.Remove(closure.targetEntry);
				ActiveSlots.Insert(0,closure.targetEntry);
				// After the chosen bubble moves to index 0, the other list is reordered to follow
				// the same sequence.
				MoveMatchesToEnd(PendingSlots,ActiveSlots);
			}
			else
			{
				closure.targetEntry=DeviceReport.GetIsFullscreen()?PageSlotFive:DeviceReport.GetIsOnline()?PageSlotSix:PageSlotFour;
				PendingSlots.Remove(closure.targetEntry);
				PendingSlots.Insert(0,closure.targetEntry);
				MoveMatchesToEnd(ActiveSlots,PendingSlots);
			}

			SceneNode.RunAnimation(0.5,new Action(closure.RunFadeSequence));
		}

		/// <summary>
		/// IsClosing is set before the animation, so the next tile tap is applied instead of
		/// reopening.
		/// </summary>
		public void BeginTransition2()
		{
			IsClosing=true;
			SceneNode.RunAnimation(0.5,new Action(LayoutEntries));
		}

		/// <summary>
		/// Moves each entry of target that matches an entry of order (equal IsVisible and IsLocked)
		/// to the end, in order's sequence, while unmatched entries stay in front. With order [C,
		/// A, B] and one counterpart each, target becomes [C', A', B'].
		/// </summary>
		private void MoveMatchesToEnd(List<PlaybackFlags> target,List<PlaybackFlags> order)
		{
			List<PlaybackFlags> list=new List<PlaybackFlags>(order.Count);
			for(int i=0;i<order.Count;i++){
				PlaybackFlags item=order[i];
				for(int j=0;j<target.Count;j++){
					PlaybackFlags candidate=target[j];
					// Only the first match per order entry is taken. Pushing j past the count ends
					// the inner loop right after the removal, so the shifted list is not scanned
					// again.
					if(!(candidate.IsVisible!=item.IsVisible))
					{
						if(!(candidate.IsLocked==item.IsLocked))
							continue;
						list.Add(candidate);
						target.Remove(candidate);
						j=target.Count+100;
					}
				}
			}

			target.AddRange(list);
		}
	}
}
