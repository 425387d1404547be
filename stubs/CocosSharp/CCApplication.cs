// Stand-in for CocosSharp 1.6's application shell: CCApplication (frames on the host's clock, touches, pause), CCApplicationDelegate, CCWindow, CCScene, CCLog.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using StandIns;

namespace CocosSharp
{
    public class CCApplicationDelegate
    {
        public virtual void ApplicationDidFinishLaunching(CCApplication application, CCWindow mainWindow)
        {
        }

        public virtual void ApplicationDidEnterBackground(CCApplication application)
        {
        }

        public virtual void ApplicationWillEnterForeground(CCApplication application)
        {
        }
    }

    /// <summary>The engine: the host creates it through the game, then runs its frames and feeds it touches.</summary>
    public class CCApplication
    {
        static readonly GraphicsDeviceManager deviceManager = new GraphicsDeviceManager();

        readonly CCSize windowSizeInPixels;
        readonly Dictionary<int, CCTouch> touches = new Dictionary<int, CCTouch>();
        readonly Action paused;
        readonly Action resumed;

        public CCApplication(bool isFullScreen = true, CCSize? mainWindowSizeInPixels = null)
        {
            windowSizeInPixels = mainWindowSizeInPixels ?? new CCSize(HostScreen.Width, HostScreen.Height);
            Scheduler = new CCScheduler();
            ActionManager = new CCActionManager();

            // the game activity's OnPause/OnResume reach the delegate, as MonoGame's activity does
            paused = () =>
            {
                if (ApplicationDelegate != null)
                    ApplicationDelegate.ApplicationDidEnterBackground(this);
            };
            resumed = () =>
            {
                if (ApplicationDelegate != null)
                    ApplicationDelegate.ApplicationWillEnterForeground(this);
            };
            if (Current != null)
            {
                HostLifecycle.Paused -= Current.paused;
                HostLifecycle.Resumed -= Current.resumed;
            }
            HostLifecycle.Paused += paused;
            HostLifecycle.Resumed += resumed;
            Current = this;
        }

        /// <summary>The application constructed last.</summary>
        public static CCApplication Current { get; private set; }

        public static GraphicsDeviceManager XnaDeviceManager
        {
            get { return deviceManager; }
        }

        public CCApplicationDelegate ApplicationDelegate { get; set; }

        public CCScheduler Scheduler { get; private set; }

        internal CCActionManager ActionManager { get; }

        public CCWindow MainWindow { get; private set; }

        /// <summary>While true, frames tick nothing.</summary>
        public bool Paused { get; set; }

        public bool PreferMultiSampling { get; set; }

        public string ContentRootDirectory
        {
            get { return CCContentManager.SharedContentManager.RootDirectory; }
            set { CCContentManager.SharedContentManager.RootDirectory = value; }
        }

        public List<string> ContentSearchPaths
        {
            get { return CCContentManager.SharedContentManager.SearchPaths; }
        }

        public Android.Views.View AndroidContentView
        {
            get { return new Android.Views.View(); }
        }

        /// <summary>Creates the main window and lets the delegate build the game; the host then runs the frames.</summary>
        public void StartGame()
        {
            MainWindow = new CCWindow(this, windowSizeInPixels);
            if (ApplicationDelegate != null)
                ApplicationDelegate.ApplicationDidFinishLaunching(this, MainWindow);
        }

        /// <summary>One frame: timers and node schedules, then actions, then a visit of the running scene (nothing is drawn).</summary>
        public void RunFrame(float dt)
        {
            try
            {
                if (Paused)
                    return;
                Scheduler.Update(dt);
                ActionManager.Update(dt);
                CCScene scene = MainWindow != null ? MainWindow.RunningScene : null;
                if (scene != null)
                    scene.Visit();
            }
            finally
            {
                HostInput.BackPressed = false;
            }
        }

        /// <summary>A finger at (x, y) screen pixels, y down; handed at once to the touch listeners of the running nodes.</summary>
        public void Touch(int finger, float x, float y, HostTouchPhase phase)
        {
            CCScene scene = MainWindow != null ? MainWindow.RunningScene : null;
            CCPoint screen = new CCPoint(x, y);
            CCPoint world = scene != null ? scene.ScreenToWorldspace(screen) : new CCPoint(x, windowSizeInPixels.Height - y);
            CCTouch touch;
            if (phase == HostTouchPhase.Began)
            {
                touch = new CCTouch(screen, world);
                touches[finger] = touch;
            }
            else
            {
                if (!touches.TryGetValue(finger, out touch))
                    return;
                touch.MoveTo(screen, world);
                if (phase == HostTouchPhase.Ended)
                    touches.Remove(finger);
            }
            if (scene == null)
                return;

            List<CCEventListenerTouchAllAtOnce> listeners = new List<CCEventListenerTouchAllAtOnce>();
            CollectTouchListeners(scene, listeners);
            foreach (CCEventListenerTouchAllAtOnce listener in listeners)
            {
                Action<List<CCTouch>, CCEvent> handler = phase == HostTouchPhase.Began ? listener.OnTouchesBegan
                    : phase == HostTouchPhase.Moved ? listener.OnTouchesMoved : listener.OnTouchesEnded;
                if (handler != null)
                    handler(new List<CCTouch> { touch }, new CCEvent());
            }
        }

