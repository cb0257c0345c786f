using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// Calculates SensorStats over the readings that meet the criteria, and for each hour of the
    /// day.
    /// </summary>
    public class HourlyCalculator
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
        /// 24 entries; entry N takes the readings from N:00:00 up to, not including, N+1:00.
        /// </summary>
        public List<SensorStats> HourlyStats
        {
            get { return m_hourlyStats; }
            set { m_hourlyStats = value; }
        }

        #endregion

        #region Private Data
        private SensorCriteria m_sensorCriteria = new SensorCriteria();
        private SensorStats m_summaryStats = new SensorStats();
        private List<SensorStats> m_hourlyStats = new List<SensorStats>();
        #endregion

        #region Constructors

        public HourlyCalculator()
        {
            for (int i = 0; i < 24; i++)
            {
                m_hourlyStats.Add(new SensorStats());
            }
        }

        #endregion

        #region Methods

        public void Add(DateTime time, double value)
        {
            if (m_sensorCriteria.IsMatch(time, value))
            {
                m_hourlyStats[time.Hour].Add(time, value, null);
                m_summaryStats.Add(time, value, null);
            }
        }

        /// <summary>
        /// Each hour's share is taken of the summary count, so the summary is calculated first.
        /// </summary>
        public void Calculate()
        {
            m_summaryStats.Calculate();
            foreach (SensorStats stats in m_hourlyStats)
            {
                stats.TotalCount = m_summaryStats.Count;
                stats.Calculate();
            }
        }

        public XmlElement ToXml()
        {
            return ToXml(new XmlDocument());
        }

        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("HourlyCalculator", ownerDocument);
            root.Element.AppendChild(m_sensorCriteria.ToXml(ownerDocument));
            root.Element.AppendChild(m_summaryStats.ToXml(ownerDocument));

            // In hour order, so an element's position gives its hour.
            XObject hourlyGroup = new XObject("HourlyStats", ownerDocument);
            root.AppendChild(hourlyGroup);
            foreach (SensorStats stats in m_hourlyStats)
            {
                hourlyGroup.Element.AppendChild(stats.ToXml(ownerDocument));
            }
            return root.Element;
        }

        #endregion
    }
}
