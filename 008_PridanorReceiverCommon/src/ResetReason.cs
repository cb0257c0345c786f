/*
 * Byte reset reasons numbered from None = 0 to ResetFromPCComm = 5.
 */
namespace Pridanor.Receiver.Common
{
    public enum ResetReason : byte
    {
        None = 0,
        ChangingManufacturingMode,
        EnteringSambaAccessMode,
        EnteringFirmwareUpgradeMode,
        ErrorRecovery,
        ResetFromPCComm
    };
}
