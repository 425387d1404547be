// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes: start, analytics events, error reports and crash reports, recorded in the host log.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static readonly HashSet<Type> Started = new HashSet<Type>();

        /// <summary>Starts the services; Crashes then watches for unhandled exceptions and has the previous run's crash report sent.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            foreach (Type service in services)
                Started.Add(service);
            HostLog.Write("AppCenter started: " + string.Join(", ", services.Select(s => s.Name)));
            if (services.Contains(typeof(Crashes.Crashes)))
                CrashReports.Watch();
        }

        internal static string Describe(IDictionary<string, string> properties)
        {
            return properties == null || properties.Count == 0 ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>Recorded once AppCenter has started Analytics (the SDK drops events before that).</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (AppCenter.Started.Contains(typeof(Analytics)))
                HostLog.Write("analytics event: " + name + AppCenter.Describe(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public delegate void SentErrorReportEventHandler(object sender, SentErrorReportEventArgs e);

    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);

    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments;

        public static event SentErrorReportEventHandler SentErrorReport;

#pragma warning disable CS0067
        /// <summary>Never raised here: the host's reports always reach their destination, the host log.</summary>
        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport;
#pragma warning restore CS0067

        /// <summary>Recorded once AppCenter has started Crashes.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            if (AppCenter.Started.Contains(typeof(Crashes)))
                HostLog.Write("AppCenter error report: " + exception.GetType().FullName + ": " + exception.Message + AppCenter.Describe(properties));
        }

        internal static void RaiseSent(ErrorReport report)
        {
            SentErrorReport?.Invoke(null, new SentErrorReportEventArgs());
        }
    }

    /// <summary>The report of a crash of a previous run.</summary>
    public class ErrorReport
    {
        internal readonly string Text;

        internal ErrorReport(string text)
        {
            Text = text;
        }
    }

    public class ErrorAttachmentLog
    {
        internal string Text;
        internal string FileName;

        ErrorAttachmentLog()
        {
        }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        internal SentErrorReportEventArgs()
        {
        }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
    }
}
