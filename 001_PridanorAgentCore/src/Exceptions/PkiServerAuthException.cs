/*
 * Exception for PKI server authentication failures, created with a message alone or with a message
 * and an inner exception.
 */
using System;

namespace Pridanor.Agent.Core.Exceptions
{
    public class PkiServerAuthException : ExceptionBase
    {
        public PkiServerAuthException(string message)
            : base(message)
        {
        }

        public PkiServerAuthException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
