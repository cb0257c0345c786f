/*
 * Log-entry event payload. Create rejects a blank message and pairs it with an EventLogEntryType.
 * IsError is true only for the Error type, not for warnings or audit failures.
 */
using System;
using System.Diagnostics;
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Models
{
    public class LogItemAddedEventArgs : EventArgs
    {
        public static LogItemAddedEventArgs Create(string message, EventLogEntryType entryType)
        {
            message.ThrowOnNullOrWhiteSpace(() => message);

            return new LogItemAddedEventArgs()
            {
                EntryType = entryType,
                Message = message
            };
        }

        public EventLogEntryType EntryType{ get; set; }
        public string Message { get; set; }
        public bool IsError { get { return EntryType == EventLogEntryType.Error; } }
    }
}
