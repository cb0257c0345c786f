using System;
using System.Linq;
using System.Text;
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// This class wraps the ReceiverTransmitterPrivateDataHeaderRecord structure
    /// </summary>
    public class TransmitterPrivateDataHeaderRecord
    {
        private ReceiverTransmitterPrivateDataHeaderRecord _DBRecord;
        private int _recordRevision;

        /// <summary>
        /// Get/Set the revision of the loaded private data header record
        /// </summary>
        public int RecordRevision
        {
            get
            {
                return _recordRevision;
            }
            private set
            {
                _recordRevision = value;
            }
        }

        #region Ctor
        /// <summary>
        /// Construct a TransmitterPrivateDataHeaderRecord given a byte array buffer and offset
        /// </summary>
        /// <param name="data">Contiguous byte list containing a packed data structure</param>
        /// <param name="offset">Starting offset into byte list for a record structure</param>
        /// <param name="recordRevision">Structure revision level</param>
        public TransmitterPrivateDataHeaderRecord(byte[] data, int offset, int recordRevision)
        {
            if (recordRevision == 1)
            {
                _DBRecord = (ReceiverTransmitterPrivateDataHeaderRecord)DataTools.ConvertBytesToObject(data, offset, typeof(ReceiverTransmitterPrivateDataHeaderRecord));
                RecordRevision = recordRevision;
            }
            else
            {
                throw new PridaNorException(String.Format("CurrentGlucose Record Revision {0} not support for '{1}' record type", recordRevision.ToString(), ReceiverRecordType.TransmitterPrivateData.ToString()));
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Private helper template to retrieve a property from the _DBRecord if the record revision is valid
        /// </summary>
        /// <typeparam name="T">Return type of the desired property</typeparam>
        /// <param name="propertyName">Name of the property requested</param>
        /// <returns>Value of the requested property if and exception is not throw</returns>
        private T DoGetProperty<T>(string propertyName)
        {
            Object rec = null;
            if (RecordRevision == 1)
            {
                rec = _DBRecord;
            }
            else
            {
                throw new PridaNorException(String.Format("CurrentGlucose Record Revision {0} not support for '{1}' record type", RecordRevision.ToString(), ReceiverRecordType.TransmitterPrivateData.ToString()));
            }

            return CommonTools.GetProperty<T>(propertyName, rec);
        }

        #endregion

        #region TransmitterPrivateDataHeader Properties

        /// <summary>
        /// Gets the total stream length of the private data stream
        /// </summary>
        public UInt32 StreamLength
        {
            get
            {
                return DoGetProperty<UInt32>("StreamLength");
            }
        }

        /// <summary>
        /// Gets the transmitter time of the first record in the private data stream
        /// </summary>
        public UInt32 StartTransmitterTime
        {
            get
            {
                return DoGetProperty<UInt32>("StartTransmitterTime");
            }
        }

        /// <summary>
        /// Gets the transmitter time of the last record in the private data stream
        /// </summary>
        public UInt32 EndTransmitterTime
        {
            get
            {
                return DoGetProperty<UInt32>("EndTransmitterTime");
            }
        }

        /// <summary>
        /// Gets the Database record index into the end of the manifest 
        /// </summary>
        public UInt32 ManifestHeaderIndex
        {
            get
            {
                return DoGetProperty<UInt32>("ManifestHeaderIndex");
            }
        }

        /// <summary>
        /// Gets the Transmitter Private Data stream CRC 
        /// </summary>
        public UInt16 StreamingPayloadCRC
        {
            get
            {
                return DoGetProperty<UInt16>("StreamingPayloadCRC");
            }
        }

        /// <summary>
        /// Gets the Transmitter Id
        /// </summary>
        public UInt32 TransmitterId
        {
            get
            {
                return ReceiverTools.ConvertTransmitterCodeToNumber(TransmitterCode, true);
            }

        }
        /// <summary>
        /// Gets the transmitter byte code
        /// </summary>
        public String TransmitterCode
        {
            get
            {
                ASCIIEncoding transmitterIdConv = new ASCIIEncoding();
                return transmitterIdConv.GetString(DoGetProperty<byte[]>("TransmitterId"));
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Return the XML object for this private data header record
        /// </summary>
        /// <returns>XML private data header object</returns>
        public XmlElement ToXml()
        {
            return ToXml(new XmlDocument());
        }
        /// <summary>
        /// Return the XML object for this private data header record
        /// <param name="xOwner">Owning XmlDocument</param>
        /// <returns>XML private data header object</returns>
        /// </summary>
        public XmlElement ToXml(XmlDocument xOwner)
        {
            Pridanor.Common.XObject xo = new Pridanor.Common.XObject("PrivateStreamingHeaderRecord", xOwner);

            xo.SetAttribute("RecordRevision", RecordRevision);
            xo.SetAttribute("StreamLength", StreamLength);
            xo.SetAttribute("StartTransmitterTime", StartTransmitterTime);
            xo.SetAttribute("EndTransmitterTime", EndTransmitterTime);
            xo.SetAttribute("ManifestIndex", ManifestHeaderIndex);
            xo.SetAttribute("StreamCRC", StreamingPayloadCRC);
            xo.SetAttribute("TransmitterId", TransmitterId);
            xo.SetAttribute("TransmitterCode", TransmitterCode);
    
            return xo.Element;
        }
        #endregion Public Methods

    }

}
