using System;
using System.IO;
using System.Security.Permissions;
using System.Threading.Tasks;

namespace Pridanor.Agent.Core.Win
{
    using ArgumentException = System.ArgumentException;
    using Pridanor.Agent.Core.Models;
    /// <summary>
    /// This class handles the Installation of a download for the installers background wrapper.
    /// </summary>
    public abstract class InstallerRunner
    {
        /// <summary>
        /// Raised when the installer Process finished.
        /// </summary>
        public EventHandler<InstallCompletedEventArgs> InstallCompleted;

        /// <summary>
        /// Raised when the process failed to start.
        /// </summary>
        public EventHandler<InstallFailedEventArgs> InstallFailed;

        /// <summary>
        /// Factory for getting an instance of the installer runner.
        /// </summary>
        /// <param name="installerPath">The path to the downloaded file.</param>
        /// <param name="installerArgs">Command Line String of installer arguments.</param>
        /// <param name="downloadUrl">Source URL that Msi was downloaded from.</param>
        /// <returns>Instance of the InstallerRunner for exe, msi, etc.</returns>
        public static InstallerRunner GetInstallerRunner(string installerPath, string installerArgs, string downloadUrl, DateTime currentTime)
        {
            if (installerPath.ToLower().EndsWith(".exe"))
            {
                return new ExeHelper(installerPath, installerArgs);
            }
            else if (installerPath.ToLower().Contains(".msi"))
            {
                return new MsiHelper(installerPath, downloadUrl, currentTime, installerArgs);
            }
            throw new ArgumentException("Could not find File Type for " + installerPath + "");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="installerPath">The path to the msi to install.</param>
        protected InstallerRunner(string installerPath, string installerArgs)
        {
            logger = new EventLogger();
            installerPath.ThrowOnNullOrWhiteSpace(() => installerPath);
            this.installerPath = installerPath;
            this.installerArgs = installerArgs;
        }

        /// <summary>
        /// Runs the MSI installer.
        /// </summary>
        protected abstract bool RunInstaller();

        protected abstract bool VerifyInstaller();

        /// <summary>
        /// Runs the installer, and raises events based on the installer status, and output.
        /// </summary>
        public async Task<InstallEventArgsBase> RunInstallAsync()
        {
            try
            {
                // verify msi is ok 
                if (VerifyInstaller())
                {
                    try
                    {
                        var tcs = new TaskCompletionSource<InstallEventArgsBase>();
                        var newTask = tcs.Task;
                        await Task.Factory.StartNew(() =>
                        {
                            this.InstallCompleted += (o, e) => tcs.SetResult(e);
                            this.InstallFailed += (o, e) => tcs.SetResult(e);
                            this.RunInstaller();
                        });
                        return newTask.Result;
                    }
                    catch (Exception ex)
                    {
                        logger.WriteError("Error installing: " + installerPath, ex);
                        return new InstallFailedEventArgs((int)InstallFailedCode.UnknownFailure, "Processing Error");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteError("Msi Not Verified" + installerPath, ex);
                EventCouldNotVerifyMsi();
            }

            return new InstallFailedEventArgs((int)InstallFailedCode.BadMsi, "Msi Not Verified");
        }

        /// <summary>
        /// Raises Event
        /// </summary>
        protected void EventCouldNotVerifyMsi()
        {
            EventInstallFailure((int)InstallFailedCode.BadMsi, "Msi Not Verified");
        }

        /// <summary>
        /// Raises Event
        /// </summary>
        /// <param name="exitCode"></param>
        protected virtual void EventExitedWithErrorCode(int exitCode)
        {
            EventInstallFailure((int)InstallFailedCode.MsiReportError, string.Format("Exited with error code: {0}", exitCode));
        }

        /// <summary>
        /// Raises Event
        /// </summary>
        /// <param name="code">See InstallFailedCodes in core.</param>
        /// <param name="message">Message string from msi about failure (or process.).</param>
        protected void EventInstallFailure(int code, string message)
        {
            InstallFailedEventArgs eventArgs = new InstallFailedEventArgs(code, message);
            InstallFailed?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises Event
        /// </summary>
        /// <param name="code">See InstallFailedCodes in core.</param>
        /// <param name="message">Message string to send about completion.</param>
        protected void EventInstallCompleted(int code, string message)
        {
            InstallCompletedEventArgs eventArgs = new InstallCompletedEventArgs(code, message);
            InstallCompleted?.Invoke(this, eventArgs);
        }

        protected EventLogger logger;
        protected string installerPath;
        protected string installerArgs;

    }
}
