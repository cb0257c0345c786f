namespace Pridanor.Agent.Core.Win
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using System.ServiceModel;
    using Pridanor.Agent.Core.Utils;
    using Pridanor.Agent.Core.Models;

    /// <summary>
    /// Service for installing updates on Windows.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
     ConcurrencyMode = ConcurrencyMode.Multiple,
     IncludeExceptionDetailInFaults = true)]
    public class UpdateServiceWin : IUploaderUpdateService
    {
        /// <summary>
        /// The name of the updater executable in the install folder.
        /// </summary>
        public const string UPDATOR_BIN_FILE_NAME = "Updater.exe";

        private ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateServiceWin"/> class.
        /// </summary>
        /// <param name="logger">An instance of an ILogger. See <see cref="ILogger"/>.</param>
        public UpdateServiceWin(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Performs the update on an external installer application.
        /// </summary>
        /// <param name="path">The path to the downloaded installer.</param>
        /// <param name="args">Installer arguments.</param>
        /// <param name="downloadDomain">URL the installer was downloaded from.</param>
        /// <param name="downloadTime">When the installer was downloaded.</param>
        /// <param name="token">Not used on Windows.</param>
        /// <param name="selfUpdate">Whether the installer updates the agent and this service.</param>
        /// <returns>The install result. See <see cref="InstallEventArgsBase"/></returns>
        public InstallEventArgsBase PerformUpdateOnInstaller(string path, string args, string downloadDomain, DateTime downloadTime, string token, bool selfUpdate)
        {
            this.SendInstallData(path, downloadDomain);

            // A self update replaces this service too, so the updater runs it from its own copy.
            if (selfUpdate)
            {
                return this.ExecuteSafeUpdate(path, downloadDomain);
            }

            return InstallerRunner.GetInstallerRunner(path, args, downloadDomain, downloadTime).RunInstallAsync().Result;
        }

        // Helper method that calls data post helper
        private void SendInstallData(string path, string domain)
        {
            try
            {
                Dictionary<string, object> parameters = DataPostHelper.GetWinParameters(path, null);
                DataPostHelper.SendMessage(parameters, domain, this.logger);
            }
            catch (Exception e)
            {
                this.logger.WriteError("Failed to post installation info", e);
            }
        }

        private InstallEventArgsBase ExecuteSafeUpdate(string path, string downloadUrl)
        {
            string localInstallerPath = FileHelper.BuildLocalFilePath(UpdateServiceWin.UPDATOR_BIN_FILE_NAME);

            // Build the arguments for the local executable
            string arguments;

            try
            {
                arguments = "/file " + QuoteArgument(path) + " /url " + QuoteArgument(downloadUrl);
                this.logger.WriteInfo($"Running process: {localInstallerPath} with: { arguments}");

                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = localInstallerPath,
                    Arguments = arguments,
                };

                // This can throw an exception if file fails to launch or is missing
                Process.Start(processInfo);

                return new InstallCompletedEventArgs(
                        (int)InstallErrorCode.Success,
                        "Install Process successfully started.");
            }
            catch (Exception e)
            {
                this.logger.WriteError(
                    $"Process: {localInstallerPath} could not be started with command: { path }",
                    e);

                return new InstallFailedEventArgs(
                        (int)InstallErrorCode.CouldNotExecuteInstaller,
                        $"Process: {localInstallerPath} could not be started with command: {path}");
            }
        }

        // Quotes a single command-line argument following the Windows argument parsing rules
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;

            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    sb.Append('\\', (backslashes * 2) + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }

                sb.Append(c);
                backslashes = 0;
            }

            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Logs completion event.
        /// </summary>
        /// <param name="sender">Necessary for event handlers.</param>
        /// <param name="e"><see cref="InstallCompletedEventArgs"/></param>
        public void InstallCompeted(object sender, InstallCompletedEventArgs e)
        {
            this.logger.WriteInfo($"{e.Message} {e.Code}");
        }

        /// <summary>
        /// Logs failed event.
        /// </summary>
        /// <param name="sender">Necessary for event handlers.</param>
        /// <param name="e"><see cref="InstallFailedEventArgs"/></param>
        public void InstallFailed(object sender, InstallFailedEventArgs e)
        {
            this.logger.WriteError($"{e.Message} {e.Code}");
        }
    }
}
