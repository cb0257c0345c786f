/*
 * Byte night mode events: 1–2 are manual start and end, 3 is auto start, and 4–5 are timeouts.
 */
namespace Pridanor.Receiver.Common
{
    public enum NightModeEventType : byte
    {
        None = 0,
        ManualStart = 1,
        ManualEnd = 2,
        AutoStart = 3,
        AutoModeTimeOut = 4,
        ManualModeTimeOut = 5
    }
}
