/*
 * Byte event codes for receiver log entries, numbered explicitly from Null = 0 to
 * DataStreamCRCFailure = 37.
 */
namespace Pridanor.Receiver.Common
{
    public enum ReceiverLogEvent : byte
    {
        Null = 0,

        SensorErrorTypeZero = 1,

        SensorErrorTypeOne = 2,

        SensorSessionStart = 3,

        SensorSessionEndManually = 4,

        /// <summary>
        /// SESSION_END_FAILURE
        /// </summary>
        SensorSessionFailure = 5,

        SensorSessionExpiration = 6,

        ContinuousTimeDiscontinuity = 7,

        DisplayTimeDiscontinuity = 8,

        DisplayScreen = 9,

        ShutDownReceiver = 10,

        RebootReceiver = 11,

        InvalidRFPacket = 12,

        RFCommandRetry = 13,

        RFProcessorReboot = 14,

        SystemPowerOn = 15,

        RFModeChange = 16,

        RFPacketDebugInfo = 17,

        BatteryLevel = 18,

        /// <summary>
        /// RFTxBadStatus at 19 shares its name with the RFTxBadStatus flags enum, as
        /// BLEUpdateReason at 28 does with its own enum.
        /// </summary>
        RFTxBadStatus = 19,

        NTCFault = 20,

        AlarmSoundDemo = 21,

        USBConnection = 22,

        AtmelRebootingRF = 23,

        CoulombCounterWarning = 24,

        RFUpdateReason = 25,

        RFCommandFailed = 26,

        NightModeEvent = 27,

        BLEUpdateReason = 28,

        BLECommandFailed = 29,

        BLEStatusChange = 30,

        BleConnectionState = 31,

        BleDeviceReset = 32,

        BleUpdateEvent = 33,

        BleConnectionRetries = 34,

        BleMetrics = 35,

        SelfDiagnosticEvent = 36,

        DataStreamCRCFailure = 37,
        /// <summary>
        /// MaxValue takes the value after the member above it, 38 now, so adding an event before it
        /// moves MaxValue up by one.
        /// </summary>
        MaxValue
    };
}
