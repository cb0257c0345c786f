/*
 * Hands out each session's DomainAuthenticator, creating and storing an empty one on first
 * request.
 */
namespace Pridanor.Agent.Core
{
	public class DomainAuthenticatorManager : SessionResourceCollection<DomainAuthenticator>
	{
		public DomainAuthenticator GetAuthenticator(string sessionId)
		{
            return GetResource(sessionId, true);
		}
	}
}
