/*
 * Names what triggered a USB connection event in one byte: a voltage change, a driver state
 * change, or an expired enumeration timer.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum UsbConnectionEventType : byte
    {
        VoltageStateChanged = 0,
        DeviceDriverStateChanged = 1,
        EnumerationTimerExpired = 2
    }

    #endregion
}

#pragma warning restore 1591
