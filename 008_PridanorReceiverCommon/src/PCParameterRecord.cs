/*
 * Wraps a receiver PC parameter record whose payload is an XML string. It parses that string into
 * an XPCParameterRecord and exposes the tree as parameters, as JSON, as flattened key/value pairs
 * and as XML. The byte constructor builds the underlying record through
 * ReceiverTools.DatabaseRecordFactory and then parses its XmlData. The parameterless constructor
 * starts from an empty XPCParameterRecord instead. Time stamps and record type are read from the
 * underlying record, while RecordNumber, PageNumber and Tag are plain settable values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pridanor.Receiver.Common
{
    public class PCParameterRecord : IGenericRecord
    {
        private ReceiverPCParameterRecord _pcParameterRecord;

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

        private int _recordRevision;

        public PCParameterRecord(byte[] data, int offset, int recordRevision)
        {
            _pcParameterRecord = (ReceiverPCParameterRecord)ReceiverTools.DatabaseRecordFactory(_pcParameterRecord.RecordType, recordRevision, data, offset);
            RecordRevision = recordRevision;
            // Any parse failure, including malformed XML from LoadXml, is rethrown as
            // PridaNorException carrying only the message, so the original exception type is not
            // kept.
            try
            {
                ParamRecord = XmlToRecord(_pcParameterRecord.XmlData);
            }
            catch (Exception e)
            {
                throw new PridaNorException(e.Message);
            }
        }

        public PCParameterRecord()
        {
            ParamRecord = new XPCParameterRecord();
        }

        private XPCParameterRecord XmlToRecord(string sParamsXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sParamsXml);
            // Only a root element named Parameters is taken; a document with another root makes
            // SelectSingleNode return null, which is passed to XPCParameterRecord as is.
            return new XPCParameterRecord(doc.SelectSingleNode("/Parameters") as XmlElement);
        }

        public XPCParameterRecord Parameters
        {
            get
            {
                return ParamRecord;
            }
            set
            {
                ParamRecord = value;
            }
        }

        public JToken ParametersAsJson
        {
            get
            {
                JToken json = null;

                // Null is returned when there is no parameter element or when conversion throws,
                // because the empty catch discards the exception.
                if (Parameters?.Element != null)
                {
                    try
                    {
                        // Serializing the XML to a JSON string and parsing it back yields a JToken
                        // tree, with JsonSettings.DefaultJsonSettings controlling that parse.
                        var xml = JsonConvert.SerializeXmlNode(Parameters.Element);
                        json = JsonConvert.DeserializeObject<JToken>(xml, JsonSettings.DefaultJsonSettings);
                    }
                    catch
                    {
                    }
                }

                return json;
            }
            set
            {
            }
        }

        public List<KeyValuePair<string, string>> ParameterValues
        {
            get
            {
                return CommonTools.CreateFlattenedXmlAttributesList(ParamRecord.Element);
            }
        }

        public DateTime SystemTime
        {
            get
            {
                return _pcParameterRecord.SystemTimeStamp;
            }
        }

        public DateTime DisplayTime
        {
            get
            {
                return _pcParameterRecord.DisplayTimeStamp;
            }
        }

        public ReceiverRecordType RecordType
        {
            get
            {
                return _pcParameterRecord.RecordType;
            }
        }

        public uint RecordNumber { get; set; }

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

        private uint _pageNumber;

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

        private object _tag;

        public XmlElement ToXml()
        {
            return ToXml(new XmlDocument());
        }

        public XmlElement ToXml(XmlDocument xOwner)
        {
            // ImportNode makes a deep copy owned by xOwner, so the attributes set below change
            // only the copy and not ParamRecord; the copy is returned without a parent, for the
            // caller to append.
            XObject xRecord = new XObject(xOwner.ImportNode(ParamRecord.Element, true) as XmlElement);
            xRecord.SetAttribute("RecordNumber", RecordNumber);
            xRecord.SetAttribute("RecordRevision", RecordRevision);
            xRecord.SetAttribute("SystemTime", SystemTime);
            xRecord.SetAttribute("DisplayTime", DisplayTime);
            return xRecord.Element;
        }

        /// <summary>
        /// Backing store for Parameters, set by both constructors and read by ParameterValues and
        /// ToXml.
        /// </summary>
        private XPCParameterRecord ParamRecord;
    }
}
