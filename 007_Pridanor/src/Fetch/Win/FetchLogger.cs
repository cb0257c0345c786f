/*
 * Records each entry twice under one lock: as a dictionary in an in-memory list that GetLogs
 * copies out, and as a text line appended to the log file.
 */
using Pridanor.Fetch.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Pridanor.Fetch.Win
{
    /// <summary>
    /// Appends log entries to Pridanor.Fetch.log in the logs directory and keeps them for GetLogs.
    /// </summary>
    public class FetchLogger : ILogger
    {
        private readonly object _lock = new object();
        private readonly List<Dictionary<string, object>> _logs = new List<Dictionary<string, object>>();
        private readonly string _logFile;

        public FetchLogger(string logsDirectory)
        {
            // CreateDirectory does nothing if the folder already exists, so the constructor can be
            // called for a directory that is already there.
            Directory.CreateDirectory(logsDirectory);
            _logFile = Path.Combine(logsDirectory, "Pridanor.Fetch.log");
        }

        public Dictionary<string, object>[] GetLogs()
        {
            // ToArray copies the list under the lock, so a caller can iterate the result while
            // other threads keep writing. The dictionaries in the copy are the same objects as in
            // the list.
            lock (_lock) { return _logs.ToArray(); }
        }

        public void WriteError(string error, Exception ex = null)
        {
            // String concatenation calls the exception's ToString, which puts its type, message
            // and stack trace on the line after the text.
            Write("Error", ex == null ? error : error + Environment.NewLine + ex);
        }

        public void WriteInfo(string message)
        {
            Write("Information", message);
        }

        public void WriteWarning(string message)
        {
            Write("Warning", message);
        }

        public void WriteDebug(string message)
        {
            Write("Debug", message);
        }

        private void Write(string level, string message)
        {
            var now = DateTime.UtcNow;
            lock (_lock)
            {
                // "id" is the count before the add, so entries are numbered 0, 1, 2 in write
                // order. The escaped colons and InvariantInfo keep the UTC stamp in the same form
                // under any culture.
                _logs.Add(new Dictionary<string, object>
                {
                    { "id", _logs.Count },
                    { "time_written_utc", now.ToString("yyyy-MM-ddTHH\\:mm\\:ssZ", DateTimeFormatInfo.InvariantInfo) },
                    { "level", level },
                    { "message", message }
                });
                // Only IOException is caught here. The entry is already in the list at this point,
                // so a failed file write still leaves it visible to GetLogs.
                try
                {
                    File.AppendAllText(_logFile, $"{now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
