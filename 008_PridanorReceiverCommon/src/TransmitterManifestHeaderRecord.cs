/*
 * Wraps one transmitter manifest header decoded from raw bytes and exposes its fields as typed
 * read-only properties and as an XML element. The constructor picks the byte layout by record
 * revision. Each property getter then goes through DoGetProperty, which maps the same revision to
 * the decoded header object and reads the named field from it. TransmitterId is not stored but
 * derived from TransmitterCode.
 */
using System;
using System.Text;
using System.Data;

using System.Xml;
using System.Xml.Serialization;

using Pridanor.Common;
using Pridanor.Common.Data;


namespace Pridanor.Receiver.Common
{
    public class TransmitterManifestHeaderRecord
    {
        /// <summary>
        /// Decoded revision 1 layout; set only when the constructor accepts revision 1.
        /// </summary>
        ReceiverTransmitterManifestHeaderRecord _header;
        int _recordRevision;
        public int RecordRevision
        {
            get { return _recordRevision; }
            private set { _recordRevision = value; }
        }

        /// <summary>
        /// Only revision 1 is accepted and any other value throws, so a constructed instance always
        /// holds a decoded header read from data starting at offset.
        /// </summary>
        public TransmitterManifestHeaderRecord(byte[] data, int offset, int recordRevision)
        {
            switch (recordRevision)
            {
                case 1:
                    _header = (ReceiverTransmitterManifestHeaderRecord)DataTools.ConvertBytesToObject(data, offset, typeof(ReceiverTransmitterManifestHeaderRecord));
                    RecordRevision = recordRevision;
                    break;
                default:
                    throw new PridaNorException(String.Format("Unsupported {0} record revision {1}.", recordRevision, ReceiverRecordType.TransmitterManifest.ToString()));
            }
        }

        /// <summary>
        /// The property name strings passed in must match member names on the header type for that
        /// revision. Supporting a new revision needs a matching case both here and in the
        /// constructor.
        /// </summary>
        T DoGetProperty<T>(string propertyName)
        {
            object obj = null;

            switch (RecordRevision)
            {
                case 1:
                    obj = _header;
                    break;

                default:
                    throw new PridaNorException(String.Format("Unsupported {0} record revision {1}.", RecordRevision, ReceiverRecordType.TransmitterManifest.ToString()));
            }

            return CommonTools.GetProperty<T>(propertyName, obj);                        
        }

        public UInt32 StreamLength { get { return DoGetProperty<UInt32>("StreamLength"); } }
        
        public UInt32 ManifestLength { get { return DoGetProperty<UInt32>("ManifestLength"); } }

        public UInt32 EncryptionInfoLength { get { return DoGetProperty<UInt32>("EncryptionInfoLength"); } }

        public UInt32 TransmitterInfoIndex { get { return DoGetProperty<UInt32>("TransmitterInfoIndex"); } }

        public UInt16 StreamingPayloadCRC { get { return DoGetProperty<UInt16>("StreamingPayloadCRC"); } }

        /// <summary>
        /// Recomputed from the decoded code on every access.
        /// </summary>
        public UInt32 TransmitterId { get { return ReceiverTools.ConvertTransmitterCodeToNumber(TransmitterCode, true); } }

        public string TransmitterCode
        {
            get
            {
                // ASCII decoding turns any byte above 127 into '?', so such bytes do not keep
                // their original values in the returned string.
                Encoding encoding = new ASCIIEncoding();
                return encoding.GetString(DoGetProperty<byte[]>("TransmitterCode"));
            }
        }


        public XmlElement ToXml()
        {
            // The fresh document only owns the element; an element meant for another document
            // should be built with that document passed to the overload.
            return ToXml(new XmlDocument());
        }

        public XmlElement ToXml(XmlDocument xOwner)
        {
            // Reading each attribute value below calls the matching property getter, so the XML
            // shows the same values the properties return.
            XObject xObject = new XObject("TransmitterManifestHeaderRecord", xOwner);

            xObject.SetAttribute("RecordRevision", RecordRevision);
            xObject.SetAttribute("StreamLength", StreamLength);
            xObject.SetAttribute("ManifestLength", ManifestLength);
            xObject.SetAttribute("EncryptionInfoLength", EncryptionInfoLength);
            xObject.SetAttribute("TransmitterInfoIndex", TransmitterInfoIndex);
            xObject.SetAttribute("StreamingPayloadCRC", StreamingPayloadCRC);
            xObject.SetAttribute("TransmitterId", TransmitterId);
            xObject.SetAttribute("TransmitterCode", TransmitterCode);

            return xObject.Element;
        }
     }
}
