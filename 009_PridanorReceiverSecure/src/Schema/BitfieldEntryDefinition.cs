using System;
using System.Linq;
using System.Xml;
using Pridanor.Receiver;

namespace Pridanor.Receiver.Secure.Schema
{
    class BitfieldEntryDefinition : INamedElement
    {
        #region private

        #region private constants

        /// <summary>
        /// Name of the Xml attribute that contains the length of the BitField entry
        /// </summary>
        const string BitfieldBitsAttributeName = "Bits";

        /// <summary>
        /// Name of the Xml attribute that contains the Type of the BitField entry
        /// </summary>
        const string BitfieldTypeAttributeName = "Type";

        #endregion private constants

        #region private data

        /// <summary>
        /// Number of bits that this entry occupies
        /// </summary>
        int bitLength = 0;
        /// <summary>
        /// Name of the Bitfield entry.  Each node will have a unique name within its <see cref="BitfieldDefinition"/> node.
        /// If node names are repeated, <see cref="BitfieldDefinition.FindElementByName(string)"/> is not guaranteed to return the correct entry
        /// </summary>
        string name = null;
        /// <summary>
        /// type of the Bitfield entry.  If the <see cref="bitLength"/> is set to 1 the type is set to bool, any other <see cref="bitLength"/> is set to int
        /// </summary>
        Type type = null;
        /// <summary>
        /// Position of the bitfield within the byte.  This is the lowest bit that is within the bitfield for the entry.
        /// bitfields cannot be split
        /// </summary>
        int position = 0;
        /// <summary>
        /// Reference to the <see cref="BitfieldDefinition"/> that this node belongs to
        /// </summary>
        BitfieldDefinition parentMetadata = null;

        #endregion private data

        #region private functions

