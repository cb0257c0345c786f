using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Failures of an installer run, as codes of <see cref="InstallHelper"/>.
    /// </summary>
    public enum SetupError
    {
        ERROR_CREATING_DIALOG = InstallHelper.INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE,
        BAD_SOURCE_PATH = InstallHelper.INSTALL_COULD_NOT_LOCATE_INSTALLER_CODE,
        SETUP_NOT_ALLOWED = InstallHelper.INSTALL_ALREADY_INSTALLING_CODE,
        ERROR_SHELLEXEC_FAILED = InstallHelper.INSTALL_EXITED_WITH_ERROR_CODE
    }
}
