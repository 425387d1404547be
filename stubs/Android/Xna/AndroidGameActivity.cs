// Stand-in for MonoGame for Android's AndroidGameActivity and Game.Activity: the game's activity, whose pause and resume reach the engine.
using Android.OS;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Game.Activity = this;
            base.OnCreate(savedInstanceState);
        }

        protected override void OnPause()
        {
            base.OnPause();
            StandIns.HostLifecycle.RaisePaused();
        }

        protected override void OnResume()
        {
            base.OnResume();
            StandIns.HostLifecycle.RaiseResumed();
        }
    }

    public class Game
    {
        /// <summary>The game's activity (the last AndroidGameActivity created).</summary>
        public static AndroidGameActivity Activity { get; internal set; }
    }
}
