/*
 * Message shape pairing a name with a string-keyed dictionary of parameter values.
 */
using System.Collections.Generic;

namespace Pridanor.Agent.Models
{
    public class SocketMessage
    {
        public string name { get; set; }
        public Dictionary<string, object> parameters { get; set; }
    }
}
