/*
 * Names home screen exception states in one byte, covering slow USB charging, session and sensor
 * states, urgent low readings and silenced alerts, with None at zero.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum HomeScreenException : byte
    {
        None = 0,
        /// <summary>
        /// The two slow-charge entries differ only in whether the charge is very low.
        /// </summary>
        SlowUsbChargeVeryLow = 1,
        SlowUsbChargeNotVeryLow = 2,
        BlindedMode = 3,
        NotInSession = 4,
        SignalLoss = 5,
        BriefSensorIssue = 6,
        SensorWarmupOnboarding = 7,
        SensorWarmup = 8,
        UrgentLow = 9,
        UrgentLowSoon = 10,
        SilenceAllActive = 11
    }

    #endregion
}

#pragma warning restore 1591
