// Stand-in support (no real counterpart): the activity lifecycle and the back button, as the host hands them to the engine stand-in.
using System;

namespace StandIns
{
    /// <summary>Raised by the game activity's OnPause/OnResume; CCApplication passes them to its delegate.</summary>
    public static class HostLifecycle
    {
        public static event Action Paused;
        public static event Action Resumed;

        public static void RaisePaused()
        {
            Paused?.Invoke();
        }

        public static void RaiseResumed()
        {
            Resumed?.Invoke();
        }
    }

    /// <summary>Android's back button: the host sets it and runs a frame; GamePad reads it as Back pressed; the frame clears it.</summary>
    public static class HostInput
    {
        public static bool BackPressed;
    }
}
