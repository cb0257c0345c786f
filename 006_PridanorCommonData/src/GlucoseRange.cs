using System;
using System.Collections.Generic;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A named range of glucose values in mg/dL. Each bound is open (&gt;, &lt;) or closed (&gt;=, &lt;=);
    /// a NaN bound leaves that side of the range open-ended.
    /// </summary>
    public class GlucoseRange : Range<double>, IComparable<GlucoseRange>, IComparable, ICloneable
    {
        public GlucoseRange()
            : this(string.Empty, MinRangeOperator.GreaterThanOrEqual, double.NaN, MaxRangeOperator.LessThanOrEqual, double.NaN)
        {
        }

        public GlucoseRange(string name, MinRangeOperator minOperator, double minValue, MaxRangeOperator maxOperator, double maxValue)
        {
            this.Id = Guid.NewGuid();
            this.Name = name;
            this.MinOperator = minOperator;
            this.MinValue = minValue;
            this.MaxOperator = maxOperator;
            this.MaxValue = maxValue;

            if (!double.IsNaN(minValue) && !double.IsNaN(maxValue) && (this.MinValueInclusive > this.MaxValueInclusive))
            {
                throw new PridaNorException(string.Format("Invalid glucose range '{0}': {1} is above {2}.", name, minValue, maxValue));
            }
        }

        public GlucoseRange(XGlucoseRange xRange)
            : this(xRange.Name, xRange.MinOperator, xRange.MinValue, xRange.MaxOperator, xRange.MaxValue)
        {
            this.Id = xRange.Id;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public MinRangeOperator MinOperator
        {
            get { return this.IsMinInclusive ? MinRangeOperator.GreaterThanOrEqual : MinRangeOperator.GreaterThan; }
            set { this.IsMinInclusive = (value == MinRangeOperator.GreaterThanOrEqual); }
        }

        public MaxRangeOperator MaxOperator
        {
            get { return this.IsMaxInclusive ? MaxRangeOperator.LessThanOrEqual : MaxRangeOperator.LessThan; }
            set { this.IsMaxInclusive = (value == MaxRangeOperator.LessThanOrEqual); }
        }

        public double MinValue
        {
            get { return this.Min; }
            set { this.Min = value; }
        }

        public double MaxValue
        {
            get { return this.Max; }
            set { this.Max = value; }
        }

        /// <summary>
        /// The lowest whole value in the range: "&gt; 70" gives 71. NaN when the range has no lower bound.
        /// </summary>
        public double MinValueInclusive
        {
            get { return this.IsMinInclusive ? this.MinValue : this.MinValue + 1.0; }
        }

        /// <summary>
        /// The highest whole value in the range: "&lt; 180" gives 179. NaN when the range has no upper bound.
        /// </summary>
        public double MaxValueInclusive
        {
            get { return this.IsMaxInclusive ? this.MaxValue : this.MaxValue - 1.0; }
        }

        /// <summary>
        /// True when the value lies within both bounds; a NaN bound matches every value on its side.
        /// </summary>
        public bool IsValueInRange(double value)
        {
            bool aboveMin = double.IsNaN(this.MinValue) || (this.IsMinInclusive ? (value >= this.MinValue) : (value > this.MinValue));
            bool belowMax = double.IsNaN(this.MaxValue) || (this.IsMaxInclusive ? (value <= this.MaxValue) : (value < this.MaxValue));
            return aboveMin && belowMax;
        }

        /// <summary>
        /// The bounds as whole values in the display units, e.g. "70 - 180", "&lt; 55" or "&gt; 250".
        /// </summary>
        public string ShortDisplayWithoutName
        {
            get
            {
                if (double.IsNaN(this.MinValue) && double.IsNaN(this.MaxValue))
                {
                    return string.Empty;
                }
                if (double.IsNaN(this.MinValue))
                {
                    return string.Format("{0} {1}", DoMaxOperatorString(), DoFormatValue(this.MaxValue));
                }
                if (double.IsNaN(this.MaxValue))
                {
                    return string.Format("{0} {1}", DoMinOperatorString(), DoFormatValue(this.MinValue));
                }
                return string.Format("{0} - {1}", DoFormatValue(this.MinValueInclusive), DoFormatValue(this.MaxValueInclusive));
            }
        }

        public string ShortDisplay
        {
            get { return string.IsNullOrEmpty(this.Name) ? this.ShortDisplayWithoutName : string.Format("{0} ({1})", this.Name, this.ShortDisplayWithoutName); }
        }

        /// <summary>
        /// The bounds with their operators around the glucose value, e.g. "39 &lt; BG &lt; 401".
        /// </summary>
        public string DisplayWithoutName
        {
            get
            {
                string text = "BG";
                if (!double.IsNaN(this.MinValue))
                {
                    text = string.Format("{0} {1} {2}", DoFormatValue(this.MinValue), this.IsMinInclusive ? "<=" : "<", text);
                }
                if (!double.IsNaN(this.MaxValue))
                {
                    text = string.Format("{0} {1} {2}", text, DoMaxOperatorString(), DoFormatValue(this.MaxValue));
                }
                return text;
            }
        }

        public string Display
        {
            get { return string.IsNullOrEmpty(this.Name) ? this.DisplayWithoutName : string.Format("{0} ({1})", this.Name, this.DisplayWithoutName); }
        }

        public override string ToString()
        {
            return this.Display;
        }

        /// <summary>
        /// Compares the bounds and operators only (not the name or id): 0 means the same range of values.
        /// </summary>
        public int CompareTo(GlucoseRange other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = this.MinValue.CompareTo(other.MinValue);
            if (result == 0)
            {
                result = this.MaxValue.CompareTo(other.MaxValue);
            }
            if (result == 0)
            {
                result = this.MinOperator.CompareTo(other.MinOperator);
            }
            if (result == 0)
            {
                result = this.MaxOperator.CompareTo(other.MaxOperator);
            }
            return result;
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as GlucoseRange);
        }

        public object Clone()
        {
            GlucoseRange clone = new GlucoseRange(this.Name, this.MinOperator, this.MinValue, this.MaxOperator, this.MaxValue);
            clone.Id = this.Id;
            return clone;
        }

        /// <summary>
        /// The range as a "GlucoseRange" element of the given document (read back by XGlucoseRange).
        /// </summary>
        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XGlucoseRange xRange = new XGlucoseRange(ownerDocument);
            xRange.Id = this.Id;
            xRange.Name = this.Name;
            xRange.MinOperator = this.MinOperator;
            xRange.MinValue = this.MinValue;
            xRange.MaxOperator = this.MaxOperator;
            xRange.MaxValue = this.MaxValue;
            return xRange.Element;
        }

        private string DoMinOperatorString()
        {
            return this.IsMinInclusive ? ">=" : ">";
        }

        private string DoMaxOperatorString()
        {
            return this.IsMaxInclusive ? "<=" : "<";
        }

        /// <summary>
        /// A mg/dL value in the program's display units (the program context's IsDisplayMMolUnits).
        /// </summary>
        private static string DoFormatValue(double mgdlValue)
        {
            bool isMMol = false;
            IProgramContext context = ProgramContext.Current;
            if ((context != null) && context.HasProperty("IsDisplayMMolUnits"))
            {
                isMMol = context.Property<bool>("IsDisplayMMolUnits");
            }
            return isMMol ? CommonTools.FormatGlucoseValue(mgdlValue, false, true, 1) : CommonTools.FormatGlucoseValue(mgdlValue, false, false, 0);
        }

        private static string DoLookup(string resourceKey, string fallbackValue)
        {
            return ProgramContext.TryResourceLookup(resourceKey, fallbackValue);
        }

        #region Generated lists

        /// <summary>
        /// The default glucose range filters: Low (&lt; 70), Target (70 - 180) and High (&gt; 180).
        /// </summary>
        public static List<GlucoseRange> GenerateDefaultGlucoseRangeList()
        {
            GlucoseRange low = new GlucoseRange(DoLookup("Common_Low", "Low"), MinRangeOperator.GreaterThanOrEqual, double.NaN, MaxRangeOperator.LessThan, 70.0);
            low.Id = new Guid("{00000021-0000-0000-0000-000000000000}");
            GlucoseRange target = new GlucoseRange(DoLookup("Common_Target", "Target"), MinRangeOperator.GreaterThanOrEqual, 70.0, MaxRangeOperator.LessThanOrEqual, 180.0);
            target.Id = new Guid("{00000022-0000-0000-0000-000000000000}");
            GlucoseRange high = new GlucoseRange(DoLookup("Common_High", "High"), MinRangeOperator.GreaterThan, 180.0, MaxRangeOperator.LessThanOrEqual, double.NaN);
            high.Id = new Guid("{00000023-0000-0000-0000-000000000000}");

            return new List<GlucoseRange>() { low, target, high };
        }

        /// <summary>
        /// The histogram bars: 39 - 59, 60 - 79, ... 380 - 401 mg/dL, unnamed.
        /// </summary>
        public static List<GlucoseRange> GenerateFineHistogramGlucoseRangeList()
        {
            List<GlucoseRange> list = new List<GlucoseRange>();
            list.Add(new GlucoseRange(string.Empty, MinRangeOperator.GreaterThanOrEqual, 39.0, MaxRangeOperator.LessThan, 60.0));
            for (double start = 60.0; start < 380.0; start += 20.0)
            {
                list.Add(new GlucoseRange(string.Empty, MinRangeOperator.GreaterThanOrEqual, start, MaxRangeOperator.LessThan, start + 20.0));
            }
            list.Add(new GlucoseRange(string.Empty, MinRangeOperator.GreaterThanOrEqual, 380.0, MaxRangeOperator.LessThanOrEqual, 401.0));
            return list;
        }

        public static List<GlucoseRange> GenerateGlucoseTargetLowHighListFromTarget(double lowValue, double highValue)
        {
            GlucoseRange target = new GlucoseRange(DoLookup("Common_Target", "Target"), MinRangeOperator.GreaterThanOrEqual, lowValue, MaxRangeOperator.LessThanOrEqual, highValue);
            return GenerateGlucoseTargetLowHighListFromTarget(target);
        }

        /// <summary>
        /// Index 0 is (a copy of) the target, 1 the low range below it and 2 the high range above it. The low
        /// and high ranges take the other side of each target bound, so the three cover every value once.
        /// </summary>
        public static List<GlucoseRange> GenerateGlucoseTargetLowHighListFromTarget(GlucoseRange target)
        {
            GlucoseRange targetRange = target.Clone() as GlucoseRange;

            GlucoseRange low = null;
            if (!double.IsNaN(target.MinValue))
            {
                MaxRangeOperator lowMaxOperator = (target.MinOperator == MinRangeOperator.GreaterThan) ? MaxRangeOperator.LessThanOrEqual : MaxRangeOperator.LessThan;
                low = new GlucoseRange(DoLookup("Common_Low", "Low"), MinRangeOperator.GreaterThanOrEqual, double.NaN, lowMaxOperator, target.MinValue);
            }

            GlucoseRange high = null;
            if (!double.IsNaN(target.MaxValue))
            {
                MinRangeOperator highMinOperator = (target.MaxOperator == MaxRangeOperator.LessThan) ? MinRangeOperator.GreaterThanOrEqual : MinRangeOperator.GreaterThan;
                high = new GlucoseRange(DoLookup("Common_High", "High"), highMinOperator, target.MaxValue, MaxRangeOperator.LessThanOrEqual, double.NaN);
            }

            return new List<GlucoseRange>() { targetRange, low, high };
        }

        #endregion
    }
}
