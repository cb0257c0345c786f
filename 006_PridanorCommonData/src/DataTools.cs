/*
 * Turns data into XML and bytes: structures to marshalled bytes, arrays of structures to a packed
 * field-by-field format and back, XML documents rooted at a given element, documents stamped with
 * application and computer details, file metadata and contents kept as base64 inside an XFileInfo,
 * and folder scans built into an XFolderScan tree. The packing pair reads fields with the same
 * order and type rules it writes with, so both must change together. AttachFileContents and
 * ExtractFileContents share the Contents child and its IsCompressed attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace Pridanor.Common.Data
{
    public static partial class DataTools
    {
        /// <summary>
        /// Name of the child element holding attached file bytes; attach and extract both look it
        /// up by this name.
        /// </summary>
        private const string ContentsTag = "Contents";

        #region Binary records

        /// <summary>
        /// The structure's bytes in its marshalled (StructLayout) form.
        /// </summary>
        public static byte[] ConvertObjectToBytes(object structure)
        {
            // Marshal.SizeOf of the instance gives the unmanaged size with padding, which can
            // differ from the packed format of ConvertArrayToBytes.
            int size = Marshal.SizeOf(structure);
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // false because the fresh buffer holds no earlier structure to free first.
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        /// <summary>
        /// The array packed item after item, each field by field in declaration order with no padding (as a
        /// Pack = 1 layout): DateTime as its ToBinary value, TimeSpan as ticks, Guid as its 16 bytes.
        /// </summary>
        public static byte[] ConvertArrayToBytes<T>(T[] items) where T : struct
        {
            // The writer is disposed, and so flushed, before ToArray; MemoryStream.ToArray still
            // works after the stream is closed.
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // Items are written back to back with no count or header, so a reader finds
                    // item boundaries only by field sizes and stream length.
                    foreach (T item in items)
                    {
                        // E.g. a struct { int A; DateTime B; byte C; } packs to 4 + 8 + 1 = 13
                        // bytes per item, so two items give 26 bytes.
                        DoWriteFields(writer, item);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The items of an array packed by ConvertArrayToBytes.
        /// </summary>
        public static List<T> ConvertBytesToArray<T>(byte[] bytes) where T : struct
        {
            List<T> items = new List<T>();
            // BinaryReader and BinaryWriter are both little-endian, so packed bytes read back the
            // same on any machine.
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                // Reads whole items until the end; empty input gives an empty list, and a
                // truncated last item throws.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    items.Add((T)DoReadFields(reader, typeof(T)));
                }
            }
            return items;
        }

        private static FieldInfo[] DoGetFields(Type type)
        {
            // Public and private instance fields alike, so every field is packed, including
            // backing fields of auto-properties.
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // GetFields does not promise declaration order; sorting by metadata token gives
            // declaration order within one type, which both write and read rely on.
            Array.Sort(fields, (first, second) => first.MetadataToken.CompareTo(second.MetadataToken));
            return fields;
        }

        private static void DoWriteFields(BinaryWriter writer, object item)
        {
            foreach (FieldInfo field in DoGetFields(item.GetType()))
            {
                object value = field.GetValue(item);
                // Enums are packed as their underlying integer type; e.g. an enum based on byte
                // takes one byte.
                Type type = field.FieldType.IsEnum ? Enum.GetUnderlyingType(field.FieldType) : field.FieldType;
                // DateTime.ToBinary keeps the Kind with the ticks so FromBinary restores it;
                // integer branches use Convert so a boxed enum value is written as its underlying
                // integer; a nested struct field recurses, and a reference type such as string
                // throws NotSupportedException.
                if (type == typeof(DateTime)) writer.Write(((DateTime)value).ToBinary());
                else if (type == typeof(TimeSpan)) writer.Write(((TimeSpan)value).Ticks);
                else if (type == typeof(Guid)) writer.Write(((Guid)value).ToByteArray());
                else if (type == typeof(bool)) writer.Write((bool)value);
                else if (type == typeof(byte)) writer.Write((byte)value);
                else if (type == typeof(short)) writer.Write(Convert.ToInt16(value));
                else if (type == typeof(ushort)) writer.Write(Convert.ToUInt16(value));
                else if (type == typeof(int)) writer.Write(Convert.ToInt32(value));
                else if (type == typeof(uint)) writer.Write(Convert.ToUInt32(value));
                else if (type == typeof(long)) writer.Write(Convert.ToInt64(value));
                else if (type == typeof(ulong)) writer.Write(Convert.ToUInt64(value));
                else if (type == typeof(float)) writer.Write((float)value);
                else if (type == typeof(double)) writer.Write((double)value);
                else if (type.IsValueType) DoWriteFields(writer, value);
                else throw new NotSupportedException("Field type not packable: " + field.FieldType.FullName);
            }
        }

        private static object DoReadFields(BinaryReader reader, Type structType)
        {
            // Starts from the default instance and keeps it boxed, so each SetValue changes the
            // same boxed copy that is returned.
            object item = Activator.CreateInstance(structType);
            foreach (FieldInfo field in DoGetFields(structType))
            {
                Type type = field.FieldType.IsEnum ? Enum.GetUnderlyingType(field.FieldType) : field.FieldType;
                object value;
                // Each branch reads the byte count its write branch wrote: 8 for DateTime,
                // TimeSpan, long and double, 16 for Guid, 1 for bool and byte.
                if (type == typeof(DateTime)) value = DateTime.FromBinary(reader.ReadInt64());
                else if (type == typeof(TimeSpan)) value = TimeSpan.FromTicks(reader.ReadInt64());
                else if (type == typeof(Guid)) value = new Guid(reader.ReadBytes(16));
                else if (type == typeof(bool)) value = reader.ReadBoolean();
                else if (type == typeof(byte)) value = reader.ReadByte();
                else if (type == typeof(short)) value = reader.ReadInt16();
                else if (type == typeof(ushort)) value = reader.ReadUInt16();
                else if (type == typeof(int)) value = reader.ReadInt32();
                else if (type == typeof(uint)) value = reader.ReadUInt32();
                else if (type == typeof(long)) value = reader.ReadInt64();
                else if (type == typeof(ulong)) value = reader.ReadUInt64();
                else if (type == typeof(float)) value = reader.ReadSingle();
                else if (type == typeof(double)) value = reader.ReadDouble();
                else if (type.IsValueType) value = DoReadFields(reader, type);
                else throw new NotSupportedException("Field type not packable: " + field.FieldType.FullName);
                // SetValue needs the field's exact type, so an enum field's raw integer is turned
                // back into the enum type.
                field.SetValue(item, field.FieldType.IsEnum ? Enum.ToObject(field.FieldType, value) : value);
            }
            return item;
        }

        #endregion

        #region XML documents

        /// <summary>
        /// A document whose root is the element: its own document when it is already the root (or the
        /// document has none yet), else a new document holding a copy.
        /// </summary>
        public static XmlDocument EnsureXmlRootObject(XmlElement element)
        {
            // Keeps the owner document's current whitespace setting.
            return EnsureXmlRootObject(element, element.OwnerDocument.PreserveWhitespace);
        }

        public static XmlDocument EnsureXmlRootObject(XmlElement element, bool preserveWhitespace)
        {
            XmlDocument xDoc = element.OwnerDocument;
            // If already root, the same document is returned; a document with no root and an
            // unparented element takes the element as root; otherwise a deep copy goes into a new
            // document, so changes to the result do not reach the original element.
            if (xDoc.DocumentElement != element)
            {
                if ((xDoc.DocumentElement == null) && (element.ParentNode == null))
                {
                    // Changes the element's own document, which now has it as root.
                    xDoc.AppendChild(element);
                }
                else
                {
                    xDoc = new XmlDocument();
                    xDoc.AppendChild(xDoc.ImportNode(element, true));
                }
            }
            // The flag is set on the returned document in every case, including when it is the
            // element's own document.
            xDoc.PreserveWhitespace = preserveWhitespace;
            return xDoc;
        }

        /// <summary>
        /// A new document with the root element, holding the ApplicationInfo and ComputerInfo of this run.
        /// </summary>
        public static XmlDocument CreateApplicationXmlDocument(string rootName, bool preserveWhitespace)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = preserveWhitespace;
            XObject xRoot = new XObject(rootName, xDoc);
            xDoc.AppendChild(xRoot.Element);
            // Stored in XmlConvert DateTimeOffset form with the local offset.
            xRoot.SetAttribute("DateTimeCreated", DateTimeOffset.Now);
            // Application info comes first, then computer info.
            xRoot.AppendChild(GetXApplicationInfo(xDoc));
            xRoot.AppendChild(GetXComputerInfo(xDoc));
            return xDoc;
        }

        public static XApplicationInfo GetXApplicationInfo(XmlDocument ownerDocument)
        {
            XApplicationInfo xInfo = new XApplicationInfo(ownerDocument);
            // GetEntryAssembly can be null, e.g. when called from unmanaged code; the executing
            // assembly, this library's own, is used then.
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            AssemblyName name = assembly.GetName();
            xInfo.SetAttribute("Name", name.Name);
            xInfo.SetAttribute("Version", name.Version.ToString());
            xInfo.SetAttribute("Location", assembly.Location);
            return xInfo;
        }

        public static XComputerInfo GetXComputerInfo(XmlDocument ownerDocument)
        {
            XComputerInfo xInfo = new XComputerInfo(ownerDocument);
            xInfo.SetAttribute("MachineName", Environment.MachineName);
            xInfo.SetAttribute("UserName", Environment.UserName);
            xInfo.SetAttribute("UserDomainName", Environment.UserDomainName);
            xInfo.SetAttribute("OSVersion", Environment.OSVersion.ToString());
            // Typed values go through XObject.SetAttribute, so the bool is stored as "true" or
            // "false" and the count in invariant form.
            xInfo.SetAttribute("Is64BitOperatingSystem", IsOS64Bit());
            xInfo.SetAttribute("ProcessorCount", Environment.ProcessorCount);
            xInfo.SetAttribute("ClrVersion", Environment.Version.ToString());
            return xInfo;
        }

        /// <summary>
        /// Removes the machine and user names from every ComputerInfo element under the element.
        /// </summary>
        public static void DeidentifyComputerInfo(XmlElement element)
        {
            // descendant-or-self also covers the element itself when it carries the XComputerInfo
            // tag.
            foreach (XmlElement xInfo in element.SelectNodes("descendant-or-self::" + XComputerInfo.Tag))
            {
                // Other attributes such as the OS version stay; RemoveAttribute on a missing name
                // does nothing.
                xInfo.RemoveAttribute("MachineName");
                xInfo.RemoveAttribute("UserName");
                xInfo.RemoveAttribute("UserDomainName");
            }
        }

        public static bool IsOS64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        #endregion

        #region Files

        public static XFileInfo GetXFileInfo(string filePath)
        {
            return GetXFileInfo(new FileInfo(filePath));
        }

        public static XFileInfo GetXFileInfo(FileInfo fileInfo)
        {
            return GetXFileInfo(fileInfo, new XmlDocument());
        }

        public static XFileInfo GetXFileInfo(FileInfo fileInfo, XmlDocument ownerDocument)
        {
            XFileInfo xFileInfo = new XFileInfo(ownerDocument);
            // Each call gives a new Id, so two infos for the same file differ in Id.
            xFileInfo.Id = Guid.NewGuid();
            xFileInfo.FilePath = fileInfo.FullName;
            xFileInfo.FileName = fileInfo.Name;
            // FileInfo.Length throws FileNotFoundException when the file does not exist.
            xFileInfo.Length = fileInfo.Length;
            // Creation and write times are local times.
            xFileInfo.DateCreated = fileInfo.CreationTime;
            xFileInfo.DateModified = fileInfo.LastWriteTime;
            return xFileInfo;
        }

        /// <summary>
        /// Attaches the contents of the file the XFileInfo names.
        /// </summary>
        public static void AttachFileContents(XFileInfo xFileInfo, bool compress)
        {
            // Reads the whole file into memory before attaching.
            AttachFileContents(xFileInfo, File.ReadAllBytes(xFileInfo.FilePath), compress);
        }

        /// <summary>
        /// Attaches the bytes as the file's contents (replacing any attached before), gzip-compressed when
        /// compress.
        /// </summary>
        public static void AttachFileContents(XFileInfo xFileInfo, byte[] contents, bool compress)
        {
            byte[] stored = contents;
            if (compress)
            {
                // The GZipStream must be disposed before ToArray, since disposing writes the final
                // compressed block; reading output earlier would give truncated data.
                using (MemoryStream output = new MemoryStream())
                {
                    using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                    {
                        zip.Write(contents, 0, contents.Length);
                    }
                    stored = output.ToArray();
                }
            }

            // Reuses an existing Contents child, so attaching twice replaces the contents rather
            // than adding a second child; only the first match is found.
            XmlElement xContents = xFileInfo.Element.SelectSingleNode(ContentsTag) as XmlElement;
            if (xContents == null)
            {
                xContents = xFileInfo.Element.OwnerDocument.CreateElement(ContentsTag);
                xFileInfo.Element.AppendChild(xContents);
            }
            // XmlConvert gives "true" or "false", which ExtractFileContents parses back.
            xContents.SetAttribute("IsCompressed", XmlConvert.ToString(compress));
            // Base64 grows the stored bytes by about a third; e.g. 300 bytes become 400
            // characters.
            xContents.InnerText = Convert.ToBase64String(stored);
        }

        /// <summary>
        /// The contents attached to the XFileInfo (empty when none).
        /// </summary>
        public static byte[] ExtractFileContents(XFileInfo xFileInfo)
        {
            // Same lookup as attaching, so the last contents attached are what come back.
            XmlElement xContents = xFileInfo.Element.SelectSingleNode(ContentsTag) as XmlElement;
            if (xContents == null)
            {
                return new byte[0];
            }

            byte[] stored = Convert.FromBase64String(xContents.InnerText);
            // Lowercased so "True" also parses; a missing IsCompressed attribute reads as an empty
            // string, which XmlConvert.ToBoolean rejects with FormatException.
            if (!XmlConvert.ToBoolean(xContents.GetAttribute("IsCompressed").ToLowerInvariant()))
            {
                return stored;
            }

            using (MemoryStream output = new MemoryStream())
            {
                // Decompresses the whole stream into memory; the input stream is disposed with the
                // GZipStream.
                using (GZipStream zip = new GZipStream(new MemoryStream(stored), CompressionMode.Decompress))
                {
                    zip.CopyTo(output);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The files of the folder matching the pattern, as FileInfo elements (and, with recursive, those of
        /// its sub folders in Folder elements); with includeFileDetails false only the paths are given.
        /// </summary>
        public static XFolderScan ScanFolder(DirectoryInfo folder, bool recursive, bool includeFileDetails, string searchPattern)
        {
            // The scan element is made root of its own new document, so that document has it as
            // root.
            XFolderScan xScan = new XFolderScan(new XmlDocument());
            xScan.Element.OwnerDocument.AppendChild(xScan.Element);
            DoScanFolder(xScan, folder, recursive, includeFileDetails, searchPattern);
            return xScan;
        }

        private static void DoScanFolder(XObject xFolder, DirectoryInfo folder, bool recursive, bool includeFileDetails, string searchPattern)
        {
            // The path is set before the existence check, so a missing folder still appears with
            // its path and no children.
            xFolder.SetAttribute("FolderPath", folder.FullName);
            if (!folder.Exists)
            {
                return;
            }

            // GetFiles searches only this folder; the pattern follows Directory search rules, e.g.
            // "*.xml".
            foreach (FileInfo file in folder.GetFiles(searchPattern))
            {
                if (includeFileDetails)
                {
                    xFolder.AppendChild(GetXFileInfo(file, xFolder.Element.OwnerDocument));
                }
                else
                {
                    // Path-only entries get no Id, name, length or dates.
                    XFileInfo xFileInfo = new XFileInfo(xFolder.Element.OwnerDocument);
                    xFileInfo.FilePath = file.FullName;
                    xFolder.AppendChild(xFileInfo);
                }
            }

            if (recursive)
            {
                foreach (DirectoryInfo subFolder in folder.GetDirectories())
                {
                    // Sub folders are plain XObjects tagged Folder nested under their parent, so
                    // the element tree mirrors the folder tree; recursion ends at folders with no
                    // sub folders.
                    XObject xSubFolder = xFolder.AppendChild(new XObject("Folder", xFolder.Element.OwnerDocument));
                    // Passes true, the same value, since this branch runs only when recursive is
                    // true.
                    DoScanFolder(xSubFolder, subFolder, true, includeFileDetails, searchPattern);
                }
            }
        }

        #endregion
    }
}
