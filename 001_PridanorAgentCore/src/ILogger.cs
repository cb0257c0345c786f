using System;
using System.Collections.Generic;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core
{
  /// <summary>
  /// Reads and captures of all of the Agent Logs.
  /// </summary>
  public interface ILogger
  {
    /// <summary>
    /// Raised whenever a log entry is added.
    /// </summary>
    event EventHandler<LogItemAddedEventArgs> LogItemAdded;

    /// <summary>
    /// Gets the logs.
    /// </summary>
    /// <returns></returns>
    Dictionary<string, object>[] GetLogs();

    /// <summary>
    /// Writes an error.
    /// </summary>
    /// <param name="error">The error.</param>
    /// <param name="ex">The ex.</param>
    void WriteError(string error, Exception ex = null);

    /// <summary>
    /// Writes an information message.
    /// </summary>
    /// <param name="message">The message.</param>
    void WriteInfo(string message);

    /// <summary>
    /// Writes an warning.
    /// </summary>
    /// <param name="message">The message.</param>
    void WriteWarning(string message);
  }
}
