using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;

namespace Pridanor.Agent.Core.Win.Fetch
{
    /// <summary>
    /// Collects the fetch tasks of this assembly once, on first query, and filters them by device
    /// family and task type.
    /// </summary>
    public class WinFetchTaskLibrary : IFetchTaskLibrary
    {
        private List<IFetchTask> fetchTasks;
        private IUnityContainer container;

        public WinFetchTaskLibrary(IUnityContainer container)
        {
            ObjectExtensions.ThrowOnNull(container, () => container);
            this.container = container;
        }

        public IList<IFetchTask> GeFetchTasks(string deviceFamily, FetchTaskType taskType)
        {
            if (this.fetchTasks == null)
            {
                this.fetchTasks = Assembly.GetExecutingAssembly().GetTypes()
                    .Where(type => type.GetCustomAttributes(typeof(FetchTaskAttribute), true).Length > 0)
                    .Select(type => container.Resolve(type) as IFetchTask)
                    .Where(task => task != null)
                    .ToList();
            }

            return this.fetchTasks.Where(x => x.DeviceFamily.Equals(deviceFamily, StringComparison.CurrentCultureIgnoreCase)
                                   && x.Type == taskType).ToList();
        }
    }
}
