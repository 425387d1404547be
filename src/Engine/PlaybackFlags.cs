/*
 * Holds three public boolean flags on a scene node.
 */
using Scene;

namespace PlaybackStates
{
    internal class PlaybackFlags : SceneNode
    {
        public bool IsEnabled;
        public bool IsVisible;
        public bool IsLocked;
    }
}
