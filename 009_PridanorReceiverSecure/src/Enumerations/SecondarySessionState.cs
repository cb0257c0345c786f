/*
 * Names the detailed session state in one byte: how a session was started or joined, why it was
 * stopped, stale commands, and session failure causes.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum SecondarySessionState : byte
    {
        None = 0,
        /// <summary>
        /// Only None has an explicit value, so members count up from 1 in list order, ending at 22
        /// for SessionFailedTransmitterError; inserting or moving a member renumbers every one
        /// after it.
        /// </summary>
        StartSessionFromReceiver,
        ManualCalibrationSessionstartedFromReceiver,
        JoinedManualCalibrationSession,
        AutoCalibrationSessionStartedFromReceiver,
        JoinedAutoCalibrationSession,
        StaleStartCommand,
        ManualStopSkipFeedback,
        ManualStopAnotherIssue,
        ManualStopBestTime,
        ManualStopInaccurateReadings,
        ManualStopnoReadings,
        ManualStopsensorFellOff,
        ManualStopbleedingDiscomfort,
        SessionstoppedFromReceiver,
        NoSessiontoStop,
        StaleStopCommand,
        EndOfSession,
        SessionFailedReasonUnspecified,
        SessionFailedPermanentSensorFailure,
        SessionFailedAlgorithmassumptionViolation,
        SessionFailedAlgorithmunexpectedError,
        SessionFailedTransmitterError,
    }

    #endregion
}

#pragma warning restore 1591
