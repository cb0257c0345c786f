/*
 * Failure counterparts of ReceiverAction, reported through the IStatusHandler overloads that take
 * an error.
 */
namespace Pridanor.Agent.Core.Models
{
    /// <summary>
    /// Possible errors Fetch can encounter
    /// </summary>
    public enum ReceiverError
    {
        /// <summary>
        /// Catch-all value, sharing -1 with ReceiverAction.NoAction.
        /// </summary>
        UnspecifiedError = -1,
        ConnectedDeviceNotFound = 1,
        FailedToAuthenticateWithReceiver = 2,
        FailedToFetchDataFromReceiver = 3,
        FailedToProcessDataFromReceiver = 4,
        FailedToTransferDataToServer = 5,
        TransferCompletedWithServerError = 6,

        //Device Commands
        FailedDownloadingFirmwareImage = 8,
        FailedProcessingFirmwareImage = 9,
        FailedWritingApplicationToFlash = 10,
        FailedWritingResourcesToFlash = 11,
        FailedWritingBootloaderToFlash = 12,
        FailedErasingDatabase = 13,
        FailedRebootingReceiver = 14,
        /// <summary>
        /// ExpectedDeviceNotFound has no action counterpart, and it pushes every later error one
        /// above its matching action, e.g. ErrorRebootingPreFalcon 29 against RebootPreFalcon 28.
        /// </summary>
        ExpectedDeviceNotFound = 15,
        ErrorCopyingFiles = 16,
        ErrorCheckingTinybooterVersion = 17,
        ErrorEnteringFirmwareUpdateState = 18,
        ErrorExitingFirmwareUpdateState = 19,
        ErrorWritingBootFile = 20,
        ErrorWritingConfigFile = 21,
        ErrorWritingBtlData = 22,
        ErrorWritingNativeSrec = 23,
        ErrorWritingBuiltinSrec = 24,
        ErrorUpdatingTinyBooter = 25,
        ErrorRestoringERConfig = 26,
        ErrorWritingAppSrec = 27,
        ErrorWritingFirmwareParameters = 28,
        ErrorRebootingPreFalcon = 29,
        ErrorExitingPreFalconReboot = 30,
        ErrorSettingWizard = 31,
        ErrorWritingSystemTime = 32,
        ErrorResettingPreFalcon = 33,
        /// <summary>
        /// Matches ReceiverAction.FirmwareUpdateComplete by number; both are 99.
        /// </summary>
        TimeoutWaitingForFirmwareUpdate = 99
    }
}
