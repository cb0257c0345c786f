using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Result codes of an install, as codes of <see cref="InstallHelper"/>.
    /// </summary>
    public enum InstallErrorCode
    {
        Success = InstallHelper.INSTALL_SUCCEEDED_CODE,
        CouldNotDownloadInstaller = InstallHelper.INSTALL_DOWNLOAD_FAILED_CODE,
        CouldNotExecuteInstaller = InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE
    }

    /// <summary>
    /// Failure codes of <see cref="InstallerRunner"/>, as codes of <see cref="InstallHelper"/>.
    /// </summary>
    public enum InstallFailedCode
    {
        UnknownFailure = InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE,
        BadMsi = InstallHelper.INSTALL_COULD_NOT_VERIFY_SIGNED_FILE_CODE,
        MsiReportError = InstallHelper.INSTALL_EXITED_WITH_ERROR_CODE
    }
}
