/*
 * Result of a process search: the fields of a ProcessInfo copied out, alongside the filter item
 * that matched it.
 */
namespace Pridanor.Agent.Core.Models
{
    public class ProcessSearchResult
    {
        public int id { get; private set; }

        public string name { get; private set; }

        public string description { get; private set; }

        public string executablePath { get; private set; }

        public string commandLine { get; private set; }

        public ProcessFilterItem filter { get; private set; }

        /// <summary>
        /// Both arguments are required. The filter is kept by reference while the five process
        /// fields are copied, so later changes to the ProcessInfo do not show up here.
        /// </summary>
        public ProcessSearchResult(ProcessFilterItem filter, ProcessInfo processInfo)
        {
            filter.ThrowOnNull(() => filter); // cannot make a ProcessSearchResult witout a filter criteria
            processInfo.ThrowOnNull(() => processInfo); // cannot make a ProcessSearchResult witout a process info object

            this.filter = filter;
            id = processInfo.Id;
            name = processInfo.Name;
            description = processInfo.Description;
            executablePath = processInfo.ExecutablePath;
            commandLine = processInfo.CommandLine;
        }
    }
}
