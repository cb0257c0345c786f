/*
 * Byte enum of shutdown reasons; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Pridanor.Receiver.Common
{
	public enum ShutdownReason : byte
	{
		Unknown,
		PCComm,
		User,
		BatteryLow,
		ExitManufacturingAndShutoff,
		AccidentalPowerUp,
		Manual
	}
}
