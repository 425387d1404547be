using BriroVia;
using System.Collections.Generic;
using System;
using CocosSharp;

namespace Scene {
    internal partial class SceneNode : CocosSharp.CCSprite {

        /// <summary>
        /// Set by EnableNeedsLayout; the next UpdateLayout reapplies the anchor point across the
        /// subtree, calls DrawRect once and clears it.
        /// </summary>
        protected bool NeedsLayout = true;
        /// <summary>
        /// Set by the constructor and MarkLayoutPending; the next UpdateLayout calls LayoutSubviews
        /// once and clears it.
        /// </summary>
        protected bool LayoutPending;

        /// <summary>
        /// Engine Position snapshotted by CaptureAnimationStart before an animation block changes
        /// it; the move tween starts here, or from a running move's end point when that move is
        /// replaced.
        /// </summary>
        protected CocosSharp.CCPoint SavedPosition;
        /// <summary>
        /// Engine-space point that SetLogicalPosition records instead of moving the node while an
        /// animation block or a PositionTo move is running; RunAnimationCore tweens toward it.
        /// </summary>
        protected CocosSharp.CCPoint TargetPosition;
        /// <summary>
        /// Per-channel flag, like the four below, raised by the animating setters after
        /// CaptureAnimationStart has cleared it; inside RunAnimationCore only raised channels get a
        /// tween.
        /// </summary>
        protected bool IsPositionAnimating;

        protected bool IsScaleAnimating;
        protected bool IsRotationAnimating;
        protected bool IsOpacityAnimating;
        protected bool IsSkewAnimating;

        /// <summary>
        /// Values from before the current animation block, snapshotted once per block by
        /// CaptureAnimationStart; each tween starts from them and its back action returns to them.
        /// </summary>
        protected float SavedScaleX;
        protected float SavedScaleY;
        /// <summary>
        /// The values set during the block, read just before the node is reset to its snapshot;
        /// these are the tween end points.
        /// </summary>
        protected float ScaleXBeforeTween;
        protected float ScaleYBeforeTween;
        protected float RotationBackup;
        protected float SavedRotation;
        protected float RotationBeforeTween;
        protected float SavedOpacity;
        protected float OpacityBeforeTween;
        protected float SavedSkewX;
        protected float SkewXBeforeTween;
        protected float SavedSkewY;
        protected float SkewYBeforeTween;
        /// <summary>
        /// Render target holding the composed result shown by MaskSprite; for a touch-swallowed
        /// node it is the content texture itself.
        /// </summary>
        protected CocosSharp.CCRenderTexture MaskTexture;
        /// <summary>
        /// Render target receiving a plain Visit of this node and its children during a mask
        /// refresh.
        /// </summary>
        protected CocosSharp.CCRenderTexture contentTexture;
        /// <summary>
        /// Carries the content texture so it can be drawn into MaskTexture with a chosen blend
        /// function.
        /// </summary>
        protected CocosSharp.CCSprite BackgroundSprite;
        /// <summary>
        /// Engine child that, while mask rendering is on, is the only visible child and displays
        /// the composed texture.
        /// </summary>
        protected CocosSharp.CCSprite MaskSprite;
        protected CocosSharp.CCRenderTexture OverlayTexture;
        protected CocosSharp.CCSprite MaskSourceSprite;
        /// <summary>
        /// Sprite of the layout controller's linked node, set by RefreshOverlay and drawn into
        /// MaskTexture before the content.
        /// </summary>
        protected CocosSharp.CCSprite OverlaySprite;

        /// <summary>
        /// Actions built by ApplyAnimationOptions in RunAnimationCore, wrapping the raw tween in
        /// easing, reverse and repeat.
        /// </summary>
        protected CocosSharp.CCFiniteTimeAction ScaleTween;
        protected CocosSharp.CCFiniteTimeAction OpacityTween;
        protected CocosSharp.CCFiniteTimeAction RotationTween;
        protected CocosSharp.CCFiniteTimeAction SkewTween;
        /// <summary>
        /// Handles returned by RunAction; their IsDone decides whether a running tween is stopped,
        /// kept or retargeted.
        /// </summary>
        protected CocosSharp.CCActionState PositionAction;
        protected CocosSharp.CCActionState RotationAction;
        protected CocosSharp.CCActionState OpacityAction;
        protected CocosSharp.CCActionState ScaleAction;
        /// <summary>
        /// While one of these is running and no animation block is active, ApplyUniformScale and
        /// SetLogicalPosition retarget it instead of writing the value directly.
        /// </summary>
        public ScaleStates.ScaleState ScaleTo;
        public MoveStates.MoveState PositionTo;
        protected CocosSharp.CCActionState SkewAction;

        /// <summary>
        /// SizeChanged is raised by SetContentRect.
        /// </summary>
        protected bool SizeChanged;
        protected bool IsCascadeDirty;
        protected bool IsRenderDirty;
        protected bool IsTransformDirty;
        protected bool IsFrameDirty;
        protected bool IsGeometryDirty;
        protected bool IsContentDirty;
        protected bool IsZOrderDirty;
        protected bool IsSizeDirty;
        /// <summary>
        /// Raised by most visual setters and tree changes; UpdateFrame scans the subtree, clears
        /// every flag it finds and re-renders the mask only if at least one was set.
        /// </summary>
        protected bool needsRefresh;

        /// <summary>
        /// Per-node guard so a mask refresh for this node is not started again while one is in
        /// progress.
        /// </summary>
        private bool isUpdatingMask;
        private int siblingIndex = 0;

        protected bool GetNeedsRefresh() {
            return needsRefresh;
        }

        protected void SetNeedsRefresh(bool value) {
            needsRefresh = value;
        }

        public int GetSiblingIndex() {
            return siblingIndex;
        }

        public void SetSiblingIndex(int value) {
            siblingIndex = value;
        }

        public void MarkNeedsRefresh() {
            SetNeedsRefresh(true);
        }

        /// <summary>
        /// Solid rectangle drawn behind the content, rebuilt by SetFillColor.
        /// </summary>
        private Shapes.PolygonNode fillNode;
        /// <summary>
        /// Scheduler source for delayed animation blocks and completion callbacks; RunAnimationCore
        /// needs it set whenever a delay or completion is given.
        /// </summary>
        public static CCApplication GameApp = null;
        /// <summary>
        /// Raised for the duration of any node's mask render, so VisitRenderer leaves child
        /// visibility alone while a subtree is captured.
        /// </summary>
        private static bool isRenderingMask = false;
        /// <summary>
        /// True only inside RunAnimationCore while the block and the tween setup run; setters then
        /// record targets instead of stopping or retargeting running actions.
        /// </summary>
        private static bool isAnimating;
        private static bool isApplyingScale;

        public GameSprites.SkewSprite GetAnimatedChild() {
            return animatedChild;
        }

        public void SetAnimatedChild(GameSprites.SkewSprite value) {
            animatedChild = value;
        }

        /// <summary>
        /// Reset to 0 at the start of each animation block and optionally set from inside it
        /// through SetRepeatCount; 0 with the Repeat option means repeat forever.
        /// </summary>
        private static uint repeatCount;
        /// <summary>
        /// Created on first registration; pairs touches with nodes, and TryRegisterTouch keeps each
        /// touch and each node in at most one pair.
        /// </summary>
        private static System.Collections.Generic.List<System.Tuple<CCTouch, SceneNode>> touchRegistrations;
        /// <summary>
        /// Non-null only during RunAnimationCore; lists the nodes whose starting values have been
        /// snapshotted in the current block.
        /// </summary>
        private static System.Collections.Generic.List<SceneNode> animatedNodes;

