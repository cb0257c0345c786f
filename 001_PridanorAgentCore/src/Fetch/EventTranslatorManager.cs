
/*
 * Holds at most one event translator per session, each created from that session's aggregator and
 * response adapter.
 */
namespace Pridanor.Agent.Core.Fetch
{
    public class EventTranslatorManager : SessionResourceCollection<EventTranslator>
    {
        public void AddTranslator(IFetchEventAggregator aggregator, IResponseAdapter responseAdapter)
        {
            aggregator.ThrowOnNull(() => aggregator); // must have an aggregator
            responseAdapter.ThrowOnNull(() => responseAdapter); // must have a response adapter

            // Lookup and add happen under the same lock, so two concurrent calls for one session
            // create only one translator. A later call for a session that already has one keeps
            // the first translator and ignores the new adapter.
            lock (Lock)
            {
                var eventTranslator = GetResource(aggregator.SessionId, false);
                if(eventTranslator == null)
                {
                    eventTranslator = EventTranslator.Create(aggregator, responseAdapter);

                    AddResource(eventTranslator);
                }
            }
        }

        public EventTranslator GetEventTranslator(string sessionId)
        {
            return GetResource(sessionId, false);
        }
    }
}
