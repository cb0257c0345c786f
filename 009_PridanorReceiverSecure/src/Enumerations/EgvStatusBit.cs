/*
 * Short-backed status flags numbered implicitly from WarmUp at 0 to BGTriggered at 10, one
 * consecutive value per member rather than power-of-two masks.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum EgvStatusBit : short
    {
        WarmUp = 0,
        TemporarySensorIssue,
        SessionExpire,
        SessionFail,
        TransmitterFail,
        ShowEgv,
        ShowTrendArrow,
        UsePrediction,
        ShowEgvHigh,
        ShowEgvLow,
        BGTriggered
    }
}
