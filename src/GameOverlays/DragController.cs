/*
 * Moves the view between rooms (Room2) and the slots inside each room. AttachDirector picks a
 * starting room and slot from three integer settings. Every room change goes through SwitchToPage,
 * which refuses to start while IsLoading is set or Levels is dragging. It then swaps the active
 * PlayLayer into Controller and runs an animation whose callbacks live on an ItemPulseClosure. The
 * next and previous methods scroll within Levels' slots, or use GetAdjacentTile relative to
 * ActiveProfile to reach a neighbouring room.
 */
using BriroVia;
using System;
using System.Collections;
using System.Collections.Generic;
namespace GameOverlays{
internal partial class DragController{
	protected App.Options.DeviceReport director;
	protected Vehicles.Room2 ActiveProfile;
	protected Game.Levels.PlayLayer ActiveRoomView;
	protected HomeLayout.Scenes.RoomLayer Levels;
	protected Scene.SceneNode OverlayView;
	protected PageGallery.PageGalleryView Controller;
	protected Scene.SceneNode BackgroundView;
	protected System.Collections.Generic.IList<WeakReference>WeakViewRefs;
	protected BriroVia.CGRect ViewBounds;
	protected CocosSharp.CCPoint ViewOffset;
	protected bool IsSuspended;
	protected bool IsInteractive;
	protected bool IsLoading;
	private Scene.SceneNode PendingView;
	private PlaybackStates.PlaybackFlags PageSlotOne;
	private PlaybackStates.PlaybackFlags PageSlotTwo;
	private PlaybackStates.PlaybackFlags PageSlotThree;
	private PlaybackStates.PlaybackFlags PageSlotFour;
	private PlaybackStates.PlaybackFlags PageSlotFive;
	private PlaybackStates.PlaybackFlags PageSlotSix;
	private System.Collections.Generic.List<PlaybackStates.PlaybackFlags>ActiveSlots;
	private System.Collections.Generic.List<PlaybackStates.PlaybackFlags>PendingSlots;
	protected TouchInput.TouchSprite PanelOne;
	protected TouchInput.TouchSprite PanelTwo;
	protected TouchInput.TouchSprite PanelThree;
	protected TouchInput.TouchSprite PanelFour;
	protected TouchInput.TouchSprite PanelFive;
	protected TouchInput.TouchSprite PanelSix;
	protected Display.PageFlipper PageTurner;
	protected Scene.SceneNode PreviousView;
	protected Scene.SceneNode RootView;
	protected double ScrollOffset;
	protected double ScrollVelocity;
	protected CocosSharp.CCPoint TouchPoint;
	protected Game.GameScene Session;
	protected bool IsClosing2;
	public bool IsEnabled;
	protected bool IsClosing;
	internal static DragController Instance;
	/// <summary>
	/// Returns true whenever a load is in progress, and otherwise reports whether Levels is
	/// dragging; IsNavigationBlocked instead requires both.
	/// </summary>
	public bool CanNavigate(){
		if(!IsLoading)return Levels.IsDragging();
		return true;
	}
	public bool IsNavigationBlocked(){
		return IsLoading&&Levels.IsDragging();
	}
	private bool ShouldAnimate(){
		return true;
	}
	public Game.GameScene Handler{
		get{return Session;}
		set{Session=value;}
	}
	public Game.Levels.PlayLayer LoadedView{
		get{return ActiveRoomView;}
	}
	/// <summary>
	/// The first two settings are the position given to FindRoomByPosition, and the third is the
	/// slot passed to SwitchToPage.
	/// </summary>
	public void AttachDirector(App.Options.DeviceReport a){
		director=a;
		var b=Utilities.PlatformHelper.GetIntSetting(Resources.ResourceDecoder.ReadResourceString(6644));
		var c=Utilities.PlatformHelper.GetIntSetting(Resources.ResourceDecoder.ReadResourceString(6664));
		var d=Utilities.PlatformHelper.GetIntSetting(Resources.ResourceDecoder.ReadResourceString(6680));
		// Stored views are purged on every object view of the outgoing room before it is replaced.
		if(ActiveRoomView!=null)foreach(var n in ActiveRoomView.CollectDescendants()){
			if((object)n is BriroVia.ObjectView objectView)objectView.Object.PurgeStoredViews();
		}
		Vehicles.Room2 e=director.FindRoomByPosition(b,c);
		// If no room exists at the saved position, a fixed position is used with slot 1.
		if(e==null){
			SwitchToPage(director.FindRoomByPosition(500,101),1,false);
			return;
		}
		SwitchToPage(e,d,false);
	}
	/// <summary>
	/// Built once; later calls return the cached node.
	/// </summary>
	public Scene.SceneNode ScaleRootToFit(){
		if(RootView!=null)return RootView;
		RootView=new Scene.SceneNode(BriroVia.CGRect.Make(0,0,1024,768));
		var size=App.Options.DeviceReport.GetScreenSize();
		float a=size.Width;
		float b=size.Height;
		App.Options.DeviceReport.IsTablet();
		var c=1.0f;
		var d=1.0f;
		var e=b;
		var f=a;
		// Width is rescaled to a 768-high screen, so b comes out as 768 and the first scale is
		// 768/700. A 1024x768 screen gives a=1024, and 1024*1.097 exceeds it, so the scale resets
		// to 1. A 1920x1080 screen gives a≈1365, so 1.097 is kept and its square root (≈1.047) is
		// applied below.
		a/=b/768.0f;
		b=a/f*e;
		a/=c;
		b/=d;
		RootView.ApplyUniformScale(b/700f);
		App.Options.DeviceReport.SetDefaultZoom(700f);
		if(1024*RootView.GetScaleXValue()>a){
			RootView.ApplyUniformScale(1);
			App.Options.DeviceReport.SetDefaultZoom(768.0f);
		}else{
			App.Options.DeviceReport.MuteAll();
		}
		RootView.ApplyUniformScale((float)Math.Sqrt(RootView.GetScaleXValue()));
		return RootView;
	}
	public void ShowPage(Vehicles.Room2 a){
		SwitchToPage(a,0,false);
	}
	/// <summary>
	/// Passing c=true skips the loading and dragging guards.
	/// </summary>
	public void SwitchToPage(Vehicles.Room2 a,int b,bool c=false){
		var d=new ItemPulseClosure();
		d.itemNode=a;
		d.owner=this;
		// A null room returns before any state changes.
		if(d.itemNode==null)return;
		if(c==false){
			if(IsLoading){
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(9630));
				return;
			}
			if(Levels.IsDragging()){
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(9642));
				return;
			}
		}
		// Set before the swap so re-entrant calls are rejected; it is cleared here only on failure
		// and stays set through the animation on success.
		IsLoading=true;
		// The old view is updated and detached from Controller before the new one is looked up.
		UpdateRoomObjects(ActiveRoomView);
		Controller.SetRoomSource(null);
		ActiveRoomView=Levels.FindViewFor(d.itemNode,b);
		// A view for a different level counts as a failed lookup.
		if(ActiveRoomView==null||ActiveRoomView.Level!=d.itemNode){
			IsLoading=false;
			return;
		}
		ActiveProfile=d.itemNode;
		Controller.SetRoomSource(ActiveRoomView);
		LogProfileDetails();
		Scene.SceneNode.RunAnimationCore(ShouldAnimate()?0.6:0.3,0,Easing.EaseType.Linear,new Action(d.UpdateSequence),new Action<bool>(d.ResetActiveFlag));
	}
	public void RebuildViews(){
		if(IsLoading||Levels.IsDragging())return;
		// Inside a room not at slot 0, this only scrolls back one slot; otherwise it loads the
		// room to the left.
		if(Levels.SlotCount()>0&&Levels.CurrentSlot()>0){
			Levels.ScrollToPreviousSlot();
			Scene.SceneNode.RunAnimationCore(0.6,0,Easing.EaseType.Linear,UpdateIndicatorVisibility,null);
			return;
		}
		var a=0;
		Vehicles.Room2 b=App.Options.DeviceReport.GetInstance().GetAdjacentTile(ActiveProfile,-1,0);
		if(b==null)return;
		// The slot comes from the scale factor, computed in float and then truncated: 2048 gives
		// 4-2=2, and 1024 gives 0.
		a=(int)(b.GetScaleFactor()/512f)-2;
		SwitchToPage(b,a,false);
	}
	public void ShowNextPage(){
		if(IsLoading||Levels.IsDragging())return;
		// At or past the last slot it jumps to the tile at x offset 1+CurrentSlot/2 using integer
		// division; slot 4 gives offset 3.
		if(Levels.CurrentSlot()>=Levels.SlotCount()){
			ShowPage(App.Options.DeviceReport.GetInstance().GetAdjacentTile(ActiveProfile,1+Levels.CurrentSlot()/2,0));
			return;
		}
		Levels.ScrollToNextSlot();
		Scene.SceneNode.RunAnimationCore(0.6,0,Easing.EaseType.Linear,UpdateProgressIndicators,null);
	}
	public void LoadNextNeighbor(){
		// The current slot is kept only when the neighbour's scale factor exceeds 1024; otherwise
		// slot 0 is used, and a null neighbour is absorbed by SwitchToPage's null check.
		var a=App.Options.DeviceReport.GetInstance().GetAdjacentTile(ActiveProfile,Levels.CurrentSlot()/2,1);
		var b=0;
		if(Levels.CurrentSlot()>0&&a!=null&&a.GetScaleFactor()>1024)b=Levels.CurrentSlot();
		SwitchToPage(a,b,false);
	}
	public void LoadPreviousNeighbor(){
		var a=App.Options.DeviceReport.GetInstance().GetAdjacentTile(ActiveProfile,Levels.CurrentSlot()/2,-1);
		var b=0;
		if(Levels.CurrentSlot()>0&&a!=null&&a.GetScaleFactor()>1024)b=Levels.CurrentSlot();
		SwitchToPage(a,b,false);
	}
}
}
