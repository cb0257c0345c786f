using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace Pridanor.Receiver.Common
{
    public class TransmitterInfoRecord : IGenericRecord
    {
        #region Private Members
        TransmitterInfoData _DBRecord;
        int _recordRevision;
        private const byte RecordRevision_VALID_BOND_RANGE = 0x1;
        private const byte RecordRevision_VALID_VERSIONED_RANGE = 0x2;
        private UInt32 _RecordNumber;
        #endregion

        /// <summary>
        /// Get/Set the revision of the loaded transmitter info record
        /// </summary>
        public Int32 RecordRevision 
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

        #region Public Constructors

        /// <summary>
        /// Construct a TransmitterInfoRecord given a byte array buffer and offset
        /// </summary>
        /// <param name="data">Contiguous byte list containing a packed data structure</param>
        /// <param name="offset">Starting offset into byte list for a record structure</param>
        /// <param name="recordRevision">Structure revision level</param>
        public TransmitterInfoRecord(byte[] data, int offset, int recordRevision)
        {
            _DBRecord = (TransmitterInfoData)(ReceiverTools.DatabaseRecordFactory(_DBRecord.RecordType, recordRevision, data, offset));
            RecordRevision = recordRevision;
        }

        #endregion

        #region TransmitterInfoRecord Properties
        /// <summary>
        /// Gets the Transmitter Id (byte code)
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
                return transmitterIdConv.GetString(_DBRecord.TransmitterId);
            }
            
        }
        /// <summary>
        /// Gets the transmitter version
        /// </summary>
        public String TransmitterVersion
        {
            get
            {
                if (_DBRecord.TransmitterVersion > 0)
                {
                    return String.Join("", Array.ConvertAll(BitConverter.GetBytes(_DBRecord.TransmitterVersion), Convert.ToString)); ;
                }
                else
                {
                    return "";
                }
                
            }
        }
        /// <summary>
        /// Gets the transmitter software number
        /// </summary>
        public String TransmitterSoftwareNumber
        {
            get
            {
                if (_DBRecord.TransmiterSoftwareNumber > 0)
                {
                    return String.Format("{0:d}", _DBRecord.TransmiterSoftwareNumber);
                }
                else
                {
                    return "";
                }
            }
            
        }
        /// <summary>
        /// Gets the transmitter run-time in days
        /// </summary>
        public UInt16 TransmitterRunTimeDays
        {
            get
            {
                return _DBRecord.TransmitterRunTimeDays;
            }
            
        }
        /// <summary>
        /// Gets the activation date of the transmitter as a .net DateTime
        /// </summary>
        public DateTime TransmitterActivationDate
        {
            get
            {
                return ReceiverTools.ConvertReceiverTimeToDateTime(_DBRecord.TransmitterActivationDate);
            }
            
        }
        /// <summary>
        /// Gets the Activate By date of the transmitter as a .net DateTime
        /// </summary>
        public DateTime TransmitterActivateByDate
        {
            get
            {
                return ReceiverTools.ConvertReceiverTimeToDateTime(_DBRecord.TransmiterActivateByDate);
            }
        }

        /// <summary>
        /// Gets Transmitter Bond status
        /// </summary>
        public Boolean IsBonded
        {
            get
            {
                return (_DBRecord.IsBondedAndVersionedFlags & RecordRevision_VALID_BOND_RANGE) > 0;
            }
        }

        /// <summary>
        /// Gets if Transmitter is versioned
        /// </summary>
        public Boolean IsVersioned
        {
            get
            {
                return (_DBRecord.IsBondedAndVersionedFlags & RecordRevision_VALID_VERSIONED_RANGE) > 0;
            }
        }

        /// <summary>
        /// Gets the Receiver Time as an .net DateTime
        /// </summary>
        public DateTime SystemTime
        {
            get
            {
                return _DBRecord.SystemTimeStamp;
            }
            
        }

        /// <summary>
        /// Gets the Receiver Display Time (taking into account offsets due to time zone changes, etc)
        /// </summary>
        public DateTime DisplayTime
        {
            get
            {
                return _DBRecord.DisplayTimeStamp;
            }
        }
        /// <summary>
        /// Return the Receiver record type
        /// </summary>
        public ReceiverRecordType RecordType
        {
            get
            {
                return _DBRecord.RecordType;
            }
        }

        /// <summary>
        /// Gets/Sets the Record Number for this record
        /// </summary>
        public UInt32 RecordNumber
        {
            get
            {
                return _RecordNumber;
            }
            set
            {
                _RecordNumber = value;
            }
        }

        /// <summary>
        /// Gets/Sets the Record Page number
        /// </summary>
        public UInt32 PageNumber { get; set; }

        /// <summary>
        /// Gets/Sets the Tag associated with the received record.  Typically used to store extra information about the record, while processing records.
        /// </summary>
        public Object Tag { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Return the XML object for this transmitter info record
        /// </summary>
        /// <returns>XML transmitter info object</returns>
        public XmlElement ToXml()
        {
            return ToXml(new XmlDocument());
        }
        /// <summary>
        /// Return the XML object for this transmitter info record
        /// <param name="xOwner">Owning XmlDocument</param>
        /// <returns>XML transmitter info object</returns>
        /// </summary>
        public XmlElement ToXml(XmlDocument xOwner)
        {
            Pridanor.Common.XObject xo = new Pridanor.Common.XObject("TransmitterInfoRecord", xOwner);

            xo.SetAttribute("RecordNumber", RecordNumber);
            xo.SetAttribute("RecordRevision", RecordRevision);
            xo.SetAttribute("System_Timestamp", SystemTime);
            xo.SetAttribute("Display_Timestamp", DisplayTime);
            xo.SetAttribute("Transmitter_Version", TransmitterVersion);
            xo.SetAttribute("Transmitter_SoftwareNumber", TransmitterSoftwareNumber);
            xo.SetAttribute("Transmitter_RunTimeDays", TransmitterRunTimeDays);
            xo.SetAttribute("Transmitter_Activation_Date", TransmitterActivationDate);
            xo.SetAttribute("Transmitter_Activate_By_Date", TransmitterActivateByDate);
            xo.SetAttribute("Transmitter_Code", TransmitterCode);
            xo.SetAttribute("Transmitter_Id", TransmitterId);
            xo.SetAttribute("Transmitter_IsBonded", IsBonded);
            xo.SetAttribute("IsVersioned", IsVersioned);

            return xo.Element;
        }


        #endregion Public Methods
    }
}
