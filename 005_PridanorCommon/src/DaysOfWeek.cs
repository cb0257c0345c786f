/*
 * Byte-backed day enum numbered Sunday = 0 to Saturday = 6, the same order and values as
 * System.DayOfWeek, so casts between them keep the day. Each member carries a LocalizationKey
 * attribute naming its plural display resource.
 */
namespace Pridanor.Common
{
    public enum DaysOfWeek : byte
    {
        [LocalizationKey("Enum_Common_DaysOfWeek_Sundays")]
        Sunday          = 0,

        [LocalizationKey("Enum_Common_DaysOfWeek_Mondays")]
        Monday          = 1,

        [LocalizationKey("Enum_Common_DaysOfWeek_Tuesdays")]
        Tuesday         = 2,

        [LocalizationKey("Enum_Common_DaysOfWeek_Wednesdays")]
        Wednesday       = 3,

        [LocalizationKey("Enum_Common_DaysOfWeek_Thursdays")]
        Thursday        = 4,

        [LocalizationKey("Enum_Common_DaysOfWeek_Fridays")]
        Friday          = 5,

        [LocalizationKey("Enum_Common_DaysOfWeek_Saturdays")]
        Saturday        = 6,
    }
}
