using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A file: its path, size and dates as a "FileInfo" element, and, once attached, its contents
    /// (base64 in the Contents child, gzip-compressed when IsCompressed).
    /// </summary>
    [Serializable]
    public class XFileInfo : XObject
    {
        public const string Tag = "FileInfo";

        public XFileInfo() : base(Tag)
        {
        }

        public XFileInfo(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XFileInfo(XmlElement element) : base(element)
        {
        }

        protected XFileInfo(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string FilePath
        {
            get { return GetAttribute<string>("FilePath"); }
            set { SetAttribute("FilePath", value); }
        }

        public string FileName
        {
            get { return GetAttribute<string>("FileName"); }
            set { SetAttribute("FileName", value); }
        }

        public long Length
        {
            get { return GetAttribute<long>("Length"); }
            set { SetAttribute("Length", value); }
        }

        public DateTime DateCreated
        {
            get { return GetAttribute<DateTime>("DateCreated"); }
            set { SetAttribute("DateCreated", value); }
        }

        public DateTime DateModified
        {
            get { return GetAttribute<DateTime>("DateModified"); }
            set { SetAttribute("DateModified", value); }
        }
    }

    /// <summary>
    /// The result of DataTools.ScanFolder: a "FolderScan" element with a FileInfo element for each file found
    /// (in "Folder" elements for the sub folders).
    /// </summary>
    public class XFolderScan : XObject
    {
        public const string Tag = "FolderScan";

        public XFolderScan(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XFolderScan(XmlElement element) : base(element)
        {
        }
    }

    /// <summary>
    /// The application that wrote a file: name, version and location.
    /// </summary>
    public class XApplicationInfo : XObject
    {
        public const string Tag = "ApplicationInfo";

        public XApplicationInfo(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XApplicationInfo(XmlElement element) : base(element)
        {
        }
    }

    /// <summary>
    /// The computer that wrote a file: operating system, runtime, and (unless deidentified) the machine
    /// and user names.
    /// </summary>
    public class XComputerInfo : XObject
    {
        public const string Tag = "ComputerInfo";

        public XComputerInfo(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XComputerInfo(XmlElement element) : base(element)
        {
        }
    }

    /// <summary>
    /// One step of a file transfer between client and server: the transfer id, the file's name and length,
    /// and the chunk (Offset, Data) being sent; at the end, the SHA-256 Hash of the whole file.
    /// </summary>
    [Serializable]
    public class XFileTransfer : XObject
    {
        public const string Tag = "FileTransfer";

        public XFileTransfer() : base(Tag)
        {
        }

        public XFileTransfer(XmlElement element) : base(element)
        {
        }

        protected XFileTransfer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string FileName
        {
            get { return GetAttribute<string>("FileName"); }
            set { SetAttribute("FileName", value); }
        }

        public long FileLength
        {
            get { return GetAttribute<long>("FileLength"); }
            set { SetAttribute("FileLength", value); }
        }

        public long Offset
        {
            get { return GetAttribute<long>("Offset"); }
            set { SetAttribute("Offset", value); }
        }

        /// <summary>
        /// The largest chunk the receiving side takes (0: the sender chooses).
        /// </summary>
        public int ChunkSize
        {
            get { return GetAttribute<int>("ChunkSize"); }
            set { SetAttribute("ChunkSize", value); }
        }

        public string Hash
        {
            get { return GetAttribute<string>("Hash"); }
            set { SetAttribute("Hash", value); }
        }

        /// <summary>
        /// The chunk's bytes (null when none).
        /// </summary>
        public byte[] Data
        {
            get
            {
                XmlElement element = GetChildElement("Data", false);
                return (element == null) ? null : Convert.FromBase64String(element.InnerText);
            }
            set
            {
                XmlElement element = GetChildElement("Data", value != null);
                if (value != null)
                {
                    element.InnerText = Convert.ToBase64String(value);
                }
                else if (element != null)
                {
                    this.Element.RemoveChild(element);
                }
            }
        }
    }
}
