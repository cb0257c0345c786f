using System.Diagnostics;
using System;

namespace Pridanor.Agent.Core.Fetch
{
    /// <summary>
    /// Starts the fetch executable for one session and version.
    /// </summary>
    public class FetchLauncher
    {
        private string version;
        private string sessionId;

        public FetchLauncher(string sessionId, string version)
        {
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId); // All fetch launches require a sessionId

            version.ThrowOnNullOrWhiteSpace(() => version); // All fetch launches require a version

            this.sessionId = sessionId;

            this.version = version;
        }

        public FetchProcess LaunchWithEvent(IFetchHelper fetchHelper, FetchEvent fetchEvent, ILogger logger,  bool forceLaunch = false)
        {
            fetchHelper.ThrowOnNull(() => fetchHelper); // need a fetch helper to build commnadline args to launch

            fetchEvent.ThrowOnNull(() => fetchEvent); // must have an event to serialize to json command args

            logger.ThrowOnNull(() => logger); // cannot launch without a logger

            // The event is turned into command-line arguments together with this launcher's
            // version.
            string commandLineArgs = fetchHelper.GetCommandLineArgs(fetchEvent, version);

            return Launch(fetchHelper, commandLineArgs, logger, forceLaunch);
        }

        public FetchProcess LaunchWithCommandLine(IFetchHelper fetchHelper, string commandLine, ILogger logger, bool forceLaunch = false)
        {
            fetchHelper.ThrowOnNull(() => fetchHelper); // need a fetch helper to build commnadline args to launch

            commandLine.ThrowOnNullOrWhiteSpace(() => commandLine); // must have command line to launch

            logger.ThrowOnNull(() => logger); // cannot launch without a logger

            return Launch(fetchHelper, commandLine, logger, forceLaunch);
        }

        private FetchProcess Launch(IFetchHelper fetchHelper, string commandLine, ILogger logger, bool forceLaunch = false)
        {
            string installLocation = fetchHelper.InstallLocation;

            // Only one fetch runs at a time unless forceLaunch is set; a refused launch returns
            // null.
            if (fetchHelper.IsFetchRunning && !forceLaunch)
            {
                logger.WriteWarning($"{fetchHelper.ProcessName}: is already running during a new attempt to launch with... \n\r{installLocation} {commandLine}");
                return null;
            }

            try
            {
                // ProcessStartInfo defaults apply here, so UseShellExecute is true on this
                // framework.
                Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = installLocation,
                    Arguments = commandLine
                });

                logger.WriteInfo($"{fetchHelper.ProcessName}: started with... \n\r{installLocation} {commandLine}");

                // Callers get null on any start failure, so they must check the result before use.
                return new FetchProcess(sessionId, process, logger);
            }
            catch(Exception ex)
            {
                logger.WriteError($"{fetchHelper.ProcessName}: failed with... \n\r{installLocation} {commandLine}", ex);
                return null;
            }
        }
    }
}
