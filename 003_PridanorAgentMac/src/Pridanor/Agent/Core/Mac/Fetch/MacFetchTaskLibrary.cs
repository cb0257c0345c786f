/*
 * Finds fetch tasks by scanning the executing assembly once for types marked with
 * FetchTaskAttribute, resolving each through the Unity container and caching the instances. The
 * first GeFetchTasks call triggers that load, and every call then filters the cache by device
 * family and task type.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;

namespace Pridanor.Agent.Core.Mac.Fetch
{
    public class MacFetchTaskLibrary :  IFetchTaskLibrary
    {
        #region Fields
        private List<IFetchTask> fetchTasks;
        private IUnityContainer container;
        private bool isLoaded;
        #endregion Fields

        #region Constructors
        public MacFetchTaskLibrary(IUnityContainer container)
        {
            this.ThrowOnNull(() => container);
            this.container = container;
            this.fetchTasks = new List<IFetchTask>();
        }
        #endregion

        #region Public Interface
        public IList<IFetchTask> GeFetchTasks(string deviceFamily, FetchTaskType taskType)
        {
            this.LoadTasks();            
            // Device family is compared ignoring case under the current culture. Each call returns
            // a new list, but the task instances in it are shared between calls.
            return this.fetchTasks.Where(x => x.DeviceFamily.Equals(deviceFamily, StringComparison.CurrentCultureIgnoreCase)
                                   && x.Type == taskType).ToList();
        }
        #endregion

        #region Methods
        private void AddFetchTask(IFetchTask fetchTask)
        {
            this.fetchTasks.Add(fetchTask);
        }

        private void LoadTasks()
        {
            if (this.isLoaded)
                return;


            // The flag is set before scanning, so a scan that throws is not retried on later
            // calls.
            this.isLoaded = true;

            var runtimeType = Assembly.GetExecutingAssembly();

            List<Type> fetchTaskTypes = new List<Type>();

            foreach (var type in runtimeType.GetTypes())
            {
                // Passing true also matches types that inherit the attribute from a base class.
                var fetchTaskAttrs = type.GetCustomAttributes(typeof(FetchTaskAttribute), true);
                if (fetchTaskAttrs.Length > 0)
                {
                    fetchTaskTypes.Add(type);
                }
            }

            foreach(var type in fetchTaskTypes)
            {
                // A resolved object that is not an IFetchTask becomes null through the as cast and
                // is skipped.
                var fetchTask = type != null ? container.Resolve(type) as IFetchTask : null;

                if (fetchTask != null)
                    this.AddFetchTask(fetchTask);
            }
        }
        #endregion
    }
}
