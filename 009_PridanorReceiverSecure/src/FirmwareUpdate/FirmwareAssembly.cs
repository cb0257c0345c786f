using System;
using System.Globalization;
using System.Xml;
using System.IO.Compression;
using System.IO;
using Pridanor.Receiver.Secure.Enumerations;
using System.Linq;

namespace Pridanor.Receiver.Secure.FirmwareUpdate
{
    /// <summary>
    /// Represents the assemblies that make up the firmware image
    /// </summary>
    public class FirmwareAssembly
    {
        #region fields

        private readonly byte[] _assemblyImage;
        private FirmwareAssemblyType _type;
        private DateTime _dateModified;
        private string _name;
        private const string FileInfoNodeName = "FileInfo";
        private const string AssemblyFileAttributeName = "Name";
        private const string AssemblyDateModifiedAttributeName = "DateModified";
        private const string ContentsNodeName = "Contents";
        private const string ContentsSizeAttributeName = "Size";

        #endregion fields

        #region properties

        /// <summary>
        /// Gets the firmware assembly type
        /// </summary>
        public FirmwareAssemblyType AssemblyType { get { return _type; } private set { _type = value; } }

        /// <summary>
        /// Gets the date a the firmware assembly was modified
        /// </summary>
        public DateTime DateModified { get { return _dateModified; } private set { _dateModified = value; } }

        /// <summary>
        /// Gets the firmware assembly bytes 
        /// </summary>
        /// <returns>the assembly image</returns>
        public byte[] GetAssembly()
        {
            return _assemblyImage;
        }   //end GetAssembly()

        /// <summary>
        /// The number of bytes in the assembly image
        /// </summary>
        public int Size
        {
            get
            {
                return _assemblyImage == null ? 0 : _assemblyImage.Length;
            }
        }   //end Size

        /// <summary>
        /// Returns the default flash area location of the assembly
        /// </summary>
        /// <returns>FlashAreaId</returns>
        public FlashAreaId GetDefaultFlashArea()
        {
            FirmwareAssemblyType type = AssemblyType;

            switch (type)
            {
                case FirmwareAssemblyType.PrimaryApplicationAssembly:
                    return FlashAreaId.ImageSecondary;
                case FirmwareAssemblyType.PrimaryResourceAssembly:
                    return FlashAreaId.ResourcePrimary;
                case FirmwareAssemblyType.MCUBootAssembly:
                    return FlashAreaId.McuBootSecondary;
                default:
                    throw new PridanorException("Attempted to get flash area location from an unknown assembly type!");
            }
        }   //end GetDefaultFlashArea()

        /// <summary>
        /// returns the name of the firmware assembly as specified in its manifest file.
        /// </summary>
        public string Name { get { return _name; } private set { _name = value; } }

        #endregion properties

