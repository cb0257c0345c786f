/*
 * Turns the XML of a receiver download into three record lists. Parse walks each Partition under
 * ReceiverDownload, takes the record type from its Id and the record size from RecordLength, and
 * cuts each Page's decoded data into fixed-length records. Only EGV, meter and user event
 * partitions produce records, and other types are passed over.
 */
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;
using Pridanor.Receiver.Common;

namespace Pridanor.ReceiverApi
{
    /// <summary>
    /// Reads the EGV, meter and user event records of the database pages a download or receiver file holds.
    /// </summary>
    public class ReceiverDatabaseRecordsParser
    {
        public ReceiverDatabaseRecordsParser()
        {
            EgvRecords = new List<EGVRecord>();
            MeterRecords = new List<MeterRecord>();
            EventRecords = new List<EventRecord>();
        }

        public List<EGVRecord> EgvRecords { get; private set; }
        public List<MeterRecord> MeterRecords { get; private set; }
        public List<EventRecord> EventRecords { get; private set; }

        public void Parse(XmlDocument xReceiver)
        {
            // Clearing first means that a second Parse replaces the earlier results rather than
            // adding to them.
            EgvRecords.Clear();
            MeterRecords.Clear();
            EventRecords.Clear();

            foreach (XmlElement xPartitionElement in xReceiver.SelectNodes("ReceiverDownload/Partition"))
            {
                XObject xPartition = new XObject(xPartitionElement);
                // The record type comes from the partition's Id, not from each page's own
                // RecordType attribute.
                ReceiverRecordType recordType = (ReceiverRecordType)xPartition.GetAttribute<int>("Id");
                int recordLength = xPartition.GetAttribute<int>("RecordLength");

                foreach (XmlElement xPageElement in xPartitionElement.SelectNodes("Page"))
                {
                    XPageHeader page = new XPageHeader(xPageElement);
                    // PageData decodes the base64 text on every read, so it is taken once per
                    // page.
                    byte[] data = page.PageData;
                    for (uint index = 0; index < page.NumberOfRecords; index++)
                    {
                        // Records sit back to back, so with RecordLength 16, index 3 starts at
                        // byte 48.
                        int offset = (int)index * recordLength;
                        // Numbers continue from the page's first index: FirstRecordIndex 100 and
                        // index 3 give record 103.
                        uint recordNumber = page.FirstRecordIndex + index;
                        switch (recordType)
                        {
                            case ReceiverRecordType.EGVData:
                                // Only EGV records receive the page's revision, which their
                                // constructor takes, and the page number.
                                EgvRecords.Add(new EGVRecord(data, offset, page.Revision) { RecordNumber = recordNumber, PageNumber = page.PageNumber });
                                break;
                            case ReceiverRecordType.MeterData:
                                MeterRecords.Add(new MeterRecord(data, offset) { RecordNumber = recordNumber });
                                break;
                            case ReceiverRecordType.UserEventData:
                                EventRecords.Add(new EventRecord(data, offset) { RecordNumber = recordNumber });
                                break;
                        }
                    }
                }
            }
        }
    }
}
