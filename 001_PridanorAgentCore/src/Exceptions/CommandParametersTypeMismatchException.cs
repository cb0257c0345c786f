/*
 * Command-parameter error naming the parameter and the expected type; only the type's short Name
 * appears in the message, not its namespace.
 */
using System;

namespace Pridanor.Agent.Core.Exceptions
{
    public class CommandParametersTypeMismatchException : CommandParameterException
    {
        public CommandParametersTypeMismatchException(string parameterName, Type expectedType)
            : base(string.Format("The parameter '{0}' expects to be of type '{1}.'", parameterName, expectedType.Name))
        {
        }
    }
}
