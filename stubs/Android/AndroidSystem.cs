// Stand-in support (no real counterpart): Android's part that the host drives — the app's manifest, its activities and their lifecycle, intents, URI grants, the dialog on screen, device settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace StandIns
{
    /// <summary>
    /// The activity manager of the host's device. Activities ask it to start activities, finish or go to the background;
    /// it carries the requests out when the host pumps it (after each frame and each host command), as Android does after
    /// the current callback returns. The apps of the series share this code, so an activity of an installed sibling package
    /// is this app's activity class run under that package: HostEnvironment.CurrentPackage is the package of the activity
    /// that the system is calling, and between calls the package of the activity on top.
    /// </summary>
    public static class AndroidSystem
    {
        public const string ActionMain = "android.intent.action.MAIN";

        /// <summary>Build.Model and Build.Manufacturer.</summary>
        public static string Model = "Stand-in Tablet";
        public static string Manufacturer = "StandIns";

        /// <summary>The device's locale (Java's lower-case language, upper-case country).</summary>
        public static string Language = "en";
        public static string Country = "US";

        /// <summary>Version names of installed packages (PackageInfo.VersionName); version codes are in HostEnvironment.InstalledPackages.</summary>
        public static readonly Dictionary<string, string> VersionNames = new Dictionary<string, string> { { HostEnvironment.AppPackage, "3.2.2.29" } };

        sealed class Request
        {
            internal string Kind;
            internal Activity Activity;
            internal Intent Intent;
            internal int RequestCode;
            internal Tuple<Type, string> Target;
        }

        static readonly List<Type> activityTypes = new List<Type>();
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<Request> requests = new List<Request>();
        static readonly HashSet<Tuple<string, string>> grants = new HashSet<Tuple<string, string>>();
        static Dialog shownDialog;

        /// <summary>True while the user is away from the app (after `pause` or MoveTaskToBack, until `resume` or an intent brings it back).</summary>
        public static bool InBackground { get; private set; }

        /// <summary>The [Activity(MainLauncher = true)] class of the loaded app, or null.</summary>
        public static Type Launcher
        {
            get { return activityTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>(false).MainLauncher); }
        }

        static Activity Top
        {
            get { return stack.Count == 0 ? null : stack[stack.Count - 1]; }
        }

        /// <summary>Reads the app's manifest: its classes marked [Activity].</summary>
        public static void LoadManifest(Assembly app)
        {
            activityTypes.Clear();
            activityTypes.AddRange(app.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>(false) != null));
        }

        /// <summary>Sends an intent from outside the app (another app, the launcher, a link).</summary>
        public static string SendIntent(string action, IDictionary<string, string> extras)
        {
            var intent = new Intent(action);
            foreach (var extra in extras)
                intent.PutExtra(extra.Key, extra.Value);
            var target = Resolve(intent);
            if (target == null)
                return "no activity handles " + action;
            string answer = Carry(new Request { Kind = "start", Intent = intent, RequestCode = -1, Target = target });
            Pump();
            return answer;
        }

        /// <summary>Installs (or updates) a package: a sibling app of the series, or the app itself in another version.</summary>
        public static string Install(string package, string versionName)
        {
            int code;
            if (!int.TryParse(versionName.Split('.').Last(), out code))
                code = 1;
            HostEnvironment.InstalledPackages[package] = code;
            VersionNames[package] = versionName;
            return "installed " + package + " " + versionName + " (version code " + code + ")";
        }

        /// <summary>The user leaves the app: the activity on top pauses.</summary>
        public static string LeaveApp()
        {
            InBackground = true;
            Activity top = Top;
            if (top == null)
                return "no activity is running";
            Pause(top);
            Pump();
            return "paused " + Describe(top);
        }

        /// <summary>The user comes back to the app: the activity on top resumes.</summary>
        public static string ReturnToApp()
        {
            InBackground = false;
            Activity top = Top;
            if (top == null)
                return "no activity is running";
            if (!top.Resumed)
                Call(top, top.PerformResume);
            Pump();
            return "resumed " + Describe(top);
        }

        /// <summary>Carries out what activities asked for and delivers the media players' callbacks.</summary>
        public static void Pump()
        {
            while (true)
            {
                Request request = null;
                lock (requests)
                {
                    if (requests.Count > 0)
                    {
                        request = requests[0];
                        requests.RemoveAt(0);
                    }
                }
                if (request != null)
                {
                    Carry(request);
                    continue;
                }
                Android.Media.MediaEvents.Pump();
                lock (requests)
                {
                    if (requests.Count == 0)
                        break;
                }
            }
            HostEnvironment.CurrentPackage = Top != null ? Top.Package : HostEnvironment.AppPackage;
        }

        /// <summary>The dialog on screen (title, message, button), or null.</summary>
        public static string ShownDialog
        {
            get { return shownDialog?.ToString(); }
        }

        /// <summary>Presses the shown dialog's button (a dialog without one is closed by touching outside it).</summary>
        public static string PressDialogButton()
        {
            var dialog = shownDialog as AlertDialog;
            if (dialog == null)
                return shownDialog == null ? "no dialog is shown" : CancelDialog();
            if (dialog.PositiveHandler == null)
                return CancelDialog();
            shownDialog = null;
            HostLog.Write("dialog button pressed: [" + dialog.PositiveText + "] on '" + dialog.Title + "'");
            dialog.PositiveHandler(dialog, new DialogClickEventArgs());
            Pump();
            return "pressed [" + dialog.PositiveText + "] on the dialog '" + dialog.Title + "'";
        }

        /// <summary>Closes the shown dialog as a touch outside it or the back button does.</summary>
        public static string CancelDialog()
        {
            Dialog dialog = shownDialog;
            if (dialog == null)
                return "no dialog is shown";
            dialog.Cancel();
            Pump();
            return "closed the dialog " + dialog;
        }

        internal static void ShowDialog(Dialog dialog)
        {
            shownDialog = dialog;
            HostLog.Write("dialog shown: " + dialog);
        }

        internal static void CloseDialog(Dialog dialog)
        {
            if (shownDialog != dialog)
                return;
            shownDialog = null;
            HostLog.Write("dialog closed: " + dialog);
        }

        /// <summary>The activity (class, package) that handles the intent, or null.</summary>
        internal static Tuple<Type, string> Resolve(Intent intent)
        {
            if (intent.LauncherOf != null)
                return Launcher != null && HostEnvironment.InstalledPackages.ContainsKey(intent.LauncherOf) ? Tuple.Create(Launcher, intent.LauncherOf) : null;
            if (intent.Action == ActionMain)
                return Launcher == null ? null : Tuple.Create(Launcher, HostEnvironment.AppPackage);
            foreach (Type type in activityTypes)
            {
                foreach (IntentFilterAttribute filter in type.GetCustomAttributes<IntentFilterAttribute>(false))
                {
                    foreach (string action in filter.Actions)
                    {
                        foreach (string package in HostEnvironment.InstalledPackages.Keys)
                        {
                            if (ActionOf(action, package) == intent.Action)
                                return Tuple.Create(type, package);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>An action the app declares as "com.brirovia.hospital.X" is "&lt;package&gt;.X" in a sibling package.</summary>
        static string ActionOf(string action, string package)
        {
            string own = HostEnvironment.AppPackage + ".";
            return action.StartsWith(own, StringComparison.Ordinal) ? package + "." + action.Substring(own.Length) : action;
        }

        internal static void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            var target = Resolve(intent);
            if (target == null)
                throw new ActivityNotFoundException("No Activity found to handle Intent { " + intent + " }");
            lock (requests)
                requests.Add(new Request { Kind = "start", Activity = caller, Intent = intent, RequestCode = requestCode, Target = target });
        }

        internal static void Finish(Activity activity)
        {
            lock (requests)
                requests.Add(new Request { Kind = "finish", Activity = activity });
        }

        internal static void MoveTaskToBack(Activity activity)
        {
            lock (requests)
                requests.Add(new Request { Kind = "back", Activity = activity });
        }

        /// <summary>The installed package that a content authority belongs to ("pkg" or "pkg.something"), or null.</summary>
        internal static string PackageOfAuthority(string authority)
        {
            return HostEnvironment.InstalledPackages.Keys
                .Where(p => authority == p || authority.StartsWith(p + ".", StringComparison.Ordinal))
                .OrderByDescending(p => p.Length).FirstOrDefault();
        }

        /// <summary>
        /// A grant of any of the owner's content URIs lets the grantee read the owner's content (until the host restarts).
        /// A URI that is not the owner's own content grants nothing.
        /// </summary>
        internal static void GrantUriPermission(string owner, string grantee, Android.Net.Uri uri)
        {
            if (uri.Scheme != "content" || PackageOfAuthority(uri.Authority) != owner)
                return;
            lock (grants)
                grants.Add(Tuple.Create(owner, grantee));
        }

        internal static bool IsGranted(string owner, string grantee)
        {
            lock (grants)
                return grants.Contains(Tuple.Create(owner, grantee));
        }

        static string Describe(Activity activity)
        {
            return activity.GetType().FullName + " (" + activity.Package + ")";
        }

        static void Call(Activity activity, Action callback)
        {
            HostEnvironment.CurrentPackage = activity.Package;
            callback();
        }

        /// <summary>Pauses the activity if it is there and resumed.</summary>
        static void Pause(Activity activity)
        {
            if (activity != null && activity.Resumed)
                Call(activity, activity.PerformPause);
        }

        static string Carry(Request request)
        {
            if (request.Kind == "start")
                return Start(request);
            if (request.Kind == "finish")
                FinishNow(request.Activity);
            else if (request.Kind == "back")
            {
                InBackground = true;
                Pause(Top);
            }
            return null;
        }

        /// <summary>
        /// A single-instance activity already running for the package gets the intent (paused, OnNewIntent, resumed);
        /// otherwise a new activity is created (OnCreate, then OnResume unless it finished in OnCreate). The activity on top pauses first.
        /// </summary>
        static string Start(Request request)
        {
            Type type = request.Target.Item1;
            string package = request.Target.Item2;
            InBackground = false;
            Activity top = Top;
            bool singleInstance = type.GetCustomAttribute<ActivityAttribute>(false).LaunchMode == Android.Content.PM.LaunchMode.SingleInstance;
            Activity running = singleInstance ? stack.FirstOrDefault(a => a.GetType() == type && a.Package == package) : null;
            Pause(top);
            if (running != null)
            {
                stack.Remove(running);
                stack.Add(running);
                HostLog.Write("activity brought to front: " + Describe(running) + ", new intent " + request.Intent);
                Call(running, () => running.PerformNewIntent(request.Intent));
                Call(running, running.PerformResume);
                return "delivered to " + Describe(running) + " (OnNewIntent)";
            }
            HostEnvironment.CurrentPackage = package;
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Package = package;
            activity.Intent = request.Intent;
            activity.Caller = request.Activity;
            activity.RequestCode = request.RequestCode;
            stack.Add(activity);
            HostLog.Write("activity started: " + Describe(activity) + ", intent " + request.Intent);
            Call(activity, activity.PerformCreate);
            if (!activity.Finishing)
                Call(activity, activity.PerformResume);
            return "started " + Describe(activity);
        }

        /// <summary>Pauses and removes the activity, gives its result to the activity that started it for one (or records the result an
        /// intent from outside gets), and resumes the one now on top.</summary>
        static void FinishNow(Activity activity)
        {
            if (!stack.Contains(activity))
                return;
            bool wasTop = activity == Top;
            Pause(activity);
            stack.Remove(activity);
            HostLog.Write("activity finished: " + Describe(activity));
            Activity caller = activity.Caller;
            if (caller != null && activity.RequestCode >= 0 && stack.Contains(caller))
                Call(caller, () => caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData));
            else if (caller == null && activity.ResultData != null)
                HostLog.Write("result for the app that sent the intent: " + activity.ResultCode + ", data " + activity.ResultData.DataString);
            Activity top = Top;
            if (top == null)
                HostLog.Write("the app closed");
            else if (wasTop && !top.Resumed && !InBackground)
                Call(top, top.PerformResume);
        }
    }
}