        /// <summary>
        /// Check if a given name is the same as this entry name
        /// </summary>
        /// <param name="otherName">string to compare this entry to</param>
        /// <returns>true if the names are the same</returns>
        public bool IsSameName(string otherName)
        {
            return String.Compare(Name, otherName, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        #endregion private functions

        #region private properties

        /// <summary>
        /// Number of bits that this entry occupies
        /// </summary>
        internal int BitLength
        {
            get { return bitLength; }
            private set { bitLength = value; }
        }


        /// <summary>
        /// Name of the bitfield entry.  Each node will have a unique name within the containing <see cref="BitfieldDefinition"/>.
        /// If names are duplicated, <see cref="BitfieldDefinition"/>.<see cref="BitfieldDefinition.FindElementByName(string)>"/> is not guaranteed to return the correct entry
        /// </summary>
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        /// <summary>
        /// Type of the bitfield entry.  this is determined based on the <see cref="BitLength"/>.  If <see cref="BitLength"/> is 1, the type is bool, otherwise the type is int.
        /// The type is not read from the Xml configuration files.
        /// </summary>
        public Type Type
        {
            get { return type; }
            private set { type = value; }
        }

        /// <summary>
        /// Position of the bitfield entry within the byte.  this is the lowest bit that is within the Bitfield entry.  Bitfield entries cannot span more than one byte.
        /// </summary>
        public int Position
        {
            get { return position; }
            private set { position = value; }
        }

        /// <summary>
        /// Check to see if the name of the bitfield entry is valid.
        /// </summary>
        public bool HasName
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        /// <summary>
        /// Reference to the containing <see cref="BitfieldDefinition"/>
        /// </summary>
        internal BitfieldDefinition ParentMetadata
        {
            get { return parentMetadata; }
            set { parentMetadata = value; }
        }
        #endregion private properties

        #endregion private

        #region internal functions

        /// <summary>
        /// Get a bitfield value
        /// </summary>
        /// <param name="metadata">Metadata node that describes the entry in the data</param>
        /// <param name="data">Raw data of type T that contains the bitfield data to retrieve. T is byte, ushort, or uint</param>
        /// <returns>true or false if the <see cref="BitfieldEntryDefinition.BitLength"/> in <see cref="metadata"/> is 1, otherwise returns an int</returns>
        public static object GetBitFieldValue<T>(BitfieldEntryDefinition metadata, T data) where T:struct,IConvertible
        {
            if (metadata.BitLength == 1)
            {
                return ReceiverApiHelpers.IsBitSet<T>(data, metadata.Position);
            }
            else
            {
                return (int)ReceiverApiHelpers.GetIntegerFromBits<T>(data, metadata.Position, metadata.BitLength);
            }
        }

        /// <summary>
        /// Set a bitfield value 
        /// </summary>
        /// <param name="metadata">Metadata node that describes the entry in the data</param>
        /// <param name="data">Raw data of type T that the bitfield data will be set to. T is byte, ushort, or uint</param>
        /// <param name="value">true or false if the <see cref="BitfieldEntryDefinition.BitLength"/> in <see cref="metadata"/> is 1, otherwise an int to set the bitfield to</param>
        public static T SetBitFieldValue<T>(BitfieldEntryDefinition metadata, T data, object value) where T:struct,IConvertible
        {
            if (metadata.BitLength == 1)
            {
                return ReceiverApiHelpers.SetBit<T>(data, metadata.Position, (bool)(value));
            }
            else
            {
                return ReceiverApiHelpers.SetIntegerFromBits<T>(data, metadata.Position, metadata.BitLength, value);
            }
        }
        #endregion internal functions

        #region public

        #region public functions

        /// <summary>
        /// Populate this class from an Xml node
        /// </summary>
        /// <param name="definition">Xml node from a Bitfield entry</param>
        /// <param name="position">Bit position of the bitfield entry</param>
        /// <param name="parentMetadata">the parent <see cref="BitfieldDefinition"/> this entry belongs to</param>
        /// <param name="parentTypeName">out paramter representing the parent type name</param>
        public BitfieldEntryDefinition(XmlNode definition, int position, BitfieldDefinition parentMetadata, out string parentTypeName)
        {
            Name = definition.Name;
            ParentMetadata = parentMetadata;

            BitLength = definition.GetXmlAttributeAsInteger(BitfieldBitsAttributeName, true, 0);

            if (BitLength == 1)
            {
                Type = typeof(bool);
            }
            else
            {
                Type = typeof(int);
            }

            Position = position;
            parentTypeName = definition.GetXmlAttributeAsString(BitfieldTypeAttributeName, true);
        }


        /// <summary>
        /// Set a field of data using bits described by the <see cref="BitfieldEntryDefinition"/> metadata
        /// </summary>
        /// <param name="metadata">The metadata describing the bitfield</param>
        /// <param name="data">the byte array of raw data</param>
        /// <param name="offset">the byte offset to start the retrieval</param>
        /// <param name="value">The value to set.  This should be a either bool or int depending on the <see cref="BitfieldEntryDefinition.Type"/> in <see cref="BitfieldEntryDefinition"/></param>
        public static void ConverFieldToBytes(BitfieldEntryDefinition metadata, byte[] data, int offset, object value)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }
            if (metadata.ParentMetadata == null)
            {
                throw new ArgumentException("Must be set up by parent metatdata.", "metadata");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            else if (offset + metadata.ParentMetadata.ByteLength > data.Length)
            {
                throw new ArgumentException("Requested data does not fit within 'data' array. data array length=" + data.Length + " offset=" + offset + " metadata.ByteLength=" + metadata.ParentMetadata.ByteLength);
            }
            else
            {
                byte[] sourceBytes = new byte[metadata.ParentMetadata.ByteLength];
                Array.Copy(data, offset, sourceBytes, 0, metadata.ParentMetadata.ByteLength);
                if (metadata.ParentMetadata.BaseType == typeof(byte))
                {
                    byte s = sourceBytes[0];
                    s = SetBitFieldValue<byte>(metadata, s, value);
                    sourceBytes[0] = s;
                    Array.Copy(sourceBytes, 0, data, offset, metadata.ParentMetadata.ByteLength);
                }
                else if (metadata.ParentMetadata.BaseType == typeof(ushort))
                {
                    ushort s = BitConverter.ToUInt16(sourceBytes, 0);
                    s = SetBitFieldValue<ushort>(metadata, s, value);
                    sourceBytes = BitConverter.GetBytes(s);
                    Array.Copy(sourceBytes, 0, data, offset, metadata.ParentMetadata.ByteLength);

                }
                else if (metadata.ParentMetadata.BaseType == typeof(uint))
                {
                    uint s = BitConverter.ToUInt32(sourceBytes, 0);
                    s = SetBitFieldValue<uint>(metadata, s, value);
                    sourceBytes = BitConverter.GetBytes(s);
                    Array.Copy(sourceBytes, 0, data, offset, metadata.ParentMetadata.ByteLength);

                }
                else
                {
                    throw new PridanorException(String.Format("Bitfield metadata byteLength={0} didn't match a valid bit field type. Type={1}", metadata.ParentMetadata.ByteLength, metadata.ParentMetadata.BaseType));
                }
            }
        }

        /// <summary>
        /// Get a field of data using bits described by the <see cref="BitfieldEntryDefinition"/> metadata
        /// </summary>
        /// <param name="metadata">The metadata describing the bitfield</param>
        /// <param name="data">the byte array of raw data</param>
        /// <param name="offset">the byte offset to start the retrieval</param>
        /// <returns>either an int or bool based on the <see cref="BitfieldEntryDefinition.Type"/> in <see cref="BitfieldEntryDefinition"/></returns>
        public static object ConverFieldFromBytes(BitfieldEntryDefinition metadata, byte[] data, int offset)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }
            if (metadata.ParentMetadata == null)
            {
                throw new ArgumentException("Must be set up by parent metatdata.", "metadata");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            else if (offset + metadata.ParentMetadata.ByteLength > data.Length)
            {
                throw new ArgumentException("Requested data does not fit within 'data' array. data array length=" + data.Length + " offset=" + offset + " metadata.ByteLength=" + metadata.ParentMetadata.ByteLength);
            }
            else
            {
                byte[] sourceBytes = new byte[metadata.ParentMetadata.ByteLength];
                Array.Copy(data, offset, sourceBytes, 0, metadata.ParentMetadata.ByteLength);
                if (metadata.ParentMetadata.BaseType == typeof(byte))
                {
                    byte s = sourceBytes[0];
                    return GetBitFieldValue(metadata, s);
                }
                else if (metadata.ParentMetadata.BaseType == typeof(ushort))
                {
                    ushort s = BitConverter.ToUInt16(sourceBytes, 0);
                    return GetBitFieldValue(metadata, s);

                }
                else if (metadata.ParentMetadata.BaseType == typeof(uint))
                {
                    uint s = BitConverter.ToUInt32(sourceBytes, 0);
                    return GetBitFieldValue(metadata, s);

                }
                else
                {
                    throw new PridanorException(String.Format("Bitfield metadata byteLength={0} didn't match a valid bit field type. Type={1}", metadata.ParentMetadata.ByteLength, metadata.ParentMetadata.BaseType));
                }
            }
        }
        #endregion public functions

        #endregion public
    }
}
