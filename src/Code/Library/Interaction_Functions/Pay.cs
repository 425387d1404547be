/*
 * Puts the money view five depth units above the till and takes the room's "target" view as
 * anchor. If player_stop is false, the till animation plays and a 1-second animation fades and
 * destroys the money. Otherwise a 0.5 animation anchors and raises the money, then starts a
 * countdown. Always returns true.
 */
using System;
using Easing;
using Scene;

namespace BriroVia
{
    internal partial class Interactions
    {
        public static bool Pay(ObjectView till, ObjectView money)
        {
            var controller = new DestroyAfterFadeController();
            controller.primaryView = money;
            controller.fadeTarget = till;

            controller.primaryView.Object.Depth = controller.fadeTarget.Object.Depth + 5f;
            controller.anchorView = controller.fadeTarget.RoomView.FindViewByName("target");

            if (controller.fadeTarget.Object.Bool("player_stop") == false)
            {
                Animations.Ps_till(controller.fadeTarget);

                SceneNode.RunAnimationCore(1d, 0.3, EaseType.EaseInOut, controller.FadeAndDestroy, controller.DestroyOnFinish);
            }
            else
            {
                SceneNode.RunAnimationCore(0.5, 0d, EaseType.EaseInOut, controller.AnchorAndRaise, controller.StartCountdown);
            }

            return true;
        }
    }
}
