using System;
using System.Collections.Generic;
using System.Linq;
using Box2D.Common;
using Box2D.Dynamics;
using Box2D.Collision.Shapes;
using Box2D.Collision;
using CocosSharp;
using App.Options;
using PageGallery;
using Rendering.Points;
using Resources;
using Scene;

namespace BriroVia {
    internal partial class ObjectView : SceneNode {

        public void Sit(ObjectView seatView) {
            // The pre-seat position is needed to restore the on-screen spot after Hold changes the
            // parent.
            var startPoint = GetLogicalPosition();
            var subviews = GetSubviewList();
            // Subview positions are recorded in room coordinates before any move, so ghosts can
            // later start from where the subviews were.
            var subviewPoints = new Collections2.ObjectList(subviews.Count);
            for (int i = 0; i < subviews.Count; i++) {
                subviewPoints.Add(new PointData(ConvertPointBetween(subviews[i].GetLogicalPosition(), RoomView)));
            }

            // If the seat is occupied, Sit recurses onto the named next seat only when that seat
            // is free; otherwise it falls through and holds on this seat anyway.
            if (seatView.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != null) {
                var nextSeatName = seatView.Object.StringValue(ResourceDecoder.ReadResourceString(41416));
                if (nextSeatName != null) {
                    var nextSeatView = seatView.RoomView.GetViewByName(nextSeatName);
                    if (nextSeatView != null && nextSeatView.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) == null) {
                        Sit(nextSeatView);
                        return;
                    }
                }
            }

            var seatPos = new CCPoint((float)seatView.Object.NumberValue(ResourceDecoder.ReadResourceString(13346)), (float)seatView.Object.NumberValue(ResourceDecoder.ReadResourceString(20190)));

            if (seatView.Object.IsType(ResourceDecoder.ReadResourceString(10766))) {
                var occupant = seatView.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
                if (occupant != null) {
                    occupant.Updated();
                    PageGalleryView.Current.TrackObject(occupant);
                }
            }

            seatView.Hold(this, ResourceDecoder.ReadResourceString(10790));

            if (seatView.Object.IsType(ResourceDecoder.ReadResourceString(10766))) {
                Object.Updated();
                PageGalleryView.Current.TrackObject(Object);
            }

            // Re-expresses the pre-seat point in the new parent's coordinates so the view does not
            // jump after reparenting.
            SetLogicalPosition(RoomView.ConvertPointBetween(startPoint, GetSceneParent()));

            this.Object.NumberValue(ResourceDecoder.ReadResourceString(8224), 1);
            ApplyUniformScale(1.0f);
            this.Object.Position_state = ResourceDecoder.ReadResourceString(13300) + seatView.Object.StringValue(ResourceDecoder.ReadResourceString(10790));
            UpdateImage();

            var posOffset = new CCPoint();
            // Odd sizes get a half-unit offset: width 3 gives X offset 0.5, width 4 gives 0.
            if ((int)this.Object.Width % 2 == 1) {
                posOffset.X = 0.5f;
            }
            else {
                posOffset.X = 0;
            }
            if ((int)this.Object.Height % 2 == 1) {
                posOffset.Y = 0.5f;
            }
            else {
                posOffset.Y = 0;
            }
            // Example: seat at (10,5), offsets 1 and 2 from the object, width 3, height 4 gives
            // Center (9.5, 3).
            this.Object.Center = new CCPoint(seatPos.X - (float)this.Object.NumberValue(ResourceDecoder.ReadResourceString(41374)) + posOffset.X, seatPos.Y - (float)this.Object.NumberValue(ResourceDecoder.ReadResourceString(29194)) + posOffset.Y);

            this.Object.Drop_position_state = this.Object.Position_state;

            var seatedPoint = GetLogicalPosition();
            // Position is temporarily set to Center because CreateGhostView places new ghosts from
            // GetLogicalPosition; seatedPoint is restored afterwards.
            SetLogicalPosition(this.Object.Center);

            if (seatView.Object.NumberValue(ResourceDecoder.ReadResourceString(39622)) != 0) {
                CreateHoldingGhostViews();
                for (int x = 0; x < subviews.Count; x++) {
                    var subview = subviews[x] as ObjectView;
                    if (subview == null || subview.Ghost == null) {
                        continue;
                    }
                    var ghostPosition = subview.Ghost.GetLogicalPosition();
                    subview.Ghost.SetLogicalPosition(((PointData)subviewPoints[x]).GetPoint());
                    // Each ghost is snapped back to its subview's pre-seat room point and then
                    // animated over 0.3 to its new spot; ghostPosition and subview are
                    // per-iteration, so each lambda keeps its own values.
                    RunAnimation(0.3, () => subview.Ghost.SetLogicalPosition(ghostPosition));
                }
            }

            SetLogicalPosition(seatedPoint);
            UpdatePosition();
        }

        private void CreateHoldingGhostViews() {
            if (!Object.IsHeld) return;
            // The count comes from the holder, not from this object, and also sets the layer: a
            // count of 2 gives layer index 400.
            var ghostCount = (float)Object.held_by.NumberValue(ResourceDecoder.ReadResourceString(39622));
            if (ghostCount == 0) return;
            var CreateGhostsFor = new List<string>() { ResourceDecoder.ReadResourceString(11360), ResourceDecoder.ReadResourceString(11380) };
            foreach (var name in CreateGhostsFor) {
                var obj = Object.GetObjectOn(name);
                if (obj != null) {
                    var view = FindObjectView(obj);
                    // Views with a physics body are skipped.
                    if (view != null && view.B2Body == null) {
                        var ghostView = view.CreateGhostView();
                        ghostView.ApplyUniformScale(GetScaleXValue());
                        ghostView.layoutController.SetLayerIndex((int)(ghostCount * 200f));
                    }
                }
            }
        }

        public ObjectView CreateGhostView() {
            if (this.Ghost != null) {
                // An existing ghost is reused and moved to Center, converted from this view's
                // parent frame into the ghost's parent frame.
                this.Ghost.SetLogicalPosition(GetSceneParent().ConvertPointBetween(this.Object.Center, Ghost.GetSceneParent()));
                return this.Ghost;
            }
            var ghost = new ObjectView(this.Object, false, ResourceDecoder.ReadResourceString(41448));
            // Visible descendants with a physics body are dropped by their parent before the
            // original is hidden.
            foreach (var childChild in CollectDescendants()) {
                var childView = childChild as ObjectView;
                if (childView != null && childView.B2Body != null && !childChild.IsHidden()) {
                    ((ObjectView) childChild.GetSceneParent()).Drop(childView);
                }
            }
            this.Ghost = ghost;
            if (RoomView != null) {
                // The ghost goes into the room view, or into the loaded view when there is no
                // room.
                RoomView.AddView(ghost);
            }
            else {
                DeviceReport.GetCurrentConfig().LoadedView.AddView(ghost);
            }
            ghost.SetLogicalPosition(ghost.GetSceneParent().ConvertPointTo(GetLogicalPosition(), GetSceneParent()));

            this.SetHidden(true);
            this.SetTouchEnabled(false);
            // The original stays in the tree but is hidden, untouchable and far off-screen while
            // the ghost stands in for it.
            this.SetLogicalPosition(new CCPoint(-10000, -10000));

            ghost.GhostOf = this;
            // The drag and touch flags are copied so an interaction in progress carries over to
            // the ghost.
            ghost.MPClocalDrag = this.MPClocalDrag;
            ghost.MPCisLocalTouch = this.MPCisLocalTouch;
            return ghost;
        }
    }
}
