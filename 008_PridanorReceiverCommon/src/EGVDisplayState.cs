/*
 * Byte display states numbered implicitly from None = 0, so EGVAvailable is 4, LowGlucosePredicted
 * 15 and Max 16. Inserting a member shifts all later values.
 */
namespace Pridanor.Receiver.Common
{
    public enum EGVDisplayState : byte
    {
        None = 0,
        AberrationDetected,
        CountsAberration,
        DualBloodDrop,
        EGVAvailable,
        FingerStickRequest,
        NoAntenna,
        OneOfTwoDrops,
        OutOfCal,
        SensorHighWedgeError,
        SensorLowWedgeError,
        SensorRemoved,
        StartUpPeriod,
        TerminalNoise,
        SessionExpired,
        LowGlucosePredicted,
        Max
    }
}
