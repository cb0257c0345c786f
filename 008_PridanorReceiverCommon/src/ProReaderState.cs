/*
 * Byte reader states numbered implicitly from None = 0. Max is 13, and UploadComplete, declared
 * after it, is 14.
 */
namespace Pridanor.Receiver.Common
{
    public enum ProReaderState : byte
    {
        None = 0,
        NotPaired,
        Pairing,
        Paired,
        FailedToPair,
        ExtractingData,
        DataExtractionComplete,
        FailedToExtractData,
        SendingDataToUploader,
        FailedToExtractDataTxFail,
        FailedToExtractDataLowBat,
        FailedToExtractDataSigLoss,
        HardwareError,
        Max,
        UploadComplete
    };
}
