/*
 * Downloads a single URI to a new file in the agent's temp directory and reports progress,
 * completion or failure through three delegate fields. StartDownload checks the path and the
 * whitelist and picks the local file. It then starts WebClient.DownloadFileAsync on a query-tagged
 * copy of the URI and arms a one-minute inactivity timer. Throttled progress callbacks restart
 * that timer and raise progress updates. If the timer elapses, the client is cancelled; the
 * completion callback then stops the timer, unhooks the client and raises either
 * FileDownloadCompleted or FileDownloadFailed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Timers;

namespace Pridanor.Agent.Core.Utils
{
    public class DownloadHelper
    {
        /// <summary>
        /// Passed to ProgressThrottler as its cap on progress updates for a download.
        /// </summary>
        public const int MaxFileDownlowndProgressUpdates = 50;

        public EventHandler<FileDownloadProgressUpdatedEventArgs> FileDownloadProgressUpdated;

        public EventHandler<FileDownloadFailedEventArgs> FileDownloadFailed;

        public EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

        /// <summary>
        /// Created on the first reset and set back to null when cancelled, so a null timer means no
        /// timeout is armed.
        /// </summary>
        private Timer downloadTimeoutTimer;
        // WebClient raises progress and completion on pool threads, which reset and cancel the timer at once.
        private readonly object downloadTimeoutLock = new object();

        /// <summary>
        /// Created anew by each StartDownload; DownloadTimedOut cancels whichever client is
        /// current.
        /// </summary>
        private WebClient client;

        private ILogger logger;

        private Models.AppPaths appPaths;

        private string localFilePath;

        /// <summary>
        /// Built lazily on the first progress callback from that callback's total size and then
        /// reused; when the server sends no Content-Length, WebClient reports that total as -1.
        /// </summary>
        private ProgressThrottler ProgressThrottler;

        public Uri DownloadUri { get; private set; }

        public DownloadHelper(ILogger logger,
            Models.AppPaths appPaths)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;

            appPaths.ThrowOnNull(() => appPaths);
            this.appPaths = appPaths;
        }

        public void StartDownload(ISessionContext context, Uri uri)
        {
            uri.ThrowOnNull(() => uri);
            if (uri.AbsolutePath.IsNullOrWhiteSpace() || uri.AbsolutePath == "/")
            {
                throw new ArgumentException("path not specified", nameof(uri));
            }

            bool domainIsValid = DomainAndSchemeVerifier.IsWhitelistedDomain(uri);
            if (!domainIsValid)
            {
                throw new ArgumentException("Invalid URI for download", nameof(uri));
            }

            DownloadUri = uri;
            localFilePath = PrepareLocalFilePath();

            client = new WebClient();
            client.DownloadProgressChanged += downloadProgressChanged;
            client.DownloadFileCompleted += downloadFileCompleted;

            logger.WriteInfo(string.Format("Downloading: {0} to: {1}", DownloadUri, localFilePath));

            // The log line above shows the original URI, while the request goes to the tagged
            // copy.
            Uri uniqueUri = BuildUniqueDownloadUri(DownloadUri);
            client.DownloadFileAsync(uniqueUri, localFilePath);
            // Armed after the download starts, so the first minute counts from here even if no
            // progress ever arrives.
            ResetDownloadTimeout();
        }

        private void Binding_ProcessUpdateEvent(object sender, Models.CallbackEventArgs e)
        {
            ResetDownloadTimeout();

            // Dispatches on the runtime type of e.data; a payload of any other type only restarts
            // the timeout.
            if (e.data is FileDownloadProgressUpdatedEventArgs)
            {
                ResetDownloadTimeout();
                FileDownloadProgressUpdated?.Invoke(this, e.data as FileDownloadProgressUpdatedEventArgs);
            }
            else if (e.data is FileDownloadCompletedEventArgs)
            {
                CancelDownloadTimeout();
                FileDownloadCompleted?.Invoke(this, e.data as FileDownloadCompletedEventArgs);
            }
            else if (e.data is FileDownloadFailedEventArgs)
            {
                CancelDownloadTimeout();
                logger.WriteError($"error attempting to download file in userspace from {DownloadUri.ToString()}", ((FileDownloadFailedEventArgs)e.data).Error);
                FileDownloadFailed?.Invoke(this, e.data as FileDownloadFailedEventArgs);
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            CancelDownloadTimeout();
        }

        private void Binding_OnProcessBeginFired(object sender, Models.CallbackEventArgs e)
        {
        }

        private void downloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (ProgressThrottler == null)
            {
                ProgressThrottler = new ProgressThrottler(e.TotalBytesToReceive, MaxFileDownlowndProgressUpdates);
                // Only throttled events restart the timeout, not every raw WebClient callback, so
                // a download is cancelled once a minute passes without the throttler raising an
                // event.
                ProgressThrottler.ThrottledProgressChanged += (se, args) =>
                {
                    ResetDownloadTimeout();
                    if (FileDownloadProgressUpdated != null)
                    {
                        FileDownloadProgressUpdatedEventArgs eventArgs = new FileDownloadProgressUpdatedEventArgs
                        {
                            Uri = DownloadUri.ToString(),
                            Progress = args.Progress,
                            ProgressMax = args.MaxProgress
                        };
                        FileDownloadProgressUpdated(this, eventArgs);
                    }
                };
            }

            this.ProgressThrottler.HandleProgressUpdate(e.BytesReceived);
        }

        private void downloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            CancelDownloadTimeout();
            WebClient wc = sender as WebClient;
            // Unhooking first means a later callback from this client can no longer reach this
            // helper.
            wc.DownloadProgressChanged -= downloadProgressChanged;
            wc.DownloadFileCompleted -= downloadFileCompleted;

            if (e.Error == null && !e.Cancelled)
            {
                string dateHeader = wc.ResponseHeaders.Get("Date");
                // DateTime.Parse throws if the response lacks a Date header, because Get then
                // returns null; the value is the server's clock, converted to local time when the
                // header carries GMT.
                DateTime downloadTime = DateTime.Parse(dateHeader);
                if (FileDownloadCompleted != null)
                {
                    FileDownloadCompleted(this, new FileDownloadCompletedEventArgs
                    {
                        Uri = DownloadUri.ToString(),
                        FilePath = localFilePath,
                        DownloadTime = downloadTime
                    });
                }
            }
            else
            {
                logger.WriteError(string.Format("error attempting to download file from {0}", wc.BaseAddress), e.Error);

                // A cancellation by the timeout also lands here, because e.Cancelled is true.
                if (FileDownloadFailed != null)
                {
                    FileDownloadFailed(this, new FileDownloadFailedEventArgs
                    {
                        Uri = DownloadUri.ToString(),
                        Error = e.Error
                    });
                }
            }
        }

        private string PrepareLocalFilePath()
        {
            // Create unique download name and id
            string origFileName = FileHelper.GetFileName(DownloadUri.LocalPath, true);
            string downloadFileName = FileHelper.BuildFileName(origFileName, "download", true);

            // Destination for temp download
            string downloadDirectory = appPaths.TempDirectory;

            // Make sure download directory exists
            Directory.CreateDirectory(downloadDirectory);

            string localFilePath = Path.Combine(downloadDirectory, downloadFileName);

            // Check that the file doesn't already exists, even though highly unlikely
            FileHelper.EnsureFileDne(localFilePath, 10, 500);

            return localFilePath;
        }

        private static Uri BuildUniqueDownloadUri(Uri uri)
        {
            // Form a query to be unique for the specific download
            UriBuilder builder = new UriBuilder(uri)
            {
                Query = "_=" + FileHelper.GetTimeString()
            };
            return builder.Uri;
        }

        private void ResetDownloadTimeout()
        {
            // Want to reset the download timer after every write being made, that way
            // only "FileDownloadTimeout" seconds must pass between writes before we abort
            lock (downloadTimeoutLock)
            {
                // The first call after construction or cancellation creates a 60000 ms AutoReset
                // timer; later calls Stop and Start it, which restarts the full interval. E.g. a
                // reset 50 s into the interval moves the timeout to 110 s after the previous
                // start.
                if (downloadTimeoutTimer == null)
                {
                    downloadTimeoutTimer = new System.Timers.Timer(1000 * 60) { AutoReset = true };
                    downloadTimeoutTimer.Elapsed += DownloadTimedOut;
                    downloadTimeoutTimer.Start();
                }
                else
                {
                    downloadTimeoutTimer.Stop();
                    downloadTimeoutTimer.Start();
                }
            }
        }

        private void CancelDownloadTimeout()
        {
            lock (downloadTimeoutLock)
            {
                if (downloadTimeoutTimer != null)
                {
                    downloadTimeoutTimer.Stop();
                    // Nulling lets the next ResetDownloadTimeout arm a new timer, e.g. when
                    // StartDownload is called again on the same helper.
                    downloadTimeoutTimer = null;
                }
            }
        }

        private void DownloadTimedOut(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread; CancelAsync makes WebClient raise DownloadFileCompleted with
            // Cancelled set, which routes to the failure path.
            client.CancelAsync();
        }
    }

    /// <summary>
    /// Carried by FileDownloadProgressUpdated; Progress and ProgressMax come straight from the
    /// throttler's Progress and MaxProgress.
    /// </summary>
    public class FileDownloadProgressUpdatedEventArgs : EventArgs
    {
        public string Uri { get; set; }

        public long Progress { get; set; }

        public long ProgressMax { get; set; }
    }

    /// <summary>
    /// DownloadTime is the parsed server Date header, not the local time at which the download
    /// finished.
    /// </summary>
    public class FileDownloadCompletedEventArgs : EventArgs
    {
        public string Uri { get; set; }

        public string FilePath { get; set; }

        public DateTime DownloadTime { get; set; }
    }

    /// <summary>
    /// Error is the exception WebClient reported for the download, passed through unchanged.
    /// </summary>
    public class FileDownloadFailedEventArgs : EventArgs
    {
        public string Uri { get; set; }

        public Exception Error { get; set; }
    }

}
