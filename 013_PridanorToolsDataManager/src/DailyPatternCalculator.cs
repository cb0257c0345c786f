/*
 * Buckets time-stamped sensor readings into 288 five-minute time-of-day slots, with running
 * statistics per slot and an overall summary. Add filters each reading through the sensor criteria
 * and records it, with an optional weight from WeightedValueMap, in both its slot and the summary.
 * Calculate then finalizes the summary before the slots. ToXml writes the criteria, the summary
 * and every slot under one root element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Calculates SensorStats for 5-minute intervals.
    /// </summary>
    internal class DailyPatternCalculator
    {
        #region Public Properties

        public SensorCriteria SensorCriteria
        {
            get { return m_sensorCriteria; }
            set { m_sensorCriteria = value; }
        }

        public SensorStats SummaryStats
        {
            get { return m_summaryStats; }
            set { m_summaryStats = value; }
        }

        public List<SensorStats> IntervalStats
        {
            get { return m_intervalStats; }
            set { m_intervalStats = value; }
        }

        public List<double?> WeightedValueMap { get; set; }

        #endregion

        #region Private Data
        private SensorCriteria m_sensorCriteria = new SensorCriteria();
        private SensorStats m_summaryStats = new SensorStats();
        private List<SensorStats> m_intervalStats = new List<SensorStats>();
        /// <summary>
        /// Length of one slot in ticks; dividing a time-of-day tick count by it gives the slot
        /// index.
        /// </summary>
        private readonly long TicksInFiveMinutes = TimeSpan.FromMinutes(5).Ticks;
        #endregion

        #region Constructors

        public DailyPatternCalculator()
        {
            // One slot per five minutes of a day (24 * 60 / 5 = 288); Add indexes this list by
            // time of day.
            for (int i = 0; i < 288; i++)
            {
                m_intervalStats.Add(new SensorStats());
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add a data point to the statistics
        /// </summary>
        /// <param name="time"></param>
        /// <param name="value"></param>
        public void Add(DateTime time, double value)
        {
            if (m_sensorCriteria.IsMatch(time, value))
            {
                // Integer division truncates: 13:07 is 787 minutes, and 787 / 5 gives slot 157.
                // TimeOfDay is under 24 hours, so the index is at most 287.
                int interval = Convert.ToInt32(time.TimeOfDay.Ticks / TicksInFiveMinutes);
                // If the list was replaced with a shorter one or holds null slots, the reading is
                // dropped and the summary skips it too.
                if (interval < m_intervalStats.Count && m_intervalStats[interval] != null)
                {
                    double? weight = CalculateWeightedValue(value);
                    m_intervalStats[interval].Add(time, value, weight);
                    m_summaryStats.Add(time, value, weight);
                }
            }
        }

        public double? CalculateWeightedValue(double value)
        {
            double? weight = null;

            if (WeightedValueMap != null)
            {
                // Rounds the reading to the nearest integer, with midpoints going to even (2.5
                // gives 2), to use as a map index. Values outside the int range make Convert
                // throw, and negative or too-large indexes get no weight.
                int index = Convert.ToInt32(value);
                if (index >= 0 && index < WeightedValueMap.Count)
                {
                    weight = WeightedValueMap[index]; 
                }
            }

            return weight;
        }

        /// <summary>
        /// Finish calculations and prepare for output.
        /// </summary>
        public void Calculate()
        {
            m_summaryStats.Calculate();

            foreach (SensorStats stat in m_intervalStats)
            {
                // The summary is finalized first so that each slot receives the overall count of
                // accepted readings before computing its own results.
                stat.TotalCount = m_summaryStats.Count;
                stat.Calculate();
            }
        }

        /// <summary>
        /// Convert this instance to Xml
        /// </summary>
        /// <returns></returns>
        public XmlElement ToXml()
        {
            return ToXml(new XmlDocument());
        }

        /// <summary>
        /// Convert this instance to Xml
        /// </summary>
        /// <param name="ownerDocument"></param>
        /// <returns></returns>
        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("DailyPatternCalculator", ownerDocument);

            XmlElement criteriaElement = m_sensorCriteria.ToXml(ownerDocument);
            root.Element.AppendChild(criteriaElement);

            XmlElement summaryElement = m_summaryStats.ToXml(ownerDocument);
            root.Element.AppendChild(summaryElement);

            // Slots are written in list order, so the n-th child is the slot starting at n * 5
            // minutes.
            XObject intervalGroup = new XObject("IntervalStats", ownerDocument);
            root.AppendChild(intervalGroup);

            foreach (SensorStats stats in m_intervalStats)
            {
                XmlElement element = stats.ToXml(ownerDocument);
                intervalGroup.Element.AppendChild(element);
            }
            return root.Element;
        }

        #endregion
    }
}
