/*
 * Names tones as int values, None at 0 and 1 to 15 not sorted by pitch, including one two-note
 * mix; each other name gives a note and octave.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum ToneId
    {
        None = 0,
        FSharp6 = 1,
        DSharp6 = 2,
        CSharp6 = 3,
        DSharp7 = 4,
        G6 = 5,
        D6 = 6,
        F6 = 7,
        C6 = 8,
        B6 = 9,
        E6 = 10,
        C7 = 11,
        E7 = 12,
        G7 = 13,
        MixD6E6 = 14,
        C3 = 15
    }

    #endregion
}

#pragma warning restore 1591
