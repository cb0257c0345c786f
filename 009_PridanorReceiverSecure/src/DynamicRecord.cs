/*
 * Lays a named-field view over a byte array, using structure metadata to find each field's
 * position, so callers can read and write fields by case-insensitive name. Reads and writes are
 * dispatched on the metadata kind: plain field, bitfield, bitfield entry, structure, union or
 * union entry. Nested structures, bitfields and unions come back as new DynamicRecord instances
 * built over the same array, so writing through them changes the parent's bytes. Records can be
 * turned into tab-separated text or an XmlDocument. They can be rebuilt from XML by creating an
 * empty record from the schema and filling each leaf field from the node found by an XPath built
 * from the field names. Equality and hashing look at the record's bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Pridanor.Receiver.Secure.Schema;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Represents a record the receiver hands back to the caller.
    /// </summary>
    public class DynamicRecord : IDynamicRecord, IDescribable, IEquatable<DynamicRecord>
    {
        /// <summary>
        /// Reference to the raw byte array this record represents
        /// </summary>
        private readonly byte[] _blob;
        /// <summary>
        /// Reference to the metadata used to construct this record
        /// </summary>
        private readonly IStructureElement _metadata;
        /// <summary>
        /// Dictionary used to represent all of the named fields on the record and subrecords
        /// </summary>
        readonly IDictionary<string, INamedElement> _fieldNameMapping = new Dictionary<string, INamedElement>();
        private bool _isUnion;
        private const string XmlAttributeNameType = "Type";
        /// <summary>
        /// Start position of this record inside _blob; plain field offsets from the metadata are
        /// added to it to get absolute byte positions.
        /// </summary>
        private int _offset;
        private string _name;
        /// <summary>
        /// Only set by this initializer, so Comment always returns an empty string.
        /// </summary>
        private readonly string _comment = string.Empty;

        /// <summary>
        /// True when the metadata is a UnionDefinition or derives from it; set once in the
        /// constructor.
        /// </summary>
        public bool IsUnion
        {
            get { return _isUnion; }
            private set { _isUnion = value; }
        }

        /// <summary>
        /// Private constructor forcing callers of this class (internal to the assembly) to use the Create factory method
        /// </summary>
        /// <param name="metadata"></param>
        /// <param name="blob"></param>
        private DynamicRecord(IStructureElement metadata, byte[] blob, int offset)
        {
            // Checked before anything else because the range messages below read blob.Length.
            if (blob == null) { throw new ArgumentNullException("blob"); }
            _metadata = metadata;
            _blob = blob;
            // metadata is dereferenced from here on, so a null metadata fails with a
            // NullReferenceException; Create rejects null before calling this constructor.
            IsUnion = metadata is UnionDefinition;
            Name = metadata.Name;

            if (offset < 0) { throw new ArgumentOutOfRangeException("offset", String.Format("Offset can not be negative ({0}).  Last available offset is {1}", offset, blob.Length - metadata.ByteLength)); }
            // Example: a 16-byte blob and a 4-byte structure allow offsets 0 through 12; offset 13
            // would end at byte 17 and throws.
            if (offset + metadata.ByteLength > blob.Length) { throw new ArgumentOutOfRangeException("offset", String.Format("Offset ({0}) + metadata.Length can not exceed the length of the supplied byte array ({1}).  Last available offset is {2}", offset, blob.Length, blob.Length - metadata.ByteLength)); }
            Offset = offset;

            // Enumerate all child fields/entries, and add to the dictionary for easy look-up
            INamedElement[] children = _metadata.GetChildFields();
            // Builds the case-insensitive lookup used by FindFieldMetadata and GetFieldNames from
            // the metadata's direct children only.
            for (int i = 0; i < children.Length; ++i)
            {
                INamedElement namedElement = children[i];
                UnionFieldEntry unionFieldEntry = namedElement as UnionFieldEntry;
                if (unionFieldEntry != null)
                {
                    // Union entries whose Active is false are left out of the map, so their names
                    // are not found by the direct lookup.
                    if (!unionFieldEntry.Active) continue;
                }

                // Keys are lowercased; two children whose names differ only by case make
                // Dictionary.Add throw ArgumentException.
                _fieldNameMapping.Add(namedElement.Name.ToLower(), namedElement);
            }
        }

        /// <summary>
        /// Default text form puts each field on its own line.
        /// </summary>
        public override string ToString() { return DoToString(Environment.NewLine); }
        public string ToString(string separator) { return DoToString(separator); }

        /// <summary>
        /// Emits "\tname=value" for each child field, with the separator between entries but not
        /// after the last. Example: fields a=1 and b=2 with "\n" give "\ta=1\n\tb=2".
        /// </summary>
        internal string DoToString(string lineSeparator)
        {
            string recordString = string.Empty;
            // A union record does not list its entries; its text is just the active entry's value.
            BasicUnionDefinition unionDefinition = _metadata as BasicUnionDefinition;

            if (unionDefinition != null)
            {
                // When serializing a union, only the active field's value is returned
                IStructureElement unionStructure = unionDefinition.ParentStructure;
                // A record over the union's parent structure is built at that structure's own
                // Offset so GetActiveField can read the value that selects the active entry.
                IDynamicRecord unionRecord = Create(unionStructure, _blob, unionStructure.Offset);
                UnionFieldEntry unionFieldEntry = unionDefinition.GetActiveField(unionRecord);
                // Returns the bare value text, with no tab or field name.
                return GetFieldValue(unionFieldEntry.Name).ToString();
            }

            INamedElement[] fields = _metadata.GetChildFields();

            // Last() throws InvalidOperationException when the metadata has no child fields.
            INamedElement lastField = fields.Last();

            for (int i = 0; i < fields.Length; ++i)
            {
                // Grab the current field
                INamedElement field = fields[i];

                object fieldValue = GetFieldValue(field.Name);

                // Check if the value is a byte[]
                byte[] src = fieldValue as byte[];
                // Check if the value is a IDynamicRecord
                DynamicRecord subRecord = fieldValue as DynamicRecord;
                // Byte arrays become Base64 and nested DynamicRecords are inlined on one line with
                // a space separator. Anything else goes through ToString, so arrays of sub-records
                // are not expanded, and a null value throws.
                string value = src != null ? Convert.ToBase64String(src) : (subRecord != null ? subRecord.DoToString(" ") : fieldValue.ToString());

                // Add the field name and the field's value to our return value
                recordString += String.Format(CultureInfo.CurrentCulture, "\t{0}={1}", field.Name, value);

                // If this is not the last child, add a line separator at the end
                if (!field.Equals(lastField)) { recordString += lineSeparator; }
            }

            // Return the data structure as a string
            return recordString;
        }

        /// <summary>
        /// Generates an XmlDocument object corresponding to the XML that the receiver would generate when serializing this record
        /// </summary>
        /// <returns>Returns an XmlDocument object corresponding to the XML that the receiver would generate when serializing this record</returns>
        public XmlDocument ToXml() { return ToXml(this); }

        /// <summary>
        /// Builds a document whose root element is the lowercased record name, with one child
        /// element per field name. Each child carries a "Type" attribute with the value's CLR type
        /// name, plus either text or nested elements for sub-records.
        /// </summary>
        internal static XmlDocument ToXml(IDynamicRecord instance)
        {
            XmlDocument retDoc = new XmlDocument();
            XmlDeclaration xmlDeclaration = retDoc.CreateXmlDeclaration(@"1.0", @"UTF-8", null);

            // A new document has no DocumentElement yet, so this is null and the declaration is
            // added as the first node.
            XmlElement root = retDoc.DocumentElement;
            retDoc.InsertBefore(xmlDeclaration, root);

            XmlElement thisElement = retDoc.CreateElement(string.Empty, instance.Name.ToLower(), string.Empty);
            retDoc.AppendChild(thisElement);

            // Field names come from GetFieldNames, so a record whose metadata has no sub-names
            // produces an empty root element.
            string[] fields = instance.GetFieldNames();
            for (int i = 0; i < fields.Length; ++i)
            {
                string fieldName = fields[i];
                object value = instance.GetFieldValue(fieldName);

                // Check if the value is a byte[]
                var src = value as byte[];
                // Check if the value is a IDynamicRecord
                var subRecord = value as IDynamicRecord;
                // Check if the value is an array of IDynamicRecord
                IDynamicRecord[] subRecords = value as IDynamicRecord[];

                // A null text marks values that are written as child elements instead of a text
                // node.
                string text = (subRecord != null || subRecords != null) ? null : (src != null ? Convert.ToBase64String(src) : value.ToString());

                var subElement = retDoc.CreateElement(string.Empty, fieldName, string.Empty);
                // A null field value throws here.
                Type valueType = value.GetType();
                // Type.ToString gives the full type name, for example "System.Int32". DoFromXml
                // requires this attribute to be present on leaf fields.
                subElement.SetAttribute("Type", valueType.ToString());
                thisElement.AppendChild(subElement);


                if(text != null)
                {
                    // Value type
                    XmlText cdataSection = retDoc.CreateTextNode(text);
                    // A text node, so XmlDocument escapes any markup characters in the value.
                    subElement.AppendChild(cdataSection);
                }
                else
                {
                    // Record type or array
                    if (subRecords != null)
                    {
                        // Sub-record array
                        for (int j = 0; j < subRecords.Length; ++j)
                        {
                            IDynamicRecord record = subRecords[j];
                            // Each array item is wrapped in an element that repeats the field
                            // name. An array field "items" with two records gives
                            // <items><items>…</items><items>…</items></items>, which matches the
                            // indexed XPath that AssignValuesFromXml builds.
                            var arrayElement = retDoc.CreateElement(string.Empty, fieldName, string.Empty);
                            // Only the children of the sub-record's root are copied, so the
                            // sub-record's own root element name does not appear.
                            foreach (XmlNode node in record.ToXml().DocumentElement)
                            {
                                // ImportNode is needed because these nodes belong to the
                                // sub-record's separate document.
                                arrayElement.AppendChild(retDoc.ImportNode(node, true));
                            }
                            subElement.AppendChild(retDoc.ImportNode(arrayElement, true));
                        }
                    }
                    else
                    {
                        // Sub-record
                        foreach (XmlNode node in subRecord.ToXml().DocumentElement)
                        {
                            // A nested record's fields become direct children of the field
                            // element.
                            subElement.AppendChild(retDoc.ImportNode(node, true));
                        }
                    }
                }
            }

            return retDoc;
        }

        /// <summary>
        /// Factory method that attempts to create an instance of DynamicRecord from an instance of XmlNode
        /// </summary>
        /// <param name="node">The XmlNode to parse</param>
        /// <param name="connection">The connection to use to parse the nodes</param>
        /// <returns>An instance of DynamicRecord representing the data in the XmlNode</returns>
        public static IDynamicRecord FromXml(XmlNode node, ISecureReceiverApi connection)
        {
            // Both arguments are required because the schema is obtained from the connection.
            if (node == null) { throw new ArgumentNullException("node", "Must pass XML data to parse"); }
            if (connection == null) { throw new ArgumentNullException("connection", "Must pass connection"); }
            // Parsing itself only needs the schema.
            return FromXml(node, connection.GetReceiverSchema());
        }

        public static IDynamicRecord FromXml(XmlNode node, IReceiverSchema schema)
        {
            if (node == null) { throw new ArgumentNullException("node", "Must pass XML data to parse"); }

            XmlDocument document = node as XmlDocument;
            // Accepts either a whole document or a single element; a document is reduced to its
            // root element.
            XmlNode element = document != null ? document.DocumentElement : node;

            return DoFromXml(element, schema);
        }

        /// <summary>
        /// Requires the node to carry a "Type" attribute and throws PridanorException without it.
        /// The attribute's text is not read; the conversion type is the runtime type of the value
        /// already in the record, so XML cannot change a field's type.
        /// </summary>
        private static Type GetFieldTypeFromXmlNode(XmlNode node, object fieldValue)
        {
            // XmlNode.Attributes is null for non-element nodes, which would throw here.
            XmlAttribute xmlAttribute = node.Attributes["Type"];
            if (xmlAttribute == null)
            {
                throw new PridanorException("The following node does not have an attribute \"Type\": " + node.Name);
            }

            return fieldValue.GetType();
        }

        /// <summary>
        /// Walks the record's fields recursively. xpath is an absolute path such as
        /// "/header/flags", evaluated against root's document. Sub-records extend the path, arrays
        /// use 1-based positions, and leaf values are parsed from the matching node's text and
        /// written into the record's bytes.
        /// </summary>
        private static void AssignValuesFromXml(IDynamicRecord record, XmlNode root, string xpath, XmlNode node)
        {
            string[] fields = record.GetFieldNames();
            for (int i = 0; i < fields.Length; ++i)
            {
                string fieldName = fields[i];
                object value = record.GetFieldValue(fieldName);

                var subRecord = value as IDynamicRecord;
                if (subRecord != null)
                {
                    string newXpath = xpath + "/" + fieldName;
                    // The same root and node are passed down; only the path grows.
                    AssignValuesFromXml(subRecord, root, newXpath, node);
                    continue;
                }
                IDynamicRecord[] subRecords = value as IDynamicRecord[];
                if (subRecords != null)
                {
                    string arrayXpath = xpath + "/" + fieldName;
                    // Entries are matched to child nodes by position. More XML children than array
                    // entries makes subRecords[j] throw IndexOutOfRangeException, and fewer leave
                    // the remaining entries unchanged.
                    XmlNodeList subNodes = root.SelectSingleNode(arrayXpath).ChildNodes;
                    for (int j = 0; j < subNodes.Count; ++j)
                    {
                        IDynamicRecord subRecord1 = subRecords[j];
                        var subNode = subNodes[j];
                        // XPath positions start at 1. Example: arrayXpath "/rec/items" with j = 0
                        // gives "/rec/items/items[1]".
                        var newXpath = string.Format("{0}/{1}[{2}]", arrayXpath, fieldName, 1 + j);
                        root.SelectSingleNode(newXpath);
                        // Lookups inside the recursion still go through root and the indexed path
                        // rather than subNode.
                        AssignValuesFromXml(subRecord1, root, newXpath, subNode);
                    }
                    continue;
                }

                // Leaf fields must exist in the XML; a missing node throws PridanorException
                // rather than leaving the field unchanged.
                XmlNode fieldNode = root.SelectSingleNode(xpath + "/" + fieldName);
                if (fieldNode == null)
                {
                    throw new PridanorException("Unable to find node for field: " + fieldName + "");
                }

                var xmlNode = fieldNode;
                Type type = GetFieldTypeFromXmlNode(xmlNode, value);
                // InnerText of the field element is the text written by ToXml.
                AssignFieldValueFromString(record, fieldName, type, xmlNode.InnerText);
            }
        }

        /// <summary>
        /// Parses text back into a value and writes it through SetFieldValue. Byte arrays are
        /// Base64, as in ToXml, and every other type uses its TypeDescriptor converter, for example
        /// typeof(int) and "42" giving 42. Conversion failures propagate out of the converter.
        /// </summary>
        private static void AssignFieldValueFromString(IDynamicRecord record, string fieldName, Type valueType, string stringValue)
        {
            object convertedValue;
            if (valueType == typeof(byte[]))
            {
                convertedValue = Convert.FromBase64String(stringValue);
            }
            else
            {
                convertedValue = TypeDescriptor.GetConverter(valueType).ConvertFromString(stringValue);
            }
            record.SetFieldValue(fieldName, convertedValue);
        }

        /// <summary>
        /// The element name must name a record in the schema. An empty record of that type is
        /// created and filled from the XML. Example: element "header" gives the root path
        /// "/header", and a field "id" is read from "/header/id".
        /// </summary>
        internal static IDynamicRecord DoFromXml(XmlNode node, IReceiverSchema schema)
        {
            if (node == null) { throw new ArgumentNullException("node", "Must pass XML data to parse"); }

            XmlNode element = node;
            if (!schema.ContainsRecordDefinition(element.Name))
            {
                throw new PridanorException("The requested element [" + element.Name + "] was not found in the receiver's schema");
            }

            // Lowercased to match the lowercased names that ToXml writes for records.
            string recordType = element.Name.ToLower();
            IDynamicRecord record = schema.CreateEmptyRecord(recordType);
            var xPath = "/" + recordType;
            AssignValuesFromXml(record, element, xPath, element);

            return record;
        }

        /// <summary>
        /// The current offset of this record from the offset of its parent
        /// </summary>
        public int Offset
        {
            // Set only by the constructor; see _offset.
            get { return _offset; }
            private set
            {
                _offset = value;
            }
        }
        /// <summary>
        /// This records name
        /// </summary>
        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }
        /// <summary>
        /// Retrieves and sets fields from this record
        /// </summary>
        /// <param name="field">The field on this record to retrieve</param>
        /// <returns>The value of the field</returns>
        public object this[string field]
        {
            get
            {
                try
                {
                    // The getter trims surrounding whitespace from the name, while the setter
                    // below passes the name as given.
                    return GetFieldValue(field.Trim());
                }
                catch
                {
                    throw;
                }
            }
            set
            {
                SetFieldValue(field, value);
            }
        }
        /// <summary>
        /// Each DynamicRecord maintains an enumeration of case-insensitive keys indexed to its children.  This method will retrieve this enumeration.
        /// </summary>
        /// <returns></returns>
        public string[] GetFieldNames()
        {
            // Returns the lowercased keys built in the constructor, or an empty array when the
            // metadata has no sub-names; ToXml and AssignValuesFromXml both iterate this list.
            return _metadata.HasSubNames
                ? _fieldNameMapping.Keys.ToArray()
                : Array.Empty<string>();
        }

        /// <summary>
        /// The record id of the underlying record definition, or -1 if this is not a top-level record
        /// </summary>
        public int RecordId
        {
            get
            {
                RecordDefinition recordDefinition = _metadata as RecordDefinition;
                // Only RecordDefinition metadata has an id; nested structures, bitfields and
                // unions report -1.
                return recordDefinition != null ? recordDefinition.RecordId : -1;
            }
        }

        /// <summary>
        /// Returns the whole shared array, not a copy and not only this record's slice, so changes
        /// to it show in every record over the same bytes.
        /// </summary>
        public byte[] GetData() { return _blob; }
        /// <summary>
        /// Copies ByteLength bytes from data[offset] into the blob at this record's Offset. Because
        /// data.Length must equal ByteLength and ByteLength must fit in data.Length - offset, only
        /// offset 0 passes. Example: ByteLength 8, an 8-byte array and offset 0 fill
        /// blob[Offset..Offset+7].
        /// </summary>
        public void SetData(byte[] data, int offset)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            if (_metadata.ByteLength != data.Length) { throw new ArgumentException(string.Format("Input data does not match the internal blob size necessary to store this record.  Expected {0} bytes while receiving {1} bytes.", Name, _metadata.ByteLength), "data"); }
            if (offset < 0) { throw new ArgumentException("Cannot be negative", "offset"); }
            if (_metadata.ByteLength > (data.Length - offset)) { throw new ArgumentException(string.Format("Cannot be larger than {0} while considering offset of {1}", offset, data.Length - offset, _metadata.ByteLength), "offset"); }

            Array.Copy(data, offset, _blob, Offset, _metadata.ByteLength);
        }
        /// <summary>
        /// Field lookup is case-insensitive. If no field matches but the name equals this record's
        /// own name, the record itself is returned; otherwise PridanorException is thrown.
        /// </summary>
        public object GetFieldValue(string fieldName)
        {
            if (String.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Must pass a fieldName", "fieldName");
            }

            INamedElement field = FindFieldMetadata(fieldName, out int offset);
            if (field != null)
            {
                return (DoGetFieldValue(field, offset));
            }

            if (ReceiverApiHelpers.EqualStringsIgnoreCase(Name, fieldName))
            {
                return this;
            }

            throw new PridanorException(_metadata.Name + " does not have a field named " + fieldName + ".");
        }

        public string Comment { get { return _comment; } }

        public string Describe(int indentationLevel = 0)
        {
            // The description comes from the metadata, not from the current byte values.
            return SecureReceiverApi.DoDescribeRecord(_metadata, indentationLevel);
        }

        /// <summary>
        /// Combines a hash of all blob bytes with the metadata's hash; unchecked lets the
        /// multiply-and-add wrap instead of throwing on overflow. Cost grows with the blob length.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17; // Start with a prime
                hash = 23 * hash + DataHash(_blob);
                hash = 23 * hash + _metadata.GetHashCode();
                return hash;
            }
        }
        public bool Equals(DynamicRecord other) { return EqualRecords(this, other); }
        public override bool Equals(object obj) { return Equals(obj as DynamicRecord); }
        public static bool operator ==(DynamicRecord record1, DynamicRecord record2)
        {
            // Both null gives true, one null gives false, and otherwise the comparison goes to
            // Equals.
            return ReferenceEquals(record1, null) ? ReferenceEquals(record1, record2) : ReferenceEquals(record2, null) ? false : record1.Equals(record2);
        }
        public static bool operator !=(DynamicRecord record1, DynamicRecord record2) { return ReferenceEquals(record1, null) ? !ReferenceEquals(record1, record2) : ReferenceEquals(record2, null) ? true : !record1.Equals(record2); }

        internal static bool EqualRecords(IDynamicRecord record1, IDynamicRecord record2)
        {
            // Records are equal when their runtime types match and their GetData arrays hold the
            // same bytes. Metadata and Offset are not compared, so two records at different
            // offsets over one array compare equal.
            return ReferenceEquals(record1, null) ? ReferenceEquals(record1, record2) : ReferenceEquals(record2, null) ? false : record1.GetType() == record2.GetType() && record1.GetData().SequenceEqual(record2.GetData());
        }

        /// <summary>
        /// A hash of the record bytes' contents, as EqualRecords compares them.
        /// </summary>
        internal static int DataHash(byte[] data)
        {
            unchecked
            {
                int hash = 17;
                foreach (byte value in data)
                {
                    // Example: data {1, 2} gives 17, then 23*17+1 = 392, then 23*392+2 = 9018.
                    hash = 23 * hash + value;
                }
                return hash;
            }
        }

        /// <summary>
        /// The entry point used for sub-records, bitfields and array items; it checks arguments
        /// before the constructor runs its range checks.
        /// </summary>
        internal static IDynamicRecord Create(IStructureElement metadata, byte[] blob, int offset)
        {
            if (metadata == null) { throw new ArgumentNullException("metadata"); }
            if (blob == null) { throw new ArgumentNullException("blob"); }
            // Zero passes this check; only negative offsets are rejected.
            if (offset < 0) { throw new ArgumentException("Must be positive", "offset"); }

            return new DynamicRecord(metadata, blob, offset);
        }

        /// <summary>
        /// Resolves a name to its metadata and an offset. A direct child that is a structure
        /// element reports its own Offset, a bitfield entry reports its parent bitfield's Offset,
        /// and anything else reports 0. Names not in the map are searched through the structure
        /// definition. Otherwise it returns null and -1.
        /// </summary>
        private INamedElement FindFieldMetadata(string fieldName, out int offset)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Must pass a fieldName", "fieldName");
            }

            // Lowercased to match the keys stored by the constructor.
            string key = fieldName.ToLower();

            if (_fieldNameMapping.ContainsKey(key))
            {
                INamedElement namedElement = _fieldNameMapping[key];

                var structureElement = namedElement as IStructureElement;
                if (structureElement != null)
                {
                    offset = structureElement.Offset;
                }
                else
                {
                    BitfieldEntryDefinition bitfieldEntryDefinition = namedElement as BitfieldEntryDefinition;
                    // An offset of 0 here makes the bitfield-entry branches in the callers fall
                    // back to this record's Offset.
                    offset = bitfieldEntryDefinition != null ? bitfieldEntryDefinition.ParentMetadata.Offset : 0;
                }

                return namedElement;
            }

            BasicStructureDefinition basicStructMetadata = _metadata as BasicStructureDefinition;
            if (basicStructMetadata != null)
            {
                // Reaches names that are not direct children, such as inactive union entries or
                // deeper fields, through the structure's own search.
                return basicStructMetadata.FindNamedElement(key, out offset, true);
            }

            // Not an error necessarily - the user-provided fieldName parameter may be the name of this record.  We'll 
            // return null, but won't actually set anything, assuming the caller or outter scope of this method handles
            //this condition and acts appropriately
            offset = -1;
            return null;
        }

        /// <summary>
        /// Unlike GetFieldValue, a name equal to the record's own name is not accepted and throws.
        /// </summary>
        public void SetFieldValue(string fieldName, object value)
        {
            if (String.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Must pass a fieldName", "fieldName");
            }

            INamedElement field = FindFieldMetadata(fieldName, out int offset);
            if (field == null)
            {
                throw new PridanorException(_metadata.Name + " does not have a field named " + fieldName + ".");
            }

            DoSetFieldValue(field, offset, value);
        }

        /// <summary>
        /// Writes a value according to the metadata kind. Plain fields and bitfield entries are
        /// encoded into the blob, and a union forwards to its active entry. Whole bitfields and
        /// whole structures are rejected, and so are union entries that are not active.
        /// </summary>
        public void DoSetFieldValue(INamedElement namedElement, int offset, object value)
        {
            FieldDefinition fieldDefinition = namedElement as FieldDefinition;
            if (fieldDefinition != null)
            {
                // Absolute position is this record's Offset plus the field offset. Example: a
                // record at 10 and a field at 4 write starting at byte 14.
                FieldDefinition.ConvertFieldToBytes(fieldDefinition, _blob, Offset + offset, value);
                return;
            }
            BitfieldDefinition bitfieldDefinition = namedElement as BitfieldDefinition;
            if (bitfieldDefinition != null)
            {
                throw new PridanorException("Unable to call SetFieldValue directly on a bitfield, try setting an individual bitfield entry instead.");
            }
            BitfieldEntryDefinition bitfieldEntryDefinition = namedElement as BitfieldEntryDefinition;
            if (bitfieldEntryDefinition != null)
            {
                // Fall back to this record's offset when no offset was calculated for the entry
                int entryOffset = offset != 0 ? offset : Offset;
                // Unlike plain fields, the entry offset is passed on without adding Offset.
                BitfieldEntryDefinition.ConverFieldToBytes(bitfieldEntryDefinition, _blob, entryOffset, value);
                return;
            }
            BasicUnionDefinition basicUnionDefinition = namedElement as BasicUnionDefinition;
            if (basicUnionDefinition != null)
            {
                // A union selected by another field needs a parent structure, because that field
                // lives in the parent.
                if (basicUnionDefinition.HasDependentField)
                {
                    if (basicUnionDefinition.ParentStructure == null)
                    {
                        throw new PridanorException("Unhandled FieldDefinition type in SetFieldValue");
                    }
                    if (!(basicUnionDefinition.ParentStructure is BasicStructureDefinition))
                    {
                        throw new PridanorException("This union is not part of a structure.");
                    }
                }

                // The active entry is chosen by reading this record's bytes.
                UnionFieldEntry unionField = basicUnionDefinition.GetActiveField(this);
                INamedElement fieldEntry = unionField.Field;
                // An active entry that is a structure can't take a single value; callers must set
                // its fields instead.
                if (fieldEntry is BasicStructureDefinition)
                {
                    throw new PridanorException("Unable to call SetFieldValue directly on a union, try calling SetFieldValue on the union field or the individual field.");
                }

                // Recurses with the same offset on the active entry's field, which ends in one of
                // the branches above.
                DoSetFieldValue(unionField.Field, offset, value);
                return;
            }
            UnionFieldEntry unionFieldEntry = namedElement as UnionFieldEntry;
            if (unionFieldEntry != null)
            {
                if (unionFieldEntry.Parent == null)
                {
                    throw new PridanorException("This union is not part of a structure.");
                }

                // Decides which error is reported when the entry is not active.
                bool dependentFieldValueIsTrue = unionFieldEntry.Parent.HasDependentField;
                UnionFieldEntry activeUnionFieldEntry = unionFieldEntry.Parent.GetActiveField(this);

                // Only the currently active entry may be written; changing which entry is active
                // means setting the selecting field first.
                if (unionFieldEntry.Equals(activeUnionFieldEntry))
                {
                    INamedElement activeField = unionFieldEntry.Field;
                    DoSetFieldValue(activeField, offset, value);
                    return;
                }

                if (!dependentFieldValueIsTrue) { throw new PridanorException("This is not the active field on union " + activeUnionFieldEntry.Name + "."); }

                string unionName = unionFieldEntry.Parent.ParentStructure.Name;
                string dependentFieldValue = unionFieldEntry.Parent.DependentField;
                // Names the parent structure, the selecting field and the value it would need for
                // this entry to become active.
                throw new PridanorException(string.Format("This union {0} does not have a field labeled {1} with value {2}.  Please set the appropriate field, such as an Enum, for this union prior to attempting to set this field", unionName, dependentFieldValue, unionFieldEntry.DependentValue));
            }
            if (namedElement is BasicStructureDefinition)
            {
                throw new PridanorException("Unable to call SetFieldValue directly on a structure, try calling SetFieldValue on the individual field.");
            }

            throw new PridanorException("Unknown type to handle setting the field value.");
        }

        /// <summary>
        /// Returns a copy of the raw bytes behind a field; like SetFieldValue, it does not accept
        /// the record's own name.
        /// </summary>
        public byte[] GetFieldData(string fieldName)
        {
            if (String.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Must pass a fieldName", "fieldName");
            }

            INamedElement field = FindFieldMetadata(fieldName, out int offset);
            if (field != null)
            {
                return (DoGetFieldData(field, offset));
            }

            throw new PridanorException(_metadata.Name + " does not have a field named " + fieldName + ".");
        }

        /// <summary>
        /// Copies ByteLength bytes starting at blob[offset]; offset is used as an absolute index
        /// and is not added to this record's Offset. The result is a new array, so changing it does
        /// not touch the blob.
        /// </summary>
        private byte[] DoGetStructElementBytes<T>(T structureElement, int offset)
            where T : IStructureElement
        {
            if (structureElement == null)
            {
                throw new ArgumentNullException("structureElement");
            }

            byte[] ret;
            while (true)
            {
                ret = new byte[structureElement.ByteLength];
                Array.Copy(_blob, offset, ret, 0, ret.Length);
                break;
            }

            return ret;
        }

        private byte[] DoGetFieldData(INamedElement namedElement, int offset)
        {
            if (namedElement == null)
            {
                throw new ArgumentNullException("namedElement");
            }

            // For a union, the bytes returned are those covered by the active entry's field.
            UnionDefinition unionDefinition = namedElement as UnionDefinition;
            if (unionDefinition != null)
            {
                UnionFieldEntry unionFieldEntry = unionDefinition.GetActiveField(this);
                IStructureElement field = unionFieldEntry.Field;
                return (DoGetStructElementBytes(field, offset));
            }

            UnionFieldEntry unionFieldEntry2 = namedElement as UnionFieldEntry;
            if (unionFieldEntry2 != null)
            {
                // A union entry also yields the active entry's bytes, whichever entry was asked
                // for.
                IStructureElement field2 = unionFieldEntry2.Parent.GetActiveField(this).Field;
                return (DoGetStructElementBytes(field2, offset));
            }

            IStructureElement structureElement = namedElement as IStructureElement;
            if (structureElement != null)
            {
                return DoGetStructElementBytes(structureElement, offset);
            }

            BitfieldEntryDefinition bitfieldEntryDefinition = namedElement as BitfieldEntryDefinition;
            if (bitfieldEntryDefinition == null)
            {
                throw new PridanorException("Unknown type to handle getting the field data.");
            }

            // Fall back to this record's offset when no offset was calculated for the entry
            int entryOffset = offset != 0 ? offset : Offset;
            // A bitfield entry returns the bytes of its whole parent bitfield, not just the
            // entry's bits.
            byte[] ret = new byte[bitfieldEntryDefinition.ParentMetadata.ByteLength];
            Array.Copy(_blob, entryOffset, ret, 0, ret.Length);
            return ret;
        }

        /// <summary>
        /// Builds one record per element of a one-dimensional array. Item i starts at
        /// metadata.Offset + i * ByteLength, and all items share this blob. Example: Offset 8,
        /// ByteLength 4 and Dimensions [3] give items at 8, 12 and 16.
        /// </summary>
        private IDynamicRecord[] CreateRecordArray(IStructureElement metadata)
        {
            int[] dims = metadata.Dimensions;
            // Multi-dimensional layouts are rejected rather than flattened.
            if (dims.Length != 1)
            {
                throw new PridanorException("Only one-dimensional arrays of subrecords are allowed");
            }

            List<IDynamicRecord> ret = new List<IDynamicRecord>();
            for (int offset = metadata.Offset, i = 0; i < dims[0]; ++i, offset += metadata.ByteLength)
            {
                IDynamicRecord record = Create(metadata, _blob, offset);
                ret.Add(record);
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Reads a value according to the metadata kind. Plain fields and bitfield entries are
        /// decoded from the blob. Bitfields, structures and structure-valued union entries come
        /// back as records, or arrays of records, over the same blob. Unions resolve to their
        /// active entry first.
        /// </summary>
        private object DoGetFieldValue(INamedElement namedElement, int offset)
        {
            if (namedElement == null)
            {
                throw new ArgumentNullException("namedElement");
            }

            FieldDefinition fieldDefinition = namedElement as FieldDefinition;
            if (fieldDefinition != null)
            {
                // Decoded at Offset plus the field offset, the same position DoSetFieldValue
                // writes to.
                return FieldDefinition.ConverFieldFromBytes(fieldDefinition, _blob, Offset + offset);
            }

            BitfieldDefinition bitfieldDefinition = namedElement as BitfieldDefinition;
            if (bitfieldDefinition != null)
            {
                // A bitfield becomes a record at this record's Offset whose fields are the
                // bitfield's entries.
                return Create(bitfieldDefinition, _blob, Offset);
            }

            BitfieldEntryDefinition bitfieldEntryDefinition = namedElement as BitfieldEntryDefinition;
            if (bitfieldEntryDefinition != null)
            {
                // Fall back to this record's offset when no offset was calculated for the entry
                int entryOffset = offset != 0 ? offset : Offset;
                return BitfieldEntryDefinition.ConverFieldFromBytes(bitfieldEntryDefinition, _blob, entryOffset);
            }

            BasicStructureDefinition basicStructureDefinition = namedElement as BasicStructureDefinition;
            if (basicStructureDefinition != null)
            {
                // Array structures return IDynamicRecord[], which ToXml and AssignValuesFromXml
                // handle separately from single sub-records.
                if (basicStructureDefinition.IsArray)
                {
                    return CreateRecordArray(basicStructureDefinition);
                }

                return Create(basicStructureDefinition, _blob, Offset + offset);
            }

            BasicUnionDefinition basicUnionDefinition = namedElement as BasicUnionDefinition;
            if (basicUnionDefinition != null)
            {
                // A union selected by another field must sit inside a structure, because that
                // field is read from the parent.
                if (basicUnionDefinition.HasDependentField)
                {
                    if (basicUnionDefinition.ParentStructure == null)
                    {
                        // This shouldn't happen, this field can't be alone
                        throw new PridanorException("Unhandled FieldDefinition type in GetFieldValue.");
                    }
                    if (!(basicUnionDefinition.ParentStructure is BasicStructureDefinition))
                    {
                        throw new PridanorException("This union is not part of a structure.");
                    }
                }

                // This is where we're dealing with actual unions now
                UnionFieldEntry activeUnionField = basicUnionDefinition.GetActiveField(this);
                // Structure-valued entries are placed at the union's Offset, so every entry
                // overlays the same bytes.
                if (activeUnionField.Field is BasicStructureDefinition)
                {
                    if (basicUnionDefinition.IsArray)
                    {
                        return CreateRecordArray(activeUnionField.Field);
                    }

                    return Create(activeUnionField.Field, GetData(), activeUnionField.Parent.Offset);
                }

                // Non-structure entries are decoded through the recursion using the caller's
                // offset.
                return DoGetFieldValue(activeUnionField.Field, offset);
            }

            UnionFieldEntry unionFieldEntry = namedElement as UnionFieldEntry;
            if (unionFieldEntry == null)
            {
                // This indicates a coding error, we need to handle all cases
                throw new PridanorException("Unknown type to handle getting the field value.");
            }
            if (unionFieldEntry.Parent == null)
            {
                throw new PridanorException("This union is not part of a structure.");
            }

            // Interpret what's in the union for the current value, starting at the top of the union
            BasicUnionDefinition parentUnion = unionFieldEntry.Parent;
            // The parent structure's record is built at that structure's Offset so the selecting
            // field is read from its real position.
            IDynamicRecord parentRecord = Create(parentUnion.ParentStructure, _blob, parentUnion.ParentStructure.Offset);
            UnionFieldEntry activeField = parentUnion.GetActiveField(parentRecord);

            // Only the active entry can be read; any other entry throws one of the errors below.
            if (unionFieldEntry.Equals(activeField))
            {
                IStructureElement field = unionFieldEntry.Field;
                BasicStructureDefinition fieldStructure = field as BasicStructureDefinition;
                if (fieldStructure == null)
                {
                    // The field's own Offset is used here, not the offset found by the lookup.
                    return DoGetFieldValue(field, field.Offset);
                }

                return Create(fieldStructure, _blob, fieldStructure.Offset);
            }

            // Without a selecting field there is no value to report, so only the active entry's
            // name is given.
            if (!parentUnion.HasDependentField)
            {
                throw new PridanorException("This union does not have a field labeled " + activeField.Name + ".");
            }

            string dependentFieldValue = unionFieldEntry.Parent.DependentField;
            // Reports the value the selecting field would need for this entry to be active.
            string formattedDependentValue = unionFieldEntry.GetFormattedDependentValue(parentRecord);
            throw new PridanorException("This union " + parentRecord.Name + " does not have a " + dependentFieldValue + " value of " + formattedDependentValue);
        }
    }
}
