/*
 * Int-backed bit set of record types, one bit per type from ManufacturingData at bit 0 to
 * TransmitterManifest at bit 17, so several types fit in one value.
 */
using System;

namespace Pridanor.Receiver.Common
{
    [Flags]
    public enum ReceiverRecordTypeFlags
    {
        None                            = 0x0000000,
        ManufacturingData               = 0x0000001,
        FirmwareParameterData           = 0x0000002,
        PCSoftwareParameter             = 0x0000004,
        /// <summary>
        /// Combining values ORs their bits: SensorData | EGVData is 0x08 | 0x10 = 0x18. Testing for
        /// one type uses (value &amp; EGVData) != 0.
        /// </summary>
        SensorData                      = 0x0000008,
        EGVData                         = 0x0000010,
        CalSet                          = 0x0000020,
        Aberration                      = 0x0000040,
        InsertionTime                   = 0x0000080,
        ReceiverLogData                 = 0x0000100,
        ReceiverErrorData               = 0x0000200,
        MeterData                       = 0x0000400,
        UserEventData                   = 0x0000800,
        UserSettingData                 = 0x0001000,
        ProcessorErrors                 = 0x0002000,
        SessionCommandData              = 0x0004000,
        TransmitterInfoData             = 0x0008000,
        TransmitterPrivateData          = 0x0010000,
        TransmitterManifest             = 0x0020000
    }
}
