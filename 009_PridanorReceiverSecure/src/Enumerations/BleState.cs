/*
 * Byte-sized Bluetooth LE connection steps, implicitly numbered 0 to 16 in declaration order, so
 * inserting a member here would renumber every later one.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum BleState : byte
    {
        ConnectionIntervalNotStarted,
        DisconnectRetry,
        TransmitterScan,
        ServiceDiscovery,
        Pake,
        Authentication,
        Pki,
        Pairing,
        SecureSubscribe,
        AuthenticationKeyExchange,
        Synchronization,
        SubscribeCgmAndExchange,
        TransmitterVersion,
        AppKeyExchange,
        UnsubscribeCgmAndExchange,
        CmgDataTransfer,
        Disconnect
    }
}
