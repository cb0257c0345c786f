/*
 * Byte bit flags where each member sets one of the eight bits, so statuses combine: CrcErrorInAsic
 * | AsicPowerOnResetDetected is 0x09.
 */
using System;



namespace Pridanor.Receiver.Common
{
    [Flags]
    public enum RFPacketStatus : byte
    {
        None = 0x00,
        CrcErrorInAsic = 1 << 0,
        MicroprocessorPowerOnResetDetected = 1 << 1,
        AsicConfigurationError = 1 << 2,
        AsicPowerOnResetDetected = 1 << 3,
        AsicRfTimingErrorDataEarly = 1 << 4,
        AsicRfTimingErrorDataLate = 1 << 5,
        NoAsicDataAfterRfTimeInterrupt = 1 << 6,
        NoAsicSofBitAfterRfTimeInterrupt = 1 << 7
    };
}
