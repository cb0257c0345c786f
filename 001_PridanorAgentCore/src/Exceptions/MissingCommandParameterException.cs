/*
 * Reports a parameter that was expected but could not be found.
 */
using System;

namespace Pridanor.Agent.Core.Exceptions
{
    public class MissingCommandParameterException : CommandParameterException
    {
        public MissingCommandParameterException(string parameterName)
            : base(string.Format("The parameter '{0}' was expected but could not be found.", parameterName))
        {
            // The base call builds the message first; after that, a null, empty or whitespace name
            // is rejected with ArgumentNullException.
            if (parameterName.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException("paramemterName");
            }
        }
    }
}
