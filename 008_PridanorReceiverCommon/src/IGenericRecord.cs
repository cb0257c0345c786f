/*
 * Common shape of a parsed record: two timestamps, a record type, settable record and page
 * numbers, XML export and a free-form Tag object.
 */
using System;
using System.Xml;

namespace Pridanor.Receiver.Common
{
    public interface IGenericRecord
    {

        DateTime SystemTime { get; }

        DateTime DisplayTime { get; }
        
        ReceiverRecordType RecordType { get; }

        uint RecordNumber { get; set; }

        uint PageNumber { get; set; }

        XmlElement ToXml();

        XmlElement ToXml(XmlDocument xOwner);

        object Tag { get; set; }
    }
}
