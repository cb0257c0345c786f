/*
 * Stores the glucose display unit in one byte, with mg/dL at 0 so a default value reads as mg/dL.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum GlucoseUnit : byte
    {
        mgPerDeciLiter = 0,
        mmolPerLiter = 1
    }

    #endregion
}

#pragma warning restore 1591
