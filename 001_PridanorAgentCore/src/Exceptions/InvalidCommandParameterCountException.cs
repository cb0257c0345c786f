/*
 * Groups the command-parameter errors, all derived from CommandParameterException, so a caller can
 * catch that one type. The count error has two forms: an exact mismatch that reports both the
 * expected and the actual count, and an upper limit that reports only the maximum.
 */
namespace Pridanor.Agent.Core.Exceptions
{
    public class InvalidCommandParameterCountException : CommandParameterException
    {
        public InvalidCommandParameterCountException(int expectedCount, int actualCount) : base(string.Format("Parameter count expected '{0}', but actual count was '{1}.'", expectedCount, actualCount)) { }
        public InvalidCommandParameterCountException(int maxCount) : base(string.Format("Parameter count expected to not exceed '{0}'", maxCount)) { }
    }

    public class EmptyCommandParameterException : CommandParameterException
    {
        public EmptyCommandParameterException(string paramName) : base(string.Format("Parameter'{0} cannot be empty", paramName)) { }
    }

    public class CommandParameterException : ExceptionBase { public CommandParameterException(string message) : base(message) { } }
}
