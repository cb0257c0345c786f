/*
 * Names vibrator test patterns in one byte; values follow list order, so FourPulses at 4 is
 * followed by SixPulses at 5, not 6, and Stop is 7.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum VibratorTestType : byte
    {
        LongPulse = 0,
        OnePulse = 1,
        TwoPulses = 2,
        ThreePulses = 3,
        FourPulses = 4,
        SixPulses = 5,
        Reserved = 6,
        Stop = 7
    }

    #endregion
}

#pragma warning restore 1591
