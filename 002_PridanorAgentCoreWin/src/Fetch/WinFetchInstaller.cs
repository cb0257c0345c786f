/*
 * Installs Fetch from a download URL and reports the outcome through events. Unless forced,
 * InstallFromUri reports success at once when Fetch is already installed. Otherwise the download
 * helper fetches the installer, and DownloadCompleted hands the file to the injected update
 * service client or, when none was injected, to a local MsiHelper. Download failures, installer
 * results and progress are turned into this class's InstallFailed, InstallCompleted and
 * InstallProgressUpdated events, and logger entries are relayed through LogItemAdded.
 */
using System;
using Unity;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Win.Fetch
{
    public class WinFetchInstaller : IFetchInstaller
    {
        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign or invoke it
        /// directly; the constructor relays every logger entry to it.
        /// </summary>
        public EventHandler<LogItemAddedEventArgs> LogItemAdded;
        public event EventHandler<InstallCompletedEventArgs> InstallCompleted;
        public event EventHandler<InstallFailedEventArgs> InstallFailed;
        public event EventHandler<InstallProgressUpdatedEventArgs> InstallProgressUpdated;

        private string msiFilePath;
        private DateTime downloadTime;
        private string downloadDomain;

        private ILogger logger;
        private IFetchHelper fetchHelper;
        private DownloadHelper downloadHelper;

        private string TempInstallLocation = System.IO.Path.GetTempPath();
        
        /// <summary>
        /// Set by Unity property injection; when it stays null, DownloadCompleted installs through
        /// MsiHelper instead.
        /// </summary>
        [Dependency]
        public UpdateServiceClientWrapper UpdateServiceClient { get; set; }

        public WinFetchInstaller(IFetchHelper fetchHelper, ILogger logger, DownloadHelper downloadhelper)
        {
            ObjectExtensions.ThrowOnNull(fetchHelper, () => fetchHelper);
            ObjectExtensions.ThrowOnNull(logger, () => logger);
            ObjectExtensions.ThrowOnNull(downloadhelper, () => downloadhelper);

            this.fetchHelper = fetchHelper;
            this.logger = logger;
            this.downloadHelper = downloadhelper;

            this.logger.LogItemAdded += (s, e) =>
            {
                if (LogItemAdded != null)
                    LogItemAdded.Invoke(s, e);
            };
        }
        
        public void InstallFromUri(ISessionContext context, Uri uri, string ignoredArgs ="", bool force = false)
        {
            ObjectExtensions.ThrowOnNull(context, () => context);
            ObjectExtensions.ThrowOnNull(uri, () => uri);

            // A URI whose path is empty or only "/" is rejected.
            if (uri.AbsolutePath.IsNullOrWhiteSpace() || uri.AbsolutePath == "/")
                throw new ArgumentException("path not specified", "uri");

            if (!force)
            {
                // Unless forced, an existing install ends the call with a Success completion and
                // no download.
                if (fetchHelper.IsFetchInstalled)
                {
                    logger.WriteInfo($"Fetch is already installed at {fetchHelper.InstallLocation}");
                    var eventArgs = new InstallCompletedEventArgs((int)InstallErrorCode.Success, "Install Succeeded!");
                    MsiInstallCompleted(this, eventArgs);
                    return;
                }
            }

            StartInstall(context, uri);
        }

        private void StartInstall(ISessionContext context, Uri installUri)
        {
            // Removing the handlers before adding them stops repeated installs on the shared
            // download helper from attaching each handler twice.
            this.downloadHelper.FileDownloadProgressUpdated -= DownloadProgress;
            this.downloadHelper.FileDownloadFailed -= DownloadFailed;
            this.downloadHelper.FileDownloadCompleted -= DownloadCompleted;
            this.downloadHelper.FileDownloadProgressUpdated += DownloadProgress;
            this.downloadHelper.FileDownloadFailed += DownloadFailed;
            this.downloadHelper.FileDownloadCompleted += DownloadCompleted;
            
            logger.WriteInfo($"Downloading: {this.downloadHelper.DownloadUri}");
            this.downloadHelper.StartDownload(context, installUri);
        }

        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs args)
        {
            // The path, time and source are kept in fields and passed to whichever installer runs
            // below.
            msiFilePath = args.FilePath;
            downloadTime = args.DownloadTime;
            downloadDomain = args.Uri;

            logger.WriteInfo($"Installing: {msiFilePath}");
            if (this.UpdateServiceClient != null)
            {
                try
                {
                    var result = this.UpdateServiceClient.SafeUpdaterServiceCall(msiFilePath, "", downloadDomain,
                        downloadTime, "do_it", false);

                    // Only a Success code counts as completion; any other code is reported as a
                    // failure with the service's own code and message.
                    if (result.Code == (int) InstallErrorCode.Success)
                    {
                        MsiInstallCompleted(this, new InstallCompletedEventArgs(result.Code, result.Message));
                    }
                    else
                    {
                        MsiInstallFailed(this, new InstallFailedEventArgs(result.Code, result.Message));
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the service call becomes a CouldNotExecuteInstaller
                    // failure instead of propagating into the download helper.
                    logger.WriteError("failed to update fetch", ex);
                    MsiInstallFailed(this,
                        new InstallFailedEventArgs((int) InstallErrorCode.CouldNotExecuteInstaller, "The installer could not be executed."));
                }
            }
            else
            {
                var msiHelper = new MsiHelper(msiFilePath, downloadDomain, downloadTime, "");
                msiHelper.InstallFailed += MsiInstallFailed;
                // Adds the InstallCompleted subscribers present at this moment, so handlers added
                // later are not reached by this install. Failures go through MsiInstallFailed and
                // reach the current subscribers.
                msiHelper.InstallCompleted += InstallCompleted;
                msiHelper.StartInstall();
            }
        }

        private void DownloadFailed(object sender, FileDownloadFailedEventArgs args)
        {
            // The download's error details go unused; every download failure maps to
            // CouldNotDownloadInstaller with a fixed message.
            var eventArgs = new InstallFailedEventArgs((int)InstallErrorCode.CouldNotDownloadInstaller, "The installer could not be downloaded. Please check your Internet connection.");
            MsiInstallFailed(this, eventArgs);
        }

        private void DownloadProgress(object sender, FileDownloadProgressUpdatedEventArgs args)
        {
            // Progress and its maximum are passed on unchanged, with this installer as sender.
            if (InstallProgressUpdated != null)
                InstallProgressUpdated.Invoke(this, new InstallProgressUpdatedEventArgs(args.Progress, args.ProgressMax));
        }

        private void MsiInstallFailed(object sender, InstallFailedEventArgs args)
        {
            if (InstallFailed != null)
                InstallFailed.Invoke(this, args);
        }

        private void MsiInstallCompleted(object sender, InstallCompletedEventArgs args)
        {
            if (InstallCompleted != null)
                InstallCompleted.Invoke(this, args);
        }
    }
}
