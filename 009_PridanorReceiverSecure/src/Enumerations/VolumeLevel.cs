/*
 * Names three volume levels in one byte with the loudest first: High at 0, so a default value
 * reads as High.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum VolumeLevel : byte
    {
        High = 0,
        Medium = 1, 
        Low = 2
    }

    #endregion
}

#pragma warning restore 1591
