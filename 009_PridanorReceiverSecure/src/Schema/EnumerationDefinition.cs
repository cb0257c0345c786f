/*
 * Builds an enumeration type from an XML metadata node and answers lookups between its numeric
 * values and their names. Create reads the type's name and byte width from the node's attributes,
 * then turns each child element into one value: the element's name is the value name and its hex
 * text is the number. Each value is range-checked against the width before it goes into the shared
 * value-to-name dictionary. The CreateValue overloads, the Find and Verify methods and Describe
 * all work from that one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Pridanor.Receiver.Secure.Schema
{
    internal partial class EnumerationDefinition : IDescribable
    {
        private const string EnumSizeAttributeName = "Size";
        private const string EnumTypeNameAttributeName = "TypeName";
        private const string FieldTypeAttributeName = "Type";
        private const string EnumTypeAttributePrefix = "Enum:";
        internal const string CommonEnumsXpath = "common/CommonEnums";

        /// <summary>
        /// Keyed by numeric value, so two children with the same number make Dictionary.Add throw
        /// ArgumentException during Create, while two names may share nothing but their number.
        /// </summary>
        private readonly Dictionary<int, string> _mapping;
        private string _name;
        private int _byteLength;
        private readonly string _comment;

        public string Name
        {
            get { return _name; }
            protected set { _name = value; }
        }

        public int ByteLength
        {
            get { return _byteLength; }
            protected set { _byteLength = value; }
        }

        public Type UnderlyingType
        {
            // Widths of 1, 2, 4 and 8 map to byte, ushort, uint and ulong; any other width,
            // including 0, falls back to byte.
            get
            {
                switch (ByteLength)
                {
                    case 1:
                        return typeof(byte);
                    case 2:
                        return typeof(ushort);
                    case 4:
                        return typeof(uint);
                    case 8:
                        return typeof(ulong);
                    default:
                        return typeof(byte);
                }
            }
        }

        public static EnumerationDefinition Create(XmlNode definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(StringDecoder.Decode("", "", 2, 10));
            }
            EnumerationDefinition result = new EnumerationDefinition(ReceiverApiHelpers.GetXmlAttributeAsString(definition, StringDecoder.Decode("", "", 1, 8), true))
            {
                // ByteLength is set in the initializer, before the loop, because VerifyValue reads
                // it for every child.
                ByteLength = ReceiverApiHelpers.GetXmlAttributeAsInteger(definition, StringDecoder.Decode("", "", 1, 4), true, 0)
            };
            foreach (XmlNode child in definition.ChildNodes)
            {
                string valueName = child.Name;
                // Inner text is trimmed and lowercased before hex parsing, so surrounding
                // whitespace and letter case in the digits are accepted.
                string valueText = child.InnerText.Trim().ToLower(CultureInfo.CurrentCulture);
                int value;
                if (!ReceiverApiHelpers.ParseIntValueFromHexString(valueText, out value))
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, StringDecoder.Decode("", "", 4, 28) + valueText + StringDecoder.Decode("⍠텏竺쓇앰ꩻ쎶⼈", "", 1, 2));
                }
                try
                {
                    // With ByteLength 1, a child whose text parses to 300 fails here because 300
                    // exceeds 255, and the range message is rethrown as invalid metadata.
                    result.VerifyValue(value);
                }
                catch (PridanorException ex)
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, ex.Message);
                }
                result._mapping.Add(value, valueName);
            }
            return result;
        }

        public string[] GetNames()
        {
            return _mapping.Values.ToArray();
        }

        public int[] GetValues()
        {
            return _mapping.Keys.ToArray();
        }

        public int DefaultValue
        {
            // Returns the key of the first entry the dictionary enumerates; with no child values
            // First throws InvalidOperationException.
            get { return _mapping.First().Key; }
        }

        public DynamicEnumeration CreateValue(DynamicEnumeration value)
        {
            // Rebuilds the value against this definition from the other value's number cast to
            // int, so only the number carries over.
            return DynamicEnumeration.Create(this, (int)value.Value);
        }

        public DynamicEnumeration CreateValue(string valueName)
        {
            return DynamicEnumeration.Create(this, valueName);
        }

        public DynamicEnumeration CreateValue(int value)
        {
            return DynamicEnumeration.Create(this, value);
        }

        public DynamicEnumeration CreateValue()
        {
            return DynamicEnumeration.Create(this);
        }

        public static bool IsFieldNodeAnEnum(XmlNode node)
        {
            string fieldType = ReceiverApiHelpers.GetXmlAttributeAsString(node, StringDecoder.Decode("", "", 1, 4), true);
            // True only when the attribute exists and begins with the prefix, compared without
            // regard to case.
            return fieldType != null && ReceiverApiHelpers.StringStartsWithIgnoreCase(fieldType, StringDecoder.Decode("", "", 1, 5));
        }

        public static string GetEnumDefinitionName(XmlNode node)
        {
            string fieldType = ReceiverApiHelpers.GetXmlAttributeAsString(node, StringDecoder.Decode("", "", 1, 4), true);
            if (fieldType == null)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, StringDecoder.Decode("", "", 8, 62));
            }
            if (!ReceiverApiHelpers.StringStartsWithIgnoreCase(fieldType, StringDecoder.Decode("", "", 1, 5)))
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.InvalidMetadata, StringDecoder.Decode("", "", 6, 48));
            }
            // Strips the prefix by its length and returns the rest as the name of the referenced
            // definition.
            return fieldType.Substring(StringDecoder.Decode("", "", 1, 5).Length);
        }

        internal void VerifyValue(int value)
        {
            // Only widths 1 and 2 get an upper-bound check; for other widths, any int passes.
            if (ByteLength == 1)
            {
                if (value > byte.MaxValue)
                {
                    throw new PridanorException(string.Format(StringDecoder.Decode("", "", 8, 63), value, byte.MaxValue));
                }
            }
            else if (ByteLength == 2 && value > ushort.MaxValue)
            {
                throw new PridanorException(string.Format(StringDecoder.Decode("", "", 8, 59), value, ushort.MaxValue));
            }
        }

        internal void VerifyName(string valueName)
        {
            // Called for its side effect: FindValue throws PridanorException when the name is not
            // defined.
            FindValue(valueName);
        }

        internal string FindName(int value)
        {
            // Uses the dictionary indexer, so an undefined value throws KeyNotFoundException
            // rather than PridanorException.
            return _mapping[value];
        }

        internal int FindValue(string valueName)
        {
            try
            {
                string lowerCaseValue = valueName.ToLower(CultureInfo.CurrentCulture);
                // Both sides are lowercased with the current culture, so matching ignores case;
                // when no entry matches, First throws InvalidOperationException, which the catch
                // turns into PridanorException.
                return _mapping.First(pair => pair.Value.ToLower(CultureInfo.CurrentCulture) == lowerCaseValue).Key;
            }
            catch (InvalidOperationException)
            {
                throw new PridanorException(StringDecoder.Decode("", "", 4, 26) + valueName + StringDecoder.Decode("", "", 1, 1));
            }
        }

        public string Comment
        {
            get { return _comment; }
        }

        public string Describe(int indentationLevel = 0)
        {
            string header = StringDecoder.Decode("", "", 1, 2) + Environment.NewLine;
            header = header + StringDecoder.Decode("", "", 1, 6) + Name + Environment.NewLine;
            header = header + StringDecoder.Decode("", "", 1, 2) + Environment.NewLine;
            string body = string.Empty;
            foreach (KeyValuePair<int, string> pair in _mapping)
            {
                string separator;
                // The separator is empty for the first entry and set for every later one, because
                // body is still empty only while the first line is formatted.
                if (body.Length != 0)
                {
                    separator = StringDecoder.Decode("횔洸櫟쁘ེ驱殸⥬", "", 1, 1);
                }
                else
                {
                    separator = string.Empty;
                }
                body += string.Format(StringDecoder.Decode("", "", 2, 13), pair.Value, pair.Key, separator, Environment.NewLine);
            }
            string footer = Environment.NewLine + StringDecoder.Decode("", "", 1, 2) + Environment.NewLine;
            footer = footer + StringDecoder.Decode("", "", 1, 2) + Environment.NewLine;
            // Entry lines are indented one level inside the header and footer, then the whole
            // block is indented by the caller's level.
            body = ReceiverApiHelpers.IndentText(body, 1);
            return ReceiverApiHelpers.IndentText(header + body + footer, indentationLevel);
        }
    }
}
