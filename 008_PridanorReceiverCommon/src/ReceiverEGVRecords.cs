/*
 * Fixed-layout structs for the five revisions of the receiver's EGV record, each read byte for
 * byte with sequential layout and Pack = 1. One struct serves revisions 1 and 2. Revision 3 adds
 * the EGV's own system and transmitter second counts, a signed filtered rate and an algorithm
 * status byte, and revision 4 keeps exactly those fields. Revision 5 adds a projected value right
 * after GlucoseValue. Every struct answers the IGenericReceiverRecord members the same way,
 * converting second counts through ReceiverTools on each read and decoding its Flags byte with bit
 * masks.
 */
using System;
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// EGV record, revisions 1 and 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverEGVRecord : IGenericReceiverRecord
    {
        /// <summary>
        /// These are const members, which take no space in the layout, so they do not change
        /// RecordSize.
        /// </summary>
        public const int Revision1_Gen2 = 1;
        public const int Revision2_G4_1 = 2;

        public uint SystemSeconds;
        public uint DisplaySeconds;
        /// <summary>
        /// GlucoseValue is two bytes at offset 8, right after the two second counts. TrendArrow and
        /// NoiseMode are enums, and their underlying types set where Flags and m_crc fall.
        /// </summary>
        public ushort GlucoseValue;
        public TrendArrow TrendArrow;
        public NoiseMode NoiseMode;
        /// <summary>
        /// Bit 0 immediate match, bit 1 display only.
        /// </summary>
        public byte Flags;
        public ushort m_crc;

        /// <summary>
        /// Each getter masks one bit. For example, Flags = 0x03 makes IsImmediateMatch and
        /// IsDisplayOnly both true, while 0x01 makes only the first true; this revision reads no
        /// higher bits.
        /// </summary>
        public bool IsImmediateMatch { get { return (Flags & 0x01) != 0; } }
        public bool IsDisplayOnly { get { return (Flags & 0x02) != 0; } }
        public DateTime SystemTime { get { return SystemTimeStamp; } }
        public DateTime DisplayTime { get { return DisplayTimeStamp; } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.EGVData; } }
        public ushort RecordedCrc { get { return m_crc; } }
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// EGV record, revision 3: adds the EGV's own system and transmitter times, the filtered rate and the algorithm state.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverEGVRecord3 : IGenericReceiverRecord
    {
        public const int Revision3_G4_2 = 3;

        public uint SystemSeconds;
        public uint DisplaySeconds;
        /// <summary>
        /// Kept as raw second counts that no getter converts. With these two fields in front,
        /// GlucoseValue moves to offset 16.
        /// </summary>
        public uint EgvSystemTimeSeconds;
        public uint EgvTransmitterTimeSeconds;
        public ushort GlucoseValue;
        public TrendArrow TrendArrow;
        public NoiseMode NoiseMode;
        /// <summary>
        /// Signed byte, so a stored 0xFF reads as -1, not 255.
        /// </summary>
        public sbyte FilteredRate;
        public byte AlgorithmStatus;
        /// <summary>
        /// Bit 0 immediate match, bit 1 display only, bit 2 from BG processing on the transmitter, bit 3 backfilled.
        /// </summary>
        public byte Flags;
        public ushort m_crc;

        /// <summary>
        /// For example, Flags = 0x0C makes IsFromBGProcessingOnTx and IsBackfilled true and the
        /// first two getters false.
        /// </summary>
        public bool IsImmediateMatch { get { return (Flags & 0x01) != 0; } }
        public bool IsDisplayOnly { get { return (Flags & 0x02) != 0; } }
        public bool IsFromBGProcessingOnTx { get { return (Flags & 0x04) != 0; } }
        public bool IsBackfilled { get { return (Flags & 0x08) != 0; } }
        public DateTime SystemTime { get { return SystemTimeStamp; } }
        public DateTime DisplayTime { get { return DisplayTimeStamp; } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.EGVData; } }
        public ushort RecordedCrc { get { return m_crc; } }
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// EGV record, revision 4: the layout of revision 3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverEGVRecord4 : IGenericReceiverRecord
    {
        /// <summary>
        /// Only this constant differs from ReceiverEGVRecord3. The field list is identical, so both
        /// structs give the same RecordSize.
        /// </summary>
        public const int Revision4_G5 = 4;

        public uint SystemSeconds;
        public uint DisplaySeconds;
        public uint EgvSystemTimeSeconds;
        public uint EgvTransmitterTimeSeconds;
        public ushort GlucoseValue;
        public TrendArrow TrendArrow;
        public NoiseMode NoiseMode;
        public sbyte FilteredRate;
        public byte AlgorithmStatus;
        /// <summary>
        /// Bit 0 immediate match, bit 1 display only, bit 2 from BG processing on the transmitter, bit 3 backfilled.
        /// </summary>
        public byte Flags;
        public ushort m_crc;

        public bool IsImmediateMatch { get { return (Flags & 0x01) != 0; } }
        public bool IsDisplayOnly { get { return (Flags & 0x02) != 0; } }
        public bool IsFromBGProcessingOnTx { get { return (Flags & 0x04) != 0; } }
        public bool IsBackfilled { get { return (Flags & 0x08) != 0; } }
        public DateTime SystemTime { get { return SystemTimeStamp; } }
        public DateTime DisplayTime { get { return DisplayTimeStamp; } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.EGVData; } }
        public ushort RecordedCrc { get { return m_crc; } }
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }

    /// <summary>
    /// EGV record, revision 5: adds the projected glucose value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ReceiverEGVRecord5 : IGenericReceiverRecord
    {
        public const int Revision5_G6 = 5;

        public uint SystemSeconds;
        public uint DisplaySeconds;
        public uint EgvSystemTimeSeconds;
        public uint EgvTransmitterTimeSeconds;
        public ushort GlucoseValue;
        /// <summary>
        /// Sits at offset 18, right after GlucoseValue, so TrendArrow and every later field lie two
        /// bytes further on than in revision 4.
        /// </summary>
        public ushort ProjectedGlucoseValue;
        public TrendArrow TrendArrow;
        public NoiseMode NoiseMode;
        public sbyte FilteredRate;
        public byte AlgorithmStatus;
        /// <summary>
        /// Bit 0 immediate match, bit 1 display only, bit 2 from BG processing on the transmitter, bit 3 backfilled.
        /// </summary>
        public byte Flags;
        public ushort m_crc;

        public bool IsImmediateMatch { get { return (Flags & 0x01) != 0; } }
        public bool IsDisplayOnly { get { return (Flags & 0x02) != 0; } }
        public bool IsFromBGProcessingOnTx { get { return (Flags & 0x04) != 0; } }
        public bool IsBackfilled { get { return (Flags & 0x08) != 0; } }
        public DateTime SystemTime { get { return SystemTimeStamp; } }
        public DateTime DisplayTime { get { return DisplayTimeStamp; } }
        public ReceiverRecordType RecordType { get { return ReceiverRecordType.EGVData; } }
        public ushort RecordedCrc { get { return m_crc; } }
        /// <summary>
        /// The result is two bytes larger than ReceiverEGVRecord4's because of
        /// ProjectedGlucoseValue; the Revision5_G6 constant adds nothing to it.
        /// </summary>
        public int RecordSize { get { return Marshal.SizeOf(this); } }
        public DateTime SystemTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(SystemSeconds); } }
        public DateTime DisplayTimeStamp { get { return ReceiverTools.ConvertReceiverTimeToDateTime(DisplaySeconds); } }
    }
}
