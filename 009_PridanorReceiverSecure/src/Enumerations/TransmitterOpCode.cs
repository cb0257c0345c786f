/*
 * Maps transmitter message opcodes to byte values; from 32 to 83 each request has an even value
 * and its response the next odd one, such as EgvRequest 48 and EgvResponse 49. The members are
 * listed out of numeric order, and several values have no partner.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum TransmitterOpCode : byte
    {
        None = 0,
        /// <summary>
        /// SetTransmitPower follows the same pairing below 32, with the request at 10 and the
        /// response at 11.
        /// </summary>
        SetTransmitPowerRequest = 10,
        SetTransmitPowerResponse = 11,
        /// <summary>
        /// GenericCommandResponse is 28 with no matching request, and it is listed ahead of the
        /// lower values 15 and 16.
        /// </summary>
        GenericCommandResponse = 28,
        /// <summary>
        /// ChangeToNewAppLevelKey at 15 and AppLevelKeyAccepted at 16 reverse the usual pairing,
        /// with the first of the pair odd.
        /// </summary>
        ChangeToNewAppLevelKey = 15,
        AppLevelKeyAccepted = 16,
        FirmwareVersionRequest = 32,
        FirmwareVersionResponse = 33,
        BatteryStatusRequest = 34,
        BatteryStatusResponse = 35,
        TxTimeandSessionSignatureRequest = 36,
        TxTimeandSessionSignatureResponse = 37,
        StartSensorSessionRequest = 38,
        StartSensorSessionResponse = 39,
        StopSensorSessionRequest = 40,
        StopSensorSessionResponse = 41,
        GetCommunicationIntervalRequest = 42,
        GetCommunicationIntervalResponse = 43,
        SetCommunicationIntervalRequest = 44,
        SetCommunicationIntervalResponse = 45,
        RawSensorDataRequest = 46,
        RawSensorDataResponse = 47,
        EgvRequest = 48,
        EgvResponse = 49,
        CalBoundsRequest = 50,
        CalBoundsResponse = 51,
        CalibrationRequest = 52,
        CalibrationResponse = 53,
        TransmitterStatusRequest = 54,
        TransmitterStatusResponse = 55,
        ResetDeviceSpecificAlertRequest = 56,
        ResetDeviceSpecificAlertResponse = 57,
        DownloadEndOfTermDataRequest = 58,
        DownloadEndOfTermDataResponse = 59,
        SetTxModeRequest = 60,
        SetTxModeResponse = 61,
        RacpReportRecordsRequest = 62,
        RacpReportRecordsResponse = 63,
        RacpReportNumberofRecordsRequest = 64,
        RacpReportNumberofRecordsResponse = 65,
        EraseDatabaseRequest = 66,
        EraseDatabaseResponse = 67,
        DownloadDatabaseRequest = 68,
        DownloadDatabaseResponse = 69,
        SelfTestRequest = 70,
        SelfTestResponse = 71,
        AccelerateTimeRequest = 72,
        AccelerateTimeResponse = 73,
        TransmitterVersionRequest = 74,
        TransmitterVersionResponse = 75,
        /// <summary>
        /// Values 76 and 77 have no name, so PredictedEGVRequest starts at 78.
        /// </summary>
        PredictedEGVRequest = 78,
        PredictedEGVResponse = 79,
        DataStreamProtocolRequest = 80,
        DataStreamProtocolResponse = 81,
        TransmitterVersionExtendedRequest = 82,
        TransmitterVersionExtendedResponse = 83,
        /// <summary>
        /// From 240 to 244 each value stands alone, with no response opcode one higher.
        /// </summary>
        DataStreamProtocolBackfillRequest = 240,
        DataStreamProtocolPrivateDataRequest = 241,
        PauseCGMXferStateSending = 242,
        GetAlgoStatus1Request = 243,
        GetAlgoStatus0Request = 244
    }

    #endregion
}

#pragma warning restore 1591
