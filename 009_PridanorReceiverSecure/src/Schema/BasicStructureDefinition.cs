using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    /// <summary>
    /// Defines a structure in the receiver schema: an ordered list of fields, bitfields, 
    /// structures and unions, each at its byte offset from the start of the structure.
    /// </summary>
    internal class BasicStructureDefinition : StructureElementBase
    {
        /// <summary>
        /// Constant that represents the name of the Size attribute of a structure element in the schema XML.
        /// </summary>
        protected const string SizeAttributeName = "Size";

        /// <summary>
        /// Constant that represents the name of the TypeName attribute of a structure element in the schema XML.
        /// </summary>
        protected const string StructureTypeNameAttributeName = "TypeName";

        /// <summary>
        /// Constant that represents the value of the TypeName attribute of a structure element, optionally followed by array dimensions.
        /// </summary>
        protected const string StructureTypeName = "Struct";

        private readonly List<IStructureElement> fields;

        /// <summary>
        /// The fields of this structure, in the order of the schema.
        /// </summary>
        internal List<IStructureElement> Fields
        {
            get
            {
                return fields;
            }
        }

        internal BasicStructureDefinition(string name, int byteLength, int offset, int index, List<IStructureElement> fields, int[] dimensions, bool isPartOfUnion)
            : base(name, byteLength, offset, index, isPartOfUnion)
        {
            this.fields = fields ?? new List<IStructureElement>();
            Dimensions = dimensions ?? Array.Empty<int>();
        }

        /// <summary>
        /// Creates a structure definition from its XML node, reading its fields one after the other.
        /// </summary>
        /// <param name="definition">The XML node defining this structure.</param>
        /// <param name="offset">Offset of the structure in its parent.</param>
        /// <param name="index">Index of the structure in its parent.</param>
        /// <param name="commonEnums">A dictionary of named enumeration objects used in the metadata.</param>
        /// <param name="commonStructs">A dictionary of named structure objects used in the metadata.</param>
        /// <param name="requiresNamespace">True when the structure is an entry of a union.</param>
        /// <returns>A new instance of BasicStructureDefinition.</returns>
        internal static BasicStructureDefinition CreateBasicStructureDefinition(XmlNode definition, int offset, int index,
            IDictionary<string, EnumerationDefinition> commonEnums, IDictionary<string, BasicStructureDefinition> commonStructs, bool requiresNamespace)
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

            int[] dimensions = GetArrayDimentions(ReceiverApiHelpers.GetXmlAttributeAsString(definition, StructureTypeNameAttributeName, false));
            BasicStructureDefinition result = new BasicStructureDefinition(definition.Name, 0, offset, index, new List<IStructureElement>(), dimensions, requiresNamespace);

            int fieldOffset = 0;
            int fieldIndex = 0;
            foreach (XmlNode node in definition.ChildNodes)
            {
                IStructureElement structureElement;
                if (BitfieldDefinition.IsFieldNodeABitfield(node))
                {
                    structureElement = BitfieldDefinition.Create(node, fieldOffset, fieldIndex, false);
                    fieldOffset += structureElement.ByteLength;
                }
                else if (RecordDefinition.IsFieldNodeAStructureReference(node))
                {
                    BasicStructureDefinition structure;
                    string referencedStructureName = RecordDefinition.GetReferencedStructureName(node).ToLower();
                    if (!commonStructs.TryGetValue(referencedStructureName, out structure))
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "The referenced structure '" + referencedStructureName + "' was not found.");
                    }
                    structureElement = CreateBasicStructureDefinitionByReference(node, fieldOffset, fieldIndex, structure, true);
                    fieldOffset += ComputeElementSize(structureElement.ByteLength, structureElement.Dimensions);
                }
                else if (IsFieldNodeAStructure(node))
                {
                    structureElement = CreateBasicStructureDefinition(node, fieldOffset, fieldIndex, commonEnums, commonStructs, false);
                    fieldOffset += ComputeElementSize(structureElement.ByteLength, structureElement.Dimensions);
                }
                else if (BasicUnionDefinition.IsFieldNodeAUnion(node))
                {
                    structureElement = BasicUnionDefinition.CreateBasicUnionDefinition(result, node, fieldOffset, fieldIndex, commonEnums, commonStructs);
                    fieldOffset += ComputeElementSize(structureElement.ByteLength, structureElement.Dimensions);
                }
                else
                {
                    structureElement = FieldDefinition.Create(node, fieldOffset, commonEnums, fieldIndex, false);
                    fieldOffset += structureElement.ByteLength;
                }
                fieldIndex++;
                result.Fields.Add(structureElement);
            }

            result.ByteLength = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, SizeAttributeName, false, fieldOffset);
            if (fieldOffset > result.ByteLength)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Invalid structure field layout, structure: " + result.Name + " length calculated is greater than specified length.");
            }
            return result;
        }

        /// <summary>
        /// Creates a structure definition for a field that refers to a common structure. The fields are those of the common structure.
        /// </summary>
        /// <param name="definition">The XML node of the referring field.</param>
        /// <param name="offset">Offset of the field in its parent.</param>
        /// <param name="index">Index of the field in its parent.</param>
        /// <param name="referenceStructure">The common structure referred to.</param>
        /// <param name="requiresNamespace">Not used.</param>
        /// <returns>A new instance of BasicStructureDefinition named after the field.</returns>
        internal static BasicStructureDefinition CreateBasicStructureDefinitionByReference(XmlNode definition, int offset, int index, BasicStructureDefinition referenceStructure, bool requiresNamespace)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            if (referenceStructure == null)
            {
                throw new ArgumentNullException("referenceStructure");
            }

            int[] dimensions = GetArrayDimentions(definition.GetXmlAttributeAsString(ElementAttribute.Dim, false));
            return new BasicStructureDefinition(definition.Name, referenceStructure.ByteLength, offset, index, referenceStructure.Fields, dimensions, false);
        }

        /// <summary>
        /// Returns the number of bytes an element takes, all array entries included.
        /// </summary>
        /// <param name="byteLength">Length of one entry.</param>
        /// <param name="dimensions">Array dimensions, empty if the element is no array.</param>
        /// <returns>The total length in bytes.</returns>
        internal static int ComputeElementSize(int byteLength, int[] dimensions)
        {
            int result = byteLength;
            if (dimensions != null)
            {
                foreach (int dimension in dimensions)
                {
                    result *= dimension;
                }
            }
            return result;
        }

        /// <summary>
        /// Determines if the specified XML node defines a structure in place, its TypeName attribute being "Struct" 
        /// (followed by array dimensions, if any).
        /// </summary>
        /// <param name="node">The node that is to be tested.</param>
        /// <returns>True if the node is a structure.</returns>
        internal static bool IsFieldNodeAStructure(XmlNode node)
        {
            string type = ReceiverApiHelpers.GetXmlAttributeAsString(node, StructureTypeNameAttributeName, false);
            return ReceiverApiHelpers.StringStartsWithIgnoreCase(type, StructureTypeName);
        }

        internal override INamedElement FindNamedElement(string name, out int offset, bool traverse)
        {
            foreach (IStructureElement field in Fields)
            {
                if (field.IsSameName(name))
                {
                    offset = field.Offset;
                    return field;
                }
            }
            if (traverse)
            {
                foreach (IStructureElement field in Fields)
                {
                    StructureElementBase element = field as StructureElementBase;
                    if (element == null)
                    {
                        continue;
                    }
                    INamedElement namedElement = element.FindNamedElement(name, out int elementOffset, traverse);
                    if (namedElement != null)
                    {
                        // a bitfield gives its own offset; other elements give offsets from their own start
                        offset = element is BitfieldDefinition ? elementOffset : element.Offset + elementOffset;
                        return namedElement;
                    }
                }
            }
            offset = -1;
            return null;
        }

        public override string[] GetSubNames()
        {
            return Fields.Select(field => field.Name).ToArray();
        }

        public override INamedElement[] GetChildFields()
        {
            return Fields.Cast<INamedElement>().ToArray();
        }

        public override FieldKind FieldKind
        {
            get
            {
                return FieldKind.Structure;
            }
        }

        public override string Describe(int indentationLevel)
        {
            string result = string.Empty;
            foreach (IStructureElement field in Fields)
            {
                if (result.Length > 0)
                {
                    result += Environment.NewLine;
                }
                result += ReceiverApiHelpers.IndentText(field.Name + " " + field.Describe(0), indentationLevel);
            }
            return result;
        }
    }
}
