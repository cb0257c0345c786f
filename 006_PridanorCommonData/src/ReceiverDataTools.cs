using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// Reads receiver download files: a ReceiverDownload root element whose attributes describe the
    /// download, possibly held inside a PatientFile; binary data are elements with base64 text.
    /// </summary>
    public static class ReceiverDataTools
    {
        public enum ReceiverFileType
        {
            Unknown,
            ReceiverDownload,
            FullArchiveFileAsReceivedFromCurv10Receiver,
            FullArchiveFileAsStagedToCurv10Receiver,
            G6TablePatientFile
        }

        private const string ReceiverDownloadNodeName = "ReceiverDownload";
        private const string PatientFileNodeName = "PatientFile";

        /// <summary>
        /// A PatientFile root is a patient file; a ReceiverDownload root is the type its ReceiverFileType
        /// attribute names, else a plain download; anything else is Unknown.
        /// </summary>
        public static ReceiverFileType GetReceiverFileType(XmlDocument document)
        {
            XmlElement root = document == null ? null : document.DocumentElement;
            if (root == null)
            {
                return ReceiverFileType.Unknown;
            }
            if (root.Name == PatientFileNodeName)
            {
                return ReceiverFileType.G6TablePatientFile;
            }
            if (root.Name == ReceiverDownloadNodeName)
            {
                return root.HasAttribute("ReceiverFileType") ? new XObject(root).GetAttributeAsEnum<ReceiverFileType>("ReceiverFileType") : ReceiverFileType.ReceiverDownload;
            }
            return ReceiverFileType.Unknown;
        }

        /// <summary>
        /// The receiver download a patient file holds, as a document of its own; null if it holds none.
        /// </summary>
        public static XmlDocument ExtractReceiverFileFromStudioPatientFile(XmlDocument patientFile)
        {
            XmlNode download = patientFile.SelectSingleNode("//" + ReceiverDownloadNodeName);
            if (download == null)
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.AppendChild(document.ImportNode(download, true));
            return document;
        }

        public static XReceiverRecord CreateXReceiverRecordFromXmlDocument(XmlDocument document)
        {
            return new XReceiverRecord(document.DocumentElement);
        }

        /// <summary>
        /// The bytes held (as base64 text) by the first element of that name in the file; null if there is none.
        /// </summary>
        public static byte[] ExtractR2ReceiverDataFromDownloadFile(XmlDocument document, string nodeName)
        {
            XmlNode node = document.SelectSingleNode("//" + nodeName);
            return node == null ? null : Convert.FromBase64String(node.InnerText);
        }

        /// <summary>
        /// The receiver log data held by the download inside a patient file; null if there is none.
        /// </summary>
        public static byte[] ExtractR2ErrorLogFromStudioPatientFile(XmlDocument patientFile)
        {
            return ExtractR2ReceiverDataFromDownloadFile(patientFile, Constants.CN_NODE_LOG_DATA);
        }
    }

    /// <summary>
    /// The description of a receiver download: the attributes of its ReceiverDownload element.
    /// </summary>
    public class XReceiverRecord : XObject
    {
        public XReceiverRecord(XmlElement element) : base(element)
        {
        }

        public Guid DownloadId { get { return GetAttribute<Guid>("DownloadId"); } }
        public Guid MergedId { get { return GetAttribute<Guid>("MergedId"); } }
        public bool IsSupportDownload { get { return GetAttribute<bool>("IsSupportDownload"); } }
        public Guid StoredById { get { return GetAttribute<Guid>("StoredById"); } }
        public string StoredByName { get { return GetAttribute("StoredByName"); } }
        public string StoredByDisplayName { get { return GetAttribute("StoredByDisplayName"); } }
        public DateTimeOffset DateTimeStored { get { return GetAttribute<DateTimeOffset>("DateTimeStored"); } }
        public DateTimeOffset DateTimeModified { get { return GetAttribute<DateTimeOffset>("DateTimeModified"); } }
        public DateTimeOffset DateTimeCreated { get { return GetAttribute<DateTimeOffset>("DateTimeCreated"); } }
        public Guid ReceiverDatabaseId { get { return GetAttribute<Guid>("ReceiverDatabaseId"); } }
        public int PageCount { get { return GetAttribute<int>("PageCount"); } }
        public int DownloadCount { get { return GetAttribute<int>("DownloadCount"); } }
        public string SerialNumber { get { return GetAttribute("SerialNumber"); } }
        public string TransmitterId { get { return GetAttribute("TransmitterId"); } }
        public string DownloadType { get { return GetAttribute("DownloadType"); } }
        public string PCProductName { get { return GetAttribute("PCProductName"); } }
        public string PCProductVersion { get { return GetAttribute("PCProductVersion"); } }
        public string ApiVersion { get { return GetAttribute("ApiVersion"); } }
        public string ProductId { get { return GetAttribute("ProductId"); } }
        public string ProductName { get { return GetAttribute("ProductName"); } }
        public string SoftwareNumber { get { return GetAttribute("SoftwareNumber"); } }
        public string FirmwareVersion { get { return GetAttribute("FirmwareVersion"); } }
        public string PortVersion { get { return GetAttribute("PortVersion"); } }
        public string RFVersion { get { return GetAttribute("RFVersion"); } }
        public string EltavanBootVersion { get { return GetAttribute("EltavanBootVersion"); } }
        public ReceiverDataTools.ReceiverFileType ReceiverFileType { get { return ReceiverDataTools.GetReceiverFileType(Element.OwnerDocument); } }
    }
}
