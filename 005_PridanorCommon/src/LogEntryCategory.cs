/*
 * Log entry kinds with explicit values 0 to 7; Unknown is zero, so an unset category reads as
 * Unknown.
 */
namespace Pridanor.Common
{
    public enum LogEntryCategory
    {
        Unknown         = 0,
        Debug           = 1,
        Information     = 2,
        Warning         = 3,
        Error           = 4,
        Comment         = 5,
        Trace           = 6,
        Exception       = 7,
    }
}
