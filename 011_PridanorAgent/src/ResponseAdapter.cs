/*
 * Turns command outcomes into SocketResponse objects and passes each one, with a session id, to
 * the delegate given at construction. Each public method chooses one of four statuses: received,
 * update, done or error. Only SendAsDone with a CommandResult can mark data as not to be logged,
 * using its IsDataIncludedInLog value, and every other path passes true.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pridanor.Agent
{
    public class ResponseAdapter : IResponseAdapter
    {
        Action<string, SocketResponse, bool> send;

        /// <summary>
        /// The delegate is not checked here, so a null one fails only when a response is first
        /// sent.
        /// </summary>
        public ResponseAdapter(Action<string, SocketResponse, bool> sendDelegate)
        {
            this.send = sendDelegate;
        }

        /// <summary>
        /// Unlike SendError, this sends the data as given with error status instead of wrapping it
        /// in a message and code.
        /// </summary>
        public void SendAsError(string sessionId, string commandName, object data)
        {
            Send(sessionId, SocketResponse.Create(commandName, ResponseStatus.error, data));
        }

        public void SendError(string sessionId, string commandName, IList<string> messages, ResponseErrorCode errorCode)
        {
            // Messages are joined with commas, so ["a", "b"] becomes "a,b".
            Send(sessionId, SocketResponse.CreateError(commandName, string.Join(",", messages.ToArray()), (int)errorCode));
        }

        public void SendError(string sessionId, string commandName, string message, ResponseErrorCode errorCode)
        {
            Send(sessionId, SocketResponse.CreateError(commandName, message, (int)errorCode));
        }

        public void SendAsDone(string sessionId, string commandName, CommandResult commandResult)
        {
            Send(sessionId, SocketResponse.Create(commandName, ResponseStatus.done, commandResult.Data), commandResult.IsDataIncludedInLog);
        }

        public void SendAsDone(string sessionId, string commandName, object data)
        {
            Send(sessionId, SocketResponse.Create(commandName, ResponseStatus.done, data));
        }

        public void SendAsUpdate(string sessionId, string commandName, object data)
        {
            Send(sessionId, SocketResponse.Create(commandName, ResponseStatus.update, data));
        }

        public void SendAsReceived(string sessionId, string commandName)
        {
            Send(sessionId, SocketResponse.Create(commandName));
        }

        private void Send(string sessionId, SocketResponse response, bool isDataLogged = true)
        {
            send(sessionId, response, isDataLogged);
        }
    }
}
