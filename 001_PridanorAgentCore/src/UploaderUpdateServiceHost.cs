/*
 * Hosts the update service on a local net.tcp endpoint and publishes the chosen port in a settings
 * file. Start reads DefaultPort from that file, copying a template from the bundled Resources
 * folder if the file is missing. It keeps that port if it can be bound on loopback, otherwise
 * takes one the OS assigns, then opens the host and records the port under ServicePort. Stop
 * removes that key and closes the host, and failures in Start are logged rather than thrown.
 */
using Pridanor.Agent.Core.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Pridanor.Agent.Core
{
    public class UploaderUpdateServiceHost
    {
        public static readonly string ServiceName = "dexcomupdateservice";
        public static readonly string SettingsFileName = "PortSettings.config";
        public static readonly string DefaultPortKeyName = "DefaultPort";
        public static readonly string ServicePortKeyName = "ServicePort";

        private ILogger logger;
        private IUploaderUpdateService service;
        private ServiceHost host;
        private string SettingsFile = $"/Library/Preferences/Pridanor/{SettingsFileName}";


        /// <summary>
        /// A null settingsFile keeps the default path.
        /// </summary>
        public UploaderUpdateServiceHost(IUploaderUpdateService service, ILogger logger, string settingsFile = null)
        {
            this.service = service;
            this.logger = logger;
            SettingsFile = settingsFile ?? SettingsFile;
        }

        public int Port { get; private set; }

        public void Start()
        {
            // Sets the working directory to the application's base directory so relative paths
            // resolve from there.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // handle the case where we are already started and get the start notification
            if (host.IsNotNull() && host.State == CommunicationState.Opened)
                return;

            try
            {
                int port = GetConfiguredPort();
                Port = GetAvailablePort(port);
                logger.WriteInfo($"Using service port {Port}");

                var hostBaseAddress = new Uri($"net.tcp://localhost:{Port}/");
                host = BuildHost(hostBaseAddress);
                host.Open();
                // The port is published only after Open succeeds.
                WriteServicePort(Port);

                logger.WriteInfo($"UploaderUpdateService started: {hostBaseAddress}{ServiceName}");
            }
            catch (Exception ex)
            {
                logger.WriteError($"failed to start UploaderUpdateService WCF on net.tcp://localhost:{Port}/{ServiceName}", ex);
            }
        }

        protected virtual ServiceHost BuildHost(Uri baseAddress)
        {
            // This overload hosts the given service instance, which WCF accepts only for a
            // single-instance service.
            var scServiceHost = new ServiceHost(service, baseAddress);

            // security transport level mode is transport
            var binding = new NetTcpBinding(SecurityMode.Transport)
            {
                HostNameComparisonMode = HostNameComparisonMode.Exact,
                OpenTimeout = new TimeSpan(0, 10, 0),
                CloseTimeout = new TimeSpan(0, 10, 0),
                SendTimeout = new TimeSpan(0, 10, 0),
                ReceiveTimeout = new TimeSpan(0, 10, 0)
            };
            scServiceHost.AddServiceEndpoint(typeof(IUploaderUpdateService), binding, ServiceName);

            return scServiceHost;
        }

        private int GetConfiguredPort(bool retry = true)
        {
            try
            {
                return ConfigurationHelper.GetConfigValue(SettingsFile, DefaultPortKeyName);
            }
            catch (Exception ex)
            {
                // Only a missing file triggers the one-time template copy and retry. A read
                // failure on an existing file, or on the retry, is rethrown.
                if (!retry || File.Exists(SettingsFile))
                    throw ex;

                CreatePortSettingsConfigFile();

                return GetConfiguredPort(retry: false);
            }
        }

        private void CreatePortSettingsConfigFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            // Copies PortSettings.config from ../Resources beside the entry assembly; File.Copy
            // throws if the target already exists.
            File.Copy(
                Path.Combine(Path.GetDirectoryName(
                    System.Reflection.Assembly.GetEntryAssembly().Location), 
                    "../Resources",
                    SettingsFileName),
                SettingsFile);
        }
        
        private void WriteServicePort(int port)
        {
            ConfigurationHelper.DeleteConfigKey(SettingsFile, ServicePortKeyName);
            ConfigurationHelper.AddConfigKey(SettingsFile, ServicePortKeyName, $"{port}");
        }

        private int GetAvailablePort(int port)
        {
            // Probing binds and releases the port on loopback, and a SocketException means it is
            // taken. Listening on port 0 then lets the OS pick a free port, read back from
            // LocalEndpoint. For example, a busy configured 8080 yields some other free port and a
            // log line.
            var tcpListen = new TcpListener(IPAddress.Loopback, port);
            try
            {
                tcpListen.Start();
                tcpListen.Stop();
                return port;
            }
            catch (SocketException)
            {
            }

            tcpListen = new TcpListener(IPAddress.Loopback, 0);
            tcpListen.Start();
            int returnPort = ((IPEndPoint)tcpListen.LocalEndpoint).Port;
            tcpListen.Stop();
            logger.WriteInfo($"{port} is not available.  Using port {returnPort}");
            return returnPort;
        }

        public void Stop()
        {
            // The key is removed before the host closes, so clients stop finding the port first.
            ConfigurationHelper.DeleteConfigKey(SettingsFile, ServicePortKeyName);
            if(host.IsNotNull())
            {
                host.Close();
                host = null;
            }
        }
    }
}
