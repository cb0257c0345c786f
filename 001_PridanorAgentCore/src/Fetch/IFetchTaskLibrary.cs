/*
 * Supplies the fetch tasks registered for a device family and task type.
 */
using System.Collections.Generic;
using Pridanor.Agent.Core.Fetch.Tasks;

namespace Pridanor.Agent.Core.Fetch
{
    public interface IFetchTaskLibrary
    {
        IList<IFetchTask> GeFetchTasks(string deviceFamily, FetchTaskType taskType);
    }
}
