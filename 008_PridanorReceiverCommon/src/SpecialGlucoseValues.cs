/*
 * Ushort enum of special glucose codes, with some values set explicitly.
 */
namespace Pridanor.Receiver.Common
{
	public enum SpecialGlucoseValues : ushort
	{
		None,
		SensorNotActive,
		MinimallyEGVAberration,
		NoAntenna,
		/// <summary>
		/// The explicit values leave gaps, so 4, 7, 8 and 11 have no member name.
		/// </summary>
		SensorOutOfCal = 5,
		CountsAberration,
		AbsoluteAberration = 9,
		PowerAberration,
		RFBadStatus = 12,
		PredictionUnavailable
	}
}
