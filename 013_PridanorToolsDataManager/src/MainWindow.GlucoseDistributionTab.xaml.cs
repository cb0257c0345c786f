/*
 * Builds the modal-day hourly trend chart and handles the glucose distribution tab's controls: the
 * time-of-day pie buttons, the date-range slider with its drag timer, the view-size picker and the
 * report buttons. DoUpdateHourlyTrendChart sends each sorted reading through an HourlyCalculator
 * that applies the day, time and glucose-range criteria. It then groups the kept readings into one
 * chart series per calendar day, all placed on the same reference day so hours line up. The
 * distribution handlers keep their date window in m_glucoseDistributionState, derive start and end
 * criteria from slider indices, and then call DoUpdateDistributionCharts or
 * DoUpdateHistogramChart. Every handler catches exceptions, logs them to the session log and
 * raises "DoShowUnhandledException" instead of letting them escape the UI event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Threading;
using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Updates the hourly trend chart.
        /// </summary>
        /// <param name="viewState">To update, not null</param>
        /// <param name="patientContext">To base the histogram upon, not null</param>
        /// <param name="dateTimeStartCriteria">Initial date selected</param>
        /// <param name="dateTimeEndCriteria">Final date selected</param>
        private void DoUpdateHourlyTrendChart(HourlyTrendTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            // The wait cursor is set inside the try so the finally block always clears it, even
            // when chart building throws part way through.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                string displaySettings = string.Empty;
                // DisplayedSettings is cleared first so a stale description from an earlier
                // patient or range is never left in place if a later step throws.
                viewState.DisplayedSettings = displaySettings;

                // With no patient, Guid.Empty is passed on, so the target strip line is still
                // drawn from whatever range Program returns for that id.
                Guid patientId = Guid.Empty;
                if (patientContext != null)
                {
                    patientId = patientContext.PatientId;
                }
                GlucoseRange targetGlucoseRange = Program.GetPatientTargetGlucoseRange(patientId);

                // Only the first entry of the generated list is used from here on, both for the
                // strip line and for nothing else in this method.
                List<GlucoseRange> graphingLHGlucoseTargetList = Program.GenerateGlucoseTargetLowHighListFromTarget(targetGlucoseRange);
                targetGlucoseRange = graphingLHGlucoseTargetList[0]; // from here on out, use this one

                // Strip lines are cleared before adding so repeated updates do not stack target
                // bands on the Y axis.
                viewState.TheChart.ChartAreas["Default"].AxisY.StripLines.Clear();
                StripLine stripLine = new StripLine();
                stripLine.BorderWidth = 0;
                // The offset is converted from mg/dL only when the display is in mmol/L, so the
                // band lines up with the Y values plotted below, which use the same conversion.
                stripLine.IntervalOffset = Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)(targetGlucoseRange.MinValue)) : targetGlucoseRange.MinValue;
                // The width is computed in mg/dL as max minus min; for example, a 70–180 target
                // gives an offset of 70 and a width of 110 before any conversion.
                stripLine.StripWidth = targetGlucoseRange.MaxValue - targetGlucoseRange.MinValue;
                if (Program.IsDisplayMMolUnits)
                {
                    // In mmol mode the mg/dL width is converted as a whole difference, through a
                    // uint, rather than by subtracting two converted bounds.
                    stripLine.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(Convert.ToUInt32(stripLine.StripWidth));
                }
                stripLine.BackColor = Program.ColorGlucoseTarget;
                viewState.TheChart.ChartAreas["Default"].AxisY.StripLines.Add(stripLine);

                // A null context and an empty reading list both fall through to the else branch at
                // the end, which shows a no-patient or no-data title.
                if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
                {
                    // Blinded data is never plotted; the title shows the blinded text and the
                    // statistics are set to null, so nothing numeric reaches the view.
                    if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                    {
                        displaySettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayTrendChart_BlindedText);
                        viewState.DisplayedSettings = displaySettings;
                        viewState.TheChart.Titles["Default"].Text = displaySettings;

                        viewState.TheChart.Series.Clear();
                        viewState.XHourlyStats = null;

                        // The placeholder series keeps the chart area and its axes visible even
                        // though every real series was removed.
                        DoFillInFakePointForHourlyTrendChart(viewState.TheChart);
                    }
                    else
                    {
                        string systemDisplayName = patientContext == null ? "?" : patientContext.SystemDisplayName;
                        viewState.TheChart.Titles["Default"].Text = Program.ResourceLookup(ResourceKeyTypes.ModalDayTrendChart_ChartTitleFormatString1, systemDisplayName);

                        // The calculator receives all criteria before any reading is added,
                        // because it decides per reading, in Add, whether that reading fits.
                        HourlyCalculator hourlyCalc = new HourlyCalculator();
                        hourlyCalc.SensorCriteria.StartDateCriteria = dateTimeStartCriteria;
                        hourlyCalc.SensorCriteria.EndDateCriteria = dateTimeEndCriteria;

                        // Both dates must differ from CommonValues.EmptyDateTime for the explicit
                        // range text to be shown; if either is empty, the text says all dates,
                        // although the raw dates are still copied into the criteria above.
                        if (dateTimeStartCriteria != CommonValues.EmptyDateTime && dateTimeEndCriteria != CommonValues.EmptyDateTime)
                        {
                            displaySettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayTrendChart_CustomCriteriaFromToDateFormatString2, dateTimeStartCriteria.ToString("D"), dateTimeEndCriteria.ToString("D"));
                        }
                        else
                        {
                            displaySettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayTrendChart_CustomCriteriaAllDates);
                        }
                        displaySettings += Environment.NewLine;

                        bool isAdvancedCalendarCriteria = true;
                        if (isAdvancedCalendarCriteria)
                        {
                            string stringForPrintOutput = string.Empty;

                            // The calculator gets the converted day list even when it is empty; an
                            // empty list is described as all days of the week in the settings
                            // text.
                            hourlyCalc.SensorCriteria.DaysOfTheWeek = GlobalizationUtils.GetSystemDayOfWeek(m_currentDaysOfTheWeek);
                            if (m_currentDaysOfTheWeek.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(stringForPrintOutput))
                                {
                                    stringForPrintOutput += " ## ";
                                }
                                stringForPrintOutput += Program.ResourceLookup(ResourceKeyTypes.Common_WithDaysOfTheWeek) + " ";

                                List<string> listofMultipleDays = new List<string>();
                                foreach (DaysOfWeek dayOfTheWeek in m_currentDaysOfTheWeek)
                                {
                                    // Each DaysOfWeek value is cast straight to DayOfWeek, so the
                                    // two enums must share numeric values for the abbreviated
                                    // names to match the selected days.
                                    listofMultipleDays.Add(DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek)dayOfTheWeek));
                                }
                                stringForPrintOutput += string.Join(", ", listofMultipleDays.ToArray());
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(stringForPrintOutput))
                                {
                                    stringForPrintOutput += " ## ";
                                }
                                stringForPrintOutput += Program.ResourceLookup(ResourceKeyTypes.Common_WithAllDaysOfTheWeek);
                            }

                            // The same list instance held in m_currentTimesOfTheDay is handed to
                            // the criteria, and an empty list is described as all times of the
                            // day.
                            hourlyCalc.SensorCriteria.TimesOfTheDay = m_currentTimesOfTheDay;
                            if (m_currentTimesOfTheDay.Count > 0)
                            {
                                stringForPrintOutput += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaTimesOfTheDay) + " ";

                                List<string> listofTimes = new List<string>();
                                foreach (TimeOfDayRange timeOfTheDay in m_currentTimesOfTheDay)
                                {
                                    listofTimes.Add(timeOfTheDay.Display);
                                }
                                stringForPrintOutput += string.Join(", ", listofTimes.ToArray());
                            }
                            else
                            {
                                stringForPrintOutput += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaAllTimesOfTheDay);
                            }

                            // Every selected range is passed to the calculator, but the text lists
                            // them only when the first one is not Program.GlucoseRangeAll.
                            foreach (GlucoseRange customRange in viewState.CurrentGlucoseRanges)
                            {
                                hourlyCalc.SensorCriteria.GlucoseRanges.Add(customRange);
                            }
                            if (viewState.CurrentGlucoseRanges.Count > 0 && viewState.CurrentGlucoseRanges[0] != Program.GlucoseRangeAll)
                            {
                                stringForPrintOutput += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaGlucoseValues) + " ";

                                List<string> listofGlucoseValues = new List<string>();
                                foreach (GlucoseRange glucoseValue in viewState.CurrentGlucoseRanges)
                                {
                                    listofGlucoseValues.Add(glucoseValue.ShortDisplay);
                                }
                                stringForPrintOutput += string.Join(", ", listofGlucoseValues.ToArray());
                            }
                            else
                            {
                                stringForPrintOutput += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaAllGlucoseValues);
                            }

                            displaySettings += stringForPrintOutput;
                        }
                        else
                        {
                            hourlyCalc.SensorCriteria.GlucoseRanges.Add(Program.GlucoseRangeAll);

                            displaySettings += Program.ResourceLookup(ResourceKeyTypes.Common_WithAllDaysOfTheWeek);
                            displaySettings += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaAllTimesOfTheDay);
                            displaySettings += " " + Program.ResourceLookup(ResourceKeyTypes.Common_CustomCriteriaAllGlucoseValues);
                        }

                        viewState.DisplayedSettings = displaySettings;

                        // listEgvs collects only the readings that the calculator accepted, so the
                        // chart shows the same filtered set that the statistics are built from.
                        List<GlucoseData> listEgvs = new List<GlucoseData>();
                        foreach (GlucoseData egv in patientContext.GlucoseDataListSorted)
                        {
                            hourlyCalc.Add(egv.DisplayTime, egv.Value);
                            // After Add, the running count goes up only when the reading passes
                            // the criteria; a count that no longer equals the number kept so far
                            // marks this reading as accepted. For example, with 5 kept and a count
                            // of 6, the reading is added and both become 6.
                            if (hourlyCalc.SummaryStats.RunningCount != listEgvs.Count) // track number of fit values..for graphing
                            {
                                listEgvs.Add(egv);
                            }
                        }
                        // The kept readings are sorted by display time because the day-bucketing
                        // loop below walks forward one day at a time and assumes non-decreasing
                        // times.
                        listEgvs.Sort(delegate(GlucoseData first, GlucoseData second) { return (first.DisplayTime.CompareTo(second.DisplayTime)); });
                        // Calculate runs once, after every reading has been added, so the XML
                        // statistics built at the end reflect the whole filtered set.
                        hourlyCalc.Calculate();

                        int countOfEpochs = 0;
                        viewState.TheChart.Series.Clear();
                        // With no readings left after filtering, the placeholder point is shown,
                        // but statistics are still produced from the calculator.
                        if (listEgvs.Count > 0)
                        {
                            DateTime currentDate = new DateTime(2010, 1, 1);
                            // Bucketing starts at the date of the earliest kept reading, so no
                            // empty series are created before the data begins.
                            DateTime previousDate = listEgvs[0].DisplayTime.Date;
                            // The bucket's upper bound is previousDate plus
                            // TimeOfDayRange.Midnight; a reading at or before this bound belongs
                            // to the current day's series.
                            DateTime previousDatePlus12am = previousDate + TimeOfDayRange.Midnight;

                            // The chart doesn't respond well to typical hourly point plotting.  Each day was way too far apart in pixel space and you had to always scroll lots
                            // to even get a take on the trend.  Instead, we create a separate series for each consecutive day, all plotted onto the same
                            // reference day.  This has the effect of showing hours from 12AM to 12AM at an almost daily temporal resolution.
                            Series currentSeries = null;
                            // The index is moved back in the else branch, so the loop can visit
                            // the same reading several times while the day bound moves forward one
                            // day per pass until the reading fits.
                            for (int i = 0; i < listEgvs.Count; i++)
                            {
                                GlucoseData glucose = listEgvs[i];

                                if (glucose.DisplayTime >= previousDate) // skip any values before the current day
                                {
                                    // A reading past the bound closes the current day; days with
                                    // no readings pass through this branch without ever creating a
                                    // series.
                                    if (glucose.DisplayTime <= previousDatePlus12am) // show values that are within the current day
                                    {
                                        // A series is created lazily on the first reading of a
                                        // day, so only days with data appear in the legend and in
                                        // countOfEpochs.
                                        if (null == currentSeries)
                                        {
                                            currentSeries = new Series();
                                            // The name uses the invariant culture so each day gets
                                            // a stable key in the chart's series collection, while
                                            // the legend text below follows the user's culture.
                                            currentSeries.Name = previousDate.ToString("ddd M/dd", DateTimeFormatInfo.InvariantInfo);
                                            currentSeries.LegendText = previousDate.ToString("ddd MMM dd");
                                            currentSeries.ChartType = SeriesChartType.FastPoint;
                                            currentSeries.MarkerSize = 7;
                                            currentSeries.MarkerBorderColor = Color.Black;
                                            // #VAL is replaced by the chart with each point's Y
                                            // value, so the default tooltip shows the day and the
                                            // reading.
                                            currentSeries.ToolTip = string.Format("{0}/{1} (#VAL)", previousDate.Month, previousDate.Day); // instead of using #VALX{MMM dd}
                                            currentSeries.ShadowOffset = 0;

                                            int dayOfTheWeek = 0;
                                            // With no day filter, or all seven days picked, styles
                                            // follow the real weekday; with a partial filter,
                                            // styles cycle by plotted-day order instead.
                                            if (m_currentDaysOfTheWeek.Count == 0 || m_currentDaysOfTheWeek.Count == 7)
                                            {
                                                dayOfTheWeek = (int)previousDate.DayOfWeek;
                                            }
                                            else
                                            {
                                                // For example, with only Mondays and Thursdays
                                                // selected, the first plotted day gets style 0 (red
                                                // diamond), the second gets style 1 (yellow circle),
                                                // and the eighth wraps back to style 0.
                                                dayOfTheWeek = countOfEpochs %  7;
                                            }
                                            if (dayOfTheWeek == 0) //Sunday
                                            {
                                                currentSeries.MarkerStyle = MarkerStyle.Diamond;
                                                currentSeries.MarkerColor = Color.Red;
                                            }
                                            if (dayOfTheWeek == 1) //Monday
                                            {
                                                currentSeries.MarkerStyle = MarkerStyle.Circle;
                                                currentSeries.MarkerColor = Color.Yellow;
                                            }
                                            if (dayOfTheWeek == 2) //Tuesday
                                            {
                                                currentSeries.MarkerStyle = MarkerStyle.Square;
                                                currentSeries.MarkerColor = Color.Orange;
                                            }
                                            if (dayOfTheWeek == 3) //Wednesday
                                            {
                                                currentSeries.MarkerStyle = MarkerStyle.Triangle;
                                                currentSeries.MarkerColor = Color.LawnGreen;
                                            }
                                            if (dayOfTheWeek == 4) //Thursday
                                            {
                                                currentSeries.MarkerStyle = MarkerStyle.Cross;
                                                currentSeries.MarkerColor = Color.Cyan;
                                            }
                                            if (dayOfTheWeek == 5) //Friday
                                            {
                                                currentSeries.MarkerStyle = MarkerStyle.Star4;
                                                currentSeries.MarkerColor = Color.Fuchsia;
                                            }
                                            if (dayOfTheWeek == 6) //Saturday
                                            {
                                                currentSeries.MarkerStyle = MarkerStyle.Star5;
                                                currentSeries.MarkerColor = Color.DodgerBlue;
                                            }
                                            // Series.Color is set to the marker color so the
                                            // legend swatch matches the points on screen.
                                            currentSeries.Color = currentSeries.MarkerColor; // same .. screen legend color should match the marker color

                                            viewState.TheChart.Series.Add(currentSeries);

                                            // The counter goes up only when a new series is added,
                                            // which is what drives the cycling styles for filtered
                                            // days.
                                            countOfEpochs++;
                                        }

                                        // Each reading keeps its time of day but is moved onto a
                                        // fixed reference day, so every daily series shares the
                                        // same 24-hour X range.
                                        DateTime x = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day) + glucose.DisplayTime.TimeOfDay;
                                        // The Y value is converted to mmol/L only when that unit
                                        // is displayed, matching the strip line's units.
                                        DataPoint dp = new DataPoint(x.ToOADate(), Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)glucose.Value) : glucose.Value);

                                        // The low and high checks use the raw mg/dL value whatever
                                        // the display unit, and a low result takes precedence over
                                        // a high one.
                                        bool isLow = CommonTools.IsLowGlucose(glucose.Value, false);
                                        bool isHigh = CommonTools.IsHighGlucose(glucose.Value, false);
                                        if (isLow)
                                        {
                                            // For a low or high reading, the point tooltip
                                            // replaces the series #VAL tooltip with a Low or High
                                            // label in place of the number.
                                            dp.ToolTip = string.Format("{0}/{1} ({2})", previousDate.Month, previousDate.Day, Program.ResourceLookup(ResourceKeyTypes.Common_Low));
                                        }
                                        else if (isHigh)
                                        {
                                            dp.ToolTip = string.Format("{0}/{1} ({2})", previousDate.Month, previousDate.Day, Program.ResourceLookup(ResourceKeyTypes.Common_High));
                                        }

                                        currentSeries.Points.Add(dp);
                                    }
                                    else // bump the date up by a day and expand our bucket
                                    {
                                        // Clearing the series makes the next accepted reading
                                        // start a fresh series for the following day.
                                        currentSeries = null;

                                        previousDate = previousDate + TimeSpan.FromDays(1);
                                        previousDatePlus12am = previousDate + TimeOfDayRange.Midnight;

                                        // The step back undoes the loop's increment, so the same
                                        // reading is tested again against the day that was just
                                        // advanced.
                                        i--; // go back one to recognize the daterange

                                    } // else
                                } // if
                            } // for
                        }
                        else
                        {
                            // The series were already cleared above, so the placeholder is the
                            // only series when no reading passed the criteria.
                            DoFillInFakePointForHourlyTrendChart(viewState.TheChart);
                        }

                        // The statistics are produced from the calculated HourlyCalculator and
                        // stored on the view state for later use.
                        XObject xobj = DoCreateHourlyXmlStatistics(hourlyCalc);
                        viewState.XHourlyStats = xobj;
                    }
                }
                else
                {
                    // Existing series are removed before the placeholder is added, so old patient
                    // data is never left visible.
                    viewState.TheChart.Series.Clear();
                    // A null context gets the no-patient title; a context with no readings gets
                    // the no-data title.
                    if (patientContext == null)
                    {
                        displaySettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayTrendChart_NoPatientSelected);
                    }
                    else
                    {
                        displaySettings += Program.ResourceLookup(ResourceKeyTypes.ModalDayTrendChart_NoDataChartTitle);
                    }
                    viewState.TheChart.Titles["Default"].Text = displaySettings;
                    DoFillInFakePointForHourlyTrendChart(viewState.TheChart);
                    viewState.DisplayedSettings = displaySettings;
                    viewState.XHourlyStats = null;
                }
            }
            finally
            {
                // Clearing the override returns the cursor to normal on every path, including the
                // blinded and no-data paths.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The ChartAreas XCross disappears once you pass-in an empty Series!  The graph is not activated until you pass
        /// in some Series.  As part of our design to ALWAYS show something pleasant in the upper left corner, but to reuse the existing
        /// settings infrastructure, we also pass a single Series with one Point to it, always in a set pattern.  We do this to
        /// get the same settings to show off .. so we can make certain other things like the larger time units along the bottom axis
        /// and such param changes to both appear.
        /// </summary>
        /// <param name="chart">To update</param>
        private void DoFillInFakePointForHourlyTrendChart(Chart chart)
        {
            // The placeholder is added without clearing the chart, so each caller in this file
            // clears Series first to keep it as the only series.
            Series series = null;
            series = new Series();
            series.Name = "Empty";
            series.LegendText = Program.ResourceLookup(ResourceKeyTypes.Common_Empty);
            series.ChartType = SeriesChartType.FastPoint;
            series.MarkerSize = 6;
            series.MarkerBorderColor = Color.Black;
            series.MarkerStyle = MarkerStyle.Diamond;
            series.MarkerColor = Color.Red;
            series.ShadowOffset = 0;
            // The reference day matches the one used for real readings, so the placeholder sits on
            // the same X range as plotted data.
            DateTime dayStart = new DateTime(2010, 1, 1, 1, 1, 1); // can't be 0:0:0.0 as it will trigger 12:00AM
            DataPoint dp = new DataPoint(dayStart.ToOADate(), 0.9);
            series.Points.Add(dp);
            // The series is named "Empty"; adding it again without clearing would give a second
            // series with the same name.
            chart.Series.Add(series);
        }

        private void DoCreateHourlyTrendModalDayChart()
        {
            // The update method looks up ChartAreas and Titles by the name "Default", so the chart
            // built here has to provide both.
            Chart chart = ChartBuilder.CreateHourlyTrendModalDayChart();
            // The chart is stored on m_hourlyTrendState before hosting, so later updates that
            // receive this state draw into the chart shown on screen.
            m_hourlyTrendState.TheChart = chart;
            // The Windows Forms chart is placed inside the WPF host, and UpdateLayout makes the
            // host measure it right away.
            m_ctrlHourlyTrendModalDayControlHost.Child = chart;
            m_ctrlHourlyTrendModalDayControlHost.UpdateLayout();
        }


        #region Glucose Distribution

        /// <summary>
        /// When the control that holds the chart changes size, the chart is hosed and ignores the dynamic change factor.
        /// When grid changes with available space, we trap that and resize the pie chart as well!
        /// </summary>
        private void DistributionTimeOfDayImage_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            try
            {
                // Only width changes are acted on, since the height is driven from the width in
                // this handler.
                if (e.WidthChanged)
                {
                    if (sender is Button)
                    {
                        Button button = sender as Button;
                        // Setting MinHeight to the new width keeps the button at least square as
                        // the grid column resizes.
                        button.MinHeight = e.NewSize.Width;

                        if (null != m_glucoseDistributionState.PieChart)
                        {
                            System.Drawing.Size old = m_glucoseDistributionState.PieChart.Size;
                            // The pie is made square and two pixels smaller than the button width;
                            // for example, a width of 200.6 truncates to 200 and gives a 198 by
                            // 198 chart.
                            System.Drawing.Size newOne = new System.Drawing.Size((int)e.NewSize.Width - 2, (int)e.NewSize.Width - 2); // fudge for margin
                            // Redrawing only when the size actually changes avoids redundant chart
                            // updates on repeated size events with the same width.
                            if (old != newOne)
                            {
                                m_glucoseDistributionState.PieChart.Size = newOne;

                                DoUpdateDistributionCharts();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the session log synchronously, while the user
                // only sees the message through FireMessage.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void DistributionTimeOfDayButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    Button button = sender as Button;

                    // unclick the current, click the new, update it's color
                    UniformGrid ug = m_ctrlTimeOfDayPieButtons;
                    // The old button is found by position in the UniformGrid, so each button's Tag
                    // must equal its own child index for the highlight to move correctly.
                    Button buttonPrev = ug.Children[m_glucoseDistributionState.CurrentTimeOfTheDayIndex] as Button;
                    buttonPrev.Background = Brushes.LightGray;
                    button.Background = Brushes.DarkSlateBlue;
                    // Tag is unboxed straight to int; a Tag of any other type throws here and is
                    // caught below.
                    m_glucoseDistributionState.CurrentTimeOfTheDayIndex = (int)button.Tag;

                    // The stored index is updated before the redraw so the histogram is built for
                    // the newly chosen time of day.
                    DoUpdateHistogramChart();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }

        }

        /// <summary>
        /// Set-up UI based upon whether a patient context is present
        /// </summary>
        private void DoUpdateGlucoseDistributionTab()
        {
            // Both report buttons follow whether a global patient context exists, since the report
            // is generated from Program.GlobalPatientContext.
            bool needsContext = false;

            if (Program.GlobalPatientContext != null)
            {
                needsContext = true;
            }

            m_ctrlDistributionPrintReport.IsEnabled = needsContext;
            m_ctrlDistributionViewReport.IsEnabled = needsContext;
        }

        /// <summary>
        /// Touching/scrubbing the starting date quickly updates the screen while you
        /// drag the scroll thumb.
        /// </summary>
        private void m_idleDragUpdateDistribution_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer can still fire once after being disabled, so IsEnabled is checked
                // again along with the loaded flag.
                if (m_isLoaded && m_idleDragUpdateDistribution != null && m_idleDragUpdateDistribution.IsEnabled)
                {
                    // A drag index of -1 is set whenever scrolling ends, so a value of zero or
                    // more means a thumb drag is still in progress.
                    if (m_glucoseDistributionState.CurrentDragIndex >= 0)
                    {
                        int iPickle = m_glucoseDistributionState.CurrentDragIndex;

                        // Redrawing only when the index differs from the last drawn one keeps a
                        // resting thumb from redrawing on every tick.
                        if (iPickle >= 0 && iPickle != m_glucoseDistributionState.PreviousDragIndex)
                        {
                            m_glucoseDistributionState.PreviousDragIndex = iPickle;

                            // The end bound is counted back from the database's last day by the
                            // distance between the last index and the drag index; for example,
                            // with a last index of 100 and a drag index of 97, it lands three days
                            // before that last day's bound.
                            DateTime endRange = m_glucoseDistributionState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_glucoseDistributionState.LastDateIndex - iPickle);
                            // Subtracting the view size and adding one tick makes the window cover
                            // exactly that many days, with the previous window's end excluded; a
                            // size of 7 gives seven days that end at endRange.
                            DateTime startRange = endRange - TimeSpan.FromDays(m_glucoseDistributionState.CurrentViewSize) + TimeSpan.FromTicks(1);

                            // The drag preview passes its range directly and leaves the stored
                            // criteria unchanged; only the scroll handler writes them once the
                            // drag ends.
                            DoUpdateDistributionCharts(startRange, endRange);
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

        private void m_ctrlDistributionDaysRangeSlider_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                switch (e.ScrollEventType)
                {
                    // Every scroll event except ThumbTrack ends a drag and commits a new position.
                    case ScrollEventType.EndScroll:
                    case ScrollEventType.First:
                    case ScrollEventType.LargeDecrement:
                    case ScrollEventType.LargeIncrement:
                    case ScrollEventType.Last:
                    case ScrollEventType.SmallDecrement:
                    case ScrollEventType.SmallIncrement:
                    case ScrollEventType.ThumbPosition:
                        // Resetting both drag indices to -1 makes any timer tick that is still
                        // queued do nothing.
                        m_glucoseDistributionState.CurrentDragIndex = -1;
                        m_glucoseDistributionState.PreviousDragIndex = -1;

                        // The preview timer is stopped before the full redraw so it cannot draw a
                        // stale drag position after the commit.
                        m_idleDragUpdateDistribution.IsEnabled = false;

                        // The slider value is floored so the date index is always a whole day.
                        m_glucoseDistributionState.CurrentDateIndex = Convert.ToInt32(Math.Floor(e.NewValue));

                        // This uses the same end-of-window formula as the drag preview, so the
                        // committed range matches the last previewed one.
                        m_glucoseDistributionState.DateTimeEndCriteria = m_glucoseDistributionState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_glucoseDistributionState.LastDateIndex - m_glucoseDistributionState.CurrentDateIndex);
                        // Start is the end minus the view size plus one tick, giving a window of
                        // exactly CurrentViewSize days.
                        m_glucoseDistributionState.DateTimeStartCriteria = m_glucoseDistributionState.DateTimeEndCriteria - TimeSpan.FromDays(m_glucoseDistributionState.CurrentViewSize) + TimeSpan.FromTicks(1);
                        // Writing the floored index back snaps the thumb to a whole-day position.
                        m_ctrlDistributionDaysRangeSlider.Value = m_glucoseDistributionState.CurrentDateIndex;
                        // The tooltip shows the committed window in short date form so the user
                        // can read the range after releasing the thumb.
                        m_ctrlDistributionDaysRangeSlider.ToolTip = string.Format("{0} - {1}", m_glucoseDistributionState.DateTimeStartCriteria.ToShortDateString(), m_glucoseDistributionState.DateTimeEndCriteria.ToShortDateString());

                        m_ctrlDistributionPopupDate.IsOpen = false;

                        DoUpdateDistributionCharts();
                        break;

                    // While the thumb is dragged, only the popup and the drag timer are updated,
                    // and the charts are redrawn by the timer tick instead.
                    case ScrollEventType.ThumbTrack:
                        // The thumb is found by name in the slider's template, so that template
                        // must contain a Thumb named CTRL_ScrollThumb.
                        Thumb scrollThumb = ClientTools.GetFrameworkElementByName<Thumb>(m_ctrlDistributionDaysRangeSlider, "CTRL_ScrollThumb");
                        DoUpdateScrollingPopupDate(e, m_glucoseDistributionState, m_ctrlDistributionPopupDate, m_ctrlDistributionPopupDateText, scrollThumb, m_idleDragUpdateDistribution);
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
        /// Any change in viewsize requires a change to the available slider space.
        /// </summary>
        private void m_ctrlDistributionViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The loaded check ignores selection events raised while the window is still being
                // set up.
                if (m_isLoaded && m_ctrlDistributionViewSize.SelectedItem != null)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // SelectedItem is converted to int, so each item in the list must convert to a
                    // whole number of days.
                    int viewSize = Convert.ToInt32(m_ctrlDistributionViewSize.SelectedItem);

                    // An unchanged size skips the recalculation and the redraw.
                    if (viewSize != m_glucoseDistributionState.CurrentViewSize)
                    {
                        m_glucoseDistributionState.CurrentViewSize = viewSize;

                        // The end of the window stays at the current date index, and only the
                        // start moves when the view size changes.
                        m_glucoseDistributionState.DateTimeEndCriteria = m_glucoseDistributionState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_glucoseDistributionState.LastDateIndex - m_glucoseDistributionState.CurrentDateIndex);
                        m_glucoseDistributionState.DateTimeStartCriteria = m_glucoseDistributionState.DateTimeEndCriteria - TimeSpan.FromDays(m_glucoseDistributionState.CurrentViewSize) + TimeSpan.FromTicks(1);

                        // The slider range is refreshed after the criteria are recalculated and
                        // before the redraw.
                        DoUpdateDaysRangeSliderValues(m_ctrlDistributionDaysRangeSlider, m_glucoseDistributionState);

                        DoUpdateDistributionCharts();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlDistributionPrintReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleDistributionPrintReport(true);
        }

        private void m_ctrlDistributionViewReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleDistributionPrintReport(false);
        }

        private void DoHandleDistributionPrintReport(bool isDirectToPrinter)
        {
            try
            {
                // The wait cursor covers both report generation and process start, and the finally
                // block clears it.
                Mouse.OverrideCursor = Cursors.Wait;

                // create file
                string outputFilespec = DoGenerateDistributionReport(m_glucoseDistributionState, Program.GlobalPatientContext);

                // open or print it
                if (!string.IsNullOrEmpty(outputFilespec) && File.Exists(outputFilespec))
                {
                    // The file is opened or printed only when generation returned a path and the
                    // file exists, so an empty result does nothing.
                    DoStartProcessOnFile(outputFilespec, isDirectToPrinter ? "Print" : "Open");
                }
            }
            catch (PridaNorException ex)
            {
                // Known application errors are logged and shown in a modal message box with their
                // own message.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));

                MessageWindow.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // Any other exception goes to the common unhandled-exception path after being
                // logged.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
            finally
            {
                // Clearing the override restores the cursor on success, on failure and when no
                // file was produced.
                Mouse.OverrideCursor = null;
            }

        }

        #endregion Glucose Distribution
    }
}
