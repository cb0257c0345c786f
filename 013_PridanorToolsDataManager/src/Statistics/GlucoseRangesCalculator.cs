using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// Calculates SensorStats over the readings that meet the criteria, and per glucose range
    /// as a share of them.
    /// </summary>
    public class GlucoseRangesCalculator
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

        /// <summary>
        /// One pair per range, filled in the order the caller adds them.
        /// </summary>
        public List<GlucoseRangeStatsPair> GlucoseRangeStats
        {
            get { return m_glucoseRangeStats; }
            set { m_glucoseRangeStats = value; }
        }

        /// <summary>
        /// True (the default): every reading that meets the criteria goes into SummaryStats.
        /// False: only readings that fall in one of the GlucoseRangeStats ranges do.
        /// </summary>
        public bool CalculateSummaryStatsForAnyMatch { get; set; }

        public bool IsCalculated { get; private set; }

        #endregion

        #region Private Data
        private SensorCriteria m_sensorCriteria = new SensorCriteria();
        private SensorStats m_summaryStats = new SensorStats();
        private List<GlucoseRangeStatsPair> m_glucoseRangeStats = new List<GlucoseRangeStatsPair>();
        #endregion

        #region Constructors

        public GlucoseRangesCalculator()
        {
            CalculateSummaryStatsForAnyMatch = true;
        }

        #endregion

        #region Methods

        public void Add(DateTime time, double value)
        {
            if (m_sensorCriteria.IsMatch(time, value))
            {
                bool isRangeMatch = false;
                foreach (GlucoseRangeStatsPair pair in m_glucoseRangeStats)
                {
                    if (pair.Range.IsValueInRange(value))
                    {
                        pair.Stats.Add(time, value, null);
                        isRangeMatch = true;
                    }
                }

                if (isRangeMatch || CalculateSummaryStatsForAnyMatch)
                {
                    m_summaryStats.Add(time, value, null);
                }
            }
        }

        /// <summary>
        /// Each range's share is taken of the summary count, so the summary is calculated first.
        /// </summary>
        public void Calculate()
        {
            m_summaryStats.Calculate();
            foreach (GlucoseRangeStatsPair pair in m_glucoseRangeStats)
            {
                pair.Stats.TotalCount = m_summaryStats.Count;
                pair.Stats.Calculate();
            }
            IsCalculated = true;
        }

        public XmlElement ToXml()
        {
            return ToXml(new XmlDocument());
        }

        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("GlucoseRangesCalculator", ownerDocument);
            root.Element.AppendChild(m_sensorCriteria.ToXml(ownerDocument));
            root.Element.AppendChild(m_summaryStats.ToXml(ownerDocument));

            XObject rangeGroup = new XObject("GlucoseRangeStats", ownerDocument);
            root.AppendChild(rangeGroup);
            foreach (GlucoseRangeStatsPair pair in m_glucoseRangeStats)
            {
                rangeGroup.Element.AppendChild(pair.ToXml(ownerDocument));
            }
            return root.Element;
        }

        #endregion
    }
}
