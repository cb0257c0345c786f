/*
 * Exception type carrying only a message, for configuration read failures.
 */
namespace Pridanor.Agent.Core.Exceptions
{
    public class ConfigurationReadException : ExceptionBase
    {
        public ConfigurationReadException(string message)
            : base(message)
        {
        }
    }
}
