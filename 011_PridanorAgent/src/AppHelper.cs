/*
 * Wraps a SuperSocket WebSocket server and a Flash policy listener with setup, start, stop and
 * logging helpers, all writing through the one logger passed to the constructor. ConfigureWSServer
 * builds the server and returns null if setup fails or throws. StartServer then retries Start with
 * growing pauses, and StopServer stops the server. A caller must check ConfigureWSServer's result
 * for null before passing it on. The session logging methods read the handshake key that the
 * session keeps in its Items dictionary.
 */
using Pridanor.Agent.Core;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;
using System;
using System.Threading;

namespace Pridanor.Agent
{
    class AppHelper
    {
        ILogger logger;

        internal AppHelper(ILogger logger)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;
        }

        internal WebSocketServer ConfigureWSServer(string host, int port, string certPath = null, string certPassword = null, SuperSocket.SocketBase.Logging.ILogFactory logFactory = null)
        {
            // TLS is chosen only by whether a certificate path is given. The password may stay
            // null.
            bool secure = certPath != null;
            string serverName = $@"{(secure ? "wss" : "ws")}://{host}:{port}";

            var webSocketServer = new WebSocketServer();
            try
            {
                var serverConfig = new ServerConfig
                {
                    Name = serverName,
                    Ip = "Any",
                    Port = port,
                    Mode = SocketMode.Tcp
                };

                if(secure)
                {
                    var serverCertConfig = new CertificateConfig { FilePath = certPath, Password = certPassword };
                    // With a certificate, the server is limited to TLS 1.2.
                    serverConfig.Security = "Tls12";
                    serverConfig.Certificate = serverCertConfig;
                }

                if (!webSocketServer.Setup(new RootConfig(),
                                           serverConfig,
                                           logFactory: logFactory))
                {
                    logger.WriteError($"Configuration: {serverName} setup was incomplete!", null);
                    return null;
                }

                logger.WriteInfo($"Configuration: {serverName} succeeded, Port: {serverConfig.Port}, Security: {serverConfig.Security}");
            }
            catch (Exception ex)
            {
                logger.WriteError($"Configuration: {serverName} setup failed!", ex);
                return null;
            }

            return webSocketServer;
        }

        /// <summary>
        /// The port argument is the WebSocket port that the policy advertises. The listener itself
        /// always binds the fixed policy port, which is why the log message shows that constant.
        /// </summary>
        internal FlashPolicyServer StartFlashPolicyServer(int port)
        {
            var flashPolicyServer = new FlashPolicyServer(port, logger);
            if (flashPolicyServer != null && flashPolicyServer.Start())
            {
                logger.WriteInfo($"Flash Policy Server: running on port {FlashPolicyServer.FLASH_POLICY_PORT}");
                return flashPolicyServer;
            }
            logger.WriteError("Flash Policy Server: start failed!", null);
            return null;
        }

        internal bool StopFlashPolicyServer(FlashPolicyServer flashPolicyServer)
        {
            flashPolicyServer.ThrowOnNull(() => flashPolicyServer);

            if (flashPolicyServer.Stop())
            {
                logger.WriteInfo("Flash Policy Server: stopped!");
                return true;
            }
            logger.WriteError("Flash Policy Server: stop failed!", null);
            return false;
        }

        /// <summary>
        /// Each failed Start sleeps for the current step in seconds, then grows the step by the
        /// attempt count. The pauses are 1, 2, 4, 7, 11, 16, 22 and 29 seconds, and delay reaches
        /// 128 after the eighth failure. So Start is tried 8 times over about 92 seconds of
        /// sleeping before false is returned.
        /// </summary>
        internal bool StartServer(WebSocketServer wsServer)
        {
            wsServer.ThrowOnNull(() => wsServer);

            var delay = 0;
            var step = 1;
            var attempt = 1;

            while (delay < 120)
            {
                if (wsServer.Start())
                {
                    LogServerStarted(wsServer);
                    return true;
                }
                Thread.Sleep(step * 1000);
                step += attempt;
                delay += step;
                attempt++;
                logger.WriteInfo($"Tried starting the server {attempt} time(s).");
            }
            LogServerFailedToStart(wsServer);
            return false;
        }

        /// <summary>
        /// Any exception from Stop is caught, logged and reported as false, so callers only ever
        /// see the bool.
        /// </summary>
        internal bool StopServer(WebSocketServer wsServer)
        {
            wsServer.ThrowOnNull(() => wsServer);

            try
            {
                wsServer.Stop();
                LogServerStopped(wsServer);
                return true;
            }
            catch (Exception ex)
            {
                LogServerFailedToStop(wsServer, ex);
                return false;
            }
        }

        internal void LogConnection(WebSocketSession session)
        {
            string webSocketKey = GetWebSocketKeyFromSession(session);
            string message = $"New Session: SessionID={session.SessionID} Sec-WebSocket-Key={webSocketKey}";
            logger.WriteInfo(message);
        }

        internal void LogDisconnection(WebSocketSession session)
        {
            string webSocketKey = GetWebSocketKeyFromSession(session);
            string message = $"Session Closed: SessionID={session.SessionID} Sec-WebSocket-Key={webSocketKey}";
            logger.WriteInfo(message);
        }

        /// <summary>
        /// Returns null when the handshake key is absent, and the log lines then show nothing after
        /// "Sec-WebSocket-Key=".
        /// </summary>
        internal string GetWebSocketKeyFromSession(WebSocketSession session)
        {
            if(!session.Items.ContainsKey("Sec-WebSocket-Key"))
            {
                return null;
            }
            return (string)session.Items["Sec-WebSocket-Key"];
        }

        internal static string SanitizeOrigin(string origin)
        {
            return origin;
        }


        #region private members

        private void LogServerStarted(WebSocketServer server)
        {
            string message = string.Format("Starting: {0}", server.Name, server.Config.Port);
            logger.WriteInfo(message);
        }

        private void LogServerFailedToStart(WebSocketServer server, Exception ex = null)
        {
            string message = string.Format("failed to start {0} on port {1}. The (protocol/address/port) may not be used by another process.", server.Name, server.Config.Port);
            logger.WriteError(message, ex);
        }

        private void LogServerStopped(WebSocketServer server)
        {
            string message = string.Format("Stopping: {0}", server.Name, server.Config.Port);
            logger.WriteInfo(message);
        }

        private void LogServerFailedToStop(WebSocketServer server, Exception ex = null)
        {
            string message = string.Format("failed to stop {0} on port {1}.", server.Name, server.Config.Port);
            logger.WriteError(message, ex);
        }

        #endregion        
    }
}
