// Stand-in support for AppCenter Crashes (no real counterpart): the crash report a run leaves in the app's folder, sent after the next run starts Crashes.
using System;
using System.IO;
using System.Linq;
using Microsoft.AppCenter.Crashes;

namespace StandIns
{
    /// <summary>
    /// When the app crashes (an unhandled exception, or one the host caught from an app callback: Save), the report is kept in
    /// &lt;package folder&gt;/appcenter/crash.txt. When a later run starts AppCenter with Crashes, the report is pending; the host's
    /// next SendPending (right after the call that started AppCenter returns, before the next frame) asks the app for the
    /// attachments (Crashes.GetErrorAttachments), records the report, raises SentErrorReport and deletes the file.
    /// </summary>
    public static class CrashReports
    {
        static bool watching;
        static string pendingFile;

        static string FileOf(string package)
        {
            return Path.Combine(HostEnvironment.PackageFolder(package), "appcenter", "crash.txt");
        }

        public static void Save(Exception exception)
        {
            string file = FileOf(HostEnvironment.CurrentPackage);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, exception.ToString());
        }

        internal static void Watch()
        {
            if (!watching)
            {
                watching = true;
                AppDomain.CurrentDomain.UnhandledException += (sender, e) => Save((Exception)e.ExceptionObject);
            }
            string file = FileOf(HostEnvironment.CurrentPackage);
            if (File.Exists(file))
                pendingFile = file;
        }

        public static void SendPending()
        {
            string file = pendingFile;
            if (file == null)
                return;
            pendingFile = null;
            var report = new ErrorReport(File.ReadAllText(file));
            var attachments = Crashes.GetErrorAttachments?.Invoke(report)?.ToList();
            string firstLine = report.Text.Split('\n')[0].Trim();
            string attached = attachments == null || attachments.Count == 0 ? "no attachments"
                : string.Join(", ", attachments.Select(a => a.FileName + " (" + a.Text.Length + " chars)"));
            HostLog.Write("AppCenter crash report sent: " + firstLine + "; " + attached);
            File.Delete(file);
            Crashes.RaiseSent(report);
        }
    }
}
