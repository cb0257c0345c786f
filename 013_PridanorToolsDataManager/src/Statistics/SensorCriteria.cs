/*
 * Decides whether one reading, a time and a glucose value, counts for a calculator, and writes
 * those limits out as XML. IsMatch checks the date bounds, then the day of the week, the time of
 * day and the glucose range, and rejects the reading at the first test it fails. ToXml writes the
 * same fields into a SensorCriteria element, with TimesOfTheDay and GlucoseRanges child groups.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// Which readings a calculator takes: between the start and end dates (both included, an
    /// EmptyDateTime bound is open), on one of the days of the week, in one of the times of the day
    /// and in one of the glucose ranges. An empty list sets no limit.
    /// </summary>
    public class SensorCriteria
    {
        #region Public Properties

        public DateTime StartDateCriteria
        {
            get { return m_startDateCriteria; }
            set { m_startDateCriteria = value; }
        }

        public DateTime EndDateCriteria
        {
            get { return m_endDateCriteria; }
            set { m_endDateCriteria = value; }
        }

        public List<DayOfWeek> DaysOfTheWeek
        {
            get { return m_daysOfTheWeek; }
            set { m_daysOfTheWeek = value; }
        }

        public List<TimeOfDayRange> TimesOfTheDay
        {
            get { return m_timesOfTheDay; }
            set { m_timesOfTheDay = value; }
        }

        public List<GlucoseRange> GlucoseRanges
        {
            get { return m_glucoseRanges; }
            set { m_glucoseRanges = value; }
        }

        #endregion

        #region Private Data
        /// <summary>
        /// EmptyDateTime also means "no bound": IsMatch skips a bound equal to it, so a real date
        /// with that exact value cannot serve as a limit.
        /// </summary>
        private DateTime m_startDateCriteria = CommonValues.EmptyDateTime;
        private DateTime m_endDateCriteria = CommonValues.EmptyDateTime;
        /// <summary>
        /// The lists start empty, so a new criteria object matches every reading until something
        /// narrows it.
        /// </summary>
        private List<DayOfWeek> m_daysOfTheWeek = new List<DayOfWeek>();
        private List<TimeOfDayRange> m_timesOfTheDay = new List<TimeOfDayRange>();
        private List<GlucoseRange> m_glucoseRanges = new List<GlucoseRange>();
        #endregion

        #region Methods

        public bool IsMatch(DateTime time, double value)
        {
            // Both bounds compare the full DateTime, time of day included, so an end bound set at
            // midnight rejects readings later that same day.
            if (m_startDateCriteria != CommonValues.EmptyDateTime && time < m_startDateCriteria)
                return false;

            if (m_endDateCriteria != CommonValues.EmptyDateTime && time > m_endDateCriteria)
                return false;

            if (m_daysOfTheWeek.Count > 0 && !m_daysOfTheWeek.Contains(time.DayOfWeek))
                return false;

            // The ranges in one list are alternatives: a reading passes if any single range holds
            // its time of day. The separate tests must all pass.
            if (m_timesOfTheDay.Count > 0 && !m_timesOfTheDay.Exists(range => range.IsTimeInRange(time.TimeOfDay)))
                return false;

            // The glucose value is tested by the same any-of rule against the glucose ranges.
            if (m_glucoseRanges.Count > 0 && !m_glucoseRanges.Exists(range => range.IsValueInRange(value)))
                return false;

            return true;
        }

        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("SensorCriteria", ownerDocument);
            root.SetAttribute("StartDateCriteria", m_startDateCriteria);
            root.SetAttribute("EndDateCriteria", m_endDateCriteria);
            // string.Join writes the enum names, as in "Monday,Friday"; an empty list gives an
            // empty attribute.
            root.SetAttribute("DaysOfTheWeek", string.Join(",", m_daysOfTheWeek));

            XObject timesGroup = new XObject("TimesOfTheDay", ownerDocument);
            root.AppendChild(timesGroup);
            foreach (TimeOfDayRange range in m_timesOfTheDay)
            {
                // Each range writes its own element through its ToXml, in list order.
                timesGroup.Element.AppendChild(range.ToXml(ownerDocument));
            }

            XObject rangesGroup = new XObject("GlucoseRanges", ownerDocument);
            root.AppendChild(rangesGroup);
            foreach (GlucoseRange range in m_glucoseRanges)
            {
                rangesGroup.Element.AppendChild(range.ToXml(ownerDocument));
            }
            return root.Element;
        }

        #endregion
    }
}
