/*
 * Lists internal TreatAs options counting up from None at 0, but X509 is set to 9, leaving 8
 * unnamed.
 */
namespace Pridanor.Receiver.Secure.Schema
{
    internal enum TreatAs
    {
        None = 0,
        DateTime,
        UInt24,
        String,
        MacAddress,
        Version,
        TimeSpan,
        EventSubType,
        X509 = 9
    }
}
