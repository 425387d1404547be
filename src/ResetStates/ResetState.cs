/*
 * Adds no update logic of its own and only links a ResetAction to its target.
 */
using CocosSharp;


namespace ResetStates
{
    internal class ResetState : CCFiniteTimeActionState
    {
        public ResetState(ResetActions.ResetAction action, CocosSharp.CCNode target) : base(action, target)
        {
        }
    }
}
