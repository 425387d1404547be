// Stand-in for Xamarin.Android's Android.Views: windows, their decor views and flags, and the display of the host's screen.
using System;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        StatusBarVisibility systemUiVisibility;

        public View()
        {
        }

        /// <summary>The system bars' flags (SystemUiFlags): a change shows or hides the status and navigation bars.</summary>
        public virtual StatusBarVisibility SystemUiVisibility
        {
            get { return systemUiVisibility; }
            set
            {
                if (value == systemUiVisibility)
                    return;
                systemUiVisibility = value;
                StandIns.HostLog.Write("system bars: " + ((SystemUiFlags)(int)value == 0 ? "shown" : ((SystemUiFlags)(int)value).ToString()));
            }
        }

        /// <summary>The host's system bars never change by themselves, so the listener is never called.</summary>
        public virtual void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener l)
        {
        }

        public interface IOnSystemUiVisibilityChangeListener
        {
            void OnSystemUiVisibilityChange(StatusBarVisibility visibility);
        }
    }

    public enum StatusBarVisibility
    {
    }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        Immersive = 2048,
        ImmersiveSticky = 4096
    }

    public class Window : Java.Lang.Object
    {
        readonly View decorView = new View();
        readonly WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        internal Window()
        {
        }

        public virtual View DecorView
        {
            get { return decorView; }
        }

        public virtual WindowManagerLayoutParams Attributes
        {
            get { return attributes; }
        }

        public virtual void AddFlags(WindowManagerFlags f)
        {
        }

        public virtual void ClearFlags(WindowManagerFlags f)
        {
        }

        public virtual void SetFlags(WindowManagerFlags f, WindowManagerFlags mask)
        {
        }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 8,
        KeepScreenOn = 128,
        Fullscreen = 1024,
        TranslucentStatus = 67108864
    }

    public enum LayoutInDisplayCutoutMode
    {
        ShortEdges = 1
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The host's screen (StandIns.HostScreen), landscape, at the density of a 160 dpi tablet.</summary>
    public class Display : Java.Lang.Object
    {
        internal const float Dpi = 160f;

        internal Display()
        {
        }

        public void GetMetrics(Android.Util.DisplayMetrics m)
        {
            GetRealMetrics(m);
        }

        public void GetRealMetrics(Android.Util.DisplayMetrics m)
        {
            m.WidthPixels = StandIns.HostScreen.Width;
            m.HeightPixels = StandIns.HostScreen.Height;
            m.Xdpi = Dpi;
            m.Ydpi = Dpi;
        }
    }
}
