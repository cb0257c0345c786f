/*
 * Channel to the host agent: status updates from IStatusHandler plus cancellation, exit, result,
 * raw messages and replies keyed by event id.
 */
using System.Collections.Generic;

namespace Pridanor.Fetch.Core.Interfaces
{
    public interface IAgentCommunication : IStatusHandler
    {
        void Init(ILogger logger);
        void Cancel();
        bool IsCancelled { get; }
        void PostExitMessage(Dictionary<string, object> payload = null);
        void PostResultMessage(Dictionary<string, object> result);
        void PostMessage(Dictionary<string, object> data);
        void PostEventCallback(int eventId, object data);
    }
}
