namespace Pridanor.Receiver.Common
{
	/// <summary>
	/// Byte enum of vibration sequences; Max is 8, one past Single at 7.
	/// </summary>
	public enum VibrationSequence : byte
	{
		None,
		LowPattern,
		HighPattern,
		FixedLowPattern,
		OtherPattern,
		FourSecondPattern,
		PredictiveLowPattern,
		Single,
		Max
	}
}
