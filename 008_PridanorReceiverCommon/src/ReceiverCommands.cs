/*
 * Byte command codes of the receiver protocol: 0x00–0x07 are reply and status codes, 0x0A to 0x4A
 * are requests, and 0xC4 upward hold a database record write, a test-command switch and two upper
 * bounds. Values are assigned explicitly and leave gaps, so a byte taken from a reply may match no
 * member.
 */
namespace Pridanor.Receiver.Common
{
    public enum ReceiverCommands : byte
    {
        Null                        = 0x00,
        /// <summary>
        /// 0x08 and 0x09 belong to no member, so request codes start at Ping, 0x0A.
        /// </summary>
        Ack                         = 0x01,
        Nak                         = 0x02,
        InvalidCommand              = 0x03,
        InvalidParam                = 0x04,
        IncompletePacketReceived    = 0x05,
        ReceiverError               = 0x06,
        InvalidMode                 = 0x07,
        Ping                        = 0x0A,
        ReadFirmwareHeader          = 0x0B,
        /// <summary>
        /// No member uses 0x0C–0x0E; database partition info and the page range, pages and header
        /// reads run from 0x0F to 0x12.
        /// </summary>
        ReadDatabaseParitionInfo    = 0x0F,
        ReadDatabasePageRange       = 0x10,
        ReadDatabasePages           = 0x11,
        ReadDatabasePageHeader      = 0x12,
        /// <summary>
        /// The trailing 25 is 0x19 in decimal; no member uses 0x13–0x18.
        /// </summary>
        ReadTransmitterID           = 0x19, // 25
        WriteTransmitterID          = 0x1A,
        ReadLanguage                = 0x1B,
        WriteLanguage               = 0x1C,
        ReadDisplayTimeOffset       = 0x1D,
        WriteDisplayTimeOffset      = 0x1E,
        ReadRTC                     = 0x1F,
        ResetReceiver               = 0x20,
        ReadBatteryLevel            = 0x21,
        ReadSystemTime              = 0x22,
        ReadSystemTimeOffset        = 0x23,
        WriteSystemTime             = 0x24,
        ReadGlucoseUnit             = 0x25,
        WriteGlucoseUnit            = 0x26,
        ReadBlindedMode             = 0x27,
        WriteBlindedMode            = 0x28,
        ReadClockMode               = 0x29,
        WriteClockMode              = 0x2A,
        ReadDeviceMode              = 0x2B,
        /// <summary>
        /// 0x2C belongs to no member and falls between ReadDeviceMode and EraseDatabase.
        /// </summary>
        EraseDatabase               = 0x2D,
        ShutdownReceiver            = 0x2E,
        WritePCParameters           = 0x2F,
        ReadBatteryState            = 0x30,
        ReadHardwareBoardId         = 0x31,
        EnterFirmwareUpgradeMode    = 0x32,
        ReadFlashPage               = 0x33,
        WriteFlashPage              = 0x34,
        EnterSambaAccessMode        = 0x35,
        ReadFirmwareSettings        = 0x36,
        ReadEnableSetUpWizardFlag   = 0x37,
        WriteEnableSetUpWizardFlag  = 0x38,
        ReadSetUpWizardState        = 0x39,
        WriteSetUpWizardState       = 0x3A,
        ReadChargerCurrentSetting   = 0x3B,
        WriteChargerCurrentSetting  = 0x3C,
        GetReaderStatus             = 0x3D,
        SetReaderStatus             = 0x3E,
        ReadGraphHeightSetting      = 0x3F,
        WriteGraphHeightSetting     = 0x40,
        /// <summary>
        /// Sits at 0x41, apart from EraseDatabase at 0x2D.
        /// </summary>
        EraseDatabaseNoReboot       = 0x41,
        ReadBlindedModeExclusions   = 0x42,
        WriteBlindedModeExclusions   = 0x43,
        /// <summary>
        /// DiscreetAlertMode ReadDiscreetAlertsSetting
        /// </summary>
        ReadDiscreetAlertsSetting      = 0x44,
        /// <summary>
        /// DiscreetAlertMode WriteDiscreetAlertsSetting
        /// </summary>
        WriteDiscreetAlertsSetting     = 0x45,
        /// <summary>
        /// 0x46 and 0x47 carry no Read or Write prefix, unlike the paired codes around them.
        /// KeyboardType shares its name with the KeyboardType enum.
        /// </summary>
        KeyboardType                 = 0x46,
        UIFlowType                      = 0x47,
        /// <summary>
        /// HapticFeedbackMode ReadHapticFeedbackSetting - for pWave Upgrade
        /// </summary>
        ReadHapticFeedbackSetting      = 0x48,
        /// <summary>
        /// HapticFeedbackMode WriteHapticFeedbackSetting - for pWave Upgrade
        /// </summary>
        WriteHapticFeedbackSetting     = 0x49,
        /// <summary>
        /// Used for pWave Upgrade
        /// </summary>
        ReadFirmwareUpdateStatus      = 0x4A,
        /// <summary>
        /// Codes jump from 0x4A to 0xC4. MaxCommand at 0xCF and MaxPossibleCommand at 0xFF mark
        /// upper bounds, and 0xFF is the largest byte value.
        /// </summary>
        WriteDatabaseRecord         = 0xC4,
        EnableSoftwareTestCommands  = 0xCE,
        MaxCommand                  = 0xCF,
        MaxPossibleCommand          = 0xFF
    }
}
