using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Utils
{
    public interface IProcessHelper
    {
        /// <summary>
        /// Returns false when no information for the process is available; processInfo is not
        /// usable then.
        /// </summary>
        bool TryGetProcessInfo(int processId, out ProcessInfo processInfo);
        /// <summary>
        /// Makes an API call to Windows Service to kill the specified process.
        /// </summary>
        /// <param name="processId">Process ID to kill.</param>
        /// <returns>True if successful, otherwise false.</returns>
        bool TryKillProcessAsService(int processId);
        /// <summary>
        /// Gets a list of the current system processes.
        /// </summary>
        /// <returns>An array of SimpleProcessInfo, each containing a process ID and name.</returns>
        SimpleProcessInfo[] GetRunningProcesses();
    }
}
