/*
 * Byte command and reply codes in two ranges: 0–20 end at MaxRfCommand, and 81–100 are the BLE
 * codes ending at MaxBleCommand.
 */
namespace Pridanor.Receiver.Common
{
    public enum BLECommands : byte
    {
        None = 0,
        ACK = 1,
        InvalidCommand = 2,
        InvalidParam = 3,
        IncompletePacket = 4,
        CrcError = 5,
        InvalidMode = 6,
        EnterSleepMode = 7,
        EnterSingleTransmitterMode = 8,
        EnterPacketSnifferMode = 9,
        StartBertTest = 10,
        EndBertTest = 11,
        GetBertResults = 12,
        GetRfPacket = 13,
        GetFirmwareRevision = 14,
        UpgradeFirmware = 15,
        GetWindowStatus = 16,
        GetCurrFreq = 17,
        GetResetReason = 18,
        GetWatchdogStatus = 19,
        MaxRfCommand = 20,
        BleStop = 81,
        BleStatus = 82,
        BleDeleteBond = 83,
        BleConnectStartAdv = 84,
        BleDisconnectStopAdv = 85,
        BleInitiateDataToBle = 86,
        BleInitiateDataFromBle = 87,
        BleSendSerialNumber = 88,
        BleGetFWRevision = 89,
        BleGetAdvAddress = 90,
        /// <summary>
        /// Codes 97 through 99 are negative acknowledgements and stay under the MaxBleCommand bound
        /// of 100.
        /// </summary>
        BleNackExpectedSOF = 97,
        BleNackInvaledLength = 98,
        BleNackGufferOverflow = 99,
        MaxBleCommand = 100
    };
}
