/*
 * Immutable description of a running process, fixed at construction.
 */
using Pridanor.Agent.Core.Models;
using System;

namespace Pridanor.Agent.Core.Models
{
    public class ProcessInfo
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string ExecutablePath { get; private set; }
        public string CommandLine { get; private set; }

        public ProcessInfo(int id, string name, string description, string executablePath, string commandLine)
        {
            // Zero and negative ids are rejected with ArgumentException, and the name must not be
            // blank. Description, executable path and command line may be null or empty.
            if (id <= 0) throw new ArgumentException("must be greater than 0", "id"); // invalid process id

            name.ThrowOnNullOrWhiteSpace(() => name); // name is always required

            Id = id;
            Name = name;
            Description = description;
            ExecutablePath = executablePath;
            CommandLine = commandLine;
        }
    }
}
