using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A time of the day, the number of readings in it and their stats per glucose range.
    /// </summary>
    public class TimesOfTheDayWithGlucoseRangeStats
    {
        public TimeOfDayRange Range { get; set; }

        public List<GlucoseRangeStatsPair> GlucoseRangeStats { get; set; }

        /// <summary>
        /// Readings added, whatever their range: each range's share is taken of it.
        /// </summary>
        public int Count { get; private set; }

        /// <param name="range">The time of the day; null for the whole day.</param>
        public TimesOfTheDayWithGlucoseRangeStats(TimeOfDayRange range)
        {
            Range = range;
            GlucoseRangeStats = new List<GlucoseRangeStatsPair>();
        }

        public void Add(DateTime time, double value)
        {
            Count++;
            foreach (GlucoseRangeStatsPair pair in GlucoseRangeStats)
            {
                if (pair.Range.IsValueInRange(value))
                {
                    pair.Stats.Add(time, value, null);
                }
            }
        }

        public void Calculate()
        {
            foreach (GlucoseRangeStatsPair pair in GlucoseRangeStats)
            {
                pair.Stats.TotalCount = Count;
                pair.Stats.Calculate();
            }
        }

        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("TimesOfTheDayWithGlucoseRangeStats", ownerDocument);
            root.SetAttribute("Count", Count);
            if (Range != null)
            {
                root.Element.AppendChild(Range.ToXml(ownerDocument));
            }
            foreach (GlucoseRangeStatsPair pair in GlucoseRangeStats)
            {
                root.Element.AppendChild(pair.ToXml(ownerDocument));
            }
            return root.Element;
        }
    }
}
