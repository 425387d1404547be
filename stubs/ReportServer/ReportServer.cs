// Stand-in for the maker's install-report endpoint that the app's first-run report GETs (DeviceReport.RunAsync, URL in strings.txt R(42722)…): it answers on localhost:8357 and records each request in the host log.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
    /// <summary>
    /// The report endpoint on this machine. The host starts it once per process (Host.Driver) and points Receiver at the host
    /// log of the run it started last; every request is answered "200 OK" and recorded there.
    /// </summary>
    public static class ReportServer
    {
        public const string Prefix = "http://localhost:8357/";

        static HttpListener listener;

        /// <summary>Where a request is recorded: the host log of the app run that the host started last.</summary>
        public static volatile Action<string> Receiver;

        /// <summary>False while another host process on this machine answers on the port (and records the reports in its log).</summary>
        public static bool Listening { get; private set; }

        /// <summary>
        /// Starts listening, once per process. While another host process answers on the port (and records the reports), each
        /// call tries again.
        /// </summary>
        public static void Start()
        {
            lock (typeof(ReportServer))
            {
                if (Listening)
                    return;
                var started = new HttpListener();
                started.Prefixes.Add(Prefix);
                try
                {
                    started.Start();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                listener = started;
                Listening = true;
                new Thread(Serve) { IsBackground = true, Name = "install-report stand-in" }.Start();
            }
        }

        static void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Action<string> receiver = Receiver;
                if (receiver != null)
                    receiver("install report received, answered 200 OK: " + context.Request.HttpMethod + " " + Uri.UnescapeDataString(context.Request.RawUrl));
                byte[] answer = Encoding.UTF8.GetBytes("OK");
                context.Response.StatusCode = 200;
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }
    }
}
