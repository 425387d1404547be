/*
 * Interaction handlers for cones, straws and bags: moving a carried scoop onto a cone, returning a
 * cone to a holder, animating a bag out, and testing whether an item may go into a bag.
 * Ic_fill_cone runs a chain of guards (type, touch, child count, speed, vertical motion, relative
 * height, overlap, empty state). Only when every guard passes does it move the target's first
 * subview into the cone and start a short animation driven by a FillState. Each handler returns
 * true when the interaction is applied and false to reject it.
 */
using System;
using CocosSharp;
using Collections2;
using Easing;
using Scene;
using ResourceDecoder = Resources.ResourceDecoder;

namespace BriroVia
{
    internal partial class Interactions
    {
        public static bool Ic_fill_cone(ObjectView cone, ObjectView scoop)
        {
            var state = new FillState();
            state.target = scoop;

            ObjectView originalCone = cone;

            // When the touched view has the type named by this resource string and its parent is
            // not the scoop, the checks move up to the parent. originalCone keeps the touched view
            // for the overlap test below.
            if (cone.Object.IsType(ResourceDecoder.ReadResourceString(28004)) && cone.GetParentNode() != state.target)
                cone = (ObjectView)cone.GetParentNode();

            if (cone.Object.IsType("bfx_icecream_cone") == false)
                return false;

            if (cone.IsTouchEnabled() == false)
                return false;

            if (state.target.GetSubviewList().Count == 0)
                return false;

            // A cone that already has more than three subviews accepts nothing more.
            if (cone.GetSubviewList().Count > 3)
                return false;

            // A speed above 80 rejects the drop. Vector_y must also be at least 1.
            if (state.target.Object.MovingSpeed() > 80d)
                return false;

            if (state.target.Object.Vector_y < 1f)
                return false;

            ObjectView targeter = state.target.GetSubviewList()[0] as ObjectView;

            // Both positions are converted into the cone's room view so they compare in one space;
            // the cone's Y must be at least the carried subview's Y.
            if (cone.GetParentNode().ConvertPointBetween(cone.GetLogicalPosition(), cone.RoomView).Y < targeter.GetParentNode().ConvertPointBetween(targeter.GetLogicalPosition(), cone.RoomView).Y)
                return false;

            if (targeter.IntersectsWith(originalCone) == false)
                return false;

            if (ExtensionMethods.MyExtensions.IsEqualToString(cone.Object.State, "") == false)
                return false;

            // The subview is dropped by the target before the cone takes it, and its position is
            // reset to its stored Center.
            state.target.Drop(targeter);
            targeter.SetLogicalPosition(targeter.Object.Center);

            cone.Hold(targeter, "bfx_icecream_cone");
            targeter.Object.State = ResourceDecoder.ReadResourceString(30632);
            targeter.UpdateImage();

            // Runs a 0.1 animation whose callbacks reach the scoop through state.target.
            SceneNode.RunAnimationCore(0.1, 0d, EaseType.CubicInOut, state.FlipVertically, state.FlipAfterDelay);

            DHObject scoopHolder = cone.Object.GetHolderOfType("bfx_icecream_scoop");

            if (scoopHolder != null)
                scoopHolder.NeedsFetcherUpdate = true;

            // Clears the flag that Ic_scoop_stop sets while the scoop holds subviews.
            state.target.Object.BoolValue("o_hold_rotate", false);

            return true;
        }

        public static bool Ic_return_cone(ObjectView cone, ObjectView holder)
        {
            // The holder's last object under this key decides the case: if it already carries a
            // cone, the return is refused.
            ObjectList scoops = holder.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(19258)) as ObjectList;
            DHObject scoop = null;

            if (scoops != null && scoops.Count > 0)
                scoop = scoops[scoops.Count - 1] as DHObject;

            if (cone.Object.IsType("bfx_icecream_cone") == false)
                return false;

            if (scoop != null)
            {
                if (((Collections2.ObjectList)scoop.GetObjectsOn("bfx_icecream_cone")).Count > 0)
                {
                    return false;
                }
            }

            if (ExtensionMethods.MyExtensions.IsEqualToString(cone.Object.State, "") == false)
                return false;

            holder.Hold(cone, ResourceDecoder.ReadResourceString(19258));
            Holders.Coneholder(cone);

            // Stores the cone's current position as its Center after it has been held and passed
            // to Holders.Coneholder.
            cone.Object.Center = cone.GetLogicalPosition();

            return true;
        }

        public static bool Ic_put_straw_back(ObjectView bag, ObjectView dispenser)
        {
            var follower = new LabelFollowController();
            follower.label = bag;
            follower.anchorView = dispenser;

            follower.label.Object.Position_state = "None";
            follower.label.UpdateImage();

            // Runs a 0.3 animation that calls FollowAnchor and then DestroyLabel, with the
            // dispenser as the anchor.
            SceneNode.RunAnimationCore(0.3, 0d, EaseType.EaseInOut, follower.FollowAnchor, follower.DestroyLabel);

            return true;
        }


        public static bool Cs_put_in_bag_test(DHObject item, DHObject bag)
        {
            if (item.IsType("Cone") == false)
                return false;

            // A bag held by a position_sync object refuses the item; any other bag takes any item
            // of type "Cone".
            if (bag.Held == true && bag.Held_by.IsType("position_sync") == true)
                return false;

            return true;
        }

    }
}
