/*
 * Parse walks the image block by block, reads the type byte of each record, picks its marshalled
 * structure, checks its CRC and hands it to DoAddRecord, which turns sensor, meter and event
 * records into the common record types and keeps settings records as raw SettingsRecord objects.
 * Times in records are seconds counted from R2ReceiverValues.R2BaseDateTime. DatabaseRecords and
 * LatestSettingsRecord are both replaced at the start of each Parse call, so they reflect the last
 * image parsed.
 */
using System;
using System.Runtime.InteropServices;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Receiver.Common;

namespace Pridanor.R2Receiver
{
    /// <summary>
    /// Reads the records of an R2 database image. Records follow each other within a block and never cross a
    /// block boundary: an erased byte (0xFF) where a record type is due ends the block's records, and a block that
    /// starts erased ends the database. A record whose CRC does not match (one being written) is skipped.
    /// </summary>
    public class R2DatabaseRecordsParser
    {
        /// <summary>
        /// Gives an empty result so DatabaseRecords is not null before the first Parse.
        /// </summary>
        public R2DatabaseRecordsParser()
        {
            DatabaseRecords = new R2DatabaseRecords();
        }

        public R2DatabaseRecords DatabaseRecords { get; private set; }

        /// <summary>
        /// The last settings record of the database, or null.
        /// </summary>
        public SettingsRecord LatestSettingsRecord { get; private set; }

        public void Parse(byte[] databaseRecords)
        {
            // Reset first, so a second Parse replaces rather than adds to the earlier records.
            DatabaseRecords = new R2DatabaseRecords();
            LatestSettingsRecord = null;
            int blockSize = (int)R2ReceiverValues.DatabaseBlockSize;

            // A last block shorter than DatabaseBlockSize is still walked, with end clamped to the
            // array length.
            for (int block = 0; block * blockSize < databaseRecords.Length; block++)
            {
                int offset = block * blockSize;
                int end = Math.Min(offset + blockSize, databaseRecords.Length);
                if (databaseRecords[offset] == (byte)R2RecordType.Erased)
                {
                    break;
                }

                // Each record starts where the previous one ended; e.g. two records of size s put
                // the next type byte at 2s, and an 0xFF there or reaching end moves on to the next
                // block's start.
                while (offset < end && databaseRecords[offset] != (byte)R2RecordType.Erased)
                {
                    R2RecordType recordType = (R2RecordType)databaseRecords[offset];
                    Type structure = DoGetRecordStructure(recordType);
                    // An unknown type or a record that would run past the block end throws rather
                    // than being skipped, since without a size the next record cannot be found.
                    if (structure == null || offset + Marshal.SizeOf(structure) > end)
                    {
                        throw new PridaNorException(string.Format("The R2 database holds an unknown record (type {0}) at offset {1}.", (byte)recordType, offset));
                    }
                    int size = Marshal.SizeOf(structure);
                    // The CRC covers the record's bytes before its last three, as in
                    // API.DoWriteSettings, and is compared with the ushort at size - 3 read in
                    // machine byte order; on a mismatch the record is dropped but offset still
                    // moves past it.
                    if (Crc.CalculateCrc16(databaseRecords, offset, size - 3) == BitConverter.ToUInt16(databaseRecords, offset + size - 3))
                    {
                        DoAddRecord(recordType, DataTools.ConvertBytesToObject(databaseRecords, offset, structure), databaseRecords, offset);
                    }
                    offset += size;
                }
            }
        }

        /// <summary>
        /// The five settings text types from Settings2Text on share R2Settings2Record; any other
        /// type gives null, which Parse treats as an unknown record.
        /// </summary>
        private static Type DoGetRecordStructure(R2RecordType recordType)
        {
            switch (recordType)
            {
                case R2RecordType.Sensor2: return typeof(R2Sensor2Record);
                case R2RecordType.Meter: return typeof(R2MeterRecord);
                case R2RecordType.Event: return typeof(R2EventRecord);
                case R2RecordType.Settings1Text: return typeof(R2SettingsRecord);
                case R2RecordType.Settings2Text:
                case R2RecordType.Settings3Text:
                case R2RecordType.Settings4Text:
                case R2RecordType.Settings5Text:
                case R2RecordType.Settings6Text: return typeof(R2Settings2Record);
                default: return null;
            }
        }

        /// <summary>
        /// Parse passes only types DoGetRecordStructure knows, so the default branch receives only
        /// the settings types.
        /// </summary>
        private void DoAddRecord(R2RecordType recordType, object record, byte[] data, int offset)
        {
            switch (recordType)
            {
                case R2RecordType.Sensor2:
                    R2Sensor2Record sensor = (R2Sensor2Record)record;
                    DatabaseRecords.Sensor2Records.Add(new Sensor2Record
                    {
                        SystemTime = ToDateTime(sensor.m_header.m_systemTime),
                        DisplayTime = ToDateTime(sensor.m_header.m_displayTime),
                        GlucoseValue = sensor.m_glucoseValue,
                        Tag = new RecordIndex { IndexSameRecords = DatabaseRecords.Sensor2Records.Count }
                    });
                    break;
                case R2RecordType.Meter:
                    R2MeterRecord meter = (R2MeterRecord)record;
                    DatabaseRecords.MeterRecords.Add(new MeterRecord
                    {
                        SystemTime = ToDateTime(meter.m_header.m_systemTime),
                        DisplayTime = ToDateTime(meter.m_header.m_displayTime),
                        GlucoseValue = meter.m_glucoseValue,
                        GlucoseTimeStamp = ToDateTime(meter.m_glucoseTime),
                        Tag = new RecordIndex { IndexSameRecords = DatabaseRecords.MeterRecords.Count }
                    });
                    break;
                case R2RecordType.Event:
                    R2EventRecord userEvent = (R2EventRecord)record;
                    DatabaseRecords.EventRecords.Add(new EventRecord
                    {
                        SystemTime = ToDateTime(userEvent.m_header.m_systemTime),
                        DisplayTime = ToDateTime(userEvent.m_header.m_displayTime),
                        EventTimeStamp = ToDateTime(userEvent.m_eventTime),
                        EventType = (UserEvent)userEvent.m_eventType,
                        EventSubType = userEvent.m_eventSubType,
                        EventValue = userEvent.m_eventValue,
                        Tag = new RecordIndex { IndexSameRecords = DatabaseRecords.EventRecords.Count }
                    });
                    break;
                default:
                    // Built from the raw bytes at offset rather than from the marshalled object;
                    // the last one kept in database order becomes LatestSettingsRecord.
                    LatestSettingsRecord = new SettingsRecord(data, offset);
                    DatabaseRecords.SettingsRecords.Add(LatestSettingsRecord);
                    break;
            }
        }

        /// <summary>
        /// E.g. 3,600 gives R2BaseDateTime plus one hour.
        /// </summary>
        private static DateTime ToDateTime(uint seconds)
        {
            return R2ReceiverValues.R2BaseDateTime.AddSeconds(seconds);
        }
    }
}
