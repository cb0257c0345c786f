/*
 * Marks a record as new, modified or deleted in one byte; New at 0 is the default value.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum RecordStatus : byte
    {
        New = 0,
        Modified = 1,
        Deleted = 2
    }

    #endregion
}

#pragma warning restore 1591
