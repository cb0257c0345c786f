/*
 * Wraps one EGV database record parsed from a byte buffer, so callers need not know which of
 * several record revisions it came from. The constructor picks the revision-specific record type,
 * has ReceiverTools.DatabaseRecordFactory parse it at the given offset, and stores it in the one
 * matching field. Every record-backed property then goes through DoGetProperty, which selects that
 * field by RecordRevision and reads the named property from it. Derived properties such as
 * EGVStatus, EGVDisplayTime and TransmitterTicks branch on the revision to get their values.
 * Caller-set values such as record number, gap count and transmitter id are plain fields, and
 * ToXml writes both kinds as attributes, adding more for higher revisions.
 */
using Pridanor.Common;
using System;
using System.Xml;

namespace Pridanor.Receiver.Common
{
    public class EGVRecord : IGenericRecord
    {
        // Strongly typed current internal record
        private ReceiverEGVRecord _trueEGVRecord;
        /// <summary>
        /// Only the field that matches the revision passed to the constructor is assigned; the
        /// other three keep their default values and are never read, because DoGetProperty picks by
        /// the same revision.
        /// </summary>
        private ReceiverEGVRecord3 _trueEGVRecord3;
        private ReceiverEGVRecord4 _trueEGVRecord4;
        private ReceiverEGVRecord5 _trueEGVRecord5;

        /// <summary>
        /// The values from here down to _tag are not read from the byte buffer; the caller assigns
        /// them after construction, except that the constructor sets the transmitter id to empty.
        /// </summary>
        private int _recordRevision;
        private TimeSpan _deltaTime;
        private int _gapCount;
        private String _transmitterId;
        private uint _recordNumber;
        private uint _pageNumber;
        private object _tag;

        /// <summary>
        /// The setter is private and used only in the constructor, so the revision cannot change
        /// after parsing and always points DoGetProperty at the populated field.
        /// </summary>
        public int RecordRevision
        {
            get { return _recordRevision; }
            private set { _recordRevision = value; }
        }

        /// <summary>
        /// Initialize the object based on the data pointer, the offset into the
        /// pointer, and the version of the record.
        /// </summary>
        /// <param name="data">The database data pointer.</param>
        /// <param name="offset">The offset into the data pointer.</param>
        /// <param name="recordRevision">The record revision to
        /// parse.</param>
        /// <exception cref="PridaNorException">Thrown if recordRevision is not valid.</exception>
        public EGVRecord(byte[] data, int offset, int recordRevision)
        {
            // Revisions 1 and 2 share one record type and one field; any value not listed throws
            // before any field or property is set, so no half-built instance escapes.
            switch (recordRevision)
            {
                case ReceiverEGVRecord.Revision1_Gen2:
                case ReceiverEGVRecord.Revision2_G4_1:
                    _trueEGVRecord = (ReceiverEGVRecord)ReceiverTools.DatabaseRecordFactory(_trueEGVRecord.RecordType, recordRevision, data, offset);
                    break;
                case ReceiverEGVRecord3.Revision3_G4_2:
                    _trueEGVRecord3 = (ReceiverEGVRecord3)ReceiverTools.DatabaseRecordFactory(_trueEGVRecord3.RecordType, recordRevision, data, offset);
                    break;
                case ReceiverEGVRecord4.Revision4_G5:
                    _trueEGVRecord4 = (ReceiverEGVRecord4)ReceiverTools.DatabaseRecordFactory(_trueEGVRecord4.RecordType, recordRevision, data, offset);
                    break;
                case ReceiverEGVRecord5.Revision5_G6:
                    _trueEGVRecord5 = (ReceiverEGVRecord5)ReceiverTools.DatabaseRecordFactory(_trueEGVRecord5.RecordType, recordRevision, data, offset);
                    break;
                default:
                    throw new PridaNorException(String.Format(R._("The Record Revision {0} is invalid for a record type of {1}"), recordRevision, ReceiverRecordType.EGVData.ToString()));
            }
            RecordRevision = recordRevision;
            // Starting with an empty string rather than null means ToXml writes an empty
            // TransmitterId attribute when the caller never sets one.
            TransmitterId = String.Empty;
        }

