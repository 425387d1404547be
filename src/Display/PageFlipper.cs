/*
 * Cycles through a list of page sprites by showing one child node at a time on a timer, and
 * otherwise shows a single still page. Setting Pages builds one hidden SpriteNode per page under
 * layoutController, and FlipToNextPage then hides the node at iCount and shows the next, wrapping
 * to the start. StartFlipping and StopFlipping switch between the timed cycle and the still sprite
 * set through CurrentPage, hiding that sprite while flipping and showing it again on stop. Pages
 * should be assigned before StartFlipping, since both the interval and the flip step read
 * Pages.Count.
 */
using System.Collections.Generic;
using CocosSharp;
using BriroVia;
using Scene;
using Assets;
using Drawing;
using GameSprites;

namespace Display
{
    internal class PageFlipper : SceneNode
    {
        TextureSprite mCurrentPage;
        public bool isScheduled;
        List<TextureSprite> mPages;
        int iDepth;
        float mFlipDuration;
        int iCount;

        public List<TextureSprite> Pages
        {
            get
            {
                return mPages;
            }
            set
            {
                mPages = value;

                // Restarts the cycle at the first node, so the first flip after this shows index
                // 1.
                iCount = 0;
                SpriteNode node;
                foreach (TextureSprite page in mPages)
                {
                    node = new SpriteNode();
                    node.SetContentBounds(GetContentRect());
                    node.SetContent(page.GetSprite());
                    node.SetHidden(true);
                    layoutController.AddChildNode(node);
                    node.SetRelativePosition(new CCPoint(0f, 0f));
                }
            }
        }

        public int Depth2
        {
            get
            {
                return iDepth;
            }
            set
            {
                iDepth = value;
            }
        }

        public float FlipDuration
        {
            get
            {
                return mFlipDuration;
            }
            set
            {
                mFlipDuration = value;
            }
        }

        public PageFlipper()
        {

        }

        public PageFlipper(CGRect contentRect) : base(contentRect)
        {
            
        }

        /// <summary>
        /// A null page returns early, leaving CurrentPage and the animated child unset.
        /// </summary>
        public PageFlipper(TextureSprite page)
        {
            if (page == null)
            {
                return;
            }
            CurrentPage = page;
        }

        public TextureSprite CurrentPage
        {
            get
            {
                return mCurrentPage;
            }
            // Replaces any earlier animated child, then resizes this node's content rect to the
            // new sprite's size.
            set
            {
                mCurrentPage = value;
                if (GetAnimatedChild() != null)
                {
                    GetAnimatedChild().RemoveFromParent(true);
                }

                SetAnimatedChild(new SkewSprite(mCurrentPage.GetTextureName(), default(CCRect?)));
                GetAnimatedChild().Name = mCurrentPage.GetTextureName();
                GetAnimatedChild().AnchorPoint = new CCPoint(0.5f, 0.5f);
                GetAnimatedChild().ZOrder = -2;
                GetAnimatedChild().FlipY = true;

                AttachChild(GetAnimatedChild());

                SetContentRect(CGRect.Make(0, 0, GetAnimatedChild().ContentSize.Width, GetAnimatedChild().ContentSize.Height));
            }
        }

        public void StartFlipping()
        {
            if (isScheduled)
            {
                return;
            }

            isScheduled = true;
            FlipToNextPage();

            // The interval splits FlipDuration evenly across the pages, so for example 2 seconds
            // over 4 pages flips every 0.5 seconds.
            base.Schedule(OnTick, FlipDuration / Pages.Count);
            GetAnimatedChild().Visible = false;
        }

        public void StopFlipping()
        {
            isScheduled = false;
            base.Unschedule(OnTick);
            GetAnimatedChild().Visible = true;
        }

        public void OnTick(float dt)
        {
            FlipToNextPage();
        }

        /// <summary>
        /// Does nothing unless StartFlipping has set isScheduled. It treats child index iCount as
        /// the current page. With one page, index 0 is hidden and then shown again, because the
        /// increment wraps back to 0.
        /// </summary>
        public void FlipToNextPage()
        {
            if (!isScheduled)
            {
                return;
            }

            MarkNeedsRefresh();
            layoutController.GetChildNodes()[iCount].SetHidden(true);
            iCount++;
            if (iCount >= Pages.Count)
            {
                iCount = 0;
            }
            layoutController.GetChildNodes()[iCount].SetHidden(false);
        }
    }
}