        static void CollectTouchListeners(CCNode node, List<CCEventListenerTouchAllAtOnce> listeners)
        {
            if (!node.IsRunning)
                return;
            foreach (CCEventListener listener in node.EventListeners)
            {
                if (listener is CCEventListenerTouchAllAtOnce)
                    listeners.Add((CCEventListenerTouchAllAtOnce)listener);
            }
            if (node.Children == null)
                return;
            for (int i = 0; i < node.Children.Count; i++)
                CollectTouchListeners(node.Children[i], listeners);
        }
    }

    public class CCWindow
    {
        internal CCWindow(CCApplication application, CCSize windowSizeInPixels)
        {
            Application = application;
            WindowSizeInPixels = windowSizeInPixels;
        }

        public CCApplication Application { get; private set; }

        public CCSize WindowSizeInPixels { get; }

        public CCScene RunningScene { get; private set; }

        /// <summary>Makes the scene the running one: its nodes start ticking.</summary>
        public void RunWithScene(CCScene scene)
        {
            if (RunningScene != null && RunningScene.IsRunning)
                RunningScene.OnExit();
            RunningScene = scene;
            scene.OnEnter();
        }
    }

    /// <summary>The root of a node tree shown in a window; design resolution maps screen pixels to world space.</summary>
    public class CCScene : CCNode
    {
        static CCSize defaultDesignResolution;

        public CCScene(CCWindow window)
        {
            Window = window;
            IgnoreAnchorPointForPosition = true;
            AnchorPoint = new CCPoint(0.5f, 0.5f);
            ContentSize = VisibleBoundsWorldspace.Size;
        }

        public static void SetDefaultDesignResolution(float width, float height, CCSceneResolutionPolicy resPolicy)
        {
            defaultDesignResolution = new CCSize(width, height);
        }

        /// <summary>Screen pixels per world unit (NoBorder: the design area covers the window).</summary>
        float ScreenScale
        {
            get
            {
                CCSize window = Window.WindowSizeInPixels;
                if (defaultDesignResolution.Width <= 0 || defaultDesignResolution.Height <= 0)
                    return 1;
                return Math.Max(window.Width / defaultDesignResolution.Width, window.Height / defaultDesignResolution.Height);
            }
        }

        CCSize DesignSize
        {
            get
            {
                if (defaultDesignResolution.Width <= 0 || defaultDesignResolution.Height <= 0)
                    return Window.WindowSizeInPixels;
                return defaultDesignResolution;
            }
        }

        /// <summary>Where the design area's origin lies on the window (pixels from the bottom left; negative when it is cut off).</summary>
        CCPoint ViewportOffset
        {
            get
            {
                CCSize window = Window.WindowSizeInPixels;
                CCSize design = DesignSize;
                float scale = ScreenScale;
                return new CCPoint((window.Width - design.Width * scale) / 2, (window.Height - design.Height * scale) / 2);
            }
        }

        internal CCRect VisibleBoundsWorldspace
        {
            get
            {
                CCSize window = Window.WindowSizeInPixels;
                float scale = ScreenScale;
                CCPoint offset = ViewportOffset;
                return new CCRect(-offset.X / scale, -offset.Y / scale, window.Width / scale, window.Height / scale);
            }
        }

        internal CCPoint ScreenToWorldspace(CCPoint screen)
        {
            float scale = ScreenScale;
            CCPoint offset = ViewportOffset;
            float fromBottom = Window.WindowSizeInPixels.Height - screen.Y;
            return new CCPoint((screen.X - offset.X) / scale, (fromBottom - offset.Y) / scale);
        }

        /// <summary>World space to screen pixels, y down.</summary>
        internal CCPoint WorldToScreenspace(CCPoint world)
        {
            float scale = ScreenScale;
            CCPoint offset = ViewportOffset;
            return new CCPoint(world.X * scale + offset.X, Window.WindowSizeInPixels.Height - (world.Y * scale + offset.Y));
        }

        internal float WorldToScreenScale
        {
            get { return ScreenScale; }
        }
    }

    public static class CCLog
    {
        /// <summary>A developer log: written to standard error, not to what the user sees.</summary>
        public static void Log(string format, params object[] args)
        {
            Console.Error.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
