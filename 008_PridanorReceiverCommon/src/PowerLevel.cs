namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Unknown = 0 is the default, and PowerSuspended follows as 4.
    /// </summary>
    public enum PowerLevel : byte
    {
        Unknown = 0,
        Power100mA,
        Power500mA,
        PowerMax,       // 0.7A no billboard or 1.0A with billboard board
        PowerSuspended
    }
}
