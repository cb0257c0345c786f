/*
 * Byte RF modes from Invalid = 0 through MaxMode = 6.
 */
namespace Pridanor.Receiver.Common
{
    public enum RFMode : byte
    {
        Invalid = 0,
        Sleep,
        OpenWindow,
        SingleTransmitter,
        Bert,
        OpenFilteredMode,
        MaxMode
    };
}
