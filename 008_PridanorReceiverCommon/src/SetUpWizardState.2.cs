/*
 * Byte enum of setup wizard states, numbered by position from None at zero.
 */
namespace Pridanor.Receiver.Common
{
	public enum SetUpWizardState : byte
	{
		None,
		TimeNotSet,
		TimeSet,
		TransmitterIDSet,
		UserLowLevelSet,
		UserHighLevelSet,
		TimeFormatSet,
		LanguageNotSet,
		LanguageSet,
		Introduction,
		LowAlertsInfoDone,
		HighAlertsInfoDone,
		TransmitterIDInfoDone,
		PairingInfoDone,
		TransmitterIDRetry,
		PairingRetry,
		PairingSuccess,
		PairingDone,
		SensorCodeInfoDone,
		SensorCodeSet,
		SensorCodeSuccess,
		AlertInfoSetup1Seen,
		LowAlertInfoSetup2Seen,
		LowAlertInfoSetup3Seen,
		SensorCodeInfoSetup1Seen,
		SensorCodeConfirm,
		SensorCodeFailed12,
		SensorCodeFailed3,
		SensorCodeNoCode,
		TransmitterIDFind,
		TransmitterIDConfirm,
		PairingInfoConfirm,
		/// <summary>
		/// EmulationSetup is last, at 32; appending keeps earlier values, while inserting a member
		/// shifts them.
		/// </summary>
		EmulationSetup
	}
}
