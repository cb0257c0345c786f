using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Represents a dynamic record with a fixed length payload.  Cannot be instantiated.  The inner payload type
    /// can vary.  By using 'data' record types, which can potentially change from one dynamic database to another,
    /// this class provides the way to retrieve the types, such as demographics, differently than the static built-in
    /// record types.
    /// </summary>
    public class ReadOnlyDynamicRecord : IDynamicRecord, IDescribable, IEquatable<ReadOnlyDynamicRecord>
    {
        #region IDynamicRecord members

        /// <summary>
        /// Gets or sets the name of the record as per the specification of that type of dynamic record
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Retrieves a dynamic record from a Xml Node, including its child nodes/attributes/etc.
        /// </summary>
        /// <param name="nodeName">The name of the node, so the reflection sort of found the right type</param>
        /// <param name="payload">The payload, which is the xml of the node, including its children</param>
        /// <returns>Given the node name and the payload, this method returns the corresponding dynamic record</returns>
        public static IDynamicRecord CreateFromXmlNodeAttributes(string nodeName, byte[] payload)
        {
            return DoCreateFromXmlNodeAttributes(nodeName, payload);
        }

        /// <summary>
        /// Retrieves a dynamic record from a Xml Node, including its child nodes/attributes/etc.
        /// </summary>
        /// <param name="nodeName">The name of the node, so the reflection sort of found the right type</param>
        /// <param name="node">The node, which has all of its attributes and children node, etc.</param>
        /// <returns>Given the node name and the payload, this method returns the corresponding dynamic record</returns>
        public static IDynamicRecord CreateFromXmlNodeAttributes(string nodeName, XmlNode node)
        {
            var payload = ReceiverApiHelpers.AsciiStringToBytes(node.OuterXml);

            return DoCreateFromXmlNodeAttributes(nodeName, payload);
        }

        private static IDynamicRecord DoCreateFromXmlNodeAttributes(string nodeName, byte[] payload)
        {
            var record = new ReadOnlyDynamicRecord
            {
                _data = payload,
                Name  = nodeName
            };

            var xml = ReceiverApiHelpers.BytesToAsciiString(record._data);
            record._xml = ReceiverApiHelpers.LoadXmlFromStringNoDtdProcessing(xml);

            record.DoParseXmlAttributeFields(record._xml.FirstChild);

            return record;
        }

        private ReadOnlyDynamicRecord()
        {
            _keyMapping = new Dictionary<string, string>();
            _fields     = new Dictionary<string, object>();
            Comment     = string.Empty;
        }

        private void DoParseXmlAttributeFields(XmlNode root)
        {
            var attributeNames = root.Attributes;

            foreach (XmlAttribute name in attributeNames)
            {
                var key = name.Name.ToLower();

                _keyMapping.Add(key, name.Name);

                var value = name.InnerText;  // This gets value
                _fields.Add(key, value);
            }
        }

        /// <summary>
        /// A string version of the contents/fields of the record.
        /// </summary>
        /// <returns>A string representation of the contents of the record.</returns>
        public override string ToString()
        {
            return DoToString(Environment.NewLine);
        }

        /// <summary>
        /// A string version of the contents/fields of the record.
        /// </summary>
        /// <param name="separator">The string to be used as a separator between the fields.  Useful with Xml nodes.</param>
        /// <returns>A string representation of the contents of the record.</returns>
        public string ToString(string separator)
        {
            return DoToString(separator);
        }

        internal string DoToString(string lineSeparator)
        {
            var all = string.Empty;

            var names = GetFieldNames();

            var lastName = names.LastOrDefault();

            foreach (var nm in names)
            {
                var item = GetFieldValue(nm);

                var payload = item as byte[];

                var value = payload != null
                                ? Convert.ToBase64String(payload)
                                : item.ToString();

                var fieldInfo = item as DynamicRecord;

                if (fieldInfo != null)
                {
                    value = fieldInfo.DoToString("\n");
                }

                all = all + nm + ": " + value;

                if (!nm.Equals(lastName))
                {
                    all += lineSeparator;
                }
            }

            return all;
        } // ToString(lineSeparator)

        /// <summary>
        /// Should not be used.  For internal use only.
        /// </summary>
        /// <param name="fieldName">The name of the field.</param>
        /// <returns>The value of a field, who's name is given.</returns>
        public object this[string fieldName]
        {
            get { return GetFieldValue(fieldName); }
            set { SetFieldValue(fieldName, value); }
        }

        /// <summary>
        /// Gets the record's id (which is the overall index withiin the dynamic database/file)
        /// </summary>
        public int RecordId
        {
            get { return -1; }
        }

        /// <summary>
        /// Lets the user know whether the item itself is a member of a union; in which case it's index would have been
        /// -1; so, without this, you never really know for sure if is a union or by its definition it has an index
        /// of -1 and there's only one record of that type in the dynamic record section.  While some record types are
        /// only one instance; there can be none or many instances.
        /// </summary>
        public bool IsUnion
        {
            get { return _isUnion; }
        }

        /// <summary>
        /// Offset as per the specification
        /// </summary>
        public int Offset
        {
            get { return _offset; }
        }

        /// <summary>
        /// This def shouldn't be used by external callers, but accessor functions.
        /// </summary>
        /// <returns>
        /// the internal member data containing the byte array version of the payload (after the header, and the header's tag, length, record index, and the reserved/spare byte).
        /// </returns>
        public byte[] GetData()
        {
            return _data;
        }

        /// <summary>
        /// If you know the fieldName you want the value of, after appropriate casting, this will return the fieldvalue as a byte array.
        /// </summary>
        /// <param name="fieldName">The name of the field to retrieve; it will be converted to a byte array, meaning that if it is not
        /// a value of byte[], it will be converted to a string, and then to a byte array.</param>
        /// <returns>The field cast as a byte array.</returns>
        public byte[] GetFieldData(string fieldName)
        {
            var value = (string)GetFieldValue(fieldName);

            return System.Text.Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// When an instance of a record is retrieved, accessor functions are called so client code can retrieve fields by name.
        /// To do that, the client needs to know the names.  This retrieves the names based on the hard coded field
        /// definitions of what goes into each type of record; so, you don't have to retrieve field names from the static array.
        /// </summary>
        /// <returns>An array of the names of each field as definedd in the specification for that type of dynamic record</returns>
        public string[] GetFieldNames()
        {
            var names = _keyMapping.Values.ToArray();

            return names;
        }

        /// <summary>
        /// See above; given the name, this retrieves the value and casts it to the type defined as a return value.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <returns>Returns the value of the object you assigned after casting it to the correct type</returns>
        public object GetFieldValue(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentException("Null or empty is not a valid field name.", nameof(fieldName));
            }

            var key = fieldName.ToLower();

            while (_fields.ContainsKey(key))
            {
                return _fields[key];
            }

            throw new PridanorException("The field, '" + fieldName + "', was not found during retrieval by name.");
        }

        /// <summary>
        /// Mainly used by custom code to retrieve custom fields; or by lame ass older stuff that never made it into a custom record.  Internal use only.
        /// </summary>
        /// <param name="fieldName">The name of the custom field</param>
        /// <param name="value">The object to set the value to"/></param>
        public void SetFieldValue(string fieldName, object value)
        {
            throw new PridanorException("Setting not allowed, read only instance.");
        }

        /// <summary>
        /// For the record, so you can later save it - gives you a representation of it in xml
        /// </summary>
        /// <returns>The record in xml format/layout</returns>
        public XmlDocument ToXml()
        {
            var xml = _xml;

            return xml ?? DynamicRecord.ToXml(this);
        }

        /// <summary>
        /// Derived from Object, so overridden here.
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True when equal to
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as ReadOnlyDynamicRecord);
        }

        /// <summary>
        /// Computed on the data's contents, which the XML is parsed from, as Equals compares them.
        /// </summary>
        /// <returns>The hashcode</returns>
        public override int GetHashCode()
        {
            var num = 17;
            num = 23 * num + DynamicRecord.DataHash(_data);

            return num;
        }

        /// <summary>
        /// We're comparing, specifically, item-per-item in the record.
        /// </summary>
        /// <param name="other">The record to compare to</param>
        /// <returns>True when this equals the other</returns>
        public bool Equals(ReadOnlyDynamicRecord other)
        {
            return DynamicRecord.EqualRecords(this, other);
        }

        /// <summary>
        /// For convenience, in code, if different types of records need to be compared.
        /// </summary>
        /// <param name="record1">One of the types</param>
        /// <param name="record2">The type to compare to</param>
        /// <returns>True when one equlas the other</returns>
        public static bool operator ==(ReadOnlyDynamicRecord record1, ReadOnlyDynamicRecord record2)
        {
            return ReferenceEquals(record1, null) || ReferenceEquals(record2, null)
                       ? Equals(record1, record2)
                       : DynamicRecord.EqualRecords(record1, record2);
        }

        /// <summary>
        /// For convenience, in code, if different types of records need to be checked for equality.
        /// </summary>
        /// <param name="record1">One of the types of records</param>
        /// <param name="record2">It's counter part to be checked against</param>
        /// <returns>True when one does not equal the other</returns>
        public static bool operator !=(ReadOnlyDynamicRecord record1, ReadOnlyDynamicRecord record2)
        {
            return ReferenceEquals(record1, null) || ReferenceEquals(record2, null) ? ! Equals(record1, record2) : ! DynamicRecord.EqualRecords(record1, record2);
        }

        /// <summary>
        /// As per the others, used for debugging\test and in some cases, getting stuff out of a union record.
        /// </summary>
        public string Comment { get; }

        /// <summary>
        /// Gets the describe string using indent tabs followed tby the record name.  Generate a descriptive
        /// string that shows the fields of the record with basic formatting.
        /// </summary>
        /// <returns>Describes the record including each field name</returns>
        public string Describe(int indentationLevel = 0)
        {
            var indent = new string('\t', indentationLevel);

            var all = indent + Environment.NewLine + Name + ": ";

            var names = GetFieldNames();

            var s = string.Empty;
            foreach (var nm in names)
            {
                var str = indent + nm + Environment.NewLine;

                s += str;
            }

            var s2 = Environment.NewLine + ReceiverApiHelpers.IndentText(s, indentationLevel + 1);

            var s1 = Environment.NewLine + indent;

            var value1 = all + s2 + s1;

            return value1;
        }

        /// <summary>
        /// Parses the data passed in, starting at index 'offset'
        /// </summary>
        /// <param name="data">The entire rest of the record</param>
        /// <param name="offset">What the specification calls the offset, so the start index in data to pull from</param>
        public void SetData(byte[] data, int offset)
        {
            throw new NotSupportedException("DynamicRecords are not allowed to alter device data.");
        }

        #endregion // IDynamicRecord members

        #region Privates

        private readonly Dictionary<string, string> _keyMapping;
        private readonly Dictionary<string, object> _fields;
        private byte[]  _data;
        private XmlDocument _xml;

        // For internal use exclusively.
        private readonly bool _isUnion;
        // For internal use exclusively.
        private readonly int _offset;

        #endregion // Privates
    }
}
