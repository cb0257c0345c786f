/*
 * Names trend arrows in one byte, 1 to 7 running from DoubleUp to DoubleDown, with None at 0 and
 * two non-arrow cases at 8 and 9.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum TrendArrow : byte
    {
        None = 0,
        DoubleUp = 1,
        SingleUp = 2,
        FortyFiveUp = 3,
        Flat = 4,
        FortyFiveDown = 5,
        SingleDown = 6,
        DoubleDown = 7,
        NotComputable = 8,
        RateOutOfRange = 9
    }

    #endregion
}

#pragma warning restore 1591
