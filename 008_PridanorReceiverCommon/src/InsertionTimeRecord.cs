/*
 * Wraps one receiver insertion-time database record so callers can read it the same way whichever
 * of two layout revisions it was stored in. The constructor parses the raw bytes into a revision-1
 * or revision-2 record, keeps it in the matching field and then stores the revision. Every
 * field-backed getter goes through DoGetProperty, which picks the stored record by that revision
 * and reads a property by name. Derived values such as the transmitter offset and the XML form are
 * built on top of those getters.
 */
using System;
using System.Xml;

using Pridanor.Receiver.Common;

namespace Pridanor.Receiver.Common
{
    public class InsertionTimeRecord : IGenericRecord
    {
        /// <summary>
        /// Only one of these two fields is filled for an instance: the one that matches the
        /// revision passed to the constructor.
        /// </summary>
        private ReceiverInsertionTimeRecord insertionTimeRecord;
        private ReceiverInsertionTimeRecord2 insertionTimeRecord2;

        /// <summary>
        /// The setter is private and is called only at the end of a successful constructor, so the
        /// revision never changes after parsing.
        /// </summary>
        public int RecordRevision
        {
            get
            {
                return recordRevision;
            }
            private set
            {
                recordRevision = value;
            }
        }

        private int recordRevision;

        /// <summary>
        /// Hands the buffer, offset, record type and revision to
        /// ReceiverTools.DatabaseRecordFactory and casts the result to the layout type for that
        /// revision. Any revision other than 1 or 2 throws.
        /// </summary>
        public InsertionTimeRecord(byte[] data, int offset, int recordRevision)
        {
            switch (recordRevision)
            {
            case 1:
                insertionTimeRecord = (ReceiverInsertionTimeRecord)ReceiverTools.DatabaseRecordFactory(insertionTimeRecord.RecordType, recordRevision, data, offset);
                // Revision 1 has no transmitter id to read, so the code is an empty string.
                TransmitterCode = string.Empty;
                break;
            case 2:
                insertionTimeRecord2 = (ReceiverInsertionTimeRecord2)ReceiverTools.DatabaseRecordFactory(insertionTimeRecord2.RecordType, recordRevision, data, offset);
                System.Text.Encoding ascii = new System.Text.ASCIIEncoding();
                // Decodes the raw TransmitterId bytes as ASCII text.
                TransmitterCode = ascii.GetString(insertionTimeRecord2.TransmitterId);
                break;
            default:
                // This throws before RecordRevision is assigned, so no instance exists with an
                // unsupported revision.
                throw new Pridanor.Common.PridaNorException(string.Format("Invalid InsertionTimeRecord Revision:{0} RecordType:{1}", recordRevision, ReceiverRecordType.InsertionTime.ToString()));
            }

            RecordRevision = recordRevision;
        }

        /// <summary>
        /// Looks up the named property through CommonTools.GetProperty on whichever parsed record
        /// matches RecordRevision. The property name must exist on that revision's type.
        /// </summary>
        private T DoGetProperty<T>(string propertyName)
        {
            object learnedContainer = null;
            switch (RecordRevision)
            {
            case 1:
                learnedContainer = insertionTimeRecord;
                break;
            case 2:
                learnedContainer = insertionTimeRecord2;
                break;
            default:
                throw new Pridanor.Common.PridaNorException(string.Format("Invalid InsertionTimeRecord Revision:{0} RecordType:{1}", RecordRevision, ReceiverRecordType.InsertionTime.ToString()));
            }
            return Pridanor.Common.CommonTools.GetProperty<T>(propertyName, learnedContainer);
        }

        public System.DateTime InsertionTime
        {
            get
            {
                return this.DoGetProperty<System.DateTime>("InsertionTime");
            }
        }

        public SensorSessionState SessionState
        {
            get
            {
                return this.DoGetProperty<SensorSessionState>("SessionState");
            }
        }

        public uint InsertionTimeInSeconds
        {
            get
            {
                return this.DoGetProperty<uint>("InsertionTimeInSeconds");
            }
        }

