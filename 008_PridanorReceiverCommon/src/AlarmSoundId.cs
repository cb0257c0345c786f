/*
 * Sound identifiers stored as 16-bit values, with 0 meaning no sound.
 */
namespace Pridanor.Receiver.Common
{
    public enum AlarmSoundId : short
    {
        None = 0,
        FixedLow = 1,
        UserSelectLow = 2,
        UserSelectHigh = 3,
        RiseRate = 4,
        FallRate = 5,
        OtherAlarms = 6,
        OutOfRange = 7,
        Error = 8,
        Beep = 9,
        FourFequencies = 10,
        BootUpBeeps = 11,
        VolumeSample = 12,
        /// <summary>
        /// Values 13 through 19 repeat the sounds of 1 through 7 in the same order with the
        /// SevenPlus prefix. Values 20 through 24 add hyposafe, predictive-low and short variants.
        /// </summary>
        SevenPlusFixedLow = 13,
        SevenPlusUserSelectLow = 14,
        SevenPlusUserSelectHigh = 15,
        SevenPlusRiseRate = 16,
        SevenPlusFallRate = 17,
        SevenPlusOtherAlarms = 18,
        SevenPlusOutOfRange = 19,
        HyposafeFixedLow = 20,
        PredictiveLow = 21,
        HyposafePredictiveLow = 22,
        SevenPlusPredictiveLow = 23,
        SevenPlusShortSingle = 24
    }
}
