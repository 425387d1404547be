// Stand-in for Xamarin.Android's Android.App.Activity: a screen of an app whose lifecycle, starts and results StandIns.AndroidSystem carries out.
using Android.Content;
using Android.OS;
using Android.Views;
using StandIns;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        readonly Window window = new Window();
        readonly HostWindowManager windowManager = new HostWindowManager();

        internal string Package;
        internal bool Resumed;
        internal bool Finishing;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Activity() : base(new PackageContext(null))
        {
        }

        public virtual Intent Intent { get; set; }

        public virtual Window Window
        {
            get { return window; }
        }

        public virtual IWindowManager WindowManager
        {
            get { return windowManager; }
        }

        public virtual void SetContentView(View view)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public override void StartActivity(Intent intent)
        {
            AndroidSystem.StartActivity(this, intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            AndroidSystem.StartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>Closes this activity once the current call returns; its result goes to the activity that started it for one.</summary>
        public virtual void Finish()
        {
            Finishing = true;
            AndroidSystem.Finish(this);
        }

        /// <summary>The app goes to the background (the user sees the home screen); the host pauses its activity.</summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            HostLog.Write("the app goes to the background");
            AndroidSystem.MoveTaskToBack(this);
            return true;
        }

        internal void PerformCreate()
        {
            OnCreate(null);
        }

        internal void PerformResume()
        {
            Resumed = true;
            OnResume();
        }

        internal void PerformPause()
        {
            Resumed = false;
            OnPause();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        sealed class HostWindowManager : IWindowManager
        {
            readonly Display display = new Display();

            public Display DefaultDisplay
            {
                get { return display; }
            }
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>The app's process-wide context.</summary>
    public class Application : ContextWrapper
    {
        static readonly Application context = new Application();

        Application() : base(new PackageContext(null))
        {
        }

        public static Context Context
        {
            get { return context; }
        }
    }
}
