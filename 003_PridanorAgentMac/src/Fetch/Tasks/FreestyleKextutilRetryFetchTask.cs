/*
 * Retry pre-fetch task, registered under "freestyle", that loads a signed serial driver extension
 * with sudo kextload. It then runs kextutil on the same kext in test and verbose mode. The task
 * reports success when the load exits with 0 or the diagnostics exit with 1. Otherwise it returns
 * an error carrying the output of the last command.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Tasks;
using Pridanor.Common;
using System;
using System.IO;

namespace Pridanor.Agent.Mac.Fetch.Tasks
{
    [FetchTask("freestyle", FetchTaskType.PreFetchRunOnRetry)]
    public class FreestyleKextutilRetryFetchTask : FetchTaskBase
    {
        private const string SUDO_COMMAND = "sudo";
        private const string KEXT_UTIL_COMMAND = "kextutil";
        private const string KEXT_LOAD_COMMAND = "kextload";
        /// <summary>
        /// kextutil's -t flag tests the kext and -v makes its output verbose.
        /// </summary>
        private const string KEXT_UTIL_OPTIONS = "-t -v";
        private const string TIVCP_SIGNED_DRIVER_LOCATION = "/Library/Extensions/lordator.TIVCPSerial.kext";

        private ILogger logger;

        public FreestyleKextutilRetryFetchTask(ILogger logger)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;
        }

        public override FetchTaskResult Run()
        {
            // Both commands write into this one variable, so after the second call it holds only
            // the kextutil output.
            string standardError = null;
            var loadCommandArgs = String.Format("{0} {1}", KEXT_LOAD_COMMAND, TIVCP_SIGNED_DRIVER_LOCATION);
            var diagnosticsCommandArgs = String.Format("{0} {1} {2}", KEXT_UTIL_COMMAND, KEXT_UTIL_OPTIONS, TIVCP_SIGNED_DRIVER_LOCATION);

            // sudo kextload /Library/Extensions/lordator.TIVCPSerial.kext
            int kextLoadExitCode = CommandHelper.ExecuteWithOutput(SUDO_COMMAND, loadCommandArgs, out standardError);

            // sudo kextutil -t -v /Library/Extensions/lordator.TIVCPSerial.kext
            int kextDiagnosticsExitCode = CommandHelper.ExecuteWithOutput(SUDO_COMMAND, diagnosticsCommandArgs, out standardError);

            logger.WriteInfo($"loaded freestyle drivers with... $: {SUDO_COMMAND} {loadCommandArgs}");
            logger.WriteInfo($"ran diagnostics on freestyle drivers with... $: {SUDO_COMMAND} {diagnosticsCommandArgs}");

            // Either condition alone is enough. For example, a load exit code of 5 with a
            // diagnostics exit code of 1 still counts as success.
            if ((kextLoadExitCode == 0) || (kextDiagnosticsExitCode == 1))
            {
                return FetchTaskResult.Create(this);
            }

            return FetchTaskResult.CreateWithError(this, standardError);
        }


    }
}
