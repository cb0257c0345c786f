/*
 * Raised when a domain is rejected; the message quotes that domain.
 */
namespace Pridanor.Agent.Core.Exceptions
{
    public class InvalidDomainException : ExceptionBase
    {
        public InvalidDomainException(string domain) : base(string.Format("domain '{0}' is not valid", domain)) { }
    }
}
