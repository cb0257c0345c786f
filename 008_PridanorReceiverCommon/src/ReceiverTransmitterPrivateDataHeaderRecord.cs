/*
 * Header of four uints, a ushort CRC and six inline transmitter ID bytes. That is 24 bytes in all,
 * which needs no padding at default alignment.
 */
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
    public struct ReceiverTransmitterPrivateDataHeaderRecord
    {
        public uint StreamLength;
        public uint StartTxTime;
        public uint EndTxTime;
        public uint ManifestHeaderIndex;
        public ushort StreamingPayloadCRC;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] TransmitterId;
    }
}
