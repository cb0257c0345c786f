/*
 * Event payload carrying a name, an event id and an untyped data object.
 */
using System;

namespace Pridanor.Agent.Core.Models
{
    public class CallbackEventArgs : EventArgs
    {
        public string name { get; set; }
        public string eventId { get; set; }
        public object data { get; set; }
    }
}
