// The host program: plays Android for the app — launches it, then reads typed commands on standard input, one a line, and answers each.
using System;

namespace Host
{
    public static class Program
    {
        /// <summary>Options: --data DIR (the device's storage; also BRIROVIA_HOST_DATA), --sdk N (Build.VERSION.SdkInt, default 28),
        /// --extra KEY=VALUE (an extra of the launch intent, as a link gives it; repeatable).</summary>
        public static int Main(string[] args)
        {
            string data = Environment.GetEnvironmentVariable("BRIROVIA_HOST_DATA");
            int sdk = 0;
            var extras = new System.Collections.Generic.List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                    data = args[i + 1];
                else if (args[i] == "--sdk")
                    sdk = int.Parse(args[i + 1]);
                else if (args[i] == "--extra")
                    extras.Add(args[i + 1]);
            }
            var driver = new Driver(string.IsNullOrEmpty(data) ? null : data, sdk);
            Console.WriteLine(driver.Start(extras.ToArray()));
            if (!driver.HasLauncher)
                return 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine(driver.Run(line));
                if (line.Trim() == "quit")
                    break;
            }
            // the app's own threads (saves, loads) end with the process, as when Android stops an app
            Environment.Exit(0);
            return 0;
        }
    }
}
