/*
 * Builds union layouts from XML metadata nodes. CreateUnionDefinition reads the union's attributes
 * and turns each child node into a bitfield, record reference, structure or plain field. It wraps
 * each one in a UnionFieldEntry keyed by its position, then checks the declared length, that the
 * union is not empty, and the single-active rule. CreateUnionDefinitionByReference instead takes
 * length, dependent field and entries from an already built BasicUnionDefinition. The shared
 * enumeration and structure dictionaries are passed on to the child builders so that children can
 * resolve named types.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    #region UnionDefinition

    /// <summary>
    /// Base class to hold the union field definition from XML
    /// </summary>
    internal class UnionDefinition : BasicUnionDefinition, IStructureElement
    {
        #region Fields

        /// <summary>
        /// Prefix that a typename must carry when a union node has no name; it is compared
        /// case-insensitively at the typename check below.
        /// </summary>
        internal const string UnionReferenceTypeNamePrefix = "Union:";

        #endregion Fields

        #region Private Methods

        /// <summary>
        /// Passes null as the base's first argument and keeps the caller's entries dictionary,
        /// which the builders fill or replace after construction.
        /// </summary>
        protected UnionDefinition(string name, int byteLength, int offset, int index, string dependentField, IDictionary<int, UnionFieldEntry> entries, int[] dimensions)
            : base(null, name, byteLength, offset, dependentField, dimensions)
        {
            Entries = entries;
            Index = index;
        }

        /// <summary>
        /// Convenience overload for a top-level union, placing it at offset 0 with index 0.
        /// </summary>
        internal static UnionDefinition CreateUnionDefinition(XmlNode definition, Dictionary<string, EnumerationDefinition> commonEnums, Dictionary<string, BasicStructureDefinition> commonStructs, Dictionary<string, BasicUnionDefinition> commonUnions)
        {
            return CreateUnionDefinition(definition, 0, 0, commonEnums, commonStructs, commonUnions);
        }

        internal static UnionDefinition CreateUnionDefinition(XmlNode definition, int offset, int index, Dictionary<string, EnumerationDefinition> commonEnums, Dictionary<string,
BasicStructureDefinition> commonStructs, Dictionary<string, BasicUnionDefinition> commonUnions)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            if (commonEnums == null)
            {
                throw new ArgumentNullException("commonEnums");
            }

            if (commonStructs == null)
            {
                throw new ArgumentNullException("commonStructs");
            }

            if (commonUnions == null)
            {
                throw new ArgumentNullException("commonUnions");
            }

            // A missing name is allowed and is normalised to an empty string below. A typename
            // present on an unnamed union must still begin with the union prefix.
            string name = definition.GetXmlAttributeAsString(ElementAttribute.StructName, false);

            string typeName = definition.GetXmlAttributeAsString(ElementAttribute.StructTypename, false);
            if (string.IsNullOrEmpty(name))
            {
                if (!string.IsNullOrEmpty(typeName) && !ReceiverApiHelpers.StringStartsWithIgnoreCase(typeName, UnionReferenceTypeNamePrefix))
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Union typename attribute exists but does not reference a union");
                }

                name = string.Empty;
            }

            // Dimensions come from the typename here, whereas the by-reference builder reads them
            // from the Dim attribute.
            int[] dimensions = GetArrayDimentions(typeName);
            int byteLength = definition.GetXmlAttributeAsInteger(ElementAttribute.StructLength, true, 0);
            string dependentField = definition.GetXmlAttributeAsString(ElementAttribute.DependentField, true);
            Dictionary<int, UnionFieldEntry> entries = new Dictionary<int, UnionFieldEntry>();

            // The output is created before the loop because each UnionFieldEntry needs its owning
            // union.
            UnionDefinition output = new UnionDefinition(name, byteLength, offset, index, dependentField, entries, dimensions);

            // fieldOffset and fieldIndex are never advanced, so every member is built at offset 0
            // and index 0, overlapping as union members do.
            int fieldOffset = 0;
            int fieldIndex = 0;
            int largestByteLength = 0;
            string largestFieldName = string.Empty;
            bool activeIsBool = false;

            int i = 0;

            // True only while the first child is being handled; that child's active value decides
            // the mode for the whole union.
            bool singleUseValueIsBool = true;

            foreach (XmlNode field in definition.ChildNodes)
            {
                string active = field.GetXmlAttributeAsString(ElementAttribute.Active, true);

                IStructureElement fieldDefinition;

                // The order of these tests decides which builder wins when a node could match more
                // than one. A structure reference is checked before an inline structure.
                if (BitfieldDefinition.IsFieldNodeABitfield(field))
                {
                    fieldDefinition = BitfieldDefinition.Create(field, fieldOffset, fieldIndex, true);
                }
                else if (RecordDefinition.IsFieldNodeAStructureReference(field))
                {
                    // Record references are resolved against the common enumerations and
                    // structures, with null passed for the last dictionary.
                    fieldDefinition = RecordDefinition.CreateRecordDefinition(field, commonEnums, commonStructs, null);
                }
                else if (BasicStructureDefinition.IsFieldNodeAStructure(field))
                {
                    fieldDefinition = BasicStructureDefinition.CreateBasicStructureDefinition(field, fieldOffset, fieldIndex, commonEnums, commonStructs, true);
                }
                else if (BasicUnionDefinition.IsFieldNodeAUnion(field))
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "A union field definition cannot contain a basic union as a child. Use a Union Reference instead.");
                }
                else
                {
                    fieldDefinition = FieldDefinition.Create(field, fieldOffset, commonEnums, fieldIndex, true);
                }

                UnionFieldEntry entry;

                bool singleUseParseOutput = false;

                // Only the first child runs TryParse, so activeIsBool stays fixed for every later
                // child. For example, actives "true","false" put the union in boolean mode, while
                // "1","2" put it in select-value mode.
                if (singleUseValueIsBool)
                {
                    activeIsBool = bool.TryParse(active, out singleUseParseOutput);
                }

                // In boolean mode, each later child's active value must also be "true" or "false"
                // (any case). Otherwise, the FormatException is turned into an InvalidMetadata
                // error.
                if (activeIsBool)
                {
                    try
                    {
                        singleUseParseOutput = bool.Parse(active);
                    }
                    catch (FormatException)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Parse value is null or not expected value");
                    }

                    entry = new UnionFieldEntry(output, fieldDefinition, singleUseParseOutput);
                }
                else
                {
                    singleUseParseOutput = singleUseValueIsBool;

                    int singleUseSelectValue;
                    // In select-value mode, every active value must parse as an int. With actives
                    // "1","2", entry 0 gets (1, true) and entry 1 gets (2, false), because the
                    // final flag is true only for the first child.
                    if (!int.TryParse(active, out singleUseSelectValue))
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Select value: " + active + " is not valid");
                    }
                    entry = new UnionFieldEntry(output, fieldDefinition, singleUseSelectValue, singleUseValueIsBool);
                }

                if (singleUseValueIsBool == true)
                {
                    singleUseValueIsBool = false;
                }

                // Keys run 0, 1, 2… in child-node order, matching the order in which the XML
                // declares the members.
                output.Entries.Add(i, entry);

                i++;

                // Strict greater-than means that on a tie the first field's name is kept for the
                // error message.
                if (fieldDefinition.ByteLength > largestByteLength)
                {
                    largestByteLength = fieldDefinition.ByteLength;
                    largestFieldName = fieldDefinition.Name;
                }
            }

            // The union's declared length must cover its largest member; e.g. members of 4 and 8
            // bytes need a length of at least 8.
            if (largestByteLength > output.ByteLength)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Invalid structure field layout, structure: " + output.Name + " length calculated is greater than specified length, (" + largestFieldName + ")");
            }

            if (output.Entries.Count == 0)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Union does not contain any child fields");
            }

            // Runs only after every entry is added, so it sees the complete set.
            output.VerifyOnlyOneActiveEntry();

            return output;
        }

        internal static UnionDefinition CreateUnionDefinitionByReference(XmlNode definition, int offset, int index, BasicUnionDefinition referenceUnion)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            if (referenceUnion == null)
            {
                throw new ArgumentNullException("referenceStructure");
            }

            string name = definition.GetXmlAttributeAsString(ElementAttribute.StructName, false);

            string typeName = definition.GetXmlAttributeAsString(ElementAttribute.StructTypename, false);
            // If there is no typename attribute, the node's element name is used instead.
            if (string.IsNullOrEmpty(typeName))
            {
                typeName = definition.Name;
            }

            int[] dimensions = GetArrayDimentions(definition.GetXmlAttributeAsString(ElementAttribute.Dim, false));
            // Length and dependent field are taken from the referenced union, not from this node's
            // attributes.
            int byteLength = referenceUnion.ByteLength;
            string dependentField = referenceUnion.DependentField;

            Dictionary<int, UnionFieldEntry> entries = new Dictionary<int, UnionFieldEntry>();

            UnionDefinition output = new UnionDefinition(name, byteLength, offset, index, dependentField, entries, dimensions);

            // copy from the structure
            output.Entries = referenceUnion.Entries;

            // The emptiness check and single-active verification are repeated on the entries taken
            // from the reference.
            if (output.Entries.Count == 0)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Union does not contain any child fields");
            }

            output.VerifyOnlyOneActiveEntry();

            return output;
        }

        protected static string GetReferencedStructureName(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The Name attribute is read as required. Only its length is checked against the
            // prefix; the leading characters are not compared before they are stripped.
            string type = node.GetXmlAttributeAsString(ElementAttribute.Name, true);

            // A value exactly as long as the prefix is rejected, because stripping it would leave
            // an empty name.
            if (string.IsNullOrEmpty(type) || type.Length <= ElementAttribute.BasicStructPrefix.Length)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Structure reference name does not start with 'Struct:'");
            }

            // Returns everything after the prefix length, so a seven-character prefix turns a
            // 13-character value into its last six characters.
            return type.Substring(ElementAttribute.BasicStructPrefix.Length);
        }

        protected static string GetReferencedUnionName(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            string type = node.GetXmlAttributeAsString(ElementAttribute.Name, true);

            // Same rule as for structures: the value must be longer than the union prefix, or it
            // is rejected.
            if (string.IsNullOrEmpty(type) || type.Length <= ElementAttribute.BasicUnionPrefix.Length)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Union reference name does not start with 'Union:'");
            }

            return type.Substring(ElementAttribute.BasicUnionPrefix.Length);
        }

        #endregion Private Methods

        #region Internal Methods

        internal static bool IsFieldNodeAUnionReference(XmlNode node)
        {
            // Unlike the typename check above, this tests the node's Name attribute against
            // BasicUnionPrefix. A missing attribute yields false rather than an error.
            string type = node.GetXmlAttributeAsString(ElementAttribute.Name, true);

            if (type == null)
            {
                return false;
            }

            return ReceiverApiHelpers.StringStartsWithIgnoreCase(type, ElementAttribute.BasicUnionPrefix);
        }

        #endregion Internal Methods
    }

    #endregion UnionDefinition
}
