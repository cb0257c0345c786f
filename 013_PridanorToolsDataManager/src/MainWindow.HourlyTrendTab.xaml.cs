/*
 * Builds the hourly (modal day) glucose statistics chart, drives the hourly trend tab's
 * date-window slider and view-size picker, and turns the displayed results into a Word report.
 * Slider, drag-timer and view-size handlers turn a day index and a window length into start and
 * end criteria kept in m_hourlyTrendState. DoUpdateHourlyTrendChart then redraws the chart and
 * binds the data grid to the "Stat" nodes of XHourlyStats. The report path reads the same state
 * (TheChart, DisplayedSettings, XHourlyStats and the date criteria), so a chart update must have
 * run before a report reflects the current selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.FileTransfer;
using Aspose.Words;
using Aspose.Words.MailMerging;
using Aspose.Words.Reporting;
using Forms = System.Windows.Forms;
using WinForms = System.Windows.Forms;
using SWF = System.Windows.Forms.DataVisualization.Charting;
using System.Data;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        #region Hourly Stats Modal Day
        /// <summary>
        /// Fills a chart's three series with one point per entry of HourlyCalculator.HourlyStats
        /// for the given patient and date range, and records the caption text and the XML
        /// statistics in viewState. There are three outcomes: blinded data clears the series, no
        /// patient or no data shows placeholder points, and otherwise the statistics are computed.
        /// In the first two cases XHourlyStats is set to null so the grid and report see nothing
        /// stale. The wait cursor is reset in finally even if a lookup or calculation throws.
        /// </summary>
        private void DoUpdateHourlyStatsChart(HourlyStatsTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Cleared at the start so a caption from an earlier run never survives an early
                // exit.
                string displayedSettings = string.Empty;
                viewState.DisplayedSettings = displayedSettings;

                // With no patient, Guid.Empty is passed on for the target lookup, so the target
                // band is still drawn.
                Guid patientId = Guid.Empty;
                if (patientContext != null)
                {
                    patientId = patientContext.PatientId;
                }

                // Gather the target data from the database.
                GlucoseRange targetGlucoseRange = Program.GetPatientTargetGlucoseRange(patientId);
                // Only the first range of the generated list is used for the band.
                List<GlucoseRange> targetGlucoseRanges = Program.GenerateGlucoseTargetLowHighListFromTarget(targetGlucoseRange);
                targetGlucoseRange = targetGlucoseRanges[0];

                // Strip lines are cleared first because this runs on every redraw and would
                // otherwise stack copies of the band.
                viewState.TheChart.ChartAreas["Default"].AxisY.StripLines.Clear();
                SWF.StripLine stripLine = new SWF.StripLine();
                stripLine.BorderWidth = 0;
                // The band starts at the target minimum, converted to mmol/L with two decimals
                // when that unit is displayed, so it lines up with the Y values the series use.
                stripLine.IntervalOffset = (Program.IsDisplayMMolUnits ? (double)CommonTools.ConvertMG_DL_To_MMOL_L((uint)targetGlucoseRange.MinValue, 2) : (double)targetGlucoseRange.MinValue);
                // The width is computed in mg/dL and converted afterwards, e.g. a 70 to 180 target
                // gives 110 mg/dL, which is then converted as a width rather than as a start
                // point.
                stripLine.StripWidth = targetGlucoseRange.MaxValue - targetGlucoseRange.MinValue;
                if (Program.IsDisplayMMolUnits)
                {
                    stripLine.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(Convert.ToUInt32(stripLine.StripWidth), 2);
                }
                stripLine.BackColor = Program.ColorGlucoseTarget;
                viewState.TheChart.ChartAreas["Default"].AxisY.StripLines.Add(stripLine);

                // Series are only filled when there is at least one glucose reading; an empty list
                // falls through to the no-data branch.
                if ((patientContext != null) && (patientContext.GlucoseDataListSorted.Count > 0))
                {
                    // When blinded, only the blinded caption is shown and no statistics are
                    // computed or exposed.
                    if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                    {
                        displayedSettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayStatsChart_BlindedText);
                        viewState.DisplayedSettings = displayedSettings;
                        viewState.TheChart.Titles["Default"].Text = displayedSettings;

                        SWF.Series series_MinMaxQs = viewState.TheChart.Series["Min/Max/Quartiles"];
                        SWF.Series series_Mean = viewState.TheChart.Series["Mean"];
                        SWF.Series series_Median = viewState.TheChart.Series["Median"];
                        series_MinMaxQs.Points.Clear();
                        series_Mean.Points.Clear();
                        series_Median.Points.Clear();
                        viewState.XHourlyStats = null;

                        // Placeholder points keep the 24 hour axis laid out even with no real
                        // data.
                        DoFillInFakePointForHourlyStatsChart(viewState.TheChart);
                    }
                    else
                    {
                        // patientContext is never null here because of the outer check, so "?" is
                        // not reached on this path.
                        String patientDisplayName = patientContext == null ? "?" : patientContext.SystemDisplayName;
                        viewState.TheChart.Titles["Default"].Text = Program.ResourceLookup(ResourceKeyTypes.ModalDayStatsChart_ChartTitleFormatString1, patientDisplayName);

                        HourlyCalculator hourlyCalculator = new HourlyCalculator();
                        hourlyCalculator.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                        hourlyCalculator.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;

                        // The range is only shown when both bounds are set; if either equals
                        // EmptyDateTime the caption says all dates.
                        if ((dateTimeStartCriteria != CommonValues.EmptyDateTime) && (dateTimeEndCriteria != CommonValues.EmptyDateTime))
                        {
                            displayedSettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayStatsChart_CustomCriteriaFromToDateFormatString2,
                                dateTimeStartCriteria.ToString("D"), dateTimeEndCriteria.ToString("D"));
                        }
                        else
                        {
                            displayedSettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayStatsChart_CustomCriteriaAllDates);
                        }
                        displayedSettings += Environment.NewLine;

                        {
                            // Builds the second caption line, listing in order the day-of-week,
                            // time-of-day and glucose-value filters, each either enumerated or
                            // shown as "all".
                            string userMessageCriteria = string.Empty;

                            // Build up the user message to relay what criteria is being used to gather the stats.
                            hourlyCalculator.SensorCriteria.DaysOfTheWeek = GlobalizationUtils.GetSystemDayOfWeek(m_currentDaysOfTheWeek);
                            if (m_currentDaysOfTheWeek.Count > 0)
                            {
                                if (!String.IsNullOrEmpty(userMessageCriteria))
                                {
                                    userMessageCriteria += " ## ";
                                }
                                userMessageCriteria += Program.ResourceLookup(ResourceKeyTypes.Common_WithDaysOfTheWeek) + " ";

                                List<String> displayDoW = new List<string>();
                                foreach (DaysOfWeek dow in m_currentDaysOfTheWeek)
                                {
                                    // Each DaysOfWeek value is cast to DayOfWeek to get the
                                    // current culture's short name, so the two enums must share
                                    // numbering.
                                    displayDoW.Add(DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek)dow));
                                }
                                userMessageCriteria += String.Join(", ", displayDoW.ToArray());
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(userMessageCriteria))
                                {
                                    userMessageCriteria += " ## ";
                                }
                                userMessageCriteria += Program.ResourceLookup(ResourceKeyTypes.Common_WithAllDaysOfTheWeek);
                            }

                            // Time-of-day ranges are passed as the same list instance the window
                            // holds.
                            hourlyCalculator.SensorCriteria.TimesOfTheDay = m_currentTimesOfTheDay;
                            if (m_currentTimesOfTheDay.Count > 0)
                            {
                                userMessageCriteria += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaTimesOfTheDay) + " ";

                                List<String> displayTOD = new List<string>();
                                foreach (TimeOfDayRange tod in m_currentTimesOfTheDay)
                                {
                                    displayTOD.Add(tod.Display);
                                }
                                userMessageCriteria += String.Join(", ", displayTOD.ToArray());
                            }
                            else
                            {
                                userMessageCriteria += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaAllTimesOfTheDay);
                            }

                            // Every selected glucose range goes to the calculator, even when it is
                            // the "all" range.
                            foreach (GlucoseRange grange in viewState.CurrentGlucoseRanges)
                            {
                                hourlyCalculator.SensorCriteria.GlucoseRanges.Add(grange);
                            }

                            // Only the first entry is compared with GlucoseRangeAll; if it is that
                            // range, the caption says all glucose values.
                            if ((viewState.CurrentGlucoseRanges.Count > 0) && (viewState.CurrentGlucoseRanges[0] != Program.GlucoseRangeAll))
                            {
                                userMessageCriteria += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaGlucoseValues) + " ";

                                List<String> displayGR = new List<string>();
                                foreach (GlucoseRange grange in viewState.CurrentGlucoseRanges)
                                {
                                    displayGR.Add(grange.ShortDisplay);
                                }
                                userMessageCriteria += String.Join(", ", displayGR.ToArray());
                            }
                            else
                            {
                                userMessageCriteria += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaAllGlucoseValues);
                            }

                            displayedSettings += userMessageCriteria;
                        }
                        viewState.DisplayedSettings = displayedSettings;

                        // Readings are fed in sorted list order, keyed by DisplayTime, before
                        // Calculate is called once.
                        foreach (GlucoseData glucoseData in patientContext.GlucoseDataListSorted)
                        {
                            hourlyCalculator.Add(glucoseData.DisplayTime, glucoseData.Value);
                        }
                        hourlyCalculator.Calculate();

                        // Fill in the series with points.
                        {
                            SWF.Series series_MinMaxQs = viewState.TheChart.Series["Min/Max/Quartiles"];
                            SWF.Series series_Mean = viewState.TheChart.Series["Mean"];
                            SWF.Series series_Median = viewState.TheChart.Series["Median"];
                            series_MinMaxQs.Points.Clear();
                            series_Mean.Points.Clear();
                            series_Median.Points.Clear();

                            // xValue is incremented before use, so the first hour sits at 0.5, the
                            // second at 1.5 and so on, centering each point in its hour cell just
                            // as the placeholder points are.
                            int xValue = 0;
                            foreach (SensorStats hourlyStats in hourlyCalculator.HourlyStats)
                            {
                                xValue++;

                                // The order of the Y values is max, min, 25th quartile, 75th
                                // quartile; the series reads them by index.
                                SWF.DataPoint statPoint1 = new SWF.DataPoint(series_MinMaxQs);
                                statPoint1.XValue = (double)xValue - 0.5;
                                statPoint1.YValues[0] = hourlyStats.MaxValue;
                                statPoint1.YValues[1] = hourlyStats.MinValue;
                                statPoint1.YValues[2] = hourlyStats.Quartile25;
                                statPoint1.YValues[3] = hourlyStats.Quartile75;
                                series_MinMaxQs.Points.Add(statPoint1);

                                SWF.DataPoint statPoint2 = new SWF.DataPoint(series_Mean);
                                statPoint2.XValue = (double)xValue - 0.5;
                                statPoint2.YValues[0] = hourlyStats.Mean;
                                // A mean of exactly zero is treated as an hour with no data and
                                // shown as a gap instead of a point at zero.
                                if (hourlyStats.Mean == 0)
                                {
                                    statPoint2.IsEmpty = true;
                                }

                                // Tooltips are only set for low or high values; in-range points
                                // get none.
                                if (CommonTools.IsLowGlucose(hourlyStats.Mean, Program.IsDisplayMMolUnits))
                                {
                                    statPoint2.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_Average) + " " + Program.ResourceLookup(ResourceKeyTypes.Common_Low);
                                }
                                else if (CommonTools.IsHighGlucose(hourlyStats.Mean, Program.IsDisplayMMolUnits))
                                {
                                    statPoint2.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_Average) + " " + Program.ResourceLookup(ResourceKeyTypes.Common_High);
                                }
                                series_Mean.Points.Add(statPoint2);

                                SWF.DataPoint statPoint3 = new SWF.DataPoint(series_Median);
                                statPoint3.XValue = (double)xValue - 0.5;
                                statPoint3.YValues[0] = hourlyStats.Median;
                                // Same zero rule as the mean: a median of zero leaves a gap.
                                if (hourlyStats.Median == 0)
                                {
                                    statPoint3.IsEmpty = true;
                                }

                                if (CommonTools.IsLowGlucose(hourlyStats.Median, Program.IsDisplayMMolUnits))
                                {
                                    statPoint3.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_Median) + " " + Program.ResourceLookup(ResourceKeyTypes.Common_Low);
                                }
                                else if (CommonTools.IsHighGlucose(hourlyStats.Median, Program.IsDisplayMMolUnits))
                                {
                                    statPoint3.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_Median) + " " + Program.ResourceLookup(ResourceKeyTypes.Common_High);
                                }
                                series_Median.Points.Add(statPoint3);
                            }

                            // The XML built from the calculator is kept on the view state; it
                            // feeds both the data grid and the report's table region.
                            XObject xObjectHourlyStats = DoCreateHourlyXmlStatistics(hourlyCalculator);
                            viewState.XHourlyStats = xObjectHourlyStats;

                            // Debug output of raw and display XML is written only when the
                            // GenerateValidationData app setting equals that exact value.
                            string outputValidationData = ConfigurationManager.AppSettings.Get("GenerateValidationData");
                            if ((!String.IsNullOrEmpty(outputValidationData)) && (outputValidationData == "47"))
                            {
                                XmlElement xmlHourlyStatsRaw = hourlyCalculator.ToXml();
                                FileUtils.WriteTextFile("C:\\HourlyStatsRaw(Global).xml", CommonTools.FormatXml(xmlHourlyStatsRaw.OuterXml));
                                FileUtils.WriteTextFile("C:\\HourlyStatsDisplay(Global).xml", CommonTools.FormatXml(xObjectHourlyStats.Element.OuterXml));
                            }
                        }
                    }
                }
                else
                {
                    // Reached with no patient or with a patient that has no readings; the caption
                    // states which one.
                    if (patientContext == null)
                    {
                        displayedSettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayStatsChart_NoPatientSelected);
                    }
                    else
                    {
                        displayedSettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayStatsChart_NoDataChartTitle);
                    }
                    viewState.TheChart.Titles["Default"].Text = displayedSettings;
                    DoFillInFakePointForHourlyStatsChart(viewState.TheChart);
                    viewState.DisplayedSettings = displayedSettings;
                    viewState.XHourlyStats = null;
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Clears all three named series, then adds 24 zero-valued Mean points at 0.5 through 23.5
        /// so the chart keeps its hour axis without real data.
        /// </summary>
        private void DoFillInFakePointForHourlyStatsChart(SWF.Chart chart)
        {
            SWF.Series series_MinMaxQs = chart.Series["Min/Max/Quartiles"];
            SWF.Series series_Mean = chart.Series["Mean"];
            SWF.Series series_Median = chart.Series["Median"];
            series_MinMaxQs.Points.Clear();
            series_Mean.Points.Clear();
            series_Median.Points.Clear();
            for (int i = 0; i < 24; i++)
            {
                chart.Series["Mean"].Points.Add(new SWF.DataPoint((double)i + 0.5, 0.0));
            }
        }
        /// <summary>
        /// Creates the modal day chart and hosts it in the window; it must run before any update,
        /// since DoUpdateHourlyStatsChart reads viewState.TheChart.
        /// </summary>
        private void DoCreateHourlyStatsModalDayChart()
        {
            SWF.Chart chart = ChartBuilder.CreateHourlyStatsModalDayChart();

            m_hourlyStatsState.TheChart = chart;
            m_ctrlHourlyStatsModalDayControlHost.Child = chart;

            // Forces a layout pass so the hosted chart has a size right after it is attached.
            m_ctrlHourlyStatsModalDayControlHost.UpdateLayout();
        }
        #endregion Hourly Stats Modal Day

        #region Hourly Trend
        /// <summary>
        /// Report buttons are enabled only when a global patient is selected, which the report
        /// relies on because it reads that patient's display name.
        /// </summary>
        private void DoUpdateHourlyTrendTab()
        {
            bool isEnabled = false;
            if (Program.GlobalPatientContext != null)
            {
                isEnabled = true;
            }
            m_ctrlHourlyTrendPrintReport.IsEnabled = isEnabled;
            m_ctrlHourlyTrendViewReport.IsEnabled = isEnabled;
        }
        /// <summary>
        /// Idle timer used while the slider thumb is dragged. It redraws the chart for the dragged
        /// day only when the index has changed since the last redraw, so repeated ticks on the same
        /// day do no work.
        /// </summary>
        void m_idleDragUpdateHourlyTrend_Tick(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens before the window has loaded or while the timer is disabled; a
                // scroll commit sets the drag index to -1, which also stops this handler.
                if (m_isLoaded && (m_idleDragUpdateHourlyTrend != null) && m_idleDragUpdateHourlyTrend.IsEnabled)
                {
                    if (m_hourlyTrendState.CurrentDragIndex >= 0)
                    {
                        int dragIndex = m_hourlyTrendState.CurrentDragIndex;
                        if ((dragIndex >= 0) && (dragIndex != m_hourlyTrendState.PreviousDragIndex))
                        {
                            m_hourlyTrendState.PreviousDragIndex = dragIndex;
                            // The end date steps back from the last database day by the distance
                            // from the last index, e.g. LastDateIndex 100 and drag index 97 give
                            // three days earlier.
                            DateTime dateTimeEndCriteria = m_hourlyTrendState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays((m_hourlyTrendState.LastDateIndex - dragIndex));
                            // The start is one tick after the point exactly CurrentViewSize days
                            // before the end, so a 7 day view spans 7 days minus one tick and two
                            // adjacent windows never share an instant.
                            DateTime dateTimeStartCriteria = dateTimeEndCriteria - TimeSpan.FromDays(m_hourlyTrendState.CurrentViewSize) + TimeSpan.FromTicks(1);
                            // These criteria are passed straight through and not stored in
                            // m_hourlyTrendState; the stored ones change only when the scroll is
                            // committed.
                            DoUpdateHourlyTrendChart(dateTimeStartCriteria, dateTimeEndCriteria);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        /// <summary>
        /// Every scroll event type except ThumbTrack commits a new position and redraws; ThumbTrack
        /// only updates the floating date popup during a drag.
        /// </summary>
        private void m_ctrlHourlyTrendDaysRangeSlider_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                switch (e.ScrollEventType)
                {
                    case ScrollEventType.EndScroll:
                    case ScrollEventType.First:
                    case ScrollEventType.LargeDecrement:
                    case ScrollEventType.LargeIncrement:
                    case ScrollEventType.Last:
                    case ScrollEventType.SmallDecrement:
                    case ScrollEventType.SmallIncrement:
                    case ScrollEventType.ThumbPosition:
                        {
                            // Resetting both drag indexes to -1 and disabling the timer stops any
                            // pending drag redraw from replacing the committed one.
                            m_hourlyTrendState.CurrentDragIndex = -1;
                            m_hourlyTrendState.PreviousDragIndex = -1;

                            m_idleDragUpdateHourlyTrend.IsEnabled = false;

                            // The slider value is floored to a whole day index, e.g. 41.7 becomes
                            // 41.
                            m_hourlyTrendState.CurrentDateIndex = Convert.ToInt32(Math.Floor(e.NewValue));
                            m_hourlyTrendState.DateTimeEndCriteria = m_hourlyTrendState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_hourlyTrendState.LastDateIndex - m_hourlyTrendState.CurrentDateIndex);
                            m_hourlyTrendState.DateTimeStartCriteria = m_hourlyTrendState.DateTimeEndCriteria - TimeSpan.FromDays(m_hourlyTrendState.CurrentViewSize) + TimeSpan.FromTicks(1);
                            // The slider is set back to the whole index so the thumb snaps to a
                            // day boundary.
                            m_ctrlHourlyTrendDaysRangeSlider.Value = m_hourlyTrendState.CurrentDateIndex;
                            m_ctrlHourlyTrendDaysRangeSlider.ToolTip = String.Format("{0} - {1}", m_hourlyTrendState.DateTimeStartCriteria.ToShortDateString(), m_hourlyTrendState.DateTimeEndCriteria.ToShortDateString());

                            m_ctrlHourlyTrendPopupDate.IsOpen = false;

                            DoUpdateHourlyTrendChart();
                        }
                        break;
                    case ScrollEventType.ThumbTrack:
                        {
                            // The thumb is found by its template name; the popup helper also
                            // receives the idle timer used for drag redraws.
                            Thumb scrollThumb = ClientTools.GetFrameworkElementByName<Thumb>(m_ctrlHourlyTrendDaysRangeSlider, "CTRL_ScrollThumb");
                            DoUpdateScrollingPopupDate(e, m_hourlyTrendState, m_ctrlHourlyTrendPopupDate, m_ctrlHourlyTrendPopupDateText, scrollThumb, m_idleDragUpdateHourlyTrend);
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        /// <summary>
        /// Changing the window length keeps the current end day and recomputes the start from the
        /// new size, then refreshes the slider and the chart; selecting the size already in use
        /// does nothing.
        /// </summary>
        private void m_ctrlHourlyTrendViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_isLoaded && (m_ctrlHourlyTrendViewSize.SelectedItem != null))
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // SelectedItem is converted with Convert.ToInt32; a value that cannot be
                    // converted throws and is reported by the catch below.
                    int viewSize = Convert.ToInt32(m_ctrlHourlyTrendViewSize.SelectedItem);
                    if (viewSize != m_hourlyTrendState.CurrentViewSize)
                    {
                        m_hourlyTrendState.CurrentViewSize = viewSize;

                        m_hourlyTrendState.DateTimeEndCriteria = m_hourlyTrendState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_hourlyTrendState.LastDateIndex - m_hourlyTrendState.CurrentDateIndex);
                        m_hourlyTrendState.DateTimeStartCriteria = m_hourlyTrendState.DateTimeEndCriteria - TimeSpan.FromDays(m_hourlyTrendState.CurrentViewSize) + TimeSpan.FromTicks(1);

                        // Slider values are refreshed after the criteria are stored, because the
                        // new window size can change the slider's valid range.
                        DoUpdateDaysRangeSliderValues(m_ctrlHourlyTrendDaysRangeSlider, m_hourlyTrendState);

                        DoUpdateHourlyTrendChart();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        private void m_ctrlHourlyTrendPrintReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleHourlyTrendPrintReport(true);
        }
        private void m_ctrlHourlyTrendViewReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleHourlyTrendPrintReport(false);
        }
        /// <summary>
        /// Builds the report file and hands it to the shell with the "Print" or "Open" verb. Errors
        /// raised as PridaNorException, such as a missing template, are shown in a message box; any
        /// other exception goes to the general unhandled-exception message.
        /// </summary>
        private void DoHandleHourlyTrendPrintReport(bool isDirectToPrinter)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                String reportFilename = DoGenerateHourlyTrendReport(m_hourlyTrendState, Program.GlobalPatientContext);
                // Nothing is opened unless the generated file exists on disk.
                if (!String.IsNullOrEmpty(reportFilename) && File.Exists(reportFilename))
                {
                    DoStartProcessOnFile(reportFilename, isDirectToPrinter ? "Print" : "Open");
                }
            }
            catch (Pridanor.Common.PridaNorException ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageWindow.Show(this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
            catch (System.Exception ex)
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
        /// Produces a Word document in the temporary folder from the embedded template and returns
        /// its path. The order matters: simple merge fields are merged first, the chart image is
        /// inserted at the "HourlyStatsChartLocation" field, then the statistics table is merged by
        /// region, and last any leftover fields are removed before saving. Throws PridaNorException
        /// when the template resource cannot be found.
        /// </summary>
        private string DoGenerateHourlyTrendReport(ChartDisplayViewState viewState, PatientContext patientContext)
        {
            // A new Guid in the file name keeps each report from overwriting an earlier one.
            string reportUniqueFilename = string.Format("{0}_temp.doc", CommonTools.ConvertToString(Guid.NewGuid()));
            String reportGenerateFilePath = Path.Combine(Program.TemporaryFolderPath, reportUniqueFilename);

            Stream streamReportTemplate = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateHourlyStats.doc");
            if (streamReportTemplate != null)
            {
                Aspose.Words.Document doc = null;

                Aspose.Words.License license = new Aspose.Words.License();
                // The license is applied before the template is loaded.
                license.SetLicense("Aspose.Words.lic");

                // The template stream is disposed as soon as the document has been read into
                // memory.
                using (streamReportTemplate)
                {
                    doc = new Aspose.Words.Document(streamReportTemplate);
                }

                List<string> mergeFieldNames = new List<string>();
                List<string> mergeFieldValues = new List<string>();

                // Setup the merge fields for the hour of the day headers.
                mergeFieldNames.Add("Header_Stat");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStatistic));

                mergeFieldNames.Add("Header_Total");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Totals));

                // Header_Hour1 to Header_Hour24 are labelled with hours 0 to 23, e.g. Header_Hour1
                // gets the label for TimeSpan.FromHours(0).
                for (int i = 0; i < 24; i++)
                {
                    mergeFieldNames.Add(string.Format("Header_Hour{0}", (i + 1).ToString()));
                    mergeFieldValues.Add(TimeOfDayRange.ConvertToHourOfTheDayString(TimeSpan.FromHours(i)));
                }

                // Mail merge doc's generic non volatile info
                mergeFieldNames.Add("Confidential");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));

                mergeFieldNames.Add("ReportDateTime");
                mergeFieldValues.Add(DateTime.Now.ToString());

                mergeFieldNames.Add("PatientDisplay");
                // patientContext is dereferenced without a check; the caller passes the global
                // patient, whose presence gates the report buttons.
                mergeFieldValues.Add(patientContext.SystemDisplayName);

                mergeFieldNames.Add("DisplayedSettings");
                mergeFieldValues.Add(viewState.DisplayedSettings);

                mergeFieldNames.Add("HourlyStatsReportTitle");
                mergeFieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayTrend));

                // Unset criteria become empty strings, so an all-dates report shows " - " as its
                // date range.
                string fromDate = (viewState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeStartCriteria.ToString("d"));
                string toDate = (viewState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeEndCriteria.ToString("d"));
                mergeFieldNames.Add("HourlyStatsDatesSelected");
                mergeFieldValues.Add(string.Format("{0} - {1}", fromDate, toDate));

                // Do the mail merge.
                doc.MailMerge.Execute(mergeFieldNames.ToArray(), mergeFieldValues.ToArray());

                // Now add in the custom graph
                DocumentBuilder builder = new DocumentBuilder(doc);
                // The cursor is placed on the chart placeholder field so the image is inserted
                // there.
                builder.MoveToMergeField("HourlyStatsChartLocation");

                using (MemoryStream imageStream = new MemoryStream())
                {
                    SWF.Chart chart = viewState.TheChart;
                    // The bitmap has the chart's pixel size, and PrintPaint renders the chart into
                    // it at that size.
                    using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(chart.Width, chart.Height))
                    {
                        // Set the same DPI as screen DPI to get WYSIWYG precision.
                        bmp.SetResolution(110, 110);

                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                        {
                            chart.Printing.PrintPaint(g, new System.Drawing.Rectangle(0, 0, chart.Width, chart.Height));

                            // The conversion of pixels to point.
                            double clientImageRatio = 705.0 / 460.0;
                            // Pixels become points as pixels divided by DPI, times 72; an 800 by
                            // 400 pixel chart at 110 DPI gives about 523.6 by 261.8 points.
                            double clientHeight = (bmp.Height / (double)bmp.VerticalResolution) * 72;
                            double clientWidth = (bmp.Width / (double)bmp.HorizontalResolution) * 72;
                            double clientCalcRatio = clientWidth / clientHeight;

                            // Scaling ratio
                            double scaleRatio = 1;
                            // A ratio at or above the box ratio means width is the limit: in the
                            // 523.6 by 261.8 example the ratio is 2.0, above about 1.533, so scale
                            // is 705 / 523.6 and the image becomes 705 by about 352.5 points.
                            if (clientCalcRatio >= clientImageRatio)
                            {
                                scaleRatio = 705 / clientWidth;
                            }
                            else
                            {
                                scaleRatio = 460 / clientHeight;
                            }

                            clientHeight *= scaleRatio;
                            clientWidth *= scaleRatio;

                            builder.InsertImage(bmp, clientWidth, clientHeight);
                        }
                    }
                }

                // The view state is cast to HourlyTrendTabState to reach XHourlyStats; the table
                // region is skipped when no statistics were produced, e.g. for a blinded patient.
                DataSet dataSet = DoCreateDataSetForHourlyTrend(viewState as HourlyTrendTabState);
                if ((dataSet != null) && (dataSet.Tables.Count > 0))
                {
                    // The first table is renamed to match the region name the template's merge
                    // regions are looked up by.
                    dataSet.Tables[0].TableName = "HourlyStats";
                    doc.MailMerge.ExecuteWithRegions(dataSet);
                }

                // Remove all merge fields, so that their place holders do not show up in the final document. Note that
                // the text in the field will be preserved though.
                doc.MailMerge.DeleteFields();

                // Save the resulting file to the temporary location.
                doc.Save(reportGenerateFilePath, SaveFormat.Doc);

                // Return the final location of the doc file.
                return reportGenerateFilePath;
            }
            else
            {
                throw new PridaNorException("Assembly resource missing report template/doc content.");
            }
        }
        /// <summary>
        /// Loads the stored statistics XML into a DataSet named "HourlyStats", or returns null when
        /// nothing has been computed, so the caller must check for null.
        /// </summary>
        private DataSet DoCreateDataSetForHourlyTrend(HourlyTrendTabState viewState)
        {
            DataSet hourlyStatsDataSet = null;

            if ((viewState.XHourlyStats != null) && (viewState.XHourlyStats.IsNotNull()))
            {
                hourlyStatsDataSet = new DataSet("HourlyStats");
                hourlyStatsDataSet.ReadXml(new XmlNodeReader(viewState.XHourlyStats.Element));
            }
            return hourlyStatsDataSet;
        }
        /// <summary>
        /// Redraws using the criteria last committed to m_hourlyTrendState, as the scroll and
        /// view-size handlers do after storing new values.
        /// </summary>
        private void DoUpdateHourlyTrendChart()
        {
            DoUpdateHourlyTrendChart(m_hourlyTrendState.DateTimeStartCriteria, m_hourlyTrendState.DateTimeEndCriteria);
        }
        /// <summary>
        /// Redraws the tab for the given range with the global patient, then copies the resulting
        /// caption and statistics into the tab's controls, so the text and grid always match the
        /// last redraw.
        /// </summary>
        private void DoUpdateHourlyTrendChart(DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            DoUpdateHourlyTrendChart(m_hourlyTrendState, Program.GlobalPatientContext, dateTimeStartCriteria, dateTimeEndCriteria);
            m_ctrlHourlyTrendDisplayedSettings.Text = m_hourlyTrendState.DisplayedSettings;

            if ((m_hourlyTrendState.XHourlyStats != null) && (m_hourlyTrendState.XHourlyStats.IsNotNull()))
            {
                // The grid is bound to the "Stat" child nodes of the statistics XML; when there
                // are no statistics it is cleared so it shows no earlier patient's rows.
                m_ctrlHourlyTrendDataGrid.DataContext= (m_hourlyTrendState.XHourlyStats.Element.SelectNodes("Stat"));
            }
            else
            {
                m_ctrlHourlyTrendDataGrid.DataContext = null;
            }

            // Column widths are reset after every rebind so they fit the new content.
            DoResetColumnWidthsOnListGridView(m_ctrlHourlyTrendDataGrid, 0);
        }
        #endregion Hourly Trend
    }
}
