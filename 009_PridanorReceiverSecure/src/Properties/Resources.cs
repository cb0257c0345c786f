/*
 * Holds constant progress and warning texts for erasing the receiver database, waiting for its
 * reboot, reconnecting and swapping software onto removable storage. The class shares its name
 * with the Resources class in the parent namespace. Code in Pridanor.Receiver.Secure therefore
 * reaches these texts only as Properties.Resources, because an unqualified Resources there
 * resolves to the other class. The texts with Format in their names have numbered slots that
 * callers fill with string.Format.
 */
namespace Pridanor.Receiver.Secure.Properties
{
    /// <summary>
    /// Progress texts reported while the receiver erases its database and reboots.
    /// </summary>
    internal static class Resources
    {
        internal const string AdditionalDelayRemainingTimeFormat = "Waiting an additional {0} before the receiver reboots.";
        internal const string BatteryRemovalOrReboot = "Waiting for the receiver to reboot.";
        internal const string BatteryRemovalOrRebootRemaininTimeFormat = "Waiting up to {0} for the receiver to reboot.";
        internal const string CommunicatingAfterReboot = "Communicating with the receiver after the reboot.";
        internal const string EraseAllDatabaseRequestSent = "Erase all databases request sent.";
        internal const string EraseDatabaseRequestSent = "Erase database request sent.";
        internal const string EraseDatabaseSuccessful = "The database was erased.";
        /// <summary>
        /// This text and the two percentage warnings at the end describe three bad inputs to a
        /// task-based percentage: a task number above the task count, a task number of zero, and a
        /// task count of zero.
        /// </summary>
        internal const string InvalidPercentageCalc = "The task number cannot be greater than the number of tasks.";
        internal const string ManualPositioningOfRemovableStorage = "Software swapping did not start: the removable storage must be positioned manually.";
        internal const string PreparingEraseAllDatabase = "Preparing to erase all databases.";
        internal const string RebootWaitCompleted = "Done waiting for the receiver to reboot.";
        internal const string ReceiverFoundOnPort = "The receiver was found on the port.";
        internal const string ReceiverNotFoundOnPort = "The receiver was not found on the port.";
        internal const string ReconnectedSuccessfullyAfterReset = "Reconnected to the receiver after the reset.";
        internal const string ReconnectingAfterSelfReboot = "Reconnecting to the receiver after its reboot.";
        /// <summary>
        /// Unlike the other formats here, this one fills its slots out of order. The first argument
        /// ({0}) is the port and the second ({1}) the waiting time, so callers pass the port first
        /// even though the time appears first in the sentence.
        /// </summary>
        internal const string ReconnectingAfterSelfRebootRemainingTimeFormat = "Waiting up to {1} for the receiver on port {0}.";
        internal const string ReconnectingStepFormat = "Reconnecting to the receiver (step {0}).";
        internal const string RemovableStorageReady = "The removable storage is ready.";
        internal const string RemovableStorageReadyForUpdate = "The removable storage is ready for the update.";
        /// <summary>
        /// A literal percent sign follows {0}, so the caller passes a bare number: 40 gives
        /// 'Software swapping in progress: 40%.' VerifyingRemovableStorageReadyPostponedFormat
        /// works the same way.
        /// </summary>
        internal const string RemovableStorageSwappingAllowedFormat = "Software swapping in progress: {0}%.";
        internal const string SoftwareSwappingDeadlineExpiredFormat = "Software swapping did not finish within {0}.";
        internal const string UnableToConnectAfterRebootFormat = "Unable to connect to the receiver within {0} after its reboot.";
        internal const string VerifyingRemovableStorageReadyFormat = "Verifying that the removable storage is ready (up to {0}).";
        internal const string VerifyingRemovableStorageReadyPostponedFormat = "Software swapping has not started ({0}%).";
        internal const string ZeroTaskPercentageWarning = "The task number must be 1 or more.";
        internal const string ZeroTasksPercentageWarning = "The number of tasks cannot be zero.";
    }
}
