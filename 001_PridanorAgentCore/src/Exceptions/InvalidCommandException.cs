/*
 * Raised for an unknown command; the message quotes the command name.
 */
namespace Pridanor.Agent.Core.Exceptions
{
    public class InvalidCommandException : ExceptionBase
    {
        public InvalidCommandException(string command) : base (string.Format("command '{0}' not found", command)) { }
    }
}
