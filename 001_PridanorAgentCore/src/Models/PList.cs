/*
 * Reads and writes an XML property list as a string-keyed dictionary bound to one file path. The
 * constructor loads an existing file; when asked, it first writes an empty plist there and loads
 * that, and otherwise it throws. Loading maps each value element to a CLR value recursively. Save
 * rebuilds a new document from the current entries and overwrites the file. Supported values are
 * string, int, decimal, bool, nested string/object dictionaries and lists of those scalars;
 * anything else throws InvalidPListValueTypeException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Pridanor.Agent.Core.Extensions;
using Util = Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Models
{
    /// <summary>
    /// Object-model representing an Apple PList
    /// </summary>
    public class PList : Dictionary<string, object>
    {
        /// <summary>
        /// Path to the xml file containing the plist-formatted data.
        /// </summary>
        public string File { get; private set; }

        /// <summary>
        /// Written as the version attribute of the plist root element.
        /// </summary>
        private const string PLIST_FORMAT_VERSION = "1.0";
        private const string XML_VERSION = "1.0";
        private const string XML_ENCODING = "UTF-8";
        
        /// <summary>
        /// Disabled constructor
        /// </summary>
        private PList()
        {
        }

        /// <summary>
        /// Alternate constructor. Throws if file not found 
        /// and createIfNotFound arg is not specified.
        /// </summary>
        /// <param name="filePath">Path to the XML file containing plist-formatted data.</param>
        /// <param name="createIfNotFound">If the file is not found, this flag specifies whether it
        /// shall be created.</param>
        public PList(string filePath, bool createIfNotFound = false)
        {
            // The path is validated before it is stored, so File always holds a path that passed
            // ThrowOnInvalidPath; Save later writes back to it.
            filePath.ThrowOnInvalidPath(() => filePath);
            File = filePath;

            // There are three outcomes: an existing file is parsed, a missing one is created only
            // when createIfNotFound is true, and otherwise ArgumentException is thrown.
            if (Util.FileHelper.FileExists(filePath))
            {
                Load(filePath);
            }
            else if (createIfNotFound)
            {
                // Create writes the empty document and loads it back, so the instance ends up
                // empty but backed by a real file.
                Create(filePath);
            }
            else
            {
                throw new ArgumentException("could not find file", nameof(filePath));
            }
        }

        /// <summary>
        /// Saves the PList as an XML-formatted file, to the file specified by the 
        /// File property.
        /// </summary>
        public void Save()
        {
            // Save starts from a new empty skeleton each time, so keys removed from the dictionary
            // also disappear from the file.
            var xDoc = InitXmlDoc(out var root);
            var dictionaryElement = root.FirstChild;

            foreach (var keyValuePair in this)
            {
                // Each entry becomes a key element followed by its value element, the alternating
                // order that ParseDictionary's pairwise reading expects.
                BuildKeyValueNodes(xDoc, keyValuePair, out var keyElement, out var valueElement);

                dictionaryElement.AppendChild(keyElement);

                if (valueElement != null)
                {
                    dictionaryElement.AppendChild(valueElement);
                }
            }

            xDoc.Save(File);
        }

        private void Load(string filePath)
        {
            // Clearing first means a reload replaces the entries rather than merging with them.
            Clear();

            var doc = XDocument.Load(filePath);
            // Expects a plist root with a dict child. If either is absent, Element returns null
            // and the chained call throws NullReferenceException.
            var dictElements = doc.Element("plist").Element("dict").Elements();

            ParseDictionary(this, dictElements);
        }

        private void Create(string filePath)
        {
            var xDoc = InitXmlDoc(out var root);
            xDoc.Save(filePath);
            Load(filePath);
        }

        #region Saving Helper Methods

        /// <summary>
        /// Builds a document holding only a plist element, version "1.0", that wraps an empty dict;
        /// Save and Create both use it.
        /// </summary>
        private static XmlDocument InitXmlDoc(out XmlElement root)
        {
            var xDoc = new XmlDocument();
            xDoc.CreateXmlDeclaration(XML_VERSION, XML_ENCODING, null);

            root = xDoc.CreateElement("plist");
            root.SetAttribute("version", PLIST_FORMAT_VERSION);

            var dictionaryElement = xDoc.CreateElement("dict");

            root.AppendChild(dictionaryElement);
            xDoc.AppendChild(root);
            return xDoc;
        }

        #endregion Saving Helper Methods

        #region Loading Helper Methods

        private void ParseDictionary(Dictionary<string, object> dict, IEnumerable<XElement> elements)
        {
            // Walks the siblings two at a time: the even index is the key element and the odd
            // index is its value. For example, key, string, key, integer yields two entries. Count
            // and ElementAt re-enumerate the sequence on each step.
            for (var i = 0; i < elements.Count(); i = i + 2)
            {
                var key = elements.ElementAt(i);
                var val = elements.ElementAt(i + 1);

                // Indexer assignment, so a repeated key keeps the last value instead of throwing.
                dict[key.Value] = ParseValue(val);
            }
        }

        private List<object> ParseArray(IEnumerable<XElement> elements)
        {
            var arr = new List<object>();

            foreach (var element in elements)
            {
                var val = ParseValue(element);
                arr.Add(val);
            }

            return arr;
        }

        private object ParseValue(XElement val)
        {
            // Converting the XName to a string drives the switch; a namespaced element's text
            // includes its namespace and falls through to default.
            switch (val.Name + "")
            {
                case "string":  return val.Value;
                // integer parses with the current culture into int, so values outside the Int32
                // range throw OverflowException. real parses with the invariant culture into
                // decimal, so "1.5" parses regardless of locale.
                case "integer": return int.Parse(val.Value);
                case "real":    return decimal.Parse(val.Value, CultureInfo.InvariantCulture);
                // Booleans are the empty elements true and false, so the value comes from the tag
                // name itself.
                case "true":    return true;
                case "false":   return false;
                case "dict":
                    { var dict = new Dictionary<string, object>();
                      ParseDictionary(dict, val.Elements());
                      return dict; }
                case "array":   return ParseArray(val.Elements());
                default:
                    throw new InvalidPListValueTypeException($"Unsupported XElement name: '{val.Name}'");
            }
        }

        #endregion Loading Helper Methods

        #region Key-Value Element-Building Helper Methods

        /// <summary>
        /// Maps one dictionary entry to a key element and a value element, chosen by the value's
        /// runtime type name.
        /// </summary>
        private void BuildKeyValueNodes(XmlDocument xDoc, KeyValuePair<string, object> keyValuePair, out XmlElement keyElement, out XmlElement valueElement)
        {
            keyElement = xDoc.CreateElement("key");
            keyElement.InnerText = keyValuePair.Key;

            var typeName = keyValuePair.Value.GetType().Name;
            // Generic type names carry an arity suffix, such as List`1 or Dictionary`2, so these
            // substring checks collapse them to the switch labels.
            if (typeName.Contains("List")) typeName = "List";
            if (typeName.Contains("Dictionary")) typeName = "Dictionary";

            switch (typeName)
            {
                case "String":
                    valueElement = xDoc.CreateElement("string");
                    valueElement.InnerText = keyValuePair.Value.ToString();
                    break;
                case "Int32":
                    valueElement = xDoc.CreateElement("integer");
                    valueElement.InnerText = keyValuePair.Value.ToString();
                    break;
                case "Decimal":
                    valueElement = xDoc.CreateElement("real");
                    valueElement.InnerText = ((decimal)keyValuePair.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case "Boolean":
                    // Boolean's ToString gives "True" or "False"; lowering it yields the empty
                    // true or false element that the loader reads back.
                    valueElement = xDoc.CreateElement(keyValuePair.Value.ToString().ToLower());
                    break;
                case "Dictionary":
                    valueElement = xDoc.CreateElement("dict");
                    // Nested entries go through BuildDictionaryElement, which calls back into this
                    // method for each child, so dictionaries can nest to any depth.
                    BuildDictionaryElement(xDoc, valueElement, keyValuePair.Value as Dictionary<string,object>);
                    break;
                case "List":
                    // The element type of an array comes from the list's generic argument, or from
                    // each item's runtime type when that argument is object.
                    var genType = keyValuePair.Value.GetType().GetGenericArguments().First();
                    valueElement = xDoc.CreateElement("array");
                    // Array items support only the four scalar types; a list or dictionary inside
                    // a list throws in BuildArrayElement.
                    foreach (var val in (IEnumerable)keyValuePair.Value)
                    {
                        BuildArrayElement(xDoc, valueElement, val, genType == typeof(object) ? val.GetType() : genType);
                    }
                    break;
                default:
                    throw new InvalidPListValueTypeException($"Unsupported element name: '{keyValuePair.Key}'");
            }
        }

        /// <summary>
        /// Writes each child pair into the given dict element in key-then-value order;
        /// BuildKeyValueNodes may recurse back here for nested dictionaries.
        /// </summary>
        private void BuildDictionaryElement(XmlDocument xDoc, XmlElement dictionaryElement, Dictionary<string,object> children)
        {
            foreach (var childKeyValuePair in children)
            {
                BuildKeyValueNodes(xDoc, childKeyValuePair, out var childKeyElement, out var childValueElement);
                dictionaryElement.AppendChild(childKeyElement);

                if (childValueElement != null)
                {
                    dictionaryElement.AppendChild(childValueElement);
                }
            }
        }

        /// <summary>
        /// Appends one scalar array item, choosing its tag by the supplied type rather than the
        /// value's own type. For example, element 5 of a List&lt;int&gt; becomes an integer element
        /// with text 5.
        /// </summary>
        private void BuildArrayElement(XmlDocument xDoc, XmlElement arrayElement, object value, Type type)
        {
            XmlElement element = null;

            switch (type.Name)
            {
                case "String":
                    element = xDoc.CreateElement("string");
                    element.InnerText = value.ToString();
                    break;
                case "Int32":
                    element = xDoc.CreateElement("integer");
                    element.InnerText = value.ToString();
                    break;
                case "Decimal":
                    element = xDoc.CreateElement("real");
                    // Invariant culture keeps "." as the decimal point, matching the invariant
                    // parse on load.
                    element.InnerText = ((decimal)value).ToString(CultureInfo.InvariantCulture);
                    break;
                case "Boolean":
                    element = xDoc.CreateElement(value.ToString().ToLower());
                    break;
                default:
                    throw new InvalidPListValueTypeException($"Unsupported element type: '{type}'");
            }

            if (element != null)
            {
                arrayElement.AppendChild(element);
            }
        }

        #endregion Key-Value Element-Building Helper Methods
    }

    /// <summary>
    /// Thrown, on both load and save, for element names or CLR types that the plist mapping does
    /// not handle.
    /// </summary>
    public class InvalidPListValueTypeException : Exception
    {
        public InvalidPListValueTypeException(string message) : base(message) {}
    }
}
