/*
 * Holds shared result codes and user-facing messages for installs and updates. Success is 1 and
 * every failure code is negative. Two message constants are format strings that take one argument
 * through string.Format.
 */
namespace Pridanor.Agent.Core.Utils
{
  public static class InstallHelper
  {
    public const int INSTALL_SUCCEEDED_CODE = 1;
    public const int INSTALL_DOWNLOAD_FAILED_CODE = -2;
    public const int INSTALL_COULD_NOT_VERIFY_SIGNED_FILE_CODE = -3;
    public const int INSTALL_EXITED_WITH_ERROR_CODE = -4;
    public const int INSTALL_COULD_NOT_EXECUTE_INSTALLER_CODE = -5;
    public const int INSTALL_COULD_NOT_LOCATE_INSTALLER_CODE = -6;
    public const int INSTALL_ALREADY_INSTALLING_CODE = -10;
    /// <summary>
    /// This code pairs with FETCH_NOT_INSTALLED_MESSAGE. Unlike the other codes, its name lacks the
    /// _CODE suffix.
    /// </summary>
    public const int FETCH_NOT_INSTALLED = -11;

    public const string INSTALL_SUCCEEDED_MESSAGE =
      "Install Succeeded!";

    public const string INSTALL_DOWNLOAD_FAILED_MESSAGE =
      "The installer could not be downloaded. Please check your Internet connection.";

    public const string INSTALL_COULD_NOT_VERIFY_SIGNED_FILE_MESSAGE =
      "The signature of the installer could not be verified.";

    /// <summary>
    /// {0} takes the installer's exit code. For example, string.Format with 5 yields "The installer
    /// exited with error code 5."
    /// </summary>
    public const string INSTALL_EXITED_WITH_ERROR_MESSAGE_FORMAT =
      "The installer exited with error code {0}.";

    public const string INSTALL_COULD_NOT_EXECUTE_INSTALLER_MESSAGE =
      "The installer could not be executed.";

    /// <summary>
    /// {0} takes the location that was searched for the installer.
    /// </summary>
    public const string INSTALL_COULD_NOT_LOCATE_INSTALLER_FORMAT =
      "The installer could not be found at {0}.";

    public const string INSTALL_ALREADY_INSTALLING_MESSAGE =
      "Another installation is already in progress.";

    /// <summary>
    /// This message has no numeric code of its own. It reports a step partway through an install,
    /// not a final result.
    /// </summary>
    public const string INSTALL_DOWNLOAD_FINISHED_MESSAGE =
      "The installer has finished downloading.";

    public const string INSTALL_IN_PROGRESS_MESSAGE =
      "The installer is running.  Please re-authenticate the domain.";
    
    /// <summary>
    /// This message and the two that follow have no matching numeric code in this class. Each
    /// covers a mismatch between the requested operation and the current install state.
    /// </summary>
    public const string INSTALL_PRODUCT_ALREADY_INSTALLED = 
      "The product is already installed. Try running an update instead.";

    public const string UPDATE_WHEN_PRODUCT_NOT_INSTALLED =
      "The product is not installed.  Try installing first.";
    
    public const string UPDATE_WHEN_SAME_OR_NEWER_VERSION_ALREADY_INSTALLED =
      "A newer, or equivalent, version is already installed";

    public const string FETCH_NOT_INSTALLED_MESSAGE = "Fetch is not installed.";
  }
}
