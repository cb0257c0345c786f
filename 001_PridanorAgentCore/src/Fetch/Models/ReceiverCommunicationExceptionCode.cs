using Pridanor.Receiver.Secure;

namespace Pridanor.Agent.Core.Fetch.Models
{
    /// <summary>
    /// The ReceiverCommunicationException codes the receiver commands answer on their own.
    /// </summary>
    public static class ReceiverCommunicationExceptionCode
    {
        public const ReceiverErrorCode RequestTimeout = ReceiverErrorCode.Timeout;
    }
}
