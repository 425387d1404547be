// The host's device for one run of the app: launches it, runs its frames, feeds it the user's input and answers the typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using CocosSharp;
using StandIns;

namespace Host
{
    /// <summary>
    /// Lives in the app's own load context (see Driver), so each Device is a fresh process of the app: its own statics,
    /// its own StandIns clock, log and folders.
    /// </summary>
    internal sealed class Device
    {
        const float FrameTime = 1f / 60f;
        const string Commands = "frames N | tap X Y | drag X1 Y1 X2 Y2 [STEPS] | down X Y | move X Y [STEPS] | up | back | pause | resume | intent ACTION [KEY=VALUE...] | install PACKAGE VERSION | dialog | dump | log | quit";

        readonly string installedList;
        readonly Dictionary<string, string> installed = new Dictionary<string, string>();
        bool crashed;

        public Device(string dataRoot, int sdkInt)
        {
            if (dataRoot != null)
                HostEnvironment.DataRoot = dataRoot;
            if (sdkInt > 0)
                HostEnvironment.SdkInt = sdkInt;
            Directory.CreateDirectory(HostEnvironment.DataRoot);
            installedList = Path.Combine(HostEnvironment.DataRoot, "installed.txt");
            if (File.Exists(installedList))
            {
                foreach (string line in File.ReadAllLines(installedList).Where(l => l.Length > 0))
                {
                    string[] parts = line.Split(' ');
                    installed[parts[0]] = parts[1];
                    AndroidSystem.Install(parts[0], parts[1]);
                }
            }
        }

        public bool HasLauncher { get; private set; }

        /// <summary>Reads the app's manifest and launches its launcher activity, or says that there is none.</summary>
        public string Start(string[] extras)
        {
            Assembly game = AssemblyLoadContext.GetLoadContext(typeof(Device).Assembly).LoadFromAssemblyName(new AssemblyName("BriroVia"));
            AndroidSystem.LoadManifest(game);
            HasLauncher = AndroidSystem.Launcher != null;
            if (!HasLauncher)
                return "The game assembly has no launcher activity yet (no class marked [Activity(MainLauncher = true)]): nothing to launch.";
            return Guard(() =>
            {
                string answer = AndroidSystem.SendIntent(AndroidSystem.ActionMain, Extras(extras));
                CrashReports.SendPending();
                return answer.Replace("started", "launched");
            });
        }

        /// <summary>Runs one typed command and answers it.</summary>
        public string Run(string command)
        {
            string[] words = command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "commands: " + Commands;
            string verb = words[0];
            if (verb == "log")
            {
                List<string> lines = HostLog.Drain();
                return lines.Count == 0 ? "(no new log lines)" : string.Join("\n", lines);
            }
            if (verb == "quit")
                return "bye";
            if (verb == "install")
                return words.Length == 3 ? Install(words[1], words[2]) : "cannot read '" + command + "': " + Commands;
            if (crashed)
                return "the app has crashed; start the host again";
            try
            {
                switch (verb)
                {
                    case "frames":
                    {
                        int count = int.Parse(words[1], CultureInfo.InvariantCulture);
                        return Guard(() => Frames(count));
                    }
                    case "tap":
                    {
                        float x = Number(words[1]), y = Number(words[2]);
                        return Guard(() => Tap(x, y));
                    }
                    case "drag":
                    {
                        float x1 = Number(words[1]), y1 = Number(words[2]), x2 = Number(words[3]), y2 = Number(words[4]);
                        int steps = words.Length > 5 ? int.Parse(words[5], CultureInfo.InvariantCulture) : 10;
                        return Guard(() => Drag(x1, y1, x2, y2, steps));
                    }
                    case "down":
                    {
                        float x = Number(words[1]), y = Number(words[2]);
                        return Guard(() => Down(x, y));
                    }
                    case "move":
                    {
                        float x = Number(words[1]), y = Number(words[2]);
                        int steps = words.Length > 3 ? int.Parse(words[3], CultureInfo.InvariantCulture) : 10;
                        return Guard(() => Move(x, y, steps));
                    }
                    case "up":
                        return Guard(Up);
                    case "back":
                        return Guard(Back);
                    case "pause":
                        return Guard(AndroidSystem.LeaveApp);
                    case "resume":
                        return Guard(AndroidSystem.ReturnToApp);
                    case "intent":
                    {
                        string action = words[1];
                        var extras = Extras(words.Skip(2));
                        return Guard(() => AndroidSystem.SendIntent(action, extras));
                    }
                    case "dialog":
                        return Guard(AndroidSystem.PressDialogButton);
                    case "dump":
                        return CCApplication.Current == null ? "no scene: the app has not started its engine" : SceneDump.Describe(CCApplication.Current);
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return "cannot read '" + command + "': " + Commands;
            }
            return "unknown command '" + verb + "': " + Commands;
        }

        static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>KEY=VALUE words as intent extras (a word without '=' is a key with an empty value).</summary>
        static Dictionary<string, string> Extras(IEnumerable<string> words)
        {
            return words.Select(w => w.Split(new[] { '=' }, 2)).ToDictionary(kv => kv[0], kv => kv.Length > 1 ? kv[1] : "");
        }

        /// <summary>Runs a call into the app; an exception that escapes it crashes the app, as on Android.</summary>
        string Guard(Func<string> call)
        {
            try
            {
                return call();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                crashed = true;
                CrashReports.Save(e);
                HostLog.Write("the app stopped: " + e.GetType().FullName + ": " + e.Message);
                return "the app crashed: " + e;
            }
        }

        /// <summary>One frame of 1/60 s: the clock moves on (paused or not), the engine ticks, then Android's queued work runs.
        /// A frame lasts 1/60 s of real time too, as on the device: the game times drags, saves and animators by the wall clock.</summary>
        void Frame()
        {
            HostClock.Advance(FrameTime);
            if (CCApplication.Current != null)
                CCApplication.Current.RunFrame(FrameTime);
            AndroidSystem.Pump();
            CrashReports.SendPending();
            int wait = (int)(FrameTime * 1000 - frameClock.ElapsedMilliseconds);
            if (wait > 0)
                System.Threading.Thread.Sleep(wait);
            frameClock.Restart();
        }

        readonly System.Diagnostics.Stopwatch frameClock = System.Diagnostics.Stopwatch.StartNew();

        string Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
            return "ran " + count + " frames; clock " + HostClock.Now.ToString("0.000", CultureInfo.InvariantCulture) + " s";
        }

