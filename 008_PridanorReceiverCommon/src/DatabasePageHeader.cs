/*
 * Packed header that precedes a page's data. With Pack = 1 the fields sit back to back in
 * declaration order, so the header's byte size depends on ReceiverRecordType's underlying type.
 */
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DatabasePageHeader
    {
        public uint FirstRecordIndex;
        public uint NumberOfRecords;
        public ReceiverRecordType RecordType;
        public byte Revision;
        public uint PageNumber;
        public uint Reserved2;
        public uint Reserved3;
        public uint Reserved4;
        public ushort Crc;
    };
}
