namespace Pridanor.Agent.Core.Fetch
{
    /// <summary>
    /// Describes where the fetch tool is installed, its version, and whether it is installed and
    /// running.
    /// </summary>
    public interface IFetchHelper
    {
        string InstallLocation { get; }
        string Version { get; }
        string ProcessName { get; }
        bool IsFetchInstalled { get; }
        bool IsFetchRunning { get; }

        /// <summary>
        /// Retrieves the command lines arguments for launching fetch.
        /// </summary>
        /// <param name="fetchEvent">SessionEvent object.</param>
        /// <param name="version">The version.</param>
        /// <returns>A string of all command line arguments for launching fetch.</returns>
        string GetCommandLineArgs(FetchEvent fetchEvent, string version);
    }
}
