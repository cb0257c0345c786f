/*
 * Byte outcomes for a meter entry, numbered implicitly from None = 0, so each member's value is
 * its position in the list.
 */
namespace Pridanor.Receiver.Common
{
    public enum MeterEntryType : byte
    {
        None = 0,
        UserEntered,
        CommandCancelled,
        /// <summary>
        /// Every value from 3 onward begins with SentToTransmitter, up to
        /// SentToTransmitterCalibrationAlreadyDoneWithOtherDevice at 20. Adding a member in the
        /// middle renumbers every later one.
        /// </summary>
        SentToTransmitterCalibrationSuccess,
        SentToTransmitterCalibrationError0,
        SentToTransmitterCalibrationError1,
        SentToTransmitterCalibrationLinearityFitFailure,
        SentToTransmitterOutlierCalibrationFailure,
        SentToTransmitterBGOutsideOf40to400Fail,
        SentToTransmitterSecondStartupBGRequired,
        SentToTransmitterBGOutsideOf40to400Pass,
        SentToTransmitterOutlierCalibrationRequest,
        SentToTransmitterBGUnmatched,
        SentToTransmitterBGOutsideOf20to600,
        SentToTransmitterNotInSession,
        SentToTransmitterBGTimestampInTheFuture,
        SentToTransmitterBGIsDuplicate,
        SentToTransmitterBGTimestampTooEarly,
        SentToTransmitterBGTimestampEarlierThanSessionStartCommandReceived,
        SentToTransmitterBGNotInChronologicalOrder,
        SentToTransmitterCalibrationAlreadyDoneWithOtherDevice
    };
}
