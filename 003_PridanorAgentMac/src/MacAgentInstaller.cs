/*
 * Downloads an installer package from a URI and installs it, turning download and install outcomes
 * into its own progress, completed and failed events. InstallFromUri validates the URI and records
 * whether this is a self-update, then StartDownload hands the work to the injected DownloadHelper,
 * whose completion handler forwards the file path to Install. Install either asks the update
 * service client, when one was injected as a property, or falls back to PackageHelper on the local
 * machine. The isSelfUpdate field is set per call, so when a download finishes it holds the value
 * from the most recent InstallFromUri call.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using Unity;

namespace Pridanor.Agent.Mac
{
    public class MacAgentInstaller : IAgentInstaller, IProductInstaller
    {
        private bool isSelfUpdate;
        ILogger logger;
        private DownloadHelper downloadHelper;

        public event EventHandler<InstallCompletedEventArgs> InstallCompleted;
        public event EventHandler<InstallFailedEventArgs> InstallFailed;
        public event EventHandler<InstallProgressUpdatedEventArgs> InstallProgressUpdated;

        /// <summary>
        /// Unity fills this property after construction; when it is left null, installs run locally
        /// through PackageHelper.
        /// </summary>
        [Dependency]
        public UpdateServiceClientWrapper UpdateServiceClient { get; set; }

        public MacAgentInstaller(ILogger logger, DownloadHelper downloadhelper)
        {
            this.ThrowOnNull(() => downloadhelper);
            this.ThrowOnNull(() => logger);

            this.logger = logger;
            this.downloadHelper = downloadhelper;
        }

        /// <summary>
        /// Returns once the download has been started; the outcome arrives later through the
        /// events.
        /// </summary>
        public void InstallFromUri(ISessionContext context, Uri uri, string args, bool isSelfUpdate = false)
        {
            this.ThrowOnNull(() => context);
            this.ThrowOnNull(() => uri);

            // A URI with no path, or with only "/" after the host, names no file and is rejected
            // before any download starts.
            if (uri.AbsolutePath.IsNullOrWhiteSpace() || uri.AbsolutePath == "/")
                throw new ArgumentException("path not specified", "uri");

            // Stored rather than passed along because the download callback that later calls
            // Install receives only the helper's event args.
            this.isSelfUpdate = isSelfUpdate;
            StartDownload(context, uri);
        }

        private void StartDownload(ISessionContext context, Uri uri)
        {
            // Handlers are detached before being attached, so reusing one instance for several
            // downloads runs each handler once.
            downloadHelper.FileDownloadProgressUpdated -= DownloadProgress;
            downloadHelper.FileDownloadCompleted -= DownloadCompleted;
            downloadHelper.FileDownloadFailed -= DownloadFailed;
            downloadHelper.FileDownloadProgressUpdated += DownloadProgress;
            downloadHelper.FileDownloadCompleted += DownloadCompleted;
            downloadHelper.FileDownloadFailed += DownloadFailed;

            downloadHelper.StartDownload(context, uri); 
        }

        /// <summary>
        /// On self-update InstallCompleted fires before the install attempt and, if the attempt
        /// succeeds, a second time after it.
        /// </summary>
        private void Install(string pkgFilePath, string downloadDomain, DateTime downloadTime)
        {
            // should propagated this event still if there was an updater
            if (isSelfUpdate && InstallCompleted != null)
                InstallCompleted(this, new InstallCompletedEventArgs(InstallHelper.INSTALL_SUCCEEDED_CODE, "The installer is running.  Please re-authenticate the domain."));

            var isInstalled = AttemptInstallOnPackage(pkgFilePath, downloadDomain, downloadTime, isSelfUpdate);
            if (isInstalled)
            {
                InstallCompleted?.Invoke(this, new InstallCompletedEventArgs(InstallHelper.INSTALL_SUCCEEDED_CODE, "Install Succeeded!"));
            }
            else
            {
                InstallFailed?.Invoke(this, new InstallFailedEventArgs(InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE, "The installer could not be executed."));
            }
        }

        /// <summary>
        /// Through the service client, success means a reply whose Code is 1; any exception from
        /// that call is logged and counted as failure.
        /// </summary>
        private bool AttemptInstallOnPackage(string packagePath, string downloadDomain, DateTime downloadTime, bool selfUpdate)
        {
            bool isInstalled;
            if(UpdateServiceClient != null)
            {
                try
                {
                    InstallEventArgsBase message = UpdateServiceClient.SafeUpdaterServiceCall(packagePath, "", downloadDomain, downloadTime, "do_it", selfUpdate);
                    isInstalled = message.Code == 1;
                 }catch(Exception ex)
                {
                    logger.WriteError("failed to update fetch", ex);
                    isInstalled = false;
                }
            }
            else
            {
                isInstalled = PackageHelper.Install(packagePath, logger);
            }
            return isInstalled;
        }

        private void DownloadProgress(object sender, FileDownloadProgressUpdatedEventArgs args)
        {           

            if (InstallProgressUpdated != null)
                InstallProgressUpdated(this, new InstallProgressUpdatedEventArgs(args.Progress, args.ProgressMax));
        }

        private void DownloadFailed(object sender,  FileDownloadFailedEventArgs args )
        {
            if (InstallFailed != null)
                InstallFailed(this, new InstallFailedEventArgs(InstallHelper.INSTALL_DOWNLOAD_FAILED_CODE, "The installer could not be downloaded. Please check your Internet connection."));
        }

        /// <summary>
        /// The installer path is published under installer_path in the progress event's Response
        /// before installing, so listeners receive it whether or not the install then succeeds.
        /// </summary>
        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs args)
        {
           string pkgFilePath = args.FilePath;

            if (InstallProgressUpdated != null)
            {
                var evt = new InstallProgressUpdatedEventArgs("The installer has finished downloading.");
                evt.Response["installer_path"] = pkgFilePath;
                InstallProgressUpdated(this, evt);
            }

            // The Uri from the download event args is passed on as the download domain.
            Install(pkgFilePath, args.Uri, args.DownloadTime);
        }
    }
}
