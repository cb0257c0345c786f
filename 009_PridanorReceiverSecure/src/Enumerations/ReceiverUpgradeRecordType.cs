/*
 * Names upgrade record kinds in one byte: None at 0, then firmware swap and save events, then PKI
 * update saved and implemented.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum ReceiverUpgradeRecordType : byte
    {
        None = 0,
        UpgradeSwap = 1,
        UpgradeSaved = 2,
        PkiUpdateSaved = 3,
        PkiUpdateImplemented = 4,
    }

    #endregion
}

#pragma warning restore 1591
