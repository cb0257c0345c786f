using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// A named range of times of the day. A range whose start lies after its end spans midnight
    /// (e.g. 22:00 - 06:00). TimeSpan.MaxValue marks a bound that is not set.
    /// </summary>
    public class TimeOfDayRange : Range<TimeSpan>, IComparable<TimeOfDayRange>, IComparable, ICloneable
    {
        /// <summary>
        /// The end of the day (24:00): a date plus Midnight is the end of that date.
        /// </summary>
        public static readonly TimeSpan Midnight = TimeSpan.FromDays(1.0);

        public static readonly Guid DefaultNighttimeRangeId = new Guid("{00000030-0000-0000-0000-000000000000}");

        public TimeOfDayRange()
            : this(string.Empty, MinRangeOperator.GreaterThanOrEqual, TimeSpan.MaxValue, MaxRangeOperator.LessThan, TimeSpan.MaxValue)
        {
        }

        public TimeOfDayRange(string name, MinRangeOperator minOperator, TimeSpan minTime, MaxRangeOperator maxOperator, TimeSpan maxTime)
        {
            this.Id = Guid.NewGuid();
            this.Name = name;
            this.MinOperator = minOperator;
            this.MinTime = minTime;
            this.MaxOperator = maxOperator;
            this.MaxTime = maxTime;
        }

        public TimeOfDayRange(XTimeOfDayRange xRange)
            : this(xRange.Name, xRange.MinOperator, xRange.MinTime, xRange.MaxOperator, xRange.MaxTime)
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

        public TimeSpan MinTime
        {
            get { return this.Min; }
            set { this.Min = value; }
        }

        public TimeSpan MaxTime
        {
            get { return this.Max; }
            set { this.Max = value; }
        }

        public bool SpansMidnight
        {
            get { return (this.MinTime != TimeSpan.MaxValue) && (this.MaxTime != TimeSpan.MaxValue) && (this.MinTime > this.MaxTime); }
        }

        /// <summary>
        /// The part from the start up to midnight (the whole range when it does not span midnight).
        /// </summary>
        public TimeOfDayRange BeforeMidnightRange
        {
            get
            {
                TimeOfDayRange range = this.Clone() as TimeOfDayRange;
                if (this.SpansMidnight)
                {
                    range.MaxOperator = MaxRangeOperator.LessThan;
                    range.MaxTime = Midnight;
                }
                return range;
            }
        }

        /// <summary>
        /// The part from midnight up to the end (the whole range when it does not span midnight).
        /// </summary>
        public TimeOfDayRange AfterMidnightRange
        {
            get
            {
                TimeOfDayRange range = this.Clone() as TimeOfDayRange;
                if (this.SpansMidnight)
                {
                    range.MinOperator = MinRangeOperator.GreaterThanOrEqual;
                    range.MinTime = TimeSpan.Zero;
                }
                return range;
            }
        }

        /// <summary>
        /// The length of the range; an unset start counts from 00:00 and an unset end runs to midnight.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                TimeSpan start = (this.MinTime == TimeSpan.MaxValue) ? TimeSpan.Zero : this.MinTime;
                TimeSpan end = (this.MaxTime == TimeSpan.MaxValue) ? Midnight : this.MaxTime;
                return this.SpansMidnight ? (Midnight - start) + end : end - start;
            }
        }

        /// <summary>
        /// True when the time of the day lies in the range, taking the operators and midnight into account.
        /// </summary>
        public bool IsTimeInRange(TimeSpan time)
        {
            bool afterStart = (this.MinTime == TimeSpan.MaxValue) || (this.IsMinInclusive ? (time >= this.MinTime) : (time > this.MinTime));
            bool beforeEnd = (this.MaxTime == TimeSpan.MaxValue) || (this.IsMaxInclusive ? (time <= this.MaxTime) : (time < this.MaxTime));
            return this.SpansMidnight ? (afterStart || beforeEnd) : (afterStart && beforeEnd);
        }

        public string ShortDisplayWithoutName
        {
            get
            {
                string start = (this.MinTime == TimeSpan.MaxValue) ? ConvertToTimeString(TimeSpan.Zero) : ConvertToTimeString(this.MinTime);
                string end = (this.MaxTime == TimeSpan.MaxValue) ? ConvertToTimeString(Midnight) : ConvertToTimeString(this.MaxTime);
                return string.Format("{0} - {1}", start, end);
            }
        }

        public string Display
        {
            get { return string.IsNullOrEmpty(this.Name) ? this.ShortDisplayWithoutName : string.Format("{0} ({1})", this.Name, this.ShortDisplayWithoutName); }
        }

        public override string ToString()
        {
            return this.Display;
        }

        /// <summary>
        /// Orders by start time, then end time; 0 means the same times and operators (name and id aside).
        /// </summary>
        public int CompareTo(TimeOfDayRange other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = this.MinTime.CompareTo(other.MinTime);
            if (result == 0)
            {
                result = this.MaxTime.CompareTo(other.MaxTime);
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
            return this.CompareTo(obj as TimeOfDayRange);
        }

        public object Clone()
        {
            TimeOfDayRange clone = new TimeOfDayRange(this.Name, this.MinOperator, this.MinTime, this.MaxOperator, this.MaxTime);
            clone.Id = this.Id;
            return clone;
        }

        /// <summary>
        /// The range as a "TimeOfDayRange" element of the given document (read back by XTimeOfDayRange).
        /// </summary>
        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XTimeOfDayRange xRange = new XTimeOfDayRange(ownerDocument);
            xRange.Id = this.Id;
            xRange.Name = this.Name;
            xRange.MinOperator = this.MinOperator;
            xRange.MinTime = this.MinTime;
            xRange.MaxOperator = this.MaxOperator;
            xRange.MaxTime = this.MaxTime;
            return xRange.Element;
        }

        /// <summary>
        /// A time of the day in the current culture's short time format, e.g. "10:30 PM".
        /// </summary>
        public static string ConvertToTimeString(TimeSpan time)
        {
            return DateTime.MinValue.Add(time).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The hour of a time of the day, e.g. "10 PM" (or "22" where the culture uses a 24-hour clock).
        /// </summary>
        public static string ConvertToHourOfTheDayString(TimeSpan time)
        {
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            string pattern = format.ShortTimePattern.Contains("t") ? "h tt" : "HH";
            return DateTime.MinValue.Add(time).ToString(pattern, CultureInfo.CurrentCulture).Trim();
        }

        public static TimeOfDayRange GenerateDefaultNighttimeRange()
        {
            TimeOfDayRange range = new TimeOfDayRange(ProgramContext.TryResourceLookup("Common_Nighttime", "Nighttime"), MinRangeOperator.GreaterThanOrEqual, TimeSpan.FromHours(22.0), MaxRangeOperator.LessThan, TimeSpan.FromHours(6.0));
            range.Id = DefaultNighttimeRangeId;
            return range;
        }

        /// <summary>
        /// The nighttime range first, then the parts of the day around meals.
        /// </summary>
        public static List<TimeOfDayRange> GenerateDefaultTimesOfDayList()
        {
            List<TimeOfDayRange> list = new List<TimeOfDayRange>();
            list.Add(GenerateDefaultNighttimeRange());
            list.Add(DoCreateDefaultRange(1, "Common_EarlyMorning", "Early Morning", 4.0, 7.0));
            list.Add(DoCreateDefaultRange(2, "Common_BeforeBreakfast", "Before Breakfast", 7.0, 8.0));
            list.Add(DoCreateDefaultRange(3, "Common_AfterBreakfast", "After Breakfast", 8.0, 11.0));
            list.Add(DoCreateDefaultRange(4, "Common_BeforeLunch", "Before Lunch", 11.0, 12.0));
            list.Add(DoCreateDefaultRange(5, "Common_AfterLunch", "After Lunch", 12.0, 16.0));
            list.Add(DoCreateDefaultRange(6, "Common_BeforeDinner", "Before Dinner", 16.0, 18.0));
            list.Add(DoCreateDefaultRange(7, "Common_AfterDinner", "After Dinner", 18.0, 21.0));
            list.Add(DoCreateDefaultRange(8, "Common_LateEvening", "Late Evening", 21.0, 24.0));
            return list;
        }

        private static TimeOfDayRange DoCreateDefaultRange(int number, string resourceKey, string fallbackName, double startHour, double endHour)
        {
            TimeOfDayRange range = new TimeOfDayRange(ProgramContext.TryResourceLookup(resourceKey, fallbackName), MinRangeOperator.GreaterThanOrEqual, TimeSpan.FromHours(startHour), MaxRangeOperator.LessThan, TimeSpan.FromHours(endHour));
            range.Id = new Guid(string.Format("{{{0:X8}-0000-0000-0000-000000000000}}", 0x30 + number));
            return range;
        }
    }
}
