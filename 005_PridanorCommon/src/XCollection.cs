using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Pridanor.Common
{
    /// <summary>
    /// An XObject whose child elements are items of type T, each built on its element.
    /// </summary>
    public partial class XCollection<T> : XObject, IEnumerable<T> where T : XObject
    {
        public XCollection(string tag, XmlDocument ownerDocument) : base(tag, ownerDocument)
        {
        }

        public XCollection(XmlElement element) : base(element)
        {
        }

        public int Count
        {
            get { return Element.ChildNodes.OfType<XmlElement>().Count(); }
        }

        public void Add(T item)
        {
            AppendChild(item);
        }

        /// <summary>
        /// Removes the first item matching the predicate; true when one was removed.
        /// </summary>
        public bool RemoveFirstIf(Func<T, bool> predicate)
        {
            T item = this.FirstOrDefault(predicate);
            if (item == null)
                return false;

            Element.RemoveChild(item.Element);
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Element.ChildNodes.OfType<XmlElement>().Select(e => (T)Activator.CreateInstance(typeof(T), e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
