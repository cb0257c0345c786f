using System;
using Pridanor.Receiver.Common;

namespace Pridanor.ReceiverApi
{
    /// <summary>
    /// An EGV record of a downloaded database page (Pridanor.Receiver.Common's record).
    /// </summary>
    public class EGVRecord : Pridanor.Receiver.Common.EGVRecord
    {
        public EGVRecord(byte[] data, int offset, int recordRevision) : base(data, offset, recordRevision)
        {
        }
    }

    /// <summary>
    /// A meter record: system and display seconds (u32), meter value (u16), meter seconds (u32), CRC-16.
    /// </summary>
    public class MeterRecord
    {
        public const int RecordLength = 16;

        public MeterRecord(byte[] data, int offset)
        {
            SystemTime = Pridanor.Receiver.Common.ReceiverTools.ConvertReceiverTimeToDateTime(BitConverter.ToUInt32(data, offset));
            DisplayTime = Pridanor.Receiver.Common.ReceiverTools.ConvertReceiverTimeToDateTime(BitConverter.ToUInt32(data, offset + 4));
            MeterValue = BitConverter.ToUInt16(data, offset + 8);
            MeterTime = Pridanor.Receiver.Common.ReceiverTools.ConvertReceiverTimeToDateTime(BitConverter.ToUInt32(data, offset + 10));
        }

        public DateTime SystemTime { get; private set; }
        public DateTime DisplayTime { get; private set; }
        public ushort MeterValue { get; private set; }
        public DateTime MeterTime { get; private set; }
        public uint RecordNumber { get; set; }
    }

    /// <summary>
    /// A user event record: system and display seconds (u32), event type and sub type (u8), event seconds (u32),
    /// value (u32), CRC-16.
    /// </summary>
    public class EventRecord
    {
        public const int RecordLength = 20;

        public EventRecord(byte[] data, int offset)
        {
            SystemTime = Pridanor.Receiver.Common.ReceiverTools.ConvertReceiverTimeToDateTime(BitConverter.ToUInt32(data, offset));
            DisplayTime = Pridanor.Receiver.Common.ReceiverTools.ConvertReceiverTimeToDateTime(BitConverter.ToUInt32(data, offset + 4));
            EventType = (UserEvent)data[offset + 8];
            EventSubType = data[offset + 9];
            EventTime = Pridanor.Receiver.Common.ReceiverTools.ConvertReceiverTimeToDateTime(BitConverter.ToUInt32(data, offset + 10));
            EventValue = BitConverter.ToUInt32(data, offset + 14);
        }

        public DateTime SystemTime { get; private set; }
        public DateTime DisplayTime { get; private set; }
        public UserEvent EventType { get; private set; }
        public byte EventSubType { get; private set; }
        public DateTime EventTime { get; private set; }
        public uint EventValue { get; private set; }
        public uint RecordNumber { get; set; }
    }
}
