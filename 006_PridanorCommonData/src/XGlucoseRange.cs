/*
 * Wraps a "GlucoseRange" element and keeps the name, the two bound operators and the two bound
 * values as attributes, read and written through the XObject attribute helpers.
 */
using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// The XML form of a GlucoseRange: a "GlucoseRange" element. A missing value reads as NaN (no bound).
    /// </summary>
    public class XGlucoseRange : XObject
    {
        public const string Tag = "GlucoseRange";

        /// <summary>
        /// The parameterless form passes only the tag to the base; the other two attach to a given
        /// document or wrap an existing element.
        /// </summary>
        public XGlucoseRange() : base(Tag)
        {
        }

        public XGlucoseRange(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XGlucoseRange(XmlElement element) : base(element)
        {
        }

        public string Name
        {
            get { return GetAttribute<string>("Name"); }
            set { SetAttribute("Name", value); }
        }

        public MinRangeOperator MinOperator
        {
            get { return GetAttributeAsEnum<MinRangeOperator>("MinOperator"); }
            set { SetAttribute("MinOperator", value); }
        }

        public double MinValue
        {
            // Only the attribute's presence decides the NaN result: an absent MinValue gives NaN,
            // and a present one is read through GetAttribute<double>.
            get { return HasAttribute("MinValue") ? GetAttribute<double>("MinValue") : double.NaN; }
            set { SetAttribute("MinValue", value); }
        }

        public MaxRangeOperator MaxOperator
        {
            get { return GetAttributeAsEnum<MaxRangeOperator>("MaxOperator"); }
            set { SetAttribute("MaxOperator", value); }
        }

        public double MaxValue
        {
            // Same rule as MinValue: an absent MaxValue attribute reads as NaN.
            get { return HasAttribute("MaxValue") ? GetAttribute<double>("MaxValue") : double.NaN; }
            set { SetAttribute("MaxValue", value); }
        }
    }
}
