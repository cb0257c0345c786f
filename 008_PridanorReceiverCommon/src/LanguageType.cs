/*
 * Language codes stored as 16-bit values, with None as 0. Each member's trailing comment gives the
 * same value in decimal.
 */
namespace Pridanor.Receiver.Common
{
    public enum LanguageType : ushort
    {
        None = 0,
        English = 0x0409, // 1033
        French = 0x040c, // 1036
        German = 0x0407, // 1031
        Dutch = 0x0413, // 1043
        Spanish = 0x040a, // 1034
        Swedish = 0x041d, // 1053
        Italian = 0x0410, // 1040
        Czech = 0x0405, // 1029
        Finnish = 0x040b, // 1035
        French_Canada = 0x0c0c, // 3084
        Polish = 0x0415, // 1045
        Portuguese_Portugal = 0x0816, // 2070
        Danish = 0x0406, // 1030
        Hungarian = 0x040e, // 1038
        Norwegian_Bokmal = 0x0414, //1044
        Turkish = 0x041f, // 1055
        Slovenian = 0x0424, // 1060
        Arabic = 0x3801, // 14337
        Hebrew = 0x040d, // 1037
        Japanese = 0x0411, // 1041
        Slovakian = 0x041b, // 1051
        /// <summary>
        /// 0x412 is written with three hex digits but equals 0x0412, decimal 1042, as its comment
        /// states.
        /// </summary>
        Korean = 0x412, // 1042
    }
}