        #region constructors/destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">The type of this firmware assembly</param>
        /// <param name="assemblyImage">bytes that make the assembly</param>
        internal FirmwareAssembly(FirmwareAssemblyType type, byte[] assemblyImage, DateTime dateModified)
        {
            _assemblyImage = assemblyImage;
            AssemblyType = type;
            DateModified = dateModified;
        }   //end FirmwareAssembly

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="assemblyNode">firmware tag from the doc</param>
        internal FirmwareAssembly(FirmwareAssemblyType type, XmlNode assemblyNode)
        {
            XmlNode fileInfo = LoadAssemblyChildNode(assemblyNode, type, FileInfoNodeName);
            XmlNode contents = LoadAssemblyChildNode(assemblyNode, type, ContentsNodeName);
            AssemblyType = type;
            Name = ReadAttribute(fileInfo, type, AssemblyFileAttributeName);
            int expectedSize = ReadAttributeInt(contents, type, ContentsSizeAttributeName);
            string dateModifiedString = ReadAttribute(fileInfo, type, AssemblyDateModifiedAttributeName);
            try
            {
                DateModified = DateTime.Parse(dateModifiedString, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // DateTime.MinValue if the date fails to parse
                DateModified = DateTime.MinValue;
            }

            byte[] compressed = Convert.FromBase64String(contents.InnerText);
            _assemblyImage = Decompress(compressed);

            if (Size != expectedSize)
            {
                throw new PridanorException(
                    System.FormattableString.Invariant($"The '{Name}' assembly entry in the manifest file contains '{expectedSize}' bytes, but '{Size}' bytes were actually found in the library!"));
            }
        }   //end FirmwareAssembly()

        #endregion constructors/destructors

        #region private methods

        /// <summary>
        /// Static method with the sole purpose of eliminating _all_ code paths that lack exception handling for
        /// node == null.
        /// </summary>
        /// <param name="assemblyNode">assembly node to look in</param>
        /// <param name="assemblyType">the type of assembly this node describes</param>
        /// <param name="nodeName">the name of the child node</param>
        /// <returns>XmlNode</returns>
        private static XmlNode LoadAssemblyChildNode(XmlNode assemblyNode, FirmwareAssemblyType assemblyType, string nodeName)
        {
            XmlNode node = assemblyNode.SelectSingleNode(FormattableString.Invariant($"{nodeName}"));
            if (node == null)
            {
                throw new PridanorException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ProductStrings.Exception_FirmwareAssemblyLoadMissingAttributeFormatString,
                        assemblyType,
                        nodeName));
            }
            return node;
        }   //end LoadAssemblyChildNode()


        /// <summary>
        /// Reads an XML attribute out of a firmware containing node
        /// </summary>
        /// <param name="node">Xml node to read from</param>
        /// <param name="assemblyType">The type of firmware assembly from which the attribute is being read</param>
        /// <param name="attributeName">The name of the XML attribute being read</param>
        /// <returns>the value of the XML attribute</returns>
        private static string ReadAttribute(XmlNode node, FirmwareAssemblyType assemblyType, string attributeName)
        {
            XmlAttribute result = node.Attributes[attributeName];
            if (result == null)
            {
                throw new PridanorException(
                    string.Format(CultureInfo.CurrentCulture, Resources.ProductStrings.Exception_FirmwareAssemblyLoadMissingAttributeFormatString,
                    assemblyType,
                    attributeName));
            }
            return result.Value;
        }   //end ReadAttribute()

        /// <summary>
        /// Reads an integer attribute from a firmware node.
        /// </summary>
        /// <param name="node">The node to read the attribute from</param>
        /// <param name="assemblyType">The type of assembly from which the attribute is being read</param>
        /// <param name="attributeName">The name of the attribute being read</param>
        /// <returns>The integer value of the specified attribute</returns>
        private static int ReadAttributeInt(XmlNode node, FirmwareAssemblyType assemblyType, string attributeName)
        {
            int result;

            if (!int.TryParse(ReadAttribute(node, assemblyType, attributeName), out result))
            {
                throw new PridanorException(
                    string.Format(CultureInfo.CurrentCulture,
                        Resources.ProductStrings.Exception_FirmwareAssemblyLoadBadIntFormatAttributeFormatString,
                        assemblyType,
                        attributeName));
            }
            return result;
        }   //end ReadAttributeInt()

        /// <summary>
        /// Decompresses the gzip data
        /// </summary>
        /// <param name="compressed">The compressed bytes to restore.</param>
        /// <returns>The decompressed bytes.</returns>
        /// <exception cref="System.IO.InvalidDataException">If gzip decompression fails due to corrupt or missing data</exception>
        private static byte[] Decompress(byte[] compressed)
        {
            byte[] decompressed = null;
            using (var compressedMemoryStream = new MemoryStream(compressed))
            using (var decompressStream = new GZipStream(compressedMemoryStream, CompressionMode.Decompress))
            using (var decompressedMemoryStream = new MemoryStream())
            {
                decompressStream.CopyTo(decompressedMemoryStream);
                decompressed = decompressedMemoryStream.ToArray();
            }

            return decompressed;
        }
        #endregion
    }   //end class
}   //end namespace
