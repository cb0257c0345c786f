/*
 * Names USB driver states in one byte from 0 to 11; Error sits at 0, so a default UsbDriverState
 * reads as Error, and Unknown is 11.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum UsbDriverState : byte
    {
        Error = 0,
        Reset = 1,
        Connected = 2,
        Configured = 3,
        Disconnected = 4,
        Suspend = 5,
        Resume = 6,
        Interface = 7,
        SetHalt = 8,
        ClearHalt = 9,
        Sof = 10,
        Unknown = 11
    }

    #endregion
}

#pragma warning restore 1591
