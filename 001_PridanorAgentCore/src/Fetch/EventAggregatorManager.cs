/*
 * Keeps one fetch event aggregator per session and builds each one on demand through the Unity
 * container.
 */
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;
using Unity;
using Unity.Resolution;

namespace Pridanor.Agent.Core.Fetch
{
    public class EventAggregatorManager : SessionResourceCollection<IFetchEventAggregator>
    {
        private IUnityContainer container;

        /// <summary>
        /// The fetch command of each session that took its aggregator last, read and written under Lock.
        /// </summary>
        public Dictionary<string, object> LastFetchCommands { get; } = new Dictionary<string, object>();

        public EventAggregatorManager(IUnityContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// This is the factory the base collection calls. The ParameterOverride feeds the session
        /// id into the aggregator's constructor parameter named sessionId, so the resolved type
        /// must keep that parameter name.
        /// </summary>
        protected override IFetchEventAggregator CreateObject(string sessionId)
        {
            return container.Resolve<IFetchEventAggregator>(new ParameterOverride("sessionId", sessionId));
        }

        public IFetchEventAggregator GetEventAggregator(string sessionId)
        {
            return GetResource(sessionId, true);
        }
    }
}
