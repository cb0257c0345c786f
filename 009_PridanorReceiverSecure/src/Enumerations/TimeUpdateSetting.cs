/*
 * Names two time update settings in one byte: Utc at 0 and DisplayTimeOffset at 1.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum TimeUpdateSetting : byte
    {
        Utc = 0,
        DisplayTimeOffset = 1
    }

    #endregion
}

#pragma warning restore 1591
