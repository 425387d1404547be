// The host's driver: runs a fresh app in its own load context and answers typed commands with text, for the host program and the tests alike.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace Host
{
    /// <summary>
    /// One run of the app, as a user has it: <c>new Driver(folder).Start()</c> launches it, <c>Run("tap 512 384")</c> answers a
    /// command (the commands of the host program). The app, the stand-ins and the device are loaded afresh for each Driver
    /// (its own AssemblyLoadContext), so several drivers in one process are separate runs; the data folder (default
    /// StandIns.HostEnvironment.DataRoot) is the device's storage and outlives the run. The first Driver of a process starts the
    /// install-report stand-in (StandIns.ReportServer) on this machine.
    /// </summary>
    public sealed class Driver
    {
        static int runs;

        readonly object device;
        readonly MethodInfo hostLogWrite;

        public Driver(string dataRoot = null, int sdkInt = 0)
        {
            string dir = Path.GetDirectoryName(typeof(Driver).Assembly.Location);
            var context = new AppLoadContext(dir);
            Type type = context.LoadFromAssemblyPath(Path.Combine(dir, "Host.dll")).GetType("Host.Device", true);
            device = Activator.CreateInstance(type, dataRoot, sdkInt);
            hostLogWrite = context.LoadFromAssemblyName(new AssemblyName("Stubs")).GetType("StandIns.HostLog", true).GetMethod("Write");
            StandIns.ReportServer.Start();
        }

        /// <summary>False when the game assembly has no [Activity(MainLauncher = true)] class (known after Start).</summary>
        public bool HasLauncher
        {
            get { return (bool)Call("get_HasLauncher"); }
        }

        /// <summary>Launches the app (its launch intent with the given KEY=VALUE extras, as a link gives them); answers what
        /// was launched, or that there is nothing to launch.</summary>
        public string Start(params string[] extras)
        {
            // the install-report stand-in records what it receives in the host log of the run started last
            StandIns.ReportServer.Receiver = line => hostLogWrite.Invoke(null, new object[] { line });
            return (string)Call("Start", (object)extras);
        }

        /// <summary>Runs one command and returns its answer.</summary>
        public string Run(string command)
        {
            return (string)Call("Run", command);
        }

        object Call(string method, params object[] args)
        {
            try
            {
                return device.GetType().GetMethod(method).Invoke(device, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Loads the app's assemblies (and the host's own copy) from the host's folder; the framework from the runtime.</summary>
        sealed class AppLoadContext : AssemblyLoadContext
        {
            readonly string dir;

            internal AppLoadContext(string dir) : base("app run " + ++runs)
            {
                this.dir = dir;
            }

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(dir, name.Name + ".dll");
                if (File.Exists(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), name.Name + ".dll")) || !File.Exists(path))
                    return null;
                return LoadFromAssemblyPath(path);
            }
        }
    }
}