        /// <summary>
        /// Anchor point of this node measured from the bottom-left of the parent's content rect;
        /// SetLogicalPosition turns it into the engine Position.
        /// </summary>
        private CCPoint logicalPosition;
        /// <summary>
        /// Unscaled size of the node's content; its origin is normally zero.
        /// </summary>
        private CGRect contentRect;
        /// <summary>
        /// Frame in the parent's logical space; its size divided by the content size is an extra
        /// scale factor applied by ApplyDisplayScale.
        /// </summary>
        private CGRect displayRect;
        private bool hidden;
        /// <summary>
        /// Nominally 0 to 1; converted and clamped to a byte for the engine.
        /// </summary>
        private float opacityValue;
        /// <summary>
        /// Sprite stretched to the content rect that receives the node's two skew angles.
        /// </summary>
        private GameSprites.SkewSprite animatedChild;
        /// <summary>
        /// Applied as SkewX on the animated child and, in ConvertPointBetween, treated as degrees
        /// to shorten the target's X scale.
        /// </summary>
        private float rotationAngle;
        private float skewYAngle;
        private float auxValueX;
        private float auxValueY;
        private string rawTag;
        /// <summary>
        /// User scale, kept apart from the engine scale, which also includes the display-to-content
        /// ratio.
        /// </summary>
        private float scaleXValue;
        private float scaleYValue;
        private bool interactive;
        /// <summary>
        /// Besides its touch meaning, switches on mask rendering in UpdateFrame and makes the
        /// content texture the final texture.
        /// </summary>
        private bool touchSwallowed;
        private bool touchEnabled;
        private SceneNode ownerNode;
        /// <summary>
        /// Ordered SceneNode children; later entries are hit-tested first, and MoveToFront moves a
        /// node to the end.
        /// </summary>
        private CCRawList<SceneNode> subviews;
        /// <summary>
        /// Child created by the constructor; receives content bounds and supplies the layer index,
        /// the lock state and the linked node that turns on mask rendering.
        /// </summary>
        public Drawing.SpriteNode layoutController;
        private CCColor4B fillColor;
        private string nodeTag;

        public bool GetInteractive() {
            return interactive;
        }

        public void SetInteractive(bool value) {
            interactive = value;
        }

        public CCPoint GetLogicalPosition() {
            return logicalPosition;
        }

        /// <summary>
        /// Converts the logical position into the engine Position by subtracting the parent's
        /// anchor offset within its content rect. Example: parent content 200x100 with anchor (0.5,
        /// 0.5) and value (150, 50) gives (50, 0). Without a SceneNode parent the target is the
        /// origin. The display rect origin is kept in step, and during an animation block or a
        /// running PositionTo the engine Position is not written.
        /// </summary>
        public void SetLogicalPosition(CCPoint value) {
            if (!logicalPosition.Equals(value)) {
                SetNeedsRefresh(true);
            }

            // The snapshot must come before raising the flag, because CaptureAnimationStart clears
            // the flags on first capture.
            CaptureAnimationStart(this);
            IsPositionAnimating = true;
            logicalPosition = value;

            CCPoint target;
            SceneNode parent = GetSceneParent();
            if (parent == null) {
                target = new CCPoint(0, 0);
            } else {
                target = new CCPoint(value.X - parent.contentRect.size.Width * parent.AnchorPoint.X, value.Y - parent.contentRect.size.Height * parent.AnchorPoint.Y);
            }

            // The display origin is the logical position minus this node's own anchor offset,
            // using the content size. Example: content 40x20, anchor (0.5, 0.5) and logical (100,
            // 50) give a rect at (80, 40) of size 40x20.
            displayRect = CGRect.Make(logicalPosition.X - contentRect.size.Width * AnchorPoint.X, logicalPosition.Y - contentRect.size.Height * AnchorPoint.Y, contentRect.size.Width, contentRect.size.Height);

            // Inside an animation block the node stays where it is; RunAnimationCore later tweens
            // from SavedPosition to this target.
            if (isAnimating) {
                TargetPosition = target;
                return;
            }

            // A running move is redirected to the new end point rather than jumped over.
            if (PositionTo != null && !PositionTo.IsDone) {
                TargetPosition = target;
                PositionTo.SetEndPosition(target);
                return;
            }

            Position = target;
        }

        public CGRect GetContentRect() {
            return contentRect;
        }

        /// <summary>
        /// Besides storing the size, forwards it to the layout controller and stretches the
        /// animated child to fill it, so a child with content 50x50 and a rect of 100x25 gets scale
        /// 2 by 0.5.
        /// </summary>
        public void SetContentRect(CGRect rect) {
            contentRect = rect;
            layoutController.SetContentBounds(rect);
            SetNeedsRefresh(true);
            if (GetAnimatedChild() != null) {
                GetAnimatedChild().ScaleX = rect.size.Width / GetAnimatedChild().ContentSize.Width;
                GetAnimatedChild().ScaleY = rect.size.Height / GetAnimatedChild().ContentSize.Height;
            }

            SizeChanged = true;
            // A display rect with no width takes the content size, which keeps the
            // display-to-content scale at 1.
            if (displayRect.size.Width == 0) {
                displayRect = CGRect.Make(0, 0, rect.size.Width, rect.size.Height);
            }

            ApplyDisplayScale();
        }

        public CGRect GetDisplayRect() {
            return displayRect;
        }

        /// <summary>
        /// The rect's origin plus its anchor offset becomes the logical position. Example: rect
        /// (10, 20, 100, 50) with anchor (0.5, 0.5) gives (60, 45).
        /// </summary>
        public void SetDisplayRect(CGRect rect) {
            SetNeedsRefresh(true);
            SetLogicalPosition(new CCPoint(rect.origin.X + rect.size.Width * AnchorPoint.X, rect.origin.Y + rect.size.Height * AnchorPoint.Y));
            // Reassigned after SetLogicalPosition, which rebuilds the display rect from the
            // content size and would otherwise replace the requested size.
            displayRect = rect;
            // With no content size yet, content adopts the display size, so the display scale
            // starts at 1 and ApplyDisplayScale does not divide by zero.
            if (contentRect.size.Width == 0) {
                contentRect = CGRect.Make(0, 0, rect.size.Width, rect.size.Height);
            }

            ApplyDisplayScale();
        }

        public bool IsHidden() {
            return hidden;
        }

        /// <summary>
        /// Visible is always written, but the refresh flag only on a real change.
        /// </summary>
        public void SetHidden(bool value) {
            Visible = !value;
            if (hidden != value) {
                SetNeedsRefresh(true);
                hidden = value;
            }
        }

        public bool IsTouchSwallowed() {
            return touchSwallowed;
        }

        public void SetTouchSwallowed(bool value) {
            touchSwallowed = value;
        }

        public bool IsTouchEnabled() {
            return touchEnabled;
        }

        public void SetTouchEnabled(bool value) {
            touchEnabled = value;
        }

        public SceneNode GetOwnerNode() {
            return ownerNode;
        }

        public void SetOwnerNode(SceneNode value) {
            ownerNode = value;
        }

        public CCRawList<SceneNode> GetSubviewList() {
            return new CocosSharp.CCRawList<SceneNode>(subviews, false);
        }

        public CCColor4B GetFillColor() {
            return fillColor;
        }

