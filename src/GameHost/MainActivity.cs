/*
 * Hosts the CocosSharp game inside an XNA Android activity and keeps the window in full-screen
 * immersive mode. OnCreate sets window flags and the default thread culture, rotates the previous
 * run's crash log when it is the first activity in the process, starts App Center analytics and
 * crash reporting, and creates the shared static CCApplication only once. ApplyImmersiveMode and
 * ReapplyImmersiveMode run again from OnResume and from the system UI visibility listener, so
 * flags the system clears are set again. When a crash report is built, GetCrashAttachments
 * attaches the rotated log.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CocosSharp;
using Java.Lang;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Xna.Framework;
using Game.Launch;
using File = System.IO.File;

using System.Globalization;
using Resources;
using Utilities;
using App.Options;
using Game;

namespace GameHost
{
    class MainActivity : Microsoft.Xna.Framework.AndroidGameActivity, View.IOnSystemUiVisibilityChangeListener
    {
        /// <summary>
        /// Shared by every instance of this activity in the process; OnCreate builds it only while
        /// it is null, so a recreated activity reuses the running game instead of starting a second
        /// one.
        /// </summary>
        static CCApplication application;

        /// <summary>
        /// Runs on every return to the foreground: it sets the default culture and immersive flags
        /// again and re-registers the visibility listener, all before base.OnResume.
        /// </summary>
        protected override void OnResume () {
            Analytics.TrackEvent (ResourceDecoder.ReadResourceString (34238));
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo (ResourceDecoder.ReadResourceString (34258));

            ApplyImmersiveMode (this);

            Window.DecorView.SetOnSystemUiVisibilityChangeListener(this);
            base.OnResume ();
        }
        /// <summary>
        /// Public and static so other activities can reuse it. It starts from the view's current
        /// flags and only adds to them, and only when the package manager lacks the feature named
        /// by the resource string. Example: on API 30 without the feature the result is the old
        /// flags plus LowProfile, Fullscreen, HideNavigation, Immersive and ImmersiveSticky, and
        /// ReapplyImmersiveMode then returns early; on API 23 ReapplyImmersiveMode overwrites them
        /// with its fixed set.
        /// </summary>
        public static void ApplyImmersiveMode(Android.App.Activity a) {
            View decorView = a.Window.DecorView;
            int uiOptions = (int) decorView.SystemUiVisibility;
            if (!a.PackageManager.HasSystemFeature(ResourceDecoder.ReadResourceString (34272)))
            {
                uiOptions |= (int)SystemUiFlags.LowProfile;

                if ((int)Build.VERSION.SdkInt >= 19)
                {
                    uiOptions |= (int)SystemUiFlags.Fullscreen;
                    uiOptions |= (int)SystemUiFlags.HideNavigation;
                    uiOptions |= (int)SystemUiFlags.Immersive;
                    uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
                }
            }
            decorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            ReapplyImmersiveMode (a);
        }

        /// <summary>
        /// Unlike ApplyImmersiveMode, this assigns a fixed flag set instead of OR-ing, so
        /// LowProfile, Immersive and any other existing bits are dropped. It does nothing when the
        /// feature is present or outside API 19 to 27.
        /// </summary>
        static void ReapplyImmersiveMode(Android.App.Activity a) {
            if (a.PackageManager.HasSystemFeature(ResourceDecoder.ReadResourceString (34272)))
            {
                return;
            }
            if ((int)Build.VERSION.SdkInt < 19 || (int)Build.VERSION.SdkInt >= 28)
            {
                return;
            }
            a.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.ImmersiveSticky | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation);
        }

        /// <summary>
        /// Replaces the Intent of whichever activity DeviceReport last recorded (this one or
        /// RedirectActivity may have set it), so code reading that activity's Intent sees the
        /// newest one. base.OnNewIntent is not called.
        /// </summary>
        protected override void OnNewIntent (Intent intent) {
            PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34344));
            DeviceReport.CurrentActivity.Intent = intent;
        }

        protected override void OnCreate (Bundle a) {
            // Cutout and window flags are applied before base.OnCreate; on API 28+ they take the
            // place of the system UI flags that the later block sets only for API 19 to 27.
            if ((int)Build.VERSION.SdkInt >= 28)
            {
                Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
                Window.AddFlags(WindowManagerFlags.TranslucentStatus);
                Window.AddFlags(WindowManagerFlags.Fullscreen);
                Window.AddFlags (WindowManagerFlags.KeepScreenOn);
            }

            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo (ResourceDecoder.ReadResourceString (34258));

            // A non-null value means an activity already ran in this process, so the crash log is
            // not rotated again; the stack trace is logged to show where the repeat creation came
            // from.
            if (DeviceReport.CurrentActivity != null) {
                PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34396) + System.Environment.StackTrace);
            } else {
                try {
                    // On the first activity of a process, the file from the last run is moved to
                    // the name that GetCrashAttachments reads, after deleting any older copy at
                    // that name. Any IO error, such as a missing source file, is swallowed so
                    // startup continues.
                    var crashLogDir = CacheDir.AbsolutePath + ResourceDecoder.ReadResourceString (4786);
                    File.Delete (crashLogDir + ResourceDecoder.ReadResourceString (34370));
                    File.Move (crashLogDir + ResourceDecoder.ReadResourceString (4792), crashLogDir + ResourceDecoder.ReadResourceString (34370));
                } catch (System.Exception) {
                }
            }

            DeviceReport.CurrentActivity = this;
            PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34424));
            base.OnCreate (a);
            // App Center starts after base.OnCreate; the handlers below only log and track whether
            // a crash report was sent.
            AppCenter.Start (ResourceDecoder.ReadResourceString (34482), typeof (Analytics), typeof (Crashes));

            Crashes.GetErrorAttachments = GetCrashAttachments;
            Microsoft.AppCenter.Crashes.Crashes.SentErrorReport += delegate (object sender, SentErrorReportEventArgs e) {
                PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (42508));
                Analytics.TrackEvent (ResourceDecoder.ReadResourceString (42546));
            };
            Microsoft.AppCenter.Crashes.Crashes.FailedToSendErrorReport += delegate (object sender, FailedToSendErrorReportEventArgs e) {
                PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (42578));
                Analytics.TrackEvent (ResourceDecoder.ReadResourceString (42636) + e);
            };
            Analytics.TrackEvent (ResourceDecoder.ReadResourceString (34558));

            View decorView = Window.DecorView;
            int uiOptions = (int) decorView.SystemUiVisibility;
            // Same flag logic as ApplyImmersiveMode, but the immersive flags are limited to API 19
            // to 27.
            if (!PackageManager.HasSystemFeature(ResourceDecoder.ReadResourceString (34272)))
            {
                uiOptions |= (int)SystemUiFlags.LowProfile;

                if ((int)Build.VERSION.SdkInt >= 19 && (int)Build.VERSION.SdkInt < 28)
                {
                    uiOptions |= (int)SystemUiFlags.Fullscreen;
                    uiOptions |= (int)SystemUiFlags.HideNavigation;
                    uiOptions |= (int)SystemUiFlags.Immersive;
                    uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
                }
            }
            decorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;

            // The game is built and its view attached only for the first activity in the process;
            // later calls just log and track the event.
            if(application == null) {

                application = new CCApplication (true, null);

                // initialize your application here
                application.ApplicationDelegate = new GameAppDelegate ();

                ((GameAppDelegate)application.ApplicationDelegate).SetResumeAction(OnGameResumed);

                SetContentView (application.AndroidContentView);
                application.StartGame ();
            } else {
                Analytics.TrackEvent (ResourceDecoder.ReadResourceString (34584));
                PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34584));
            }

            Window.DecorView.SetOnSystemUiVisibilityChangeListener(this);
            ReapplyImmersiveMode(this);
        }


        /// <summary>
        /// Registered with GameAppDelegate as its resume action. When the director's handler
        /// reports ready, the task is moved to the back and the delegate is told the app entered
        /// the background; otherwise the handler shows its progress display.
        /// </summary>
        void OnGameResumed()
		{
            var bridge = ((GameAppDelegate)application.ApplicationDelegate).Director.Handler;
            if (bridge.IsReady()) {

                PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (7792));
                Microsoft.Xna.Framework.Game.Activity.MoveTaskToBack(true);
                ((GameAppDelegate)application.ApplicationDelegate).ApplicationDidEnterBackground(application);
            } else {
                bridge.ShowProgress();
            }
		}

		/// <summary>
		/// The system may show the bars again, for example after a swipe; this puts the fixed
		/// immersive flags back, which only has an effect on API 19 to 27 without the feature.
		/// </summary>
		public void OnSystemUiVisibilityChange(StatusBarVisibility visibility) {
			ReapplyImmersiveMode(this);
		}

		/// <summary>
		/// Logs the request code, the result code and, when data is present, its data string, then
		/// clears the pending restart after the base call.
		/// </summary>
		protected override void OnActivityResult (int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) {
            PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34664));
            PlatformHelper.LogMessage (requestCode.ToString ());
            PlatformHelper.LogMessage (resultCode.ToString ());
            if (data != null) {
                PlatformHelper.LogMessage (data.DataString);
            }

            base.OnActivityResult(requestCode, resultCode, data);

            GameAppDelegate.ClearPendingRestart();
        }

        /// <summary>
        /// Always returns exactly one attachment under the same file name: the rotated crash log's
        /// text, or, when reading fails for any reason, a resource prefix followed by the exception
        /// message, with a different analytics event tracked.
        /// </summary>
        IEnumerable<ErrorAttachmentLog> GetCrashAttachments(ErrorReport a) {
			try {
				var crashLogFile = CacheDir.AbsolutePath + ResourceDecoder.ReadResourceString (4786) + ResourceDecoder.ReadResourceString (34370);
				var fileText = File.ReadAllText(crashLogFile);
                Analytics.TrackEvent(ResourceDecoder.ReadResourceString (34698));

                return new ErrorAttachmentLog[] { ErrorAttachmentLog.AttachmentWithText (fileText, ResourceDecoder.ReadResourceString (34370)) };

            } catch (System.Exception e) {
                Analytics.TrackEvent (ResourceDecoder.ReadResourceString (34740));
                return new ErrorAttachmentLog [] { ErrorAttachmentLog.AttachmentWithText(ResourceDecoder.ReadResourceString (34790) + e.Message, ResourceDecoder.ReadResourceString (34370)) };
			}
		}
	}
}
