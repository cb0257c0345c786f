/*
 * WCF service that installs a package on request and reports the install to a remote endpoint.
 * PerformUpdateOnInstaller posts a "starting install" record, runs the package install on a task
 * and waits for its result, then posts a "completed install" record with the result code. After a
 * successful self update it terminates the application. Exceptions from the install are logged and
 * turned into an InstallFailedEventArgs result instead of being thrown to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Pridanor.Agent.Core;
using System.ServiceModel;
using Pridanor.Agent.Core.Models;
using AppKit;
using Pridanor.Common;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Mac
{
    /// <summary>
    /// A single shared instance with multiple concurrency means calls can run in parallel on this
    /// object. Exception details are included in faults sent back to clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
     ConcurrencyMode = ConcurrencyMode.Multiple,
     IncludeExceptionDetailInFaults = true)]
    public class UpdateServiceMac : IUploaderUpdateService
    {
        public ILogger Logger { get; set; }
        public UpdateServiceMac(ILogger logger) {
            Logger = logger;
        }
        public InstallEventArgsBase PerformUpdateOnInstaller(string path, string args, string downloadDomain, DateTime downloadTime, string token, bool selfUpdate) {
            try {
                SendInstallData(path, downloadDomain, "starting install", null);
                Logger.WriteInfo("attempting to run " + path);
                var task = PerformUpdateOnInstallerAsync(path, token, downloadTime);
                // Reading task.Result blocks the calling service thread until the install
                // finishes.
                SendInstallData(path, downloadDomain, "completed install", task.Result.Code.ToString());
                if (selfUpdate && task.Result.Code == 1) {
                    Logger.WriteWarning("Mac update service performed a successful self update and is terminating");
                    // Termination happens before the result is returned, and only when selfUpdate
                    // is set and the code is 1.
                    NSApplication.SharedApplication.Terminate(null);
                }
                return task.Result;
            } catch (Exception e) {
                Logger.WriteError("update failed with exception", e);
                return new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed.");
            }
        }

        /// <summary>
        /// Runs PackageHelper.Install on a thread-pool task. Both the inner and the outer catch map
        /// exceptions to the same failure result, so failures come back as a value.
        /// </summary>
        public async Task<InstallEventArgsBase> PerformUpdateOnInstallerAsync(string path, string token, DateTime downloadTime) {
            try {
                var task = await Task.Factory.StartNew<InstallEventArgsBase>(() =>
                {
                    try {
                    if (PackageHelper.Install(path, Logger)) {
                        return new InstallCompletedEventArgs(InstallHelper.INSTALL_SUCCEEDED_CODE, "Install Succeeded!");
                    } else {
                        return new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed.");
                    }
                    } catch (Exception e) {
                        Logger.WriteError("update failed with exception", e);
                        return new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed.");
                    }
                });
                return task;
            } catch (Exception e) {
                Logger.WriteError("update failed with exception", e);
                return new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed.");
            }
        }

        /// <summary>
        /// Logs the message and code joined by a literal " + ".
        /// </summary>
        public void InstallCompeted(object sender, InstallCompletedEventArgs e) {
            Logger.WriteInfo(string.Format("completed install: {0} + {1}", e.Message, e.Code));
        }

        public void InstallFailed(object sender, InstallFailedEventArgs e) {
            Logger.WriteError(string.Format("failed install: {0} + {1}", e.Message, e.Code), null);
        }

        /// <summary>
        /// Reporting is best effort: any error while building or sending the data is logged and
        /// does not affect the install. exitCode is added only when given, so the "starting
        /// install" record carries none.
        /// </summary>
        private void SendInstallData(string path, string downloadDomain, string status, string exitCode)
        {
            try
            {
                var parameters = DataPostHelper.GetMacParameters(path, status);
                if (exitCode != null) parameters.Add("exitCode", exitCode);
                DataPostHelper.SendMessage(parameters, downloadDomain, Logger);
            }
            catch (Exception e)
            {
                Logger.WriteError("Unable to send install information.", e);
            }
        }
    }
}
