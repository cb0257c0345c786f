/*
 * Byte codes for Bluetooth LE connection events, from None at 0 to BleEventError at 3.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum BleConnectionEventType : byte
    {
        None,
        UnexpectedDisconnect,
        BleEventUnknown,
        BleEventError
    }
}
