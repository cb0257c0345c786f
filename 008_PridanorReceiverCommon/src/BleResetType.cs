/*
 * Byte reset source codes for the BLE side, 0x00 meaning no reset.
 */
namespace Pridanor.Receiver.Common
{
    public enum BleResetType : byte
    {
        None = 0x00,

        AtmelResetIssued = 0x01,

        NordicReset = 0x02,

        WatchdogReset = 0x03
    }
}
