/*
 * Class-level attribute that tags a fetch task with the device family and the task type that
 * FetchTaskBase reports for it.
 */
using System;

namespace Pridanor.Agent.Core.Fetch.Tasks
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FetchTaskAttribute : Attribute
    {
        public string DeviceFamily { get; set; }
        public FetchTaskType Type { get; set; }

        public FetchTaskAttribute(string deviceFamily, FetchTaskType type)
        {
            DeviceFamily = deviceFamily;
            Type = type;
        }
    }
}
