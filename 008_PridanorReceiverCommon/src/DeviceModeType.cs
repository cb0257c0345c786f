/*
 * Byte device mode with Normal as 0 and Manufactuiring as 1.
 */
namespace Pridanor.Receiver.Common
{
    public enum DeviceModeType : byte
    {
        Normal = 0,
        Manufactuiring = 1
    }
}
