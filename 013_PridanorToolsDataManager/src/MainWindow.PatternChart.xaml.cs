/*
 * Rebuilds one pattern tab's chart for a date window and stores the derived statistics on the
 * tab's state object. Shaded bands for the high, target and low glucose ranges go on the main
 * chart area. The patient's sorted glucose readings in the window feed an hourly calculator,
 * separate high and low daily pattern calculators and the tab's summary calculator. Each calendar
 * day is then drawn as its own marker series on a shared 24-hour axis, and each pattern
 * calculator's weighted interval sums and matches go into the "PatternHigh" or "PatternLow" chart
 * area. PatternTabState carries the chart, the ranges, the pattern maps and the results, such as
 * match lists, days with glucose and meters per day.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Win32;
using Pridanor.Common;
using Pridanor.Common.Data;
using System.Windows.Forms;
using System.Windows.Controls;
using Pridanor.FileTransfer;
using Pridanor.Client.Common;
using Color = System.Drawing.Color;
namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {


        #region --- Update Patterns ---

        /// <summary>
        /// Rebuilds the chart and the tab's statistics from scratch on every call. A null
        /// patientContext or an empty glucose list leads to a titled placeholder chart. A blinded
        /// patient gets a placeholder with the blinded title. Otherwise the readings between the
        /// two criteria, inclusive at both ends, are calculated and plotted. The wait cursor set at
        /// the start is cleared in the finally block, so it is removed even when a step throws.
        /// </summary>
        private void DoUpdatePatternChart(MainWindow.PatternTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            try
            {
                // A wait cursor is shown for the whole rebuild, because the chart and all the
                // calculators are filled synchronously on the UI thread.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // The requested window is recorded as the displayed view before any work starts,
                // so the tab reflects it even when no data is found.
                viewState.DateTimeStartView = dateTimeStartCriteria;
                viewState.DateTimeEndView = dateTimeEndCriteria;
                // The settings text starts empty and gains at most one resource title. It is
                // written back to DisplayedSettings on every branch.
                string settings = string.Empty;
                viewState.DisplayedSettings = settings;

                Chart chart = viewState.TheChart;

                // Series and strip lines from the previous run are removed first, so that the
                // series added below start from a known state.
                DoClearPatternChart(chart);

                // Gives the tab a new summary calculator, so statistics from an earlier window are
                // not mixed into this one.
                viewState.InitializeStatsCalculator();
                viewState.SummaryStats.Calculator.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                viewState.SummaryStats.Calculator.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;
                // The summary calculator works over the full glucose range. A stats pair for each
                // configured target, low and high range is added next to it.
                viewState.SummaryStats.Calculator.SensorCriteria.GlucoseRanges.Add(Program.GlucoseRangeAll);
                // A null entry in the range list is replaced by a default GlucoseRange, so every
                // position still gets a stats pair.
                foreach (GlucoseRange range in viewState.TargetLowHighRanges)
                {
                    viewState.SummaryStats.Calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(range ?? new GlucoseRange()));
                }
                // These results are reset here and only filled in on the paths that have data. In
                // the no-data cases DaysWithGlucose stays 0, and that also skips the
                // meters-per-day step at the end.
                viewState.DaysWithGlucose = 0.0;
                viewState.MetersPerDay = 0.0;
                // Fresh match lists are created for each run. The high and low match loops further
                // down only append to them.
                viewState.NighttimeLowPatternMatches = new List<PatternMatch>();
                viewState.DaytimeLowPatternMatches = new List<PatternMatch>();
                viewState.NighttimeHighPatternMatches = new List<PatternMatch>();
                viewState.DaytimeHighPatternMatches = new List<PatternMatch>();

                // use interval size to calculate max
                viewState.TheChart.ChartAreas["PatternHigh"].AxisY.Maximum = DoCalculateMaxPatternWeightFromViewSize(viewState.CurrentViewSize);
                // Both pattern areas get the same maximum, so their weighted sums are drawn on the
                // same vertical scale.
                viewState.TheChart.ChartAreas["PatternLow"].AxisY.Maximum = DoCalculateMaxPatternWeightFromViewSize(viewState.CurrentViewSize);

                // nighttime range
                if (patientContext != null)
                {
                    // The nighttime range is shaded only when there is a patient, because the
                    // range comes from the patient context.
                    ChartBuilder.ApplyNighttimeRangeToPatternChart(patientContext.NighttimeRange, viewState.TheChart);
                }

                // Start Pattern Calculations and Chart generation

                if (viewState.TargetLowHighRanges.Count > 0)
                {
                    // Use the OOR stripLine to indicate the target plus LGS and HGH ranges
                    GlucoseRange targetRange = viewState.TargetLowHighRanges[0];
                    // Index 0 is the target range, 1 the low and 2 the high; a list with fewer
                    // than three entries throws here.
                    GlucoseRange lowRange = viewState.TargetLowHighRanges[1];
                    GlucoseRange highRange = viewState.TargetLowHighRanges[2];

                    // The high band is drawn only if the high range has a lower bound. If its
                    // upper bound is NaN, 401 is used as the top, so a range of 250 to NaN gives a
                    // band 151 units tall.
                    if (highRange != null && !double.IsNaN(highRange.MinValueInclusive))
                    {
                        StripLine highStripLine = new StripLine();
                        // The range values are in mg/dL and are converted to mmol/L only for
                        // display. The (uint) cast drops any fraction before the conversion.
                        highStripLine.IntervalOffset = Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)highRange.MinValueInclusive, 2) : highRange.MinValueInclusive;
                        // The width is worked out in the stored units before any unit change, then
                        // converted on its own below. The offset and the width are each converted
                        // separately rather than converting the top edge.
                        highStripLine.StripWidth = (double.IsNaN(highRange.MaxValueInclusive) ? 401.0 : highRange.MaxValueInclusive) - highRange.MinValueInclusive;
                        if (Program.IsDisplayMMolUnits)
                        {
                            highStripLine.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(System.Convert.ToUInt32(highStripLine.StripWidth), 2);
                        }
                        highStripLine.BackColor = Color.FromArgb(150, Color.Gold);
                        highStripLine.BackGradientStyle = GradientStyle.TopBottom;
                        highStripLine.BackSecondaryColor = Color.White;
                        viewState.TheChart.ChartAreas["Default"].AxisY.StripLines.Add(highStripLine);
                    }

                    // The target band is always added when ranges exist. Its bounds are used
                    // directly with no NaN check, unlike the high and low bands.
                    StripLine targetStripLine = new StripLine();
                    targetStripLine.IntervalOffset = Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)targetRange.MinValueInclusive, 2) : targetRange.MinValueInclusive;
                    // A StripLine covers the Y values from IntervalOffset up to IntervalOffset
                    // plus StripWidth, so the width is max minus min. For example, a target of 70
                    // to 180 gives a band 110 units tall that starts at 70.
                    targetStripLine.StripWidth = targetRange.MaxValueInclusive - targetRange.MinValueInclusive;
                    if (Program.IsDisplayMMolUnits)
                    {
                        targetStripLine.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(System.Convert.ToUInt32(targetStripLine.StripWidth), 2);
                    }
                    targetStripLine.BackColor = Program.ColorGlucoseTarget;
                    targetStripLine.BorderColor = Color.Gray;
                    targetStripLine.BorderWidth = 0;
                    viewState.TheChart.ChartAreas["Default"].AxisY.StripLines.Add(targetStripLine);

                    // The low band needs an upper bound. A NaN lower bound is replaced by 39, so a
                    // low range of NaN to 70 gives a band from 39 with a width of 31.
                    if (lowRange != null && !double.IsNaN(lowRange.MaxValueInclusive))
                    {
                        StripLine pathologicalStripLine = new StripLine();
                        // cappedStart is the band's lower edge in stored units, and it is
                        // converted only when the display uses mmol/L.
                        double cappedStart = double.IsNaN(lowRange.MinValueInclusive) ? 39 : lowRange.MinValueInclusive;
                        pathologicalStripLine.IntervalOffset = Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)cappedStart, 2) : cappedStart;
                        pathologicalStripLine.StripWidth = lowRange.MaxValueInclusive - (double.IsNaN(lowRange.MinValueInclusive) ? 39 : lowRange.MinValueInclusive);
                        if (Program.IsDisplayMMolUnits)
                        {
                            pathologicalStripLine.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(System.Convert.ToUInt32(pathologicalStripLine.StripWidth), 2);
                        }
                        pathologicalStripLine.BackColor = Color.White;
                        pathologicalStripLine.BackGradientStyle = GradientStyle.TopBottom;
                        pathologicalStripLine.BackSecondaryColor = Color.FromArgb(200, Color.LightCoral);
                        viewState.TheChart.ChartAreas["Default"].AxisY.StripLines.Add(pathologicalStripLine);
                    }
                }

                // Readings are plotted only when a patient is selected and has glucose data. The
                // else branch at the end handles both missing cases with different titles.
                if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
                {
                    // The count of days with glucose is computed before the blinded check. The
                    // blinded path therefore still sets DaysWithGlucose, which can enable meters
                    // per day.
                    int countLogicalDaysWithReceiverData = Program.CountDaysWithGlucose(patientContext.GlucoseReadingsPerDay, dateTimeStartCriteria, dateTimeEndCriteria);

                    // For a blinded patient no calculators run and no readings are plotted. The
                    // chart shows only the blinded title and a placeholder point.
                    if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                    {
                        settings += Program.ResourceLookup(ResourceKeyTypes.PatternReport_BlindedTitle);
                        viewState.DisplayedSettings = settings;
                        viewState.TheChart.Titles["Default"].Text = settings;
                        DoFillInFakePointForPatternChart(viewState.TheChart);
                    }
                    else
                    {
                        // Setup calculatiors

                        string patientDisplayName = patientContext == null ? "?" : patientContext.SystemDisplayName;
                        // The title is formatted with the patient's display name. The "?" fallback
                        // in the line above only applies when the context is null.
                        viewState.TheChart.Titles["Default"].Text = Program.ResourceLookup(ResourceKeyTypes.PatternReport_PatternsTitleFormatString1, patientDisplayName);

                        // Three new calculators are created for this run. The high and low pattern
                        // calculators differ only in their glucose range and their weighted value
                        // map.
                        var hourlyCalculator = new HourlyCalculator();
                        var patternCalculatorHigh = new DailyPatternCalculator();
                        var patternCalculatorLow = new DailyPatternCalculator();

                        hourlyCalculator.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                        hourlyCalculator.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;
                        patternCalculatorHigh.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                        patternCalculatorHigh.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;

                        // The high pattern calculator takes list entry 2, and the low one below
                        // takes entry 1. A null entry falls back to a default GlucoseRange rather
                        // than leaving the calculator with no range.
                        if (viewState.TargetLowHighRanges[2] != null)
                        {
                            patternCalculatorHigh.SensorCriteria.GlucoseRanges.Add(viewState.TargetLowHighRanges[2]);
                        }
                        else
                        {
                            patternCalculatorHigh.SensorCriteria.GlucoseRanges.Add(new GlucoseRange());
                        }

                        // The weighted value map is scaled by the tab's high scale and high scaled
                        // maximum. That map drives the weighted sums plotted in the PatternHigh
                        // area.
                        patternCalculatorHigh.WeightedValueMap = PatternTools.ScalePatternMap(viewState.CurrentPatternMapHigh, viewState.PatternScaleHigh, viewState.PatternScaledMaxHigh);

                        patternCalculatorLow.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                        patternCalculatorLow.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;
                        if (viewState.TargetLowHighRanges[1] != null)
                        {
                            patternCalculatorLow.SensorCriteria.GlucoseRanges.Add(viewState.TargetLowHighRanges[1]);
                        }
                        else
                        {
                            patternCalculatorLow.SensorCriteria.GlucoseRanges.Add(new GlucoseRange());
                        }
                        // The low calculator gets its own scaled map from the low scale and the
                        // low scaled maximum, so the two areas can be tuned separately.
                        patternCalculatorLow.WeightedValueMap = PatternTools.ScalePatternMap(viewState.CurrentPatternMapLow, viewState.PatternScaleLow, viewState.PatternScaledMaxLow);

                        // The hourly calculator counts every reading in the window whatever its
                        // value, because it uses the all-glucose range.
                        hourlyCalculator.SensorCriteria.GlucoseRanges.Add(Program.GlucoseRangeAll);

                        viewState.DisplayedSettings = settings;

                        #region --- Iterate through days and calculate patterns ---

                        // Holds the in-window readings in their sorted order. This list, not the
                        // full patient list, is what gets drawn as daily series.
                        List<GlucoseData> filteredGlucoseData = new List<GlucoseData>();
                        foreach (GlucoseData data in patientContext.GlucoseDataListSorted)
                        {
                            // The loop relies on GlucoseDataListSorted being in ascending
                            // DisplayTime order. Readings before the start are skipped, and the
                            // first reading after the end stops the loop.
                            if (data.DisplayTime >= dateTimeStartCriteria)
                            {
                                if (data.DisplayTime <= dateTimeEndCriteria)
                                {
                                    hourlyCalculator.Add(data.DisplayTime, (double)data.Value);
                                    patternCalculatorHigh.Add(data.DisplayTime, data.Value);
                                    patternCalculatorLow.Add(data.DisplayTime, data.Value);
                                    viewState.SummaryStats.Calculator.Add(data.DisplayTime, (double)data.Value);
                                    // A reading is kept for plotting only when the hourly
                                    // calculator's running count differs from the filtered list's
                                    // size after the reading has been added. So plotting depends
                                    // on how that calculator counts readings.
                                    if (hourlyCalculator.SummaryStats.RunningCount != filteredGlucoseData.Count)
                                    {
                                        filteredGlucoseData.Add(data);
                                    }
                                }
                                else
                                {
                                    // Once one reading is past the end of the window, all later
                                    // ones are too in a sorted list, so the scan stops early.
                                    break;
                                }
                            }
                        }

                        // Calculate must run after every reading has been added and before
                        // IntervalStats and the pattern matches are read below.
                        hourlyCalculator.Calculate();
                        patternCalculatorHigh.Calculate();
                        patternCalculatorLow.Calculate();
                        viewState.SummaryStats.Calculator.Calculate();

                        // Counts the calendar days that got at least one plotted series. This
                        // count is passed to FindPatternMatches for both the high and the low
                        // matches.
                        int curDayCount = 0;

                        if (filteredGlucoseData.Count > 0)
                        {
                            // Every plotted X value is this fixed reference day plus the reading's
                            // time of day. That way all days overlap on one 24-hour axis.
                            DateTime newMidnight = new DateTime(2010, 01, 01);
                            DateTime newTime = filteredGlucoseData[0].DisplayTime;

                            // The walk starts on the calendar day of the first kept reading.
                            // maxTime is that day's upper bound, set by TimeOfDayRange.Midnight.
                            DateTime currentDate = newTime.Date;
                            DateTime maxTime = (currentDate + TimeOfDayRange.Midnight);

                            Series currentSeries = null;

                            // Plot all snaked glucoses
                            for (int j = 0; j < filteredGlucoseData.Count; j++)
                            {
                                GlucoseData data = filteredGlucoseData[j];

                                // A reading earlier than the current day is skipped, while a
                                // reading past maxTime moves the walk to the next day.
                                if (DateTime.Compare(data.DisplayTime, currentDate) < 0)
                                {
                                    continue;
                                }
                                else if (DateTime.Compare(data.DisplayTime, maxTime) <= 0)
                                {
                                    // A series is created lazily on the first reading of each day.
                                    // A day with no readings moves the walk forward but adds no
                                    // series and does not raise curDayCount.
                                    if (currentSeries == null)
                                    {
                                        currentSeries = new Series();
                                        // The series name uses the invariant culture and is unique
                                        // per date within one run. The legend text uses the
                                        // current culture for display.
                                        currentSeries.Name = currentDate.ToString("ddd M/dd", DateTimeFormatInfo.InvariantInfo);
                                        currentSeries.LegendText = currentDate.ToString("ddd MMM dd");
                                        currentSeries.ChartType = SeriesChartType.FastPoint;
                                        currentSeries.MarkerSize = 7;
                                        currentSeries.MarkerBorderColor = Color.Black;
                                        currentSeries.ToolTip = string.Format("{0}/{1} (#VAL)", currentDate.Month, currentDate.Day);
                                        currentSeries.ShadowOffset = 0;

                                        int dayofWeekNumber = 0;

                                        // DayOfWeek runs from Sunday as 0 to Saturday as 6. Each
                                        // value gets its own marker shape and colour, so days of
                                        // the week can be told apart on the overlaid chart.
                                        dayofWeekNumber = (int)currentDate.DayOfWeek;

                                        // Set Sunday 
                                        if (dayofWeekNumber == 0)
                                        {
                                            currentSeries.MarkerStyle = MarkerStyle.Diamond;
                                            currentSeries.MarkerColor = Color.Red;
                                        }

                                        // Set Monday 
                                        if (dayofWeekNumber == 1)
                                        {
                                            currentSeries.MarkerStyle = MarkerStyle.Circle;
                                            currentSeries.MarkerColor = Color.Yellow;
                                        }

                                        // Set Tuesday 
                                        if (dayofWeekNumber == 2)
                                        {
                                            currentSeries.MarkerStyle = MarkerStyle.Square;
                                            currentSeries.MarkerColor = Color.Orange;
                                        }

                                        // Set Wednesday 
                                        if (dayofWeekNumber == 3)
                                        {
                                            currentSeries.MarkerStyle = MarkerStyle.Triangle;
                                            currentSeries.MarkerColor = Color.LawnGreen;
                                        }

                                        // Set Thursday 
                                        if (dayofWeekNumber == 4)
                                        {
                                            currentSeries.MarkerStyle = MarkerStyle.Cross;
                                            currentSeries.MarkerColor = Color.Cyan;
                                        }

                                        // Set Friday 
                                        if (dayofWeekNumber == 5)
                                        {
                                            currentSeries.MarkerStyle = MarkerStyle.Star4;
                                            currentSeries.MarkerColor = Color.Fuchsia;
                                        }

                                        // Set Saturday 
                                        if (dayofWeekNumber == 6)
                                        {
                                            currentSeries.MarkerStyle = MarkerStyle.Star5;
                                            currentSeries.MarkerColor = Color.DodgerBlue;
                                        }




                                        // The series colour is set to the marker colour, so the
                                        // legend entry matches the markers.
                                        currentSeries.Color = currentSeries.MarkerColor;

                                        viewState.TheChart.Series.Add(currentSeries);

                                        // This is incremented once per new series, so it equals
                                        // the number of days that have points.
                                        curDayCount++;
                                    }


                                    // Only the time of day is carried over from the reading. For
                                    // example, a reading at 14:35 on any date is plotted at 14:35
                                    // on the reference day.
                                    DateTime midnightDate = new DateTime(newMidnight.Year, newMidnight.Month, newMidnight.Day);
                                    newTime = data.DisplayTime;
                                    DateTime dataDate = midnightDate + newTime.TimeOfDay;
                                    // The X value is an OLE Automation date, and Y is the reading
                                    // converted to mmol/L when that unit is shown.
                                    DataPoint dataP = new DataPoint(dataDate.ToOADate(), Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)data.Value, 2) : data.Value);

                                    // Readings that CommonTools classes as low or high get a
                                    // tooltip that names that state. All other points keep the
                                    // series tooltip, whose #VAL the chart replaces with the
                                    // point's value.
                                    if (CommonTools.IsLowGlucose((double)data.Value, false))
                                    {
                                        dataP.ToolTip = string.Format("{0}/{1} ({2})", currentDate.Month, currentDate.Day, Program.ResourceLookup(ResourceKeyTypes.Common_Low));
                                    }
                                    else if (CommonTools.IsHighGlucose((double)data.Value, false))
                                    {
                                        dataP.ToolTip = string.Format("{0}/{1} ({2})", currentDate.Month, currentDate.Day, Program.ResourceLookup(ResourceKeyTypes.Common_High));
                                    }


                                    currentSeries.Points.Add(dataP);
                                }
                                else
                                {
                                    // When a reading falls past the current day, the day's series
                                    // is closed and the window moves forward one day.
                                    currentSeries = null;
                                    currentDate += TimeSpan.FromDays(1);
                                    maxTime = (currentDate + TimeOfDayRange.Midnight);

                                    // Stepping j back makes the same reading be checked again
                                    // against the new day. Several empty days can be passed this
                                    // way before the reading lands in a series.
                                    j--;
                                }
                            }

                            #region --- Draw the snaked glucose sums for high --

                            // draw the cumulative calculator
                            DailyPatternCalculator patternCalculator = patternCalculatorHigh;
                            // The high area first gets one spline area of the calculator's
                            // weighted sums over the day. The match series are drawn on top of it.
                            Series seriesSumPatternHigh = new Series();
                            seriesSumPatternHigh.ChartArea = "PatternHigh";
                            seriesSumPatternHigh.Name = "SummaryHigh";
                            seriesSumPatternHigh.IsVisibleInLegend = false;
                            seriesSumPatternHigh.ChartType = SeriesChartType.SplineArea;
                            // A very low LineTension keeps the spline close to straight segments
                            // between the interval points.
                            seriesSumPatternHigh["LineTension"] = "0.01";
                            seriesSumPatternHigh.Color = Color.FromArgb(100, Program.ColorPatternHigh);
                            seriesSumPatternHigh["PointWidth"] = "1.0";
                            seriesSumPatternHigh.BorderWidth = 1;
                            seriesSumPatternHigh.BorderColor = Color.DarkGray;
                            viewState.TheChart.Series.Add(seriesSumPatternHigh);

                            // set the points
                            for (int intervalIndex = 0; intervalIndex < patternCalculator.IntervalStats.Count; intervalIndex++)
                            {
                                // Each interval is placed at its midpoint, assuming intervals five
                                // minutes wide. For example, index 12 maps to 62.5 minutes after
                                // midnight, which is 01:02:30.
                                DateTime dataDate = new DateTime(newMidnight.Year, newMidnight.Month, newMidnight.Day) + TimeSpan.FromMinutes(intervalIndex * 5 + 2.5);
                                DataPoint dataP = new DataPoint(dataDate.ToOADate(), patternCalculator.IntervalStats[intervalIndex].WeightedSum);
                                seriesSumPatternHigh.Points.Add(dataP);
                            }

                            // The false argument asks for high matches, and the low search below
                            // passes true. Both use the count of plotted days and the nighttime
                            // sensitivity.
                            List<PatternMatch> matches = PatternTools.FindPatternMatches(patternCalculator, curDayCount, false, viewState.Sensitivity, patientContext.NighttimeRange, viewState.NightimeHighSensitivity);

                            // Sorting by Volume and then reversing leaves the largest-volume
                            // matches first. The daytime and nighttime lists below keep that
                            // order.
                            matches.Sort(delegate(PatternMatch first, PatternMatch second)
                            {
                                return first.Volume.CompareTo(second.Volume);
                            });

                            matches.Reverse();


                            // A match is put in the nighttime or daytime list by its start time
                            // alone, even if it runs past the nighttime boundary.
                            foreach (PatternMatch match in matches)
                            {
                                bool inNighttimeRange = patientContext.NighttimeRange.IsTimeInRange(match.Range.MinTime);

                                if (inNighttimeRange)
                                {
                                    viewState.NighttimeHighPatternMatches.Add(match);
                                }
                                else
                                {
                                    viewState.DaytimeHighPatternMatches.Add(match);
                                }
                            }

                            if (matches.Count > 0)
                            {
                                // The points of every match are merged into one list, with empty
                                // points as separators. The list is then split into one filled
                                // series per run of real points.
                                List<DataPoint> matchPoints = new List<DataPoint>();
                                foreach (PatternMatch match in matches)
                                {
                                    // Matches with fewer than two interval points are left out of
                                    // the drawing, but they stay in the daytime and nighttime
                                    // lists.
                                    if (match.IntervalPoints.Count >= 2)
                                    {
                                        DataPoint prev = null;
                                        foreach (DataPoint point in match.IntervalPoints)
                                        {
                                            if (prev != null && prev.XValue > point.XValue)
                                            {
                                                DataPoint emptyPoint = new DataPoint(prev.XValue + 0.000001, 0);
                                                emptyPoint.IsEmpty = true;
                                                matchPoints.Add(emptyPoint);
                                            }
                                            matchPoints.Add(point);
                                        }

                                        // After each match, an empty point just past its last X
                                        // value marks where its run ends, so the next match does
                                        // not join onto it.
                                        DataPoint emptyPoint2 = new DataPoint(matchPoints.Last().XValue + 0.000001, 0);
                                        emptyPoint2.IsEmpty = true;
                                        matchPoints.Add(emptyPoint2);

                                    }
                                }



                                // Sorting by X puts the matches in time order while each empty
                                // marker stays right after the point it follows.
                                matchPoints.Sort(delegate(DataPoint first, DataPoint second)
                                {
                                    return first.XValue.CompareTo(second.XValue);
                                });



                                // A series is opened at the first real point after a gap and
                                // closed at each empty marker. Each contiguous match run becomes a
                                // separately filled area.
                                Series currentMatchSeries = null;
                                foreach (DataPoint point in matchPoints)
                                {
                                    if (currentMatchSeries == null && !point.IsEmpty)
                                    {
                                        currentMatchSeries = new Series();

                                        currentMatchSeries.ChartArea = "PatternHigh";
                                        // The current series count is appended to the name, which
                                        // keeps names unique because the count grows with every
                                        // series added.
                                        currentMatchSeries.Name = "PatternMatchHigh" + viewState.TheChart.Series.Count.ToString();
                                        currentMatchSeries.IsVisibleInLegend = false;

                                        currentMatchSeries.ChartType = SeriesChartType.SplineArea;
                                        currentMatchSeries["LineTension"] = "0.01";
                                        currentMatchSeries.Color = Color.FromArgb(140, Program.ColorPatternHigh);
                                        currentMatchSeries.BorderWidth = 1;
                                        currentMatchSeries.BorderColor = Program.ColorPatternHigh;

                                        // EmptyPointValue set to Zero makes any empty point in the
                                        // series drop to the baseline instead of being
                                        // interpolated.
                                        currentMatchSeries["EmptyPointValue"] = "Zero";
                                        currentMatchSeries.MarkerColor = Color.Black;
                                        currentMatchSeries.MarkerStyle = MarkerStyle.None;
                                        currentMatchSeries.MarkerSize = 3;
                                        viewState.TheChart.Series.Add(currentMatchSeries);
                                    }

                                    if (!point.IsEmpty)
                                    {
                                        currentMatchSeries.Points.Add(point);
                                    }
                                    else
                                    {
                                        // Clearing the reference makes the next real point start a
                                        // new series.
                                        currentMatchSeries = null;
                                    }
                                }

                            }

                            #endregion

                            #region --- Draw the snaked glucose sums for low ---

                            // draw the cumulative calculator
                            patternCalculator = patternCalculatorLow;
                            // The low area mirrors the high area's steps, using the low
                            // calculator, the PatternLow area and the low colour.
                            Series seriesSumPatternLow = new Series();
                            seriesSumPatternLow.ChartArea = "PatternLow";
                            seriesSumPatternLow.Name = "SummaryLow";
                            seriesSumPatternLow.IsVisibleInLegend = false;
                            seriesSumPatternLow.ChartType = SeriesChartType.SplineArea;
                            seriesSumPatternLow["LineTension"] = "0.01";
                            // The low summary fill has a lower alpha, 64, than the high summary,
                            // which has 100.
                            seriesSumPatternLow.Color = Color.FromArgb(64, Program.ColorPatternLow);
                            seriesSumPatternLow["PointWidth"] = "1.0";
                            seriesSumPatternLow.BorderWidth = 1;
                            seriesSumPatternLow.BorderColor = Color.DarkGray;
                            viewState.TheChart.Series.Add(seriesSumPatternLow);

                            // set the points
                            for (int intervalIndex = 0; intervalIndex < patternCalculator.IntervalStats.Count; intervalIndex++)
                            {
                                // The same midpoint placement is used as for high, so the low and
                                // high curves line up in time.
                                DateTime dataDate = new DateTime(newMidnight.Year, newMidnight.Month, newMidnight.Day) + TimeSpan.FromMinutes(intervalIndex * 5 + 2.5);
                                DataPoint dataP = new DataPoint(dataDate.ToOADate(), patternCalculator.IntervalStats[intervalIndex].WeightedSum);
                                seriesSumPatternLow.Points.Add(dataP);
                            }


                            // The true argument selects low matches. The sensitivity passed is the
                            // same nighttime sensitivity value used for the high matches.
                            List<PatternMatch> matchesLow = PatternTools.FindPatternMatches(patternCalculator, curDayCount, true, viewState.Sensitivity, patientContext.NighttimeRange, viewState.NightimeHighSensitivity);

                            matchesLow.Sort(delegate(PatternMatch first, PatternMatch second)
                            {
                                return first.Volume.CompareTo(second.Volume);
                            });

                            matchesLow.Reverse();

                            // The low matches are sorted into nighttime and daytime by their start
                            // time, the same way as the high matches.
                            foreach (PatternMatch match in matchesLow)
                            {
                                bool inNighttimeRange = patientContext.NighttimeRange.IsTimeInRange(match.Range.MinTime);

                                if (inNighttimeRange)
                                {
                                    viewState.NighttimeLowPatternMatches.Add(match);
                                }
                                else
                                {
                                    viewState.DaytimeLowPatternMatches.Add(match);
                                }
                            }

                            // Only matches with at least two interval points are drawn. They are
                            // split at empty markers into separate PatternLow series.
                            if (matchesLow.Count > 0)
                            {
                                List<DataPoint> matchPoints = new List<DataPoint>();
                                foreach (PatternMatch match in matchesLow)
                                {
                                    if (match.IntervalPoints.Count >= 2)
                                    {
                                        DataPoint prev = null;
                                        foreach (DataPoint point in match.IntervalPoints)
                                        {
                                            if (prev != null && prev.XValue > point.XValue)
                                            {
                                                DataPoint emptyPoint = new DataPoint(prev.XValue + 0.000001, 0);
                                                emptyPoint.IsEmpty = true;
                                                matchPoints.Add(emptyPoint);
                                            }
                                            matchPoints.Add(point);
                                        }

                                        DataPoint emptyPoint2 = new DataPoint(matchPoints.Last().XValue + 0.000001, 0);
                                        emptyPoint2.IsEmpty = true;
                                        matchPoints.Add(emptyPoint2);

                                    }
                                }



                                // Sorting by X keeps each empty separator right after its match's
                                // last point.
                                matchPoints.Sort(delegate(DataPoint first, DataPoint second)
                                {
                                    return first.XValue.CompareTo(second.XValue);
                                });


                                // Series are opened at the start of each run and closed at each
                                // empty marker, as in the high area.
                                Series currentMatchSeries = null;
                                foreach (DataPoint point in matchPoints)
                                {
                                    if (currentMatchSeries == null && !point.IsEmpty)
                                    {
                                        currentMatchSeries = new Series();

                                        currentMatchSeries.ChartArea = "PatternLow";
                                        currentMatchSeries.Name = "PatternMatchLow" + viewState.TheChart.Series.Count.ToString();
                                        currentMatchSeries.IsVisibleInLegend = false;

                                        currentMatchSeries.ChartType = SeriesChartType.SplineArea;
                                        currentMatchSeries["LineTension"] = "0.01";
                                        currentMatchSeries.Color = Color.FromArgb(140, Program.ColorPatternLow);
                                        currentMatchSeries.BorderWidth = 1;
                                        currentMatchSeries.BorderColor = Program.ColorPatternLow;

                                        currentMatchSeries["EmptyPointValue"] = "Zero";
                                        currentMatchSeries.MarkerColor = Color.Black;
                                        currentMatchSeries.MarkerStyle = MarkerStyle.None;
                                        currentMatchSeries.MarkerSize = 3;
                                        viewState.TheChart.Series.Add(currentMatchSeries);
                                    }

                                    if (!point.IsEmpty)
                                    {
                                        currentMatchSeries.Points.Add(point);
                                    }
                                    else
                                    {
                                        currentMatchSeries = null;
                                    }
                                }

                            }


                            #endregion

                            // The settings text is still empty on this path, because only the
                            // blinded and no-data branches add to it.
                            viewState.DisplayedSettings = settings;
                        }
                        else
                        {
                            // When no reading survives the filter, a placeholder point is added
                            // instead of empty series.
                            DoFillInFakePointForPatternChart(viewState.TheChart);
                        }

                        #endregion
                    }

                    // This is set for both the blinded and the calculated paths. It is the divisor
                    // for meters per day below.
                    viewState.DaysWithGlucose = countLogicalDaysWithReceiverData;
                }
                else
                {
                    // The no-patient and no-data cases clear every series, then pick a title that
                    // says which case applies.
                    viewState.TheChart.Series.Clear();
                    if (patientContext == null)
                    {
                        settings += Program.ResourceLookup(ResourceKeyTypes.PatternReport_NoPatientSelectedTitle);
                    }
                    else
                    {
                        settings += Program.ResourceLookup(ResourceKeyTypes.PatternReport_NoReceiverDataTitle);
                    }
                    viewState.TheChart.Titles["Default"].Text = settings;
                    DoFillInFakePointForHourlyTrendChart(viewState.TheChart);
                    viewState.DisplayedSettings = settings;
                }

                // calculate meters per day stat
                if (patientContext != null && patientContext.MeterDataList.Count > 0 && viewState.DaysWithGlucose > 0)
                {
                    // Meter readings are counted in the same inclusive window. The meter list is
                    // scanned in full, with no early stop, so it does not need to be sorted.
                    int countMeterReadings = 0;
                    foreach (MeterData meterData in patientContext.MeterDataList)
                    {
                        // Both ends of the window are inclusive, matching the glucose filter.
                        if (meterData.DisplayTime >= dateTimeStartCriteria && meterData.DisplayTime <= dateTimeEndCriteria)
                        {
                            countMeterReadings++;
                        }
                    }

                    // Meter readings are averaged over the days that have glucose, not over the
                    // window's length. For example, 42 readings over 14 such days gives 3.0.
                    viewState.MetersPerDay = (double)countMeterReadings / viewState.DaysWithGlucose;
                }
            }
            finally
            {
                // Clearing the override gives the normal cursor back on every exit, including when
                // an exception is thrown.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
        #endregion
    }
}