        /// <summary>
        /// Maps RecordRevision to the populated record field and fetches the property whose name
        /// comes from HResources; T must match that property's type, so each public getter states
        /// the type it expects.
        /// </summary>
        private T DoGetProperty<T>(string propertyName)
        {
            object record = null;
            switch (RecordRevision)
            {
                case ReceiverEGVRecord.Revision1_Gen2:
                case ReceiverEGVRecord.Revision2_G4_1:
                    record = _trueEGVRecord;
                    break;
                case ReceiverEGVRecord3.Revision3_G4_2:
                    record = _trueEGVRecord3;
                    break;
                case ReceiverEGVRecord4.Revision4_G5:
                    record = _trueEGVRecord4;
                    break;
                case ReceiverEGVRecord5.Revision5_G6:
                    record = _trueEGVRecord5;
                    break;
                default:
                    // The constructor already rejects these revisions and RecordRevision cannot
                    // change later, so this branch is reached only if the two switch statements
                    // fall out of step.
                    throw new PridaNorException(String.Format(R._("The Record Revision {0} is invalid for a record type of {1}"), RecordRevision, ReceiverRecordType.EGVData.ToString()));
            }
            return CommonTools.GetProperty<T>(propertyName, record);
        }

        #region Helper methods
        /// <summary>
        /// Both helpers compare against the literal 3; together they split every revision into the
        /// two groups used by the time and backfill properties.
        /// </summary>
        private bool IsRevisionLogicalRevisionThreeOrHigher
        {
            get
            {
                return RecordRevision >= 3;
            }
        }

        private bool IsRevisionLogicalRevisionTwo
        {
            get
            {
                return RecordRevision < 3;
            }
        }

        #endregion

        /// <summary>
        /// Determines the meaning of the glucose value
        /// of the EGV record.  Some of this is GenX specific
        /// and will only send back the type for the package/
        /// model you are using
        /// </summary>
        public string EGVStatus
        {
            get
            {
                // Values 40 through 400 are treated as ordinary readings and give an empty status.
                if (GlucoseValue > 39 && GlucoseValue < 401)
                {
                    return string.Empty;
                }

                DataPostEgvStatus status;
                if (GlucoseValue == 401)
                {
                    status = DataPostEgvStatus.High;
                }
                else if (GlucoseValue == 39)
                {
                    status = DataPostEgvStatus.Low;
                }
                else if (AlgorithmState == 2 || AlgorithmState == 129)
                {
                    // The algorithm state is checked only after the 39 and 401 cases, so a value
                    // of 20 with state 2 gives SensorWarmUp, while a value of 39 with state 2
                    // still gives Low.
                    status = DataPostEgvStatus.SensorWarmUp;
                }
                else if (GlucoseValue >= 39)
                {
                    // Reached only for values above 401, since 39 through 401 were handled above;
                    // values 0 through 38 fall through to SensorNoise.
                    status = DataPostEgvStatus.OutOfCalibration;
                }
                else
                {
                    status = DataPostEgvStatus.SensorNoise;
                }

                // Returns the enum member's name, not its number.
                return status.ToString();
            }
        }

        public UInt16 GlucoseValue
        {
            get { return DoGetProperty<UInt16>(HResources.Property_GlucoseValue); }
        }

        public UInt16 PredictedGlucoseValue
        {
            get { return DoGetProperty<UInt16>(HResources.Property_ProjectedGlucoseValue); }
        }

        public TrendArrow TrendArrow
        {
            get { return DoGetProperty<TrendArrow>(HResources.Property_TrendArrow); }
        }

        public NoiseMode NoiseMode
        {
            get { return DoGetProperty<NoiseMode>(HResources.Property_NoiseMode); }
        }

        public bool IsImmediateMatch
        {
            get { return DoGetProperty<bool>(HResources.Property_IsImmediateMatch); }
        }

        public bool IsDisplayOnly
        {
            get { return DoGetProperty<bool>(HResources.Property_IsDisplayOnly); }
        }

        public bool IsFromBGProcessingOnTx
        {
            get { return DoGetProperty<bool>(HResources.Property_IsFromBGProcessingOnTx); }
        }

        /// <summary>
        /// Gets the system time when receiver EGV data was received
        /// </summary>
        public uint EgvSystemTimeSeconds
        {
            get { return DoGetProperty<uint>(HResources.Property_EgvSystemTimeSeconds); }
        }

        /// <summary>
        /// Gets the transmitter time when the ReceiverEvgRecord1 data corresponds to
        /// </summary>
        public uint EgvTransmitterTimeSeconds
        {
            get { return DoGetProperty<uint>(HResources.Property_EgvTransmitterTimeSeconds); }
        }

