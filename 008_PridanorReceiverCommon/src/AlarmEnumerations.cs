/*
 * Byte-backed codes for alarm kinds, alarm subtypes, and the exercise, health and insulin
 * categories. Each enum puts its empty value at 0, named Null or Unused.
 */
namespace Pridanor.Receiver.Common
{
    public enum Alarm : byte
    {
        Null = 0,
        HighAlarm = 1,
        LowAlarm = 2,
        RiseRateAlarm = 3,
        FallRateAlarm = 4,
        OutOfRangeAlarm = 5,
        OtherAlarm = 6,
        PredictiveLowAlarm = 7,
        NoDataAlarm = 8
    };

    public enum AlarmSubType : byte
    {
        Unused = 0,
        CountsAberration = 1,
        AberrationDetected = 2,
        TerminalNoise = 3,
        OutOfRange = 4
    };

    public enum Exercise : byte
    {
        Null = 0,
        Light,
        Medium,
        Heavy,
        /// <summary>
        /// MaxValue follows Heavy implicitly, so it equals 4, one above the last exercise level.
        /// </summary>
        MaxValue
    };

    public enum Health : byte
    {
        Null = 0,
        Illness,
        Stress,
        HighSymptoms,
        LowSymptoms,
        Cycle,
        Alcohol
    };

    public enum Insulin : byte
    {
        Null = 0,
        FastActing,
        LongActing
    };
}
