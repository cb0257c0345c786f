/*
 * Common base for the agent's exceptions, passing a message and an optional inner exception on to
 * Exception.
 */
using System;

namespace Pridanor.Agent.Core.Exceptions
{
    public class ExceptionBase : Exception
    {
        public ExceptionBase(string message, Exception inner) : base(message, inner){ }
        public ExceptionBase(string message) : base(message) { }
    }
}
