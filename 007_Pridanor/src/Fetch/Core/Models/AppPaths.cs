/*
 * Holds three directory paths fixed at construction behind private setters; the logs path is
 * optional and stays null when omitted.
 */
namespace Pridanor.Fetch.Core.Models
{
    public class AppPaths
    {
        public string ExecutingDirectory { get; private set; }
        public string ResourcesDirectory { get; private set; }
        public string LogsDirectory { get; private set; }

        public AppPaths(string executionDirectory, string resourcesDirectory, string logsDirectory = null)
        {
            ExecutingDirectory = executionDirectory;
            ResourcesDirectory = resourcesDirectory;
            LogsDirectory = logsDirectory;
        }
    }
}
