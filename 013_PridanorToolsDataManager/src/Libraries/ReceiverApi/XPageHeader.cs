/*
 * Wraps a Page element of a download. One constructor reads an existing element, and the other
 * builds a new Page in the given document from a DatabasePage, with the header fields as
 * attributes and the page bytes as base64 inner text. The properties read those attributes back on
 * each call.
 */
using System;
using System.Xml;
using Pridanor.Common;
using Pridanor.Receiver.Common;

namespace Pridanor.ReceiverApi
{
    /// <summary>
    /// A database page of a download: its header as attributes and its data as base64 text.
    /// </summary>
    public class XPageHeader : XObject
    {
        public XPageHeader(XmlElement element) : base(element)
        {
        }

        public XPageHeader(DatabasePage page, XmlDocument ownerDocument) : base("Page", ownerDocument)
        {
            SetAttribute("RecordType", page.PageHeader.RecordType);
            SetAttribute("PageNumber", page.PageHeader.PageNumber);
            SetAttribute("FirstRecordIndex", page.PageHeader.FirstRecordIndex);
            SetAttribute("NumberOfRecords", page.PageHeader.NumberOfRecords);
            SetAttribute("Revision", page.PageHeader.Revision);
            Element.InnerText = Convert.ToBase64String(page.PageData);
        }

        public ReceiverRecordType RecordType { get { return GetAttributeAsEnum<ReceiverRecordType>("RecordType"); } }
        public uint PageNumber { get { return GetAttribute<uint>("PageNumber"); } }
        public uint FirstRecordIndex { get { return GetAttribute<uint>("FirstRecordIndex"); } }
        public uint NumberOfRecords { get { return GetAttribute<uint>("NumberOfRecords"); } }
        public byte Revision { get { return GetAttribute<byte>("Revision"); } }
        /// <summary>
        /// Each access decodes the whole text again and returns a new array.
        /// </summary>
        public byte[] PageData { get { return Convert.FromBase64String(Element.InnerText); } }
    }

    /// <summary>
    /// The value -1 cast to the flags type has every bit set, so a bitwise test for any type's flag
    /// succeeds.
    /// </summary>
    public static class ReceiverValues
    {
        /// <summary>
        /// Every record type, including those no flag names.
        /// </summary>
        public const ReceiverRecordTypeFlags MatchAnythingReceiverRecordTypeFlags = (ReceiverRecordTypeFlags)(-1);
    }
}