        /// <summary>
        /// Revision 2 stores this value directly. For revision 1 it is derived as the whole seconds
        /// between InsertionTime and ReceiverValues.ReceiverBaseDateTime; an insertion 90 seconds
        /// after the base gives 90.
        /// </summary>
        public uint TransmitterTimeSeconds
        {
            get
            {
                if (RecordRevision >= 2)
                {
                    return this.DoGetProperty<uint>("TransmitterTimeInSeconds");
                }
                else
                {
                    System.DateTime insertionTime = InsertionTime;
                    System.TimeSpan t = insertionTime.Subtract(ReceiverValues.ReceiverBaseDateTime);
                    // Convert.ToUInt32 rounds the fractional seconds to the nearest whole number
                    // and throws OverflowException if the span is negative or too large for a
                    // uint.
                    return System.Convert.ToUInt32(t.TotalSeconds);
                }
            }
        }

        public long TransmitterTimeOffset
        {
            get
            {
                // A transmitter time of UInt32.MaxValue is treated as unset and reported as -1.
                if (TransmitterTimeSeconds == System.UInt32.MaxValue)
                {
                    return -1;
                }
                else
                {
                    // For example, an insertion at 5000 seconds with a transmitter time of 3000
                    // seconds gives an offset of 2000.
                    long transmitterTimeOffset = InsertionTimeInSeconds - TransmitterTimeSeconds;
                    return transmitterTimeOffset;
                }
            }
        }

        public bool IsInserted
        {
            get
            {
                return this.DoGetProperty<bool>("IsInserted");
            }
        }

        /// <summary>
        /// Filled in by the constructor but publicly settable, so callers can replace the decoded
        /// value.
        /// </summary>
        public string TransmitterCode
        {
            get
            {
                return transmitterCode;
            }
            set
            {
                transmitterCode = value;
            }
        }

        public System.DateTime SystemTime
        {
            get
            {
                return this.DoGetProperty<System.DateTime>("SystemTime");
            }
        }

        private string transmitterCode;

        public System.DateTime DisplayTime
        {
            get
            {
                return this.DoGetProperty<System.DateTime>("DisplayTime");
            }
        }

        public ReceiverRecordType RecordType
        {
            get
            {
                return this.DoGetProperty<ReceiverRecordType>("RecordType");
            }
        }

        /// <summary>
        /// RecordNumber, PageNumber and Tag are not filled from the record bytes. They start at
        /// zero or null until a caller assigns them.
        /// </summary>
        public uint RecordNumber
        {
            get
            {
                return recordNumber;
            }
            set
            {
                recordNumber = value;
            }
        }

        private uint recordNumber;

        public uint PageNumber
        {
            get
            {
                return pageNumber;
            }
            set
            {
                pageNumber = value;
            }
        }

        private uint pageNumber;

        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        private object tag;

        public System.Xml.XmlElement ToXml()
        {
            // Creates a fresh XmlDocument to own the element when the caller supplies none.
            return ToXml(new System.Xml.XmlDocument());
        }

        public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xOwner)
        {
            Pridanor.Common.XObject result = new Pridanor.Common.XObject("InsertionTime", xOwner);
            result.SetAttribute("RecordNumber", RecordNumber);
            result.SetAttribute("RecordRevision", RecordRevision);
            result.SetAttribute("SystemTime", SystemTime);
            result.SetAttribute("DisplayTime", DisplayTime);
            result.SetAttribute("SessionState", SessionState.ToString());
            // The transmitter attributes are written only for revision 2, so revision-1 XML never
            // carries a derived transmitter time.
            if (RecordRevision == 2)
            {
                result.SetAttribute("TransmitterTimeSeconds", TransmitterTimeSeconds);
                result.SetAttribute("TransmitterCode", TransmitterCode);
            }

            result.SetAttribute("InsertionTime", InsertionTime);
            result.SetAttribute("IsInserted", IsInserted);
            return result.Element;
        }
    }
}
