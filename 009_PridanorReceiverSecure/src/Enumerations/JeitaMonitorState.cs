/*
 * Names JEITA monitor states in one byte: 0 to 4 run from Cold to Hot, and 5 to 7 are fault or
 * inactive states.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum JeitaMonitorState : byte
    {
        Cold = 0,
        Cool = 1,
        Room = 2,
        Warm = 3,
        Hot = 4,
        ThermistorFault = 5,
        SoftwareDisabled = 6,
        NoUsbChargerPresent = 7
    }
    #endregion
}

#pragma warning restore 1591
