using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fetch.Tests
{
    /// <summary>
    /// Test stand-in for the agent's side of the Fetch pipes (002 WinFetchEventAggregator, 001 EventSender):
    /// starts Pridanor.Fetch.exe as 001 FetchLauncher does and collects what it sends back.
    /// </summary>
    public sealed class AgentSide : IDisposable
    {
        public const string FetchEventPipe = @"\\.\pridanor\fetch\event";
        public const string CallbackPipe = @"\\.\pridanor\plugin\callback\";
        public const string PluginEventPipe = @"\\.\pridanor\plugin\event";

        private readonly BlockingCollection<JObject> events = new BlockingCollection<JObject>();
        private readonly Process xvfb;
        private volatile bool disposed;

        public AgentSide()
        {
            xvfb = StartDisplay();
            new Thread(ListenForFetchEvents) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Fetch runs a WinForms message loop, which needs an X display under Mono: an Xvfb when DISPLAY is unset.
        /// </summary>
        public static Process StartDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return null;
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            return xvfb;
        }

        public static void StopDisplay(Process xvfb)
        {
            if (xvfb == null) return;
            if (!xvfb.HasExited) xvfb.Kill();
            Environment.SetEnvironmentVariable("DISPLAY", null);
        }

        /// <summary>
        /// A receiver state file (stubs/ReceiverApi, PRIDANOR_READER_STATE) is given to this start only.
        /// </summary>
        public Process StartFetch(string commandLine, string receiverStateFile = null)
        {
            Environment.SetEnvironmentVariable("PRIDANOR_READER_STATE", receiverStateFile);
            try
            {
                return Process.Start(new ProcessStartInfo
                {
                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pridanor.Fetch.exe"),
                    Arguments = commandLine
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PRIDANOR_READER_STATE", null);
            }
        }

        /// <summary>
        /// The /Event command line of 002 WinFetchHelper.GetCommandLineArgs, with the JSON in double quotes.
        /// </summary>
        public static string EventCommandLine(string eventName, int eventId, object data)
        {
            var json = JsonConvert.SerializeObject(new Dictionary<string, object> { { "event", eventName }, { "eventId", eventId }, { "sessionId", "s1" }, { "data", data } });
            return string.Format("/Event \"{0}\" {1}", json.Replace(" ", "").Replace("\"", "\'"), "1.0.0");
        }

        /// <summary>
        /// What Fetch sends up to and including its exit message.
        /// </summary>
        public List<JObject> EventsUntilExit()
        {
            var received = new List<JObject>();
            JObject e;
            while (events.TryTake(out e, TimeSpan.FromSeconds(60)))
            {
                received.Add(e);
                if ((string)e["event"] == "exit") break;
            }
            return received;
        }

        public JObject NextEvent()
        {
            JObject e;
            events.TryTake(out e, TimeSpan.FromSeconds(60));
            return e;
        }

        /// <summary>
        /// Listens on the callback pipe of one event, as the agent binds it before it starts Fetch.
        /// </summary>
        public Task<string> Callback(int eventId)
        {
            var server = new NamedPipeServerStream(CallbackPipe + eventId, PipeDirection.InOut, 1);
            return Task.Run(() =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    using (var sr = new StreamReader(server)) return sr.ReadToEnd();
                }
            });
        }

        public void SendEvent(string eventName, int eventId)
        {
            using (var pipe = new NamedPipeClientStream(PluginEventPipe))
            {
                pipe.Connect(5000);
                using (var sw = new StreamWriter(pipe))
                {
                    sw.Write(JsonConvert.SerializeObject(new Dictionary<string, object> { { "event", eventName }, { "eventId", eventId }, { "sessionId", "s1" }, { "data", null } }));
                }
            }
        }

        // Like the agent, the next pipe instance listens before the connected one closes.
        private void ListenForFetchEvents()
        {
            var server = new NamedPipeServerStream(FetchEventPipe, PipeDirection.InOut, 10);
            while (true)
            {
                server.WaitForConnection();
                if (disposed)
                {
                    server.Dispose();
                    return;
                }
                var connected = server;
                server = new NamedPipeServerStream(FetchEventPipe, PipeDirection.InOut, 10);
                using (var sr = new StreamReader(connected)) events.Add(JObject.Parse(sr.ReadToEnd()));
            }
        }

        // Lets the pipe go for the started agent's tests that follow: under Mono, the servers of one pipe name in a
        // process share its connections.
        public void Dispose()
        {
            disposed = true;
            using (var pipe = new NamedPipeClientStream(FetchEventPipe)) pipe.Connect(5000);
            StopDisplay(xvfb);
        }
    }

    /// <summary>
    /// Test stand-in for the upload server (LordaTorAPI posts to {base_url}/device_fetches): records each post and
    /// answers once Hold is set.
    /// </summary>
    public sealed class UploadServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; }
        public BlockingCollection<Tuple<string, string>> Posts { get; } = new BlockingCollection<Tuple<string, string>>();
        public ManualResetEventSlim Hold { get; } = new ManualResetEventSlim(true);

        public UploadServer()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();

            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    using (var sr = new StreamReader(context.Request.InputStream)) Posts.Add(Tuple.Create(context.Request.Url.PathAndQuery, sr.ReadToEnd()));
                    Hold.Wait();
                    var body = Encoding.UTF8.GetBytes("<ok/>");
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            Hold.Set();
            listener.Close();
        }
    }
}
