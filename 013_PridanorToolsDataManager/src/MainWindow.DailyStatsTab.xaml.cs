/*
 * Builds the glucose distribution histogram and runs the Daily Statistics tab of the main window.
 * For the histogram, per-range percentages are calculated either for the whole day or for one
 * time-of-day range and cached per index in the view state. They are drawn as bars with target,
 * low and high strip lines mapped onto the X2 axis, and the Y2 axis maximum is stepped from the
 * largest bar. The Daily Statistics controls (range slider, view size list, pie chart and empty
 * day toggles) each update m_dailyStatsState and then call DoUpdateDailyStatistics, which
 * recalculates for a date window and rebinds the grid. During a thumb drag, a timer tick
 * recalculates without committing the window. The report buttons mail-merge an embedded Word
 * template with headers, settings and one row per day into a temporary file, which is then opened
 * or printed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Aspose.Words;
using Aspose.Words.Reporting;
using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.FileTransfer;

using WinForms = System.Windows.Forms;
using DataSet = System.Data.DataSet;

using System.Data;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        #region private functions

        #region HistogramChart
        /// <summary>
        /// Fills the distribution histogram for the time-of-day slot chosen in viewState. Index 0
        /// means the whole day, and index k means entry k-1 of TimesOfTheDayWithGlucoseRangesStats,
        /// so valid indexes run from 0 to Count inclusive. Calculators are cached per index in
        /// HistogramStatsCache, and a cached one is reused whatever dates are passed in, so new
        /// date arguments only take effect for a slot that is empty. Exceptions are not caught
        /// here; they propagate to the caller after the finally block restores the cursor.
        /// </summary>
        private void DoUpdateHistogramChart(GlucoseDistributionTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            try
            {
                // The wait cursor goes up before any calculation, and the finally block clears it
                // even when a calculation throws.
                Mouse.OverrideCursor = Cursors.Wait;
                var selectedIndex = viewState.CurrentTimeOfTheDayIndex;
                // With three time-of-day ranges, indexes 0 to 3 pass and 4 is rejected. A missing
                // patient or a blinded patient also gets an empty chart rather than bars.
                if (patientContext == null
                    || Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded)
                    || !(selectedIndex >= 0 && selectedIndex <= viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats.Count)
                    )
                {
                    DoEmptyDistributionHistogramChart(viewState, patientContext);
                }
                else
                {
                    // Whole-day branch: no time-of-day criterion is added, so every reading inside
                    // the date window and on a selected weekday is counted.
                    if (selectedIndex == 0)
                    {
                        var calculator = new GlucoseRangesCalculator();
                        calculator.CalculateSummaryStatsForAnyMatch = false;
                        // The cache slot must both exist and hold a calculator. When it does, the
                        // calculator created just above is discarded and the cached results are
                        // used without recalculating.
                        if ((selectedIndex < viewState.HistogramStatsCache.Count)
                            && (viewState.HistogramStatsCache[selectedIndex] != null)
                            )
                        {
                            calculator = viewState.HistogramStatsCache[selectedIndex];
                        }
                        else
                        {
                            // Readings are filtered by the date window and by the selected days of
                            // the week, converted from m_currentDaysOfTheWeek to system DayOfWeek
                            // values.
                            calculator.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                            calculator.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;
                            calculator.SensorCriteria.DaysOfTheWeek = GlobalizationUtils.GetSystemDayOfWeek(m_currentDaysOfTheWeek);
                            // One stats pair is added per histogram range, in HistogramRanges
                            // order, which later becomes the left-to-right order of the bars.
                            foreach (var range in viewState.HistogramRanges)
                            {
                                calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(range));
                            }
                            // Every sorted reading is offered by display time, and the criteria
                            // decide which ones count. Calculate must run after all readings are
                            // added and before any stats are read.
                            foreach (var data in patientContext.GlucoseDataListSorted)
                            {
                                calculator.Add(data.DisplayTime, data.Value);
                            }

                            calculator.Calculate();
                            // The result is stored only into a slot that already exists. The cache
                            // list is never grown here, so an index beyond its length is
                            // recalculated on every call.
                            if (selectedIndex < viewState.HistogramStatsCache.Count)
                            {
                                viewState.HistogramStatsCache[selectedIndex] = calculator;
                            }
                        }
                        
                        // The stats are collected in range order so that each bar lines up with
                        // its range.
                        var statList = new List<SensorStats>();
                        foreach (var pair in calculator.GlucoseRangeStats)
                        {
                            statList.Add(pair.Stats);
                        }
                        DoUpdateHistogramTitleAndStats(viewState, patientContext, Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_AllDayTotals), statList);
                    }
                    else
                    {
                        var calculator = new GlucoseRangesCalculator();
                        calculator.CalculateSummaryStatsForAnyMatch = false;
                        // The title is the display text of the selected time-of-day range. It
                        // stands where the all-day label is used in the other branch.
                        var title = viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats[selectedIndex - 1].Range.Display;
                        if ((selectedIndex < viewState.HistogramStatsCache.Count)
                            && (viewState.HistogramStatsCache[selectedIndex] != null)
                            )
                        {
                            calculator = viewState.HistogramStatsCache[selectedIndex];
                        }
                        else
                        {
                            calculator.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                            calculator.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;
                            calculator.SensorCriteria.DaysOfTheWeek = GlobalizationUtils.GetSystemDayOfWeek(m_currentDaysOfTheWeek);
                            // This is the only difference from the whole-day branch: the selected
                            // time-of-day range becomes a criterion, so only readings in that part
                            // of each day are counted.
                            calculator.SensorCriteria.TimesOfTheDay.Add(viewState.TimesOfTheDayGlucoseCalculator.TimesOfTheDayWithGlucoseRangesStats[selectedIndex - 1].Range);
                            foreach (var range in viewState.HistogramRanges)
                            {
                                calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(range));
                            }
                            foreach (var data in patientContext.GlucoseDataListSorted)
                            {
                                calculator.Add(data.DisplayTime, data.Value);
                            }
                            calculator.Calculate();

                            if (selectedIndex < viewState.HistogramStatsCache.Count)
                            {
                                viewState.HistogramStatsCache[selectedIndex] = calculator;
                            }
                        }
                        
                        var statList = new List<SensorStats>();
                        foreach (var pair in calculator.GlucoseRangeStats)
                        {
                            statList.Add(pair.Stats);
                        }
                        DoUpdateHistogramTitleAndStats(viewState, patientContext, title, statList);
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Clears the chart, then draws one bar per stat along with the title, the strip lines and
        /// the Y2 axis maximum. If stats is empty, only the clearing happens and the chart keeps
        /// whatever DoEmptyDistributionHistogramChart leaves.
        /// </summary>
        private void DoUpdateHistogramTitleAndStats(GlucoseDistributionTabState viewState, PatientContext patientContext, string title, List<SensorStats> stats)
        {
            DoEmptyDistributionHistogramChart(viewState, patientContext);

            if (stats.Count > 0)
            {
                int index = 0;
                // When every percentage is zero, for example when no readings matched, the zero
                // bars are still added with tooltips instead of being hidden individually.
                bool isAllEmpty = stats.TrueForAll(stat => stat.PercentageOfTotal == 0);
                double histogramMax = 0;
                foreach (var stat in stats)
                {
                    // The fraction is turned into a percent and rounded. For example, 0.0555555
                    // with a precision of 2 becomes 5.56.
                    var value = Math.Round(stat.PercentageOfTotal * 100, Program.StatsPrecision);

                    // capture largest percentage value so we can properly position our max line
                    histogramMax = Math.Max(histogramMax, value);

                    // An X of index + 0.5 centres each bar in its unit-wide slot, so the first bar
                    // sits at 0.5 and the third at 2.5.
                    var dataPoint = new DataPoint(index + 0.5, value);

                    // if the stats object contains all empty values (used when no data is available), do not match these empty stats with the min range
                    if (!isAllEmpty && dataPoint.YValues[0] == 0)
                    {
                        // A zero bar among non-zero ones is marked empty, so it draws nothing and
                        // gets no tooltip.
                        dataPoint.IsEmpty = true;
                    }
                    else
                    {
                        // display this in the tool tip format "40 out of 720 readings (5.555555556%)"
                        dataPoint.ToolTip = String.Format(m_toolTipNofMFormatString2, stat.Count, stat.TotalCount);
                    }
                    // Points are appended in stats order to the "Glucose" series, which was
                    // cleared at the start of this method.
                    viewState.TheChart.Series["Glucose"].Points.Add(dataPoint);
                    ++index;
                }

                // The reading count in the title comes from the first stat's TotalCount. The
                // all-day label or the time-of-day range display follows it.
                viewState.TheChart.Titles["Default"].Text = String.Format("{0} - {1} {2} {3}", 
                    Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseDistribution), 
                    Program.ResourceLookup(ResourceKeyTypes.GlucoseDistributionChart_Readings),
                    stats[0].TotalCount,
                    title);

                // TargetLowHighRanges must hold at least three entries. Entries 0, 1 and 2 get the
                // target, low and high colours and hatches, and a null entry is skipped.
                DoAddStripLineToHistogram(viewState.TheChart, viewState.TargetLowHighRanges[0], Program.ColorGlucoseTargetLight, ChartHatchStyle.None);
                DoAddStripLineToHistogram(viewState.TheChart, viewState.TargetLowHighRanges[1], Program.ColorGlucoseTargetLow, ChartHatchStyle.Trellis);
                DoAddStripLineToHistogram(viewState.TheChart, viewState.TargetLowHighRanges[2], Program.ColorGlucoseTargetHigh, ChartHatchStyle.LightUpwardDiagonal);

                // Update Y Axis Max Value based on Histogram Data.
                //  max value 0 - 25%    : 25
                //  max value 25 - 50%   : 50
                //  max value 50 - 75%   : 75
                //  max value 75 - 100%  : 100
                if (histogramMax < 25)
                {
                    // Each bound is an exclusive upper limit. A histogramMax of exactly 25 falls
                    // to the next step and gets 50, 74.9 gets 75, and 75 or more gets 100.
                    viewState.TheChart.ChartAreas["Default"].AxisY2.Maximum = 25;
                }
                else if (histogramMax < 50)
                {
                    viewState.TheChart.ChartAreas["Default"].AxisY2.Maximum = 50;
                }
                else if (histogramMax < 75)
                {
                    viewState.TheChart.ChartAreas["Default"].AxisY2.Maximum = 75;
                }
                else
                {
                    viewState.TheChart.ChartAreas["Default"].AxisY2.Maximum = 100;
                }

                // chart recalculation
                viewState.TheChart.ChartAreas["Default"].RecalculateAxesScale();

            #region Debug(Global)
                // This block runs only when the GenerateValidationData app setting equals the
                // literal compared below. It writes the time-of-day stats and every non-null
                // cached histogram calculator into one formatted XML file. If either source is
                // null, nothing is written.
                var strGenerateValidationData = System.Configuration.ConfigurationManager.AppSettings.Get("GenerateValidationData");
                if (!string.IsNullOrEmpty(strGenerateValidationData) && strGenerateValidationData == "47")
                {
                    var doc = new XmlDocument();
                    if (viewState.TimesOfTheDayGlucoseCalculator != null
                        && viewState.HistogramStatsCache != null)
                    {
                        // The root PieHistoStats holds a PieStats child and a HistoStats child.
                        // Cached calculators appear under HistoStats in index order, and empty
                        // slots are left out.
                        var wholeXml = new XObject("PieHistoStats", doc);
                        doc.AppendChild(wholeXml.Element);

                        var pieStatsXml = new XObject("PieStats", doc);
                        wholeXml.AppendChild(pieStatsXml);
                        var tod = viewState.TimesOfTheDayGlucoseCalculator.ToXml(doc);
                        pieStatsXml.Element.AppendChild(tod);

                        var histoStatsXml = new XObject("HistoStats", doc);
                        wholeXml.AppendChild(histoStatsXml);
                        foreach (var histoStat in viewState.HistogramStatsCache)
                        {
                            if (histoStat != null)
                            {
                                var histoStatXml = histoStat.ToXml(doc);
                                histoStatsXml.Element.AppendChild(histoStatXml);
                            }
                        }
                        FileUtils.WriteTextFile("C:\\PieHistoStatsRaw(Global).xml", CommonTools.FormatXml(wholeXml.Element.OuterXml));
                    }
                }                
            #endregion Debug
            }
        }

        /// <summary>
        /// give a glucose range, this function will add a strip line with the range values
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="range"></param>
        private void DoAddStripLineToHistogram(Chart chart, GlucoseRange range, Color color, ChartHatchStyle hatchStyle)
        {
            // A null range adds no strip line, so a missing target, low or high range leaves no
            // band.
            if (range != null)
            {
                var stripLine = new StripLine();
                stripLine.BackColor = color;
                stripLine.BackHatchStyle = hatchStyle;
                // Both ends of the range go through the same glucose-to-axis mapping. For a range
                // of 70 to 180, the offset is 93.865 and the width is 196.47 - 93.865 = 102.605.
                var startStrip = DoCalculateLinearFitOnAxisX2(range.MinValue);
                var endStrip = DoCalculateLinearFitOnAxisX2(range.MaxValue);
                stripLine.IntervalOffset = startStrip;
                stripLine.StripWidth = endStrip - startStrip;
                chart.ChartAreas["Default"].AxisX2.StripLines.Add(stripLine);
            }
        }

        /// <summary>
        /// Maps a glucose value to an AxisX2 position using three pieces. Inputs at or below 39 are
        /// clamped to 39, inputs up to 70 use slope 1.7739, and inputs above 70 use slope 0.9281.
        /// For example, 50 maps to 58.387 and 100 maps to 122.222.
        /// </summary>
        private double DoCalculateLinearFitOnAxisX2(double input)
        {
            // y = mx + c
            double rangeValue = input;
            if (input <= 39)
            {
                rangeValue = 39;
            }
            else if (input <= 70)
            {
                rangeValue = (1.7739 * input) - 30.308;
            }
            else
            {
                rangeValue = 0.9281 * input + 29.412;
            }

            return rangeValue;
        }
        #endregion HistogramChart

        #region Daily Stats

        // Other DailyStats functions are in partials for specific function

        private void DoUpdateDailyStatsTab()
        {
            // The Print and View report buttons are enabled only while a global patient context is
            // loaded.
            bool isEnabled = false;
            if (Program.GlobalPatientContext != null)
            {
                isEnabled = true;
            }

            m_ctrlDailyStatsPrintReport.IsEnabled = isEnabled;
            m_ctrlDailyStatsViewReport.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Runs on each drag timer tick and recalculates the statistics for the dragged slider
        /// position. It acts at most once per distinct index, so a thumb resting on one day causes
        /// no repeated recalculation. The window is computed locally and passed straight to
        /// DoUpdateDailyStatistics, and the stored criteria in m_dailyStatsState stay unchanged
        /// until the scroll ends.
        /// </summary>
        private void m_idleDragUpdateDailyStats_Tick(object sender, EventArgs e)
        {
            try
            {
                // The tick does nothing before load, while the timer is stopped, or while
                // CurrentDragIndex is -1, which is the value the scroll handler sets when a drag
                // is committed.
                if (m_isLoaded
                    && m_idleDragUpdateDailyStats != null
                    && m_idleDragUpdateDailyStats.IsEnabled
                    && m_dailyStatsState.CurrentDragIndex >= 0
                    )
                {
                    var index = m_dailyStatsState.CurrentDragIndex;
                    if (index >= 0 && index != m_dailyStatsState.PreviousDragIndex)
                    {
                        // The index is recorded before recalculating, so a later tick at the same
                        // index is skipped even if this recalculation throws.
                        m_dailyStatsState.PreviousDragIndex = index;

                        // The window end counts back from the last day in the database. With
                        // LastDateIndex 100 and index 97, the end is EndOfDatabase.Date + Midnight
                        // minus three days.
                        var endDateInclusive = m_dailyStatsState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_dailyStatsState.LastDateIndex - index);

                        // since the end range is inclusive, add 1 tick back when figuring out the start range
                        var startDateInclusive = endDateInclusive - TimeSpan.FromDays(m_dailyStatsState.CurrentViewSize) + TimeSpan.FromTicks(1);

                        // With CurrentViewSize 7, the window covers seven days ending at
                        // endDateInclusive, with both ends included.
                        DoUpdateDailyStatistics(startDateInclusive, endDateInclusive);
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception is logged synchronously and only its message is shown. The
                // timer is left running, so later ticks still try again.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handles slider scroll events. Every event type other than ThumbTrack commits the new
        /// position and recalculates. ThumbTrack only hands the popup, its text, the thumb and the
        /// drag timer to DoUpdateScrollingPopupDate.
        /// </summary>
        private void m_ctrlDailyStatsDaysRangeSlider_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            try
            {
                switch (e.ScrollEventType)
                {
                    case System.Windows.Controls.Primitives.ScrollEventType.EndScroll:
                    case System.Windows.Controls.Primitives.ScrollEventType.First:
                    case System.Windows.Controls.Primitives.ScrollEventType.LargeDecrement:
                    case System.Windows.Controls.Primitives.ScrollEventType.LargeIncrement:
                    case System.Windows.Controls.Primitives.ScrollEventType.Last:
                    case System.Windows.Controls.Primitives.ScrollEventType.SmallDecrement:
                    case System.Windows.Controls.Primitives.ScrollEventType.SmallIncrement:
                    case System.Windows.Controls.Primitives.ScrollEventType.ThumbPosition:
                        // The drag indices are reset to -1 and the timer stopped before
                        // committing, so a pending tick cannot recalculate for a stale drag
                        // position afterwards.
                        m_dailyStatsState.CurrentDragIndex = -1;
                        m_dailyStatsState.PreviousDragIndex = -1;
                        m_idleDragUpdateDailyStats.IsEnabled = false;

                        // NewValue is floored to a whole day index, so 42.7 becomes 42. The slider
                        // is then snapped back to that integer below.
                        m_dailyStatsState.CurrentDateIndex = Convert.ToInt32(Math.Floor(e.NewValue));

                        // This uses the same formula as the drag tick, but stores the result in
                        // the state. Later refreshes from view size changes, checkbox toggles and
                        // the report therefore use this window.
                        m_dailyStatsState.DateTimeEndCriteria = m_dailyStatsState.EndOfDatabase.Date
                                                            + TimeOfDayRange.Midnight
                                                            - TimeSpan.FromDays(m_dailyStatsState.LastDateIndex - m_dailyStatsState.CurrentDateIndex);

                        m_dailyStatsState.DateTimeStartCriteria = m_dailyStatsState.DateTimeEndCriteria
                                                            - TimeSpan.FromDays(m_dailyStatsState.CurrentViewSize)
                                                            + TimeSpan.FromTicks(1);


                        m_ctrlDailyStatsDaysRangeSlider.Value = m_dailyStatsState.CurrentDateIndex;
                        // The tooltip shows the committed window in the short date format.
                        m_ctrlDailyStatsDaysRangeSlider.ToolTip = String.Format("{0} - {1}", m_dailyStatsState.DateTimeStartCriteria.ToShortDateString(), m_dailyStatsState.DateTimeEndCriteria.ToShortDateString());

                        // The drag popup is closed before the recalculation, so it does not stay
                        // open after the scroll is committed.
                        m_ctrlDailyStatsPopupDate.IsOpen = false;
                        DoUpdateDailyStatistics();
                        break;
                    case System.Windows.Controls.Primitives.ScrollEventType.ThumbTrack:
                        var viewState = m_dailyStatsState;
                        var popupDate = m_ctrlDailyStatsPopupDate;
                        var popupDateText = m_ctrlDailyStatsPopupDateText;
                        var rangeScrollBar = m_ctrlDailyStatsDaysRangeSlider;
                        // The thumb is looked up by the element name "CTRL_ScrollThumb" inside the
                        // scroll bar.
                        var rangeThumb = ClientTools.GetFrameworkElementByName<System.Windows.Controls.Primitives.Thumb>(rangeScrollBar, "CTRL_ScrollThumb");
                        var dispatcherTimer = m_idleDragUpdateDailyStats;
                        DoUpdateScrollingPopupDate(e, viewState, popupDate, popupDateText, rangeThumb, dispatcherTimer);
                        break;
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Changing the view size keeps CurrentDateIndex, so the end date stays fixed and only the
        /// start moves. Going from 7 to 14 days extends the window one week earlier. Events before
        /// load, with nothing selected, or reselecting the current size are ignored.
        /// </summary>
        private void m_ctrlDailyStatsViewSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (m_isLoaded && m_ctrlDailyStatsViewSize.SelectedItem != null)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // SelectedItem goes through Convert.ToInt32, so the list items must be numbers
                    // or numeric strings.
                    var viewSize = Convert.ToInt32(m_ctrlDailyStatsViewSize.SelectedItem);
                    if (viewSize != m_dailyStatsState.CurrentViewSize)
                    {
                        m_dailyStatsState.CurrentViewSize = viewSize;

                        m_dailyStatsState.DateTimeEndCriteria = m_dailyStatsState.EndOfDatabase.Date
                                                                + TimeOfDayRange.Midnight
                                                                - TimeSpan.FromDays(m_dailyStatsState.LastDateIndex - m_dailyStatsState.CurrentDateIndex);

                        // since the end range is inclusive, add 1 tick back when figuring out the start range
                        m_dailyStatsState.DateTimeStartCriteria = m_dailyStatsState.DateTimeEndCriteria
                                                                  - TimeSpan.FromDays(m_dailyStatsState.CurrentViewSize)
                                                                  + TimeSpan.FromTicks(1);


                        // The slider is updated from the new state before the statistics are
                        // refreshed.
                        DoUpdateDaysRangeSliderValues(m_ctrlDailyStatsDaysRangeSlider, m_dailyStatsState);
                        DoUpdateDailyStatistics();
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Print and View share one path; the flag only selects the Print or Open verb used on the
        /// generated file.
        /// </summary>
        private void m_ctrlDailyStatsPrintReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleDailyStatsPrintReport(true);
        }

        private void m_ctrlDailyStatsViewReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleDailyStatsPrintReport(false);
        }

        /// <summary>
        /// The toggle only sets the flag and refreshes. DoUpdateDailyStatistics then hides or
        /// restores the grid's first column to match. Events raised before m_isLoaded is set are
        /// ignored.
        /// </summary>
        private void m_ctrlDailyStatsIsDisplayPieCharts_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    m_dailyStatsState.IsDisplayPieCharts = true;
                    DoUpdateDailyStatistics();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlDailyStatsIsDisplayPieCharts_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    m_dailyStatsState.IsDisplayPieCharts = false;
                    DoUpdateDailyStatistics();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as the pie chart toggles: set IsDisplayEmptyDays, then refresh
        /// the statistics, but only after load.
        /// </summary>
        private void m_ctrlDailyStatsIsDisplayEmptyDays_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    m_dailyStatsState.IsDisplayEmptyDays = true;
                    DoUpdateDailyStatistics();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlDailyStatsIsDisplayEmptyDays_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    m_dailyStatsState.IsDisplayEmptyDays = false;
                    DoUpdateDailyStatistics();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// true prints the report and false opens it. A PridaNorException is shown to the user as a
        /// message, and any other exception goes to the unhandled exception message.
        /// </summary>
        private void DoHandleDailyStatsPrintReport(bool isDirectToPrinter)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Generate the report Word/Aspose document
                var filePath = DoGenerateDailyStatsReport(m_dailyStatsState, Program.GlobalPatientContext);

                // Nothing is started if generation returned an empty path or the file is not on
                // disk. Otherwise the file goes to DoStartProcessOnFile with the chosen verb.
                if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    DoStartProcessOnFile(filePath, isDirectToPrinter ? "Print" : "Open");
                }
            }
            catch (PridaNorException ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageWindow.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Generates the Daily Statistics report (Word) file for export or printing.
        /// Called when user clicks View/Print Report in statistics page
        /// </summary>
        /// <param name="viewState">The Daily Stats view state with statistics to be printed/viewed</param>
        /// <param name="patientContext">The patient context with patient name</param>
        /// <returns></returns>
        private string DoGenerateDailyStatsReport(ChartDisplayViewState viewState, PatientContext patientContext)
        {
            // Each report gets a new GUID-based name in the temporary folder, so one report never
            // overwrites another.
            string strFileName = string.Format("{0}_temp.doc", CommonTools.ConvertToString(Guid.NewGuid()));
            var tempFilePath = Path.Combine(Program.TemporaryFolderPath, strFileName);
            // The template is read from an embedded resource. A null stream skips straight to the
            // exception at the end of the method.
            var reportTemplateStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateDailyStats.doc");

            if (reportTemplateStream != null)
            {
                Document doc = null;
                Aspose.Words.License license = new Aspose.Words.License();
                // The license is applied before the template is loaded, and this happens on every
                // report.
                license.SetLicense("Aspose.Words.lic");
                // The Document constructor reads the stream, and the using block then disposes of
                // the stream once loading is done.
                using (reportTemplateStream)
                {
                    doc = new Document(reportTemplateStream);
                }

                // Generate merge fields + values
                var fieldNames = new List<string>();
                // fieldNames and fieldValues are parallel lists that Execute pairs by position, so
                // every name must be added together with its value.
                var fieldValues = new List<string>();
                fieldNames.Add("Header_TargetChart");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_TargetChart));

                fieldNames.Add("Header_Date");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Date));

                fieldNames.Add("Header_PercentInTarget");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentInTarget));

                fieldNames.Add("Header_PercentInLow");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentInLow));

                fieldNames.Add("Header_PercentInHigh");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_PercentInHigh));

                fieldNames.Add("Header_Count");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_NumberOfReadings));
                
                fieldNames.Add("Header_MinValue");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Min));

                fieldNames.Add("Header_Mean");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Mean));

                fieldNames.Add("Header_Max");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Max));

                fieldNames.Add("Header_SD");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStandardDeviation));

                fieldNames.Add("Header_Quartile25");
                // The quartile headers are built from a number and the current culture's percent
                // symbol, for example "25%" under en-US.
                fieldValues.Add(Convert.ToString(25) + NumberFormatInfo.CurrentInfo.PercentSymbol);

                fieldNames.Add("Header_Median");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Median));

                fieldNames.Add("Header_Quartile75");
                fieldValues.Add(Convert.ToString(75) + NumberFormatInfo.CurrentInfo.PercentSymbol);

                fieldNames.Add("Header_IQR");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfInterQuartileRange));

                fieldNames.Add("Header_EstimatedStandardDeviation");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfEstimatedStandardDeviation));

                fieldNames.Add("Header_SEOfMean");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStandardErrorOfMean));

                fieldNames.Add("Header_PercentCoVar");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfPercentageCoefficientOfVariation));

                fieldNames.Add("Confidential");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));

                fieldNames.Add("ReportDateTime");
                // The report time is local time in the current culture's default format.
                fieldValues.Add(DateTime.Now.ToString());

                fieldNames.Add("PatientDisplay");
                fieldValues.Add(patientContext.SystemDisplayName);

                fieldNames.Add("DisplayedSettings");
                fieldValues.Add(viewState.DisplayedSettings);

                fieldNames.Add("DailyStatsReportTitle");
                fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_DailyStatistics));

                // An unset criterion prints as empty text, so with neither set the field reads " -
                // ". Otherwise each date uses the short date pattern "d".
                var dateTime1 = viewState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? String.Empty : viewState.DateTimeStartCriteria.ToString("d");
                var dateTime2 = viewState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? String.Empty : viewState.DateTimeEndCriteria.ToString("d");
                fieldNames.Add("DailyStatsDatesSelected");
                fieldValues.Add(String.Format("{0} - {1}", dateTime1, dateTime2));

                // This first pass fills the single-value fields outside any region.
                doc.MailMerge.Execute(fieldNames.ToArray(), fieldValues.ToArray());

                // viewState must be a DailyStatsTabState, since both the dataset and the image
                // handler come from it. The region merge runs only when at least one table was
                // produced.
                DataSet dsWordReceipt = DoCreateDataSetForDailyStats(viewState as DailyStatsTabState);
                bool bResetCurrentCultureToUS = false;
                if ((dsWordReceipt != null) && (dsWordReceipt.Tables.Count > 0))
                {
                    //Workaround for an Aspose exception during report generation with the Turkish culture
                    if (WinForms.Application.CurrentCulture.LCID == 1055)  //(tr-TR)
                    {
                        WinForms.Application.CurrentCulture = new CultureInfo(1033);   //(en-US)
                        bResetCurrentCultureToUS = true;
                    }

                    // The first table is renamed to DailyStats because ExecuteWithRegions matches
                    // tables to template regions by name.
                    dsWordReceipt.Tables[0].TableName = "DailyStats";
                    // The image handler is attached only for the region merge and removed right
                    // after, so images in the rows come from the view state.
                    doc.MailMerge.MergeImageField += ((DailyStatsTabState)viewState).HandleDailyStatsMergeImage;
                    doc.MailMerge.ExecuteWithRegions(dsWordReceipt);
                    doc.MailMerge.MergeImageField -= ((DailyStatsTabState)viewState).HandleDailyStatsMergeImage;

                    if (bResetCurrentCultureToUS)
                    {
                        // The culture is restored only when it was switched above, and the switch
                        // applies only to LCID 1055.
                        WinForms.Application.CurrentCulture = new CultureInfo(1055);  //restore the culture to previous
                    }
                }

                // Strip out any Mail Merge field references
                doc.MailMerge.DeleteFields();

                // Save it out as Doc
                doc.Save(tempFilePath, SaveFormat.Doc);

                // The path of the saved document is returned for the caller to open or print.
                return tempFilePath;
            }

            // programming error (customer can't fix this)
            throw new PridaNorException("Assembly resource missing report template/doc content.");
        }


        /// <summary>
        /// Builds the merge dataset by appending each daily statistic's displayable XML under a
        /// Stats root, then letting DataSet.ReadXml infer tables from that structure. The caller
        /// uses Tables[0] and checks Tables.Count before merging.
        /// </summary>
        private DataSet DoCreateDataSetForDailyStats(DailyStatsTabState viewState)
        {
            XmlDocument xmlDoc = new XmlDocument();
            var statsXObject = new XObject("Stats", xmlDoc);

            foreach (var item in viewState.DailyStatistics)
            {
                statsXObject.Element.AppendChild(item.GetDisplayableXml(xmlDoc));
            }

            DataSet dataSet = null;

            if (statsXObject != null && statsXObject.IsNotNull())
            {
                dataSet = new DataSet("Stats");
                // XmlNodeReader reads the in-memory element directly, with no round trip through a
                // string.
                dataSet.ReadXml(new XmlNodeReader(statsXObject.Element));
            }

            return dataSet;
        }
        #endregion Daily Stats

        /// <summary>
        /// Recalculates for the committed window stored in m_dailyStatsState. The handlers call
        /// this after updating that state.
        /// </summary>
        private void DoUpdateDailyStatistics()
        {
            DoUpdateDailyStatistics(m_dailyStatsState.DateTimeStartCriteria, m_dailyStatsState.DateTimeEndCriteria);
        }

        /// <summary>
        /// Recalculates via the four-argument overload for the given window and the global patient,
        /// then rebinds the settings text and the grid to the state's results. This lets the drag
        /// tick show a window different from the stored criteria.
        /// </summary>
        private void DoUpdateDailyStatistics(DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            DoUpdateDailyStatistics(m_dailyStatsState, Program.GlobalPatientContext, dateTimeStartCriteria, dateTimeEndCriteria);

            m_ctrlDailyStatsDisplayedSettings.Text = m_dailyStatsState.DisplayedSettings;
            m_ctrlDailyStatsDataGrid.DataContext = m_dailyStatsState.DailyStatistics;

            // Column 0 is shown only while pie charts are on, and width 0 hides it. When pie
            // charts are turned back on, the width is restored to 90 only if it was hidden, so a
            // width the user set is kept.
            if (!m_dailyStatsState.IsDisplayPieCharts)
            {
                var colView = m_ctrlDailyStatsDataGrid.View as GridView;
                colView.Columns[0].Width = 0;
            }
            else 
            {
                var colView = m_ctrlDailyStatsDataGrid.View as GridView;
                if (colView.Columns[0].Width == 0)
                {
                    colView.Columns[0].Width = 90;
                }
            }
            DoResetColumnWidthsOnListGridView(m_ctrlDailyStatsDataGrid, 1);
        }
        #endregion private functions
    }
}
