/*
 * Byte reason codes for a BLE update, with 0 as None and the rest numbered 1 to 6.
 */
namespace Pridanor.Receiver.Common
{
    public enum BLEUpdateReason : byte
    {
        None = 0,
        BLEAppVersionMismatch = 1,
        BLESDVersionMismatch = 2,
        BLEUpdateStatusAppBit = 3,
        BLEUpdateStatusSDandAppBit = 4,
        BLEExceptionWhileCheckingVersion = 5,
        BLEProcessorDidNotRespondToVersionRequest = 6
    }
}