        /// <summary>Why a touch cannot reach the game, or null. A touch on a shown dialog's outside closes it instead.</summary>
        string TouchBlocked()
        {
            if (AndroidSystem.ShownDialog != null)
                return "touched outside the dialog: " + AndroidSystem.CancelDialog();
            if (AndroidSystem.InBackground)
                return "the app is in the background (resume it first)";
            if (CCApplication.Current == null)
                return "the app shows no game screen";
            return null;
        }

        void Touch(float x, float y, HostTouchPhase phase)
        {
            CCApplication.Current.Touch(0, x, y, phase);
            AndroidSystem.Pump();
        }

        string Tap(float x, float y)
        {
            string blocked = TouchBlocked();
            if (blocked != null)
                return blocked;
            Touch(x, y, HostTouchPhase.Began);
            Frame();
            Touch(x, y, HostTouchPhase.Ended);
            return "tapped " + Point(x, y);
        }

        string Drag(float x1, float y1, float x2, float y2, int steps)
        {
            string blocked = TouchBlocked();
            if (blocked != null)
                return blocked;
            Touch(x1, y1, HostTouchPhase.Began);
            Frame();
            for (int i = 1; i <= steps; i++)
            {
                Touch(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, HostTouchPhase.Moved);
                Frame();
            }
            Touch(x2, y2, HostTouchPhase.Ended);
            return "dragged " + Point(x1, y1) + " to " + Point(x2, y2) + " in " + steps + " steps";
        }

        /// <summary>A finger put down and left there (the frames, dumps and logs between a down and its up see it resting).</summary>
        string Down(float x, float y)
        {
            string blocked = TouchBlocked();
            if (blocked != null)
                return blocked;
            if (finger != null)
                return "a finger is already down at " + Point(finger[0], finger[1]);
            Touch(x, y, HostTouchPhase.Began);
            finger = new[] { x, y };
            Frame();
            return "finger down at " + Point(x, y);
        }

        /// <summary>The finger that is down moves to X Y in STEPS moves, a frame each, and stays down there.</summary>
        string Move(float x, float y, int steps)
        {
            if (finger == null)
                return "no finger is down";
            float x1 = finger[0], y1 = finger[1];
            for (int i = 1; i <= steps; i++)
            {
                finger = new[] { x1 + (x - x1) * i / steps, y1 + (y - y1) * i / steps };
                Touch(finger[0], finger[1], HostTouchPhase.Moved);
                Frame();
            }
            return "finger moved to " + Point(x, y) + " in " + steps + " steps";
        }

        /// <summary>The finger that is down is lifted where it is.</summary>
        string Up()
        {
            if (finger == null)
                return "no finger is down";
            float[] at = finger;
            finger = null;
            Touch(at[0], at[1], HostTouchPhase.Ended);
            return "finger up at " + Point(at[0], at[1]);
        }

        float[] finger;

        string Back()
        {
            if (AndroidSystem.ShownDialog != null)
                return "back: " + AndroidSystem.CancelDialog();
            if (AndroidSystem.InBackground)
                return "the app is in the background (resume it first)";
            HostInput.BackPressed = true;
            Frame();
            return "pressed back";
        }

        /// <summary>Installs a package (kept in the data folder's installed.txt, so it stays installed when the host starts again).</summary>
        string Install(string package, string version)
        {
            installed[package] = version;
            File.WriteAllLines(installedList, installed.Select(p => p.Key + " " + p.Value));
            return AndroidSystem.Install(package, version);
        }

        static string Point(float x, float y)
        {
            return x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture);
        }
    }
}
