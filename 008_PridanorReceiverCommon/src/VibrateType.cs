namespace Pridanor.Receiver.Common
{
	/// <summary>
	/// Byte enum of vibrate types; the zero value is named Null, not None.
	/// </summary>
	public enum VibrateType : byte
	{
		Null,
		VibrateAndBeep,
		VibrateOnly,
		Silent
	}
}
