/*
 * Drives the Success Report tab and holds a few helpers for the pattern chart.
 * DoCreateSuccessReportCharts builds the three charts kept in m_successReportState and places them
 * on screen. DoCalculateAutoEndingPeriods derives two comparison periods from the patient's data
 * span and the chosen period type. DoUpdateSuccessReport clears and redraws the charts and
 * computes the stats; only when the state's IsForScreenUpdate is set does it also rebind the three
 * stat grids. The report generator calls DoUpdateSuccessReport on a copied state with that flag
 * off, so the same calculations feed both the screen and the document. The Print and View buttons
 * share DoHandleSuccessReportPrintReport, which differs only in the verb it passes on.
 */
namespace Pridanor.Tools.DataManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.DataVisualization.Charting;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.XPath;

    using Pridanor.Common;
    using Pridanor.Common.Data;

    public partial class MainWindow : Window
    {
        #region Pattern Chart private methods

        /// <summary>
        /// Adds three series to the chart, each holding one point at the same fixed time: a
        /// FastPoint series named "Empty" at value 0.9, and two zero-valued SplineArea series
        /// placed in the "PatternLow" and "PatternHigh" chart areas. Those two areas must already
        /// exist in the chart.
        /// </summary>
        private void DoFillInFakePointForPatternChart( Chart chart )
        {
            Series fakeSeries = null;

            fakeSeries = new Series();
            fakeSeries.Name = "Empty";
            fakeSeries.ChartType = SeriesChartType.FastPoint;
            fakeSeries.MarkerSize = 6;
            fakeSeries.MarkerBorderColor = System.Drawing.Color.Black;
            fakeSeries.MarkerStyle = MarkerStyle.Diamond;
            fakeSeries.MarkerColor = System.Drawing.Color.Red;
            fakeSeries.ShadowOffset = 0;
            DateTime fakeTime = new DateTime( 2010, 1, 1, 1, 1, 1 );
            // ToOADate turns the time into the double that the chart's date X axis uses for point
            // positions.
            DataPoint fakePoint = new DataPoint( (double)fakeTime.ToOADate(), 0.9d );
            fakeSeries.Points.Add( fakePoint );
            chart.Series.Add( fakeSeries );

            Series lowSummarySeries = new Series();
            const string lowChartArea = "PatternLow";
            lowSummarySeries.ChartArea = lowChartArea;
            lowSummarySeries.Name = "SummaryLow";
            lowSummarySeries.IsVisibleInLegend = false;
            lowSummarySeries.ChartType = SeriesChartType.SplineArea;
            // LineTension and PointWidth are custom chart properties set by string. A tension of
            // 0.01 draws the spline area with almost straight segments between points.
            lowSummarySeries["LineTension"] = "0.01";
            lowSummarySeries.Color = System.Drawing.Color.FromArgb(64, Program.ColorPatternLow);
            lowSummarySeries["PointWidth"] = "1.0";
            lowSummarySeries.BorderWidth = 1;
            lowSummarySeries.BorderColor = System.Drawing.Color.DarkGray;
            chart.Series.Add( lowSummarySeries );
            var dt = new DateTime( 2010, 1, 1, 1, 1, 1 );
            var initialLowPoint = new DataPoint( (double)dt.ToOADate(), (double)0.0 );
            // SummaryLow and SummaryHigh are named so that other code can find these series by
            // name.
            lowSummarySeries.Points.Add( initialLowPoint );

            Series highSummarySeries = new Series();
            const string highChartArea = "PatternHigh";
            highSummarySeries.ChartArea = highChartArea;
            highSummarySeries.Name = "SummaryHigh";
            highSummarySeries.IsVisibleInLegend = false;
            highSummarySeries.ChartType = SeriesChartType.SplineArea;
            highSummarySeries[ "LineTension" ] = "0.01";
            highSummarySeries.Color = System.Drawing.Color.FromArgb(64, Program.ColorPatternLow );
            highSummarySeries[ "PointWidth" ] = "1.0";
            highSummarySeries.BorderWidth = 1;
            highSummarySeries.BorderColor = System.Drawing.Color.DarkGray;
            chart.Series.Add( highSummarySeries );
            var highTime = new DateTime( 2010, 1, 1, 1, 1, 1 );
            var initialHighPoint = new DataPoint( (double)highTime.ToOADate(), (double)0.0 );
            highSummarySeries.Points.Add( initialHighPoint );
        }

        /// <summary>
        /// Adjusts the display of the "Default" area between the three pattern charts.
        /// </summary>
        /// <param name="isForDisplay">Indicates whether we are adjusting for on-screen chart, or adjusting for printing/report output.</param>
        private void DoAdjustPatternChartAreas( Chart chart, bool isForDisplay )
        {
            // Chart area positions are percentages of the whole chart. The "Default" area is sized
            // first, and PatternHigh and then PatternLow are stacked directly below it, so the
            // order of the steps matters.
            if( chart != null )
            {
                //adjust to balance print/display
                const float defaultHeight = 42f + 16f;
                const float paddedHeight = defaultHeight + 4f;

                //don't un-necessarily use padded height --> and don't mess with it on screen
                float activeHeight = defaultHeight;
                float activeHighLowHeight = 14f;
                var activeDefaultArea = chart.ChartAreas[ "Default" ];

                //adjust for reports - some different conditions here
                if( !isForDisplay )
                {
                    // This only runs for report output, and only when the first title is empty.
                    // Titles[0] and Legends[0] must therefore exist.
                    if( CommonExtensions.IsNullOrEmpty( chart.Titles[ 0 ].Text ) )
                    {
                        // The empty-title case grows the Default area from 58 to 62 and moves it
                        // up by 4. Its bottom edge stays where it was, so the two pattern areas
                        // below keep their places.
                        activeHeight = paddedHeight;

                        activeDefaultArea.Position.Y = activeDefaultArea.Position.Y - 4f;
                        chart.Legends[ 0 ].Position.Y = 0.5f;
                    }
                }

                //regardless, we need to adjust the bounds of the indicated area
                activeDefaultArea.Position.Height = activeHeight;

                const string defaultAreaName = "Default";

                chart.ChartAreas[ "PatternHigh" ].Position.Height = activeHighLowHeight;
                // PatternHigh starts where Default ends. For example, if Default has Y 10 and
                // height 58, PatternHigh spans 68 to 82.
                chart.ChartAreas[ "PatternHigh" ].Position.Y = chart.ChartAreas[ defaultAreaName ].Position.Y + chart.ChartAreas[ defaultAreaName ].Position.Height;

                const string patHighAreaName = "PatternHigh";

                chart.ChartAreas[ "PatternLow" ].Position.Height = activeHighLowHeight;
                // PatternLow starts where PatternHigh ends and then moves down by a further 2. In
                // the example above it spans 84 to 98, leaving a gap of 2 between the pattern
                // areas.
                chart.ChartAreas[ "PatternLow" ].Position.Y = chart.ChartAreas[ patHighAreaName ].Position.Y + chart.ChartAreas[ patHighAreaName ].Position.Height;

                //adjust low pattern lower only to make some more room on the initial ChartArea "Default" as a display effect/trade-off
                chart.ChartAreas[ "PatternLow" ].Position.Y += 2f;
            }
        }

        private void DoCalculatePatternMaps( PatternTabState viewState )
        {
            // Whenever the list is non-empty, entries 1 and 2 are read, so a non-empty list must
            // hold at least three ranges. Entry 2 feeds the high map and entry 1 the low map.
            if( viewState.TargetLowHighRanges.Count > 0 )
            {
                viewState.CurrentPatternMapHigh = PatternTools.CreateHighPatternMap( viewState.TargetLowHighRanges[ 2 ] );
                viewState.CurrentPatternMapLow = PatternTools.CreateLowPatternMap( viewState.TargetLowHighRanges[ 1 ] );

                //scale high map
                viewState.CurrentPatternMapHigh = PatternTools.ScalePatternMap( viewState.CurrentPatternMapHigh, 1.0f, viewState.PatternScaledMaxHigh );

                //scale low map
                viewState.CurrentPatternMapLow = PatternTools.ScalePatternMap( viewState.CurrentPatternMapLow, 1.0f, viewState.PatternScaledMaxLow );
            }
        }

        private static double DoCalculateMaxPatternWeightFromViewSize( int viewSize )
        {
            // The result is 80% of the view size with a floor of 2.0. A view size of 2 gives 1.6,
            // which is raised to 2.0; a view size of 3 gives 2.4.
            return Math.Max( 2.0, viewSize * 0.8 );
        }

        #endregion
        //--------------------------------------------------------------------------------
        #region Success Report methods

        private void DoUpdateSuccessReportTab()
        {
            // The print and view buttons are enabled only while Program.GlobalPatientContext is
            // set.
            bool enable = false;

            if( Program.GlobalPatientContext != null )
            {
                enable = true;
            }

            m_ctrlSuccessReportPrintReport.IsEnabled = enable;
            m_ctrlSuccessReportViewReport.IsEnabled = enable;
        }

        /// <summary>
        /// Screen path: it updates the tab's own state, whose IsForScreenUpdate setting decides
        /// whether the grids are touched.
        /// </summary>
        private void DoUpdateSuccessReport()
        {
            DoUpdateSuccessReport(m_successReportState,
                                  Program.GlobalPatientContext);
        }

        /// <summary>
        /// Sets the generic period and change headers on columns 1 to 3 of both improvement grids.
        /// Column 0 and the average glucose grid are left unchanged.
        /// </summary>
        private void DoUpdateSuccessReportLabels(MainWindow.SuccessReportTabState viewState)
        {
            //initialize the header values for the different periods, with the delta of course
            ((m_ctrlSuccessImprovementOtherStatsDataGrid.View as GridView).Columns[1]).Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DateRange1);
            ((m_ctrlSuccessImprovementOtherStatsDataGrid.View as GridView).Columns[2]).Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DateRange2);
            ((m_ctrlSuccessImprovementOtherStatsDataGrid.View as GridView).Columns[3]).Header = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ChangeColumnHeader);
            ((m_ctrlSuccessImprovementRangeStatsDataGrid.View as GridView).Columns[1]).Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DateRange1);
            ((m_ctrlSuccessImprovementRangeStatsDataGrid.View as GridView).Columns[2]).Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_DateRange2);
            ((m_ctrlSuccessImprovementRangeStatsDataGrid.View as GridView).Columns[3]).Header = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ChangeColumnHeader);

            return;
        }

        private void DoUpdateSuccessReport(MainWindow.SuccessReportTabState viewState,
                                           PatientContext patientContext)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // The A1c dirty flag is cleared on every update, including the blinded and no-data
                // paths.
                m_isSuccessA1cDirty = false;

                // There are three outcomes. With no patient or no glucose data, the charts and
                // stats are cleared and the generic headers are set. Blinded data gets suffixed
                // chart titles and cleared stats. Otherwise, the charts and stats are fully
                // recalculated.
                if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
                {
                    if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                    {
                        // Only the key metrics and hourly chart titles get the blinded suffix.
                        // DoClearSuccessChartsAndStats then leaves the charts without data.
                        viewState.KeySuccessMetricsChart.Titles[0].Text = String.Format("{0} {1}", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_KeySuccessMetricsChartTitle), Program.ResourceLookup(ResourceKeyTypes.Common_BlindedChartTitleSuffix));
                        viewState.HourlyAveragesChart.Titles[0].Text = String.Format("{0} {1}", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_AverageGlucoseValuesChartTitle), Program.ResourceLookup(ResourceKeyTypes.Common_BlindedChartTitleSuffix));

                        DoClearSuccessChartsAndStats(viewState);

                        if (viewState.IsForScreenUpdate)
                        {
                            m_ctrlSuccessImprovementOtherStatsDataGrid.DataContext = null;
                            m_ctrlSuccessImprovementRangeStatsDataGrid.DataContext = null;
                            m_ctrlSuccessAverageGlucoseStatsDataGrid.DataContext = null;
                            DoUpdateSuccessReportLabels(viewState);
                            DoResetColumnWidthsOnListGridView(m_ctrlSuccessImprovementOtherStatsDataGrid, 0);
                            DoResetColumnWidthsOnListGridView(m_ctrlSuccessImprovementRangeStatsDataGrid, 0);
                            DoResetColumnWidthsOnListGridView(m_ctrlSuccessAverageGlucoseStatsDataGrid, 0);
                        }
                    }
                    else
                    {
                        // Clearing runs first so that the three chart updates and two stat updates
                        // start from empty series. The stat calls come after the charts.
                        DoClearSuccessChartsAndStats(viewState);
                        DoUpdateKeySuccessMetricsChart(viewState, patientContext);
                        DoUpdateGlucoseRangeChart(viewState, patientContext);
                        DoUpdateHourlyChart(viewState, patientContext);
                        DoUpdateSuccessStats(viewState);
                        DoUpdateHourlyStats(viewState);

                        if (viewState.IsForScreenUpdate)
                        {
                            // The grids are fed from m_successReportState rather than the
                            // viewState parameter. Headers come from attributes on the
                            // XSuccessStats element, and the rows are split by the IsRangeStat
                            // attribute: '0' rows go to the other stats grid and '1' rows to the
                            // range stats grid.
                            if (m_successReportState.XSuccessStats != null && m_successReportState.XSuccessStats.IsNotNull())
                            {
                                //initialize the header values for the different periods, with the delta of course
                                ((m_ctrlSuccessImprovementOtherStatsDataGrid.View as GridView).Columns[1]).Header = m_successReportState.XSuccessStats.GetAttribute("StatPeriod1Header");
                                ((m_ctrlSuccessImprovementOtherStatsDataGrid.View as GridView).Columns[2]).Header = m_successReportState.XSuccessStats.GetAttribute("StatPeriod2Header");
                                ((m_ctrlSuccessImprovementOtherStatsDataGrid.View as GridView).Columns[3]).Header = m_successReportState.XSuccessStats.GetAttribute("DeltaHeader");

                                //initialize the header values for the different periods, with the delta of course
                                ((m_ctrlSuccessImprovementRangeStatsDataGrid.View as GridView).Columns[1]).Header = m_successReportState.XSuccessStats.GetAttribute("StatPeriod1Header");
                                ((m_ctrlSuccessImprovementRangeStatsDataGrid.View as GridView).Columns[2]).Header = m_successReportState.XSuccessStats.GetAttribute("StatPeriod2Header");
                                ((m_ctrlSuccessImprovementRangeStatsDataGrid.View as GridView).Columns[3]).Header = m_successReportState.XSuccessStats.GetAttribute("DeltaHeader");

                                m_ctrlSuccessImprovementOtherStatsDataGrid.DataContext = m_successReportState.XSuccessStats.Element.SelectNodes("Stat[@IsRangeStat='0']");
                                m_ctrlSuccessImprovementRangeStatsDataGrid.DataContext = m_successReportState.XSuccessStats.Element.SelectNodes("Stat[@IsRangeStat='1']");
                                // The average glucose grid binds to every Stat node of
                                // XHourlyStats, with no filter.
                                m_ctrlSuccessAverageGlucoseStatsDataGrid.DataContext = m_successReportState.XHourlyStats.Element.SelectNodes("Stat");
                            }
                            else
                            {
                                m_ctrlSuccessImprovementOtherStatsDataGrid.DataContext = null;
                                m_ctrlSuccessImprovementRangeStatsDataGrid.DataContext = null;
                                m_ctrlSuccessAverageGlucoseStatsDataGrid.DataContext = null;
                            }

                            // Column widths are reset after every rebind so the columns fit the
                            // new content.
                            DoResetColumnWidthsOnListGridView(m_ctrlSuccessImprovementOtherStatsDataGrid, 0);
                            DoResetColumnWidthsOnListGridView(m_ctrlSuccessImprovementRangeStatsDataGrid, 0);
                            DoResetColumnWidthsOnListGridView(m_ctrlSuccessAverageGlucoseStatsDataGrid, 0);
                        }
                    }
                }
                else
                {
                    DoClearSuccessChartsAndStats(viewState);
                    // On the no-data path, the labels are set whatever the value of
                    // IsForScreenUpdate.
                    DoUpdateSuccessReportLabels(viewState);
                }
            }
            finally
            {
                // The finally block clears the wait cursor even if a chart or stat update throws.
                Mouse.OverrideCursor = null;
            }
        }

        #endregion
        //--------------------------------------------------------------------------------

        private void DoCreateSuccessReportCharts()
        {
            // These must be created before any call to DoUpdateSuccessReport with
            // m_successReportState, since that method writes to all three charts.
            m_successReportState.GlucoseRangesPieChart = ChartBuilder.CreateSuccessDualPieCharts();
            m_successReportState.KeySuccessMetricsChart = ChartBuilder.CreateSuccessKeyMetricsChart();
            m_successReportState.HourlyAveragesChart = ChartBuilder.CreateSuccessHourlyAveragesChart();

            // Dock Fill makes each chart control fill its host on the tab.
            m_successReportState.GlucoseRangesPieChart.Dock = System.Windows.Forms.DockStyle.Fill;
            m_ctrlSuccessGlucoseRangesHost.Child = m_successReportState.GlucoseRangesPieChart;

            m_successReportState.KeySuccessMetricsChart.Dock = System.Windows.Forms.DockStyle.Fill;
            m_ctrlSuccessKeyMetricsHost.Child = m_successReportState.KeySuccessMetricsChart;

            m_successReportState.HourlyAveragesChart.Dock = System.Windows.Forms.DockStyle.Fill;
            m_ctrlSuccessAverageGlucoseHost.Child = m_successReportState.HourlyAveragesChart;

            //fill the different available update timing options (quarter, month, week)
            var sources = new List<KeyValuePair<string, Program.SuccessChartPeriodOptions>>();
            sources.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Quarterly), Program.SuccessChartPeriodOptions.Quarterly));
            sources.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Monthly), Program.SuccessChartPeriodOptions.Monthly));
            sources.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Weekly), Program.SuccessChartPeriodOptions.Weekly));
            m_ctrlSuccessReportPeriodOption.ItemsSource = sources;
            m_ctrlSuccessReportPeriodOption.SelectedIndex = 0;
        }

        private void DoUpdateDaysRangeOnSuccessReport(MainWindow.SuccessReportTabState viewState)
        {
            // The periods are recalculated before the display dates are refreshed, so
            // DoUpdateSuccessDisplayDates sees the new values.
            DoCalculateAutoEndingPeriods(Program.GlobalPatientContext, viewState);
            DoUpdateSuccessDisplayDates();

            // EndOfDatabase at MinValue or StartOfDatabase at MaxValue is the no-data state set by
            // DoCalculateAutoEndingPeriods. In that case, both date pickers lose their display
            // bounds.
            if (viewState.EndOfDatabase != DateTime.MinValue && viewState.StartOfDatabase != DateTime.MaxValue)
            {
                m_ctrlSuccessReportPeriod1Date.DisplayDateStart = viewState.StartOfDatabase;
                m_ctrlSuccessReportPeriod1Date.DisplayDateEnd = viewState.EndOfDatabase;
                m_ctrlSuccessReportPeriod2Date.DisplayDateStart = viewState.StartOfDatabase;
                m_ctrlSuccessReportPeriod2Date.DisplayDateEnd = viewState.EndOfDatabase;
            }
            else
            {
                m_ctrlSuccessReportPeriod1Date.DisplayDateStart = null;
                m_ctrlSuccessReportPeriod1Date.DisplayDateEnd = null;
                m_ctrlSuccessReportPeriod2Date.DisplayDateStart = null;
                m_ctrlSuccessReportPeriod2Date.DisplayDateEnd = null;
            }
        }

        private void DoCalculateAutoEndingPeriods(PatientContext patientContext,
                                                  MainWindow.SuccessReportTabState viewState)
        {
            if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
            {
                // EndOfDatabase is the date of the last reading plus TimeOfDayRange.Midnight, and
                // StartOfDatabase is the date of the first reading. All periods below are counted
                // back from that end date, D.
                viewState.EndOfDatabase = patientContext.LastGlucoseDisplayTime.Date + TimeOfDayRange.Midnight;
                viewState.StartOfDatabase = patientContext.FirstGlucoseDisplayTime.Date;

                switch (viewState.CurrentPeriodType)
                {
                    case Program.SuccessChartPeriodOptions.Quarterly:
                        // Quarterly: Period2 runs from D minus 3 months to EndOfDatabase. Period1
                        // runs from D minus 6 months to the day before Period2 starts, so the two
                        // periods meet without overlapping.
                        viewState.Period1StartDate = viewState.EndOfDatabase.Date.AddMonths(-6);
                        viewState.Period1EndDate = viewState.EndOfDatabase.Date.AddMonths(-3).AddDays(-1) + TimeOfDayRange.Midnight;
                        viewState.Period2StartDate = viewState.EndOfDatabase.Date.AddMonths(-3);
                        viewState.Period2EndDate = viewState.EndOfDatabase;
                        break;
                    case Program.SuccessChartPeriodOptions.Monthly:
                        // Monthly uses the same pattern with 1-month periods. Period1 runs from D
                        // minus 2 months to the day before D minus 1 month.
                        viewState.Period1StartDate = viewState.EndOfDatabase.Date.AddMonths(-2);
                        viewState.Period1EndDate = viewState.EndOfDatabase.Date.AddMonths(-1).AddDays(-1) + TimeOfDayRange.Midnight;
                        viewState.Period2StartDate = viewState.EndOfDatabase.Date.AddMonths(-1);
                        viewState.Period2EndDate = viewState.EndOfDatabase;
                        break;
                    case Program.SuccessChartPeriodOptions.Weekly:
                        // Weekly: Period1 covers days D-13 to D-7, and Period2 covers D-6 to D.
                        // That is two back-to-back spans of seven calendar days each.
                        viewState.Period1StartDate = viewState.EndOfDatabase.Date.AddDays(-13);
                        viewState.Period1EndDate = viewState.EndOfDatabase.Date.AddDays(-7) + TimeOfDayRange.Midnight;
                        viewState.Period2StartDate = viewState.EndOfDatabase.Date.AddDays(-6);
                        viewState.Period2EndDate = viewState.EndOfDatabase;
                        break;
                    // Any other period type keeps the previous period dates, while the database
                    // bounds are still refreshed.
                    default:
                        break;
                }
            }
            else
            {
                // With no data, every start is set to MaxValue and every end to MinValue.
                // DoUpdateDaysRangeOnSuccessReport tests for this no-data state.
                viewState.EndOfDatabase = DateTime.MinValue;
                viewState.StartOfDatabase = DateTime.MaxValue;
                viewState.Period1StartDate = DateTime.MaxValue;
                viewState.Period1EndDate = DateTime.MinValue;
                viewState.Period2StartDate = DateTime.MaxValue;
                viewState.Period2EndDate = DateTime.MinValue;
            }
        }

        private void m_ctrlSuccessReportPrintReport_Click(object sender, RoutedEventArgs e)
        {
            // Print sends true, so the generated file is handed on with the "Print" verb.
            DoHandleSuccessReportPrintReport( /*directly to Printer*/true);
        }

        private void m_ctrlSuccessReportViewReport_Click(object sender, RoutedEventArgs e)
        {
            // View sends false, so the same file is opened with the "Open" verb.
            DoHandleSuccessReportPrintReport( /*directly to Printer*/false);
        }

        /// <summary>
        /// Builds the report file, then has it printed or opened through DoStartProcessOnFile with
        /// "Print" or "Open". Nothing happens when no file was produced. A PridaNorException, such
        /// as a missing template, shows its message in a message box, and any other exception goes
        /// through FireMessage. Both are logged first, and the cursor is always reset.
        /// </summary>
        private void DoHandleSuccessReportPrintReport( bool isDirectToPrinter )
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                //we'll use this report/string on either a print-direct (to printer) or open view (in Word), determined by the caller passed in isDirectToPrinter
                string tempPath = DoGenerateSuccessReportReport( m_successReportState,  Program.GlobalPatientContext );

                if( !string.IsNullOrEmpty( tempPath ) && File.Exists( tempPath ) )
                {
                    DoStartProcessOnFile( tempPath, isDirectToPrinter ? "Print" : "Open");
                }
            }
            catch( PridaNorException ex )
            {
                ProgramContext.Current.AddSessionLogEntrySync( new LogEntry( LogEntryCategory.Error, ex.ToString() ) );
                MessageWindow.Show( this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None );
            }
            catch(Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync( new LogEntry( LogEntryCategory.Error, ex.ToString() ) );
                FireMessage( "DoShowUnhandledException", ex.Message );
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
