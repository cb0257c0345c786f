using System;
using System.Collections.Generic;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// Statistics over the glucose values added to it. Add collects the values; Calculate works
    /// out the figures, which stay zero while no value was added.
    /// </summary>
    public class SensorStats
    {
        #region Public Properties

        /// <summary>
        /// Values added so far, before Calculate.
        /// </summary>
        public int RunningCount
        {
            get { return m_values.Count; }
        }

        public int Count { get; private set; }

        /// <summary>
        /// The count this one is a share of, set by the owning calculator before Calculate.
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Count as a fraction of TotalCount (0.25 for a quarter), 0 when TotalCount is 0.
        /// </summary>
        public double PercentageOfTotal
        {
            get { return TotalCount > 0 ? (double)Count / TotalCount : 0; }
        }

        /// <summary>
        /// Sum of the weights given with the values; values added without a weight add nothing.
        /// </summary>
        public double WeightedSum { get; private set; }

        public double Mean { get; private set; }
        public double MinValue { get; private set; }
        public double MaxValue { get; private set; }
        public double Median { get; private set; }
        public double Quartile25 { get; private set; }
        public double Quartile75 { get; private set; }
        public double InterQuartileRange { get; private set; }

        /// <summary>
        /// Population standard deviation (divided by the count).
        /// </summary>
        public double StandardDeviation { get; private set; }

        /// <summary>
        /// Sample standard deviation (divided by the count less one), 0 below two values.
        /// </summary>
        public double EstimatedStandardDeviation { get; private set; }

        /// <summary>
        /// EstimatedStandardDeviation over the square root of the count.
        /// </summary>
        public double StandardErrorOfMean { get; private set; }

        /// <summary>
        /// StandardDeviation over Mean, as a fraction.
        /// </summary>
        public double CoefficientOfVariation { get; private set; }

        #endregion

        #region Private Data
        private List<double> m_values = new List<double>();
        #endregion

        #region Methods

        public void Add(DateTime time, double value, double? weight)
        {
            m_values.Add(value);
            if (weight.HasValue)
            {
                WeightedSum += weight.Value;
            }
        }

        /// <summary>
        /// Works out the figures from the values added so far.
        /// </summary>
        public void Calculate()
        {
            List<double> sorted = new List<double>(m_values);
            sorted.Sort();

            Count = sorted.Count;
            Mean = MinValue = MaxValue = Median = Quartile25 = Quartile75 = InterQuartileRange = 0;
            StandardDeviation = EstimatedStandardDeviation = StandardErrorOfMean = CoefficientOfVariation = 0;
            if (Count == 0)
            {
                return;
            }

            double sum = 0;
            foreach (double value in sorted)
            {
                sum += value;
            }
            Mean = sum / Count;

            double squares = 0;
            foreach (double value in sorted)
            {
                squares += (value - Mean) * (value - Mean);
            }
            StandardDeviation = Math.Sqrt(squares / Count);
            if (Count > 1)
            {
                EstimatedStandardDeviation = Math.Sqrt(squares / (Count - 1));
            }
            StandardErrorOfMean = EstimatedStandardDeviation / Math.Sqrt(Count);
            if (Mean != 0)
            {
                CoefficientOfVariation = StandardDeviation / Mean;
            }

            MinValue = sorted[0];
            MaxValue = sorted[Count - 1];
            Quartile25 = DoGetPercentile(sorted, 0.25);
            Median = DoGetPercentile(sorted, 0.5);
            Quartile75 = DoGetPercentile(sorted, 0.75);
            InterQuartileRange = Quartile75 - Quartile25;
        }

        /// <summary>
        /// Linear interpolation between the closest ranks: the value at position
        /// fraction * (count - 1) of the sorted values.
        /// </summary>
        private static double DoGetPercentile(List<double> sorted, double fraction)
        {
            double position = fraction * (sorted.Count - 1);
            int lower = (int)Math.Floor(position);
            if (lower + 1 >= sorted.Count)
            {
                return sorted[lower];
            }
            return sorted[lower] + (position - lower) * (sorted[lower + 1] - sorted[lower]);
        }

        /// <summary>
        /// One element, every figure an attribute named as its property, so a DataSet reads it as
        /// one row.
        /// </summary>
        public XmlElement ToXml(XmlDocument ownerDocument)
        {
            XObject root = new XObject("SensorStats", ownerDocument);
            root.SetAttribute("Count", Count);
            root.SetAttribute("TotalCount", TotalCount);
            root.SetAttribute("PercentageOfTotal", PercentageOfTotal);
            root.SetAttribute("Mean", Mean);
            root.SetAttribute("MinValue", MinValue);
            root.SetAttribute("Quartile25", Quartile25);
            root.SetAttribute("Median", Median);
            root.SetAttribute("Quartile75", Quartile75);
            root.SetAttribute("MaxValue", MaxValue);
            root.SetAttribute("StandardDeviation", StandardDeviation);
            root.SetAttribute("EstimatedStandardDeviation", EstimatedStandardDeviation);
            root.SetAttribute("InterQuartileRange", InterQuartileRange);
            root.SetAttribute("StandardErrorOfMean", StandardErrorOfMean);
            root.SetAttribute("CoefficientOfVariation", CoefficientOfVariation);
            root.SetAttribute("WeightedSum", WeightedSum);
            return root.Element;
        }

        #endregion
    }
}
