/*
 * Wraps UploaderUpdateServiceHost as a Windows service that logs to the event log. OnStart and
 * OnStop each pass their work to a new foreground thread, so they return without waiting for the
 * host. StartUpdaterService builds a host from the Windows update implementation, the logger and
 * the shared settings file path, and StopUpdaterService stops that host and clears it. The host
 * field is the only state shared by those two methods, which can run on different threads. Console
 * mode calls the same two methods directly.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Win;

namespace Pridanor.Agent.UpdateService
{
    public class UpdateService : ServiceBase
    {
        /// <summary>
        /// The port settings the agent reads the service port from (the Windows place of the Mac
        /// /Library/Preferences/Pridanor).
        /// </summary>
        public static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pridanor", UploaderUpdateServiceHost.SettingsFileName);

        /// <summary>
        /// Null until StartUpdaterService runs, and set back to null after a successful stop; the
        /// start worker thread assigns it and the stop worker thread clears it.
        /// </summary>
        private UploaderUpdateServiceHost updaterService;
        private ILogger logger;

        public UpdateService()
        {
            // Automatic service logging is off, and start and stop are logged explicitly through
            // logger instead.
            AutoLog = false;
            ServiceName = "Pridanor Updater Service";
            EventLogger.SetSource(ServiceName);
            logger = new EventLogger();
        }

        internal ILogger Logger()
        {
            return logger;
        }

        protected override void OnStart(string[] args)
        {
            if (logger != null)
            {
                logger.WriteInfo(ServiceName + " OnStart Called");
            }

            // OnStart returns as soon as this thread is launched, so "startup complete" is logged
            // before the host has finished, or possibly even begun, starting.
            Thread appStartupThread = new Thread(this.StartUpdaterService)
            {
                Name = "Worker Thread for " + ServiceName,
                IsBackground = false
            };
            appStartupThread.Start();
            if (logger != null)
            {
                logger.WriteInfo(ServiceName + " startup complete");
            }
        }

        protected override void OnStop()
        {
            if (logger != null)
            {
                logger.WriteInfo(ServiceName + " OnStop Called");
            }

            // The stop runs on a foreground thread, so OnStop returns at once while the process
            // stays alive until Stop completes.
            Thread appShutdownThread = new Thread(this.StopUpdaterService)
            {
                Name = "Worker Thread for stopping " + ServiceName,
                IsBackground = false
            };
            appShutdownThread.Start();
        }

        public void StartUpdaterService()
        {
            // Each call builds a new host and replaces whatever reference the field held before.
            this.updaterService = new UploaderUpdateServiceHost(new UpdateServiceWin(this.logger), this.logger, SettingsFile);
            try
            {
                // If Start throws, the field still holds the host, so a later StopUpdaterService
                // still calls Stop on it.
                this.updaterService.Start();
            }
            catch (Exception ex)
            {
                // Failures also go to the event log, since the console has no window when running as a service.
                Console.WriteLine("Failed to start updater service: " + ex.Message);
                if (logger != null)
                {
                    logger.WriteError("Failed to start updater service", ex);
                }
            }
        }

        public void StopUpdaterService()
        {
            try
            {
                if (this.updaterService != null)
                {
                    this.updaterService.Stop();
                    // Clearing the field makes a repeated stop do nothing; if Stop throws, this
                    // line is skipped and the host stays assigned.
                    this.updaterService = null;
                }
            }
            catch (Exception ex)
            {
                // Stop failures are reported and swallowed, so the caller's shutdown continues.
                Console.WriteLine("Failed to stop updater service: " + ex.Message);
                if (logger != null)
                {
                    logger.WriteError("Failed to stop updater service", ex);
                }
            }
        }
    }
}
