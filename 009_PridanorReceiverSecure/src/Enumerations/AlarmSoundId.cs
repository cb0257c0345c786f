/*
 * Numbers alarm and test sounds as 16-bit values with explicit codes; referencing the type
 * produces an obsolete warning pointing to dynamic enumerations.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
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
        FourFrequencies = 10,
        BootUpBeeps = 11,
        VolumeSample = 12,

        /// <summary>
        /// From 13 on, alarm categories repeat with a SevenPlus prefix, except PredictiveLow at 20,
        /// whose SevenPlus twin is 21.
        /// </summary>
        SevenPlusFixedLow = 13,
        SevenPlusUserSelectLow = 14,
        SevenPlusUserSelectHigh = 15,
        SevenPlusRiseRate = 16,
        SevenPlusFallRate = 17,
        SevenPlusOtherAlarms = 18,
        SevenPlusOutOfRange = 19,
        PredictiveLow = 20,
        SevenPlusPredictiveLow = 21,
    }
}
