/*
 * Maps receiver record types to byte codes; the codes are sparse and not contiguous, and this
 * enumeration, unlike most here, carries no Obsolete attribute.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    #region Enumerations

    public enum ReceiverRecordType : byte
    {
        ManufacturingInformation = 0,
        EgvData = 4,
        SessionInformation = 7,
        CalibrationInformation = 10,
        UserEventData = 11,
        ReceiverSettingData = 12,
        TransmitterInformation = 14,
        TransmitterPrivateData = 16,
        TransmitterManifestAndEncryptionData = 17,
        ScreenDisplayData = 51,
        BleConnectionPersistentData = 52,
        ReceiverUpgrade = 53,
        AlarmStateInformation = 54,
        ReceiverTime = 55,
        ReceiverResetEvent = 56,
        ReceiverLogInformation = 57,
        ErrorCodeLog = 58,
        BatteryChargeLevel = 59,
        UsbConnectionEvent = 60,
        HardwareFault = 61,

        /// <summary>
        /// MaxValue is 255, the largest byte value, and sits well apart from the record codes above
        /// it.
        /// </summary>
        MaxValue = 255
    }

    #endregion
}

#pragma warning restore 1591
