/*
 * Flags USB charging in one byte as Off at 0 or On at 1, so a default value reads as Off.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum UsbChargingState : byte
    {
        Off = 0,
        On = 1
    }

    #endregion
}

#pragma warning restore 1591
