using System;
using System.Xml;
using System.IO;

using Pridanor.Common;
using static Pridanor.Common.Data.Constants;
using static Pridanor.Common.Data.ReceiverDataTools;
using Pridanor.Common.Data;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// An entry wrapper for a local download file (user folder/file)
    /// </summary>
    public class LocalDownloadFileEntry
    {
        #region Private Fields

        private string _filePath;
        private string _fileFolder;
        private string _fileName;
        private string _fileExtension;
        private string _userName;
        private bool _isExpanded;

        private bool _hasR2ErrorRecords;
        private byte[] _r2ErrorLogData;

        /// <summary>
        /// Contains decrypted xml for the download file
        /// </summary>
        XmlDocument _cachedDocument;

        /// <summary>
        /// Used to cache info about a download record for quick lookup
        /// </summary>
        XReceiverRecord _record;

        #endregion
        #region Public Properties

        /// <summary>
        /// The full file path to the download file
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// The containing folder for the file
        /// </summary>
        public string FileFolder
        {
            get { return _fileFolder; }
            set { _fileFolder = value; }
        }

        /// <summary>
        /// The name of the file
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// The file extension
        /// </summary>
        public string FileExtension
        {
            get { return _fileExtension; }
            set { _fileExtension = value; }
        }

        /// <summary>
        /// Name of the user related to the file
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// A flag indicating if the entry is expanded for viewing
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; }
        }

        /// <summary>
        /// A flag indicating the download has R2 error records for conversion
        /// </summary>
        public bool HasR2ErrorRecords
        {
            get { return _hasR2ErrorRecords; }
            set { _hasR2ErrorRecords = value; }
        }

        /// <summary>
        /// Receiver R2 critical log data (only required if <see cref="HasR2ErrorRecords" /> is true)
        /// </summary>
        public byte[] R2ErrorLogData
        {
            get { return _r2ErrorLogData; }
            set { _r2ErrorLogData = value; }
        }

        /// <summary>
        /// The decrypted contents of the download file
        /// </summary>
        public XmlDocument CachedDocument
        {
            get { return _cachedDocument; }
            private set { _cachedDocument = value; }
        }

        /// <summary>
        /// The parsed contents of the download file
        /// </summary>
        public XReceiverRecord Record
        {
            get { return _record; }
            set { _record = value; }
        }

        #endregion

        #region Forwarded Record Properties
        // These properties are cheap passthroughs to the properties of Record.

        public Guid Id { get { return Record.Id; } }
        public Guid DownloadId { get { return Record.DownloadId; } }
        public Guid MergedId { get { return Record.MergedId; } }
        public bool IsSupportDownload { get { return Record.IsSupportDownload; } }
        public Guid StoredById { get { return Record.StoredById; } }
        public string StoredByName { get { return Record.StoredByName; } }
        public string StoredByDisplayName { get { return Record.StoredByDisplayName; } }
        public DateTimeOffset DateTimeStored { get { return Record.DateTimeStored; } }
        public DateTimeOffset DateTimeModified { get { return Record.DateTimeModified; } }
        public DateTimeOffset DateTimeCreated { get { return Record.DateTimeCreated; } }
        public Guid ReceiverDatabaseId { get { return Record.ReceiverDatabaseId; } }
        public int PageCount { get { return Record.PageCount; } }
        public int DownloadCount { get { return Record.DownloadCount; } }
        public string SerialNumber { get { return Record.SerialNumber; } }
        public string TransmitterId { get { return Record.TransmitterId; } }
        public string DownloadType { get { return Record.DownloadType; } }
        public string PCProductName { get { return Record.PCProductName; } }
        public string PCProductVersion { get { return Record.PCProductVersion; } }
        public string ApiVersion { get { return Record.ApiVersion; } }
        public string ProductId { get { return Record.ProductId; } }
        public string ProductName { get { return Record.ProductName; } }
        public string SoftwareNumber { get { return Record.SoftwareNumber; } }
        public string FirmwareVersion { get { return Record.FirmwareVersion; } }
        public string PortVersion { get { return Record.PortVersion; } }
        public string RFVersion { get { return Record.RFVersion; } }
        public string EltavanBootVersion { get { return Record.EltavanBootVersion; } }
        public string ReceiverFileType { get { return Record.ReceiverFileType.ToString(); } }
        #endregion

        #region Construction and Initialization

        /// <summary>
        /// Constructor for a local file entry based on the file path for the given entry
        /// </summary>
        /// <param name="filePath">File path for the download</param>
        public LocalDownloadFileEntry(string filePath)
        {
            XmlDocument xDownload = new XmlDocument();

            xDownload.PreserveWhitespace = true;
            xDownload.Load(filePath);

            Init(xDownload, filePath);
        }

        /// <summary>
        /// Constructor for a local file entry based on the decrypted document
        /// </summary>
        /// <param name="xDownload">Download Document</param>
        public LocalDownloadFileEntry(XmlDocument xDownload)
        {
            CachedDocument = xDownload;
            Init(xDownload, string.Empty);
        }

        /// <summary>
        /// Common initialization
        /// </summary>
        /// <param name="xDownloadIn">Download Document</param>
        /// <param name="filePath">File path for the download</param>
        private void Init(XmlDocument xDownloadIn, string filePath)
        {
            XmlDocument xDownload = xDownloadIn;
            ReceiverFileType downloadFileType = GetReceiverFileType(xDownloadIn);
            if (downloadFileType == ReceiverDataTools.ReceiverFileType.G6TablePatientFile)
            {
                XmlDocument innerFileXml = ExtractReceiverFileFromStudioPatientFile(xDownloadIn);
                if (innerFileXml == null)
                    throw new PridaNorException("DataNotContainedInStudioPatientFile");
                else
                {
                    xDownloadIn = innerFileXml;
                    CachedDocument = xDownloadIn;
                }
            }

            if (xDownloadIn == null)
                return;

            // read the decrypted contents of the download file into the record
            Record = CreateXReceiverRecordFromXmlDocument(xDownloadIn);

            FilePath = filePath;

            FileFolder = string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetDirectoryName(filePath);
            FileName = string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetFileName(filePath);
            FileExtension = string.IsNullOrEmpty(filePath) ? string.Empty : Path.GetExtension(filePath);

            XObject xDownload2 = new XObject(xDownloadIn.DocumentElement);

            UserName = xDownload2.GetXPathAttribute<string>(CN_ATTR_DOWNLOAD_STORED_BY_NAME);
            IsExpanded = xDownload2.HasXPathAttribute(CN_ATTR_EXTRA_DOWNLOAD_INFO_R2_LOGS) ? true : false;

            if ((Record.ReceiverFileType == ReceiverDataTools.ReceiverFileType.FullArchiveFileAsReceivedFromCurv10Receiver) ||
                (Record.ReceiverFileType == ReceiverDataTools.ReceiverFileType.FullArchiveFileAsStagedToCurv10Receiver))
            {
                R2ErrorLogData = ExtractR2ReceiverDataFromDownloadFile(xDownloadIn, CN_NODE_LOG_DATA);
                if (R2ErrorLogData != null && R2ErrorLogData.Length != 0)
                {
                    HasR2ErrorRecords = R2ErrorLogData != null;
                }
                else
                {
                    R2ErrorLogData = null;
                    HasR2ErrorRecords = R2ErrorLogData != null;
                }

                if (!HasR2ErrorRecords && downloadFileType == ReceiverDataTools.ReceiverFileType.G6TablePatientFile && xDownload2.HasXPathAttribute(CN_ATTR_EXTRA_DOWNLOAD_INFO_R2_ERROR))
                {
                    R2ErrorLogData = ExtractR2ErrorLogFromStudioPatientFile(xDownload);
                    if (R2ErrorLogData != null && R2ErrorLogData.Length != 0)
                    {
                        HasR2ErrorRecords = R2ErrorLogData != null;
                    }
                    else
                    {
                        R2ErrorLogData = null;
                        HasR2ErrorRecords = R2ErrorLogData != null;
                    }
                }
            }
        }

        #endregion
    }
}
