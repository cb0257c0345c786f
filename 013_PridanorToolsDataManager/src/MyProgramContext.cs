/*
 * Exposes the static Program and AppLogger members through the IProgramContext interface, so code
 * written against that interface can read application settings and resources, write log entries
 * and follow culture changes. Every member is an explicit interface implementation that forwards
 * to a static call, so it is reachable only through an IProgramContext reference. The class keeps
 * no state of its own, and all instances share Program's and AppLogger's state.
 */
using System;
using Pridanor.Client.Common;
using Pridanor.Common;

namespace Pridanor.Tools.DataManager {

    /// <summary>
    /// Interface for providing data management program context to utility based on Studio's data management functionality.
    /// </summary>
    internal class MyProgramContext : IProgramContext {

        #region IProgramContext

        string IProgramContext.ApplicationName {
            get { return Program.ApplicationName; }
        }

        string IProgramContext.ApplicationTitle {
            get { return Program.ApplicationTitle; }
        }

        string IProgramContext.TemporaryFolderPath {
            get { return Program.TemporaryFolderPath; }
        }

        void IProgramContext.AddSessionLogEntry(LogEntry logEntry) {
            AppLogger.AddAppLogEntry(logEntry);
        }

        void IProgramContext.AddSessionLogEntry(string message) {
            AppLogger.AddAppLogEntry(message);
        }

        void IProgramContext.AddSessionLogEntrySync(LogEntry logEntry) {
            AppLogger.AddAppLogEntrySync(logEntry);
        }

        void IProgramContext.AddSessionLogEntrySync(string message) {
            AppLogger.AddAppLogEntrySync(message);
        }

        T IProgramContext.Property<T>(string propertyName) {
            return Program.Property<T>(propertyName);
        }

        bool IProgramContext.HasProperty(string propertyName) {
            return Program.HasProperty(propertyName);
        }

        string IProgramContext.ResourceLookup(string resourceKey) {
            // Enum.Parse matches the string to a ResourceKeyTypes name case-sensitively. It throws
            // ArgumentException for an unknown name and ArgumentNullException for null, before any
            // lookup happens.
            return Program.ResourceLookup((ResourceKeyTypes) Enum.Parse(typeof(ResourceKeyTypes), resourceKey));
        }

        string IProgramContext.ResourceLookup(string resourceKey, params Object[] args) {
            // The key is parsed the same way as above, and args are passed on unchanged to
            // Program.ResourceLookup.
            return Program.ResourceLookup((ResourceKeyTypes) Enum.Parse(typeof(ResourceKeyTypes), resourceKey), args);
        }

        event EventHandler IProgramContext.CultureChangedEvent {
            // Handlers are attached to Program's static event, so they stay referenced there until
            // removed through this accessor or directly on Program.
            add { Program.CultureChangedEvent += value; }
            remove { Program.CultureChangedEvent -= value; }
        }

		#endregion

    }
}
