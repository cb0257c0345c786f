/*
 * Int-backed calibration states numbered explicitly 0 to 16.
 */
namespace Pridanor.Receiver.Common
{
    public enum CalibrationState
    {
        None = 0,
        StartUp = 1,
        FirstOfTwoCalibrationsNeeded = 2,
        HighWedgeDisplayWithFirstBG = 3,
        LowWedgeDisplayWithFirstBG = 4,
        SecondOfTwoCalibrationsNeeded = 5,
        /// <summary>
        /// Transmitter-suffixed states are 6, 8–11 and 16; Display-suffixed ones are 7 and 12–14.
        /// </summary>
        InCalTransmitter = 6,
        InCalDisplay = 7,
        HighWedgeTransmitter = 8,
        LowWedgeTransmitter = 9,
        LinearityFitTransmitter = 10,
        OutOfCalDueToOutlierTransmitter = 11,
        HighWedgeDisplay = 12,
        LowWedgeDisplay = 13,
        LinearityFitDisplay = 14,
        SessionNotInProgress = 15,
        TemporarySensorFailureTransmitter = 16
    }
}
