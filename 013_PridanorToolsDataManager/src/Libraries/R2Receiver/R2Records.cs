using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Pridanor.Common.Data;
using Pridanor.Receiver.Common;

namespace Pridanor.R2Receiver
{
    /// <summary>
    /// The first byte of each record in the R2 database (and the last byte of its footer); 0xFF is erased flash.
    /// </summary>
    public enum R2RecordType : byte
    {
        Sensor2 = 1,
        Meter = 2,
        Event = 3,
        Settings1Text = 4,
        Settings2Text = 5,
        Settings3Text = 6,
        Settings4Text = 7,
        Settings5Text = 8,
        Settings6Text = 9,
        Erased = 0xFF
    }

    /// <summary>
    /// The settings record's display mode: Blinded shows meter values only; Change marks a receiver whose sensor
    /// data the user chose to ignore.
    /// </summary>
    public enum R2DisplayMode : byte
    {
        Blinded = 0,
        Unblinded = 1,
        Change = 2
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2RecordHeader
    {
        public R2RecordType m_recordType;
        /// <summary>
        /// Seconds since R2ReceiverValues.R2BaseDateTime.
        /// </summary>
        public uint m_systemTime;
        public uint m_displayTime;
    }

    /// <summary>
    /// The CRC-16 covers every byte of the record before the footer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2RecordFooter
    {
        public ushort m_crc;
        public R2RecordType m_recordType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2Sensor2Record
    {
        public R2RecordHeader m_header;
        public ushort m_glucoseValue;
        public R2RecordFooter m_footer;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2MeterRecord
    {
        public R2RecordHeader m_header;
        public ushort m_glucoseValue;
        public uint m_glucoseTime;
        public R2RecordFooter m_footer;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2EventRecord
    {
        public R2RecordHeader m_header;
        public byte m_eventType;
        public byte m_eventSubType;
        public uint m_eventTime;
        public uint m_eventValue;
        public R2RecordFooter m_footer;
    }

    /// <summary>
    /// Settings record of the first receivers (Settings1Text).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2SettingsRecord
    {
        public R2RecordHeader m_header;
        public uint m_transmitterSerialNumber;
        public byte m_displayMode;
        /// <summary>
        /// The user's display time offset in milliseconds.
        /// </summary>
        public long m_externalOffset;
        public R2RecordFooter m_footer;
    }

    /// <summary>
    /// Settings record of the later receivers (Settings2Text to Settings6Text share its layout).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2Settings2Record
    {
        public R2RecordHeader m_header;
        public uint m_transmitterSerialNumber;
        public byte m_displayMode;
        public long m_externalOffset;
        public R2RecordFooter m_footer;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct R2FWHeader
    {
        public uint m_revision;
        public uint m_databaseRevision;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HardwareConfiguration
    {
        public uint ReceiverId;
        public Guid ReceiverInstanceId;
    }

    /// <summary>
    /// A record's position among the records of its type in the database.
    /// </summary>
    public class RecordIndex
    {
        public int IndexSameRecords { get; set; }
    }

    public class Sensor2Record
    {
        public DateTime SystemTime { get; set; }
        public DateTime DisplayTime { get; set; }
        public ushort GlucoseValue { get; set; }
        public object Tag { get; set; }
    }

    public class MeterRecord
    {
        public DateTime SystemTime { get; set; }
        public DateTime DisplayTime { get; set; }
        public ushort GlucoseValue { get; set; }
        public DateTime GlucoseTimeStamp { get; set; }
        public object Tag { get; set; }
    }

    public class EventRecord
    {
        public DateTime SystemTime { get; set; }
        public DateTime DisplayTime { get; set; }
        public DateTime EventTimeStamp { get; set; }
        public UserEvent EventType { get; set; }
        public byte EventSubType { get; set; }
        public uint EventValue { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// A settings record as read from the receiver or its database: the record's bytes and its type.
    /// </summary>
    public class SettingsRecord
    {
        private readonly byte[] m_record;

        public SettingsRecord(byte[] data, int offset)
        {
            R2RecordType recordType = (R2RecordType)data[offset];
            int size = recordType == R2RecordType.Settings1Text ? Marshal.SizeOf(typeof(R2SettingsRecord)) : Marshal.SizeOf(typeof(R2Settings2Record));
            m_record = new byte[size];
            Array.Copy(data, offset, m_record, 0, size);
        }

        public R2RecordType RecordType
        {
            get { return (R2RecordType)m_record[0]; }
        }

        public R2SettingsRecord GetInternalRecordAsSettings1Record()
        {
            return (R2SettingsRecord)DataTools.ConvertBytesToObject(m_record, 0, typeof(R2SettingsRecord));
        }

        public R2Settings2Record GetInternalRecordAsSettings2Record()
        {
            return (R2Settings2Record)DataTools.ConvertBytesToObject(m_record, 0, typeof(R2Settings2Record));
        }

        public DateTime SystemTime
        {
            get { return R2ReceiverValues.R2BaseDateTime.AddSeconds(GetInternalRecordAsSettings2Record().m_header.m_systemTime); }
        }

        public byte DisplayModeCode
        {
            get { return GetInternalRecordAsSettings2Record().m_displayMode; }
        }

        /// <summary>
        /// The name of the BlindedModeType the display mode stands for.
        /// </summary>
        public string DisplayMode
        {
            get { return (DisplayModeCode == (byte)R2DisplayMode.Blinded ? BlindedModeType.Blinded : BlindedModeType.Unblinded).ToString(); }
        }

        public uint TransmitterSerialNumber
        {
            get { return GetInternalRecordAsSettings2Record().m_transmitterSerialNumber; }
        }

        public string TransmitterCode
        {
            get { return TransmitterSerialNumber.ToString("X8"); }
        }

        public TimeSpan UserOffset
        {
            get { return TimeSpan.FromMilliseconds(GetInternalRecordAsSettings2Record().m_externalOffset); }
        }
    }

    public class R2DatabaseRecords
    {
        public R2DatabaseRecords()
        {
            Sensor2Records = new List<Sensor2Record>();
            MeterRecords = new List<MeterRecord>();
            EventRecords = new List<EventRecord>();
            SettingsRecords = new List<SettingsRecord>();
        }

        public List<Sensor2Record> Sensor2Records { get; private set; }
        public List<MeterRecord> MeterRecords { get; private set; }
        public List<EventRecord> EventRecords { get; private set; }
        public List<SettingsRecord> SettingsRecords { get; private set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public enum ProgressState
        {
            InitiatingState,
            RoutingState,
            CompletedState
        }

        public ProgressEventArgs(ProgressState state, int percentage)
        {
            State = state;
            Percentage = percentage;
        }

        public ProgressState State { get; private set; }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int Percentage { get; private set; }
    }

    public static class R2ReceiverValues
    {
        public static readonly DateTime R2BaseDateTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public const uint DatabaseStartAddress = 0x00010000u;
        public const uint DatabaseBlockSize = 1024u;
        public const uint DatabaseBlockCount = 256u;

        // Progress "percentages" that mark a ProgressEventArgs of the database, event log or error log read.
        public const int BackgroundWorkerIdForDatabase = 1001;
        public const int BackgroundWorkerIdForEventLog = 1002;
        public const int BackgroundWorkerIdForErrorLog = 1003;
    }
}
