/*
 * Verifies and silently installs an MSI package: the file must exist, carry a valid Authenticode
 * signature, and be signed by a certificate whose common name matches one of two accepted
 * publisher strings before msiexec runs. StartInstall and the RunInstaller/VerifyInstaller
 * overrides all lead into VerifyMsi and RunMsi. RunMsi starts msiexec with no UI and verbose
 * logging to a local file, waits for it to exit, posts the exit code to the download URL, and then
 * raises a completion or failure event. Each failed verification check raises its own event and
 * returns false.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Win {
    public class MsiHelper : InstallerRunner {
        public const string PRIDANOR_MSI_COMMON_NAME1 = "Pridanor Inc.";
        public const string PRIDANOR_MSI_COMMON_NAME2 = "Pridanor, Inc.";
        /// <summary>
        /// msiexec returns 1618 when another installation is already running.
        /// EventExitedWithErrorCode gives this code its own failure event.
        /// </summary>
        public const int MSIEXEC_ERROR_INSTALL_IN_PROGRESS = 1618;
        private string TempInstallLocation = string.Empty;
        private DateTime currentDate;
        private string downloadUrl;

        private const string LOG_NAMETEMPLATE = "MsiInstall";
        private const string MsiExe = "msiexec.exe";
        /// <summary>
        /// These switches run an install with no user interface. The quoted package path is
        /// appended after them.
        /// </summary>
        private const string MsiExeLog = "/qn /i ";
        private const string MsiLogOption = "/l*v ";
        private const string RunMsiMessage = "Running msiexec {0}";
        private const string ErrorInstallingMessage = "Error installing the msi";
        private const string ErrorVerifyingMsi = "Error verifying the msi ";
        private const string IncorrectInstallerPathMessage = InstallHelper.INSTALL_COULD_NOT_LOCATE_INSTALLER_FORMAT;
        private const string ErrorNoCertificate = "No certificate found in ";
        private const string ErrorEvaluatingCert = "Error evaluating the certificate of ";

        /// <summary>
        /// Uses the current time and passes no extra installer arguments.
        /// </summary>
        public MsiHelper(string installerPath, string downloadUrl) : this(installerPath, downloadUrl, DateTime.Now, null) { }

        public MsiHelper(string installerPath, string downloadUrl, DateTime currentDate, string installerArgs) : base(installerPath, installerArgs) {
            this.downloadUrl = downloadUrl;
            this.currentDate = currentDate;
        }

        /// <summary>
        /// The nested try blocks report failures differently. An exception from msiexec is logged
        /// as an install error. One from verification, or from the inner catch's event call,
        /// reaches the outer catch and is reported as a verification failure. When VerifyMsi
        /// returns false nothing runs, because the failing check has already raised its event.
        /// </summary>
        public void StartInstall() {
            try {
                if (VerifyMsi()) {
                    try {
                        RunMsi();
                    } catch (Exception ex) {
                        logger.WriteError(ErrorInstallingMessage, ex);
                        EventInstallFailure((int)SetupError.ERROR_CREATING_DIALOG, "Exception during install process");
                    }
                }
            } catch (Exception ex) {
                logger.WriteError(ErrorVerifyingMsi, ex);
                EventCouldNotVerifyMsi();
            }
        }

        protected override bool RunInstaller() {
            return RunMsi();
        }

        protected override bool VerifyInstaller() {
            return VerifyMsi();
        }

        private bool RunMsi() {
            var installerFileName = FileHelper.GetFileName(installerPath);
            // The log file name is built from a template, the installer's file name and a suffix.
            // The returned path is passed to /l*v.
            var logFilePath = FileHelper.EnsureLocalLogFileExists(
                                FileHelper.BuildFileName(LOG_NAMETEMPLATE, 
                                                         installerFileName, 
                                                         CommonLiterals.InstallerLogFileNamePart));
            // For example, installer C:\t\a.msi and log C:\l\x.log give /qn /i "C:\t\a.msi" /l*v
            // "C:\l\x.log". The quotes keep paths with spaces as single arguments.
            var arguments = $"{MsiExeLog}\"{installerPath}\" {MsiLogOption}\"{logFilePath}\"";

            logger.WriteInfo(string.Format(RunMsiMessage, arguments));
            Process installer = Process.Start(new ProcessStartInfo {
                FileName = MsiExe,
                Arguments = arguments
            });

            // This waits with no timeout, so the exit code is available before anything is
            // reported.
            installer.WaitForExit();
            int exitCode = installer.ExitCode;
            // Install data is posted on both success and failure, before either event is raised.
            SendInstallData(exitCode, arguments);
            if (exitCode == 0) {
                // Install worked
                EventInstallCompleted(1, $"{CommonLiterals.AgentName} install completed");
            } else {
                // Install failed
                EventExitedWithErrorCode(installer.ExitCode);
            }

            return exitCode == 0;
        }

        /// <summary>
        /// Adds the exit code to the parameters built from the command line and posts them to
        /// downloadUrl, waiting up to five seconds. Any exception is swallowed, so reporting cannot
        /// change the install result.
        /// </summary>
        private void SendInstallData(int exitCode, string commandLine) {
            try {
                var completedData = DataPostHelper.GetWinParameters(commandLine, $"{CommonLiterals.AgentName} install");
                completedData.Add(nameof(exitCode), exitCode);
                // The sender will wait synchronously but wait here so that in the post msis install process the data doesn't write to the same log file
                DataPostHelper.SendMessage(completedData, downloadUrl, logger).Wait(TimeSpan.FromSeconds(5));
            } catch (Exception) { }
        }

        /// <summary>
        /// Checks run in order: existence, signature validity, then publisher name. The first one
        /// that fails raises its event and stops the rest.
        /// </summary>
        private bool VerifyMsi() {
            // Verify that the msi exists on this computer
            if (!FileHelper.FileExists(installerPath)) {
                EventInstallFailure((int)SetupError.BAD_SOURCE_PATH, string.Format(IncorrectInstallerPathMessage, installerPath));
                return false;
            }

            // Verify that the msi signature is valid
            if (!IsMsiSignatureValid()) {
                // Signature was invalid
                EventCouldNotVerifyMsi();
                return false;
            }

            // Verify that the msi was signed with a certificate containing the common name
            // "Pridanor Inc." (or "Pridanor, Inc.").
            if (!IsSignedWithCommonName()) {
                // Certificate wasn't from Pridanor Inc.
                EventCouldNotVerifyMsi();
                return false;
            }
            return true;
        }

        private bool IsMsiSignatureValid() {
            string error;
            // On failure, the error text from the signature check is logged together with the
            // installer path.
            bool result = AuthenticodeUtil.CheckSignature(IntPtr.Zero, installerPath, false, out error);
            if (!result) {
                // Log error to event logs
                var errorToLog = $"{ErrorVerifyingMsi}{installerPath}: error: {error}";
                logger.WriteError(errorToLog);
            }
            return result;
        }

        private bool IsSignedWithCommonName() {
            string error;
            try {
                // Get the certificate for the msi
                var jointCert = new X509Certificate2(installerPath);

                if (jointCert == null) {
                    error = $"{ErrorNoCertificate}{installerPath}";
                    logger.WriteError(error);

                    return false;
                }

                // Format(false) puts the whole subject on one line with ", " between attributes,
                // which the common-name parser relies on.
                var certificateSubject = jointCert.SubjectName.Format(false);
                var commonName = GetCommonNameFromSubjectName(certificateSubject);
                // This is a case-sensitive match against either accepted spelling. A null common
                // name matches neither.
                return (string.Compare(PRIDANOR_MSI_COMMON_NAME1, commonName) == 0) ||
                       (string.Compare(PRIDANOR_MSI_COMMON_NAME2, commonName) == 0);
            } catch (Exception ex) {
                error = $"{ErrorEvaluatingCert}{installerPath}";
                logger.WriteError(error, ex);
                return false;
            }
        }

        //Based on this example
        //https://stackoverflow.com/questions/1318750/get-attribute-to-retrieve-common-name-from-an-x-509-distinguished-name
        private static string GetCommonNameFromSubjectName(string certificateSubject) {
            // Stays null when the marker is not found in the subject.
            string commonName = null;
            const string startMarkText = CommonLiterals.CommonNameTextToFind;
            var startInfo = certificateSubject.IndexOf(startMarkText);
            if (startInfo >= 0) {
                // locate the common name part after "CN="
                commonName = certificateSubject.Substring(startInfo + startMarkText.Length);

                // the common name ends where the next attribute starts, or a quoted one at its closing mark
                var endInfo = commonName[0] == '"' ? commonName.IndexOf('"', 1) + 1 : commonName.IndexOf(", ");
                if (endInfo > 0) {
                    commonName = commonName.Substring(0, endInfo);
                }

                // remove the quotation marks around the common name
                if (commonName[0] == '"' && commonName[commonName.Length - 1] == '"') {
                    commonName = commonName.Substring(1, commonName.Length - 2);
                }
            }
            return commonName;
        }

        /// <summary>
        /// Code 1618 becomes SETUP_NOT_ALLOWED with a readable message. Every other nonzero code
        /// becomes ERROR_SHELLEXEC_FAILED, with the code included in the message.
        /// </summary>
        protected override void EventExitedWithErrorCode(int exitCode) {
            //Provide better description for common exit codes
            if (exitCode == MSIEXEC_ERROR_INSTALL_IN_PROGRESS) {
                EventInstallFailure((int)SetupError.SETUP_NOT_ALLOWED, $"{CommonLiterals.AgentName} installation already in progress. (1618)");
                return;
            }
            EventInstallFailure((int)SetupError.ERROR_SHELLEXEC_FAILED, string.Format(CommonLiterals.AgentName + " installation failed: exitCode: {0}", exitCode));
        }
    }
}
