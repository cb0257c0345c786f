/*
 * Sends each glucose reading that passes the shared SensorCriteria into per-time-of-day stats and
 * into a whole-day summary, then works out their figures and writes them as XML. Add filters the
 * reading with the criteria and feeds every time-of-day entry whose range holds the reading's
 * time. It feeds the summary as CalculateSummaryStatsForAnyMatch directs. Callers add all
 * readings, then call Calculate, then ToXml; the figures cover only readings added before
 * Calculate. Add fills only the glucose range pairs an entry already holds, so the pairs must be
 * set up beforehand.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// Calculates the glucose range stats over the readings that meet the criteria, for the
    /// whole day and for each time of the day.
    /// </summary>
    public class TimesOfTheDayWithGlucoseRangesCalculator
    {
        #region Public Properties

        public SensorCriteria SensorCriteria
        {
            get { return m_sensorCriteria; }
            set { m_sensorCriteria = value; }
        }

        /// <summary>
        /// The whole day: its range is null.
        /// </summary>
        public TimesOfTheDayWithGlucoseRangeStats SummaryStats
        {
            get { return m_summaryStats; }
            set { m_summaryStats = value; }
        }

        public List<TimesOfTheDayWithGlucoseRangeStats> TimesOfTheDayWithGlucoseRangesStats
        {
            get { return m_timesOfTheDayWithGlucoseRangesStats; }
            set { m_timesOfTheDayWithGlucoseRangesStats = value; }
        }

        /// <summary>
        /// True (the default): every reading that meets the criteria goes into SummaryStats.
        /// False: only readings in one of the times of the day do.
        /// </summary>
        public bool CalculateSummaryStatsForAnyMatch { get; set; }

        #endregion

        #region Private Data
        private SensorCriteria m_sensorCriteria = new SensorCriteria();
        /// <summary>
        /// Built with a null range, so its ToXml writes no range element. Add never asks it for a
        /// time range.
        /// </summary>
        private TimesOfTheDayWithGlucoseRangeStats m_summaryStats = new TimesOfTheDayWithGlucoseRangeStats(null);
        private List<TimesOfTheDayWithGlucoseRangeStats> m_timesOfTheDayWithGlucoseRangesStats = new List<TimesOfTheDayWithGlucoseRangeStats>();
        #endregion

        #region Constructors

        public TimesOfTheDayWithGlucoseRangesCalculator()
        {
            CalculateSummaryStatsForAnyMatch = true;
        }

        #endregion

        #region Methods

        public void Add(DateTime time, double value)
        {
            if (m_sensorCriteria.IsMatch(time, value))
            {
                bool isTimeMatch = false;
                // Every entry is checked, not only the first hit. With overlapping times such as
                // 06:00-12:00 and 08:00-10:00, a 09:00 reading counts in both, yet the summary
                // gets it once.
                foreach (TimesOfTheDayWithGlucoseRangeStats timeOfDayStats in m_timesOfTheDayWithGlucoseRangesStats)
                {
                    // Each listed entry needs a non-null Range, unlike SummaryStats, or this call
                    // throws.
                    if (timeOfDayStats.Range.IsTimeInRange(time.TimeOfDay))
                    {
                        timeOfDayStats.Add(time, value);
                        isTimeMatch = true;
                    }
                }

                // With the flag false, a reading that passes the criteria but falls in no listed
                // time goes into no stats at all.
                if (isTimeMatch || CalculateSummaryStatsForAnyMatch)
                {
                    m_summaryStats.Add(time, value);
                }
            }
        }

        public void Calculate()
        {
            // Each entry sets its pairs' TotalCount to its own Count before they calculate, so
            // shares are taken per time of day.
            m_summaryStats.Calculate();
            foreach (TimesOfTheDayWithGlucoseRangeStats timeOfDayStats in m_timesOfTheDayWithGlucoseRangesStats)
            {
                timeOfDayStats.Calculate();
            }
        }

        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("TimesOfTheDayWithGlucoseRangesCalculator", ownerDocument);
            // The criteria go first, ahead of the summary and the time-of-day groups they
            // filtered.
            root.Element.AppendChild(m_sensorCriteria.ToXml(ownerDocument));
            root.Element.AppendChild(m_summaryStats.ToXml(ownerDocument));

            XObject timesGroup = new XObject("TimesOfTheDayWithGlucoseRangesStats", ownerDocument);
            root.AppendChild(timesGroup);
            foreach (TimesOfTheDayWithGlucoseRangeStats timeOfDayStats in m_timesOfTheDayWithGlucoseRangesStats)
            {
                timesGroup.Element.AppendChild(timeOfDayStats.ToXml(ownerDocument));
            }
            return root.Element;
        }

        #endregion
    }
}
