using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    /// <summary>
    /// Defines a bitfield data structure element.
    /// </summary>
    internal class BitfieldDefinition : StructureElementBase
    {
        /// <summary>
        /// Name of an XML attribute that defines a byte length of this element
        /// within a parent structure.  (Can be larger than length of individual
        /// bitfield entries.)
        /// </summary>
        private const string SizeAttributeName = "Size";

        /// <summary>
        /// Name of an XML node that defines a bitfield element.
        /// </summary>
        private const string NodeName = "bitfield";

        /// <summary>
        /// Backing field for the Entries property.
        /// </summary>
        private BitfieldEntryDefinition[] _entries = null;

        /// <summary>
        /// Backing field for the BaseType property.
        /// </summary>
        private Type _baseType = null;

        /// <summary>
        /// Ordered list of bitfield entries comprising this element.
        /// </summary>
        internal BitfieldEntryDefinition[] Entries
        {
            get => _entries;
            private set => _entries = value;
        }

        /// <summary>
        /// C language type that defines a base type for this element.  The size
        /// of this data type is the same as the size of the element.
        /// </summary>
        internal Type BaseType
        {
            get => _baseType;
            private set => _baseType = value;
        }

        /// <summary>
        /// Describe the field.
        /// </summary>
        /// <param name="indentationLevel">Number of the indentation steps.</param>
        /// <returns>A string describing the field, lines terminated by Environment.NewLine.</returns>
        public override string Describe(int indentationLevel)
        {
            string s = string.Empty;

            foreach (BitfieldEntryDefinition bed in Entries)
            {
                string typeName = FieldDefinition.GetTypeAlias(bed.Type);
                string line = ReceiverApiHelpers.IndentText(bed.Name + "[" + typeName + "]", indentationLevel);
                s += Environment.NewLine + line;
            }

            return s;
        }

        /// <summary>
        /// Returns array of names of all child bits within this element.  For the
        /// bitfield definition, that includes all bitfield entries.
        /// </summary>
        /// <returns>Names of all elements belonging to this one.</returns>
        public sealed override string[] GetSubNames()
        {
            List<string> names = new List<string>();
            foreach (BitfieldEntryDefinition bed in Entries)
            {
                names.Add(bed.Name);
            }

            return names.ToArray();
        }

        /// <summary>
        /// Returns the child fields of this element, i.e. its bitfield entries.
        /// </summary>
        /// <returns>Bitfield entries of this element.</returns>
        public override INamedElement[] GetChildFields()
        {
            INamedElement[] children = Entries;
            return children;
        }

        /// <summary>
        /// Returns a kind of this field.
        /// </summary>
        public sealed override Schema.FieldKind FieldKind => Schema.FieldKind.Bitfield;

        /// <summary>
        /// Attempts to find a child element with a given name.  Also provides
        /// an offset to that element (updated within internal recursive method)
        /// as well as the element itself (or null, if none found).
        /// </summary>
        /// <param name="name">Name of an entry to find.</param>
        /// <param name="offset">Byte offset of the element with this name (passed by reference,
        /// initialized within the method).</param>
        /// <param name="traverse">Whether to search through all child elements (ignored).</param>
        internal override INamedElement FindNamedElement(string name, out int offset, bool traverse)
        {
            foreach (BitfieldEntryDefinition x in Entries)
            {
                if (x.IsSameName(name))
                {
                    offset = this.Offset;
                    return x;
                }
            }

            offset = -1;
            return null;
        }

        /// <summary>
        /// Creates a bitfield definition instance using an XML definition as
        /// defined in the specification "Metadata Engine.docx", section 5.4.
        /// </summary>
        /// <param name="definition">One XML node of the bitfield type
        /// within the format definition XML.</param>
        /// <param name="offset">Byte offset of this element from the beginning
        /// of the data structure as a whole.</param>
        /// <param name="index">Sequential index of this element within the parent
        /// data structure.</param>
        /// <param name="isPartOfUnion">Whether this element is a child
        /// of a union (if true, it is at offset 0 in that union).</param>
        /// <returns><see cref="BitfieldDefinition"/> instance.</returns>
        /// <exception cref="ArgumentException">Argument(s) contain invalid data.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="definition"/> is null.</exception>
        /// <exception cref="ReceiverCommunicationException">Format definition document has errors.</exception>
        public static BitfieldDefinition Create(XmlNode definition, int offset, int index, bool isPartOfUnion)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            if (!IsFieldNodeABitfield(definition))
            {
                throw new ArgumentException("Node is not a bitfield.", "definition");
            }

            List<BitfieldEntryDefinition> entries = new List<BitfieldEntryDefinition>();
            int byteLength = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, SizeAttributeName, true, 0);
            BitfieldDefinition bitfield = new BitfieldDefinition(definition.Name, null, byteLength, offset, index, isPartOfUnion);
            int bitOffset = 0;
            int totalBitLength = bitfield.ByteLength * 8;
            foreach (XmlNode node in definition.ChildNodes)
            {
                // looking for <entry>
                string typeName;
                var entry = new BitfieldEntryDefinition(node, bitOffset, bitfield, out typeName);
                if (entry.BitLength + bitOffset > totalBitLength)
                {
                    throw new ReceiverCommunicationException(
                        ReceiverErrorCode.InvalidMetadata,
                        string.Format("Entry {0} length ({2} bits) will exceed available bit length ({1} bits).", entry.Name, totalBitLength - bitOffset, entry.BitLength));
                }

                if (bitfield.BaseType == null)
                {
                    // All entries will define the same type; it just repeats an attribute for each entry
                    bitfield.BaseType = ParseFieldTypeName(typeName);
                }

                bitOffset += entry.BitLength;
                entries.Add(entry);
            }

            bitfield.Entries = entries.ToArray();
            if (Marshal.SizeOf(bitfield.BaseType) != bitfield.ByteLength)
            {
                throw new ReceiverCommunicationException(
                    ReceiverErrorCode.InvalidMetadata,
                    string.Format("Bitfield byte length ({0} bytes) doesn't match underlying numeric type {1} length ({2} bytes).", bitfield.ByteLength, bitfield.BaseType, Marshal.SizeOf(bitfield.BaseType)));
            }

            return bitfield;
        }

        /// <summary>
        /// Whether a given node XML node defines a bitfield.
        /// </summary>
        /// <param name="node">Node to check.</param>
        /// <returns>True, if this node defines a bitfiled.</returns>
        public static bool IsFieldNodeABitfield(XmlNode node)
        {
            return ReceiverApiHelpers.EqualStringsIgnoreCase(node.Name, NodeName);
        }

        /// <summary>
        /// Creates a new bitfield definition.
        /// </summary>
        /// <param name="name">Name of the element.</param>
        /// <param name="baseType">Base type of this data field.</param>
        /// <param name="byteLength">Length of the element group in bytes.</param>
        /// <param name="offset">Read offset of this element, in bytes.</param>
        /// <param name="index">Sequential index of this element within a parental
        /// data structure.</param>
        /// <param name="isPartOfUnion">Whether this element belongs to an union (it will
        /// be placed at the offset 0, with other elements in the same union).</param>
        private BitfieldDefinition(
            string name,
            Type baseType,
            int byteLength,
            int offset,
            int index,
            bool isPartOfUnion)
            : base(name, byteLength, offset, index, isPartOfUnion)
        {
            BaseType = baseType;
        }

        /// <summary>
        /// Parses a type name for individual bitfield entries.
        /// </summary>
        /// <param name="typeName">Type name within an XML node of a bitfield
        /// entry.</param>
        /// <returns>C# type.</returns>
        /// <exception cref="ReceiverCommunicationException">Format definition document has errors.</exception>
        private static Type ParseFieldTypeName(string typeName)
        {
            if (ReceiverApiHelpers.EqualStringsIgnoreCase("uint8", typeName) ||
                ReceiverApiHelpers.EqualStringsIgnoreCase("byte", typeName))
            {
                return typeof(byte);
            }

            if (ReceiverApiHelpers.EqualStringsIgnoreCase("uint16", typeName))
            {
                return typeof(UInt16);
            }

            if (ReceiverApiHelpers.EqualStringsIgnoreCase("uint32", typeName))
            {
                return typeof(UInt32);
            }

            throw new ReceiverCommunicationException(
                ReceiverErrorCode.InvalidMetadata,
                "Unexpected bitfield entry type " + typeName + ".");
        }
    }
}
