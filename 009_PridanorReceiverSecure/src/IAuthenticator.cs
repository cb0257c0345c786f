/*
 * Holds local and peer authentication information and derives a symmetric session key and nonce
 * from a supplied peer's information.
 */
namespace Pridanor.Receiver.Secure
{
    public interface IAuthenticator
    {
        IAuthenticationInformation AuthenticationInformation
        { get; }

        IAuthenticationInformation PeerAuthenticationInformation
        { get; }

        ISessionKeyAndNonce GenerateSymmetricSessionKeyAndNonce(IAuthenticationInformation peerInformation);
    }
}
