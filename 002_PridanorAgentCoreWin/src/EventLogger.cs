using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Writes log entries to the Windows Application event log under one source, set once per
    /// program with SetSource, and reads that source's entries back.
    /// </summary>
    public class EventLogger : ILogger
    {
        private const string LogName = "Application";

        private static string eventSource = Assembly.GetCallingAssembly().GetName().Name;

        public static void SetSource(string source)
        {
            source.ThrowOnNullOrWhiteSpace(() => source);
            eventSource = source;
        }

        public event EventHandler<LogItemAddedEventArgs> LogItemAdded;

        public void WriteInfo(string message)
        {
            Write(message, EventLogEntryType.Information);
        }

        public void WriteWarning(string message)
        {
            Write(message, EventLogEntryType.Warning);
        }

        public void WriteError(string error, Exception ex = null)
        {
            if (error.IsNullOrWhiteSpace() && ex == null)
                return;

            var builder = new StringBuilder();
            builder.AppendFormat("Error: {0}", error);
            if (ex != null)
            {
                builder.AppendLine();
                builder.AppendLine(ex.ToString());
            }
            Write(builder.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// The entries this source wrote, oldest first; ids are positions in the list.
        /// </summary>
        public Dictionary<string, object>[] GetLogs()
        {
            var logs = new List<Dictionary<string, object>>();
            try
            {
                using (var eventLog = new EventLog(LogName))
                {
                    var entries = eventLog.Entries.Cast<EventLogEntry>().Where(e => e.Source == eventSource).ToList();
                    for (int i = 0; i < entries.Count; i++)
                    {
                        logs.Add(new Dictionary<string, object>
                        {
                            { "id", i },
                            { "time_written_utc", entries[i].TimeWritten.ToUniversalTime().ToString("yyyy-MM-ddTHH\\:mm\\:ssZ", DateTimeFormatInfo.InvariantInfo) },
                            { "level", entries[i].EntryType.ToString() },
                            { "message", entries[i].Message }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to read the event log: " + e.Message);
            }
            return logs.ToArray();
        }

        private void Write(string message, EventLogEntryType entryType)
        {
            if (message.IsNullOrWhiteSpace())
                return;

            try
            {
                EventLog.WriteEntry(eventSource, message, entryType);
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to write to the event log: " + e.Message);
                Console.WriteLine(message);
            }

            LogItemAdded?.Invoke(this, LogItemAddedEventArgs.Create(message, entryType));
        }
    }
}
