/*
 * Byte enum of sensor session states, numbered implicitly from None at zero, so each member's
 * value is its position in the list.
 */
namespace Pridanor.Receiver.Common
{
	public enum SensorSessionState : byte
	{
		None,
		SensorRemoved,
		SessionExpired,
		ResidualAberration,
		CountsAberration,
		TryingToStartSecondSession,
		SensorShutOffDueToTimeLoss,
		/// <summary>
		/// Values come from order alone, so SessionStarted is 7; inserting a member above it would
		/// shift every later value.
		/// </summary>
		SessionStarted,
		BadTransmitter,
		EnteringManufacturingMode,
		SessionStartedOnTransmitterFromThisDisplay,
		StaleStartCommand,
		JoinedSessionOnTransmitter,
		TransmitterInANewerSession,
		SessionStoppedOnTransmitterFromThisDisplay,
		StaleStopCommand,
		NoMatchingSessionForStop,
		SessionAlreadyStoppedOnTransmitter,
		SessionStoppedDueToTransmitterEndOfLife,
		SensorFailedDuetoProgressiveSensorDecline,
		/// <summary>
		/// This member is 20 and the next is 21, the last.
		/// </summary>
		AutoCalibrationSessionStartedOnTransmitterFromThisDisplay,
		JoinedAutoCalibrationSessionOnTransmitter
	}
}
