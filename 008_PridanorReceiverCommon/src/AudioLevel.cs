/*
 * Byte audio setting where 0 is None, distinct from the explicit Off value 3.
 */
namespace Pridanor.Receiver.Common
{
    public enum AudioLevel : byte
    {
        None = 0,
        High = 1,
        Low = 2,
        Off = 3
    }
}