        private DateTime EGVSystemTimeInternal
        {
            get
            {
                // Revisions 1 and 2 return the parsed SystemTime directly; higher revisions
                // convert the raw EgvSystemTimeSeconds with
                // ReceiverTools.ConvertReceiverTimeToDateTime instead.
                if (IsRevisionLogicalRevisionTwo)
                {
                    return SystemTime;
                }
                else
                {
                    UInt32 systemTimeSeconds = EgvSystemTimeSeconds;
                    DateTime systemTime = ReceiverTools.ConvertReceiverTimeToDateTime(systemTimeSeconds);
                    return systemTime;
                }
            }
        }

        /// <summary>
        /// Gets the time when the EGV corresponds to on the receiver
        /// </summary>
        public DateTime EGVSystemTime
        {
            get
            {
                return EGVSystemTimeInternal;
            }
        }

        /// <summary>
        /// Gets the time when the EGV should be screen on the receiver
        /// </summary>
        public DateTime EGVDisplayTime
        {
            get
            {
                if (IsRevisionLogicalRevisionTwo)
                {
                    return DisplayTime;
                }
                else
                {
                    /// DisplayTime doesn't exist so compute it using system time seconds
                    /// We're relying on the usage of SystemTime in this record revision;
                    /// we're adding the difference between SystemTime and DisplayTime to 
                    /// EGVSystemTime.
                    UInt32 systemTimeSeconds = EgvSystemTimeSeconds;
                    DateTime systemTime = ReceiverTools.ConvertReceiverTimeToDateTime(systemTimeSeconds);

                    /// The difference between the SystemTime and the DisplayTimes in the record
                    /// should not be subject to a time zone differential, if a time zone differential
                    /// occurs, neither the SystemTime nor the DisplayTime would be changed but the
                    /// time computation for each (from Unix to DateTime structure) would result in
                    /// a different time.
                    TimeSpan delta = DisplayTime - SystemTime;
                    // Example: with SystemTime 10:00:00 and DisplayTime 10:05:00 the delta is five
                    // minutes, so seconds that convert to 09:58:00 give a display time of
                    // 10:03:00.
                    DateTime displayTime = systemTime + delta;
                    return displayTime;
                }
            }
        }

        public sbyte FilteredRate
        {
            get
            {
                return DoGetProperty<sbyte>(HResources.Property_FilteredRate);
            }
        }

        public double FilteredRateDouble
        {
            get
            {
                // A raw 127 is returned as NaN rather than 12.7.
                if (FilteredRate == 127)
                {
                    return double.NaN;
                }
                else
                {
                    // Dividing by 10.0 forces floating-point division, so a raw -25 becomes -2.5
                    // and 13 becomes 1.3.
                    return FilteredRate / 10.0;
                }
            }
        }
            
        public byte AlgorithmState
        {
            get { return DoGetProperty<byte>(HResources.Property_AlgorithmStatus); }
        }

        public TimeSpan DeltaTime
        {
            get { return _deltaTime; }
            set { _deltaTime = value; }
        }

        public int GapCount
        {
            get { return _gapCount; }
            set { _gapCount = value; }
        }

        /// <summary>
        /// Set to empty by the constructor; otherwise only the caller changes it.
        /// </summary>
        public String TransmitterId
        {
            get { return _transmitterId; }
            set { _transmitterId = value; }
        }

        public uint TransmitterTicks
        {
            get
            {
                if (IsRevisionLogicalRevisionTwo)
                {                    
                    // For revisions 1 and 2 the ticks come from converting SystemTime back to
                    // receiver-time seconds, while higher revisions return
                    // EgvTransmitterTimeSeconds from the record.
                    return ReceiverTools.ConvertDateTimeToReceiverTime(SystemTime);
                }

                return EgvTransmitterTimeSeconds;
            }
        }

        public bool IsBackfilled
        {
            get
            {
                // Revisions 1 and 2 report false without any property lookup.
                if (IsRevisionLogicalRevisionTwo)
                    return false;
                else
                {
                    return DoGetProperty<bool>(HResources.Property_IsBackfilled);
                }
            }
        }

        public string SpecialValue
        {
            get
            {
                String value = String.Empty;

                // Any GlucoseValue that equals a defined SpecialGlucoseValues member yields that
                // member's name; every other value yields an empty string.
                if (Enum.IsDefined(typeof(SpecialGlucoseValues), GlucoseValue))
                {
                    SpecialGlucoseValues type = (SpecialGlucoseValues)GlucoseValue;
                    value = type.ToString();
                }

                return value;
            }
        }

