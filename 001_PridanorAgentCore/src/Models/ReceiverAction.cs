/*
 * Progress steps reported through IStatusHandler, paired with the failure values in ReceiverError.
 */
namespace Pridanor.Agent.Core.Models
{
    /// <summary>
    /// Possible actions Fetch can perform
    /// </summary>
    public enum ReceiverAction
    {
        /// <summary>
        /// Marks that there is no current step; it is the only negative value.
        /// </summary>
        NoAction = -1,
        LookingForConnectedReceiver = 1,
        AuthenticatingWithReceiver = 2,
        FetchingDataFromReceiver = 3,
        ProcessingDataFromReceiver = 4,
        TransferringDataToServer = 5,
        UploadCompleted = 6,

        //Device Commands
        PairingWithTransmitter = 7,
        DownloadingFirmwareImage = 8,
        ProcessingFirmwareImage = 9,
        WritingApplicationToFlash = 10,
        WritingResourcesToFlash = 11,
        WritingBootloaderToFlash = 12,
        ErasingDatabase = 13,
        RebootingReceiver = 14,
        /// <summary>
        /// From here on the matching ReceiverError value is one higher, e.g. CopyingFiles 15
        /// against ErrorCopyingFiles 16, so casting the integer does not convert between the two
        /// enums.
        /// </summary>
        CopyingFiles = 15,
        CheckingTinybooterVersion = 16,
        EnteringFirmwareUpdateState = 17,
        WaitingForFirmwareUpdateState = 18,
        WritingBootFile = 19,
        WritingConfigFile = 20,
        WritingBtlData = 21,
        WritingNativeSrec = 22,
        WritingBuiltinSrec = 23,
        UpdatingTinyBooter = 24,
        RestoringERConfig = 25,
        WritingAppSrec = 26,
        WritingFirmwareParameters = 27,
        RebootPreFalcon = 28,
        WaitingForPreFalconReboot = 29,
        SetWizard = 30,
        WriteSystemTime = 31,
        ResetPreFalcon = 32,

        /// <summary>
        /// Set apart at 99, the same number ReceiverError uses for the firmware update timeout.
        /// </summary>
        FirmwareUpdateComplete = 99
    }
}
