/*
 * Turns the fetch events raised by one session's aggregator into responses sent through a response
 * adapter. Create builds the translator and then subscribes it to the aggregator's FetchEventFired
 * and ClientCallbackFired events. OnDisposed unsubscribes it and drops both references.
 */
using Pridanor.Agent.Core.Models;
using System;
using Pridanor.Agent.Core.Utils;
using Newtonsoft.Json.Linq;

namespace Pridanor.Agent.Core.Fetch
{
    public class EventTranslator : SessionResource
    {
        private IResponseAdapter responseAdapter;
        private IFetchEventAggregator eventAggregator;

        public EventHandler<EventArgs> FetchCompleted;

        private EventTranslator(string sessionId) : base(sessionId) { }

        public static EventTranslator Create(IFetchEventAggregator eventAggregator, IResponseAdapter responseAdapter)
        {
            eventAggregator.ThrowOnNull(() => eventAggregator); // cannot make event translator without event aggregator
            responseAdapter.ThrowOnNull(() => responseAdapter); // cannot make event translator without response adapter

            var eventTranslator = new EventTranslator(eventAggregator.SessionId)
            {
                eventAggregator = eventAggregator,
                responseAdapter = responseAdapter
            };
            // Hooking happens here rather than in OnInitialized. The base constructor calls
            // OnInitialized before the object initializer has set the aggregator and the adapter.
            eventTranslator.HookupFetchEvents();

            return eventTranslator;
        }

        protected override void OnInitialized() { }

        private void HookupFetchEvents()
        {
            if (eventAggregator == null) return;

            eventAggregator.FetchEventFired += OnFetchEvent;
            eventAggregator.ClientCallbackFired += OnClientCallback;
        }

        private void UnhookFetchEvents()
        {
            eventAggregator.FetchEventFired -= OnFetchEvent;
            eventAggregator.ClientCallbackFired -= OnClientCallback;
        }

        /// <summary>
        /// An exit event whose data is a JSON object with an errorCode key is sent as an error
        /// carrying only that data. Any other exit event is sent as done with the whole event.
        /// Every other event name is sent as an update.
        /// </summary>
        private void OnFetchEvent(object sender, FetchEventArgs e)
        {
            if (e.FetchEvent.eventName == "exit")
            {
                if (e.FetchEvent.data is JObject data && data.ContainsKey("errorCode"))
                {
                    responseAdapter.SendAsError(eventAggregator.SessionId, e.Name, e.FetchEvent.data);
                    return;
                }

                responseAdapter.SendAsDone(eventAggregator.SessionId, e.Name, e.FetchEvent);
                return;
            }

            responseAdapter.SendAsUpdate(eventAggregator.SessionId, e.Name, e.FetchEvent);
        }

        private void OnClientCallback(object sender, CallbackEventArgs e)
        {
            // FetchCompleted subscribers run before the done response for the callback is sent.
            FetchCompleted?.Invoke(this, new EventArgs());
            responseAdapter.SendAsDone(eventAggregator.SessionId, e.name, e.data);
        }

        protected override void OnDisposed()
        {
            UnhookFetchEvents();

            eventAggregator = null;
            responseAdapter = null;
        }
    }
}
