/*
 * Tests that check the statistics calculators against hand-worked numbers: SensorStats summary
 * figures, the hourly split with inclusive start and end dates, range percentages for readings on
 * range bounds, and the split by time of day and weekday. Each test adds readings and then calls
 * Calculate before reading any result, and Calculate can be run again after more readings are
 * added. Results are compared with a tolerance of nine decimal places where square roots are
 * involved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;
using Xunit;

namespace DataManager.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// A midnight that falls on a Monday, which the weekday filter in the last test depends on.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2024, 1, 1);

        /// <summary>
        /// NaN marks an open bound: Low has no lower limit, and High has no upper limit. Low is
        /// below 70, Target runs from 70 to 180 inclusive, and High is above 180, so 70 and 180
        /// both fall in Target only.
        /// </summary>
        private static GlucoseRange Low() { return new GlucoseRange("Low", MinRangeOperator.GreaterThanOrEqual, double.NaN, MaxRangeOperator.LessThan, 70); }
        private static GlucoseRange Target() { return new GlucoseRange("Target", MinRangeOperator.GreaterThanOrEqual, 70, MaxRangeOperator.LessThanOrEqual, 180); }
        private static GlucoseRange High() { return new GlucoseRange("High", MinRangeOperator.GreaterThan, 180, MaxRangeOperator.LessThanOrEqual, double.NaN); }

        [Fact]
        public void SensorStatsFiguresMatchHandWorkedValues()
        {
            var stats = new SensorStats();
            foreach (double value in new[] { 200.0, 100, 140, 120 })
                stats.Add(Monday, value, null);
            stats.Calculate();

            // mean 140, squares 1600 + 400 + 0 + 3600 = 5600
            Assert.Equal(4, stats.Count);
            Assert.Equal(140, stats.Mean);
            Assert.Equal(100, stats.MinValue);
            Assert.Equal(200, stats.MaxValue);
            // The population variance is 5600 / 4 = 1400; the estimated figure divides by n − 1 =
            // 3.
            Assert.Equal(Math.Sqrt(1400), stats.StandardDeviation, 9);
            Assert.Equal(Math.Sqrt(5600 / 3.0), stats.EstimatedStandardDeviation, 9);
            // The standard error is the estimated deviation divided by √4 = 2; the coefficient of
            // variation below uses the population deviation over the mean of 140.
            Assert.Equal(Math.Sqrt(5600 / 3.0) / 2, stats.StandardErrorOfMean, 9);
            Assert.Equal(Math.Sqrt(1400) / 140, stats.CoefficientOfVariation, 9);
            // sorted 100 120 140 200: positions 0.75, 1.5, 2.25
            Assert.Equal(115, stats.Quartile25, 9);
            Assert.Equal(130, stats.Median, 9);
            Assert.Equal(155, stats.Quartile75, 9);
            Assert.Equal(40, stats.InterQuartileRange, 9);
        }

        [Fact]
        public void HourlyCalculatorSplitsOnHourBoundariesWithinInclusiveDates()
        {
            var calculator = new HourlyCalculator();
            calculator.SensorCriteria.StartDateCriteria = Monday;
            calculator.SensorCriteria.EndDateCriteria = Monday + TimeOfDayRange.Midnight;
            // The "All" range excludes both 39 and 401, which is why the reading of 39 is dropped.
            calculator.SensorCriteria.GlucoseRanges.Add(new GlucoseRange("All", MinRangeOperator.GreaterThan, 39, MaxRangeOperator.LessThan, 401));

            calculator.Add(Monday.AddTicks(-1), 150);                    // before the start
            calculator.Add(Monday, 80);                                  // on the start
            calculator.Add(Monday.AddHours(1).AddTicks(-1), 100);        // 00:59:59.9999999
            calculator.Add(Monday.AddHours(1), 200);                     // 01:00
            calculator.Add(Monday.AddHours(2), 39);                      // outside the glucose range
            calculator.Add(Monday.AddDays(1), 120);                      // on the end, hour 0
            calculator.Add(Monday.AddDays(1).AddTicks(1), 130);          // after the end
            calculator.Calculate();

            // The readings kept are 80, 100, 200 and 120, which gives 4 readings with a mean of
            // 125; the readings one tick outside either date bound are dropped.
            Assert.Equal(4, calculator.SummaryStats.Count);
            Assert.Equal(125, calculator.SummaryStats.Mean);
            Assert.Equal(24, calculator.HourlyStats.Count);
            // Hour 0 holds 80, 100 and the end-day midnight 120, for a mean of 100; its 3 of 4
            // readings give 0.75.
            Assert.Equal(3, calculator.HourlyStats[0].Count);
            Assert.Equal(100, calculator.HourlyStats[0].Mean);
            Assert.Equal(0.75, calculator.HourlyStats[0].PercentageOfTotal);
            Assert.Equal(200, calculator.HourlyStats[1].Mean);
            Assert.Equal(0, calculator.HourlyStats[2].Count);
            // HourlyStats always has 24 entries; an hour with no readings reports a count of 0 and
            // a mean of 0.
            Assert.Equal(0, calculator.HourlyStats[2].Mean);
        }

        [Fact]
        public void GlucoseRangesCalculatorSharesReadingsOnRangeBounds()
        {
            var calculator = new GlucoseRangesCalculator();
            // Ranges are added in the order Target, Low, High, and the asserts index them in that
            // order.
            calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(Target()));
            calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(Low()));
            calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(High()));
            foreach (double value in new[] { 69.0, 70, 180, 181, 250 })
                calculator.Add(Monday, value);
            Assert.False(calculator.IsCalculated);
            calculator.Calculate();

            Assert.True(calculator.IsCalculated);
            Assert.Equal(5, calculator.SummaryStats.Count);
            // Target gets 70 and 180 (2 of 5 = 0.4), Low gets 69 (0.2), and High gets 181 and 250
            // (0.4).
            Assert.Equal(0.4, calculator.GlucoseRangeStats[0].Stats.PercentageOfTotal);
            Assert.Equal(0.2, calculator.GlucoseRangeStats[1].Stats.PercentageOfTotal);
            Assert.Equal(0.4, calculator.GlucoseRangeStats[2].Stats.PercentageOfTotal);

            // Read back as the distribution report does: one DataSet row per range.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Stats");
            foreach (GlucoseRangeStatsPair pair in calculator.GlucoseRangeStats)
                root.AppendChild(pair.Stats.ToXml(doc));
            DataSet dataSet = new DataSet("Stats");
            // DataSet.ReadXml infers one table with a row for each range element; the values come
            // back as strings, so row 0 (Target) reads "2" of "5".
            dataSet.ReadXml(new XmlNodeReader(root));
            Assert.Equal(3, dataSet.Tables[0].Rows.Count);
            Assert.Equal("2", dataSet.Tables[0].Rows[0]["Count"]);
            Assert.Equal("5", dataSet.Tables[0].Rows[0]["TotalCount"]);
        }

        [Fact]
        public void GlucoseRangesCalculatorSummaryWithoutAnyMatchKeepsOnlyRangeReadings()
        {
            var calculator = new GlucoseRangesCalculator();
            calculator.CalculateSummaryStatsForAnyMatch = false;
            calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(Target()));
            // Calculate with no readings gives a count of 0 and a percentage of 0.
            calculator.Calculate();
            Assert.Equal(0, calculator.SummaryStats.Count);
            Assert.Equal(0, calculator.GlucoseRangeStats[0].Stats.PercentageOfTotal);

            foreach (double value in new[] { 60.0, 100, 150 })
                calculator.Add(Monday, value);
            calculator.Calculate();
            // With the flag off, the summary keeps only readings inside a listed range: 60 is
            // dropped, and 100 and 150 give a count of 2 and a mean of 125. The percentage is then
            // taken over those same readings, which gives 1.0.
            Assert.Equal(2, calculator.SummaryStats.Count);
            Assert.Equal(125, calculator.SummaryStats.Mean);
            Assert.Equal(1.0, calculator.GlucoseRangeStats[0].Stats.PercentageOfTotal);
        }

        [Fact]
        public void TimesOfTheDayCalculatorSplitsByTimeOfDayAndWeekday()
        {
            var night = new TimeOfDayRange("Night", MinRangeOperator.GreaterThanOrEqual, TimeSpan.Zero, MaxRangeOperator.LessThan, TimeSpan.FromHours(6));
            var morning = new TimeOfDayRange("Morning", MinRangeOperator.GreaterThanOrEqual, TimeSpan.FromHours(6), MaxRangeOperator.LessThan, TimeSpan.FromHours(12));
            var calculator = new TimesOfTheDayWithGlucoseRangesCalculator();
            // The Monday-only filter removes the Tuesday reading before any statistics are
            // counted.
            calculator.SensorCriteria.DaysOfTheWeek = new List<DayOfWeek> { DayOfWeek.Monday };
            foreach (var range in new[] { Target(), Low(), High() })
                calculator.SummaryStats.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(range));
            foreach (var timeOfDay in new[] { night, morning })
            {
                var stats = new TimesOfTheDayWithGlucoseRangeStats(timeOfDay);
                foreach (var range in new[] { Target(), Low(), High() })
                    stats.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(range));
                calculator.TimesOfTheDayWithGlucoseRangesStats.Add(stats);
            }

            calculator.Add(Monday.AddHours(6).AddSeconds(-1), 60);   // night, low
            calculator.Add(Monday.AddHours(6), 100);                 // morning, target
            calculator.Add(Monday.AddHours(13), 200);                // no time of day, high
            calculator.Add(Monday.AddDays(1).AddHours(7), 100);      // Tuesday
            calculator.Calculate();

            // The summary holds 60, 100 and 200; the 13:00 reading falls in no time of day but
            // still counts here, and its High share is 1/3.
            Assert.Equal(3, calculator.SummaryStats.Count);
            Assert.Equal(1 / 3.0, calculator.SummaryStats.GlucoseRangeStats[2].Stats.PercentageOfTotal, 9);
            // The night range [0 h, 6 h) gets only 05:59:59 at 60, which is Low; the morning range
            // [6 h, 12 h) gets 06:00 at 100, which is Target, and no High readings.
            Assert.Equal(1, calculator.TimesOfTheDayWithGlucoseRangesStats[0].Count);
            Assert.Equal(1.0, calculator.TimesOfTheDayWithGlucoseRangesStats[0].GlucoseRangeStats[1].Stats.PercentageOfTotal);
            Assert.Equal(1.0, calculator.TimesOfTheDayWithGlucoseRangesStats[1].GlucoseRangeStats[0].Stats.PercentageOfTotal);
            Assert.Equal(0, calculator.TimesOfTheDayWithGlucoseRangesStats[1].GlucoseRangeStats[2].Stats.Count);
        }
    }
}
