/*
 * Drives the Pattern tab of the main window: the days slider and the view-size list turn a day
 * index and a day count into a start/end date window kept in m_patternState, then
 * DoUpdatePatternChart redraws the chart and refreshes the settings text and statistics labels
 * from that shared state. The statistics are built as a string dictionary that starts with
 * defaults for every key and is filled in only when summary statistics exist, with glucose figures
 * and pattern matches held back while the patient context is blinded. Hovering the "worst" labels
 * highlights the first match of each pattern list on the chart, and leaving clears it. A static
 * helper blanks one cell of an Aspose.Words report table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Pridanor;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.FileTransfer;
using Pridanor.Client.Common;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using Aspose.Words;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Empties cell 2 of row (row + 14) in the first table of the given section, so row is an
        /// offset from the fourteenth row (row 0 targets Rows[14]).
        /// </summary>
        private static void DoEmptySuggestions(Aspose.Words.Document doc, Aspose.Words.DocumentBuilder builder, int section, int row)
        {
            // All existing paragraphs go first, leaving the cell with no content at all.
            builder.Document.Sections[section].Body.Tables[0].Rows[row + 14].Cells[2].Paragraphs.Clear();

            // One empty paragraph is put back so the cell is blank but still holds a paragraph,
            // which Word table cells require; it is created for doc, so doc should be the document
            // the builder edits.
            Paragraph paragraph = new Paragraph(doc);
            builder.Document.Sections[section].Body.Tables[0].Rows[row + 14].Cells[2].Paragraphs.Add(paragraph);
        }

        //  Shows/Hides the Popup DT on mousedrag, especially useful for Pattern...Day 30 <--> Day 1
        private void m_ctrlPatternDaysRangeSlider_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            try
            {
                // Every scroll type except ThumbTrack commits the new position and redraws;
                // ThumbTrack only updates the floating date popup while the thumb is dragged.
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
                        // Drag tracking is reset to -1 and the idle drag updater passed to the
                        // ThumbTrack branch is stopped, so nothing from the drag runs after this
                        // redraw.
                        m_patternState.CurrentDragIndex = -1;
                        m_patternState.PreviousDragIndex = -1;
                        m_idleDragUpdatePattern.IsEnabled = false;

                        // The slider value is floored to a whole day index, so 12.7 becomes day
                        // 12.
                        m_patternState.CurrentDateIndex = System.Convert.ToInt32(Math.Floor(e.NewValue));
                        // The window ends (LastDateIndex - CurrentDateIndex) days before the last
                        // database date plus TimeOfDayRange.Midnight, so the rightmost slider
                        // position ends on the last day of data.
                        m_patternState.DateTimeEndCriteria = m_patternState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_patternState.LastDateIndex - m_patternState.CurrentDateIndex);
                        // The start is one tick after end minus the view size, so the window spans
                        // exactly CurrentViewSize days; with a 7-day view ending at midnight on
                        // the 29th it starts at 00:00:00.0000001 on the 22nd.
                        m_patternState.DateTimeStartCriteria = m_patternState.DateTimeEndCriteria - TimeSpan.FromDays(m_patternState.CurrentViewSize) + TimeSpan.FromTicks(1);
                        // Writing the floored index back snaps the thumb onto a whole day.
                        m_ctrlPatternDaysRangeSlider.Value = m_patternState.CurrentDateIndex;
                        m_ctrlPatternDaysRangeSlider.ToolTip = string.Format("{0} - {1}", m_patternState.DateTimeStartCriteria.ToShortDateString(), m_patternState.DateTimeEndCriteria.ToShortDateString());
                        // The popup shown during dragging is closed once the position is
                        // committed.
                        m_ctrlPatternPopupDate.IsOpen = false;
                        DoUpdatePatternChart();
                        break;
                    case System.Windows.Controls.Primitives.ScrollEventType.ThumbTrack:
                        // The thumb is looked up by name in the slider's template so the popup can
                        // be placed next to it.
                        DoUpdateScrollingPopupDate(e, m_patternState, m_ctrlPatternPopupDate, m_ctrlPatternPopupDateText, m_ctrlPatternDaysRangeSlider.GetFrameworkElementByName<System.Windows.Controls.Primitives.Thumb>("CTRL_ScrollThumb"), m_idleDragUpdatePattern);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged synchronously and shown to the user rather than escaping the
                // event handler.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlPatternViewSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Selection changes are ignored until the window is loaded and when the selection
                // has been cleared.
                if (m_isLoaded && m_ctrlPatternViewSize.SelectedItem != null)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    // List items must be convertible to an int day count.
                    int newSize = System.Convert.ToInt32(m_ctrlPatternViewSize.SelectedItem);
                    // Reselecting the current size does nothing, which avoids a needless chart
                    // rebuild.
                    if (newSize != m_patternState.CurrentViewSize)
                    {
                        m_patternState.CurrentViewSize = newSize;
                        // The end of the window stays tied to the current slider index and only
                        // the start moves; going from 7 to 14 days pushes the start back a further
                        // 7 days.
                        m_patternState.DateTimeEndCriteria = m_patternState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_patternState.LastDateIndex - m_patternState.CurrentDateIndex);
                        m_patternState.DateTimeStartCriteria = m_patternState.DateTimeEndCriteria - TimeSpan.FromDays(m_patternState.CurrentViewSize) + TimeSpan.FromTicks(1);
                        // The slider's values are refreshed because its range depends on the view
                        // size.
                        DoUpdateDaysRangeSliderValues(m_ctrlPatternDaysRangeSlider, m_patternState);
                        DoUpdatePatternChart();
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
        /// Passing a null range clears any highlighted match from the chart.
        /// </summary>
        private void m_ctrlPatternWorst_MouseLeave(object sender, MouseEventArgs e)
        {
            if (m_patternState != null && m_patternState.TheChart != null)
            {
                ChartBuilder.ApplyPatternMatchTimeRange(null, m_patternState.TheChart, true);
            }
        }

        private void m_ctrlPatternNighttimeLowsWorst_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_patternState != null && m_patternState.TheChart != null)
            {
                // The first entry of each match list is the one treated as worst, matching the
                // labels built in DoGeneratePatternDisplayedStats; low patterns pass false and
                // high patterns pass true as the last argument.
                if (m_patternState.NighttimeLowPatternMatches.Count > 0)
                    ChartBuilder.ApplyPatternMatchTimeRange(m_patternState.NighttimeLowPatternMatches[0].Range, m_patternState.TheChart, false);
                else
                    ChartBuilder.ApplyPatternMatchTimeRange(null, m_patternState.TheChart, false);
            }
        }

        private void m_ctrlPatternDaytimeLowsWorst_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_patternState != null && m_patternState.TheChart != null)
            {
                if (m_patternState.DaytimeLowPatternMatches.Count > 0)
                    ChartBuilder.ApplyPatternMatchTimeRange(m_patternState.DaytimeLowPatternMatches[0].Range, m_patternState.TheChart, false);
                else
                    ChartBuilder.ApplyPatternMatchTimeRange(null, m_patternState.TheChart, false);
            }
        }

        private void m_ctrlPatternNighttimeHighsWorst_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_patternState != null && m_patternState.TheChart != null)
            {
                if (m_patternState.NighttimeHighPatternMatches.Count > 0)
                    ChartBuilder.ApplyPatternMatchTimeRange(m_patternState.NighttimeHighPatternMatches[0].Range, m_patternState.TheChart, true);
                else
                    ChartBuilder.ApplyPatternMatchTimeRange(null, m_patternState.TheChart, true);
            }
        }

        private void m_ctrlPatternDaytimeHighsWorst_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_patternState != null && m_patternState.TheChart != null)
            {
                if (m_patternState.DaytimeHighPatternMatches.Count > 0)
                    ChartBuilder.ApplyPatternMatchTimeRange(m_patternState.DaytimeHighPatternMatches[0].Range, m_patternState.TheChart, true);
                else
                    ChartBuilder.ApplyPatternMatchTimeRange(null, m_patternState.TheChart, true);
            }
        }

        /// <summary>
        /// Builds a new pattern chart, hosts it in the WPF control host and stores it in
        /// m_patternState so later updates and hover handlers can reach it.
        /// </summary>
        private void DoCreatePatternChart()
        {
            System.Windows.Forms.DataVisualization.Charting.Chart newChart = ChartBuilder.CreatePatternChart();
            newChart.Dock = System.Windows.Forms.DockStyle.Fill;
            m_patternState.TheChart = newChart;
            m_ctrlPatternControlHost.Child = newChart;
            // Layout runs before the pattern maps and chart areas are computed, so those steps see
            // the chart after it has been hosted and laid out.
            m_ctrlPatternControlHost.UpdateLayout();
            DoCalculatePatternMaps(m_patternState);
            DoAdjustPatternChartAreas(newChart, true);
        }

        /// <summary>
        /// Removes the Y-axis strip lines of the "Default" chart area and all series, leaving the
        /// chart areas themselves in place.
        /// </summary>
        private void DoClearPatternChart(System.Windows.Forms.DataVisualization.Charting.Chart chart)
        {
            chart.ChartAreas["Default"].AxisY.StripLines.Clear();
            chart.Series.Clear();
        }

        private void DoUpdatePatternChart()
        {
            // The chart update runs first; the settings text and statistics that follow read the
            // view dates, summary statistics and match lists from m_patternState.
            DoUpdatePatternChart(m_patternState, Program.GlobalPatientContext, m_patternState.DateTimeStartCriteria, m_patternState.DateTimeEndCriteria);
            DoUpdatePatternDisplayedSettings(m_patternState);
            DoUpdatePatternDisplayedStats(m_patternState, Program.GlobalPatientContext);
        }

        private void DoUpdatePatternDisplayedSettings(PatternTabState viewState)
        {
            // An unset view date shows as an empty string rather than a placeholder date; "D" is
            // the long date pattern.
            string startDate = viewState.DateTimeStartView == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeStartView.ToString("D");
            string endDate = viewState.DateTimeEndView == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeEndView.ToString("D");
            m_ctrlPatternDisplayedSettings.Text = Program.ResourceLookup(ResourceKeyTypes.PatternReport_SelectedDatesFormatString3, startDate, endDate, viewState.DisplayedSettings);
        }

        private void DoUpdatePatternDisplayedStats(PatternTabState viewState, PatientContext patientContext)
        {
            // Every key read below is added with a default by DoGeneratePatternDisplayedStats, so
            // these lookups cannot miss even when no statistics are available.
            var statistics = DoGeneratePatternDisplayedStats(viewState, patientContext);

            m_ctrlPatternAverageGlucoseValue.Text = statistics["AverageGlucose"];
            m_ctrlPatternPercentInHigh.Text = statistics["PercentInHigh"];
            m_ctrlPatternPercentInTarget.Text = statistics["PercentInTarget"];
            m_ctrlPatternPercentInLow.Text = statistics["PercentInLow"];
            m_ctrlPatternDaysWithGlucose.Text = statistics["DaysWithGlucose"];
            m_ctrlPatternMetersPerDay.Text = statistics["MetersPerDay"];
            m_ctrlPatternStandardDeviation.Text = statistics["StandardDeviation"];
            m_ctrlPatternTargetRange.Text = statistics["TargetRange"];
            m_ctrlPatternNighttimeRange.Text = statistics["NighttimeRange"];

            m_ctrlPatternNighttimeLowsCount.Text = statistics["NighttimeLowsCount"];
            m_ctrlPatternDaytimeLowsCount.Text = statistics["DaytimeLowsCount"];
            m_ctrlPatternNighttimeHighsCount.Text = statistics["NighttimeHighsCount"];
            m_ctrlPatternDaytimeHighsCount.Text = statistics["DaytimeHighsCount"];
            m_ctrlPatternNighttimeLowsWorst.Text = statistics["NighttimeLowsWorst"];
            m_ctrlPatternDaytimeLowsWorst.Text = statistics["DaytimeLowsWorst"];
            m_ctrlPatternNighttimeHighsWorst.Text = statistics["NighttimeHighsWorst"];
            m_ctrlPatternDaytimeHighsWorst.Text = statistics["DaytimeHighsWorst"];

            // The pie image is cleared first and set again only when summary statistics exist and
            // the patient context is not blinded.
            m_ctrlPatternTargetPieChart.Source = null;
            if (viewState != null && viewState.SummaryStats != null && patientContext != null && !Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
            {
                m_ctrlPatternTargetPieChart.Source = viewState.SummaryStats.MediaImage;
            }
        }

        private Dictionary<string, string> DoGeneratePatternDisplayedStats(PatternTabState viewState, PatientContext patientContext)
        {
            // Returns display strings keyed by label name; each key starts with a default so
            // callers can index it unconditionally.
            var stats = new Dictionary<string, string>();

            // initialize the values to empty strings
            stats.Add("AverageGlucose", string.Empty);
            stats.Add("PercentInHigh", string.Empty);
            stats.Add("PercentInTarget", string.Empty);
            stats.Add("PercentInLow", string.Empty);
            stats.Add("DaysWithGlucose", string.Empty);
            stats.Add("MetersPerDay", string.Empty);
            stats.Add("StandardDeviation", string.Empty);
            stats.Add("TargetRange", string.Empty);
            stats.Add("NighttimeRange", string.Empty);
            // Match counts default to "--" inside the same format string used for real counts.
            stats.Add("NighttimeLowsCount", Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, "--"));
            stats.Add("DaytimeLowsCount", Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, "--"));
            stats.Add("NighttimeHighsCount", Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, "--"));
            stats.Add("DaytimeHighsCount", Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, "--"));
            stats.Add("NighttimeLowsWorst", string.Empty);
            stats.Add("DaytimeLowsWorst", string.Empty);
            stats.Add("NighttimeHighsWorst", string.Empty);
            stats.Add("DaytimeHighsWorst", string.Empty);
            stats.Add("PatternDatesSelected", string.Empty);

            // Without summary statistics the defaults above are returned unchanged.
            if (viewState != null && viewState.SummaryStats != null)
            {
                // The unit label follows the display setting: mg/dL unless mmol/L display is on.
                string unitString = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
                if (Program.IsDisplayMMolUnits)
                {
                    unitString = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);
                }

                DailyStatistics stat = viewState.SummaryStats;

                // make sure we aren't currently in "blinded" mode
                if (patientContext != null && !Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                {
                    // Glucose figures, match counts, worst matches and the selected dates are
                    // filled only when not blinded; in blinded mode they keep their defaults.
                    stats["AverageGlucose"] = string.Format("{0} {1}", stat.DisplayableMean, unitString);
                    stats["PercentInHigh"] = string.Concat(stat.DisplayablePercentageHigh, " ", Program.ResourceLookup(ResourceKeyTypes.Common_High));
                    stats["PercentInTarget"] = string.Concat(stat.DisplayablePercentageTarget, " ", Program.ResourceLookup(ResourceKeyTypes.Common_Target));
                    stats["PercentInLow"] = string.Concat(stat.DisplayablePercentageLow, " ", Program.ResourceLookup(ResourceKeyTypes.Common_Low));
                    // The deviation is shown with a ± sign and the same unit as the mean.
                    stats["StandardDeviation"] = string.Format("± {0} {1}", stat.DisplayableStandardDeviation, unitString);
                    // fill out the counts of patterns that were matched
                    stats["NighttimeLowsCount"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, viewState.NighttimeLowPatternMatches.Count());
                    stats["DaytimeLowsCount"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, viewState.DaytimeLowPatternMatches.Count());
                    stats["NighttimeHighsCount"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, viewState.NighttimeHighPatternMatches.Count());
                    stats["DaytimeHighsCount"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MatchesFoundFormatString1, viewState.DaytimeHighPatternMatches.Count());
                    // fill out the worst pattern matches
                    if (viewState.NighttimeLowPatternMatches.Count > 0)
                        stats["NighttimeLowsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MostSignificatLowFoundFormatString1, viewState.NighttimeLowPatternMatches[0].ShortDisplay);
                    else
                        stats["NighttimeLowsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_NoSignificantIssuesDetected);

                    if (viewState.DaytimeLowPatternMatches.Count > 0)
                        stats["DaytimeLowsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MostSignificatLowFoundFormatString1, viewState.DaytimeLowPatternMatches[0].ShortDisplay);
                    else
                        stats["DaytimeLowsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_NoSignificantIssuesDetected);

                    if (viewState.NighttimeHighPatternMatches.Count > 0)
                        stats["NighttimeHighsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MostSignificatHighFoundFormatString1, viewState.NighttimeHighPatternMatches[0].ShortDisplay);
                    else
                        stats["NighttimeHighsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_NoSignificantIssuesDetected);

                    if (viewState.DaytimeHighPatternMatches.Count > 0)
                        stats["DaytimeHighsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MostSignificatHighFoundFormatString1, viewState.DaytimeHighPatternMatches[0].ShortDisplay);
                    else
                        stats["DaytimeHighsWorst"] = Program.ResourceLookup(ResourceKeyTypes.MainWindow_NoSignificantIssuesDetected);

                    // The short date pattern "d" is used here, unlike the long pattern in the
                    // settings text.
                    string startDate = viewState.DateTimeStartView == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeStartView.ToString("d");
                    string endDate = viewState.DateTimeEndView == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeEndView.ToString("d");
                    stats["PatternDatesSelected"] = string.Format("{0} - {1}", startDate, endDate);
                }

                // The nighttime range, days with glucose, meters per day and target range are
                // shown even in blinded mode, as long as summary statistics exist.
                if (patientContext != null)
                    stats["NighttimeRange"] = patientContext.NighttimeRange.ShortDisplayWithoutName;

                // Shows days with glucose out of the view size followed by the days label; 5 and 7
                // give the format's "5 of 7" text plus the days word.
                stats["DaysWithGlucose"] = string.Concat(Program.ResourceLookup(ResourceKeyTypes.Common_NofMFormatString2, viewState.DaysWithGlucose, viewState.CurrentViewSize), " ", Program.ResourceLookup(ResourceKeyTypes.Common_Days));
                // "N1" rounds to one decimal with culture separators, so 2.36 shows as 2.4.
                stats["MetersPerDay"] = viewState.MetersPerDay.ToString("N1");

                // Only the first target range is shown; with no ranges the label stays empty.
                if (viewState.TargetLowHighRanges.Count > 0)
                {
                    stats["TargetRange"] = string.Format("{0} {1}", viewState.TargetLowHighRanges[0].ShortDisplayWithoutName, unitString);
                }
            }

            return stats;
        }
    }
}
