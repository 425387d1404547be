/*
 * Describes a timed scale of a node to absolute end factors on X and Y. StartAction creates a
 * ScaleState, which reads the end factors through GetScaleX and GetScaleY and takes the start
 * scale from the node itself. The action has no reverse.
 */
using Microsoft.Xna.Framework;

using System;

using CocosSharp;


namespace ScaleActions
{
    internal class ScaleAction : CCFiniteTimeAction
    {
        private float _endScaleX;
        private float _endScaleY;

        public ScaleAction(float duration, float endScaleX, float endScaleY) : base(duration)
        {
            SetEndScaleX(endScaleX);
            SetEndScaleY(endScaleY);
        }

        /// <summary>
        /// Uses one factor for both axes, so ScaleAction(0.5f, 2f) ends at 2 on X and on Y.
        /// </summary>
        public ScaleAction(float duration, float endScaleXAndY) : this(duration, endScaleXAndY, endScaleXAndY)
        {
        }

        public override CCFiniteTimeAction Reverse()
        {
            // Calling Reverse always throws.
            throw new NotSupportedException();
        }

        protected override CCActionState StartAction(CCNode target)
        {
            return new ScaleStates.ScaleState(this, target);
        }

        public float GetScaleX()
        {
            return _endScaleX;
        }

        private void SetEndScaleX(float value)
        {
            _endScaleX = value;
        }

        public float GetScaleY()
        {
            return _endScaleY;
        }

        private void SetEndScaleY(float value)
        {
            _endScaleY = value;
        }
    }
}
