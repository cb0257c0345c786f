/*
 * Names the receiver log categories, numbered 1 to 6 in one byte, with None at zero for no
 * category.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum ReceiverLogType : byte
    {
        None = 0,
        PkiAuthentication = 1,
        MessageDecryption = 2,
        BleConnections = 3,
        DuplicateEgv = 4,
        DataUpload = 5,
        MissedInterval = 6
    }

    #endregion
}

#pragma warning restore 1591
