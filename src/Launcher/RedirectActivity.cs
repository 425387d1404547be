/*
 * Turns an incoming Intent's string extra into a launch of another activity or app, then closes
 * itself. HandleRedirect runs from both OnCreate and OnResume. Each run sets an Ok result carrying
 * a parsed URI, then splits the extra on '/' to choose the target.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content;
using Microsoft.Xna.Framework.Media;
using Android.Content.Res;
using Android.Runtime;
using Microsoft.AppCenter.Analytics;
using Resources;
using Utilities;
using App.Options;

namespace Launcher {
    class RedirectActivity : Android.App.Activity
    {
		protected override void OnCreate(Bundle savedInstanceState)
		{
            base.OnCreate(savedInstanceState);

            // Assigned before HandleRedirect, which goes on to call
            // DeviceReport.GrantFilePermissions.
            DeviceReport.CurrentActivity = this;

            HandleRedirect();
		}

        private void HandleRedirect()
        {
            string packageName = PackageName;
            PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34832) + packageName);

            Intent intentResult = new Intent();
            string dataResult = ResourceDecoder.ReadResourceString (34876);
            intentResult.SetData(Android.Net.Uri.Parse(dataResult));
            // The result is set before the early-exit check, so the caller gets Ok with this URI
            // even when the extra is missing.
            SetResult(Result.Ok, intentResult);

            try
            {
                string version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            }
            #pragma warning disable
            catch (Android.Content.PM.PackageManager.NameNotFoundException e)
            # pragma warning restore
            {
                e.PrintStackTrace();
            }

            DeviceReport.GrantFilePermissions();

            Intent intent = Intent;
            PlatformHelper.LogMessage (intent.GetStringExtra (ResourceDecoder.ReadResourceString (6704)));
            // A missing extra closes the activity without launching anything.
            if (intent.GetStringExtra (ResourceDecoder.ReadResourceString (6704)) == null) {
                Finish();
                return;
            }
            var dataArr = intent.GetStringExtra (ResourceDecoder.ReadResourceString (6704)).Split ('/');
            // With three or more segments, e.g. "a/b/c" splitting into ["a","b","c"], "b" plus a
            // decoded suffix becomes the Intent action. Segments from index 2 on are appended to a
            // decoded prefix, each after a decoded separator.
            if (dataArr.Length > 2) {
                var cutUrl = dataArr[1] + ResourceDecoder.ReadResourceString (7544);
                var cutIntent = new Intent (cutUrl);
                string data = ResourceDecoder.ReadResourceString (7394);
                for (int i = 2; i < dataArr.Length; i++) {
                    data += ResourceDecoder.ReadResourceString (4786) + dataArr [i];
                }
                cutIntent.PutExtra (ResourceDecoder.ReadResourceString (6704), data);
                PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34930) + dataArr [1]);
                // Without this check, StartActivity would throw ActivityNotFoundException when no
                // activity handles the action.
                if (cutIntent.ResolveActivity (PackageManager) != null) {
                    StartActivity (cutIntent);
                }
            } else {
                // With one or two segments, the last one is used as a package name, e.g. "x/pkg"
                // gives "pkg".
                Analytics.TrackEvent (ResourceDecoder.ReadResourceString (34960) + dataArr [dataArr.Length - 1]);
                PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34990) + dataArr [dataArr.Length - 1]);
                var launchIntent = PackageManager.GetLaunchIntentForPackage (dataArr [dataArr.Length - 1]);
                // The launch intent is null when the package is not installed or has no launcher
                // entry.
                if (launchIntent != null) {
                    StartActivity (launchIntent);
                }
            }

            Finish();
        }


		protected override void OnResume()
		{
            PlatformHelper.LogMessage (ResourceDecoder.ReadResourceString (34810));
            base.OnResume();

            // Resuming runs the whole redirect again, including setting the result.
            HandleRedirect();
		}

	}
}
