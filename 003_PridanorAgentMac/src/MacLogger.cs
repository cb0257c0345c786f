/*
 * Logs by writing each entry to the console as three labeled lines (Time, Level, Message) and
 * raising LogItemAdded, and reads entries back by parsing the stdout log file. When constructed
 * with consoleRedirect, the console's out and error writers point at append-mode files, so written
 * entries land in the same file GetLogs later reads. Reading splits that file wherever a line
 * starts with the Time label, and LogEntry.FromArray turns each slice back into fields. Errors
 * append the formatted exception chain, so one entry's message can span many lines.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Pridanor.Agent.Mac
{
    /// <summary>
    /// Writes log entries as three labeled lines to the console, which may be redirected to files,
    /// and reads entries back from the stdout log the console is redirected to.
    /// </summary>
    public class MacLogger : ILogger
    {
        /// <summary>
        /// This is also the file GetLogEntires reads back, which is how entries written through the
        /// redirected console become visible to GetLogs.
        /// </summary>
        private static string STANDARD_UPLOADER_OUT_LOG = "/Library/Logs/Pridanor/Web Uploader/Pridanor.Uploader.Mac/standard.out.log";    

        private static string STANDARD_UPLOADER_ERR_LOG = "/Library/Logs/Pridanor/Web Uploader/Pridanor.Uploader.Mac/standard.error.log";            

        private static string eventLogName =  Assembly.GetCallingAssembly().GetName().Name; 

        public MacLogger(bool consoleRedirect = false)
        {
            if (consoleRedirect)
            {
                try
                {
                    // Any failure, such as a missing folder, is swallowed and the console keeps its
                    // previous target.
                    Console.SetOut(GetStreamWriter(STANDARD_UPLOADER_OUT_LOG));
                    Console.SetError(GetStreamWriter(STANDARD_UPLOADER_ERR_LOG));
                }
                catch (Exception) { }
            }
        }

        private StreamWriter GetStreamWriter(string path)
        {
            // FileMode.Append creates the file if needed and writes after any existing content.
            var fs = new FileStream(path, FileMode.Append);
            StreamWriter writer = new StreamWriter(fs);

            // Make sure nothing's stuck in a buffer somewhere:
            writer.AutoFlush = true;
            return writer;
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

        /// <summary>
        /// Returns without writing only when both the text and the exception are missing. With an
        /// exception, the message is "Error: " plus the text, a line break, and then the formatted
        /// chain.
        /// </summary>
        public void WriteError(string error, Exception ex = null)
        {
            if (error.IsNullOrWhiteSpace() && ex == null)
                return;

            // for now just log the message

            var builder = new StringBuilder();
            builder.AppendFormat("Error: {0}", error);
            if (ex != null)
            {
                builder.AppendLine();
                builder.AppendLine(FormatException(ex));
            }            
            Write(builder.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// Each entry becomes a dictionary with id, time_written_utc, level and message. The id is
        /// the entry's zero-based position in the file, so it shifts if earlier entries are
        /// removed.
        /// </summary>
        public Dictionary<string, object>[] GetLogs()
        {
            var logs = new List<Dictionary<string, object>>();

            var logEntries = GetLogEntires();

            for (int i = 0; i < logEntries.Count; i++)
            {
                var entry = logEntries[i];
                var log = new Dictionary<string, object>();
                log.Add("id", i);
                log.Add("time_written_utc", entry.Time);
                log.Add("level", entry.Level);
                log.Add("message", entry.Message);
                logs.Add(log);
            }

            return logs.ToArray();
        }

        #region Private Methods
        private void Write(string message, EventLogEntryType entryType)
        {
            // don't log empty messages
            if (message.IsNullOrWhiteSpace())
                return;

            var entry = new LogEntry()
            {
                Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH\\:mm\\:ssZ", DateTimeFormatInfo.InvariantInfo),
                Level = entryType.ToString(),
                Message = message
            };

            // ToString already ends each of the three lines with a newline, so WriteLine leaves a
            // blank line after every entry; when read back, that blank line becomes part of the
            // message.
            Console.WriteLine(entry.ToString());
            // Listeners receive the raw message, not the labeled block.
            OnItemLogged(message, entryType);
        }

        private void OnItemLogged(string message, EventLogEntryType entryType)
        {
            if (LogItemAdded != null)
                LogItemAdded(this, LogItemAddedEventArgs.Create(message, entryType));
        }

        private static void ReportLoggingFailure(string errorMessage)
        {
            if (errorMessage.IsNullOrWhiteSpace())
                return;

            Console.WriteLine(errorMessage);

        }

        /// <summary>
        /// Appends ex.ToString(), then walks InnerException and writes each level under its own
        /// heading until the chain ends.
        /// </summary>
        private string FormatException(Exception ex)
        {
            if (ex == null)
                return "";

            var builder = new StringBuilder();

            if (ex != null)
            {
                builder.AppendLine("Exception:");
                builder.AppendLine(ex.ToString());

                var innerException = ex.InnerException;

                while (innerException != null)
                {
                    builder.AppendLine("Inner Exception:");
                    builder.AppendLine(innerException.ToString());
                    innerException = innerException.InnerException;
                }
            }

            return builder.ToString();
        }


        /// <summary>
        /// Encodes one entry as the labeled-line block and decodes it back; the offsets fix which
        /// line of a block holds each field.
        /// </summary>
        internal class LogEntry
        {
            internal const string TimeLabel = "Time: ";
            internal const string LevelLabel = "Level: ";
            internal const string MessageLabel = "Message: ";

            internal const int TimeLineOffset = 0;
            internal const int LevelLineOffset = 1;
            internal const int MessageLineOffset = 2;

            public string Time { get; set; }
            public string Level { get; set; }
            public string Message { get; set; }

            public override string ToString()
            {
                var builder = new StringBuilder();

                builder.AppendLine(string.Format("{0}{1}", TimeLabel, Time));
                builder.AppendLine(string.Format("{0}{1}", LevelLabel, Level));
                builder.AppendLine(string.Format("{0}{1}", MessageLabel, Message));

                return builder.ToString();
            }

            public static LogEntry FromArray(string[] logEntryArray)
            {
                if (logEntryArray.Length < 3)
                    throw new ArgumentException("log entry array is expected to be at least 3 lines", "logEntryLines");

                var entry = new LogEntry();


                entry.Time = ParseLogLine(TimeLabel, logEntryArray[TimeLineOffset]);
                entry.Level = ParseLogLine(LevelLabel, logEntryArray[LevelLineOffset]);

                var messageBuilder = new StringBuilder();

                int msgLine = LevelLineOffset + 1;
                while (msgLine < logEntryArray.Length)
                {
                    if (msgLine == LevelLineOffset + 1)
                    {
                        var messageLine = ParseLogLine(MessageLabel, logEntryArray[msgLine]);
                        messageBuilder.AppendLine(messageLine);
                    }
                    else
                        messageBuilder.AppendLine(logEntryArray[msgLine]);

                    msgLine++;
                }

                entry.Message = messageBuilder.ToString();


                return entry;
            }

            /// <summary>
            /// Throws when the label appears nowhere in the line; when it appears but not at the
            /// start, the line is returned whole.
            /// </summary>
            private static string ParseLogLine(string label, string logEntryLine)
            {   
                if (!logEntryLine.Contains(label))
                    throw new ArgumentException(string.Format("line expected to contain label {0}", label), "logEntryLine");

                if (!(string.IsNullOrEmpty(label)
                    || string.IsNullOrWhiteSpace(logEntryLine)
                    || !logEntryLine.StartsWith(label)))
                {
                    return logEntryLine.Substring(label.Length - 1); // -1 because we want to skip ":"
                }

                return logEntryLine;
            }
        }

   

    
        /// <summary>
        /// Any read or parse error is caught and printed, and the entries parsed before it are
        /// still returned, so a malformed block ends the listing at that point without discarding
        /// earlier entries.
        /// </summary>
        private List<LogEntry>  GetLogEntires()
        {
            var entires = new List<LogEntry>();
          
            try
            {
                string[] logLines; 
                int[] logEntryStartIndices;

                using (StreamReader logStreamReader = new StreamReader(STANDARD_UPLOADER_OUT_LOG))
                {
                    ComputeLogEntryIndices(logStreamReader, LogEntry.TimeLabel, out logLines, out logEntryStartIndices);
                }
                
                for (int i = 0; i < logEntryStartIndices.Length; i++)
                {
                    int startIndex = logEntryStartIndices[i];
                    int endIndex = (i + 1) == logEntryStartIndices.Length ? logLines.Length - 1 : logEntryStartIndices[i + 1];

                    var entryArray = SliceArray(logLines, startIndex,  endIndex - startIndex);

                    LogEntry entry = LogEntry.FromArray(entryArray);

                    entires.Add(entry);
                }
            }
            catch (Exception e)
            {
                // don't really care about any errors that occur while reading the log
                Console.WriteLine("failed to read log file, or log format was invalid");
                Console.WriteLine(e.Message);
            }

            return entires;

        }


        /// <summary>
        /// Reads every line into logLines and records the index of each line that starts with the
        /// delimiter. currentIndex starts at -1 and is bumped before each read, so the first line
        /// is index 0; lines before the first delimiter are kept but belong to no entry.
        /// </summary>
        private void ComputeLogEntryIndices(StreamReader logStream, string logEntryDelimiter, out string[] logLines, out int[] logEntryStartIndices)
        {            
            List<string> lines = new List<string>();
            List<int> startIndices = new List<int>();
            int currentIndex = -1;

            while (!logStream.EndOfStream)
            {
                currentIndex++;

                var line = logStream.ReadLine();

                if (line.StartsWith(logEntryDelimiter))
                {
                    startIndices.Add(currentIndex);
                }

                lines.Add(line);
            }

            logLines = lines.ToArray();
            logEntryStartIndices = startIndices.ToArray();
        }


        /// <summary>
        /// Copies length elements starting at index into a new array; Array.Copy throws if that
        /// range runs past the end.
        /// </summary>
        private static string[] SliceArray(string[] array, int index, int length)
        {
            var slice = new string[length];
            Array.Copy(array, index, slice, 0, length);
            return slice;
        }

        #endregion Private Methods    
    }
}
