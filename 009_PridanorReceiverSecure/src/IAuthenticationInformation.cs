/*
 * Exposes an entity certificate, its issuer certificate and a salt as raw byte arrays.
 */
namespace Pridanor.Receiver.Secure
{
    public interface IAuthenticationInformation
    {
        byte[] GetEntityCertificate();
        byte[] GetIssuerCertificate();
        byte[] GetSalt();
    }
}
