/*
 * Sixteen-bit codes covering both replies and requests: 0x0001 to 0x0009 are response codes and
 * the rest are commands. Attributes mark commands for the bootloader or for use without
 * authentication. Every value is explicit, so codes do not follow member order; for example
 * ReadFirmwareStatus is 0x004A while its neighbours are 0x000B and 0x0067.
 */
namespace Pridanor.Receiver.Secure
{
    public enum ReceiverCommand : short
    {
        /// <summary>
        /// Zero code, which is also the enum's default value.
        /// </summary>
        Null = 0x0000,

        // Response codes...
        Ack = 0x0001,
        /// <summary>
        /// Nak through InsufficientAuthority, 0x0002 to 0x0009, are reply codes that follow Ack.
        /// </summary>
        Nak = 0x0002,
        InvalidCommand = 0x0003,
        InvalidParameter = 0x0004,
        ReceiverBusy = 0x0005,
        ReceiverError = 0x0006,
        InvalidMode = 0x0007,
        BadCounter = 0x0008,
        InsufficientAuthority = 0x0009,

        // Commands...
        [UnauthenticatedCommand]
        [BootloaderCommand]
        Ping = 0x000A,

        /// <summary>
        /// Carries the same two markers as Ping, bootloader and unauthenticated.
        /// </summary>
        [UnauthenticatedCommand]
        [BootloaderCommand]
        ReadFirmwareHeader = 0x000B,

        /// <summary>
        /// Marked for the bootloader only, without the unauthenticated marker, unlike the two
        /// commands above.
        /// </summary>
        [BootloaderCommand]
        ReadFirmwareStatus = 0x004A,

        // Database work...
        WriteManufacturingParameters = 0x0067,

        /// <summary>
        /// Database codes span separate ranges: header, range, record and schema reads at 0x000F to
        /// 0x0012, record writes and segment reads at 0x00C4 and 0x00D7, and bulk downloads at
        /// 0x0546 to 0x054D.
        /// </summary>
        ReadDatabaseHeader = 0x000F,
        ReadDatabaseRecordRange = 0x0010,
        ReadDatabaseRecord = 0x0011,
        ReadDatabaseSchema = 0x0012,

        [BootloaderCommand]
        EraseDatabase = 0x002D,

        [BootloaderCommand]
        EraseAllDatabase = 0x0069,

        WriteDatabaseRecord = 0x00C4,
        ReadDatabaseSegment = 0x00D7,

        DownloadDatabaseSinceDateTime = 0x0546,
        DownloadDatabasePartitionSinceDateTime = 0x0547,
        DownloadDatabase = 0x054D,

        WriteSystemTime = 0x0024,
        WriteDisplayTime = 0x00C7,
        ReadReceiverTimes = 0x00D8,

        TestSoundPattern = 0x0066,
        PlaySoundBuffer = 0x00D0,
        StopSoundTone = 0x00D4,

        ReadBleAddress = 0x004B,
        SetBleOff = 0x0051,
        SetSleepModeState = 0x0052,
        GetBleTrace = 0x054E,
        SetBleSleepState = 0x055C,

        DisplayLcdTestPattern = 0x0070,
        SetLcdTestBrightness = 0x0072,
        ReadScreenState = 0x00B9,
        DownloadScreenBuffer = 0x00BE,
        NavigateToScreen = 0x00C3,
        NavigateToScreenScenario = 0x00C5,

        ReadTransmitterId = 0x0019,
        WriteTransmitterId = 0x001A,
        ReadPairingCode = 0x00D9,
        WriteParingCode = 0x00DA,

        ReadGlucoseUnit = 0x0025,

        StopCgmSession = 0x0548,
        GetCgmTrace = 0x054F,

        SignalAlert = 0x00B8,
        SetReAlertTime = 0x00DB,
        GetAlertStatus = 0x00DC,


        [BootloaderCommand]
        VerifyReceiverFirmwareUpdate = 0x0017,

        ReadFlashChunk = 0x0033,

        [BootloaderCommand]
        WriteFlashChunk = 0x0034,

        [BootloaderCommand]
        ReadSwapStatus = 0x0035,

        /// <summary>
        /// Together with Ping and ReadFirmwareHeader, this is one of the three members carrying the
        /// unauthenticated marker.
        /// </summary>
        [BootloaderCommand]
        [UnauthenticatedCommand]
        VerifyReceiverPki = 0x0016,

        [BootloaderCommand]
        ResetReceiver = 0x0020,

        /// <summary>
        /// From here to the end, low codes between 0x0027 and 0x00B7 interleave with high codes
        /// from 0x0549 to 0x055B, so look up each value rather than inferring it from its
        /// neighbours.
        /// </summary>
        WriteChargerCurrentSetting = 0x003C,
        SetPowerMode = 0x004D,
        TestVibrator = 0x0065,
        GetButtonStatus = 0x006B,
        PushButton = 0x00B7,
        ReadBlindedMode = 0x0027,
        ReadUserSettings = 0x0036,
        SetLogLevel = 0x0050,
        WriteBlindedMode = 0x0028,
        ReadRtcFrequency = 0x0075,
        ReadDeviceIdStatus = 0x0549,
        ReadChargerState = 0x054A,
        ReadFuelGaugeState = 0x054B,
        ReadRegulatorState = 0x054C,
        ReadRssi = 0x0550,
        ReadSpeakerCurrent = 0x0556,
        GenerateDeviceAssert = 0x0557,
        TestWatchDog = 0x0558,
        WriteToFlashDirectly = 0x0559,
        UsbEnumerationOverrideEnable = 0x055A,
        OverrideBatteryLevel = 0x055B,
    }
}
