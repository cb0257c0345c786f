/*
 * Names the primary session state in one byte: None, start pending, stop pending or active, at 0
 * to 3.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum PrimarySessionState : byte
    {
        None = 0,
        StartSessionPending = 1,
        StopSessionPending = 2,
        SessionActive = 3
    }

    #endregion
}

#pragma warning restore 1591
