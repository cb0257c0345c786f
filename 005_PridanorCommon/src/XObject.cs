/*
 * Keeps an object's whole state in one XmlElement and reads and writes typed values as its
 * attributes. Every typed set goes through ConvertToString and every typed get through
 * ConvertFromString, so the two must stay matched: a value written as one type reads back when
 * asked for as the same type. Binary serialization stores only the element's outer XML and
 * rebuilds it as the root of a fresh document, so a deserialized object has no tie to any earlier
 * document or parent.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security;
using System.Xml;

namespace Pridanor.Common
{
    /// <summary>
    /// Base of the XML-backed data objects: the object's state is the attributes and child elements
    /// of one XmlElement. Typed values are kept in their XML (XmlConvert) form, invariant culture.
    /// </summary>
    [Serializable]
    public partial class XObject : ISerializable
    {
        private const string SerializedXmlName = "Xml";

        /// <summary>
        /// The one element this object reads and writes; all members except IsNull and IsNotNull
        /// dereference it.
        /// </summary>
        private XmlElement m_element;

        public XObject() : this("XObject")
        {
        }

        /// <summary>
        /// Each such object gets a separate new document, and its element has no parent until it is
        /// appended somewhere.
        /// </summary>
        public XObject(string tag) : this(tag, new XmlDocument())
        {
        }

        public XObject(string tag, XmlDocument ownerDocument)
        {
            m_element = ownerDocument.CreateElement(tag);
        }

        /// <summary>
        /// No check is made: a null element gives an object whose IsNull is true.
        /// </summary>
        public XObject(XmlElement element)
        {
            m_element = element;
        }

        protected XObject(SerializationInfo info, StreamingContext context)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(info.GetString(SerializedXmlName));
            // The deserialized element is its document's root, unlike one made by the tag
            // constructors.
            m_element = doc.DocumentElement;
        }

        [SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the element's XML is stored; a derived class that overrides this must call it
            // to keep that data.
            info.AddValue(SerializedXmlName, FullOuterXml());
        }

        public XmlElement Element
        {
            get { return m_element; }
        }

        public Guid Id
        {
            // A missing or empty Id attribute gives default(Guid).
            get { return GetAttribute<Guid>("Id"); }
            set { SetAttribute("Id", value); }
        }

        public string Description
        {
            get { return GetAttribute<string>("Description"); }
            set { SetAttribute("Description", value); }
        }

        /// <summary>
        /// The element's own XML.
        /// </summary>
        public string Xml
        {
            get { return m_element.OuterXml; }
        }

        public string FullOuterXml()
        {
            // Same text as Xml: only this element and its descendants, not the whole owner
            // document.
            return m_element.OuterXml;
        }

        public XObject AppendChild(XObject child)
        {
            // The child's element must belong to the same document, or XmlNode.AppendChild throws
            // ArgumentException; an element already under another parent is moved.
            m_element.AppendChild(child.Element);
            return child;
        }

        public bool HasAttribute(string name)
        {
            return m_element.HasAttribute(name);
        }

        public bool HasXPathAttribute(string xpath)
        {
            // True when the path matches any node, attribute or element, relative to this element.
            return m_element.SelectSingleNode(xpath) != null;
        }

        public string GetAttribute(string name)
        {
            // A missing attribute gives an empty string, not null.
            return m_element.GetAttribute(name);
        }

        /// <summary>
        /// A missing attribute gives default(T).
        /// </summary>
        public T GetAttribute<T>(string name)
        {
            // An empty attribute also gives default(T) for non-string types; e.g. Count="" read as
            // int gives 0, but read as string gives the empty text.
            return m_element.HasAttribute(name) ? ConvertFromString<T>(m_element.GetAttribute(name)) : default(T);
        }

        public object GetAttribute(string name, Type type)
        {
            return m_element.HasAttribute(name) ? ConvertFromString(m_element.GetAttribute(name), type) : null;
        }

        public T GetXPathAttribute<T>(string xpath)
        {
            XmlNode node = m_element.SelectSingleNode(xpath);
            // Uses the node's Value, so the path should select an attribute or text node; an
            // element's Value is null, which fails for non-string T.
            return node == null ? default(T) : ConvertFromString<T>(node.Value);
        }

        public T GetAttributeAsEnum<T>(string name) where T : struct
        {
            // Parsing ignores case; a name not in T throws ArgumentException, and an empty
            // attribute throws too, unlike GetAttribute<T>.
            return m_element.HasAttribute(name) ? (T)Enum.Parse(typeof(T), m_element.GetAttribute(name), true) : default(T);
        }

        public void SetAttribute(string name, object value)
        {
            // Null is written as an empty attribute, which reads back as default(T) for non-string
            // types.
            m_element.SetAttribute(name, ConvertToString(value));
        }

        /// <summary>
        /// Sets a value of the given type; the type decides its XML form.
        /// </summary>
        public void SetAttribute(string name, object value, Type type)
        {
            // Converts with invariant culture first, so e.g. the value 1 with type bool is stored
            // as "true"; a Nullable type uses its underlying type.
            SetAttribute(name, value == null ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture));
        }

        private static string ConvertToString(object value)
        {
            if (value == null) return string.Empty;
            if (value is string) return (string)value;
            if (value is bool) return XmlConvert.ToString((bool)value);
            // RoundtripKind keeps the DateTime kind, so a UTC value reads back as UTC.
            if (value is DateTime) return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is DateTimeOffset) return XmlConvert.ToString((DateTimeOffset)value);
            if (value is TimeSpan) return XmlConvert.ToString((TimeSpan)value);
            // Braced uppercase, the same form CommonTools.ConvertToString gives.
            if (value is Guid) return ((Guid)value).ToString("B").ToUpperInvariant();
            IFormattable formattable = value as IFormattable;
            // Numbers use invariant culture, e.g. 1.5 is stored as "1.5" under any current
            // culture; enums are excluded so they store their member name, and other types use
            // ToString.
            return formattable != null && !(value is Enum) ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static T ConvertFromString<T>(string text)
        {
            object value = ConvertFromString(text, typeof(T));
            return value == null ? default(T) : (T)value;
        }

        private static object ConvertFromString(string text, Type type)
        {
            // Nullable targets convert as their underlying type; a null result then becomes null
            // through default(T).
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Strings return the text unchanged, even when empty, before the empty check below.
            if (type == typeof(string)) return text;
            // Empty text for any other type gives null, which callers turn into default(T) or
            // null.
            if (text.Length == 0) return null;
            // Lowercased so "True" also parses; XmlConvert.ToBoolean accepts only true, false, 1
            // and 0.
            if (type == typeof(bool)) return XmlConvert.ToBoolean(text.ToLowerInvariant());
            if (type == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(DateTimeOffset)) return XmlConvert.ToDateTimeOffset(text);
            if (type == typeof(TimeSpan)) return XmlConvert.ToTimeSpan(text);
            // new Guid parses both braced and plain forms, including what ConvertToString writes.
            if (type == typeof(Guid)) return new Guid(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            // Remaining types go through IConvertible with invariant culture; a type without it
            // throws InvalidCastException.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
