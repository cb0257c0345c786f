/*
 * WCF client for IUploaderUpdateService that forwards PerformUpdateOnInstaller to the service
 * channel.
 */
using Pridanor.Agent.Core.Models;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Pridanor.Agent.Core
{
    public class UploaderUpdateServiceClient : ClientBase<IUploaderUpdateService>, IUploaderUpdateService
    {
        public static UploaderUpdateServiceClient GenerateClient(string serviceAddress)
        {
            // Transport security matches the host's binding. Open, close and send wait up to two
            // minutes, and receive waits up to six.
            var binding = new NetTcpBinding(SecurityMode.Transport)
            {
                CloseTimeout = new TimeSpan(0, 2, 0),
                OpenTimeout = new TimeSpan(0, 2, 0),
                ReceiveTimeout = new TimeSpan(0, 6, 0),
                SendTimeout = new TimeSpan(0, 2, 0)
            };

            var address = new EndpointAddress(serviceAddress);

            return new UploaderUpdateServiceClient(binding, address);
        }

        /// <summary>
        /// The parameterless constructor takes its endpoint from the application's WCF
        /// configuration.
        /// </summary>
        public UploaderUpdateServiceClient() { }

        public UploaderUpdateServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public InstallEventArgsBase PerformUpdateOnInstaller(string path, string args, string downloadDomain, DateTime downloadTime, string token, bool selfUpdate)
        {
            // Blocks until the service replies or SendTimeout runs out.
            return Channel.PerformUpdateOnInstaller(path, args, downloadDomain, downloadTime, token, selfUpdate);
        }
    }
}
