/*
 * Names three power modes in one byte: User at 0, which a default value reads as, then LowPower
 * and Storage.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum PowerMode : byte
    {
        User = 0,
        LowPower = 1,
        Storage = 2
    }

    #endregion
}

#pragma warning restore 1591
