/*
 * Tracks the fetch processes started for each session so they can be disposed together. Disposing
 * a session's SessionFetchProcesses disposes every FetchProcess in its list, which kills any that
 * are still running.
 */
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Fetch
{
    public class SessionFetchProcesses : ISessionResource
    {
        public string SessionId { get; private set; }
        public List<FetchProcess> Processes { get;  private set; }
        public SessionFetchProcesses(string sessionId)
        {
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId);
            SessionId = sessionId;
            Processes = new List<FetchProcess>();
        }

        public void Dispose()
        {
            foreach(FetchProcess process in Processes)
                process.Dispose();
        }
    }

    public class FetchProcessManager : SessionResourceCollection<SessionFetchProcesses>
    {        
        public void AddRunningProcess(string sessionId, FetchProcess fetchProcess)
        {
            // Appends without checking for duplicates, so a process added twice is disposed twice
            // when the session's entry is disposed.
            GetResource(sessionId, true).Processes.Add(fetchProcess);
        }
    }
}
