using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    /// <summary>
    /// Numbered from zero in declaration order, so new alerts must be added at the end.
    /// </summary>
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum AlertType : byte
    {
        /// <summary>
        /// Alert triggered when pridanor glucose receiver P sensor value lower the user defined Urgent Low value.
        /// </summary>
        UrgentLowGlucose,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver anticipates the current set of measurement will cross Urgent Low.
        /// </summary>
        UrgentLowGlucoseSoon,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver battery capacity lowered below second warning threshold.
        /// </summary>
        LowRxBatterySecond,

        /// <summary>
        /// Alert triggered when the receiver detect glucose sensor application level failure.
        /// </summary>
        SensorFailed,

        /// <summary>
        /// Alert triggered when the Pridanor glclose receiver? timed out waiting for user response for acknowledgment of sensor session missed expiration alert. The sensor will be shut off shortly after.
        /// </summary>
        SensorShutoffGraceExpired,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver detect prolong communication loss between the glucose sensor and the glucose receiver requiring intervention.
        /// </summary>
        SignalLoss,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver detect intermittent issues with receiving glucose sensor value. 
        /// </summary>
        SensorIssue,

        /// <summary>
        /// Alert triggered when the Pridanor glcose receiver detect one or system integrity check failure.
        /// </summary>
        SystemCheckFail,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver detect the loss of time synchronization with the glucose sensor.
        /// </summary>
        TimeLoss,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver detect glucose sensor value is below user defined Low value.
        /// </summary>
        UserLowGlucose,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver detects glucose sensor value is above user defined high value.
        /// </summary>
        UserHighGlucose,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver predicts the value to fall above the user defined fall rate.
        /// </summary>
        FallRate,

        /// <summary>
        /// Alert triggered when when the Pridanor glucose receiver anticipates the glucose trend to rise above user defined rise rate.
        /// </summary>
        RiseRate,

        /// <summary>
        /// Alert triggered when the Pridanor glclose receiver time out waiting for user response for acknowledgment of sensor session missed expiration alert. 
        /// </summary>
        SensorShutoffSecondGrace,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver anticipates sensor session to expire in less than an hour.
        /// </summary>
        SensorShutoffFirstGrace,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver determined that the sensor session has expired and the glucose sensor has been disconnected.
        /// </summary>
        SensorShutoff,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver anticipates the sensor will be inactive in 4 hours.
        /// </summary>
        SensorShutoffSecondWarning,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver anicipates the sensor will be inactive in 12 hours.
        /// </summary>
        SensorShutoffFirstWarning,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver battery capacity lowered below first warning threshold.
        /// </summary>
        LowRxBatteryFirst,

        /// <summary>
        /// Alert triggered when calibration has not been performed at the required interval during the calibration period.
        /// </summary>
        CalibrationNotUsed,

        /// <summary>
        /// Alert triggered when the 2 hour sensor warm up period has completed.
        /// </summary>
        WarmUpComplete,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver detects user skipped the 2 hour sensor warm-up.
        /// </summary>
        RestartPrevention,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver successfully pair with the glucose sensor.
        /// </summary>
        SensorPaired,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver fail to complete the sensor glucose sensor pairing operation. User need to attempt sensor pairing again.
        /// </summary>
        PairingFailed,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver anticipates an early failure during sensor pairing. User should double check the sensor has not expired prior to selecting the sensor to pair with.
        /// </summary>
        PairingWarning,

        /// <summary>
        /// Alert Triggered after the Pridanor glucose receiver successfully complete the integrity checks.
        /// </summary>
        SystemCheckPass,

        /// <summary>
        /// Alert triggered when the Pridanor glucose receiver is already associated with a glucose sensor and user attempt to pair a new sensor without clearing out the session.
        /// </summary>
        SensorAlreadyPaired
    }
}
