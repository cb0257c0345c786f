/*
 * Holds the agent's working directory paths. They are set once in the constructor and are
 * read-only afterwards; the temp directory is the only optional one.
 */
using System.IO;

namespace Pridanor.Agent.Core.Models
{
    public class AppPaths
    {
        private string _tempDirectory;

        public string ExecutingDirectory { get; private set; }
        public string ResourcesDirectory { get; private set; }
        public string LogsDirectory { get; private set; }
        public string AllUsersSharedDirectory { get; private set; }

        public string TempDirectory
        {
            // A tempDir passed to the constructor wins; when it was null, each read falls back to
            // the system temp path.
            get { return _tempDirectory ?? Path.GetTempPath(); }
            private set { }
        }

        public AppPaths(
            string executionDirectory, 
            string resourcesDirectory, 
            string logsDirectory,
            string sharedDirectory,
            string tempDir = null)
        {
            ExecutingDirectory = executionDirectory;
            ResourcesDirectory = resourcesDirectory;
            LogsDirectory = logsDirectory;
            AllUsersSharedDirectory = sharedDirectory;
            _tempDirectory = tempDir;
        }
    }
}
