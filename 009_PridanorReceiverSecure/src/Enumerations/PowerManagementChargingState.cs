/*
 * Names battery charging states in one byte, from Off through pre-charge, constant-current and
 * constant-voltage fast charge to maintenance, plus a JEITA suspension and a timeout fault.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum PowerManagementChargingState : byte
    {
        Off = 0,
        SuspendedByJeitaMonitor = 1,
        PreCharge = 2,
        FastChargeConstantCurrent = 3,
        FastChargeConstantVoltage = 4,
        MaintainChargeInProgress = 5,
        MaintainChargeTimerDone = 6,
        TimeoutFault = 7
    }

    #endregion
}

#pragma warning restore 1591
