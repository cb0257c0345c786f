/*
 * Byte enum of self-diagnostic failure reasons; None, value zero, is the default.
 */
namespace Pridanor.Receiver.Common
{
	public enum SelfDiagnosticFailedReason : byte
	{
		None,
		VibratorMotorNotWorking,
		BadSpeaker
	}
}
