using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    /// <summary>
    /// Internal class used by the Receiver API to define a receiver data record structure  
    /// based on the associated XML schema. All of the fields in the DataRecord XML node are
    /// represented as either BitfieldDefinitions or FieldDefinitions in an instance of this class.
    /// </summary>
    internal partial class RecordDefinition : BasicStructureDefinition
    {
        #region Instance variables
        /// <summary>
        /// Indicates the total number of bytes, including padding bytes that must appear at the end of the P30 record,
        /// that are reserved for this data record type when space is allocated for it in the receiver database. 
        /// The RecordSpace attribute is defined in the schema file on a per-type basis. 
        /// The receiver must use the same number of bytes for each record data type it uses, 
        /// even if only a few of the bytes for a specific type contain record data. 
        /// </summary>
        /// <remarks>
        /// Each record must end on a 4-byte boundary. That is, the record space for each data record instance of a given type 
        /// must be a multiple of 4 bytes to be aligned with the beginning of the next record in the data area of the database.
        /// </remarks>
        private int recordSpace;
        #endregion

        #region Instance properties
        /// <summary>
        /// The number of record-type-specific bytes reserved in each database data record for records of this type.
        /// </summary>
        /// <remarks>
        /// Each record must end on a 4-byte boundary. 
        /// That is, the record space for each data record instance of a given type must be 
        /// a multiple of 4 bytes to be aligned with the beginning 
        /// of the next record in the data area of the database.
        /// </remarks>
        internal int RecordSpace
        {
            get
            {
                return recordSpace;
            }
            private set
            {
                recordSpace = value;
            }
        }
        #endregion

        #region Factory methods
        /// <summary>
        /// Creates and returns an dynamic record, which is a structure having all of the
        /// definitional details of a record with an actual byte array containing actual data.
        /// This method is the external interface used to create dynamic records and return 
        /// the entire record.
        /// </summary>
        /// <returns>An interface to a new dynamic record</returns>
        internal IDynamicRecord CreateDynamicRecord()
        {
            return DynamicRecord.Create(this, new byte[ByteLength], 0);
        }

        /// <summary>
        /// Overloaded factory instance method for creating a record definition object 
        /// that should function as a standalone structure record.
        /// </summary>
        /// <param name="definition">XML element node defining this structure.</param>
        /// <param name="commonEnums">A dictionary of named enumeration objects used in the metadata.</param>
        /// <param name="commonStructs">A dictionary of named structure objects used in the metadata.</param>
        /// <param name="commonUnions">A dictionary of named union objects used in the metadata. Maybe null if not used</param>
        /// <returns>A new instance of RecordDefinition.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// if the definition node is null 
        /// or the commonEnums or commonStructs reference is null 
        /// or the union definition is missing or null and is required.
        /// </exception>
        internal static RecordDefinition CreateRecordDefinition(XmlNode definition, 
            IDictionary<string, EnumerationDefinition> commonEnums, 
            IDictionary<string, BasicStructureDefinition> commonStructs, IDictionary<string, BasicUnionDefinition> commonUnions = null)
        {
            return CreateRecordDefinition(definition, 0, 0, commonEnums, commonStructs, commonUnions);
        }

        /// <summary>
        /// Create a record definition based on a record definition XML node.
        /// </summary>
        /// <param name="definition">XML node defining this record</param>
        /// <param name="offset">Offset in bytes into the dynamic record buffer where this record begins</param>
        /// <param name="index">Array index of this record in the data record buffer</param>
        /// <param name="commonEnums">A dictionary of named enumeration objects used in the metadata.</param>
        /// <param name="commonStructs">A dictionary of named structure objects used in the metadata.</param>
        /// <param name="commonUnions">A dictionary of named union objects used in the metadata. Maybe null if not used</param>
        /// <returns>A new instance of RecordDefinition</returns>
        /// <exception cref="System.ArgumentNullException">
        /// if the definition node is null 
        /// or the commonEnums or commonStructs reference is null 
        /// or the union definition is missing or null and is required.
        /// </exception>
        internal static RecordDefinition CreateRecordDefinition(XmlNode definition, int offset, int index, 
            IDictionary<string, EnumerationDefinition> commonEnums, 
            IDictionary<string, BasicStructureDefinition> commonStructs, IDictionary<string, BasicUnionDefinition> commonUnions)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(ko5yef0.of3bdshiv("", "", 2, 10));
            }
            if (commonEnums == null)
            {
                throw new ArgumentNullException(ko5yef0.of3bdshiv("", "", 2, 11));
            }
            if (commonStructs == null)
            {
                throw new ArgumentNullException(ko5yef0.of3bdshiv("", "", 2, 13));
            }

            string name = definition.Name;
            int length = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, ko5yef0.of3bdshiv("", "", 1, 4), true, 0);
            int optionalValueA = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, ko5yef0.of3bdshiv("", "", 1, 5), false, -1);
            int optionalValueB = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, ko5yef0.of3bdshiv("", "", 1, 8), false, -1);
            List<IStructureElement> subfields = new List<IStructureElement>();
            RecordDefinition result = new RecordDefinition(name, length, offset, index, optionalValueB, optionalValueA, subfields);

            int fieldOffset = 0;
            int fieldIndex = 0;
            foreach (XmlNode node in definition.ChildNodes)
            {
                IStructureElement structureElement = null;
                if (BitfieldDefinition.IsFieldNodeABitfield(node))
                {
                    structureElement = BitfieldDefinition.Create(node, fieldOffset, fieldIndex, false);
                    fieldOffset += structureElement.ByteLength;
                }
                else if (IsFieldNodeAStructureReference(node))
                {
                    string referencedStructureName = GetReferencedStructureName(node);
                    if (string.IsNullOrEmpty(referencedStructureName))
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, ko5yef0.of3bdshiv("", "웷꺺볧➴겢挷᳝巾", 7, 51));
                    }
                    referencedStructureName = referencedStructureName.ToLower();
                    BasicStructureDefinition structure;
                    try
                    {
                        structure = commonStructs[referencedStructureName];
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, ko5yef0.of3bdshiv("", "", 3, 22) + referencedStructureName + ko5yef0.of3bdshiv("", "", 3, 17));
                    }
                    structureElement = BasicStructureDefinition.CreateBasicStructureDefinitionByReference(node, fieldOffset, fieldIndex, structure, true);
                    fieldOffset += BasicStructureDefinition.ComputeElementSize(structureElement.ByteLength, structureElement.Dimensions);
                }
                else if (UnionDefinition.IsFieldNodeAUnionReference(node))
                {
                    if (commonUnions == null)
                    {
                        throw new ArgumentNullException(ko5yef0.of3bdshiv("", "", 2, 12));
                    }
                    string referencedUnionName = GetReferencedUnionName(node);
                    if (string.IsNullOrEmpty(referencedUnionName))
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, ko5yef0.of3bdshiv("", "", 6, 43));
                    }
                    BasicUnionDefinition union;
                    try
                    {
                        union = commonUnions[referencedUnionName];
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, ko5yef0.of3bdshiv("", "", 5, 36));
                    }
                    structureElement = UnionDefinition.CreateUnionDefinitionByReference(node, fieldOffset, fieldIndex, union);
                    fieldOffset += BasicStructureDefinition.ComputeElementSize(structureElement.ByteLength, structureElement.Dimensions);
                }
                else if (BasicStructureDefinition.IsFieldNodeAStructure(node))
                {
                    structureElement = BasicStructureDefinition.CreateBasicStructureDefinition(node, fieldOffset, fieldIndex, commonEnums, commonStructs, false);
                    fieldOffset += BasicStructureDefinition.ComputeElementSize(structureElement.ByteLength, structureElement.Dimensions);
                }
                else if (BasicUnionDefinition.IsFieldNodeAUnion(node))
                {
                    if (commonUnions == null)
                    {
                        throw new ArgumentNullException(ko5yef0.of3bdshiv("", "", 2, 12));
                    }
                    structureElement = BasicUnionDefinition.CreateBasicUnionDefinition(result, node, fieldOffset, fieldIndex, commonEnums, commonStructs);
                    fieldOffset += BasicStructureDefinition.ComputeElementSize(structureElement.ByteLength, structureElement.Dimensions);
                }
                else
                {
                    structureElement = FieldDefinition.Create(node, fieldOffset, commonEnums, fieldIndex, false);
                    fieldOffset += structureElement.ByteLength;
                }
                fieldIndex++;
                result.Fields.Add(structureElement);
            }
            return result;
        }
        #endregion

        #region Public methods and overrides
        /// <summary>
        /// Returns the name of the structure referenced by the node.
        /// </summary>
        /// <param name="node">The xml node to check.</param>
        /// <returns>A string representing the referenced structure name.</returns>
        /// <exception cref="System.ArgumentNullException">if the node is null</exception>
        /// <exception cref="ReceiverCommunicationException">with code InvalidMetadata if the structure name is not found</exception>
        internal static string GetReferencedStructureName(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(ko5yef0.of3bdshiv("", "", 1, 4));
            }
            string attributeValue = ReceiverApiHelpers.GetXmlAttributeAsString(node, ko5yef0.of3bdshiv("", "", 1, 4), true);
            if (string.IsNullOrEmpty(attributeValue) || attributeValue.Length <= ko5yef0.of3bdshiv("", "", 1, 7).Length)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, ko5yef0.of3bdshiv("", "웷꺺볧➴겢挷᳝巾", 7, 51));
            }
            return attributeValue.Substring(ko5yef0.of3bdshiv("", "", 1, 7).Length);
        }

        /// <summary>
        /// Returns the name of the union referenced by the node. 
        /// </summary>
        /// <param name="node">The xml node to check.</param>
        /// <returns>A string representing the referenced union name.</returns>
        /// <exception cref="System.ArgumentNullException">if the node is null</exception>
        /// <exception cref="ReceiverCommunicationException">with code InvalidMetadata if the union name is not found</exception>
        protected static string GetReferencedUnionName(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(ko5yef0.of3bdshiv("", "", 1, 4));
            }
            string attributeValue = ReceiverApiHelpers.GetXmlAttributeAsString(node, ko5yef0.of3bdshiv("", "", 1, 4), true);
            if (string.IsNullOrEmpty(attributeValue) || attributeValue.Length <= ko5yef0.of3bdshiv("", "", 1, 4).Length)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, ko5yef0.of3bdshiv("", "", 6, 47));
            }
            return attributeValue.Substring(ko5yef0.of3bdshiv("", "", 1, 6).Length);
        }

        /// <summary>
        /// Returns a value indicating whether the target node defines a DataRecord field 
        /// containing a structure reference, as opposed to field or other subfield defintions.
        /// </summary>
        /// <param name="node">The XML node to check</param>
        /// <returns>True, if the specified node designates a reference to an instance of a structure; otherwise, false.</returns>
        internal static bool IsFieldNodeAStructureReference(XmlNode node)
        {
            string attributeValue = ReceiverApiHelpers.GetXmlAttributeAsString(node, ko5yef0.of3bdshiv("", "", 1, 4), true);
            if (attributeValue == null)
            {
                return false;
            }
            return ReceiverApiHelpers.StringStartsWithIgnoreCase(attributeValue, ko5yef0.of3bdshiv("", "", 1, 7));
        }

        /// <summary>
        /// Returns true when the target node carries the reference attribute; 
        /// otherwise, the result of the prefix check on the missing attribute value.
        /// </summary>
        /// <param name="node">The XML node to check</param>
        /// <param name="unused">Not used.</param>
        /// <returns>True, if the node carries the reference attribute.</returns>
        internal static bool IsFieldNodeAStructureReference(XmlNode node, int unused)
        {
            string attributeValue = ReceiverApiHelpers.GetXmlAttributeAsString(node, ko5yef0.of3bdshiv("", "", 1, 4), true);
            if (attributeValue != null)
            {
                return true;
            }
            return ReceiverApiHelpers.StringStartsWithIgnoreCase(attributeValue, ko5yef0.of3bdshiv("", "", 1, 7));
        }

        /// <summary>
        /// Overloaded method to create a dynamic record based on an existing definition,
        /// with the record data beginning 8 bytes into the data record buffer.
        /// </summary>
        /// <param name="offset">Not used.</param>
        /// <returns>A new dynamic record for this RecordDefinition</returns>
        internal IDynamicRecord CreateDynamicRecord(int offset)
        {
            return DynamicRecord.Create(this, new byte[ByteLength + 8], 8);
        }
        #endregion
    }
}
