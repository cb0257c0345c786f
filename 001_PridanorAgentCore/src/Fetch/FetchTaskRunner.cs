/*
 * Runs the tasks the library lists for one device family and one task type, in the order the
 * library returns them, and collects one result per task.
 */
using Pridanor.Agent.Core.Fetch.Tasks;
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Fetch
{
    public class FetchTaskRunner
    {
        private string deviceFamily;
        private IFetchTaskLibrary fetchTaskLibrary;

        public FetchTaskRunner(string deviceFamily, IFetchTaskLibrary fetchTaskLibrary)
        {
            deviceFamily.ThrowOnNullOrWhiteSpace(() => deviceFamily); // cannot run tasks without a device family

            fetchTaskLibrary.ThrowOnNull(() => fetchTaskLibrary); // cannot run tasks without task library

            this.deviceFamily = deviceFamily;
            this.fetchTaskLibrary = fetchTaskLibrary;
        }

        public IList<FetchTaskResult> RunFetchTasks(FetchTaskType typeFiler)
        {
            // The device family is fixed at construction; only the type filter changes between
            // calls.
            var tasks = fetchTaskLibrary.GeFetchTasks(deviceFamily, typeFiler);

            var results = new List<FetchTaskResult>();
            // Tasks run one after another on the calling thread. If a Run throws, the exception
            // propagates and the results gathered so far are lost.
            foreach (IFetchTask task in tasks)
            {
                var result = task.Run();
                results.Add(result);
            }

            return results;
        }

        private static IList<FetchTaskResult> RunTasks(IList<IFetchTask> tasks)
        {
            var results = new List<FetchTaskResult>();
            foreach (IFetchTask task in tasks)
            {
                var result = task.Run();
                results.Add(result);
            }

            return results;
        }
    }
}
