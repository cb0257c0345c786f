namespace Pridanor.Agent.Core.Win
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using Pridanor.Agent.Core.Utils;
    using Pridanor.Protobuf.Updater;
    using Grpc.Core;
    using Pridanor.Agent.Core.Models;

    /// <summary>
    /// Service for installing updates on Windows.
    /// </summary>
    public class UpdateServiceWin : UpdateService.UpdateServiceBase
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
        /// <param name="updateRequest">
        /// Request information for the update,
        /// including the path to the update files and URL to download updates from.
        /// </param>
        /// <param name="context">gRPC Context.</param>
        /// <returns>Task resolving to an update response. See <see cref="UpdateResponse"/></returns>
        public override async Task<UpdateResponse> PerformUpdateOnInstaller(UpdateRequest updateRequest, ServerCallContext context)
        {
            this.SendInstallData(updateRequest.Path, updateRequest.DownloadUrl);

            return await this.ExecuteSafeUpdate(updateRequest.Path, updateRequest.DownloadUrl);
        }

        // Helper method that calls data post helper
        private void SendInstallData(string path, string domain)
        {
            try
            {
                Dictionary<string, object> parameters = (Dictionary<string, object>)DataPostHelper.GetWinParameters(path, null);
                DataPostHelper.SendMessage(parameters, domain, this.logger);
            }
            catch (Exception e)
            {
                this.logger.WriteError("Failed to post installation info", e);
            }
        }

        private Task<UpdateResponse> ExecuteSafeUpdate(string path, string downloadUrl)
        {
            string localInstallerPath = FileHelper.BuildLocalFilePath(UpdateServiceWin.UPDATOR_BIN_FILE_NAME);

            // Build the arguments for the local executable
            string arguments;

            try
            {
                arguments = QuoteArgument("/path:" + path) + " " + QuoteArgument("/url:" + downloadUrl);
                this.logger.WriteInfo($"Running process: {localInstallerPath} with: { arguments}");

                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = localInstallerPath,
                    Arguments = arguments,
                };

                // This can throw an exception if file fails to launch or is missing
                Process.Start(processInfo);

                return Task.FromResult(new UpdateResponse(
                    new CompletedEvent(
                        (int)InstallSuccessCode.InstallProcessStarted,
                        "Install Process successfully started.")));
            }
            catch (Exception e)
            {
                this.logger.WriteError(
                    $"Process: {localInstallerPath} could not be started with command: { path }",
                    e);

                return Task.FromResult(new UpdateResponse(
                    new FailedEvent(
                        (int)PreInstallFailureCode.NotAbleToStartInstallProcessOrBadInstallFile,
                        $"Process: {localInstallerPath} could not be started with command: {path}")));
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
