/*
 * Names insulin event subtypes in one byte: None at 0, fast acting at 1, long acting at 2.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum UserEventInsulinSubType : byte
    {
        None = 0,
        FastActing = 1,
        LongActing = 2
    }

    #endregion
}

#pragma warning restore 1591
