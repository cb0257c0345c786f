using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Pridanor.Common
{
    public static partial class CommonTools
    {
        /// <summary>
        /// The value of the named public property (or, failing that, field) of an object.
        /// </summary>
        public static T GetProperty<T>(string propertyName, object source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Type type = source.GetType();
            PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
            {
                return (T)property.GetValue(source, null);
            }
            FieldInfo field = type.GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                return (T)field.GetValue(source);
            }
            throw new PridaNorException(string.Format("{0} has no property named {1}.", type.Name, propertyName));
        }

        /// <summary>
        /// All attributes of an element and of the elements below it, as name/value pairs. The name of
        /// an attribute below the element is prefixed by the names of the elements on the way, joined by dots.
        /// </summary>
        public static List<KeyValuePair<string, string>> CreateFlattenedXmlAttributesList(XmlElement element)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            if (element != null)
            {
                AddFlattenedXmlAttributes(element, string.Empty, list);
            }
            return list;
        }

        private static void AddFlattenedXmlAttributes(XmlElement element, string prefix, List<KeyValuePair<string, string>> list)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                list.Add(new KeyValuePair<string, string>(prefix + attribute.Name, attribute.Value));
            }
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                if (childElement != null)
                {
                    AddFlattenedXmlAttributes(childElement, prefix + childElement.Name + ".", list);
                }
            }
        }
    }
}
