/*
 * Raised when no machine token is stored for a host, and names that host.
 */
namespace Pridanor.Agent.Core.Exceptions
{
    public class MissingMachineTokenForHostException : ExceptionBase
    {
        public MissingMachineTokenForHostException(string host) : base(string.Format("Machine token not found for host '{0}'", host)) { }
    }
}
