/*
 * Names USB enumeration states in one byte, from Unattached at 0 through Attached, Powered and
 * Default to configured states at 100 mA and 500 mA, each with a suspended variant, plus a
 * dedicated charging port timeout at 3.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum UsbEnumerationState : byte
    {
        Unattached = 0,
        Attached = 1,
        Powered = 2,
        TimeoutDedicatedChargingPort = 3,
        Default = 4,
        DefaultSuspended = 5,
        Configured100mA = 6,
        Configured100mASuspended = 7,
        Configured500mA = 8,
        Configured500mASuspended = 9
    }

    #endregion
}

#pragma warning restore 1591
