/*
 * Names three receiver fault codes as int values, with None at zero so a default-initialized
 * FaultCode reads as no fault.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum FaultCode
    {
        None = 0,
        SoftwareAssert = 1,
        HardwareInternalBus = 2
    }

    #endregion
}

#pragma warning restore 1591
