using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    /// <summary>
    /// Defines a union of two structures in the project schema.  The union spans an entire structure, and
    /// the boundaries of the fields between the structures match.  The difference between the fields in
    /// the union is that each field implies a different data structure for the record being authored.  Only
    /// one of the two fields may be selected to be populated for the record that is being created.
    /// </summary>
    /// <remarks>
    /// To determine which field to use, a dependent field is used to check the value and select the
    /// data structure to use.  Unions can test if the dependent field is set to a positive value
    /// (i.e., the dependent field is greater than 0), or if the dependent field is set to a specific value.
    /// Further, a blank dependent field means that the first entry of the union is the selected entry to use.
    /// </remarks>
    internal class BasicUnionDefinition : StructureElementBase
    {
        #region Constants

        /// <summary>
        /// Constant that represents the name of the Size attribute of a union element in the schema XML.
        /// </summary>
        protected const string SizeAttributeName = "Size";

        /// <summary>
        /// Constant that represents the value to use when a union does not have a dependent field.
        /// </summary>
        protected const string NoDependentFieldValue = "None";

        /// <summary>
        /// Constant that represents the name to use for the TypeName attribute of a union element in the schema XML.
        /// </summary>
        protected const string UnionTypeNameAttributeName = "TypeName";

        /// <summary>
        /// Constant that represents the value to use for the TypeName attribute of a union element in the schema XML.
        /// </summary>
        protected const string UnionTypeName = "Union";

        /// <summary>
        /// Constant that represents the name to use for the Dependent Field attribute of a union element in the schema XML.
        /// </summary>
        protected const string DependentFieldAttributeName = "DependentField";

        /// <summary>
        /// Constant that represents the name to use for the Dependent Value attribute of a union entry in the schema XML.
        /// </summary>
        protected const string DependentValueAttributeName = "DependentValue";

        /// <summary>
        /// Constant that represents the node, relative to the metadata root, that has the common unions
        /// that are defined.  This root is used to pre-populate and common unions in the data population.
        /// </summary>
        internal const string CommonUnionsXPath = "common/CommonUnions";

        #endregion Constants

        #region Members

        /// <summary>
        /// Dictionary of union entries keyed by their integer value (if these are defined in the union).
        /// </summary>
        private IDictionary<int, UnionFieldEntry> m_entries;

        /// <summary>
        /// Name of the dependent field for this union.
        /// </summary>
        private string m_dependentField;

        /// <summary>
        /// For the fields instantiated for this union, which of the fields is currently active.
        /// </summary>
        private int m_activeFieldIndex;
        private IStructureElement m_parentStructure;

        internal IDictionary<int, UnionFieldEntry> Entries
        {
            get { return m_entries; }
            set { m_entries = value; }
        }

        internal string DependentField
        {
            get
            {
                return m_dependentField;
            }
            private set
            {
                m_dependentField = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the field that is able to be populated for this union.
        /// </summary>
        /// <value>The active index of the field that is to be used for this union.</value>
        internal int ActiveFieldIndex
        {
            get
            {
                return this.m_activeFieldIndex;
            }
            private set
            {
                this.m_activeFieldIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the parent structure that contains this union.
        /// </summary>
        /// <value>The structure that has this union defined on it.</value>
        internal IStructureElement ParentStructure
        {
            get
            {
                return this.m_parentStructure;
            }
            private set
            {
                this.m_parentStructure = value;
            }
        }

        #endregion Members

        #region Construction

        /// <summary>
        /// Creates a new union structure that can be used by the project to create a complete description for an
        /// category.  This called from the CreateBasicUnionDefintion() method.
        /// </summary>
        /// <seealso cref="CreateBasicUnionDefinition"/>
        /// <param name="parentStructure">The structure that contains this union.</param>
        /// <param name="name">The name (i.e. XML node name) of the union.</param>
        /// <param name="byteLength">The total byte length of the union, which must match both structures contained in the union.</param>
        /// <param name="offset">The offset of the structure from the start of its parent.</param>
        /// <param name="dependentField">The field that is used to determine if the union is dependent.</param>
        /// <param name="dimensions">Zero, one, or two-dimensional array representation.  null if there is array representation.</param>
        protected BasicUnionDefinition(IStructureElement parentStructure, string name, int byteLength, int offset, string dependentField, int[] dimensions)
        {
            this.Name = name;
            this.ByteLength = byteLength;
            this.Offset = offset;
            this.DependentField = dependentField;
            this.Entries = new Dictionary<int, UnionFieldEntry>();
            this.Dimensions = dimensions;
            this.ParentStructure = parentStructure;
        }

        /// <summary>
        /// Creates a new union of two data structures for the population process by receiving defintion information from the 
        /// metadata.  This structure is used to allow for more than one data structure to be defined over the same
        /// offset in the record boundaries (avoiding the assumption that the record has constant boundaries).  Unions
        /// can be defined within structures, and structures can be defined as unions.  There is no specific sub-structure
        /// limitation in the structure.
        /// </summary>
        /// <seealso cref="BasicStructureDefinition"/>
        /// <param name="parentStructure">The structure that contains this union.</param>
        /// <param name="definition">The XML Node in the metadata root that has the definition for the structure.</param>
        /// <param name="commonEnums">Dictionary of enumerations declared at the top of the file that are used within structures.</param>
        /// <param name="commonStructs">Dictionary of structures declared at the top of the file that are used in unions.</param>
        /// <returns>A basic structure that represents the XML data.</returns>
        internal static BasicUnionDefinition CreateBasicUnionDefinition(IStructureElement parentStructure, XmlNode definition, IDictionary<string, EnumerationDefinition> commonEnums, IDictionary<string, BasicStructureDefinition> commonStructs)
        {
            // Invoke the method that uses an index - this method not using offsets nor indices.
            return BasicUnionDefinition.CreateBasicUnionDefinition(parentStructure, definition, 0, 0, commonEnums, commonStructs);
        }
        /// <summary>
        /// Creates a new union of two data structures for the population process by receiving defintion information from the 
        /// metadata.  This structure is used to allow for more than one data structure to be defined over the same
        /// offset in the record boundaries (avoiding the assumption that the record has constant boundaries).  Unions
        /// can be defined within structures, and structures can be defined as unions.  There is no specific sub-structure
        /// limitation in the structure.
        /// </summary>
        /// <seealso cref="BasicStructureDefinition"/>
        /// <param name="parentStructure">The structure that contains this union.</param>
        /// <param name="definition">The XML Node in the metadata root that has the definition for the structure.</param>
        /// <param name="offset">The offset of the structure that is being </param>
        /// <param name="index">The index of the vssstructure being created (building on itself).</param>
        /// <param name="commonEnums">Dictionary of enumerations declared at the top of the file that are used within structures.</param>
        /// <param name="commonStructs">Dictionary of structures declared at the top of the file that are used in unions.</param>
        /// <returns>A basic structure that represents the XML data.</returns>
        public static BasicUnionDefinition CreateBasicUnionDefinition(IStructureElement parentStructure, XmlNode definition, int offset, int index, IDictionary<string, EnumerationDefinition> commonEnums, IDictionary<string, BasicStructureDefinition> commonStructs)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            string name = ReceiverApiHelpers.GetXmlAttributeAsString(definition, "Name", false);
            string unionType = ReceiverApiHelpers.GetXmlAttributeAsString(definition, UnionTypeNameAttributeName, false);

            // Test that the details of the structure is actually a union - otherwise there is no reason to process.
            if (string.IsNullOrEmpty(name))
            {
                if (!string.IsNullOrEmpty(unionType) && !ReceiverApiHelpers.StringStartsWithIgnoreCase(unionType, BasicUnionDefinition.UnionTypeName))
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "The node is not a valid union definition.");
                }
                name = definition.Name;
            }

            // Parse the details of the structure to identify the dependent field and the dimensionality of
            // the array if it exists.
            int[] dimensions = StructureElementBase.GetArrayDimentions(unionType);
            string dependentField = ReceiverApiHelpers.GetXmlAttributeAsString(definition, DependentFieldAttributeName, false);
            int byteLength = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, SizeAttributeName, true, 0);

            // Create the union and reset this instance post-construction to specify dependent fields and the like.
            BasicUnionDefinition union = new BasicUnionDefinition(parentStructure, name, byteLength, offset, dependentField, dimensions){Index = index};

            // Iterate over all of the elements in the union to normalize the union - either for a structure, a bitfield, or a field.
            int unionFieldOffset = union.Offset;
            int unionFieldIndex = 0;
            string unionFieldWithLargestLength = string.Empty;
            int unionLargestFieldLength = 0;
            int unionFieldCounter = 0;
            bool isFirst = true;
            bool isBoolConvertibleAtStart = false;
            foreach (XmlNode child in definition.ChildNodes)
            {
                // Test that the node is indeed a proper field in the metadata schema (definition), else keep
                // trying to find children under the definition that are proper fields - though the actual
                // simple metadata definition (from metadata.xml) should have no surprises if it conforms to the schema.
                string dependentValue = ReceiverApiHelpers.GetXmlAttributeAsString(child, DependentValueAttributeName, false);
                if (string.IsNullOrEmpty(dependentValue))
                {
                    continue;
                }

                IStructureElement unionField;

                // Determine the simple schema type of the field, and instantiate the appropriate class that
                // represents the field.
                if (BitfieldDefinition.IsFieldNodeABitfield(child))
                {
                    unionField = BitfieldDefinition.Create(child, unionFieldOffset, unionFieldIndex, true);
                }
                else if (RecordDefinition.IsFieldNodeAStructureReference(child))
                {
                    // Make sure a common structure name is listed in the definition, else invalid metadata.
                    string structName = RecordDefinition.GetReferencedStructureName(child);
                    if (string.IsNullOrEmpty(structName))
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "A union entry references a structure without a name.");
                    }

                    // The structure is defined as a reference to a common definition, which should be
                    // created earlier as a common structure.  Try to find the common struct and 
                    // use it in the union - if it cannot be found, then this is invalid metadata.
                    BasicStructureDefinition commonStruct;
                    try
                    {
                        commonStruct = commonStructs[structName];
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "The referenced structure was not found.");
                    }
                    unionField = BasicStructureDefinition.CreateBasicStructureDefinitionByReference(child, unionFieldOffset, unionFieldIndex, commonStruct, true);
                }
                else if (BasicStructureDefinition.IsFieldNodeAStructure(child))
                {
                    unionField = BasicStructureDefinition.CreateBasicStructureDefinition(child, unionFieldOffset, unionFieldIndex, commonEnums, commonStructs, true);
                }
                else if (BasicUnionDefinition.IsFieldNodeAUnion(child))
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "A union cannot be defined within a union.");
                }
                else
                {
                    unionField = FieldDefinition.Create(child, unionFieldOffset, commonEnums, unionFieldIndex, true);
                }

                // Try to convert the dependent value's boolean form to true or false if the
                // element is a boolean.  If this is done, we'll skip testing for a one-element
                // union having exactly one instance of a true or a false as the dependent.
                bool convertedDependent = false;
                if (isFirst)
                {
                    isBoolConvertibleAtStart = Boolean.TryParse(dependentValue, out convertedDependent);
                }

                // Try to identify the name and offset for the union field - compare bool first, then hex ints.
                UnionFieldEntry unionEntry;
                if (isBoolConvertibleAtStart)
                {
                    try
                    {
                        convertedDependent = Boolean.Parse(dependentValue);
                    }
                    catch (FormatException)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "The union dependent value is not a boolean.");
                    }
                    unionEntry = new UnionFieldEntry(union, unionField, convertedDependent);
                }
                else
                {
                    convertedDependent = isFirst;
                    int entryValue;
                    if (!ReceiverApiHelpers.ParseIntValueFromHexString(dependentValue, out entryValue))
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "Invalid union dependent value '" + dependentValue + "'.");
                    }
                    unionEntry = new UnionFieldEntry(union, unionField, entryValue, convertedDependent);
                }
                if (isFirst)
                {
                    isFirst = false;
                }

                // Set basic details on the structure being created that are used in the union and add
                // the entry to the list of available entries.  Test for longest union structure
                // (use bitfield as well for equality).
                if (unionEntry.Active)
                {
                    union.ActiveFieldIndex = unionFieldCounter;
                }
                union.Entries.Add(unionFieldCounter++, unionEntry);
                if (unionField.ByteLength > unionLargestFieldLength)
                {
                    unionLargestFieldLength = unionField.ByteLength;
                    unionFieldWithLargestLength = unionField.Name;
                }
            }

            // Perform basic checks on the structure entries
            if (unionLargestFieldLength > union.ByteLength)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata,
                    "The union '" + union.Name + "' is smaller than its field '" + unionFieldWithLargestLength + "'.");
            }
            if (union.Entries.Count == 0)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, "The union has no elements.");
            }
            union.VerifyOnlyOneActiveEntry();
            return union;
        }

        #endregion Construction

        #region Methods and functions

        /// <summary>
        /// Overridden method that locates a field with the given name by recursing through the structures and their children, if necessary.
        /// </summary>
        /// <param name="name">The name of the desired structure or field element to locate.</param>
        /// <param name="offset">The offset of the directly enclosed structure's offset (or &lt; 0, if this fails).</param>
        /// <param name="traverse">True if the sub-structures of the top-level structures are to also be located, else only
        /// the top-level structures are located.  Field names must be unique, regardless of the parent structure location.</param>
        /// <returns>The desired structure, or null if there are no structures with that name.</returns>
        override internal INamedElement FindNamedElement(string name, out int offset, bool traverse)
        {
            foreach (UnionFieldEntry entry in this.Entries.Values)
            {
                if (entry.IsSameName(name))
                {
                    offset = this.Offset;
                    return entry;
                }

                if (traverse)
                {
                    if (entry.Field is StructureElementBase field)
                    {
                        INamedElement namedElement = field.FindNamedElement(name, out int elementOffset, traverse);
                        if (namedElement != null)
                        {
                            offset = (this.Offset + elementOffset);
                            return namedElement;
                        }
                    }
                }
            }
            offset = -1;
            return null;
        }

        /// <summary>
        /// Gets all of the possible variations of the this field and all of its children.
        /// The elements are ordered in the same order as they are listed in the xml.
        /// </summary>
        /// <seealso cref="SchemaManager.GetAllVariationsOfAStructure"/>
        /// <returns>All possible variations of this structure and all of its children.</returns>
        public sealed override string[] GetSubNames()
        {
            List<string> options = new List<string>();
            foreach (KeyValuePair<int, UnionFieldEntry> entry in this.Entries)
            {
                options.Add(entry.Value.Field.Name);
            }
            return options.ToArray();
        }

        /// <summary>
        /// Gets all first level children of this structure element.
        /// </summary>
        /// <returns>Array of first level children.</returns>
        public override INamedElement[] GetChildFields()
        {
            return this.Entries.Values.ToArray();
        }

        /// <summary>
        /// Gets the field kind of the fields contained within a union.
        /// </summary>
        /// <value>The kind of this field is Union.</value>
        public sealed override FieldKind FieldKind
        {
            get
            {
                return FieldKind.Union;
            }
        }

        /// <summary>
        /// Gets the string description of this structure instance.
        /// This method will call each child's Describe method with the specified indentation level, and concatenate the results together.
        /// </summary>
        /// <param name="indentationLevel">Nesting level that specifies the indentation level for the outputted string.</param>
        /// <returns>String description of the structure.</returns>
        public override string Describe(int indentationLevel)
        {
            string ret = string.Empty;
            INamedElement[] allChildren = this.GetChildFields();
            for (int i = 0; i < allChildren.Length; i++)
            {
                UnionFieldEntry entry = (UnionFieldEntry)allChildren[i];
                if (ret.Length > 0)
                {
                    ret += Environment.NewLine;
                }
                ret += entry.Describe(indentationLevel);
            }
            return ret;
        }

        /// <summary>
        /// Determines if the specified XML node represents a union structure element.  If it is a structure
        /// element, the TypeName attribute of the node should be set to "Union", else it is not a union
        /// but a structure or field instead.
        /// </summary>
        /// <param name="node">The node that is to be tested.</param>
        /// <returns>True if the node is a union, else false if it is a structure or field.</returns>
        public static bool IsFieldNodeAUnion(XmlNode node)
        {
            string type = ReceiverApiHelpers.GetXmlAttributeAsString(node, UnionTypeNameAttributeName, true);
            if (type != null)
            {
                return ReceiverApiHelpers.EqualStringsIgnoreCase(type, BasicUnionDefinition.UnionTypeName);
            }
            return false;
        }

        /// <summary>
        /// Verifies that this union contains exactly one possible entry, i.e. the entry has
        /// either a non-zero dependent value, or the dependent value is set to one of the indices
        /// of the union's elements.
        /// </summary>
        public void VerifyOnlyOneActiveEntry()
        {
            int activeEntries = 0;
            string activeEntryName = string.Empty;
            foreach (KeyValuePair<int, UnionFieldEntry> valuePair in this.Entries)
            {
                UnionFieldEntry entry = valuePair.Value;
                if (entry.Active)
                {
                    activeEntries++;
                    if (activeEntries > 1)
                    {
                        throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata,
                            "The union '" + this.Name + "' has more than one active entry: '" + activeEntryName + "' and '" + entry.Field.Name + "'.");
                    }
                    activeEntryName = entry.Field.Name;
                }
            }
        }

        /// <summary>
        /// Gets the record structure for a union based on the dependent field of the union as compared
        /// to the value that the union entries denote.
        /// </summary>
        /// <param name="parentRecord">Owning structure of the union being investigated.</param>
        /// <returns>Desired structure for the given parent record.</returns>
        internal UnionFieldEntry GetActiveField(IDynamicRecord parentRecord)
        {
            if (!this.HasDependentField)
            {
                foreach (KeyValuePair<int, UnionFieldEntry> valuePair in this.Entries)
                {
                    if (valuePair.Value.Active)
                    {
                        return valuePair.Value;
                    }
                }
                throw new PridanorException("Cannot find union without a dependent field.");
            }

            object dependentPropertyValue = parentRecord.GetFieldValue(this.DependentField);
            DynamicEnumeration enumeration = dependentPropertyValue as DynamicEnumeration;
            int dependentValue = enumeration != null ? enumeration.ToInt32() : Convert.ToInt32(dependentPropertyValue);
            foreach (KeyValuePair<int, UnionFieldEntry> valuePair in this.Entries)
            {
                if (valuePair.Value.DependentValue == dependentValue)
                {
                    return valuePair.Value;
                }
            }
            throw new PridanorException(string.Format("Cannot find active union entry using union field value {0}", dependentPropertyValue));
        }

        /// <summary>
        /// Gets the value of the union field accessing the current value of all of the elements
        /// in the union that are populated, and testing the dependent field.  Note that 
        /// the union's entries are examined for the dependent field's value as specified by
        /// the schema metadata (i.e. the dependent value in the union entry).
        /// </summary>
        /// <seealso cref="UnionFieldEntry.DependentValue"/>
        /// <param name="parentRecord">The record that has a union defined that is to be populated.</param>
        /// <returns>The value of the object in the union that should be used for the parent record.</returns>
        internal object GetValue(IDynamicRecord parentRecord)
        {
            if (!this.HasDependentField)
            {
                return parentRecord.GetFieldValue(GetActiveField(parentRecord).Name);
            }
            object dependentPropertyValue = parentRecord.GetFieldValue(this.DependentField);
            DynamicEnumeration enumeration = dependentPropertyValue as DynamicEnumeration;
            int dependentValue;
            if (enumeration != null)
            {
                dependentValue = enumeration.ToInt32();
            }
            else
            {
                dependentValue = Convert.ToInt32(dependentPropertyValue);
            }
            foreach (KeyValuePair<int, UnionFieldEntry> valuePair in this.Entries)
            {
                UnionFieldEntry entry = valuePair.Value;
                if (entry.DependentValue == dependentValue)
                {
                    return parentRecord.GetFieldValue(entry.Name);
                }
            }
            throw new PridanorException(string.Format("Cannot find union entry for parent record {0} using union field value {1}", parentRecord.Name, dependentPropertyValue));
        }

        /// <summary>
        /// Gets the value of the union field accessing the current value of all of the elements
        /// in the union that are populated, and testing the dependent field.  Note that 
        /// the union's entries are examined for the dependent field's value as specified by
        /// the schema metadata (i.e. the dependent value in the union entry).
        /// </summary>
        /// <seealso cref="UnionFieldEntry.DependentValue"/>
        /// <param name="parent">The record that has a union defined that is to be populated.</param>
        /// <param name="value">New value being set on the union based on the dependent type.</param>
        /// <returns>Last value on the field being set.</returns>
        internal object SetValue(IDynamicRecord parent, object value)
        {
            IDynamicRecord parentRecord = DynamicRecord.Create(this.ParentStructure, parent.GetData(), this.ParentStructure.Offset);
            if (!this.HasDependentField)
            {
                UnionFieldEntry activeEntry = GetActiveField(parentRecord);
                object lastValue = parentRecord.GetFieldValue(activeEntry.Name);
                parentRecord.SetFieldValue(activeEntry.Name, value);
                return lastValue;
            }
            object dependentPropertyValue = parentRecord.GetFieldValue(this.DependentField);
            DynamicEnumeration enumeration = dependentPropertyValue as DynamicEnumeration;
            int dependentValue;
            if (enumeration != null)
            {
                dependentValue = enumeration.ToInt32();
            }
            else
            {
                dependentValue = Convert.ToInt32(dependentPropertyValue);
            }
            foreach (KeyValuePair<int, UnionFieldEntry> entryValuePair in this.Entries)
            {
                UnionFieldEntry entry = entryValuePair.Value;
                if (entry.DependentValue == dependentValue)
                {
                    object result = parentRecord.GetFieldValue(entry.Name);
                    parentRecord.SetFieldValue(entry.Name, value);
                    return result;
                }
            }
            throw new PridanorException(string.Format("Cannot find union entry for parent record {0} using union field value {1}", parentRecord.Name, dependentPropertyValue));
        }

        /// <summary>
        /// Gets a value indicating whether or not the union structure element has a dependent field.
        /// </summary>
        /// <value><c>true</c> if the union element has a dependent field; otherwise, <c>false</c>.</value>
        internal bool HasDependentField
        {
            get
            {
                if (!string.IsNullOrEmpty(this.DependentField))
                {
                    if (ReceiverApiHelpers.EqualStringsIgnoreCase(this.DependentField, NoDependentFieldValue))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        #endregion Methods and functions
    }
}
