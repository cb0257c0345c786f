using System;
using Unity;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Downloads an agent installer and hands it to the update service as a self update; the
    /// agent exits when the service has taken it.
    /// </summary>
    public class WinAgentInstaller : IAgentInstaller
    {
        public event EventHandler<InstallCompletedEventArgs> InstallCompleted;
        public event EventHandler<InstallFailedEventArgs> InstallFailed;
        public event EventHandler<InstallProgressUpdatedEventArgs> InstallProgressUpdated;

        private ILogger logger;
        private DownloadHelper downloadHelper;

        [Dependency]
        public UpdateServiceClientWrapper UpdateServiceClient { get; set; }

        public WinAgentInstaller(ILogger logger, DownloadHelper downloadhelper)
        {
            ObjectExtensions.ThrowOnNull(logger, () => logger);
            ObjectExtensions.ThrowOnNull(downloadhelper, () => downloadhelper);

            this.logger = logger;
            this.downloadHelper = downloadhelper;
        }

        public void InstallFromUri(ISessionContext context, Uri uri, string args = "", bool force = false)
        {
            ObjectExtensions.ThrowOnNull(context, () => context);
            ObjectExtensions.ThrowOnNull(uri, () => uri);

            if (uri.AbsolutePath.IsNullOrWhiteSpace() || uri.AbsolutePath == "/")
                throw new ArgumentException("path not specified", "uri");

            this.downloadHelper.FileDownloadProgressUpdated -= DownloadProgress;
            this.downloadHelper.FileDownloadFailed -= DownloadFailed;
            this.downloadHelper.FileDownloadCompleted -= DownloadCompleted;
            this.downloadHelper.FileDownloadProgressUpdated += DownloadProgress;
            this.downloadHelper.FileDownloadFailed += DownloadFailed;
            this.downloadHelper.FileDownloadCompleted += DownloadCompleted;
            this.downloadHelper.StartDownload(context, uri);
        }

        private void DownloadCompleted(object sender, FileDownloadCompletedEventArgs args)
        {
            logger.WriteInfo($"Installing: {args.FilePath}");
            var result = this.UpdateServiceClient.SafeUpdaterServiceCall(args.FilePath, "", args.Uri, args.DownloadTime, "do_it", true);

            if (result.Code == (int)InstallErrorCode.Success)
                InstallCompleted?.Invoke(this, new InstallCompletedEventArgs(result.Code, result.Message));
            else
                InstallFailed?.Invoke(this, new InstallFailedEventArgs(result.Code, result.Message));
        }

        private void DownloadFailed(object sender, FileDownloadFailedEventArgs args)
        {
            InstallFailed?.Invoke(this, new InstallFailedEventArgs((int)InstallErrorCode.CouldNotDownloadInstaller, "The installer could not be downloaded. Please check your Internet connection."));
        }

        private void DownloadProgress(object sender, FileDownloadProgressUpdatedEventArgs args)
        {
            InstallProgressUpdated?.Invoke(this, new InstallProgressUpdatedEventArgs(args.Progress, args.ProgressMax));
        }
    }
}