        /// <summary>
        /// Equal colors return early. Otherwise any old fill is removed and a new rectangle of the
        /// current content size, centered on the node's local origin, is added behind zero-z
        /// children; AttachChild then moves it to the center of the content rect. Color channels
        /// are scaled from 0..255 to 0..1.
        /// </summary>
        public void SetFillColor(CCColor4B color) {
            if (fillColor == color) {
                return;
            }

            fillColor = color;
            if (fillNode != null) {
                RemoveChild(fillNode, true);
            }

            fillNode = new Shapes.PolygonNode(contentRect);
            System.Collections.Generic.List<CocosSharp.CCPoint> points = new System.Collections.Generic.List<CCPoint>();
            points.Add(new CocosSharp.CCPoint(-contentRect.size.Width / 2, -contentRect.size.Height / 2));
            points.Add(new CocosSharp.CCPoint(contentRect.size.Width / 2, -contentRect.size.Height / 2));
            points.Add(new CocosSharp.CCPoint(contentRect.size.Width / 2, contentRect.size.Height / 2));
            points.Add(new CocosSharp.CCPoint(-contentRect.size.Width / 2, contentRect.size.Height / 2));
            fillNode.SetFillColor(new CocosSharp.CCColor4F(fillColor.R / 255f, fillColor.G / 255f, fillColor.B / 255f, fillColor.A / 255f));
            fillNode.SetPoints(points.ToArray());
            AttachChild(fillNode);
            fillNode.ZOrder = -1;
        }

        public string GetNodeTag() {
            return nodeTag;
        }

        public void SetNodeTag(string value) {
            nodeTag = value;
        }

        public bool IsTouchable() {
            return IsTouchEnabled();
        }

        public void SetTouchable(bool value) {
            SetTouchEnabled(value);
        }

        public float GetOpacityValue() {
            return opacityValue;
        }

        /// <summary>
        /// The snapshot comes first so an animation block sees the old opacity. A zero value makes
        /// the engine node invisible unless the node is already hidden. Example: 0.5 gives 127.5,
        /// stored as byte 127; 1.2 gives 306, clamped to 255.
        /// </summary>
        public void SetOpacityValue(float value) {
            CaptureAnimationStart(this);
            if (!IsHidden()) {
                base.Visible = value != 0;
            }

            SetNeedsRefresh(true);
            IsOpacityAnimating = true;
            opacityValue = value;
            float opacity = opacityValue * 255;
            if (opacity > 255) {
                opacity = 255;
            } else if (opacity < 0) {
                opacity = 0;
            }

            if (fillNode != null) {
                SetFillColor(GetFillColor());
            }

            base.Opacity = (byte) opacity;
        }

        public SceneNode GetParentNode() {
            return GetSceneParent();
        }

        public void SetParentNode(SceneNode parent) {
            AttachTo(parent);
        }

        /// <summary>
        /// Looks at the engine parent, then one level further up, so a SceneNode placed inside a
        /// plain engine node still finds the SceneNode above that container; deeper gaps return
        /// null.
        /// </summary>
        public SceneNode GetSceneParent() {
            if (Parent is SceneNode) {
                return (SceneNode) Parent;
            }

            CCNode grandParent = Parent != null ? Parent.Parent : null;
            if (!(grandParent is SceneNode)) {
                return null;
            }

            return (SceneNode) grandParent;
        }

        /// <summary>
        /// A null parent is ignored and the node stays where it is.
        /// </summary>
        public void AttachTo(SceneNode parent) {
            if (parent != null) {
                parent.AddSubview(this);
            }
        }

        public float GetRotationAngle() {
            return rotationAngle;
        }

        /// <summary>
        /// Feeds the skew-X channel: it raises IsSkewAnimating, so RunAnimationCore tweens it with
        /// the skew action, and pushes the value to the animated child as SkewX.
        /// </summary>
        public void SetRotationAngle(float value) {
            SetNeedsRefresh(true);
            CaptureAnimationStart(this);
            IsSkewAnimating = true;
            rotationAngle = value;
            if (GetAnimatedChild() != null) {
                GetAnimatedChild().SkewX = rotationAngle;
            }
        }

        public float GetSkewYAngle() {
            return skewYAngle;
        }

        /// <summary>
        /// Same flow as SetRotationAngle, for the Y skew.
        /// </summary>
        public void SetSkewYAngle(float value) {
            SetNeedsRefresh(true);
            CaptureAnimationStart(this);
            IsSkewAnimating = true;
            skewYAngle = value;
            if (GetAnimatedChild() != null) {
                GetAnimatedChild().SkewY = skewYAngle;
            }
        }

        /// <summary>
        /// Order matters here: the scale values must exist before SetContentRect reaches
        /// ApplyDisplayScale, and the layout controller must exist before SetContentRect forwards
        /// bounds to it. Outside an animation block the capture calls inside the setters do
        /// nothing. The final Schedule makes UpdateFrame run every frame for the node's lifetime.
        /// </summary>
        public SceneNode() {
            base.IsOpacityCascaded = true;
            LayoutPending = true;
            scaleXValue = scaleYValue = 1;
            layoutController = new Drawing.SpriteNode(this);
            displayRect = new CGRect(0, 0, 0, 0);
            SetContentRect(new CGRect(0, 0, 0, 0));
            SetLogicalPosition(new CocosSharp.CCPoint(0, 0));
            AnchorPoint = new CCPoint(0.5f, 0.5f);
            AttachChild(layoutController);
            layoutController.SetPivot(new CocosSharp.CCPoint(0.5f, 0.5f));
            SetTouchEnabled(true);
            subviews = new CCRawList<SceneNode>(false);
            SetOpacityValue(1);
            IgnoreAnchorPointForPosition = false;
            EnableNeedsLayout();
            ContentSize = new CocosSharp.CCSize(0, 0);
            base.Schedule(UpdateFrame);
        }

        /// <summary>
        /// Content becomes the frame size at origin and the display rect the frame itself, so the
        /// node starts at display scale 1, placed at the frame's anchor point.
        /// </summary>
        public SceneNode(CGRect frame) : this() {
            displayRect = frame;
            SetContentRect(new CGRect(0, 0, frame.size.Width, frame.size.Height));
            SetDisplayRect(frame);
            layoutController.SetContentBounds(contentRect);
        }

