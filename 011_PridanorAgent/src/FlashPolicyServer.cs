/*
 * Listens on TCP port 843 and answers each client with a cross-domain policy XML that names the
 * WebSocket port given at construction. Only one accept is pending at a time. After each client is
 * served, the callback stops the listener and starts a new one before the next accept. Start and
 * Stop report failure as a bool instead of throwing.
 */
using Pridanor.Agent.Core;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Pridanor.Agent
{
    public class FlashPolicyServer
    {
        public const int FLASH_POLICY_PORT = 843;
        /// <summary>
        /// The port goes into {0}. The reply ends with a null character, as Flash policy responses
        /// are null-terminated.
        /// </summary>
        public const string crossDomainFormat = "<cross-domain-policy>\n\t<site-control permitted-cross-domain-policies=\"all\" />\n\t<allow-access-from domain=\"*\" to-ports=\"{0}\" />\n</cross-domain-policy>\0";

        ILogger logger;
        TcpListener tcpListener;
        int webSocketsPort;

        public FlashPolicyServer(int webSocketsPort, ILogger logger)
        {
            logger.ThrowOnNull(() => logger);
            // Zero or negative ports are rejected, because the policy must name a real port.
            if (webSocketsPort <= 0)
            {
                throw new ArgumentOutOfRangeException("webSocketsPort");
            }
            this.logger = logger;
            this.webSocketsPort = webSocketsPort;
        }

        public bool Start()
        {
            try
            {
                // Each Start makes a new listener and replaces the field, which Restart relies on.
                tcpListener = new TcpListener(IPAddress.Any, FLASH_POLICY_PORT);
                tcpListener.Start();
                tcpListener.BeginAcceptSocket(ReturnFlashPolicy, tcpListener);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                tcpListener.Stop();
                return true;
            }
            catch (Exception ex)
            {
                logger.WriteError("In FlashPolicyServer exception ocurred while stopping tcp listener", ex);
                return false;
            }
        }

        private void ReturnFlashPolicy(IAsyncResult result)
        {
            TcpListener listener = (TcpListener)result.AsyncState;
            // Once Stop has closed the listener, its socket is no longer bound. The callback then
            // returns without replying or restarting, which ends the accept cycle.
            if (listener.Server == null || !listener.Server.IsBound)
            {
                return;
            }

            try
            {
                Socket client = listener.EndAcceptSocket(result);

                NetworkStream networkStream = new NetworkStream(client);
                StreamReader streamReader = new StreamReader(networkStream);
                StreamWriter streamWriter = new StreamWriter(networkStream);
                string response = string.Format(crossDomainFormat, webSocketsPort);

                LogResponse(client, response);
                // Reads one character of the client's request before replying, and does not check
                // what the request says.
                streamReader.Read();

                streamWriter.Write(response);
                streamWriter.Flush();
                networkStream.Flush();

                streamWriter.Close();
                streamReader.Close();
                networkStream.Close();

                client.Close();
            }
            catch (Exception ex)
            {
                logger.WriteError("In FlashPolicyServer ReturnFlashPolicy", ex);
            }

            // restart the server in order to make it ready for the next connection
            Restart();
        }

        /// <summary>
        /// The bool from Start is not checked, so a failed rebind leaves no listener running.
        /// </summary>
        private void Restart()
        {
            Stop();
            Start();
        }

        private void LogResponse(Socket client, string response)
        {
            string message = $"sending cross domain policy over {client.AddressFamily} with protocol {client.ProtocolType} as:{Environment.NewLine}'{response}'";            
            logger.WriteInfo(message);
        }
    }
}
