/*
 * Base for fetch tasks: subclasses supply Run, while Type and DeviceFamily are read from the
 * class's FetchTaskAttribute unless a subclass overrides them.
 */
using Pridanor.Agent.Core.Models;
using System;

namespace Pridanor.Agent.Core.Fetch.Tasks
{
    public abstract class FetchTaskBase : IFetchTask
    {
        public abstract FetchTaskResult Run();

        public virtual FetchTaskType Type => this.GetAttribute<FetchTaskAttribute>().Type;
        public virtual string DeviceFamily => this.GetAttribute<FetchTaskAttribute>().DeviceFamily;
        public virtual void Dispose() { }
    }
}
