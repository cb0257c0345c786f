/*
 * Byte-sized Bluetooth LE link states, implicitly numbered from Idle at 0 to Reconnecting at 4.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum BleConnectionState : byte
    {
        Idle,
        Pairing,
        Connected,
        MissedOneInterval,
        Reconnecting
    }
}
