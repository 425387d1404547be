/*
 * Sends a one-time device report and runs a guarded save sequence for DeviceReport.
 * ReportScheduler.Run writes a timestamp and, only when that succeeds, raises the isInitialized
 * flag around three save and clear calls in a fixed order, then lowers it. AsyncRunState drives
 * the report. Unless a boolean setting is already set, it builds a URL from the device model, SDK
 * level, app version name and installer package, downloads it with WebClient, and sets that
 * setting once the download succeeds. The two accessors read fields of a (string, DateTime, int)
 * tuple.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using Android.Content.PM;
using Android.OS;
using Resources;
using Utilities;

namespace App.Options
{
    internal partial class DeviceReport
    {
        private sealed partial class ReportScheduler
        {
            internal void Run()
            {
                if (DeviceReport.TryWriteTimestamp())
                {
                    // isInitialized is true only while the gzip save, disk save and cache clear
                    // run, in that order, and is cleared once they return.
                    DeviceReport.isInitialized = true;
                    DeviceReport.SaveGzipFile();
                    DeviceReport.SaveToDisk();
                    DeviceReport.ClearCacheFile();
                    DeviceReport.isInitialized = false;
                }
            }

            /// <summary>
            /// Reads the tuple's third item; a null entry throws NullReferenceException.
            /// </summary>
            internal int GetRetryCount(Tuple<string, DateTime, int> entry)
            {
                return entry.Item3;
            }

            internal DateTime GetTimestamp(Tuple<string, DateTime, int> entry)
            {
                return entry.Item2;
            }
        }

        /// <summary>
        /// State 0 means suspended on the download and any other value starts from the top; -2
        /// marks completion.
        /// </summary>
        private struct AsyncRunState : IAsyncStateMachine
        {
            public int State;
            public AsyncVoidMethodBuilder Builder;
            private TaskAwaiter<string> downloadAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int state = State;
                try
                {
                    string reportUrl = null;
                    if (state != 0)
                    {
                        // The same setting is written after a successful download, so once a
                        // report has gone through, later runs finish here without touching the
                        // network.
                        if (PlatformHelper.GetBoolSetting(ResourceDecoder.ReadResourceString(42682)))
                        {
                            State = -2;
                            Builder.SetResult();
                            return;
                        }

                        PackageInfo packageInfo = CurrentActivity.PackageManager.GetPackageInfo(CurrentActivity.PackageName, 0);
                        string installer = CurrentActivity.PackageManager.GetInstallerPackageName(CurrentActivity.PackageName);
                        // When no installer is recorded, a fallback resource string is used so the
                        // URL still gets a value.
                        if (installer == null)
                        {
                            installer = ResourceDecoder.ReadResourceString(42706);
                        }

                        // The URL is a prefix, then the model, then a separator and the SDK level
                        // as an integer (for example "30"), then another separator and the version
                        // name, then a last separator and the installer.
                        reportUrl = ResourceDecoder.ReadResourceString(42722) + Build.Model
                            + ResourceDecoder.ReadResourceString(42822) + ((int)Build.VERSION.SdkInt).ToString()
                            + ResourceDecoder.ReadResourceString(42836) + packageInfo.VersionName
                            + ResourceDecoder.ReadResourceString(42904) + installer;
                    }

                    try
                    {
                        TaskAwaiter<string> awaiter;
                        if (state != 0)
                        {
                            // If the download has already completed, execution falls through to
                            // GetResult without suspending.
                            awaiter = new WebClient().DownloadStringTaskAsync(new Uri(reportUrl)).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                // The awaiter is stored and State is set to 0 before scheduling,
                                // so when the builder calls MoveNext again the else branch picks
                                // the awaiter back up.
                                State = state = 0;
                                downloadAwaiter = awaiter;
                                Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = downloadAwaiter;
                            downloadAwaiter = default(TaskAwaiter<string>);
                            State = state = -1;
                        }

                        // GetResult rethrows a failed download. The empty catch swallows it, so
                        // the setting stays unset and a later run tries again.
                        awaiter.GetResult();
                        PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(42682), true);
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception exception)
                {
                    // This catch covers failures before the download, such as GetPackageInfo
                    // throwing. They are handed to the builder rather than swallowed.
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }

                State = -2;
                Builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }
    }
}
