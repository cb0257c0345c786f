using System;
using System.Collections.Generic;

namespace Pridanor.Common
{
    /// <summary>
    /// A class used to represent a range of IComparable values
    /// </summary>
    public class Range<T> where T : IComparable<T>
    {
        private T m_min;
        private T m_max;

        private bool m_isMinInclusive; // True if the min value should be included in the range
        private bool m_isMaxInclusive; // True if the max value should be included in the range

        public T Min
        {
            get { return m_min; }
            set
            {
                m_min = value;
            }
        }

        public T Max
        {
            get { return m_max; }
            set
            {
                m_max = value;
            }
        }

        public bool IsMinInclusive
        {
            get { return m_isMinInclusive; }
            set { m_isMinInclusive = value; }
        }

        public bool IsMaxInclusive
        {
            get { return m_isMaxInclusive; }
            set { m_isMaxInclusive = value; }
        }

        /// <summary>
        /// Whether the range is able to be correctly compared (Min comparison to Max)
        /// </summary>
        public bool IsValid
        {
            get
            {
                var validRange = false;

                if (Min.CompareTo(Max) < 0)
                {
                    validRange = true;
                }
                else if (Min.CompareTo(Max) == 0 && IsMinInclusive && IsMaxInclusive)
                {
                    validRange = true;
                }

                return validRange;
            }
        }

        public Range()
        {
            IsMaxInclusive = true;
            IsMinInclusive = true;
        }

        /// <summary>
        /// Checks to see if a range contains a value
        /// </summary>
        public bool ContainsValue(T value)
        {
            if (!IsValid)
                throw new PridaNorException(string.Format("Failed to compare Min ({0}) to Max ({1}) with IsMinInclusive ({2}) and IsMaxInclusive({3})", Min, Max, IsMinInclusive, IsMaxInclusive));

            var retVal = false;

            int minCompResult = Min.CompareTo(value);
            int maxCompResult = Max.CompareTo(value);

            var minBool = IsMinInclusive ? minCompResult <= 0 : minCompResult < 0;
            var maxBool = IsMaxInclusive ? maxCompResult >= 0 : maxCompResult > 0;

            retVal = minBool && maxBool;


            return retVal;
        }

        public bool ContainsRange(Range<T> range)
        {
            if (!IsValid || !range.IsValid)
                throw new PridaNorException(string.Format("Failed to compare Min ({0}) to Max ({1}) with IsMinInclusive ({2}) and IsMaxInclusive({3})", Min, Max, IsMinInclusive, IsMaxInclusive));

            if (!ContainsValue(range.Min))
                return false;

            return ContainsValue(range.Max);
        }

        /// <summary>
        /// This method takes in a range that may or may not be wrapped around, and filters threshold values
        /// </summary>
        /// <param name="leftEdge">The lesser value</param>
        /// <param name="rightEdge">The greater value</param>
        /// <param name="valuesToFilter">The values that will be filtered based on the range defined</param>
        /// <returns>The values that lie outside the range</returns>
        public static List<int> WrapableRangeContainsFilter(int leftEdge, int rightEdge, IEnumerable<int> valuesToFilter)
        {
            List<int> retVal = new List<int>();

            if (rightEdge < leftEdge)
            {
                var wrappedRangeLeft = new Range<int>
                {
                    Min = int.MinValue,
                    Max = rightEdge,
                    IsMaxInclusive = true,
                    IsMinInclusive = true
                };

                var wrappedRangeRight = new Range<int>
                {
                    Min = leftEdge,
                    Max = int.MaxValue,
                    IsMaxInclusive = true,
                    IsMinInclusive = true
                };

                foreach (var idealDataMissingThreshold in valuesToFilter)
                    if (!wrappedRangeLeft.ContainsValue(idealDataMissingThreshold) && !wrappedRangeRight.ContainsValue(idealDataMissingThreshold))
                        retVal.Add(idealDataMissingThreshold);
            }
            else
            {
                var range = new Range<int>
                {
                    Min = leftEdge,
                    Max = rightEdge,
                    IsMaxInclusive = true,
                    IsMinInclusive = true
                };

                foreach (var idealDataMissingThreshold in valuesToFilter)
                    if (!range.ContainsValue(idealDataMissingThreshold))
                        retVal.Add(idealDataMissingThreshold);


            }
            return retVal;

        }

        /// <summary>
        /// A method to return the days of the year that lie outside a padding around a date.
        /// </summary>
        /// <param name="date">The date used to calculate the days</param>
        /// <param name="padding">The amount of padding in days on either side of the date.</param>
        /// <param name="daysOfTheYearToFilter">A list of days of the year to filter</param>
        /// <returns>The days of the year outside the padded range</returns>
        public static List<int> GetSafeDays(DateTime date, int padding, List<int> daysOfTheYearToFilter)
        {
            var leftEdge = date.AddDays(-1 * padding).DayOfYear;

            var rightEdge = date.AddDays(padding).DayOfYear;

            return WrapableRangeContainsFilter(leftEdge, rightEdge, daysOfTheYearToFilter);
        }

    }
}
