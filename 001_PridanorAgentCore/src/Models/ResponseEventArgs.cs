/*
 * Base event payload exposing a Response dictionary that only derived types set; it is a
 * serialized data member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Models
{
    [DataContract]
    public class ResponseEventArgs : System.EventArgs
    {
        [DataMember]
        public Dictionary<string, object> Response { get; protected set; }
    }
}
