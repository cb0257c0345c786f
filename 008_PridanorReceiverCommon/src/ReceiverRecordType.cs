/*
 * Numbers the receiver database partitions as a byte enum whose members take 0 upward in
 * declaration order, so ManufacturingData is 0, EGVData 4 and DiscoveryReaderPrivateData 21.
 */
namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// The receiver database partitions, numbered in this order.
    /// </summary>
    public enum ReceiverRecordType : byte
    {
        ManufacturingData,
        FirmwareParameterData,
        PcSoftwareParameter,
        SensorData,
        EGVData,
        CalSet,
        Aberration,
        InsertionTime,
        ReceiverLogData,
        ReceiverErrorData,
        MeterData,
        UserEventData,
        UserSettingData,
        SessionCommandData,
        TransmitterInfoData,
        /// <summary>
        /// Keeps slot 15 taken, so TransmitterPrivateData stays 16 and every later member keeps its
        /// number.
        /// </summary>
        Reserved1,
        TransmitterPrivateData,
        TransmitterManifest,
        BackfilledEGV,
        ProcessorErrorData,
        DiscoveryReaderData,
        DiscoveryReaderPrivateData,
        /// <summary>
        /// 255 lies outside the run of 0 to 21 that the other members use.
        /// </summary>
        NoRecord = 0xFF
    }
}
