/*
 * Keeps a stored server certificate renewed: it checks how many days remain, downloads a
 * replacement when 30 or fewer are left, validates it, and saves it only if it expires later than
 * the current one. The startup check renews synchronously with a short timeout and without a
 * restart. The scheduled path arms a one-shot timer for the next 01:00 local time and re-arms it
 * after each run. A scheduled renewal first waits for any active session to end, then restarts the
 * server with the new certificate, and rolls back to the backup if that restart fails.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Pridanor.Common;

namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Call CheckAndRenewBeforeStartup before the server starts and Start once it is running.
    /// Dispose stops any further rescheduling.
    /// </summary>
    public class CertificateRenewalService : IDisposable
    {
        /// <summary>
        /// The comparison is "greater than", so a certificate with exactly 30 days left is renewed,
        /// while one with 31 is left alone.
        /// </summary>
        private const int RENEWAL_THRESHOLD_DAYS = 30;
        private const int STARTUP_DOWNLOAD_TIMEOUT_SECONDS = 30;
        private const int BACKGROUND_DOWNLOAD_TIMEOUT_MINUTES = 5;
        /// <summary>
        /// The timer fires at CHECK_START_HOUR. A firing is accepted only from 01:00 up to 02:59,
        /// because CHECK_END_HOUR is exclusive.
        /// </summary>
        private const int CHECK_START_HOUR = 1;
        private const int CHECK_END_HOUR = 3;
        private const string EXPECTED_CERTIFICATE_SUBJECT = "service.sample-health.example";
        private const string RENEWAL_TELEMETRY_EVENT_NAME = "certificate_renewal";

        /// <summary>
        /// Optional. When it is null or returns null, DownloadCertificate uses a default
        /// HttpClient, which lets a test supply a fake handler.
        /// </summary>
        private readonly Func<HttpMessageHandler> httpMessageHandlerFactory;
        private readonly ILogger logger;
        private readonly ICertificateManager certificateManager;
        private readonly string certificateFileName;
        private readonly IReadOnlyList<string> certUrls;
        /// <summary>
        /// Polled by WaitForActiveSessionToEnd before a scheduled renewal. True means a session is
        /// still active.
        /// </summary>
        private readonly Func<bool> hasActiveSessionFunc;
        /// <summary>
        /// Receives the certificate path and returns whether the restart succeeded. It is called
        /// once after a save, and a second time only after a successful backup restore.
        /// </summary>
        private readonly Func<string, bool> restartServerFunc;
        private readonly string installId;
        private readonly string appVersion;

        /// <summary>
        /// One-shot timer with no period, replaced by ScheduleDailyCheck on every run, so scheduled
        /// checks never overlap.
        /// </summary>
        private Timer renewalTimer;
        private bool isDisposed;

        public CertificateRenewalService(
            ILogger logger,
            ICertificateManager certificateManager,
            string certificateFileName,
            IReadOnlyList<string> certUrls,
            Func<bool> hasActiveSessionFunc,
            Func<string, bool> restartServerFunc,
            string installId,
            string appVersion,
            Func<HttpMessageHandler> httpMessageHandlerFactory = null)
        {
            logger.ThrowOnNull(() => logger);
            certificateManager.ThrowOnNull(() => certificateManager);
            certificateFileName.ThrowOnNullOrWhiteSpace(() => certificateFileName);
            certUrls.ThrowOnNull(() => certUrls);
            hasActiveSessionFunc.ThrowOnNull(() => hasActiveSessionFunc);
            restartServerFunc.ThrowOnNull(() => restartServerFunc);

            this.logger = logger;
            this.certificateManager = certificateManager;
            this.certificateFileName = certificateFileName;
            this.certUrls = certUrls;
            this.hasActiveSessionFunc = hasActiveSessionFunc;
            this.restartServerFunc = restartServerFunc;
            // installId and appVersion are not validated. A null or blank value only means the
            // matching request header is omitted.
            this.installId = installId;
            this.appVersion = appVersion;
            this.httpMessageHandlerFactory = httpMessageHandlerFactory;
        }

        /// <summary>
        /// Exceptions are caught and reported through telemetry rather than thrown, so a failed
        /// renewal never blocks startup. The existing certificate is then kept as it is.
        /// </summary>
        public void CheckAndRenewBeforeStartup()
        {
            try
            {
                // The path is read before the existence check but only used once a certificate is
                // known to exist.
                var certificatePath = certificateManager.GetCertificatePath(certificateFileName);

                // Renewal is only attempted when a certificate already exists. A first-time
                // install with no certificate is skipped here.
                if (!certificateManager.CertificateExists(certificateFileName))
                {
                    logger.WriteInfo("No existing certificate found - skipping startup renewal check");
                    return;
                }

                var daysUntilExpiration = certificateManager.GetDaysUntilExpiration(certificatePath);
                logger.WriteInfo($"Startup check - certificate expires in {daysUntilExpiration} days");

                if (daysUntilExpiration > RENEWAL_THRESHOLD_DAYS)
                {
                    logger.WriteInfo($"Certificate is valid for more than {RENEWAL_THRESHOLD_DAYS} days - no renewal needed");
                    return;
                }

                logger.WriteInfo($"Certificate expires soon ({daysUntilExpiration} days) - attempting renewal before startup");
                // No session wait and no restart, because the server is not yet running. The
                // 30-second timeout keeps startup from stalling on an unreachable URL.
                RenewCertificate(
                    TimeSpan.FromSeconds(STARTUP_DOWNLOAD_TIMEOUT_SECONDS),
                    waitForActiveSession: false,
                    restartServer: false,
                    context: CertificateRenewalContext.Startup);
            }
            catch (Exception ex)
            {
                logger.WriteError("Error during startup certificate renewal check", ex);
                SendRenewalTelemetry(false, "Startup renewal check failed: " + ex.Message);
            }
        }

        public void Start()
        {
            logger.WriteInfo("Starting certificate renewal service with scheduled daily checks");
            // Only the first check is scheduled here. Each later one is scheduled by
            // OnTimerElapsed after it runs.
            ScheduleDailyCheck();
        }

        public void Dispose()
        {
            // Disposing only stops the timer. A check already running continues, and
            // OnTimerElapsed's second isDisposed test stops it from re-arming.
            if (!isDisposed)
            {
                renewalTimer?.Dispose();
                isDisposed = true;
            }
        }

        /// <summary>
        /// Scheduled counterpart of CheckAndRenewBeforeStartup, run on a timer thread. The 5-minute
        /// timeout applies to each URL tried.
        /// </summary>
        internal void CheckAndRenewIfNeeded()
        {
            try
            {
                var certificatePath = certificateManager.GetCertificatePath(certificateFileName);

                if (!certificateManager.CertificateExists(certificateFileName))
                {
                    logger.WriteInfo("No existing certificate found in storage - skipping renewal check");
                    return;
                }

                var daysUntilExpiration = certificateManager.GetDaysUntilExpiration(certificatePath);
                logger.WriteInfo($"Certificate expires in {daysUntilExpiration} days");

                if (daysUntilExpiration > RENEWAL_THRESHOLD_DAYS)
                {
                    logger.WriteInfo($"Certificate is valid for more than {RENEWAL_THRESHOLD_DAYS} days - no renewal needed");
                    return;
                }

                logger.WriteInfo($"Certificate expires soon ({RENEWAL_THRESHOLD_DAYS} days) - attempting renewal");
                // Passing true for both flags means the renewal may block for up to 30 minutes
                // waiting for a session, then restart the server.
                RenewCertificate(
                    TimeSpan.FromMinutes(BACKGROUND_DOWNLOAD_TIMEOUT_MINUTES),
                    waitForActiveSession: true,
                    restartServer: true,
                    context: CertificateRenewalContext.Scheduled);
            }
            catch (Exception ex)
            {
                logger.WriteError("Error during certificate renewal check", ex);
                SendRenewalTelemetry(false, ex.Message);
            }
        }

        /// <summary>
        /// Each step can end the attempt early, reporting a failure once through telemetry: session
        /// wait, download, subject validation, expiration comparison, save, then optional restart
        /// with rollback. Nothing is written to storage before the expiration comparison passes.
        /// </summary>
        internal void RenewCertificate(
            TimeSpan downloadTimeout,
            bool waitForActiveSession,
            bool restartServer,
            CertificateRenewalContext context)
        {
            try
            {
                // The wait is skipped entirely when waitForActiveSession is false. Otherwise a
                // session that outlasts the wait ends this attempt until the next daily run.
                if (waitForActiveSession && !WaitForActiveSessionToEnd())
                {
                    logger.WriteInfo("Skipping certificate renewal this cycle - will retry tomorrow");
                    return;
                }

                var certificateData = DownloadCertificate(downloadTimeout);
                // DownloadCertificate returns null when every URL fails. An empty body is treated
                // the same way.
                if (certificateData == null || certificateData.Length == 0)
                {
                    var message = $"Failed to download certificate from all URLs during {context}";
                    logger.WriteError(message, null);
                    logger.WriteInfo("Will retry tomorrow");

                    SendRenewalTelemetry(false, $"Certificate download failed - {context}");
                    return;
                }

                if (!certificateManager.ValidateCertificate(certificateData, EXPECTED_CERTIFICATE_SUBJECT))
                {
                    var message = $"Downloaded certificate failed validation during {context}";
                    logger.WriteError(message, null);
                    logger.WriteInfo("Will retry tomorrow");

                    SendRenewalTelemetry(false, $"Certificate validation failed - {context}");
                    return;
                }

                var certificatePath = certificateManager.GetCertificatePath(certificateFileName);
                var currentExpiration = certificateManager.GetCertificateExpiration(certificatePath);
                var newExpiration = certificateManager.GetCertificateExpirationFromData(certificateData);

                // Prevents replacing a certificate with one that expires at the same time or
                // earlier, for example when a URL still serves the old certificate. A later daily
                // run will retry.
                if (newExpiration <= currentExpiration)
                {
                    logger.WriteInfo($"Downloaded certificate ({newExpiration}) is not newer than current certificate ({currentExpiration}) - skipping");

                    SendRenewalTelemetry(false, $"Certificate not newer - {context}");
                    return;
                }

                certificateManager.SaveCertificate(certificateData, certificateFileName);
                logger.WriteInfo($"Certificate saved to storage - {context}");

                // Startup renewals end here, because the server will load the saved certificate
                // when it starts.
                if (!restartServer)
                {
                    SendRenewalTelemetry(true, $"Certificate renewed successfully - {context}");
                    return;
                }

                if (restartServer)
                {
                    var certificatePathForRestart = certificateManager.GetCertificatePath(certificateFileName);
                    var rebootSucceeded = restartServerFunc(certificatePathForRestart);

                    if (!rebootSucceeded)
                    {
                        logger.WriteError("Server reboot failed after certificate renewal - attempting rollback", null);

                        // The backup is restored under the same file name, so the second restart
                        // reuses the same certificatePathForRestart.
                        if (certificateManager.RestoreFromBackup(certificateFileName))
                        {
                            logger.WriteInfo("Backup certificate restored - rebooting with previous certificate");

                            if (restartServerFunc(certificatePathForRestart))
                            {
                                logger.WriteInfo("Server rebooted successfully with restored backup certificate");
                                SendRenewalTelemetry(false, $"Renewal failed reboot - restored from backup successfully - {context}");
                            }
                            else
                            {
                                logger.WriteError("Server reboot failed even with restored backup certificate", null);
                                SendRenewalTelemetry(false, $"Renewal failed reboot - rollback also failed - {context}");
                            }
                        }
                        else
                        {
                            logger.WriteError("Backup restoration failed - server running with new certificate but reboot failed", null);
                            SendRenewalTelemetry(false, $"Renewal failed reboot - backup restore failed - {context}");
                        }

                        // Every rollback outcome is reported as a failure even when the server is
                        // running again, because the new certificate is not in use.
                        return;
                    }

                    logger.WriteInfo("Certificate renewal complete - server restarted successfully");
                    SendRenewalTelemetry(true, $"Certificate renewed and server restarted - {context}");
                }
            }
            catch (Exception ex)
            {
                var message = $"Certificate renewal failed during {context}";
                logger.WriteError(message, ex);

                SendRenewalTelemetry(false, $"Certificate renewal failed - {context}: {ex.Message}");
            }
        }

        /// <summary>
        /// Polls once a minute, up to 30 times, which is about 30 minutes at most. The final
        /// hasActiveSessionFunc call after the loop decides the result. A session that ends during
        /// the last sleep still allows renewal.
        /// </summary>
        private bool WaitForActiveSessionToEnd()
        {
            var maxAttempts = 30;
            var attempts = 0;
            // If no session is active on the first call, the loop is skipped and the method
            // returns true without sleeping.
            while (hasActiveSessionFunc() && attempts < maxAttempts)
            {
                logger.WriteInfo($"Waiting for active session to end before renewal (attempt {attempts}/{maxAttempts})");
                Thread.Sleep(TimeSpan.FromMinutes(1));
                attempts++;
            }

            if (!hasActiveSessionFunc())
            {
                logger.WriteInfo("No active session detected - proceeding with renewal");
                return true;
            }

            logger.WriteWarning($"Active session persisted for {maxAttempts} minutes - skipping renewal this cycle");
            return false;
        }

        private byte[] DownloadCertificate(TimeSpan timeout)
        {
            HttpMessageHandler handler = httpMessageHandlerFactory?.Invoke();
            // The client, and with it any supplied handler, is disposed when the block ends, so
            // the factory is expected to return a fresh handler on each call.
            using (var httpClient = handler != null
                ? new HttpClient(handler)
                : new HttpClient())
            {
                httpClient.Timeout = timeout;

                if (!string.IsNullOrWhiteSpace(installId))
                {
                    httpClient.DefaultRequestHeaders.Add("installId", installId);
                }

                if (!string.IsNullOrWhiteSpace(appVersion))
                {
                    httpClient.DefaultRequestHeaders.Add("appVersion", appVersion);
                }

                // URLs are tried in list order and the first successful response wins. An empty
                // list goes straight to the "all failed" path and returns null.
                foreach (var url in certUrls)
                {
                    try
                    {
                        logger.WriteInfo("Attempting to download certificate from: " + url);

                        using (var response = httpClient.GetAsync(url).Result)
                        {
                            // Non-success status codes throw here, so they are handled like
                            // network errors and the next URL is tried.
                            response.EnsureSuccessStatusCode();

                            var data = response.Content.ReadAsByteArrayAsync().Result;
                            logger.WriteInfo("Certificate downloaded successfully from: " + url);

                            return data;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.WriteWarning("Failed to download from " + url + ": " + ex.Message);
                    }
                }
            }

            logger.WriteError("All certificate download URLs failed", null);
            return null;
        }

        private void ScheduleDailyCheck()
        {
            var now = DateTime.Now;
            var nextCheckTime = GetNextCheckTime(now);
            // If the computed time has already passed, the delay is negative and is clamped to
            // zero in the Timer call so the check fires immediately.
            var delay = nextCheckTime - now;

            logger.WriteInfo($"Next certificate check scheduled for: {nextCheckTime:yyyy-MM-dd HH:mm:ss}");

            renewalTimer?.Dispose();
            // Timeout.InfiniteTimeSpan as the period makes the timer fire once. Disposing the
            // previous timer first keeps only one armed.
            renewalTimer = new Timer(_ => OnTimerElapsed(), null, delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Returns the next 01:00 strictly after now's hour has reached 1. For example, 00:30 gives
        /// 01:00 the same day, while 01:00 exactly and 14:00 both give 01:00 the next day. The
        /// variable named for 1 AM actually holds midnight of now's date.
        /// </summary>
        internal DateTime GetNextCheckTime(DateTime now)
        {
            var todayAt1AM = now.Date;

            if (now.Hour >= CHECK_START_HOUR)
            {
                var tomorrowAt1AM = todayAt1AM.AddDays(1);
                return tomorrowAt1AM.AddHours(CHECK_START_HOUR);
            }

            return todayAt1AM.AddHours(CHECK_START_HOUR);
        }

        private void OnTimerElapsed()
        {
            if (isDisposed)
            {
                return;
            }

            var now = DateTime.Now;
            // Guards against late firings, such as after the machine resumes from sleep at midday.
            // Those are logged and skipped, and the next day is scheduled instead.
            if (now.Hour < CHECK_START_HOUR || now.Hour >= CHECK_END_HOUR)
            {
                logger.WriteInfo($"Outside scheduled check window during OnTimerElapsed (hour: {now.Hour}) - skipping");
            }
            else
            {
                logger.WriteInfo("Running scheduled certificate renewal check");
                CheckAndRenewIfNeeded();
            }

            // Checked again because CheckAndRenewIfNeeded can run for many minutes, and Dispose
            // may have been called during that time.
            if (isDisposed)
            {
                return;
            }

            ScheduleDailyCheck();
        }

        /// <summary>
        /// Failures here are logged and swallowed, because this method is called from other catch
        /// blocks and must not throw out of them.
        /// </summary>
        private void SendRenewalTelemetry(bool success, string message)
        {
            try
            {
                logger.WriteInfo($"Certificate renewal telemetry - Success: {success}, Message: {message}");

                var messages = new Dictionary<string, object>
                {
                    { CommonConstants.PostMessageName, RENEWAL_TELEMETRY_EVENT_NAME },
                    { "status", "certificate_check" },
                    { "success", success.ToString().ToLower() },
                    { "message", message }
                };
                DataPostHelper.SendMessage(messages, null, logger);
            }
            catch (Exception ex)
            {
                logger.WriteError("Failed to send certificate renewal telemetry", ex);
            }
        }
    }
}
