/*
 * Byte identifiers for battery types, numbered 0 to 3 in declaration order.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum BatteryId : byte
    {
        East,
        Jauch,
        Csip,
        Honcell
    }
}
