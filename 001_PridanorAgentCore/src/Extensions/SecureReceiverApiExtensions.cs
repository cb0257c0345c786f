/*
 * Extension that builds a dictionary of two fixed entries for a ReceiverCommunicationException,
 * which FetchCommandBase posts when a request times out.
 */
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Extensions
{
    using Receiver.Secure;

    public static class SecureReceiverApiExtensions
    {
        public static Dictionary<string, object> LogParameters(this ReceiverCommunicationException d)
        {
            return new Dictionary<string, object>
            {
                { "d1", "ReceiverCommunicationException" },
                { "d2", "1022" }
            };
        }
    }
}