        /// <summary>
        /// Only managed disposal tears down the tree. A copy of the subview list is walked because
        /// RemoveFromSuperview removes each entry from it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (!disposing) {
                return;
            }
            UnscheduleAll();
            foreach (SceneNode subview in new List<SceneNode>(subviews)) {
                subview.RemoveFromSuperview();
                subview.Dispose();
            }
        }

        /// <summary>
        /// For every ObjectView in this subtree, including this node, the tag is cut at the first
        /// '+'; "a+b+c" becomes "a".
        /// </summary>
        public void StripTagSuffixes() {
            foreach (SceneNode node in CollectDescendants()) {
                if (!(node is ObjectView)) {
                    continue;
                }

                string baseTag = node.GetNodeTag().Split('+')[0];
                node.SetNodeTag(baseTag);
            }
        }

        /// <summary>
        /// Returns only the second '+' segment of rawTag, so "a+b+c" yields "b"; a null tag or one
        /// without '+' yields null.
        /// </summary>
        public string GetTagSuffix() {
            if (rawTag != null) {
                string[] parts = rawTag.Split('+');
                if (parts.Length > 1) {
                    return parts[1];
                }
            }

            return null;
        }

        /// <summary>
        /// Multiplies this node's opacity by every SceneNode ancestor's; 0.5 under a parent at 0.8
        /// gives 0.4.
        /// </summary>
        private float GetCumulativeOpacity() {
            float opacity = opacityValue;
            SceneNode parent = GetSceneParent();
            while (parent != null) {
                opacity *= parent.GetOpacityValue();
                parent = parent.GetSceneParent();
            }

            return opacity;
        }

        /// <summary>
        /// The engine rotation holds the negated value, which GetRotationDegrees negates back;
        /// setting the current value returns at once.
        /// </summary>
        public void SetRotationDegrees(float value)
        {
            if (RotationX == -value)
            {
                return;
            }

            SetNeedsRefresh(true);
            CaptureAnimationStart(this);
            IsRotationAnimating = true;
            Rotation = -value;
            // Outside an animation block a running rotation tween is stopped so it does not
            // overwrite the new angle; inside a block RunAnimationCore deals with it.
            if (!isAnimating && RotationAction != null && !RotationAction.IsDone)
            {
                StopAction(RotationAction);
                RotationAction = null;
            }

            Rotation = -value;
        }

        public float GetRotationDegrees()
        {
            return -RotationX;
        }

        /// <summary>
        /// Engine scale is the display-to-content ratio times the user scale. Example: display
        /// width 200, content width 100 and ScaleX 1.5 give an engine ScaleX of 3. With no display
        /// width only the user scale is used.
        /// </summary>
        private void ApplyDisplayScale() {
            if (displayRect.size.Width != 0) {
                base.ScaleX = displayRect.size.Width / contentRect.size.Width * scaleXValue;
                base.ScaleY = displayRect.size.Height / contentRect.size.Height * scaleYValue;
                return;
            }

            base.ScaleX = scaleXValue;
            base.ScaleY = scaleYValue;
        }

        /// <summary>
        /// The getter returns the user scale only, never the combined engine value, so reading and
        /// writing round-trip.
        /// </summary>
        public override float ScaleX {
            get {
                return scaleXValue;
            } set {
                if (scaleXValue != value) {
                    SetNeedsRefresh(true);
                }

                scaleXValue = value;
                ApplyDisplayScale();
            }
        }

        public override float ScaleY {
            get {
                return scaleYValue;
            } set {
                if (scaleYValue != value) {
                    SetNeedsRefresh(true);
                }

                scaleYValue = value;
                ApplyDisplayScale();
            }
        }

        public float GetScaleXValue() {
            return scaleXValue;
        }

        /// <summary>
        /// Outside an animation block a running ScaleTo is retargeted and the stored scale left for
        /// it to change; inside a block, or with no running ScaleTo, the value is stored at once
        /// and RunAnimationCore tweens it later.
        /// </summary>
        public void ApplyUniformScale(float value) {
            if (scaleXValue != value || scaleYValue != value) {
                SetNeedsRefresh(true);
            }

            CaptureAnimationStart(this);
            IsScaleAnimating = true;
            isApplyingScale = true;
            if (!isAnimating && ScaleTo != null && !ScaleTo.IsDone) {
                ScaleTo.Retarget(0, value, value);
            } else {
                scaleXValue = value;
                scaleYValue = value;
            }

            ApplyDisplayScale();
            isApplyingScale = false;
        }

        /// <summary>
        /// SkewX and SkewY here are the engine's own skew properties, not the two angles passed to
        /// the animated child.
        /// </summary>
        public void ResetTransform()
        {
            SetNeedsRefresh(true);
            ApplyUniformScale(1);
            SetRotationDegrees(0);
            SkewX = 0;
            SkewY = 0;
        }

        /// <summary>
        /// Adds at z 0 and places the child at the center of the content rect relative to this
        /// node's anchor. Example: anchor (0, 0) and content width 100 put it at x = 50. A
        /// SkewSprite child also receives the current skew angles and the anchor as its offset.
        /// </summary>
        public void AttachChild(CocosSharp.CCNode node) {
            AddChild(node, 0);
            node.Position = new CocosSharp.CCPoint((0.5f - AnchorPoint.X) * GetContentRect().size.Width, (0.5f - AnchorPoint.Y) * GetContentRect().size.Height);
            if (!(node is GameSprites.SkewSprite)) {
                return;
            }

            ((GameSprites.SkewSprite) node).SkewX = rotationAngle;
            ((GameSprites.SkewSprite) node).SkewY = skewYAngle;
            ((GameSprites.SkewSprite) node).Offset = AnchorPoint;
        }

        /// <summary>
        /// The logical position is reapplied so the node keeps its logical place while its engine
        /// Position and display rect follow the new anchor. Child SceneNodes, apart from the two
        /// excluded types, reassign their own anchor, which reruns this setter for them and
        /// repositions the whole subtree against the new parent anchor; the animated child is
        /// recentered.
        /// </summary>
        public override CCPoint AnchorPoint {
            set {
                SetNeedsRefresh(true);
                base.AnchorPoint = value;
                SetLogicalPosition(GetLogicalPosition());
                if (base.Children == null) {
                    return;
                }

                foreach (CocosSharp.CCNode child in base.Children) {
                    if (child is SceneNode) {
                        if (!(child is Display.PageFlipper) && !(child is Game.Levels.PlayLayer)) {
                            child.AnchorPoint = child.AnchorPoint;
                        }
                    } else if (child == GetAnimatedChild()) {
                        child.Position = new CocosSharp.CCPoint((0.5f - value.X) * GetContentRect().size.Width, (0.5f - value.Y) * GetContentRect().size.Height);
                    }
                }
            } get {
                return base.AnchorPoint;
            }
        }

        /// <summary>
        /// Stops both the tween handle and PositionTo and forgets them.
        /// </summary>
        public void StopPositionAction() {
            base.StopAction(PositionAction);
            base.StopAction(PositionTo);
            PositionTo = null;
            PositionAction = null;
            IsPositionAnimating = false;
        }

        public void StopScaleActions() {
            base.StopAction(ScaleAction);
            base.StopAction(ScaleTo);
            ScaleTo = null;
            ScaleAction = null;
            IsScaleAnimating = false;
        }

        public void ClearRotationAction() {
            base.StopAction(RotationAction);
            RotationAction = null;
            IsRotationAnimating = false;
        }

        /// <summary>
        /// Adding a node to itself is ignored. The node leaves its old parent's list and engine
        /// children without cleanup, so its scheduled UpdateFrame and actions carry over, then is
        /// appended as the front-most subview.
        /// </summary>
        public virtual void AddSubview(SceneNode view) {
            if (view == this) {
                return;
            }

            SetNeedsRefresh(true);
            view.SetNeedsRefresh(true);
            if (view.GetSceneParent() != null) {
                view.GetSceneParent().SetNeedsRefresh(true);
            }

            view.DetachFromParent();
            view.RemoveFromParent(false);
            AttachChild(view);
            subviews.Add(view);
            // AttachChild set a center-based Position; this call replaces it with one derived from
            // the logical position against the new parent.
            view.SetLogicalPosition(view.GetLogicalPosition());
            view.SetHidden(view.IsHidden());
            view.RefreshSubviewIndex();
        }

        /// <summary>
        /// Lowers and then restores the layout controller's layer index, leaving the stored value
        /// as it was while calling SetLayerIndex twice.
        /// </summary>
        public void RefreshSubviewIndex() {
            Drawing.SpriteNode controller = layoutController;
            controller.SetLayerIndex(controller.GetLayerIndex() - 1);
            Drawing.SpriteNode sameController = layoutController;
            sameController.SetLayerIndex(sameController.GetLayerIndex() + 1);
        }

        /// <summary>
        /// Updates only the parent's subview list; callers change the engine child list separately.
        /// </summary>
        private void DetachFromParent() {
            SceneNode parent = (SceneNode) Parent;
            if (parent == null) {
                return;
            }

            parent.subviews.Remove(this);
        }

        /// <summary>
        /// Unregisters touches and drops stored tween references before leaving the subview list;
        /// RemoveFromParent with cleanup then stops the node's actions and schedules.
        /// </summary>
        public virtual void RemoveFromSuperview()
        {
            SetNeedsRefresh(true);
            if (GetSceneParent() != null)
            {
                GetSceneParent().SetNeedsRefresh(true);
            }

            UnregisterTouches();
            ClearOpacityTween();
            ClearPositionAction();
            ClearSkewTween();
            ClearRotationTween();
            ClearScaleAction();
            DetachFromParent();
            RemoveFromParent(true);
        }

        public CCRawList<SceneNode> GetDescendants() {
            return CollectDescendants();
        }

        /// <summary>
        /// Pre-order walk over subview lists, self first: A with subviews B (holding C) and D
        /// yields A, B, C, D. Engine children that are not subviews are skipped.
        /// </summary>
        public CCRawList<SceneNode> CollectDescendants() {
            CCRawList<SceneNode> descendants = new CocosSharp.CCRawList<SceneNode>(false);
            descendants.Add(this);
            foreach (SceneNode subview in subviews) {
                descendants.AddRange(subview.CollectDescendants());
            }

            return descendants;
        }

        public virtual void TouchesBegan(Input2.TouchEvent touchEvent) {
        }

        public virtual void TouchesMoved(Input2.TouchEvent touchEvent) {
        }

        public virtual void TouchesEnded(Input2.TouchEvent touchEvent) {
        }

        /// <summary>
        /// Acts on view's own parent, which must be a SceneNode; the view goes to the end of the
        /// list and so is hit-tested first.
        /// </summary>
        public void MoveToFront(SceneNode view) {
            int lastIndex = view.GetSceneParent().subviews.Count - 1;
            view.MoveToSubviewIndex(lastIndex);
        }

        public void SendToBack(SceneNode view) {
            view.MoveToSubviewIndex(0);
        }

        /// <summary>
        /// The view is appended first and then moved; index must lie between 0 and the number of
        /// other subviews.
        /// </summary>
        public void InsertSubviewAt(SceneNode view, int index)
        {
            AddSubview(view);
            view.MoveToSubviewIndex(index);
        }

        /// <summary>
        /// Without a SceneNode parent nothing changes.
        /// </summary>
        private void MoveToSubviewIndex(int index)
        {
            var parent = GetSceneParent();
            if (parent == null)
            {
                return;
            }

            parent.subviews.Remove(this);
            parent.subviews.Insert(index, this);
            RefreshSubviewIndex();
        }

        public void MarkLayoutPending() {
            LayoutPending = true;
        }

        /// <summary>
        /// Runs from UpdateFrame every frame; each pending flag causes exactly one call and is then
        /// cleared.
        /// </summary>
        public void UpdateLayout(float dt)
        {
            if (LayoutPending)
            {
                LayoutSubviews();
            }

            LayoutPending = false;
            if (NeedsLayout)
            {
                // Reassigning the anchor reruns its setter, which re-derives positions for this
                // node and its subtree.
                AnchorPoint = AnchorPoint;
                DrawRect(CGRect.Make(0, 0, 10, 10));
            }

            NeedsLayout = false;
        }

        public void EnableNeedsLayout() {
            NeedsLayout = true;
        }

        public virtual void LayoutSubviews() {
        }

        public virtual void DrawRect(CGRect rect) {
        }

        /// <summary>
        /// Maps a point from this node's content coordinates into its parent's: subtract this
        /// node's anchor offset, apply the local engine transform, then add the parent's anchor
        /// offset. Example with no scale or rotation: content 40x20, anchor (0.5, 0.5), Position
        /// (50, 0), parent 200x100 anchored at center; (0, 0) becomes (-20, -10), then (30, -10),
        /// then (130, 40). A SceneNode parent is required.
        /// </summary>
        public CCPoint ConvertToNodeSpace(CCPoint point) {
            point.X = point.X - GetContentRect().size.Width * AnchorPoint.X;
            point.Y = point.Y - GetContentRect().size.Height * AnchorPoint.Y;
            CocosSharp.CCAffineTransform transform = AffineLocalTransform;
            point = transform.Transform(point);
            point.X = point.X + GetSceneParent().contentRect.size.Width * GetSceneParent().AnchorPoint.X;
            point.Y = point.Y + GetSceneParent().contentRect.size.Height * GetSceneParent().AnchorPoint.Y;
            return point;
        }

        /// <summary>
        /// Maps a point given in target's coordinates into this node's coordinates; a null target
        /// gives the origin.
        /// </summary>
        public CCPoint ConvertPointTo(CCPoint point, SceneNode target) {
            if (target == null) {
                return new CocosSharp.CCPoint(0, 0);
            }

            return target.ConvertPointBetween(point, this);
        }

        /// <summary>
        /// Converts a point from this node's coordinates into target's: it climbs from this node
        /// with ConvertToNodeSpace until it meets a node on target's ancestor chain, then descends
        /// that chain with ConvertFromNodeSpace down to target. If the climb reaches a root without
        /// meeting the chain, no descent happens.
        /// </summary>
        public CCPoint ConvertPointBetween(CCPoint point, SceneNode target) {
            if (target == this) {
                return point;
            }

            // While converting, the target's scale is shortened by the cosine of its skew angles
            // in degrees, so 60 halves it; the writes go through the scale setters and are undone
            // at the end.
            float savedScaleX = target.ScaleX;
            float savedScaleY = target.ScaleY;
            if (target.GetRotationAngle() != 0) {
                target.ScaleX = (float) (target.ScaleX * System.Math.Cos(target.GetRotationAngle() / 180d * System.Math.PI));
            }

            if (target.GetSkewYAngle() != 0) {
                target.ScaleY = (float) (target.ScaleY * System.Math.Cos(target.GetSkewYAngle() / 180d * System.Math.PI));
            }

            // Target first, then each SceneNode ancestor up to the root.
            CocosSharp.CCRawList<SceneNode> targetChain = new CocosSharp.CCRawList<SceneNode>(false);
            targetChain.Add(target);
            SceneNode node = target.GetSceneParent();
            while (node != null) {
                targetChain.Add(node);
                node = node.GetSceneParent();
            }

            SceneNode commonAncestor = null;
            node = this;
            while (node != null && node.GetSceneParent() != null) {
                point = node.ConvertToNodeSpace(point);
                node = node.GetSceneParent();
                if (targetChain.Contains(node)) {
                    commonAncestor = node;
                    break;
                }
            }

            // Reversed to root-first so the descent applies ConvertFromNodeSpace from just below
            // the common ancestor down to target.
            targetChain.Reverse();
            bool belowAncestor = false;
            for (int index = 0; index < targetChain.Count; index++) {
                SceneNode item = targetChain[index];
                if (belowAncestor) {
                    point = item.ConvertFromNodeSpace(point);
                }

                if (item == commonAncestor) {
                    belowAncestor = true;
                }
            }

            if (target.GetRotationAngle() != 0) {
                target.ScaleX = savedScaleX;
            }

            if (target.GetSkewYAngle() != 0) {
                target.ScaleY = savedScaleY;
            }

            return point;
        }

        /// <summary>
        /// Converts the min and max corners separately and spans the result between them; if the
        /// mapping flips an axis, the width or height comes out negative.
        /// </summary>
        public CGRect ConvertRectBetween(CGRect rect, SceneNode target) {
            if (this == target) {
                return rect;
            }

            var minPoint = new CocosSharp.CCPoint(CGRect.GetMinX(rect), CGRect.GetMinY(rect));
            var maxPoint = new CocosSharp.CCPoint(CGRect.GetMaxX(rect), CGRect.GetMaxY(rect));
            minPoint = ConvertPointBetween(minPoint, target);
            maxPoint = ConvertPointBetween(maxPoint, target);
            return CGRect.Make(minPoint.X, minPoint.Y, maxPoint.X - minPoint.X, maxPoint.Y - minPoint.Y);
        }

        /// <summary>
        /// Converts a rect from source's coordinates into this node's.
        /// </summary>
        public CGRect ConvertRectFrom(CGRect rect, SceneNode source) {
            return source.ConvertRectBetween(rect, this);
        }

        /// <summary>
        /// Fails when the touch is already registered or the node already owns a touch, so each
        /// node tracks at most one touch at a time.
        /// </summary>
        public static bool TryRegisterTouch(CCTouch touch, SceneNode node) {
            if (touchRegistrations == null) {
                touchRegistrations = new List<System.Tuple<CocosSharp.CCTouch, SceneNode>>(10);
            }

            foreach (System.Tuple<CocosSharp.CCTouch, SceneNode> registration in touchRegistrations) {
                if ((registration.Item1 == touch) || (registration.Item2 == node)) {
                    return false;
                }
            }

            touchRegistrations.Add(new System.Tuple<CocosSharp.CCTouch, SceneNode>(touch, node));
            return true;
        }

        /// <summary>
        /// Builds a new tracker on each call for the node that owns the touch; its start location
        /// is the touch's current location. Returns null when the touch is unknown.
        /// </summary>
        public static App.Input.TouchTracker FindTouchHandler(CCTouch touch, TouchPhase.TouchPhase phase) {
            if (touchRegistrations == null) {
                return null;
            }

            foreach (System.Tuple<CocosSharp.CCTouch, SceneNode> registration in touchRegistrations) {
                if (registration.Item1 == touch) {
                    SceneNode handler = registration.Item2;
                    App.Input.TouchTracker tracker = new App.Input.TouchTracker() {Target = handler};
                    tracker.SetPhase(phase);
                    tracker.SetTouch(touch);
                    tracker.SetStartLocation(touch.Location);
                    tracker.SetPreviousLocation(touch.PreviousLocation);
                    return tracker;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks an array copy so removing is safe, and stops after the first match, which is the
        /// node's only entry.
        /// </summary>
        public void UnregisterTouches() {
            if (touchRegistrations != null) {
                var registrations = touchRegistrations.ToArray();
                for (int index = 0; index < registrations.Length; index++) {
                    var registration = registrations[index];
                    if ((registration != null) && (registration.Item2 == this)) {
                        touchRegistrations.Remove(registration);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the pair for this touch, leaving other touches registered.
        /// </summary>
        public static void ReleaseTouch(CCTouch touch) {
            if (touchRegistrations == null) {
                return;
            }

            var registrations = touchRegistrations.ToArray();
            for (int index = 0; index < registrations.Length; index++) {
                var registration = registrations[index];
                if ((registration != null) && (registration.Item1 == touch)) {
                    touchRegistrations.Remove(registration);
                    return;
                }
            }
        }

        /// <summary>
        /// Outside an animation block, and for nodes already captured in it, nothing happens. The
        /// first capture clears the node's channel flags and snapshots the current values, so later
        /// setter calls in the same block cannot move the starting point. The position snapshot is
        /// the engine Position, matching TargetPosition.
        /// </summary>
        private static void CaptureAnimationStart(SceneNode node) {
            if ((animatedNodes == null) || animatedNodes.Contains(node)) {
                return;
            }

            animatedNodes.Add(node);
            node.IsScaleAnimating = false;
            node.IsPositionAnimating = false;
            node.IsRotationAnimating = false;
            node.IsOpacityAnimating = false;
            node.IsSkewAnimating = false;
            node.SavedPosition = node.Position;
            node.SavedOpacity = node.GetOpacityValue();
            node.SavedRotation = node.GetRotationDegrees();
            node.SavedScaleX = node.ScaleX;
            node.SavedScaleY = node.ScaleY;
            node.SavedSkewX = node.GetRotationAngle();
            node.SavedSkewY = node.GetSkewYAngle();
        }

        /// <summary>
        /// Both helpers report completion as finished by passing true.
        /// </summary>
        private static void InvokeCompletion(object sender, System.Action<bool> completion) {
            completion(true);
        }

        private static void InvokeCallback(System.Action<bool> callback) {
            callback.Invoke(true);
        }

        /// <summary>
        /// Expects duration, options as an unsigned number, the animation block and an optional
        /// completion in that order, and runs without delay.
        /// </summary>
        private static void RunAnimationFromArguments(System.Collections.ArrayList arguments) {
            RunAnimationCore(System.Convert.ToDouble(arguments[0]), 0, (Easing.EaseType) System.Convert.ToUInt32(arguments[1]), (System.Action) arguments[2], ((arguments.Count == 3) ? null : (System.Action<bool>) arguments[3]));
        }

        /// <summary>
        /// Wraps a tween according to options. The curve, taken by masking options with
        /// CurveLinear, selects plain, ease-out, sine ease-in-out or otherwise ease-in. Autoreverse
        /// appends the back action with the mirrored easing. Repeat without Autoreverse appends the
        /// back action shortened so each cycle snaps to the start. Example: a one-second move with
        /// Autoreverse, Repeat and repeatCount 3 runs three two-second out-and-back cycles;
        /// repeatCount 0 repeats forever.
        /// </summary>
        private static CocosSharp.CCFiniteTimeAction ApplyAnimationOptions(CocosSharp.CCFiniteTimeAction action, Easing.EaseType options, CocosSharp.CCFiniteTimeAction reverseAction)
        {
            CocosSharp.CCFiniteTimeAction result;
            Easing.EaseType curve = options & Easing.EaseType.CurveLinear;
            if (curve == Easing.EaseType.CurveLinear)
            {
                result = action;
            }
            else if (curve == Easing.EaseType.CurveEaseOut)
            {
                result = new CocosSharp.CCEaseOut(action, 2f);
            }
            else if (curve == Easing.EaseType.CurveEaseInOut)
            {
                result = new CocosSharp.CCEaseSineInOut(action);
            }
            else
            {
                result = new CocosSharp.CCEaseIn(action, 2f);
            }

            if ((options & Easing.EaseType.Autoreverse) != 0)
            {
                CocosSharp.CCFiniteTimeAction reverse;
                if (curve == Easing.EaseType.CurveLinear)
                {
                    reverse = reverseAction;
                }
                else if (curve == Easing.EaseType.CurveEaseOut)
                {
                    reverse = new CocosSharp.CCEaseIn(reverseAction, 2f);
                }
                else if (curve == Easing.EaseType.CurveEaseInOut)
                {
                    reverse = new CocosSharp.CCEaseInOut(reverseAction, 2f);
                }
                else
                {
                    reverse = new CocosSharp.CCEaseOut(reverseAction, 2f);
                }

                result = new CocosSharp.CCSequence(result, reverse);
            }

            if ((options & Easing.EaseType.Repeat) == 0)
            {
                return result;
            }

            if ((options & Easing.EaseType.Autoreverse) == 0)
            {
                reverseAction.Duration = 0.01f;
                result = new CocosSharp.CCSequence(result, reverseAction);
            }

            if (repeatCount != 0)
            {
                return new CocosSharp.CCRepeat(result, repeatCount);
            }

            return new CocosSharp.CCRepeatForever(result);
        }

        /// <summary>
        /// Only takes effect when called from inside an animation block, since RunAnimationCore
        /// resets the count to 0 before running the block.
        /// </summary>
        public static void SetRepeatCount(uint count) {
            repeatCount = count;
        }

        /// <summary>
        /// Ease-in-out, no delay and no completion.
        /// </summary>
        public static void RunAnimation(double duration, System.Action animations) {
            RunAnimationCore(duration, 0, Easing.EaseType.CurveEaseInOut, animations, null);
        }

        public static void RunAnimationWithCallback(double duration, System.Action animations, System.Action<bool> completion) {
            RunAnimationCore(duration, 0, Easing.EaseType.CurveEaseInOut, animations, completion);
        }

        /// <summary>
        /// Runs a block of setter calls and then animates every changed node from its pre-block
        /// values to the new ones. A positive delay defers the whole call through a one-shot
        /// scheduled DelayedAction and returns at once.
        /// </summary>
        public static void RunAnimationCore(double duration, double delay, Easing.EaseType options, System.Action animations, System.Action<bool> completion) {
            if (delay > 0) {
                Game.DelayedActions.DelayedAction delayedAction = new Game.DelayedActions.DelayedAction((float) duration, options, animations, completion);
                GameApp.Scheduler.Schedule(delayedAction.Update, delayedAction, 0, 0, (float) (delay), false);
                return;
            }

            // These must be set before the block runs: the live list turns on snapshotting in the
            // setters, and isAnimating makes them record targets rather than move.
            animatedNodes = new List<SceneNode>();
            repeatCount = 0;
            isAnimating = true;
            animations();
            if (completion != null) {
                // The completion is scheduled unless Repeat is set with no repeat count. Example:
                // duration 0.3 and repeatCount 4 give 1.2 seconds, and the callback is scheduled
                // at 1.25.
                if (((options & Easing.EaseType.Repeat) == 0) || (repeatCount > 0)) {
                    float totalTime = (float) (duration + delay);
                    if (repeatCount > 0) {
                        totalTime = (float) (duration * repeatCount + delay);
                    }

                    var completionAction = new Game.DelayedActions.DelayedAction(0, Easing.EaseType.CurveEaseInOut, null, completion);
                    GameApp.Scheduler.Schedule(completionAction.Update, completionAction, 0, 0, (float) (totalTime + 0.05), false);
                }
            }

            // Iterates a copy so list changes during setup cannot disturb the loop; isAnimating
            // stays true here, so the resetting setter calls neither snapshot again nor touch
            // running actions.
            foreach (SceneNode node in new List<SceneNode>(animatedNodes)) {
                if (node.IsPositionAnimating) {
                    bool keepRunning = false;
                    // A running move already heading to the same target is kept; otherwise it is
                    // stopped. Either way SavedPosition takes its end point, which needs
                    // PositionTo to be set while PositionAction runs.
                    if ((node.PositionAction != null) && (node.PositionAction.IsDone == false)) {
                        if (node.TargetPosition == node.PositionTo.GetEndPosition()) {
                            keepRunning = true;
                        } else {
                            node.StopAction(node.PositionAction);
                        }

                        node.SavedPosition = node.PositionTo.GetEndPosition();
                    }

                    if (keepRunning == false) {
                        node.Position = node.SavedPosition;
                        var move = new MoveActions.MoveAction((float) duration, node.TargetPosition);
                        CocosSharp.CCFiniteTimeAction moveBack = new MoveActions.MoveAction((float) duration, node.SavedPosition);
                        var moveAction = ApplyAnimationOptions(move, options, moveBack);
                        node.PositionAction = node.RunAction(moveAction);
                    }
                }

                if (node.IsScaleAnimating) {
                    // The current scale is the value set in the block; the node is reset to its
                    // snapshot and tweened to it, with a back action to the snapshot.
                    node.ScaleXBeforeTween = node.ScaleX;
                    node.ScaleYBeforeTween = node.ScaleY;
                    if ((node.ScaleAction != null) && (node.ScaleAction.IsDone == false)) {
                        node.StopAction(node.ScaleAction);
                    }

                    node.ScaleX = node.SavedScaleX;
                    node.ScaleY = node.SavedScaleY;
                    var scale = new ScaleActions.ScaleAction((float) duration, node.ScaleXBeforeTween, node.ScaleYBeforeTween);
                    CocosSharp.CCFiniteTimeAction scaleBack = new ScaleActions.ScaleAction((float) duration, node.SavedScaleX, node.SavedScaleY);
                    node.ScaleTween = ApplyAnimationOptions(scale, options, scaleBack);
                    node.ScaleAction = node.RunAction(node.ScaleTween);
                }

                if (node.IsRotationAnimating) {
                    if ((node.RotationAction != null) && (node.RotationAction.IsDone == false)) {
                        node.StopAction(node.RotationAction);
                    }

                    // Engine rotation stores negated degrees, so both rotate actions receive
                    // negated values.
                    node.RotationBeforeTween = node.GetRotationDegrees();
                    node.SetRotationDegrees(node.SavedRotation);
                    var rotate = new CocosSharp.CCRotateTo((float) duration, -node.RotationBeforeTween);
                    var rotateBack = new CocosSharp.CCRotateTo((float) duration, -node.SavedRotation);
                    node.RotationTween = ApplyAnimationOptions(rotate, options, rotateBack);
                    node.RotationAction = node.RunAction(node.RotationTween);
                }

                if (node.IsSkewAnimating) {
                    if ((node.SkewAction != null) && (node.SkewAction.IsDone == false)) {
                        node.StopAction(node.SkewAction);
                    }

                    // Both skew angles share one action, tweening from the snapshot to the values
                    // set in the block.
                    node.SkewXBeforeTween = node.GetRotationAngle();
                    node.SetRotationAngle(node.SavedSkewX);
                    node.SkewYBeforeTween = node.GetSkewYAngle();
                    node.SetSkewYAngle(node.SavedSkewY);
                    var skew = new SkewActions.SkewAction((float) duration, node.SkewXBeforeTween, node.SkewYBeforeTween);
                    var skewBack = new SkewActions.SkewAction((float) duration, node.SavedSkewX, node.SavedSkewY);
                    node.SkewTween = ApplyAnimationOptions(skew, options, skewBack);
                    node.SkewAction = node.RunAction(node.SkewTween);
                }

                if (node.IsOpacityAnimating) {
                    // The fade is skipped only when no fade is running and the opacity did not
                    // change in the block.
                    bool unchanged = false;
                    if ((node.OpacityAction == null) || (node.OpacityAction.IsDone == true)) {
                        if (node.GetOpacityValue() == node.SavedOpacity) {
                            unchanged = true;
                        }
                    }

                    if (unchanged == false) {
                        node.StopAction(node.OpacityAction);
                        node.OpacityBeforeTween = node.GetOpacityValue();
                        node.SetOpacityValue(node.SavedOpacity);
                        var fade = new TweenActions.TweenAction((float) duration, node.OpacityBeforeTween);
                        var fadeBack = new TweenActions.TweenAction((float) duration, node.SavedOpacity);
                        node.OpacityTween = ApplyAnimationOptions(fade, options, fadeBack);
                        node.OpacityAction = node.RunAction(node.OpacityTween);
                    }
                }
            }

            // Leaving block mode: later setter calls move nodes directly again.
            isAnimating = false;
            animatedNodes = null;
        }

        /// <summary>
        /// These only forget references; the actions themselves are stopped elsewhere, such as by
        /// RemoveFromParent cleanup.
        /// </summary>
        private void ClearScaleAction() {
            ScaleAction = null;
        }

        private void ClearSkewTween() {
            SkewTween = null;
        }

        private void ClearRotationTween() {
            RotationTween = null;
        }

        private void ClearPositionAction() {
            PositionAction = null;
        }

        private void ClearOpacityTween() {
            OpacityTween = null;
        }

        /// <summary>
        /// Antialiasing on the animated child's texture is turned off while the layout controller
        /// is locked.
        /// </summary>
        private void UpdateAntialiasing() {
            if ((GetAnimatedChild() != null) && (GetAnimatedChild().Texture != null)) {
                GetAnimatedChild().IsAntialiased = layoutController.GetLocked() == false;
            }
        }

        /// <summary>
        /// Runs every frame. After layout, mask rendering is on when the node is touch-swallowed or
        /// its layout controller has a linked node; otherwise any existing mask textures are
        /// released and the children shown again. When on, the subtree is redrawn into textures
        /// only if some descendant was flagged for refresh, and only the mask sprite stays visible.
        /// </summary>
        public void UpdateFrame(float dt) {
            UpdateLayout(dt);
            // A finished scale tween reference is dropped so later checks treat the channel as
            // idle.
            if (ScaleAction != null && ScaleAction.IsDone) {
                ClearScaleAction();
            }

            if (!IsTouchSwallowed() && layoutController.GetLinkedNode() == null) {
                // Leaving mask mode: children become visible again, except hidden SceneNodes, and
                // the mask sprite and textures are removed and disposed.
                if (MaskTexture != null) {
                    foreach (CocosSharp.CCNode child in base.Children) {
                        child.Visible = child != MaskSprite;
                        if ((child is SceneNode) && ((SceneNode) child).IsHidden()) {
                            child.Visible = false;
                        }
                    }

                    this.RemoveChild(MaskSprite, true);
                    ((CCGraphicsResource) MaskTexture.Texture).Dispose();
                    ((CCGraphicsResource) contentTexture.Texture).Dispose();
                    MaskTexture = null;
                    contentTexture = null;
                    ((CCGraphicsResource) BackgroundSprite.Texture).Dispose();
                    BackgroundSprite = null;
                }

                return;
            }

            if (isUpdatingMask) {
                return;
            }

            // No mask refresh while the animation player is active.
            if (AnimationPlayback.AnimationPlayer.Instance.IsActive) {
                return;
            }

            isUpdatingMask = true;
            isRenderingMask = true;
            // Render targets are made once, at the content size. A touch-swallowed node gets no
            // separate mask texture, since its content texture is used directly. When there is an
            // animated child, the mask sprite sits ten z units below it; the sprite is offset by
            // the anchor.
            if (MaskTexture == null) {
                contentTexture = new CocosSharp.CCRenderTexture(contentRect.size, GetContentRect().size, CCSurfaceFormat.Color, CCDepthFormat.None, CCRenderTargetUsage.DiscardContents);
                if (!IsTouchSwallowed()) {
                    MaskTexture = new CocosSharp.CCRenderTexture(contentRect.size, GetContentRect().size, CCSurfaceFormat.Color, CCDepthFormat.None, CCRenderTargetUsage.DiscardContents);
                    MaskSourceSprite = MaskTexture.Sprite;
                    MaskTexture.Sprite.IsAntialiased = true;
                }

                BackgroundSprite = new CocosSharp.CCSprite();
                MaskSprite = new CocosSharp.CCSprite();
                MaskSprite.IsOpacityCascaded = true;
                AttachChild(MaskSprite);
                if (GetAnimatedChild() != null) {
                    MaskSprite.ZOrder = GetAnimatedChild().ZOrder - 10;
                }

                if (!IsTouchSwallowed()) {
                    // OverlaySprite must already have been set by RefreshOverlay at this point.
                    OverlaySprite.BlendFunc = CocosSharp.CCBlendFunc.Opaque;
                }

                MaskSprite.BlendFunc = new CocosSharp.CCBlendFunc(1, 0);
                MaskSprite.Position = new CocosSharp.CCPoint(-contentRect.size.Width * AnchorPoint.X, -contentRect.size.Height * AnchorPoint.Y);
            }

            // Every flag found is cleared in the same pass, so one redraw covers all pending
            // changes.
            bool upToDate = true;
            foreach (SceneNode node in CollectDescendants()) {
                if (node.GetNeedsRefresh()) {
                    upToDate = false;
                    node.SetNeedsRefresh(false);
                }
            }

            if (upToDate) {
                isUpdatingMask = false;
                isRenderingMask = false;
                return;
            }

            // For the capture, all children except the mask sprite are shown, and hidden
            // SceneNodes stay hidden.
            foreach (CocosSharp.CCNode child in base.Children) {
                child.Visible = child != MaskSprite;
                if ((child is SceneNode) && ((SceneNode) child).IsHidden()) {
                    child.Visible = false;
                }
            }

            // Cascading is turned off and the node is moved so its content rect starts at the
            // texture origin, plus the small offset shown; SetLogicalPosition afterwards restores
            // the real Position, so it must follow the Visit.
            IsOpacityCascaded = false;
            Position = new CocosSharp.CCPoint(GetContentRect().size.Width * AnchorPoint.X + 0.5f, GetContentRect().size.Height * AnchorPoint.Y + 0.5f);
            // Cleared to transparent before drawing.
            contentTexture.BeginWithClear(0, 0, 0, 0, 1, 0);
            this.Visit();
            contentTexture.End();
            contentTexture.ForceRender();
            BackgroundSprite.Texture = contentTexture.Texture;
            SetLogicalPosition(GetLogicalPosition());
            CocosSharp.CCBlendFunc originalBlend = BackgroundSprite.BlendFunc;
            // Touch-swallowed nodes show the captured content as is; others draw the overlay and
            // then the content over it with a separate blend function into the mask texture,
            // restoring the sprite's blend afterwards.
            if (IsTouchSwallowed()) {
                MaskTexture = contentTexture;
                MaskTexture.Sprite.Texture.IsAntialiased = true;
            } else {
                MaskTexture.Begin();
                OverlaySprite.Visit();
                BackgroundSprite.BlendFunc = new CocosSharp.CCBlendFunc(772, 0);
                BackgroundSprite.Visit();
                BackgroundSprite.BlendFunc = originalBlend;
                MaskTexture.End();
                MaskTexture.ForceRender();
            }

            MaskSprite.Texture = MaskTexture.Texture;
            // From here on, the mask sprite is the only child that is drawn.
            foreach (CocosSharp.CCNode child in base.Children) {
                child.Visible = child == MaskSprite;
            }

            IsOpacityCascaded = true;
            isUpdatingMask = false;
            isRenderingMask = false;
        }

        /// <summary>
        /// Runs on each draw. Without a linked node, or while any mask render is in progress, child
        /// visibility is left as is; otherwise only the mask sprite and, unless the node is hidden,
        /// the animated child stay visible.
        /// </summary>
        protected override void VisitRenderer(ref CocosSharp.CCAffineTransform worldTransform) {
            if (GetAnimatedChild() != null) {
                GetAnimatedChild().Texture.IsAntialiased = layoutController.GetLocked() == false;
            }

            if (layoutController.GetLinkedNode() == null || isRenderingMask) {
                return;
            }

            foreach (CocosSharp.CCNode child in base.Children) {
                child.Visible = child == MaskSprite;
            }

            if (GetAnimatedChild() != null) {
                GetAnimatedChild().Visible = IsHidden() == false;
            }
        }

        /// <summary>
        /// Needs a linked node on the layout controller. Dropping the mask texture and sprite makes
        /// the next UpdateFrame rebuild them around the new overlay sprite, which is centered in
        /// the content rect.
        /// </summary>
        public void RefreshOverlay() {
            MaskTexture = null;
            if (MaskSprite != null) {
                this.RemoveChild(MaskSprite, true);
            }

            OverlaySprite = layoutController.GetLinkedNode().GetSprite();
            OverlaySprite.Position = new CocosSharp.CCPoint(GetContentRect().size.Width / 2, GetContentRect().size.Height / 2);
        }

        /// <summary>
        /// Disabled, hidden or fully transparent nodes are skipped along with their subtrees.
        /// Subviews are tried from last to first, with the point converted into each one's
        /// coordinates, and a child hit wins even outside this node's rect; otherwise the node hits
        /// itself only when its content rect contains the point.
        /// </summary>
        public virtual SceneNode HitTest(CocosSharp.CCPoint point) {
            if (!IsTouchEnabled() || IsHidden() || (GetOpacityValue() == 0)) {
                return null;
            }

            for (int index = subviews.Count; index > 0; index--) {
                SceneNode hit = subviews[index - 1].HitTest(ConvertPointBetween(point, subviews[index - 1]));
                if (hit != null) {
                    return hit;
                }
            }

            if (CGRect.ContainsPoint(GetContentRect(), point) == false) {
                return null;
            }

            return this;
        }
    }
}
