/*
 * Names calibration event subtypes in one byte: None at 0, then Entered, Complete and NotUsed at 1
 * to 3.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum UserEventCalibrationSubType : byte
    {
        None = 0,
        Entered = 1,
        Complete = 2,
        NotUsed = 3
    }

    #endregion
}

#pragma warning restore 1591
