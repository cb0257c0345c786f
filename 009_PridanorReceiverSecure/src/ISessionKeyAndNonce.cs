/*
 * Pairs a session key with its nonce, each returned as a byte array.
 */
namespace Pridanor.Receiver.Secure
{
    public interface ISessionKeyAndNonce
    {
        byte[] GetSessionKey();
        byte[] GetNonce();
    }
}
