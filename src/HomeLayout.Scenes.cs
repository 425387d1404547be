namespace HomeLayout.Scenes {
    using System;
    using System.Collections.Generic;
    using BufferedMedia;
    using AnimationPlayback;
    using App.Options;
    using CocosSharp;
    using Easing;
    using Game.Levels;
    using GridPositions;
    using Input2;
    using Resources;
    using Scene;
    using Scheduling;
    using TimeStamps;
    using Utilities;
    using Vehicles;
    
    
    internal class RoomLayer : SceneNode {
        
        protected Room2 selectedFurniture;
        
        protected BufferedMediaExo activePlot;
        
        private bool isDragging;
        
        protected string plotKey;
        
        protected Dictionary<string, float> plotProgress;
        
        protected Dictionary<string, DateTime> plotTimestamps;
        
        private bool isUpdating;
        
        private int currentSlot;
        
        private int slotCount;

        [System.Runtime.CompilerServices.SpecialName()]
        public bool IsDragging() {
            return this.isDragging;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        private void SetDragging(bool a) {
            this.isDragging = a;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        public BufferedMediaExo ActivePlot() {
            return this.activePlot;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        public string PlotKey() {
            return this.plotKey;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        public int CurrentSlot() {
            return this.currentSlot;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        private void SetCurrentSlot(int a) {
            this.currentSlot = a;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        public int SlotCount() {
            return this.slotCount;
        }

        [System.Runtime.CompilerServices.SpecialName()]
        private void SetSlotCount(int a) {
            this.slotCount = a;
        }

        private void Initialize() {
            this.SetDragging(false);
            this.plotProgress = new Dictionary<string, float>();
            this.plotTimestamps = new Dictionary<string, DateTime>();
            this.Schedule(this.ProcessPendingUpdate);
        }

        public void ProcessPendingUpdate(float a) {
            if (this.isUpdating) {
                return;
            }
            this.isUpdating = true;
            AnimationPlayer.Instance.Update();
            this.isUpdating = false;
        }
        
        protected HashSet<BufferedMediaExo> activePlots = new HashSet<BufferedMediaExo>();
        
        public RoomLayer(BriroVia.CGRect a) : 
                base(a) {
            this.Initialize();
        }

        public void ClearRoomViews() {
            foreach (SceneNode child in this.GetSubviewList()) {
                if (!(child is PlayLayer)) {
                    continue;
                }
                foreach (SceneNode descendant in child.CollectDescendants()) {
                    if ((descendant as BriroVia.ObjectView) != null) {
                        ((BriroVia.ObjectView)(descendant)).Object.PurgeStoredViews();
                    }
                }
                child.RemoveFromSuperview();
                ((CCNode)(child)).Dispose();
            }
            this.selectedFurniture = null;
            this.SetDragging(false);
        }

        private sealed class ScrollAnimator {
            
            public RoomLayer layer;
            
            public float offsetY;

            internal void StartScroll(float a) {
                SceneNode.RunAnimationCore(0.3D, 0D, EaseType.EaseInOut, new System.Action(this.MoveLayerToSlot), new System.Action<bool>(this.OnScrollFinished));
            }
            
            internal void MoveLayerToSlot() {
                this.layer.SetLogicalPosition(new CCPoint(((float)((1024 * -this.layer.selectedFurniture.GetOriginX()) - (this.layer.CurrentSlot() * 512) + 512)), 
                                ((-768 * -this.layer.selectedFurniture.GetOriginY()) + 384 - this.offsetY)));
            }
            
            internal void OnScrollFinished(bool finished) {
                this.layer.SetDragging(false);
                AnimationPlayer.Instance.Stop();
            }
        }
        
        private sealed class ReturnAnimator {
            
            public RoomLayer layer;
            
            public float offsetY;
            
            internal void StartReturn(float a) {
                SceneNode.RunAnimationCore(0.3D, 0D, EaseType.EaseInOut, new System.Action(this.MoveLayerBack), new System.Action<bool>(this.OnReturnFinished));
            }
            
            internal void MoveLayerBack() {
                this.layer.SetLogicalPosition(new CCPoint(((float)((1024 * -this.layer.selectedFurniture.GetOriginX()) - (this.layer.CurrentSlot() * 512) + 512)), 
                                ((-768 * -this.layer.selectedFurniture.GetOriginY()) + 384 - this.offsetY)));
            }
            
            internal void OnReturnFinished(bool finished) {
                this.layer.SetDragging(false);
                AnimationPlayer.Instance.Stop();
            }
        }

        public void ScrollToNextSlot() {
            ScrollAnimator a = new ScrollAnimator();
            a.layer = this;
            if (this.IsDragging()) {
                return;
            }
            if (this.CurrentSlot() == this.SlotCount()) {
                return;
            }
            a.offsetY = 0F;
            if ((this.selectedFurniture.GetMargin() > 0)) {
                a.offsetY = ((this.selectedFurniture.GetMargin() - DeviceReport.GetDefaultZoom()) / 2F);
            }
            if ((a.offsetY < 0F)) {
                a.offsetY = 0F;
            }
            int b = this.CurrentSlot();
            this.SetCurrentSlot((b + 1));
            this.SetDragging(true);
            base.ScheduleOnce(new System.Action<float>(a.StartScroll), 0.1F);
        }
        
        public void ScrollToPreviousSlot() {
            ReturnAnimator a = new ReturnAnimator();
            a.layer = this;
            if (this.IsDragging()) {
                return;
            }
            if ((this.CurrentSlot() == 0)) {
                return;
            }
            int b = this.CurrentSlot();
            this.SetCurrentSlot((b - 1));
            this.SetDragging(true);
            a.offsetY = 0F;
            if ((this.selectedFurniture.GetMargin() > 0)) {
                a.offsetY = ((this.selectedFurniture.GetMargin() - DeviceReport.GetDefaultZoom()) / 2F);
            }
            if ((a.offsetY < 0F)) {
                a.offsetY = 0F;
            }
            base.ScheduleOnce(new System.Action<float>(a.StartReturn), 0.1F);
        }

        private sealed class DragContext {
            
            public float speedFactor;
            
            public PlayLayer view;
            
            public Room2 targetItem;
            
            public Room2 sourceItem;
            
            public RoomLayer layer;
            
            public float scrollOffset;
            
            internal void MoveLayer() {
                this.layer.SetLogicalPosition(new CCPoint(((float)((1024 * -this.targetItem.GetOriginX()) - (this.layer.CurrentSlot() * 512) + 512)), 
                                ((-768 * -this.targetItem.GetOriginY()) + 384 - this.scrollOffset)));
            }
        }
        
        private sealed class PulseAnimator {
            
            public PlayLayer view;
            
            internal void Pulse() {
                this.view.ApplyUniformScale(0.9F);
                this.view.SetOpacityValue(0.5F);
            }
        }
        
        private sealed class PlacementAnimator {
            
            public PlayLayer view;
            
            public DragContext context;

            internal void StartPlacement(float a) {
                SceneNode.RunAnimationCore(0.9D, (this.context.speedFactor + 0.1D), EaseType.Linear, new System.Action(this.ApplyPlacement), new System.Action<bool>(this.OnPlacementFinished));
            }

            internal void ApplyPlacement() {
                this.context.view.ResetTransform();
                this.context.view.ApplyUniformScale(((float)(this.context.targetItem.GetDensity())));
                if ((this.view == null)) {
                    return;
                }
                this.view.SetOpacityValue(0F);
                if ((this.context.sourceItem.GetOriginY() >= this.context.targetItem.GetOriginY())) {
                    this.view.ApplyUniformScale(0.7F);
                    return;
                }
                this.view.ApplyUniformScale(1.8F);
            }

            internal void OnPlacementFinished(bool finished) {
                if ((this.view != null)) {
                    this.view.RemoveFromSuperview();
                    ((CCNode)(this.view)).Dispose();
                }
                this.context.layer.SetDragging(false);
                if (DeviceReport.TryWriteTimestamp()) {
                    DeviceReport.SaveToDisk();
                    DeviceReport.ClearCacheFile();
                }
            }
        }
        
        private sealed class ReflowAnimator {
            
            public PlayLayer view;
            
            public DragContext context;

            internal void StartReflow(float a) {
                SceneNode.RunAnimationCore(0.5D, this.context.speedFactor, EaseType.Linear, new System.Action(this.context.MoveLayer), new System.Action<bool>(this.OnReflowFinished));
            }
            
            internal void OnReflowFinished(bool finished) {
                CCRawList<Room2> b = new CCRawList<Room2>(false);
                CCRawList<Room2> c = new CCRawList<Room2>(false);
                this.context.view.SetTouchSwallowed(false);
                this.view.SetTouchSwallowed(false);
                foreach (SceneNode e in this.context.layer.GetSubviewList()) {
                    if ((e is PlayLayer)) {
                        c.Add(((PlayLayer)(e)).Level);
                    }
                }
                b.Add(this.context.targetItem);
                for (int f = 0; f < this.context.layer.GetSubviewList().Count; f++) {
                    SceneNode n = this.context.layer.GetSubviewList()[f];
                    if (((n is PlayLayer) 
                                && (b.Contains(((PlayLayer)(n)).Level) == false))) {
                        n.RemoveFromSuperview();
                        ((CCNode)(n)).Dispose();
                        f--;
                    }
                }
                foreach (Room2 r in c) {
                    b.Remove(r);
                }
                foreach (Room2 s in b) {
                    if ((s != null)) {
                        this.context.layer.AddFurnitureView(s);
                    }
                }
                this.context.layer.SetDragging(false);
                if (DeviceReport.TryWriteTimestamp()) {
                    DeviceReport.SaveToDisk();
                    DeviceReport.ClearCacheFile();
                }
            }
        }

        [System.Serializable()]
        private sealed class SceneCallbacks {
            
            public static System.Action<bool> FinishedHandler;
            
            public static readonly SceneCallbacks Instance = new SceneCallbacks();
            
            internal void HandleFinished(bool finished) {
            }
        }
        
        private void OpenRoomInOtherApp(Room2 a) {
            DeviceReport.StartBackgroundThread();
            DeviceReport.GetCurrentConfig().BeginTransition();
            int b = 0;
            if (ExtensionMethods.MyExtensions.IsEqualToString(a.GetRoomType(), ResourceDecoder.ReadResourceString(5138))) {
                b = 1;
            }
            GridPosition c = a.FindPosition(a.GetRoomType());
            string d = "";
            if (ExtensionMethods.MyExtensions.IsEqualToString(a.GetRoomType(), ResourceDecoder.ReadResourceString(7052))) {
                d = ResourceDecoder.ReadResourceString(7086);
            }
            if (ExtensionMethods.MyExtensions.IsEqualToString(a.GetRoomType(), ResourceDecoder.ReadResourceString(6412))) {
                d = ResourceDecoder.ReadResourceString(7156);
            }
            if (ExtensionMethods.MyExtensions.IsEqualToString(a.GetRoomType(), ResourceDecoder.ReadResourceString(5534))) {
                d = ResourceDecoder.ReadResourceString(7114);
            }
            if (ExtensionMethods.MyExtensions.IsEqualToString(a.GetRoomType(), ResourceDecoder.ReadResourceString(5138))) {
                d = ResourceDecoder.ReadResourceString(7198);
            }
            if ((d == null)) {
                d = "";
            }
            string e = (ResourceDecoder.ReadResourceString(9354) 
                        + c.X.ToString() 
                        + ResourceDecoder.ReadResourceString(4786) 
                        + c.Y.ToString() 
                        + ResourceDecoder.ReadResourceString(4786) 
                        + b.ToString());
            PlatformHelper.LogMessage((ResourceDecoder.ReadResourceString(9368) 
                            + d 
                            + ResourceDecoder.ReadResourceString(7528) 
                            + e));
            this.ClearRoomViews();
            this.ClearActivePlot();
            PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6664), 0);
            PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6644), 0);
            Android.Content.Intent i = ((Android.Content.Context)(DeviceReport.CurrentActivity)).PackageManager
                        .GetLaunchIntentForPackage(d);
            if ((i == null)) {
                return;
            }
            i.PutExtra(ResourceDecoder.ReadResourceString(6704), e);
            i.AddFlags(Android.Content.ActivityFlags.SingleTop);
            ((Android.Content.Context)(DeviceReport.CurrentActivity)).StartActivity(i);
        }
        
        public PlayLayer FindViewFor(Room2 a) {
            return this.FindViewFor(a, 0);
        }
        
        public PlayLayer FindViewFor(Room2 a, int b) {
            DragContext c = new DragContext();
            c.targetItem = a;
            c.layer = this;
            if (this.IsDragging()) {
                return this.GetViewForRoom(this.selectedFurniture);
            }
            if ((this.selectedFurniture == null)) {
                this.SetContentRect(new BriroVia.CGRect((1024 * c.targetItem.GetOriginX()), ((float)((-768 * c.targetItem.GetOriginY()) 
                                    + (((c.targetItem.GetViewHeight() * c.targetItem.GetDensity()) - c.targetItem.GetViewHeight()) / 2D))), 1024F, 768F));
            }
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(9392));
            PlatformHelper.LogMessage(string.Concat(ResourceDecoder.ReadResourceString(9482), c.targetItem.GetBackgroundName()));
            if (((c.targetItem.GetRoomType() != null) 
                        && (c.targetItem.GetRoomType().Equals(ResourceDecoder.ReadResourceString(5138)) == false))) {
                PulseAnimator y = new PulseAnimator();
                y.view = this.GetViewForRoom(this.selectedFurniture);
                if ((y.view != null)) {
                    SceneNode.RunAnimationCore(0.5D, 0D, EaseType.Linear, new System.Action(y.Pulse), SceneCallbacks.FinishedHandler ?? (SceneCallbacks.FinishedHandler 
                                = new System.Action<bool>(SceneCallbacks.Instance.HandleFinished)));
                }
                new DelayedInvoker<Room2>(new System.Action<Room2>(this.OpenRoomInOtherApp), c.targetItem, 0.5F);
                return this.GetViewForRoom(this.selectedFurniture);
            }
            this.SetDragging(true);
            c.view = null;
            int d = this.CurrentSlot();
            int e = 0;
            if ((this.selectedFurniture != null)) {
                e = ((int)((((this.selectedFurniture.GetScaleFactor() * this.selectedFurniture.GetDensity()) - 1024D) / 512D)));
            }
            TouchEvent f = new TouchEvent();
            foreach (SceneNode child in this.GetSubviewList()) {
                if ((child is PlayLayer)) {
                    f.Add(((PlayLayer)(child)).Level);
                }
            }
            if (((c.targetItem.GetTheme() == null) 
                        || ((c.targetItem.GetTheme().ToDateTime() - DateTime.Now).TotalSeconds < -30D))) {
                c.targetItem.ReloadHeldObjects();
            }
            if (((this.selectedFurniture != c.targetItem) 
                        && (f.Contains(c.targetItem) == false))) {
                this.AddFurnitureView(c.targetItem);
            }
            c.sourceItem = this.selectedFurniture;
            if ((this.selectedFurniture != null)) {
                this.selectedFurniture.SetTheme(new TimeStamp(DateTime.Now));
            }
            this.selectedFurniture = c.targetItem;
            this.SetSlotCount((((int)(((this.selectedFurniture.GetScaleFactor() * this.selectedFurniture.GetDensity()) - 1024D))) / 512));
            this.SetCurrentSlot(0);
            foreach (SceneNode child in this.GetSubviewList()) {
                if (!(child is PlayLayer)) {
                    continue;
                }
                PlayLayer layer = ((PlayLayer)(child));
                if ((layer.Level == this.selectedFurniture)) {
                    layer.IsRunning = true;
                    layer.MarkLayoutDirty();
                    c.view = layer;
                    layer.Pause();
                    layer.SetMuteLevel(0D);
                }
                else {
                    layer.IsRunning = false;
                    layer.Resume();
                    layer.SetMuteLevel(0.8D);
                    foreach (SceneNode descendant in layer.GetDescendants()) {
                        if ((descendant as BriroVia.ObjectView) != null) {
                            ((BriroVia.ObjectView)(descendant)).Object.PurgeStoredViews();
                        }
                    }
                }
            }
            c.speedFactor = 0.25F;
            this.SetCurrentSlot(b);
            if ((this.CurrentSlot() > this.SlotCount())) {
                this.SetCurrentSlot(this.SlotCount());
            }
            float n = 0F;
            float p = 0F;
            if ((c.targetItem.GetMargin() > 0)) {
                n = ((c.targetItem.GetMargin() - DeviceReport.GetDefaultZoom()) / 2F);
            }
            if ((n < 0F)) {
                n = 0F;
            }
            if (((c.sourceItem != null) 
                        && (c.sourceItem.GetMargin() > 0))) {
                p = ((c.sourceItem.GetMargin() - DeviceReport.GetDefaultZoom()) / 2F);
            }
            if ((p < 0F)) {
                p = 0F;
            }
            c.scrollOffset = 0F;
            float r = 0F;
            int v = 100;
            int x = 100;
            if ((c.sourceItem != null)) {
                v = System.Math.Abs((c.sourceItem.GetOriginY() - this.selectedFurniture.GetOriginY()));
                x = System.Math.Abs((c.sourceItem.GetOriginX() - this.selectedFurniture.GetOriginX()));
                if (((x > 0) 
                            && (((c.sourceItem.GetScaleFactor() * c.sourceItem.GetDensity()) > 1024D) 
                            || ((this.selectedFurniture.GetScaleFactor() * this.selectedFurniture.GetDensity()) > 1024D)))) {
                    x--;
                }
            }
            if (((c.view != null) 
                        && (((x + v) > 1) 
                        || (c.sourceItem.GetDepth() != c.targetItem.GetDepth()) 
                        || ((v != 0) 
                        && (string.Equals(this.selectedFurniture.GetRoomType(), ResourceDecoder.ReadResourceString(7052)) == false) 
                        && (string.Equals(this.selectedFurniture.GetRoomType(), ResourceDecoder.ReadResourceString(9516)) == false) 
                        && (string.Equals(this.selectedFurniture.GetRoomType(), ResourceDecoder.ReadResourceString(9548)) == false) 
                        && (this.selectedFurniture.GetIsEnabled() == false))))) {
                PlacementAnimator placement = new PlacementAnimator();
                placement.context = c;
                placement.view = this.GetViewForRoom(placement.context.sourceItem);
                if ((placement.view != null)) {
                    CCPoint anchor = new CCPoint(((float)(((d + 1) / (e + 2D)))), 0.5F);
                    placement.view.layoutController.SetPivot(anchor);
                    placement.view.SetDisplayRect(BriroVia.CGRect.Make(((1024 * placement.context.targetItem.GetOriginX()) 
                                        - ((d - this.CurrentSlot()) * 512)), 
                                    ((-768 * placement.context.targetItem.GetOriginY()) - r - p), 
                                    ((e + 2) * 512), 768F));
                    placement.view.ApplyUniformScale(1F);
                    placement.view.SetTouchSwallowed(false);
                }
                placement.context.view.SetTouchSwallowed(false);
                this.SetLogicalPosition(new CCPoint(((float)((1024 * -placement.context.targetItem.GetOriginX()) - (this.CurrentSlot() * 512) + 512)), 
                                ((float)((-768 * -placement.context.targetItem.GetOriginY()) + 384))));
                if ((placement.view != null)) {
                    placement.view.layoutController.SetLayerIndex(100);
                }
                placement.context.view.layoutController.SetPivot(new CCPoint(((float)(((b + 1) / (this.SlotCount() + 2D)))), 0.5F));
                placement.context.view.SetDisplayRect(BriroVia.CGRect.Make((1024 * placement.context.targetItem.GetOriginX()), 
                                ((-768 * placement.context.targetItem.GetOriginY()) - placement.context.scrollOffset - n), 
                                ((this.SlotCount() + 2) * 512), 768F));
                if (((placement.context.sourceItem == null) 
                            || (placement.context.sourceItem.GetOriginY() <= placement.context.targetItem.GetOriginY()))) {
                    placement.context.view.ApplyUniformScale(((float)((0.7D * placement.context.targetItem.GetDensity()))));
                }
                else {
                    placement.context.view.ApplyUniformScale(((float)((1.8D * placement.context.targetItem.GetDensity()))));
                }
                base.ScheduleOnce(new System.Action<float>(placement.StartPlacement), 0.1F);
                return c.view;
            }
            ReflowAnimator reflow = new ReflowAnimator();
            reflow.context = c;
            reflow.context.view.SetLogicalPosition(new CCPoint(reflow.context.view.GetLogicalPosition().X, (reflow.context.view.GetLogicalPosition().Y - n)));
            reflow.view = this.GetViewForRoom(reflow.context.sourceItem);
            base.ScheduleOnce(new System.Action<float>(reflow.StartReflow), 0.1F);
            return c.view;
        }
        
        public PlayLayer GetViewForRoom(Room2 a) {
            foreach (SceneNode c in this.GetSubviewList()) {
                if (((c is PlayLayer) 
                            && (((PlayLayer)(c)).Level == a))) {
                    PlayLayer d = ((PlayLayer)(c));
                    return d;
                }
            }
            return null;
        }
        
        public void AddFurnitureView(Room2 a) {
            PlayLayer b = new PlayLayer(BriroVia.CGRect.Make(((float)((1024 * a.GetOriginX()) 
                                + (((a.GetScaleFactor() * a.GetDensity()) - a.GetScaleFactor()) / 2D))), 
                            ((float)((-768 * a.GetOriginY()) 
                                + (((a.GetViewHeight() * a.GetDensity()) - a.GetViewHeight()) / 2D))), 
                            a.GetScaleFactor(), a.GetViewHeight()));
            b.ApplyUniformScale(((float)(a.GetDensity())));
            b.IsRunning = false;
            b.LoadLevel(a);
            this.AddSubview(b);
        }
        
        private void FadeInActivePlot(float a) {
            if ((this.activePlot == null)) {
                return;
            }
            BufferedMediaExo b = this.activePlot;
            b.SetVolume((b.GetVolume() + 0.02F));
            if ((this.activePlot.GetVolume() >= 1F)) {
                this.Unschedule(this.FadeInActivePlot);
            }
        }
        
        public void UpdateGrowingPlots(float a) {
            HashSet<BufferedMediaExo> b = new HashSet<BufferedMediaExo>();
            foreach (BufferedMediaExo d in this.activePlots) {
                d.SetVolume((d.GetVolume() - 0.02F));
                if ((d.GetVolume() <= 0F)) {
                    d.StopClip();
                    d.ReleaseClip();
                    b.Add(d);
                }
            }
            this.activePlots.ExceptWith(b);
            if ((this.activePlots.Count == 0)) {
                this.Unschedule(this.UpdateGrowingPlots);
            }
        }

        public BufferedMediaExo GetPlot(string a) {
            return this.LoadPlot(a, false);
        }
        
        public BufferedMediaExo LoadPlot(string a, bool b) {
            if ((this.plotKey != null)) {
                this.plotProgress[this.plotKey] = this.activePlot.GetCurrentTime();
                this.plotTimestamps[this.plotKey] = DateTime.Now;
            }
            if (((this.activePlot != null) 
                        && ExtensionMethods.MyExtensions.IsEqualToString(a, this.plotKey))) {
                return this.activePlot;
            }
            if ((this.activePlot != null)) {
                this.activePlots.Add(this.activePlot);
                this.Schedule(this.UpdateGrowingPlots, 0F);
            }
            this.plotKey = (a ?? "");
            this.activePlot = new BufferedMediaExo();
            this.activePlot.Load(a);
            this.activePlot.SetNumberOfLoops(-1F);
            this.activePlot.PlayClip();
            if (b) {
                this.activePlot.SetReadyListener(this.ResumeFromSavedPosition);
            }
            return this.activePlot;
        }
        
        private void ResumeFromSavedPosition(BufferedMediaExo a) {
            if ((this.plotKey == null)) {
                return;
            }
            float b = 0F;
            DateTime c = DateTime.Now;
            this.plotProgress.TryGetValue(this.plotKey, out b);
            this.plotTimestamps.TryGetValue(this.plotKey, out c);
            DateTime e = DateTime.Now;
            System.TimeSpan d = e.Subtract(c);
            if ((a.GetDuration() > 0F)) {
                b = (((float)((b + d.TotalSeconds))) % a.GetDuration());
                a.SetCurrentTime(b);
            }
            this.activePlot.SetVolume(0F);
            this.Schedule(this.FadeInActivePlot, 0F);
        }
        
        public void ClearActivePlot() {
            if ((this.activePlot == null)) {
                return;
            }
            this.activePlot.StopClip();
            this.activePlot.ReleaseClip();
            this.activePlot = null;
            this.plotKey = null;
        }
    }
}
