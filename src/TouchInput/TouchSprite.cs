/*
 * Provides a touchable sprite node that shows one page texture and calls handlers keyed by touch
 * phase. Handlers are stored per AnimationOptions value in two dictionaries: one for actions with
 * no argument and one for actions that take the sprite itself. Registering a second handler for
 * the same key replaces the first. When a phase fires, a no-argument handler for that key wins and
 * the self-argument handler is skipped. The sprite dims to half opacity when a touch begins and
 * returns to full opacity when it ends.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using BriroVia;
using Scene;
using Assets;
using GameSprites;
using AlignModes;
using TouchEvents;
using Input2;
using App.Input;
using Utilities;
using Resources;

namespace TouchInput
{
    internal class TouchSprite : SceneNode
    {
        Dictionary<AnimationOptions, Action> listTapCallBack;
        Dictionary<AnimationOptions, Action<TouchSprite>> ListTapCallBackWithSelfArg;
        private bool mInteractionEnabled;
        public bool IsTouchEnabled2()
        {
            return mInteractionEnabled;
        }

        public void IsTouchEnabled(bool a)
        {
            mInteractionEnabled = a;
        }
        /// <summary>
        /// Backing field for TouchPriority, which stores and returns this value.
        /// </summary>
        int iTag;
        public int TouchPriority
        {
            get
            {
                return iTag;
            }
            set
            {
                iTag = value;
            }
        }

        public TouchSprite()
        {
            IsTouchEnabled(true);
        }

        public TouchSprite(CGRect contentRect) : base(contentRect)
        {
            IsTouchEnabled(true);
        }

        /// <summary>
        /// Uses a cached sprite frame for the texture name when one is found, and otherwise builds
        /// the sprite from the texture name. It then replaces the old animated child and sizes the
        /// content rect to the new sprite.
        /// </summary>
        public void SetPage(TextureSprite page, AlignMode align)
        {
            if (GetAnimatedChild() != null)
            {
                GetAnimatedChild().RemoveFromParent(true);
            }

            CCSpriteFrame frame = TextureSprite.FindSpriteFrame(page.GetTextureName());
            SetAnimatedChild(frame != null ? new SkewSprite(frame) : new SkewSprite(page.GetTextureName(), default(CCRect?)));

            GetAnimatedChild().Name = page.GetTextureName();
            GetAnimatedChild().AnchorPoint = new CCPoint(0.5f, 0.5f);
            GetAnimatedChild().ZOrder = -2;
            GetAnimatedChild().FlipY = true;

            AttachChild(GetAnimatedChild());

            SetContentRect(CGRect.Make(0, 0, GetAnimatedChild().ContentSize.Width, GetAnimatedChild().ContentSize.Height));
        }

        public void AddSenderHandler(Action<TouchSprite> a, AnimationOptions b)
        {
            if (ListTapCallBackWithSelfArg == null)
            {
                ListTapCallBackWithSelfArg = new Dictionary<AnimationOptions, Action<TouchSprite>>();
            }

            // Indexer assignment overwrites an existing handler for the same option instead of
            // throwing.
            ListTapCallBackWithSelfArg[b] = a;
        }

        public void AddHandler(Action a, AnimationOptions b)
        {
            if (listTapCallBack == null)
            {
                listTapCallBack = new Dictionary<AnimationOptions, Action>();
            }

            listTapCallBack[b] = a;
        }

        /// <summary>
        /// Dims only when touch is enabled, but TouchDown handlers run either way.
        /// </summary>
        public override void TouchesBegan(TouchEvent touches)
        {
            touches.AnyObject();

            if (IsTouchEnabled2())
            {
                SetOpacityValue(0.5f);
            }

            if (listTapCallBack != null && listTapCallBack.ContainsKey(AnimationOptions.TouchDown))
            {
                listTapCallBack[AnimationOptions.TouchDown]();
                return;
            }

            if (ListTapCallBackWithSelfArg != null && ListTapCallBackWithSelfArg.ContainsKey(AnimationOptions.TouchDown))
            {
                ListTapCallBackWithSelfArg[AnimationOptions.TouchDown](this);
            }
        }

        public override void TouchesMoved(TouchEvent touches)
        {
            
        }

        /// <summary>
        /// Opacity is restored before the enabled check, which is the only check in the method.
        /// When touch is disabled, no handler runs and nothing is logged.
        /// </summary>
        public override void TouchesEnded(TouchEvent touches)
        {
            CCPoint location;

            if (IsTouchEnabled2())
            {
                SetOpacityValue(1f);
            }

            if (!IsTouchEnabled2())
            {
                return;
            }

            // Converts the touch into this node's coordinates so it can be compared with the
            // content rect, which starts at the origin.
            location = (touches.AnyObject() as TouchTracker).ConvertLocation(this);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(7834) + location.ToString());

            // A release inside the content rect fires TouchUpInside. Anywhere else fires
            // TouchUpOutside, with the same precedence of no-argument handler over self-argument
            // handler.
            if (CGRect.ContainsPoint(GetContentRect(), location))
            {
                if (listTapCallBack != null && listTapCallBack.ContainsKey(AnimationOptions.TouchUpInside))
                {
                    listTapCallBack[AnimationOptions.TouchUpInside]();
                    return;
                }
                if (ListTapCallBackWithSelfArg != null && ListTapCallBackWithSelfArg.ContainsKey(AnimationOptions.TouchUpInside))
                {
                    ListTapCallBackWithSelfArg[AnimationOptions.TouchUpInside](this);
                }
            }
            else
            {
                if (listTapCallBack != null && listTapCallBack.ContainsKey(AnimationOptions.TouchUpOutside))
                {
                    listTapCallBack[AnimationOptions.TouchUpOutside]();
                    return;
                }
                if (ListTapCallBackWithSelfArg != null && ListTapCallBackWithSelfArg.ContainsKey(AnimationOptions.TouchUpOutside))
                {
                    ListTapCallBackWithSelfArg[AnimationOptions.TouchUpOutside](this);
                }
            }
        }
    }
}
