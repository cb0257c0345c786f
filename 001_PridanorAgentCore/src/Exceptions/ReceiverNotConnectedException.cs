/*
 * Exception carrying a message, which FetchCommandBase turns into a NotFound error result.
 */
namespace Pridanor.Agent.Core.Exceptions
{
    public class ReceiverNotConnectedException : ExceptionBase
    {
        public ReceiverNotConnectedException(string message)
            : base(message)
        {
        }
    }
}
