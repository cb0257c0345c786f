/*
 * Raised when a named service cannot be found; the message quotes the service name.
 */
namespace Pridanor.Agent.Core.Exceptions
{
    public class ServiceNotInstalledException :  ExceptionBase
    {
        public ServiceNotInstalledException(string serviceName) : base(string.Format("Unable to find service '{0}'", serviceName)) { }
    }
}
