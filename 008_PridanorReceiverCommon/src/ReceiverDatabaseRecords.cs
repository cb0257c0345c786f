/*
 * Fixed-layout structs that mirror receiver database records byte for byte, plus XML wrappers for
 * the text some of those records hold. Each struct uses sequential layout with Pack = 1, so fields
 * sit back to back with no padding and Marshal.SizeOf gives the record's marshaled size. Each one
 * reports its record type, stored CRC and size through IGenericReceiverRecord, and turns its raw
 * second counts into DateTime values through ReceiverTools on every read. The two parameter
 * records carry XML as a fixed byte array that ConvertBytesToXmlText turns into text. The X
 * classes read and write named attributes of an XmlElement through the XObject base.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Sensor insertion time record, revision 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverInsertionTimeRecord : IGenericReceiverRecord
    {
        /// <summary>
        /// Raw receiver-time seconds. The SystemTimeStamp and DisplayTimeStamp getters below
        /// convert these counts on each read; no DateTime is stored in the struct.
        /// </summary>
        public uint SystemSeconds;
        public uint DisplaySeconds;
        /// <summary>
        /// 0xFFFFFFFF when no sensor is inserted.
        /// </summary>
        public uint InsertionTimeInSeconds;
        /// <summary>
        /// This is an enum field, so its byte width in the layout, and with it the offset of m_crc
        /// and the record size, follows from the enum's underlying type.
        /// </summary>
        public SensorSessionState SessionState;
        /// <summary>
        /// CRC as stored in the record. This struct only hands it out through RecordedCrc; nothing
        /// here computes or compares it.
        /// </summary>
        public ushort m_crc;

        /// <summary>
        /// Tests for the all-ones sentinel. InsertionTime below converts the field as it stands, so
        /// with no sensor it converts that sentinel value too.
        /// </summary>
        public bool IsInserted { get { return InsertionTimeInSeconds != UInt32.MaxValue; } }
        public DateTime InsertionTime { get { return ReceiverTools.ConvertReceiverTimeToDateTime(InsertionTimeInSeconds); } }
        /// <summary>
        /// SystemTime and DisplayTime return the same values as SystemTimeStamp and
        /// DisplayTimeStamp, so the record answers to both names.
        /// </summary>
        public DateTime SystemTime { get { return SystemTimeStamp; } }
        public DateTime DisplayTime { get { return DisplayTimeStamp; } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.InsertionTime; } }
        public ushort RecordedCrc { get { return m_crc; } }
        /// <summary>
        /// Marshal.SizeOf measures the marshaled layout of the boxed struct, so the result follows
        /// the field list and Pack = 1, not the contents of any instance.
        /// </summary>
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// Sensor insertion time record, revision 2: adds the transmitter time and the transmitter ID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverInsertionTimeRecord2 : IGenericReceiverRecord
    {
        public uint SystemSeconds;
        public uint DisplaySeconds;
        /// <summary>
        /// 0xFFFFFFFF when no sensor is inserted.
        /// </summary>
        public uint InsertionTimeInSeconds;
        public SensorSessionState SessionState;
        /// <summary>
        /// Placed after SessionState, so this field and the ones after it sit at offsets that
        /// revision 1 does not have; the two layouts differ from here on.
        /// </summary>
        public uint TransmitterTimeInSeconds;
        /// <summary>
        /// ByValArray with SizeConst = 6 gives the identifier a fixed 6-byte slot in the marshaled
        /// layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] TransmitterId;
        public ushort m_crc;

        public bool IsInserted { get { return InsertionTimeInSeconds != UInt32.MaxValue; } }
        public DateTime InsertionTime { get { return ReceiverTools.ConvertReceiverTimeToDateTime(InsertionTimeInSeconds); } }
        public DateTime SystemTime { get { return SystemTimeStamp; } }
        public DateTime DisplayTime { get { return DisplayTimeStamp; } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.InsertionTime; } }
        public ushort RecordedCrc { get { return m_crc; } }
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// Manufacturing parameters: an XML text (ASCII, ended by the first zero byte) stored in the record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverManufacturingParameterRecord : IGenericReceiverRecord
    {
        public uint SystemSeconds;
        public uint DisplaySeconds;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 490)]
        public byte[] Xml;
        public ushort m_crc;

        /// <summary>
        /// Converts the buffer on every read; no decoded text is kept in the struct.
        /// </summary>
        public string XmlData { get { return ReceiverTools.ConvertBytesToXmlText(Xml); } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.ManufacturingData; } }
        public ushort RecordedCrc { get { return m_crc; } }
        /// <summary>
        /// Layout is 4 + 4 + 490 + 2 bytes, so RecordSize is 500, the same as for
        /// ReceiverPCParameterRecord, which has identical fields.
        /// </summary>
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// PC software parameters: an XML text (ASCII, ended by the first zero byte) stored in the record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverPCParameterRecord : IGenericReceiverRecord
    {
        public uint SystemSeconds;
        public uint DisplaySeconds;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 490)]
        public byte[] Xml;
        public ushort m_crc;

        public string XmlData { get { return ReceiverTools.ConvertBytesToXmlText(Xml); } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.PcSoftwareParameter; } }
        public ushort RecordedCrc { get { return m_crc; } }
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// Transmitter information record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TransmitterInfoData : IGenericReceiverRecord
    {
        public uint SystemSeconds;
        public uint DisplaySeconds;
        /// <summary>
        /// Occupies offsets 8 to 13, so TransmitterVersion starts at offset 14, not on a four-byte
        /// boundary; Pack = 1 keeps it there without padding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] TransmitterId;
        public uint TransmitterVersion;
        public uint TransmiterSoftwareNumber;
        public ushort TransmitterRunTimeDays;
        /// <summary>
        /// The two dates are kept as raw uint counts; no getter converts them the way SystemSeconds
        /// is converted.
        /// </summary>
        public uint TransmitterActivationDate;
        public uint TransmiterActivateByDate;
        /// <summary>
        /// Bit 0 bond range valid, bit 1 versioned range valid.
        /// </summary>
        public byte IsBondedAndVersionedFlags;
        public ushort m_crc;

        public ReceiverRecordType RecordType { get { return ReceiverRecordType.TransmitterInfoData; } }
        public ushort RecordedCrc { get { return m_crc; } }
        /// <summary>
        /// With Pack = 1 the size is 4 + 4 + 6 + 4 + 4 + 2 + 4 + 4 + 1 + 2 = 35 bytes.
        /// </summary>
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// Transmitter private data record: a header record or a piece of the transmitter's data stream.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverTransmitterPrivateDataRecord : IGenericReceiverRecord
    {
        public uint SystemSeconds;
        public uint DisplaySeconds;
        /// <summary>
        /// Header is one byte at offset 8 and PayloadLength follows at offset 9 with no padding.
        /// Any nonzero Header byte makes IsHeader true.
        /// </summary>
        public byte Header;
        public ushort PayloadLength;
        /// <summary>
        /// Fixed 240-byte slot in the layout. PayloadLength is stored beside it, but this struct
        /// does not use that value to trim Payload.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 240)]
        public byte[] Payload;
        public ushort m_crc;

        public bool IsHeader { get { return Header != 0; } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.TransmitterPrivateData; } }
        public ushort RecordedCrc { get { return m_crc; } }
        /// <summary>
        /// With Pack = 1 the size is 4 + 4 + 1 + 2 + 240 + 2 = 253 bytes.
        /// </summary>
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// The manufacturing parameters as XML.
    /// </summary>
    public class XManufacturingParameterRecord : XObject
    {
        /// <summary>
        /// Passes a fixed name string to the XObject base, while the XmlElement overload hands over
        /// an existing element instead.
        /// </summary>
        public XManufacturingParameterRecord() : base("Manufacturing_Parameters")
        {
        }

        public XManufacturingParameterRecord(XmlElement element) : base(element)
        {
        }
    }

    /// <summary>
    /// The PC software parameters as XML.
    /// </summary>
    public class XPCParameterRecord : XObject
    {
        public XPCParameterRecord() : base("Parameters")
        {
        }

        public XPCParameterRecord(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// Each property gets or sets the named attribute of the wrapped element on every access,
        /// and the type argument to GetAttribute picks the result type.
        /// </summary>
        public Guid ReceiverId { get { return GetAttribute<Guid>("ReceiverId"); } set { SetAttribute("ReceiverId", value); } }
        public DateTimeOffset DateTimeCreated { get { return GetAttribute<DateTimeOffset>("DateTimeCreated"); } set { SetAttribute("DateTimeCreated", value); } }
        public Guid FirmwareImageId { get { return GetAttribute<Guid>("FirmwareImageId"); } set { SetAttribute("FirmwareImageId", value); } }
        public string Nickname { get { return GetAttribute("Nickname"); } set { SetAttribute("Nickname", value); } }
    }

    /// <summary>
    /// The receiver's firmware header as XML: one element whose attributes are the header's fields.
    /// </summary>
    public class XFirmwareHeader : XObject
    {
        public XFirmwareHeader(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// No setters are defined, so these values come only from the element passed to the
        /// constructor.
        /// </summary>
        public string ProductId { get { return GetAttribute("ProductId"); } }
        public string ProductName { get { return GetAttribute("ProductName"); } }
        public string SoftwareNumber { get { return GetAttribute("SoftwareNumber"); } }
        public string FirmwareVersion { get { return GetAttribute("FirmwareVersion"); } }
        public string ApiVersion { get { return GetAttribute("ApiVersion"); } }
        public string TestApiVersion { get { return GetAttribute("TestApiVersion"); } }
    }

    /// <summary>
    /// The receiver's database partition information as XML: one child element for each partition.
    /// </summary>
    public class XPartitionInfo : XObject
    {
        public XPartitionInfo(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// Builds a new XCollection over the same element on each read; the collection is not
        /// cached.
        /// </summary>
        public XCollection<XPartition> Partitions { get { return new XCollection<XPartition>(Element); } }
    }

    /// <summary>
    /// One database partition; Id is its <see cref="ReceiverRecordType"/>.
    /// </summary>
    public class XPartition : XObject
    {
        public XPartition(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// The new modifier hides an Id member of the base class, so code that holds an XPartition
        /// typed as XObject gets the base member, not this int attribute.
        /// </summary>
        public new int Id { get { return GetAttribute<int>("Id"); } }
    }

    /// <summary>
    /// A meter (blood glucose) entry of a sensor session.
    /// </summary>
    public class MeterRecord
    {
    }

    /// <summary>
    /// A settings record of a sensor session.
    /// </summary>
    public class SettingRecord
    {
    }
}
