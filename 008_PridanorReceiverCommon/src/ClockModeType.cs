/*
 * Byte clock format: 0 is the 24-hour mode and 1 the 12-hour mode.
 */
namespace Pridanor.Receiver.Common
{
    public enum ClockModeType : byte
    {
        ClockMode24Hour = 0,
        ClockMode12Hour = 1,
    };
}
