using System;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A glucose range and the statistics of the readings that fell in it.
    /// </summary>
    public class GlucoseRangeStatsPair
    {
        public GlucoseRange Range { get; set; }
        public SensorStats Stats { get; set; }

        public GlucoseRangeStatsPair(GlucoseRange range)
        {
            Range = range;
            Stats = new SensorStats();
        }

        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("GlucoseRangeStatsPair", ownerDocument);
            root.Element.AppendChild(Range.ToXml(ownerDocument));
            root.Element.AppendChild(Stats.ToXml(ownerDocument));
            return root.Element;
        }
    }
}
