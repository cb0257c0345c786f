/*
 * Installs the fetch application by downloading a package and running it. InstallFromUri reports
 * success at once when the app is already present and force is false. Otherwise StartInstall wires
 * up DownloadHelper's events and starts the download. When the download completes, the install
 * runs through the injected update service client if there is one, or as a local package install
 * if not. The outcome is reported through InstallCompleted or InstallFailed.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using Unity;

namespace Pridanor.Agent.Mac.Fetch
{
    public class MacFetchInstaller : IFetchInstaller
    {
        private Core.ILogger logger;
        private IFetchHelper fetchHelper;
        private DownloadHelper downloadHelper;

        /// <summary>
        /// Set by Unity property injection. When it is left null, the package is installed locally
        /// in this process.
        /// </summary>
        [Dependency]
        public UpdateServiceClientWrapper UpdateServiceClient { get; set; }

        /// <summary>
        /// This is a public delegate field, not an event. It relays each log entry written through
        /// the injected logger.
        /// </summary>
        public EventHandler<LogItemAddedEventArgs> LogItemAdded;
        public event EventHandler<InstallCompletedEventArgs> InstallCompleted;
        public event EventHandler<InstallFailedEventArgs> InstallFailed;
        public event EventHandler<InstallProgressUpdatedEventArgs> InstallProgressUpdated;

        public MacFetchInstaller(IFetchHelper fetchHelper, Core.ILogger logger, DownloadHelper downloadhelper)
        {
            logger.ThrowOnNull(() => logger);
            fetchHelper.ThrowOnNull(() => fetchHelper);
            downloadhelper.ThrowOnNull(() => downloadhelper);
            this.logger = logger;
            this.fetchHelper = fetchHelper;
            downloadHelper = downloadhelper;
            // The lambda reads LogItemAdded when it runs, so handlers assigned after construction
            // also receive log entries.
            this.logger.LogItemAdded += (s, e) =>
            {
                if (LogItemAdded != null) LogItemAdded(s, e);
            };
        }

        public void InstallFromUri(ISessionContext context, Uri uri, string args, bool force = false)
        {
            context.ThrowOnNull(() => context);
            uri.ThrowOnNull(() => uri);
            // A URI whose path is empty or just "/" names no file to download, such as a bare host
            // address.
            if (uri.AbsolutePath.IsNullOrWhiteSpace() || uri.AbsolutePath == "/") throw new ArgumentException("path not specified", "uri");

            // Passing force skips the installed check and always downloads, which allows
            // reinstalling over an existing copy.
            if (!force && fetchHelper.IsFetchInstalled)
            {
                logger.WriteInfo(string.Format("Fetch is already installed at {0}", fetchHelper.InstallLocation));
                if (InstallCompleted != null)
                    InstallCompleted(this, new InstallCompletedEventArgs(InstallHelper.INSTALL_SUCCEEDED_CODE, "Install Succeeded!"));
                return;
            }
            StartInstall(context, uri);
        }
        /// <summary>
        /// Each handler is removed before it is added, so repeated installs on the same
        /// DownloadHelper keep exactly one subscription per handler. Without the removal, one
        /// finished download would run the install once per earlier call.
        /// </summary>
        private void StartInstall(ISessionContext context, Uri installUri)
        {
            downloadHelper.FileDownloadProgressUpdated -= DownloadProgress;
            downloadHelper.FileDownloadFailed -= DownloadFailed;
            downloadHelper.FileDownloadCompleted -= DownloadCompleted;
            downloadHelper.FileDownloadProgressUpdated += DownloadProgress;
            downloadHelper.FileDownloadFailed += DownloadFailed;
            downloadHelper.FileDownloadCompleted += DownloadCompleted;

            logger.WriteInfo($"Downloading: {installUri}");
            downloadHelper.StartDownload(context, installUri);
        }

        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs args)
        {
            logger.WriteInfo($"Installing: {args.FilePath}");
            // args.Uri is passed on as the download domain argument.
            var attemptSucceeded = AttemptInstallOnPackage(args.FilePath, args.Uri, args.DownloadTime);
            if (attemptSucceeded == false)  {
                InstallFailed?.Invoke(this, new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed."));
                return;
            }
                
            InstallCompleted?.Invoke(this, new InstallCompletedEventArgs(InstallHelper.INSTALL_SUCCEEDED_CODE, "Install Succeeded!"));
        }

        /// <summary>
        /// Returns true only when the update service returns code 1, or, with no service, when
        /// PackageHelper.Install returns true. Exceptions from the service call are logged and
        /// count as failure.
        /// </summary>
        private bool AttemptInstallOnPackage(string packagePath, string downloadDomain, DateTime downloadTime) {
            //Attempt to install via the update service client if possible
            bool success;
            if (UpdateServiceClient != null) {
                try {
                    var result = UpdateServiceClient.SafeUpdaterServiceCall(packagePath, "", downloadDomain, downloadTime, "do_it", false);
                    // Only a result code of exactly 1 counts as success here.
                    success = result.Code == 1;
                } catch (Exception e) {
                    logger.WriteError("failed to update fetch", e);
                    success = false;
                }
            } else {
                //Fallback to local install if there is no update service client
                success = PackageHelper.Install(packagePath, logger);
            }
            return success;
        }
        /// <summary>
        /// A failed download is reported with the download-failed code, which is kept apart from
        /// the could-not-execute code used when installing fails.
        /// </summary>
        private void DownloadFailed(object sender, FileDownloadFailedEventArgs args)
        {
            if (InstallFailed != null) InstallFailed(this, new InstallFailedEventArgs(InstallHelper.INSTALL_DOWNLOAD_FAILED_CODE, "The installer could not be downloaded. Please check your Internet connection."));
        }

        /// <summary>
        /// Progress is relayed unchanged as a current value and a maximum value.
        /// </summary>
        private void DownloadProgress(object sender, FileDownloadProgressUpdatedEventArgs args)
        {
            if (InstallProgressUpdated != null) InstallProgressUpdated(this, new InstallProgressUpdatedEventArgs(args.Progress, args.ProgressMax));
        }
    }
}
