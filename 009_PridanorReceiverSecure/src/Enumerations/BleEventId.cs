/*
 * Byte event ids for Bluetooth LE responses run from 0x31 to 0x3B, with Base at 0x30 and End at
 * 0x3C bracketing them and None kept at 0 outside that range.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum BleEventId : byte
    {
        None = 0,
        Base = 0x30,
        RelDiscRsp = 0x31,
        CharDiscRsp = 0x32,
        DescDiscRsp = 0x33,
        CharValByUuidReadsp = 0x34,
        ReadRsp = 0x35,
        ReadRspError = 0x36,
        CharValsReadsp = 0x37,
        WriteRsp = 0x38,
        Ind = 0x39,
        Notify = 0x3A,
        Timeout = 0x3B,
        End = 0x3C
    }
}
