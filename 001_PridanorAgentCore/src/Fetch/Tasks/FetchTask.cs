/*
 * Defines the phases in which a task runs, before or after a fetch and either always or only on
 * retry, and the disposable task contract whose Run returns a FetchTaskResult.
 */
using System;

namespace Pridanor.Agent.Core.Fetch.Tasks
{
    public enum FetchTaskType
    {
        Unknown = 0,
        PreFetchRunAlways = 1,
        PostFetchRunAlways = 2,
        PreFetchRunOnRetry = 3,
        PostFetchRunOnRetry = 4,
    }
    public interface IFetchTask : IDisposable
    {
        FetchTaskType Type { get; }
        string DeviceFamily { get; }
        FetchTaskResult Run();
    }
}
