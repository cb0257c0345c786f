/*
 * Sends an install request to the local update service over net.tcp and turns each failure into an
 * InstallFailedEventArgs instead of an exception. The port comes from the ServicePort key of the
 * config file at ConfigFilePath, which UploaderUpdateServiceHost writes when it starts. The logger
 * field must be set before the call.
 */
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using System.ServiceModel;

namespace Pridanor.Agent.Core
{
    public class UpdateServiceClientWrapper
    {
        public ILogger logger;
        public string ConfigFilePath { get; set; }

        public InstallEventArgsBase SafeUpdaterServiceCall(string path, string args, string downloadDomain, DateTime downloadTime, string token, bool selfUpdate)
        {
            string address = null;

            try
            {
                int configuredPort = ConfigurationHelper.GetConfigValue(ConfigFilePath, UploaderUpdateServiceHost.ServicePortKeyName);

                address = $"net.tcp://localhost:{configuredPort}/{UploaderUpdateServiceHost.ServiceName}";
            }
            catch (Exception ex)
            {
                logger.WriteError("failed to obtain service port", ex);
                return new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed.");
            }

            bool success = false;

            // Client creation sits outside the try, so an error from it reaches the caller.
            UploaderUpdateServiceClient uploaderUpdateServiceClient = UploaderUpdateServiceClient.GenerateClient(address);
            logger.WriteInfo("UploaderUpdateServiceClient initialized.");

            try
            {
                uploaderUpdateServiceClient.Open();
                var result = uploaderUpdateServiceClient.PerformUpdateOnInstaller(path, args, downloadDomain, downloadTime, token, selfUpdate);
                uploaderUpdateServiceClient.Close();
                // success stops the finally block from aborting a channel that closed cleanly. If
                // Open, the call or Close throws, the channel is aborted instead.
                success = true;

                // Kill uploader if self update
                if (selfUpdate) 
                {
                    uploaderUpdateServiceClient.Abort();
                    // For a self update, the process exits here with code 0 and the result is
                    // never returned.
                    Environment.Exit(0);
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.WriteError("failed to send install to service", ex);
                return new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed.");
            }
            finally
            {
                if (!success)
                {
                    uploaderUpdateServiceClient.Abort();
                }
            }
        }
    }
}
