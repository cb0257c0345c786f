/*
 * Wraps a "TimeOfDayRange" element holding a name plus a lower and an upper bound, all read and
 * written as attributes through the XObject base. Each bound pairs an operator enum with a time of
 * day. The separate MinRangeOperator and MaxRangeOperator types keep the two bounds' operators
 * from being swapped.
 */
using System;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// The XML form of a TimeOfDayRange: a "TimeOfDayRange" element. A missing time reads as
    /// TimeSpan.MaxValue (not set).
    /// </summary>
    public class XTimeOfDayRange : XObject
    {
        public const string Tag = "TimeOfDayRange";

        public XTimeOfDayRange() : base(Tag)
        {
        }

        public XTimeOfDayRange(XmlDocument ownerDocument) : base(Tag, ownerDocument)
        {
        }

        public XTimeOfDayRange(XmlElement element) : base(element)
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

        public TimeSpan MinTime
        {
            // TimeSpan.Zero is midnight, a valid time of day, so "not set" is marked with
            // TimeSpan.MaxValue, which no time of day reaches. MaxTime below uses the same rule.
            get { return HasAttribute("MinTime") ? GetAttribute<TimeSpan>("MinTime") : TimeSpan.MaxValue; }
            set { SetAttribute("MinTime", value); }
        }

        public MaxRangeOperator MaxOperator
        {
            get { return GetAttributeAsEnum<MaxRangeOperator>("MaxOperator"); }
            set { SetAttribute("MaxOperator", value); }
        }

        public TimeSpan MaxTime
        {
            get { return HasAttribute("MaxTime") ? GetAttribute<TimeSpan>("MaxTime") : TimeSpan.MaxValue; }
            set { SetAttribute("MaxTime", value); }
        }
    }
}
