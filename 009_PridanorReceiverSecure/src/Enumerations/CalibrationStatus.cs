/*
 * Byte calibration outcomes with explicit values 0 to 7, so the numbers stay fixed even if members
 * are reordered.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum CalibrationStatus : byte
    {
        None = 0,
        Pending = 1,
        Canceled = 2,
        FactoryCompleted = 3,
        AcceptedHighResponse = 4,
        AcceptedLowResponse = 5,
        Rejected = 6,
        ResponseLegacy = 7
    }
}
