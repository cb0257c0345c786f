/*
 * Checks how glucose readings are weighted and grouped into patterns. The high and low maps weight
 * each value by its distance past a range edge, and ScalePatternMap rescales a map. A
 * DailyPatternCalculator is filled with timed readings and calculated, and then FindPatternMatches
 * reports the runs that pass a threshold, which is raised within a night range.
 */
using System;
using System.Collections.Generic;
using Pridanor.Common.Data;
using Pridanor.Tools.DataManager;
using Xunit;

namespace DataManager.Tests
{
    public class PatternToolsTests
    {
        /// <summary>
        /// Readings are placed by hour and minute offsets from this midnight.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2024, 1, 1);

        private static GlucoseRange Low() { return new GlucoseRange("Low", MinRangeOperator.GreaterThanOrEqual, double.NaN, MaxRangeOperator.LessThan, 70); }
        private static GlucoseRange High() { return new GlucoseRange("High", MinRangeOperator.GreaterThan, 180, MaxRangeOperator.LessThanOrEqual, double.NaN); }

        [Fact]
        public void PatternMapsWeighReadingsPastTheRangeEdge()
        {
            // High weights are (value - 180) / 221: 180 has none, 181 gives 1/221, and 401 gives
            // 1.
            List<double?> high = PatternTools.CreateHighPatternMap(High());
            Assert.Null(high[180]);
            Assert.Equal(1 / 221.0, high[181].Value, 9);
            Assert.Equal(1.0, high[401].Value, 9);

            // Low weights are (70 - value) / 31: 70 has none, 54 gives 16/31, and 39 gives 1.
            List<double?> low = PatternTools.CreateLowPatternMap(Low());
            Assert.Null(low[70]);
            Assert.Equal(16 / 31.0, low[54].Value, 9);
            Assert.Equal(1.0, low[39].Value, 9);

            // Scaling takes the 1.0 peak to 1.18, and applying it again leaves 291 unchanged.
            List<double?> scaled = PatternTools.ScalePatternMap(high, 1.0, 1.18);
            Assert.Equal(1.18, scaled[401].Value, 9);
            Assert.Equal(scaled[291].Value, PatternTools.ScalePatternMap(scaled, 1.0, 1.18)[291].Value, 9);
        }

        [Fact]
        public void FindPatternMatchesKeepsLongEnoughRunsOverTheThreshold()
        {
            var calculator = new DailyPatternCalculator();
            calculator.SensorCriteria.GlucoseRanges.Add(High());
            calculator.WeightedValueMap = PatternTools.ScalePatternMap(PatternTools.CreateHighPatternMap(High()), 1.0, 1.18);
            // 291 weighs 111/221 * 1.18 = 0.593; 225 weighs 45/221 * 1.18 = 0.240. One day: the
            // threshold is 0.2, at night 0.2 / 0.75 = 0.267.
            foreach (int minutes in new[] { -10, -5, 0, 5 })            // 23:50 to 00:05, over midnight
                calculator.Add(Monday.AddDays(1).AddMinutes(minutes), 291);
            foreach (int minutes in new[] { 0, 5 })                     // 12:00, two slots only
                calculator.Add(Monday.AddHours(12).AddMinutes(minutes), 291);
            foreach (int minutes in new[] { 0, 5, 10 })                 // 03:00 at night and 15:00
            {
                calculator.Add(Monday.AddHours(3).AddMinutes(minutes), 225);
                calculator.Add(Monday.AddHours(15).AddMinutes(minutes), 225);
            }
            calculator.Calculate();

            var nighttime = new TimeOfDayRange("Night", MinRangeOperator.GreaterThanOrEqual, TimeSpan.FromHours(23), MaxRangeOperator.LessThan, TimeSpan.FromHours(6));
            // Intervals are 5 minutes long. The 15:00 run is intervals 180 to 182, and its weights
            // pass 0.2. At 03:00 the same readings fall under 0.267, and the 12:00 pair is too
            // short. The run starting at 23:50 begins at interval 286 and ends at 289, past the
            // day's last interval 287, because it continues over midnight.
            List<PatternMatch> matches = PatternTools.FindPatternMatches(calculator, 1, false, 1.0, nighttime, 0.75);

            Assert.Equal(2, matches.Count);
            Assert.Equal(180, matches[0].StartInterval);
            Assert.Equal(182, matches[0].EndInterval);
            Assert.Equal(3 * 45 / 221.0 * 1.18, matches[0].Volume, 9);
            Assert.Equal(286, matches[1].StartInterval);
            Assert.Equal(289, matches[1].EndInterval);
            Assert.Equal(4, matches[1].Contributors);
            Assert.Equal(TimeSpan.FromMinutes(23 * 60 + 50), matches[1].StartTime);
        }
    }
}
