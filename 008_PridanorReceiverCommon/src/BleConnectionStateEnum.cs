namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// BleConnectionStateEnum
    /// </summary>
    public enum BleConnectionStateEnum : byte
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// SetupStart
        /// </summary>
        SetupStart,
        /// <summary>
        /// RetryStart
        /// </summary>
        RetryStart,
        /// <summary>
        /// ScanStart
        /// </summary>
        ScanStart,
        /// <summary>
        /// ConnectStart
        /// </summary>
        ConnectStart,
        /// <summary>
        /// ReconnectStart
        /// </summary>
        ReconnectStart,
        /// <summary>
        /// ReEncryptLinkStart
        /// </summary>
        ReEncryptLinkStart,
        /// <summary>
        /// ReEncryptLinkSuccess
        /// </summary>
        ReEncryptLinkSuccess,
        /// <summary>
        /// ReEncryptLinkFailed
        /// </summary>
        ReEncryptLinkFailed,
        /// <summary>
        /// ServiceDiscoveryStart
        /// </summary>
        ServiceDiscoveryStart,
        /// <summary>
        /// AuthSubscribeStart
        /// </summary>
        AuthSubscribeStart,
        /// <summary>
        /// AuthSubscribeSuccess
        /// </summary>
        AuthSubscribeSuccess,
        /// <summary>
        /// AuthSendChallengeTxId
        /// </summary>
        AuthSendChallengeTxId,
        /// <summary>
        /// AuthSendChallengeTxIdWriteAck
        /// </summary>
        AuthSendChallengeTxIdWriteAck,
        /// <summary>
        /// AuthSendChallengeAppKey
        /// </summary>
        AuthSendChallengeAppKey,
        /// <summary>
        /// AuthSendChallengeAppKeyWriteAck
        /// </summary>
        AuthSendChallengeAppKeyWriteAck,
        /// <summary>
        /// AuthSendChallengeRetryTxId
        /// </summary>
        AuthSendChallengeRetryTxId,
        /// <summary>
        /// AuthSendChallengeRetryTxIdWriteAck
        /// </summary>
        AuthSendChallengeRetryTxIdWriteAck,
        /// <summary>
        /// AuthCheckHash
        /// </summary>
        AuthCheckHash,
        /// <summary>
        /// AuthSendHashUsingAppKey
        /// </summary>
        AuthSendHashUsingAppKey,
        /// <summary>
        /// AuthSendHashUsingAppKeyBackup
        /// </summary>
        AuthSendHashUsingAppKeyBackup,
        /// <summary>
        /// AuthSendHashUsingTxId
        /// </summary>
        AuthSendHashUsingTxId,
        /// <summary>
        /// AuthSendHashWriteAck
        /// </summary>
        AuthSendHashWriteAck,
        /// <summary>
        /// AuthHashCheckFailed
        /// </summary>
        AuthHashCheckFailed,
        /// <summary>
        /// AuthSuccess
        /// </summary>
        AuthSuccess,
        /// <summary>
        /// AuthRejected
        /// </summary>
        AuthRejected,
        /// <summary>
        /// PairStart
        /// </summary>
        PairStart,
        /// <summary>
        /// PairSecurityParamsRequest
        /// </summary>
        PairSecurityParamsRequest,
        /// <summary>
        /// PairSecurityParamsRequestFailed
        /// </summary>
        PairSecurityParamsRequestFailed,
        /// <summary>
        /// PairEncryptedLinkSuccess
        /// </summary>
        PairEncryptedLinkSuccess,
        /// <summary>
        /// PairEncryptedLinkFailed
        /// </summary>
        PairEncryptedLinkFailed,
        /// <summary>
        /// PairBondSuccess
        /// </summary>
        PairBondSuccess,
        /// <summary>
        /// PairBondFailed
        /// </summary>
        PairBondFailed,
        /// <summary>
        /// SyncTimeStart
        /// </summary>
        SyncTimeStart,
        /// <summary>
        /// CgmSubscribeStart
        /// </summary>
        CgmSubscribeStart,
        /// <summary>
        /// CgmSubscribeSuccess
        /// </summary>
        CgmSubscribeSuccess,
        /// <summary>
        /// TxVersionStart
        /// </summary>
        TxVersionStart,
        /// <summary>
        /// TxVersionWriteAck
        /// </summary>
        TxVersionWriteAck,
        /// <summary>
        /// TxVersionSuccess
        /// </summary>
        TxVersionSuccess,
        /// <summary>
        /// TxVersionFailed
        /// </summary>
        TxVersionFailed,
        /// <summary>
        /// TxVersionCrc
        /// </summary>
        TxVersionCrc,
        /// <summary>
        /// AuthKeyExchangeStart
        /// </summary>
        AuthKeyExchangeStart,
        /// <summary>
        /// AuthKeyExchangeStartExpired
        /// </summary>
        AuthKeyExchangeStartExpired,
        /// <summary>
        /// AuthKeyExchangeStartWriteAck
        /// </summary>
        AuthKeyExchangeStartWriteAck,
        /// <summary>
        /// AuthKeyExchangeSuccess
        /// </summary>
        AuthKeyExchangeSuccess,
        /// <summary>
        /// AuthKeyExchangeFail
        /// </summary>
        AuthKeyExchangeFail,
        /// <summary>
        /// CgmSessionSigStart
        /// </summary>
        CgmSessionSigStart,
        /// <summary>
        /// CgmSessionSigWriteAck
        /// </summary>
        CgmSessionSigWriteAck,
        /// <summary>
        /// CgmSessionSigSuccess
        /// </summary>
        CgmSessionSigSuccess,
        /// <summary>
        /// CgmSessionSigFailed
        /// </summary>
        CgmSessionSigFailed,
        /// <summary>
        /// CgmSessionSigCrc
        /// </summary>
        CgmSessionSigCrc,
        /// <summary>
        /// CgmStartSensorStart
        /// </summary>
        CgmStartSensorStart,
        /// <summary>
        /// CgmStartSensorWriteAck
        /// </summary>
        CgmStartSensorWriteAck,
        /// <summary>
        /// CgmStartSensorSuccess
        /// </summary>
        CgmStartSensorSuccess,
        /// <summary>
        /// CgmStartSensorFailed
        /// </summary>
        CgmStartSensorFailed,
        /// <summary>
        /// CgmStartSensorCrc
        /// </summary>
        CgmStartSensorCrc,
        /// <summary>
        /// CgmStopSensorStart
        /// </summary>
        CgmStopSensorStart,
        /// <summary>
        /// CgmStopSensorWriteAck
        /// </summary>
        CgmStopSensorWriteAck,
        /// <summary>
        /// CgmStopSensorSuccess
        /// </summary>
        CgmStopSensorSuccess,
        /// <summary>
        /// CgmStopSensorFailed
        /// </summary>
        CgmStopSensorFailed,
        /// <summary>
        /// CgmStopSensorCrc
        /// </summary>
        CgmStopSensorCrc,
        /// <summary>
        /// CgmCalibrateStart
        /// </summary>
        CgmCalibrateStart,
        /// <summary>
        /// CgmCalibrateWriteAck
        /// </summary>
        CgmCalibrateWriteAck,
        /// <summary>
        /// CgmCalibrateSuccess
        /// </summary>
        CgmCalibrateSuccess,
        /// <summary>
        /// CgmCalibrateFailed
        /// </summary>
        CgmCalibrateFailed,
        /// <summary>
        /// CgmCalibrateCrc
        /// </summary>
        CgmCalibrateCrc,
        /// <summary>
        /// CgmEgvStart
        /// </summary>
        CgmEgvStart,
        /// <summary>
        /// CgmEgvWriteAck
        /// </summary>
        CgmEgvWriteAck,
        /// <summary>
        /// CgmEgvSuccess
        /// </summary>
        CgmEgvSuccess,
        /// <summary>
        /// CgmEgvFailed
        /// </summary>
        CgmEgvFailed,
        /// <summary>
        /// CgmEgvCrc
        /// </summary>
        CgmEgvCrc,
        /// <summary>
        /// CgmCalBoundsStart
        /// </summary>
        CgmCalBoundsStart,
        /// <summary>
        /// CgmCalBoundsWriteAck
        /// </summary>
        CgmCalBoundsWriteAck,
        /// <summary>
        /// CgmCalBoundsSuccess
        /// </summary>
        CgmCalBoundsSuccess,
        /// <summary>
        /// CgmCalBoundsFailed
        /// </summary>
        CgmCalBoundsFailed,
        /// <summary>
        /// CgmCalBoundsCrc
        /// </summary>
        CgmCalBoundsCrc,
        /// <summary>
        /// CgmBackfillStart
        /// </summary>
        CgmBackfillStart,
        /// <summary>
        /// TestAccelRfEnterTestMode
        /// </summary>
        TestAccelRfEnterTestMode,
        /// <summary>
        /// TestAccelRfSetTransmitPower
        /// </summary>
        TestAccelRfSetTransmitPower,
        /// <summary>
        /// TestAccelRfSetup
        /// </summary>
        TestAccelRfSetup,
        /// <summary>
        /// TestAccelRfTestInProgress
        /// </summary>
        TestAccelRfTestInProgress,
        /// <summary>
        /// DataStreamStart
        /// </summary>
        DataStreamStart,
        /// <summary>
        /// DataStreamWriteAck
        /// </summary>
        DataStreamWriteAck,
        /// <summary>
        /// DataStreamSuccess
        /// </summary>
        DataStreamSuccess,
        /// <summary>
        /// DataStreamFailed
        /// </summary>
        DataStreamFailed,
        /// <summary>
        /// DataStreamCrc
        /// </summary>
        DataStreamCrc,
        /// <summary>
        /// ExchangeEnableNotifications
        /// </summary>
        ExchangeEnableNotifications,
        /// <summary>
        /// ExchangeEnableNotificationsSuccess
        /// </summary>
        ExchangeEnableNotificationsSuccess,
        /// <summary>
        /// Max
        /// </summary>
        Max,
        /// <summary>
        /// Complete
        /// </summary>
        Complete = 255
    }
}
