namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Names shared by the Windows installer helpers.
    /// </summary>
    public static class CommonLiterals
    {
        public const string AgentName = "Pridanor Uploader";

        /// <summary>
        /// Ending of the msiexec log file names.
        /// </summary>
        public const string InstallerLogFileNamePart = "install.log";

        /// <summary>
        /// Marks the common name in a certificate subject.
        /// </summary>
        public const string CommonNameTextToFind = "CN=";
    }
}
