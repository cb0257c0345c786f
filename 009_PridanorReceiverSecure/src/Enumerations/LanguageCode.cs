/*
 * Maps languages to short numeric codes, with None at zero; the codes are sparse, so an unlisted
 * number cast to LanguageCode gives an unnamed value.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum LanguageCode : short
    {
        None = 0,
        English = 1033,
        French = 1036,
        German = 1031,
        Dutch = 1043,
        Spanish = 1034,
        Swedish = 1053,
        Italian = 1040,
        Czech = 1029,
        Finnish = 1035,
        FrenchCanada = 3084,
        Polish = 1045,
        Portuguese = 2070,
        Danish = 1030,
        Hungarian = 1038,
        Norwegian = 1044,
        Turkish = 1055,
        Slovenian = 1060,
        /// <summary>
        /// 14337 is the largest code and still fits below the short maximum of 32767.
        /// </summary>
        Arabic = 14337,
        Hebrew = 1037,
        Japanese = 1041,
        Slovakian = 1051,
        Korean = 1042
    }

    #endregion
}

#pragma warning restore 1591
