/*
 * Wraps an XML element as one page of a query result. Count, NextStart and PreviousStart are
 * stored as attributes through the base GetAttribute and SetAttribute calls, and Records exposes
 * the child "Records" element. Serialization passes straight to the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
namespace Pridanor.Common.Data
{
	[Serializable]
	public class XQueryResult : XObject, ISerializable, IQueryResult
	{
		public const string Tag = "QueryResult";
		public const string RecordsTag = "Records";

		[XmlAttribute]
		public int Count
		{
			get
			{
				return GetAttribute<int>("Count");
			}
			set
			{
				SetAttribute("Count", value);
			}
		}

		[XmlAttribute]
		public int NextStart
		{
			get
			{
				return GetAttribute<int>("NextStart");
			}
			set
			{
				SetAttribute("NextStart", value);
			}
		}

		[XmlAttribute]
		public int PreviousStart
		{
			get
			{
				return GetAttribute<int>("PreviousStart");
			}
			set
			{
				SetAttribute("PreviousStart", value);
			}
		}

		public XObject Records
		{
			get
			{
				// Each get builds a new wrapper; when no "Records" child exists, the as-cast
				// yields null and that null is passed to XObject.
				return new XObject(base.Element.SelectSingleNode("Records") as XmlElement);
			}
		}

		/// <summary>
		/// Protected deserialization constructor, which hands all restoring to the base class.
		/// </summary>
		protected XQueryResult(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		[System.Security.SecurityCritical]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