        public DateTime SystemTime
        {
            get { return DoGetProperty<DateTime>(HResources.Property_SystemTime); }
        }

        public DateTime DisplayTime
        {
            get { return DoGetProperty<DateTime>(HResources.Property_DisplayTime); }
        }
            
        public ReceiverRecordType RecordType
        {
            get { return DoGetProperty<ReceiverRecordType>(HResources.Property_RecordType); }
        }

        /// <summary>
        /// RecordNumber, PageNumber and Tag are only stored here for the caller; ToXml writes
        /// RecordNumber but neither of the other two.
        /// </summary>
        public uint RecordNumber
        {
            get { return _recordNumber; }
            set { _recordNumber = value; }
        }
        public uint PageNumber
        {
            get { return _pageNumber; }
            set { _pageNumber = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Serializes the record to an XML element in a new document.
        /// </summary>
        /// <returns>The XML element describing the record.</returns>
        public XmlElement ToXml()
        {
            // Each call makes a new document, so the returned element belongs to it and must be
            // imported before being added to another document.
            XmlDocument owner = new XmlDocument();
            return ToXml(owner);
        }

        /// <summary>
        /// Serializes the record to an XML element owned by the given document.
        /// </summary>
        /// <returns>The XML element describing the record.</returns>
        public XmlElement ToXml(XmlDocument xOwner)
        {
            // Every record always gets the attributes from here through TransmitterId, whatever
            // its revision.
            XObject egvRecordXml = new XObject(HResources.NodeName_EgvReceiverRecord, xOwner);
            egvRecordXml.SetAttribute(HResources.Property_RecordNumber, RecordNumber);
            egvRecordXml.SetAttribute(HResources.Property_RecordRevision, RecordRevision);
            egvRecordXml.SetAttribute(HResources.Property_SystemTime, SystemTime);
            egvRecordXml.SetAttribute(HResources.Property_DisplayTime, DisplayTime);
            egvRecordXml.SetAttribute(HResources.Property_TrendArrow, TrendArrow.ToString());
            egvRecordXml.SetAttribute(HResources.Property_NoiseMode, NoiseMode.ToString());
            egvRecordXml.SetAttribute(HResources.Property_GlucoseValue, GlucoseValue);
            egvRecordXml.SetAttribute(HResources.Property_IsImmediateMatch, IsImmediateMatch);
            egvRecordXml.SetAttribute(HResources.Property_IsDisplayOnly, IsDisplayOnly);

            //  add attributes for GUI use only.
            egvRecordXml.SetAttribute(HResources.Property_GapCount, GapCount);
            egvRecordXml.SetAttribute(HResources.Property_DeltaTime, DeltaTime);
            egvRecordXml.SetAttribute(HResources.Property_TransmitterId, TransmitterId);
            // Revisions at or above Revision3_G4_2 add six more attributes, and revisions at or
            // above Revision5_G6 add two more inside, so an attribute appears only for revisions
            // whose record type is meant to carry that property.
            if (RecordRevision >= ReceiverEGVRecord3.Revision3_G4_2)
            {
                egvRecordXml.SetAttribute(HResources.Property_FilteredRate, FilteredRateDouble);
                egvRecordXml.SetAttribute(HResources.Property_EGVDisplayTime, EGVDisplayTime);
                egvRecordXml.SetAttribute(HResources.Property_AlgorithmStatus, AlgorithmState.ToString());
                egvRecordXml.SetAttribute(HResources.Property_IsFromBGProcessingOnTx, IsFromBGProcessingOnTx);
                egvRecordXml.SetAttribute(HResources.Property_EgvSystemTimeSeconds, EgvSystemTimeSeconds);
                egvRecordXml.SetAttribute(HResources.Property_EgvTransmitterTimeSeconds, EgvTransmitterTimeSeconds);
                if (RecordRevision >= ReceiverEGVRecord5.Revision5_G6)
                {
                    egvRecordXml.SetAttribute(HResources.Property_ProjectedGlucoseValue, PredictedGlucoseValue);
                    egvRecordXml.SetAttribute(HResources.Property_IsBackfilled, IsBackfilled);
                }
            }

            // The element is returned without being appended to the document, so the caller
            // decides where it goes.
            return egvRecordXml.Element;
        }
    }
}
