using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Pridanor.Common;

namespace Pridanor.Client.Common
{
    /// <summary>
    /// The application log: one XML LogEntry a line in AppLog_yyyy-MM-dd.log of the folder given to
    /// Initialize. Entries logged before Initialize go to the trace listeners only.
    /// </summary>
    public static class AppLogger
    {
        private static readonly object m_lock = new object();
        private static string m_folderPath = null;

        public static void Initialize(string folderPath)
        {
            lock (m_lock)
            {
                m_folderPath = folderPath;
            }
        }

        /// <summary>
        /// Logs the entry on a thread-pool thread.
        /// </summary>
        public static void AddAppLogEntry(LogEntry logEntry)
        {
            ThreadPool.QueueUserWorkItem(state => AddAppLogEntrySync(logEntry));
        }

        public static void AddAppLogEntry(string message)
        {
            AddAppLogEntry(new LogEntry(LogEntryCategory.Information, message));
        }

        public static void AddAppLogEntrySync(string message)
        {
            AddAppLogEntrySync(new LogEntry(LogEntryCategory.Information, message));
        }

        public static void AddAppLogEntrySync(LogEntry logEntry)
        {
            string line = logEntry.ToXml().OuterXml;
            lock (m_lock)
            {
                if (m_folderPath == null)
                {
                    Trace.WriteLine(line);
                    return;
                }
                string filePath = Path.Combine(m_folderPath, string.Format("AppLog_{0:yyyy-MM-dd}.log", DateTime.Now));
                File.AppendAllText(filePath, line + Environment.NewLine);
            }
        }
    }
}
