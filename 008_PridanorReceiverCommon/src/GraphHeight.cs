/*
 * Byte graph height setting: None 0, Short 1, Tall 2.
 */
namespace Pridanor.Receiver.Common
{
    public enum GraphHeight : byte
    {
        None = 0,
        Short,
        Tall
    }
}
