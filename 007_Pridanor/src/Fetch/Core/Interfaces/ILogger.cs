/*
 * Logging at error, info, warning and debug levels, with an optional exception on errors and
 * stored entries returned as dictionaries.
 */
using System;
using System.Collections.Generic;

namespace Pridanor.Fetch.Core.Interfaces
{
    public interface ILogger
    {
        Dictionary<string, object>[] GetLogs();
        void WriteError(string error, Exception ex = null);
        void WriteInfo(string message);
        void WriteWarning(string message);
        void WriteDebug(string message);
    }
}
