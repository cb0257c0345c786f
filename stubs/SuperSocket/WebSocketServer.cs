// Stand-in for SuperSocket.WebSocket.WebSocketServer (SuperSocket, not served here).
// The WebSocket work (RFC 6455, TLS for wss) is handed on to WebSocketSharp's server.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;

namespace SuperSocket.WebSocket
{
    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer server;
        private readonly ConcurrentDictionary<string, WebSocketSession> sessions = new ConcurrentDictionary<string, WebSocketSession>();
        private ILog log;

        public event SessionHandler<WebSocketSession, string> NewMessageReceived;
        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        public string Name { get; private set; }

        public ServerConfig Config { get; private set; }

        public bool Setup(RootConfig rootConfig, ServerConfig config, ILogFactory logFactory = null)
        {
            Config = config;
            Name = config.Name;
            log = logFactory?.GetLog(Name);

            try
            {
                var address = string.Equals(config.Ip, "Any", StringComparison.OrdinalIgnoreCase) ? IPAddress.Any : IPAddress.Parse(config.Ip);
                bool secure = config.Certificate != null;
                server = new WebSocketSharp.Server.WebSocketServer(address, config.Port, secure);
                if (secure)
                {
                    server.SslConfiguration.ServerCertificate = new X509Certificate2(config.Certificate.FilePath, config.Certificate.Password);
                    if (!string.IsNullOrEmpty(config.Security))
                    {
                        server.SslConfiguration.EnabledSslProtocols = (SslProtocols)Enum.Parse(typeof(SslProtocols), config.Security, true);
                    }
                }
                if (log != null)
                {
                    server.Log.Output = (data, file) => log.Debug(data.Message);
                }
                server.AddWebSocketService<ServerSession>("/", () => new ServerSession(this));
                return true;
            }
            catch (Exception ex)
            {
                log?.Error($"{Name}: setup failed", ex);
                return false;
            }
        }

        public bool Start()
        {
            try
            {
                server.Start();
                log?.Info($"{Name}: listening on port {Config.Port}");
                return server.IsListening;
            }
            catch (Exception ex)
            {
                log?.Error($"{Name}: start failed", ex);
                return false;
            }
        }

        public void Stop()
        {
            server.Stop();
        }

        public WebSocketSession GetSessionByID(string sessionID)
        {
            WebSocketSession session;
            return sessionID != null && sessions.TryGetValue(sessionID, out session) ? session : null;
        }

        /// <summary>One client connection, as WebSocketSharp hands it over.</summary>
        private class ServerSession : WebSocketSharp.Server.WebSocketBehavior
        {
            private readonly WebSocketServer owner;
            private WebSocketSession session;

            public ServerSession(WebSocketServer owner)
            {
                this.owner = owner;
            }

            protected override void OnOpen()
            {
                session = new WebSocketSession(ID, Context.Origin, Send);
                session.Items["Sec-WebSocket-Key"] = Context.Headers["Sec-WebSocket-Key"];
                owner.sessions[ID] = session;
                owner.NewSessionConnected?.Invoke(session);
            }

            /// <summary>
            /// Binary frames are dropped here; SuperSocket's WebSocketServer hands them to a
            /// NewDataReceived event, which this stub does not have.
            /// </summary>
            protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
            {
                if (e.IsText)
                {
                    owner.NewMessageReceived?.Invoke(session, e.Data);
                }
            }

            /// <summary>
            /// This stub reports only two close reasons: a clean close gives ClientClosing and any
            /// other close gives SocketError. SuperSocket also reports reasons such as
            /// ServerShutdown or TimeOut.
            /// </summary>
            protected override void OnClose(WebSocketSharp.CloseEventArgs e)
            {
                WebSocketSession closed;
                if (session != null && owner.sessions.TryRemove(session.SessionID, out closed))
                {
                    owner.SessionClosed?.Invoke(closed, e.WasClean ? CloseReason.ClientClosing : CloseReason.SocketError);
                }
            }
        }
    }
}
