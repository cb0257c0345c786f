using System;
using System.ServiceProcess;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Starts an installed Windows service by its name.
    /// </summary>
    public class ServiceHelper
    {
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        private readonly string serviceName;
        private readonly ILogger logger;

        public ServiceHelper(string serviceName, ILogger logger)
        {
            serviceName.ThrowOnNullOrWhiteSpace(() => serviceName);
            logger.ThrowOnNull(() => logger);
            this.serviceName = serviceName;
            this.logger = logger;
        }

        /// <summary>
        /// Starts the service unless it runs already, and waits until it runs.
        /// </summary>
        /// <returns>True when the service runs.</returns>
        public bool StartService()
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running, StartTimeout);
                    }
                }
                logger.WriteInfo($"Service {serviceName} is running");
                return true;
            }
            catch (Exception ex)
            {
                logger.WriteError($"Service {serviceName} could not be started", ex);
                return false;
            }
        }
    }
}
