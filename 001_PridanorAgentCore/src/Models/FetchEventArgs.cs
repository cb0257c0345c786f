/*
 * Event payload pairing a session id and a name with a FetchEvent. The private constructor forces
 * creation through Create, which sets all three.
 */
using System;

namespace Pridanor.Agent.Core.Models
{
    public class FetchEventArgs : EventArgs
    {
        public static FetchEventArgs Create(string sessionId, string name, FetchEvent fetchEvent)
        {
            return new FetchEventArgs() {SessionId = sessionId, Name = name, FetchEvent = fetchEvent};
        }

        private FetchEventArgs()
        {
        }

        public string Name { get; set; }
        public string SessionId { get; set; }
        public FetchEvent FetchEvent { get; set; }
    }
}
