/*
 * Records a PKI authentication outcome in one byte: None at 0, Succeeded at 1, and 2 to 8 as
 * failure outcomes, several naming the failing check.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum PkiAuthenticationOutcome : byte
    {
        None = 0,
        Succeeded = 1,
        Failed = 2,
        FailedBadCertificate = 3,
        FailedBadIssuerCertificate = 4,
        FailedBadCN = 5,
        AuthenticationFailed = 6,
        FailedBadCounter = 7,
        FailedNoSession = 8,
    }

    #endregion
}

#pragma warning restore 1591
