using System;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;

namespace Pridanor.Agent.Core.Win
{
    using Pridanor.Agent.Core.Models;
    /// <summary>
    /// This class will launch and exe to perform the installation.
    /// </summary>
    public class ExeHelper : InstallerRunner
    {
        public ExeHelper(string installerPath, String installerArgs) : base(installerPath, installerArgs) { }
        /// <summary>
        /// Launches the installer, and Raises Event based on installer outcome.
        /// </summary>
        /// <returns>True if the installer exited successfully false otherwise.</returns>
        protected override bool RunInstaller()
        {
            return RunExeInstaller();
        }

        protected override bool VerifyInstaller()
        {
            return false;
        }

        /// <summary>
        /// Implmentation of running EXE Installer Task
        /// </summary>
        /// <returns></returns>
        private bool RunExeInstaller()
        {
            Process exeProcess = LaunchInstallProcess();

            if (null != exeProcess)
            {
                // wait for process exit
                exeProcess.WaitForExit();
            }

            const int success = 0;
            const int appRestartRequired = 1;
            const int restartRequiredFlag = 0x40000000;
            const int additionalErrorInfo = 0x00FF0000;

            // check if a restart is required, else check process error codes
            if (appRestartRequired == (exeProcess.ExitCode & restartRequiredFlag))
            {
                EventInstallCompleted(appRestartRequired, "");
            }
            // report exit codes that carry error info
            else if (0 != (exeProcess.ExitCode & additionalErrorInfo))
            {
                EventExitedWithErrorCode(exeProcess.ExitCode);
            }
            else
            {
                EventInstallCompleted(appRestartRequired, "");
            }

            return success == exeProcess.ExitCode;
        }

        /// <summary>
        /// Launches the install process.
        /// </summary>
        /// <returns>The process object that is performing the install.</returns>
        private Process LaunchInstallProcess()
        {
            Process launchedProcess = Process.Start(
                new ProcessStartInfo()
                {
                    WorkingDirectory = Path.GetDirectoryName(InstallerPath),
                    FileName = InstallerPath,
                    Arguments = InstallerArgs,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            );

            if (null != launchedProcess)
            {
                launchedProcess.OutputDataReceived += ProcessOutputHandler;
                launchedProcess.ErrorDataReceived += ProcessOutputHandler;

                launchedProcess.BeginErrorReadLine();
                launchedProcess.BeginOutputReadLine();
            }

            return launchedProcess;
        }

        /// <summary>
        /// Delegate to process output from calling process and append it to the backgroud wrapper log
        /// </summary>
        /// <param name="sendingProcess">Process Object generating the output.</param>
        /// <param name="outLine">The line of output given by the calling process.</param>
        private void ProcessOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                logger.WriteInfo(outLine.Data);
            }
        }

        private string InstallerPath
        {
            get { return installerPath; }
        }

        private string InstallerArgs
        {
            get { return installerArgs; }
        }
    }
}
