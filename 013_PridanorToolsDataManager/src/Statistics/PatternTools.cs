using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Pridanor.Common.Data;

// The tests reach the pattern classes, which are internal.
[assembly: InternalsVisibleTo("DataManager.Tests")]

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Weight maps for the daily pattern calculators and the search for patterns in their
    /// 5-minute slots. A map holds one weight per whole reading value from 0 to 401 mg/dL: how
    /// far a reading lies past the edge of the high (or low) range, null outside the range.
    /// </summary>
    internal static class PatternTools
    {
        // Readings run from 39 (shown as LOW) to 401 (shown as HIGH).
        private const int LowestReading = 39;
        private const int HighestReading = 401;

        // A slot belongs to a pattern when its weighted sum reaches this much per day with
        // readings, divided by the sensitivity.
        private const double PatternLevelPerDay = 0.2;

        // Slots in a row a pattern needs: 15 minutes.
        private const int MinimumPatternIntervals = 3;

        /// <summary>
        /// Weights rise from 0 at the high range's lower bound to 1 at 401.
        /// </summary>
        public static List<double?> CreateHighPatternMap(GlucoseRange highRange)
        {
            List<double?> map = new List<double?>();
            for (int value = 0; value <= HighestReading; value++)
            {
                double? weight = null;
                if (highRange != null && !double.IsNaN(highRange.MinValue) && highRange.IsValueInRange(value))
                {
                    weight = (value - highRange.MinValue) / Math.Max(1.0, HighestReading - highRange.MinValue);
                }
                map.Add(weight);
            }
            return map;
        }

        /// <summary>
        /// Weights rise from 0 at the low range's upper bound to 1 at 39.
        /// </summary>
        public static List<double?> CreateLowPatternMap(GlucoseRange lowRange)
        {
            List<double?> map = new List<double?>();
            for (int value = 0; value <= HighestReading; value++)
            {
                double? weight = null;
                if (lowRange != null && !double.IsNaN(lowRange.MaxValue) && lowRange.IsValueInRange(value))
                {
                    weight = Math.Min(1.0, (lowRange.MaxValue - value) / Math.Max(1.0, lowRange.MaxValue - LowestReading));
                }
                map.Add(weight);
            }
            return map;
        }

        /// <summary>
        /// Returns a copy of the map scaled so that its largest weight becomes scaledMax * scale;
        /// scaling an already scaled map again gives the same result.
        /// </summary>
        public static List<double?> ScalePatternMap(List<double?> map, double scale, double scaledMax)
        {
            double largest = 0;
            foreach (double? weight in map)
            {
                if (weight.HasValue && weight.Value > largest)
                    largest = weight.Value;
            }

            List<double?> scaledMap = new List<double?>();
            foreach (double? weight in map)
            {
                scaledMap.Add(weight.HasValue && largest > 0 ? weight.Value / largest * scaledMax * scale : weight);
            }
            return scaledMap;
        }

        /// <summary>
        /// Finds the runs of at least MinimumPatternIntervals slots whose weighted sum reaches
        /// PatternLevelPerDay * dayCount / sensitivity. For highs, slots starting in the nighttime
        /// range use sensitivity * nighttimeHighSensitivity. A run over midnight is one match whose
        /// EndInterval passes 287.
        /// </summary>
        public static List<PatternMatch> FindPatternMatches(DailyPatternCalculator calculator, int dayCount, bool isLow, double sensitivity, TimeOfDayRange nighttimeRange, double nighttimeHighSensitivity)
        {
            List<PatternMatch> matches = new List<PatternMatch>();
            int slotCount = calculator.IntervalStats.Count;
            if (dayCount <= 0 || slotCount == 0)
                return matches;

            bool[] isInPattern = new bool[slotCount];
            for (int slot = 0; slot < slotCount; slot++)
            {
                double slotSensitivity = sensitivity;
                if (!isLow && nighttimeRange != null && nighttimeRange.IsTimeInRange(TimeSpan.FromMinutes(slot * 5)))
                {
                    slotSensitivity *= nighttimeHighSensitivity;
                }
                double weightedSum = calculator.IntervalStats[slot].WeightedSum;
                isInPattern[slot] = weightedSum > 0 && weightedSum >= PatternLevelPerDay * dayCount / slotSensitivity;
            }

            // Start after a slot outside any pattern, so that no run is cut at the start.
            int first = Array.IndexOf(isInPattern, false);
            if (first < 0)
            {
                first = slotCount - 1;
            }

            PatternMatch match = null;
            for (int index = first + 1; index <= first + slotCount; index++)
            {
                int slot = index % slotCount;
                if (isInPattern[slot])
                {
                    if (match == null)
                    {
                        match = new PatternMatch();
                        match.StartInterval = slot;
                        match.EndInterval = slot - 1;
                    }
                    double weightedSum = calculator.IntervalStats[slot].WeightedSum;
                    match.EndInterval++;
                    match.Contributors++;
                    match.MatchingIntervals++;
                    match.Volume += weightedSum;
                    match.AddDataPoint(slot, weightedSum);
                }
                else
                {
                    DoAddMatch(matches, match);
                    match = null;
                }
            }
            // Only left open when every slot is in the pattern.
            DoAddMatch(matches, match);
            return matches;
        }

        private static void DoAddMatch(List<PatternMatch> matches, PatternMatch match)
        {
            if (match != null && match.Contributors >= MinimumPatternIntervals)
            {
                matches.Add(match);
            }
        }
    }
}
