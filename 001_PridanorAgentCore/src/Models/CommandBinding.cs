/*
 * Ties a command name to a session and a response format, plus a subtype that also names an event
 * to fetch. Every constructor rejects null or whitespace identifiers. The subtype defaults to
 * JSON-as-text output, where the base type defaults to a single value.
 */
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Models
{
    public class CommandBinding
    {
        /// <summary>
        /// The setters are protected, so only derived bindings can reassign these values after
        /// construction.
        /// </summary>
        public string SessionId { get; protected set; }
        public string CommandName { get; protected set; }
        public CommandResponseFormat ResponseFormat { get; protected set; }

        public CommandBinding(
            string sessionId, 
            string commandName,
            CommandResponseFormat responseFormat = CommandResponseFormat.SingleValue)
        {
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId);
            commandName.ThrowOnNullOrWhiteSpace(() => commandName);

            SessionId = sessionId;
            CommandName = commandName;
            ResponseFormat = responseFormat;
        }
    }

    public class FetchEventCommandBinding : CommandBinding
    {
        public string EventName { get; private set; }

        public FetchEventCommandBinding(
            string sessionId, 
            string commandName,
            string eventName,
            CommandResponseFormat responseFormat = CommandResponseFormat.JsonAsText)
            : base(sessionId, commandName, responseFormat)
        {
            eventName.ThrowOnNullOrWhiteSpace(() => eventName);

            EventName = eventName;
        }
    }
}
