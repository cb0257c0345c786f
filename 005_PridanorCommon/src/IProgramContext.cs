/*
 * Declares what code can ask of the running program: its names and temporary folder, session log
 * entries (each in a plain and a Sync form), typed named properties, resource strings with
 * optional format arguments, and a culture-change event.
 */
using System;

namespace Pridanor.Common
{
    /// <summary>
    /// Context information of the running program (name, folders, session log, properties, resources).
    /// </summary>
    public interface IProgramContext
    {
        string ApplicationName { get; }
        string ApplicationTitle { get; }
        string TemporaryFolderPath { get; }

        void AddSessionLogEntry(LogEntry logEntry);
        void AddSessionLogEntry(string message);
        void AddSessionLogEntrySync(LogEntry logEntry);
        void AddSessionLogEntrySync(string message);

        T Property<T>(string propertyName);
        bool HasProperty(string propertyName);

        string ResourceLookup(string resourceKey);
        string ResourceLookup(string resourceKey, params Object[] args);

        event EventHandler CultureChangedEvent;
    }
}
