/*
 * Failure to obtain a session token for a host; the one-argument form chains to the two-argument
 * one with no inner exception.
 */
using System;

namespace Pridanor.Agent.Core.Exceptions
{
    public class MachineTokenAuthFailedException : ExceptionBase
    {
        public MachineTokenAuthFailedException(string domain) : this(domain, null) {}
        public MachineTokenAuthFailedException(string domain, Exception ex) : base(string.Format("Unable to get the session token for host '{0}'", domain), ex) { }
    }
}
