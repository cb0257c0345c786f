using System;
using System.Collections.Generic;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Pridanor.Common;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Wraps a record containing manufacturing parameters.
    /// </summary>
    public class ManufacturingParameterRecord : IGenericRecord
    {
        private ReceiverManufacturingParameterRecord _receiverManufacturingParameterRecord;
        private int _recordRevision;
        private XManufacturingParameterRecord _xManufacturingParameterRecord;

        private uint _recordNumber;
        private uint _pageNumber;
        private object _tag = null;

        public int RecordRevision
        {
            get { return _recordRevision; }
            private set { _recordRevision = value; }
        }

        public ManufacturingParameterRecord(byte[] data, int offset, int recordRevision)
        {
            _receiverManufacturingParameterRecord =
                (ReceiverManufacturingParameterRecord)ReceiverTools
                    .DatabaseRecordFactory(_receiverManufacturingParameterRecord.RecordType, recordRevision, data, offset);

            RecordRevision = recordRevision;            
            try
            {
                // Parse fields.
                _xManufacturingParameterRecord = ConvertXmlToRecord(_receiverManufacturingParameterRecord.XmlData);
            }   
            catch (Exception x)
            {
                throw new PridaNorException(x.Message);
            }
        }

        /// <summary>
        /// Creates a blank manufacturing data record.
        /// </summary>
        public ManufacturingParameterRecord()
        {
            _xManufacturingParameterRecord = new XManufacturingParameterRecord();
        }

        /// <summary>
        /// Container for parameter values parsed from XML.
        /// </summary>
        public XManufacturingParameterRecord Parameters
        {
            get
            {
                return _xManufacturingParameterRecord;
            }
        }

        public JToken ParametersAsJson
        {
            get
            {                
                JToken token = null;

                if (Parameters != null)
                {
                    if (Parameters.Element != null)
                    {
                        try
                        {                            
                            string serializedXmlNode = JsonConvert.SerializeXmlNode(Parameters.Element);
                            token = JsonConvert.DeserializeObject<JToken>(serializedXmlNode, JsonSettings.DefaultJsonSettings);
                        }
                        catch 
                        {
                        }
                    }
                }

                return token;
            }

            set
            {
            }
        }

        public List<KeyValuePair<string, string>> ParameterValues
        {
            get
            {
                return CommonTools.CreateFlattenedXmlAttributesList(_xManufacturingParameterRecord.Element);
            }
        }

        /// <summary>
        /// Converter for XML formatted manufacturing parameters to XManufacturingParameterRecord.
        /// </summary>
        private XManufacturingParameterRecord ConvertXmlToRecord(string sXml)
        {                            
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXml);
            return new XManufacturingParameterRecord(doc.SelectSingleNode("//Manufacturing_Parameters") as XmlElement);
        }

        /// <summary>
        /// Gets the Pridanor system time for when this record was created.
        /// </summary>
        public DateTime SystemTime
        {
            get
            {
                return _receiverManufacturingParameterRecord.SystemTimeStamp;
            }
        }

        /// <summary>
        /// Gets the Pridanor display time for when this record was reported.
        /// </summary>
        public DateTime DisplayTime
        {
            get
            {
                return _receiverManufacturingParameterRecord.DisplayTimeStamp;
            }
        }

        /// <summary>
        /// Gets the Pridanor record type.
        /// </summary>
        public ReceiverRecordType RecordType
        {
            get
            {
                return _receiverManufacturingParameterRecord.RecordType;
            }
        }

        /// <summary>
        /// Gets or sets the Pridanor record number for this record.
        /// </summary>
        public uint RecordNumber
        {
            get
            {
                return _recordNumber;
            }

            set
            {
                _recordNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the page number for this record.
        /// </summary>
        public uint PageNumber
        {
            get
            {
                return _pageNumber;
            }

            set
            {
                _pageNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the tag object for this record.
        /// </summary>
        public object Tag
        {
            get
            {
                return _tag;
            }

            set
            {
                _tag = value;
            }
        }

        /// <summary>
        /// Exports the record contents as XML.
        /// </summary>
        public XmlElement ToXml()
        {
            XmlDocument xDoc = new XmlDocument();
            return ToXml(xDoc);
        }

        /// <summary>
        /// Exports the record contents as XML.
        /// </summary>
        /// <param name="xOwner">Owner XmlDocument to create this parentless XmlElement.</param>
        public XmlElement ToXml(XmlDocument xOwner)
        {
            // Need for an import here is not a bug. Manufacturing Parameters can not be 
            // appended to another document if the node is not imported.
            XObject xBp = new XObject(xOwner.ImportNode(_xManufacturingParameterRecord.Element, true) as XmlElement);

            xBp.SetAttribute("index", RecordNumber);
            xBp.SetAttribute("recordRevision", RecordRevision);
            xBp.SetAttribute("systemTime", SystemTime);
            xBp.SetAttribute("displayTime", DisplayTime);
            return xBp.Element;
        }
    }
}
