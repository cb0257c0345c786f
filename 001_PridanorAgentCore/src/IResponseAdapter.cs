using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;

namespace Pridanor.Agent.Core
{
  /// <summary>
  /// Adapts the chosen JSON-RPC framework to the format needed for the <see cref="IAgentApp"/>.
  /// </summary>
  public interface IResponseAdapter
  {
    /// <summary>
    /// Sends a command as done with the provided data.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="commandName">Name of the command.</param>
    /// <param name="data">The data.</param>
    void SendAsDone(string sessionId, string commandName, object data);
    /// <summary>
    /// Sends a command as done with the provided <see cref="CommandResult"/>.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="commandName">Name of the command.</param>
    /// <param name="commandResult">The <see cref="CommandResult"/>.</param>
    void SendAsDone(string sessionId, string commandName, CommandResult commandResult);
    /// <summary>
    /// Sends a command as update with the provided data.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="commandName">Name of the command.</param>
    /// <param name="data">The data.</param>                
    void SendAsUpdate(string sessionId, string commandName, object data);

    /// <summary>
    /// Sends the acknowledge a commamd was received.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="commandName">Name of the command.</param>
    void SendAsReceived(string sessionId, string commandName);

    /// <summary>
    /// Sends an error to the JSON-RPC consumer.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="commandName">Name of the command.</param>
    /// <param name="messages">The messages.</param>
    /// <param name="errorCode">The error code.</param>
    void SendError(string sessionId, string commandName, IList<string> messages, ResponseErrorCode errorCode);
    /// <summary>
    /// Sends an error to the JSON-RPC consumer.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="commandName">Name of the command.</param>
    /// <param name="message">The message.</param>
    /// <param name="errorCode">The error code.</param>
    void SendError(string sessionId, string commandName, string message, ResponseErrorCode errorCode);

    /// <summary>
    /// Sends the specified message and with the data as an error.
    /// </summary>
    /// <param name="sessionId">The session identifier.</param>
    /// <param name="commandName">Name of the command.</param>
    /// <param name="data">The data.</param>
    void SendAsError(string sessionId, string commandName, object data);
  }
}
