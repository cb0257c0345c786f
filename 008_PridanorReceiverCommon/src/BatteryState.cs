/*
 * Byte battery states numbered from 0x01; no member has the value 0, so default(BatteryState) is
 * unnamed.
 */
namespace Pridanor.Receiver.Common
{
    public enum BatteryState : byte
    {
        Charging = 0x01,
        NotCharging = 0x02,
        NTCFault = 0x03,
        BadBattery = 0x04
    };
}
