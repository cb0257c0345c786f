/*
 * Packed 24-byte header: four uints, a ushort payload CRC, then the six transmitter ID bytes
 * inline with no padding.
 */
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverTransmitterManifestHeaderRecord
    {
        public uint StreamLength;
        public uint ManifestLength;
        public uint EncryptionInfoLength;
        public uint TransmitterInfoIndex;
        public ushort StreamingPayloadCRC;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] TransmitterId;
    }
}
