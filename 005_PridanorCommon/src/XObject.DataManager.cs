using System;
using System.Xml;

namespace Pridanor.Common
{
    public partial class XObject
    {
        /// <summary>
        /// True when the object stands on no element (e.g. a child element that was looked up and not found).
        /// </summary>
        public bool IsNull()
        {
            return this.Element == null;
        }

        public bool IsNotNull()
        {
            return this.Element != null;
        }

        /// <summary>
        /// Sets the value from the attribute when the element has it; otherwise leaves it unchanged.
        /// </summary>
        public void GetAttribute<T>(string name, ref T value)
        {
            if (HasAttribute(name))
            {
                value = GetAttribute<T>(name);
            }
        }

        /// <summary>
        /// The attribute as a value of the enum type (its default value when missing).
        /// </summary>
        public object GetAttributeAsEnum(string name, Type enumType)
        {
            return HasAttribute(name) ? Enum.Parse(enumType, GetAttribute(name), true) : Enum.ToObject(enumType, 0);
        }

        /// <summary>
        /// The first child element with the tag; with create, a missing one is appended first.
        /// </summary>
        protected XmlElement GetChildElement(string tag, bool create)
        {
            XmlElement child = this.Element.SelectSingleNode(tag) as XmlElement;
            if ((child == null) && create)
            {
                child = this.Element.OwnerDocument.CreateElement(tag);
                this.Element.AppendChild(child);
            }
            return child;
        }

        /// <summary>
        /// The child element with the tag as a T (created when missing).
        /// </summary>
        protected T GetChild<T>(string tag) where T : XObject
        {
            return DoCreate<T>(GetChildElement(tag, true));
        }

        /// <summary>
        /// Replaces the child elements named as the value's element by the value (imported when it belongs
        /// to another document).
        /// </summary>
        protected void SetChild(XObject value)
        {
            XmlElement element = value.Element;
            foreach (XmlNode old in this.Element.SelectNodes(element.Name))
            {
                if (old != element)
                {
                    this.Element.RemoveChild(old);
                }
            }
            if (element.OwnerDocument != this.Element.OwnerDocument)
            {
                element = (XmlElement)this.Element.OwnerDocument.ImportNode(element, true);
            }
            if (element.ParentNode != this.Element)
            {
                this.Element.AppendChild(element);
            }
        }

        /// <summary>
        /// The element found at the path, as a T on that element (or on none: IsNull).
        /// </summary>
        protected T GetXPathChild<T>(string xpath) where T : XObject
        {
            return DoCreate<T>(this.Element.SelectSingleNode(xpath) as XmlElement);
        }

        private static T DoCreate<T>(XmlElement element) where T : XObject
        {
            return (T)typeof(T).GetConstructor(new Type[] { typeof(XmlElement) }).Invoke(new object[] { element });
        }

        /// <summary>
        /// Makes the value the only child of the (created when missing) container element.
        /// </summary>
        protected void SetContainedChild(string containerTag, XObject value)
        {
            XmlElement container = GetChildElement(containerTag, true);
            container.RemoveAll();
            container.AppendChild(container.OwnerDocument == value.Element.OwnerDocument ? value.Element : container.OwnerDocument.ImportNode(value.Element, true));
        }
    }
}
