/*
 * Three security states; the default value None comes before Authenticated and NotAuthenticated.
 */
namespace Pridanor.Receiver.Secure
{
    public enum SecurityLevel
    {
        None,
        Authenticated,
        NotAuthenticated
    }
}
