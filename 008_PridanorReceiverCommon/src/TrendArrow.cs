/*
 * Byte enum of trend arrows, from DoubleUp at 1 down to DoubleDown at 7.
 */
namespace Pridanor.Receiver.Common
{
	public enum TrendArrow : byte
	{
		None,
		DoubleUp,
		SingleUp,
		FortyFiveUp,
		Flat,
		FortyFiveDown,
		SingleDown,
		DoubleDown,
		NotComputable,
		RateOutOfRange
	}
}
