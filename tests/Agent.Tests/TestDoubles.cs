/*
 * Test doubles shared by the agent tests. A logger and a response adapter record calls as strings,
 * and Contexts builds ready session contexts. LocalHttp answers every plain http request the code
 * in this process makes while it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Models;

namespace Agent.Tests
{
    // Test logger and response adapter: keep what the agent's code hands them.
    class ListLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Never raised here.
        /// </summary>
        public event EventHandler<LogItemAddedEventArgs> LogItemAdded;
        /// <summary>
        /// Returns no entries, whatever was written to Lines.
        /// </summary>
        public Dictionary<string, object>[] GetLogs() => new Dictionary<string, object>[0];
        /// <summary>
        /// Only the message is kept; the exception is dropped.
        /// </summary>
        public void WriteError(string error, Exception ex = null) => Lines.Add(error);
        public void WriteInfo(string message) => Lines.Add(message);
        public void WriteWarning(string message) => Lines.Add(message);
    }

    class ListResponseAdapter : IResponseAdapter
    {
        public readonly List<string> Sent = new List<string>();
        /// <summary>
        /// Each call is kept as "kind command" text, except that errors sent with a code are kept
        /// as "error" and the number, e.g. "error 401".
        /// </summary>
        public void SendAsDone(string sessionId, string commandName, object data) => Sent.Add("done " + commandName);
        public void SendAsDone(string sessionId, string commandName, CommandResult commandResult) => Sent.Add("done " + commandName);
        public void SendAsUpdate(string sessionId, string commandName, object data) => Sent.Add("update " + commandName);
        public void SendAsReceived(string sessionId, string commandName) => Sent.Add("received " + commandName);
        public void SendError(string sessionId, string commandName, IList<string> messages, ResponseErrorCode errorCode) => Sent.Add("error " + (int)errorCode);
        public void SendError(string sessionId, string commandName, string message, ResponseErrorCode errorCode) => Sent.Add("error " + (int)errorCode);
        public void SendAsError(string sessionId, string commandName, object data) => Sent.Add("error " + commandName);
    }

    static class Contexts
    {
        public static SessionContext New(string domain = "https://www.pridanor.com")
        {
            var context = new SessionContext(new ListResponseAdapter(), new ListLogger());
            // Every context gets the session id "session-1" and is already initialised with the
            // given origin.
            context.Init("session-1", domain, "Agent", "1.0.0");
            return context;
        }
    }

    // A web server on 127.0.0.1 (free port) that is the HTTP proxy of this process while it runs, so any
    // http host name the code asks for reaches it; it answers 200 with the text given for a URL, else 404.
    class LocalHttp : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The proxy in effect before this server, put back by Dispose.
        /// </summary>
        readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

        public LocalHttp(Func<Uri, string> answer)
        {
            listener.Start();
            // Set process-wide, so every WebRequest in the test process goes here until Dispose.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // One connection at a time with one request each, since every answer says
                        // Connection: close.
                        using (var client = listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            // A request sent through a proxy carries the absolute URL in its
                            // request line, so the target parses as a full Uri with the host name.
                            var target = reader.ReadLine().Split(' ')[1];
                            // Headers are read up to the blank line and ignored; a request body is
                            // never read.
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            var text = answer(new Uri(target));
                            var body = Encoding.UTF8.GetBytes(text ?? "");
                            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {(text != null ? "200 OK" : "404 Not Found")}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            listener.Stop();
        }
    }
}
