/*
 * Names hardware fault types in one byte; None at zero is what a default value reads as.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum HardwareFaultType : byte
    {
        None = 0,
        ChargerTimeout = 1,
        BatteryThermistorNotDetected = 2
    }

    #endregion
}

#pragma warning restore 1591
