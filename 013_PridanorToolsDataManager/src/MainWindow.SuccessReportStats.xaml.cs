/*
 * Computes and charts a two-period comparison of one patient's glucose control for the success
 * report tab, and packs stored XML statistics into a DataSet. The key metrics update and the
 * glucose range pie update both turn the patient's target range into a fixed band set (hypo, low,
 * target, high, hyper). They run that band set and the sorted readings through a
 * GlucoseRangesCalculator for each period and bind the results to chart series. Both write into
 * the view state's SuccessStatsPeriod1/2 lists. The key metrics update replaces those lists while
 * the range chart update appends to them, so the key metrics update has to run first or the range
 * entries are lost.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Threading;
using System.Xml;
using Aspose.Words;
using Aspose.Words.Reporting;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Client.Common;
using Pridanor.FileTransfer;
using Pridanor.Tools.DataManager.Properties;
using Path = System.IO.Path;
using ProgressBar = System.Windows.Controls.ProgressBar;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns null unless both stat XML wrappers exist and report IsNotNull. Otherwise it
        /// returns a DataSet with exactly two tables, SuccessStats and HourlySuccessStats, in that
        /// order; an empty element still yields its table, just with no columns or rows.
        /// </summary>
        private DataSet DoCreateDataSetForSuccessReportStats(SuccessReportTabState viewState)
        {
            DataSet dataSet = null;
            if (viewState.XSuccessStats != null &&
                viewState.XSuccessStats.IsNotNull() &&
                viewState.XHourlyStats != null &&
                viewState.XHourlyStats.IsNotNull())
            {
                dataSet = new DataSet();
                var successStatsDataTable = new DataTable("Stat");

                // The schema is read before the rows so the table has columns to load into. Each
                // read gets a fresh XmlNodeReader because a reader is used up once it has been
                // read through.
                if (!viewState.XSuccessStats.Element.IsEmpty)
                {
                    successStatsDataTable.ReadXmlSchema(new XmlNodeReader(viewState.XSuccessStats.Element));
                    successStatsDataTable.ReadXml(new XmlNodeReader(viewState.XSuccessStats.Element));
                }

                successStatsDataTable.TableName = "SuccessStats";

                var hourlySuccessStatsDataTable = new DataTable("Stat");

                if (!viewState.XHourlyStats.Element.IsEmpty)
                {
                    hourlySuccessStatsDataTable.ReadXmlSchema(new XmlNodeReader(viewState.XHourlyStats.Element));
                    hourlySuccessStatsDataTable.ReadXml(new XmlNodeReader(viewState.XHourlyStats.Element));
                }

                hourlySuccessStatsDataTable.TableName = "HourlySuccessStats";

                dataSet.Tables.Add(successStatsDataTable);
                dataSet.Tables.Add(hourlySuccessStatsDataTable);
            }

            return dataSet;
        }

        #region " Success Report Tab helper methods "

        /// <summary>
        /// This method generates the list of new glucose ranges used for success report calculations (lows, hypos, targetLow, targetHigh etc.)
        /// </summary>
        /// <param name="targetRange"></param>
        /// <returns></returns>
        private List<GlucoseRange> DoGetSuccessGlucoseRangesForTarget(GlucoseRange targetRange)
        {
            //
            // New ranges are low (55 - targetMin) , high (targetMax - 240), hypo (0 - 55), hyper (>240)
            // This functions recreates the success report glucose ranges based on the target range.
            // 

            // if this is a high only target then create the high range
            if (targetRange.MaxValue.Equals(Double.NaN))
            {
                // Double.Equals treats NaN as equal to NaN, unlike ==, so this catches a target
                // with no upper bound. Such a target is capped at 401 inclusive, which later makes
                // it the top band with no hyper range above it.
                targetRange.MaxValue = 401;
                targetRange.MaxOperator = MaxRangeOperator.LessThanOrEqual;
            }

            var ranges = new List<GlucoseRange>();

            // do some range calcs to allow glucose equal to the target ranges.
            if (targetRange.MinOperator == MinRangeOperator.GreaterThan)
            {
                // Strict bounds are turned into inclusive whole-number bounds so a reading equal
                // to the limit counts as in target. For example, a target of >70 and <180 becomes
                // >=71 and <=179, assuming whole-number readings.
                targetRange.MinOperator = MinRangeOperator.GreaterThanOrEqual;
                targetRange.MinValue += 1;
            }
            if (targetRange.MaxOperator == MaxRangeOperator.LessThan)
            {
                targetRange.MaxOperator = MaxRangeOperator.LessThanOrEqual;
                targetRange.MaxValue -= 1;
            }

            var minValue = targetRange.MinValue;
            var maxValue = targetRange.MaxValue;

            // if the target is equal or high glucose, hypo range is < 55, else its < target value
            if (minValue >= 55)
            {
                // A minimum of exactly 55 takes this branch, giving hypo <55, no low band, and a
                // target that starts at 55.
                ranges.Add(new GlucoseRange(Program.ResourceLookup(ResourceKeyTypes.Common_Hypoglycemia), MinRangeOperator.GreaterThanOrEqual, double.NaN, MaxRangeOperator.LessThan, 55));
            }
            else if (minValue < 55 && minValue > 39)
            {
                // A minimum between 39 and 55, exclusive, makes the hypo band run up to the target
                // minimum itself. A minimum of 39 or lower, or NaN (every comparison with NaN is
                // false), adds no hypo band at all.
                ranges.Add(new GlucoseRange(Program.ResourceLookup(ResourceKeyTypes.Common_Hypoglycemia), MinRangeOperator.GreaterThanOrEqual, double.NaN, MaxRangeOperator.LessThan, minValue));
            }

            // create low range if the min value is high enough, otherwise low range is merged into hypo range
            if (minValue > 55)
            {
                // Continuing the 71–179 example, this adds low >=55 and <71, so hypo, low and
                // target meet without gaps or overlap.
                ranges.Add(new GlucoseRange(Program.ResourceLookup(ResourceKeyTypes.Common_Low), MinRangeOperator.GreaterThanOrEqual, 55, MaxRangeOperator.LessThan, minValue));
            }

            // add target range to the calc
            ranges.Add(targetRange);

            // create the range for high and hyper
            if (maxValue < 240)
            {
                // With a maximum of 179, this adds high >179 to <=240 and then hyper >240 with an
                // open (NaN) upper bound.
                ranges.Add(new GlucoseRange(
                               Program.ResourceLookup(ResourceKeyTypes.Common_High), MinRangeOperator.GreaterThan, maxValue,
                               MaxRangeOperator.LessThanOrEqual, 240));

                ranges.Add(new GlucoseRange(
                               Program.ResourceLookup(ResourceKeyTypes.Common_Hyperglycemia), MinRangeOperator.GreaterThan, 240,
                               MaxRangeOperator.LessThanOrEqual, double.NaN));
            }
            else if (maxValue < 401)
            {
                // A maximum from 240 to 400 folds high into hyper, which starts just above the
                // target maximum. A maximum of 401, including the capped high-only case, adds
                // nothing above the target.
                ranges.Add(new GlucoseRange(
                               Program.ResourceLookup(ResourceKeyTypes.Common_Hyperglycemia), MinRangeOperator.GreaterThan, maxValue,
                               MaxRangeOperator.LessThanOrEqual, double.NaN));
            }

            // The list is ordered from lowest band to highest. The calculator's stats pairs are
            // created in this order, so charts and stat lists see the bands low to high.
            return ranges;
        }

        /// <summary>
        /// Builds and runs a calculator for one period. The date window is passed as criteria, and
        /// every sorted reading for the patient is added regardless of date. Callers must check
        /// IsCalculated before reading SummaryStats or the per-range percentages.
        /// </summary>
        private GlucoseRangesCalculator DoGetCalculatedStats(List<GlucoseRange> glucoseRanges, DateTime startDate, DateTime endDate, PatientContext patientContext)
        {
            var grc = new GlucoseRangesCalculator();

            // summary stats for any match will be calculated for every range match if this property is set to true
            grc.CalculateSummaryStatsForAnyMatch = true;

            // set the glucose ranges to find
            grc.SensorCriteria.GlucoseRanges = glucoseRanges;

            // set date range to filter
            grc.SensorCriteria.StartDateCriteria = startDate;
            grc.SensorCriteria.EndDateCriteria = endDate;

            foreach (var glucoseRange in glucoseRanges)
            {
                // There is one stats pair per range, added in the same order as the ranges.
                // Consumers read results by iterating GlucoseRangeStats, not by index.
                grc.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(glucoseRange));
            }

            // set the glucose data to be used
            foreach (var glucoseData in patientContext.GlucoseDataListSorted)
            {
                grc.Add(glucoseData.DisplayTime, glucoseData.Value);
            }

            // Calculate must come after the ranges, criteria and readings are all set, since
            // everything before it only configures the calculator.
            grc.Calculate();

            return grc;
        }

        /// <summary>
        /// Averages the A1c tests whose timestamps fall inside the period, with both ends
        /// inclusive. It loads its own patient context by id rather than using the one the caller
        /// already holds. For example, tests of 6.5 and 7.1 in the period give 6.8. With no tests
        /// it returns 0.0, which downstream code treats as no data.
        /// </summary>
        private double DoGetAverageA1cValue(DateTime startDate, DateTime endDate, Guid patientId)
        {
            var totalRows = 0;
            var matchingValue = 0.0;

            var patientContext = Program.LoadPatientContext(patientId);
            var availableA1cTestsCollection = patientContext.A1cDataCollection;

            foreach (var a1cTest in availableA1cTestsCollection)
            {
                if (startDate <= a1cTest.TimeStamp && endDate >= a1cTest.TimeStamp)
                {
                    matchingValue += a1cTest.Value;
                    totalRows++;
                }
            }

            // Dividing only when there is more than one row is harmless, because one row's sum is
            // already its value and zero rows must stay 0.0 rather than divide by zero.
            if (totalRows > 1)
            {
                matchingValue = matchingValue / totalRows;
            }

            return matchingValue;
        }

        /// <summary>
        /// Empties all three charts' points, and through the key metrics clear also both period
        /// stat lists. The grids' bindings are dropped only when the view state is marked for a
        /// screen update.
        /// </summary>
        private void DoClearSuccessChartsAndStats(SuccessReportTabState viewState)
        {
            DoClearKeySuccessMetricsChart(viewState);
            DoClearGlucoseRangeChart(viewState);
            DoClearHourlyChart(viewState);

            // clear the stats if the chart is generated for different patient
            if (viewState.IsForScreenUpdate)
            {
                DoClearSuccessStatisticsGrids();
            }
        }

        /// <summary>
        /// Setting DataContext to null unbinds each grid so it shows nothing until it is rebound.
        /// </summary>
        private void DoClearSuccessStatisticsGrids()
        {
            m_ctrlSuccessImprovementOtherStatsDataGrid.DataContext = null;
            m_ctrlSuccessImprovementRangeStatsDataGrid.DataContext = null;
            m_ctrlSuccessAverageGlucoseStatsDataGrid.DataContext = null;
        }

        /// <summary>
        /// Pushes the state's period start dates into the two date pickers without firing their
        /// change handlers. DateTime.MaxValue marks a period with no start and shows as an empty
        /// picker.
        /// </summary>
        private void DoUpdateSuccessDisplayDates()
        {
            // Handlers are detached so these programmatic assignments are not treated as user
            // picks. The finally block reattaches them even if an assignment throws, leaving
            // exactly one subscription each.
            m_ctrlSuccessReportPeriod1Date.SelectedDateChanged -= m_ctrlSuccessReportPeriod1Date_SelectedDateChanged;
            m_ctrlSuccessReportPeriod2Date.SelectedDateChanged -= m_ctrlSuccessReportPeriod2Date_SelectedDateChanged;

            try
            {
                if (m_successReportState.Period1StartDate != DateTime.MaxValue)
                {
                    // The picker is cleared before the real date is assigned.
                    m_ctrlSuccessReportPeriod1Date.SelectedDate = null;
                    m_ctrlSuccessReportPeriod1Date.SelectedDate = m_successReportState.Period1StartDate;
                }
                else
                {
                    m_ctrlSuccessReportPeriod1Date.SelectedDate = null;
                }

                if (m_successReportState.Period2StartDate != DateTime.MaxValue)
                {
                    m_ctrlSuccessReportPeriod2Date.SelectedDate = null;
                    m_ctrlSuccessReportPeriod2Date.SelectedDate = m_successReportState.Period2StartDate;
                }
                else
                {
                    m_ctrlSuccessReportPeriod2Date.SelectedDate = null;
                }
            }
            finally
            {
                m_ctrlSuccessReportPeriod1Date.SelectedDateChanged += m_ctrlSuccessReportPeriod1Date_SelectedDateChanged;
                m_ctrlSuccessReportPeriod2Date.SelectedDateChanged += m_ctrlSuccessReportPeriod2Date_SelectedDateChanged;
            }

        }

        /// <summary>
        /// Returns the last tick of a period that starts at midnight of the given day, so the end
        /// is inclusive and the next period can start exactly one tick later. For example, a weekly
        /// period starting at 10:30 on some day ends at 23:59:59.9999999 six days later. A period
        /// type other than the three handled returns DateTime.MinValue.
        /// </summary>
        private DateTime DoCalculatePeriodEndDate(DateTime periodStartDate)
        {
            var periodEndDate = DateTime.MinValue;

            switch (m_successReportState.CurrentPeriodType)
            {
                case Program.SuccessChartPeriodOptions.Quarterly:
                    // AddMonths clamps to the end of a shorter month, so a monthly start on day 31
                    // ends one tick before the last day of the next month when that month is
                    // shorter.
                    periodEndDate = periodStartDate.Date.AddMonths(3).AddTicks(-1);
                    break;

                case Program.SuccessChartPeriodOptions.Monthly:
                    periodEndDate = periodStartDate.Date.AddMonths(1).AddTicks(-1);
                    break;

                case Program.SuccessChartPeriodOptions.Weekly:
                    periodEndDate = periodStartDate.Date.AddDays(7).AddTicks(-1);
                    break;
            }

            return periodEndDate;
        }

        /// <summary>
        /// This function gets the glucose range stats used by the success report tab.
        /// It uses the patient's target range to create the success report glucose ranges.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="patientContext"></param>
        /// <returns></returns>
        private Dictionary<string, double> DoGetGlucoseRangeStats(DateTime startDate, DateTime endDate, PatientContext patientContext)
        {
            var results = new Dictionary<string, double>();

            var targetRange = patientContext.TargetGlucoseRange;
            // The first entry of the generated list is taken as the target range and named with
            // the Target resource, so the list must not be empty. The list is then regenerated
            // from that renamed range.
            List<GlucoseRange> ranges = Program.GenerateGlucoseTargetLowHighListFromTarget(targetRange);
            targetRange = ranges[0];
            targetRange.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Target);

            List<GlucoseRange> rangesToReturn; //this is just for this chart. 
            List<GlucoseRange> targetMgdlRanges = Program.GenerateGlucoseTargetLowHighListFromTarget(targetRange);

            // The regenerated first entry replaces the target only when its name is still the
            // Target resource. Otherwise the range from the first pass is kept.
            if (targetMgdlRanges != null)
                if (targetMgdlRanges[0].Name.Equals(Program.ResourceLookup(ResourceKeyTypes.Common_Target)))
                {
                    targetRange = targetMgdlRanges[0];
                    targetRange.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Target);
                }

            rangesToReturn = DoGetSuccessGlucoseRangesForTarget(targetRange);

            var grc = DoGetCalculatedStats(rangesToReturn, startDate, endDate, patientContext);

            string displayUnits = Program.ResourceLookup(ResourceKeyTypes.Common_MilligramPerDeciLiter);
            if (Program.IsDisplayMMolUnits)
                displayUnits = Program.ResourceLookup(ResourceKeyTypes.Common_MillimolesPerLiter);

            if (grc.IsCalculated)
            {
                double correctValues;
                foreach (var stat in grc.GlucoseRangeStats)
                {
                    correctValues = stat.Stats.PercentageOfTotal * 100;
                    // Dictionary.Add throws on a duplicate key, so two bands with the same name
                    // and display text would fail here.
                    results.Add(string.Format("{0} ({1} {2})", stat.Range.Name, stat.Range.DisplayWithoutName, displayUnits), correctValues);
                }
            }

            return results;
        }

        private void DoClearGlucoseRangeChart(SuccessReportTabState viewState)
        {
            foreach (var series in viewState.GlucoseRangesPieChart.Series)
            {
                series.Points.Clear();
            }

            viewState.GlucoseRangesPieChart.ChartAreas[0].RecalculateAxesScale();
        }

        /// <summary>
        /// function to process data for the Glucose Ranges Chart necessary before passing it to ChartBuilder to process the chart
        /// </summary>
        /// <param name="viewState"></param>
        /// <param name="patientContext"></param>
        private void DoUpdateGlucoseRangeChart(SuccessReportTabState viewState, PatientContext patientContext)
        {
            // Does nothing when there is no context or no readings, leaving whatever the chart and
            // lists already hold. Both stat lookups by name below require the "period1" and
            // "period2" series and the "Default", "Period1" and "Period2" titles to exist on the
            // pie chart.
            if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
            {
                // This stays true only when every band percentage in both periods is exactly zero,
                // or both dictionaries are empty. That happens when neither period has any
                // readings.
                bool noDataInPeriods = true; 

                var period1Series = viewState.GlucoseRangesPieChart.Series["period1"];
                var period2Series = viewState.GlucoseRangesPieChart.Series["period2"];

                var period1Stats = DoGetGlucoseRangeStats(viewState.Period1StartDate, viewState.Period1EndDate, patientContext);
                foreach (var stat in period1Stats.Values)
                {
                    if (stat != default(double))
                        noDataInPeriods = false;
                }
                var period2Stats = DoGetGlucoseRangeStats(viewState.Period2StartDate, viewState.Period2EndDate, patientContext);
                foreach (var stat in period2Stats.Values)
                {
                    if (stat != default(double))
                        noDataInPeriods = false;
                }

                // With no data, only the default title carries a no-data marker and the per-period
                // date headers are blanked.
                if (noDataInPeriods)
                {
                    viewState.GlucoseRangesPieChart.Titles["Default"].Text = string.Format("{0} ({1})", Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseRanges), Program.ResourceLookup(ResourceKeyTypes.Common_NoData));
                    viewState.GlucoseRangesPieChart.Titles["Period1"].Text = string.Empty;
                    viewState.GlucoseRangesPieChart.Titles["Period2"].Text = string.Empty;
                    
                }
                else
                {
                    viewState.GlucoseRangesPieChart.Titles["Default"].Text = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseRanges);
                    viewState.GlucoseRangesPieChart.Titles["Period1"].Text = DoGetPeriodHeader(viewState.Period1StartDate, viewState.Period1EndDate);
                    viewState.GlucoseRangesPieChart.Titles["Period2"].Text = DoGetPeriodHeader(viewState.Period2StartDate, viewState.Period2EndDate);
                }

                //add series to each chart
                period1Series.Points.DataBindXY(period1Stats.Keys, new[] { period1Stats.Values });
                // Dictionary keys become the X labels and percentages the Y values. The keys and
                // values are enumerated in the same order, so each label stays paired with its
                // value.
                period2Series.Points.DataBindXY(period2Stats.Keys, new[] { period2Stats.Values });

                foreach (var series in viewState.GlucoseRangesPieChart.Series)
                {
                    foreach (DataPoint point in series.Points)
                    {
                        point.LegendText = point.AxisLabel;

                        // Y holds a 0–100 percentage, so it is divided by 100 before the P format.
                        // For example, 62.5 becomes 0.625 and shows as "62.5 %" at one digit of
                        // precision, with the exact symbol placement depending on culture.
                        var correctLabel = noDataInPeriods ? string.Empty : (point.YValues[0]/100).ToString("P" + Program.StatsPrecision);
                        point.Label = correctLabel;

                        // The checks are first-match on the label text, so a label containing more
                        // than one band name takes the earliest branch. A label matching none is
                        // treated as the target slice, which is also the only slice pulled out
                        // ("Exploded").
                        if (point.AxisLabel.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_Hypoglycemia)))
                        {
                            point.Color = Program.ColorGlucoseHypo;
                            point.BackHatchStyle = ChartHatchStyle.DiagonalCross;
                        }
                        else if (point.AxisLabel.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_Low)))
                        {
                            point.Color = Program.ColorGlucoseTargetLow;
                            point.BackHatchStyle = ChartHatchStyle.LightDownwardDiagonal;
                            point.BackSecondaryColor = System.Drawing.Color.White;
                        }
                        else if (point.AxisLabel.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_High)))
                        {
                            point.Color = Program.ColorGlucoseTargetHigh;
                            point.BackHatchStyle = ChartHatchStyle.ForwardDiagonal;
                            point.BackSecondaryColor = System.Drawing.Color.White; 
                        }
                        else if (point.AxisLabel.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_Hyperglycemia)))
                        {
                            point.Color = Program.ColorGlucoseHyper;
                            point.BackHatchStyle = ChartHatchStyle.LightUpwardDiagonal; 
                        }
                        else //if its the in target 
                        {
                            point.Color = Program.ColorGlucoseTargetLight;
                            point["Exploded"] = "true";
                        }
                    }
                }

                foreach (var keyValuePair in period1Stats)
                {
                    // These entries are appended to lists the key metrics update has already
                    // filled. They hold 0–100 percentages with IsDisplayAsPercent false, unlike
                    // the key stats, which mark their percentages true.
                    viewState.SuccessStatsPeriod1.Add(new SuccessStat
                    {
                        IsRangeStat = true,
                        StatName = string.Format("{0} {1}", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_PercentInPrefix), keyValuePair.Key),
                        Value = keyValuePair.Value,
                        IsDisplayAsPercent = false
                    });
                }

                foreach (var keyValuePair in period2Stats)
                {
                    viewState.SuccessStatsPeriod2.Add(new SuccessStat
                    {
                        IsRangeStat = true,
                        StatName = string.Format("{0} {1}", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_PercentInPrefix), keyValuePair.Key),
                        Value = keyValuePair.Value,
                        IsDisplayAsPercent = false
                    });
                }

                // The pie chart's pass ends by applying ChartBuilder's display changes to the
                // hourly averages chart held in the same view state.
                ChartBuilder.ApplyDisplayChangesToSuccessAverageHourlyChart(viewState.HourlyAveragesChart);
            }
        }

        /// <summary>
        /// Besides empting the bar series, this clears both period stat lists.
        /// </summary>
        private void DoClearKeySuccessMetricsChart(SuccessReportTabState viewState)
        {
            foreach (var series in viewState.KeySuccessMetricsChart.Series)
            {
                series.Points.Clear();
            }

            viewState.KeySuccessMetricsChart.ChartAreas[0].RecalculateAxesScale();

            viewState.SuccessStatsPeriod1.Clear();
            viewState.SuccessStatsPeriod2.Clear();
        }

        /// <summary>
        /// Does nothing when there is no context or no readings, leaving the chart and stat lists
        /// as they were. Otherwise it replaces SuccessStatsPeriod1/2 outright with freshly computed
        /// key stats, then binds them as bars with value labels and per-period legend entries.
        /// </summary>
        private void DoUpdateKeySuccessMetricsChart(SuccessReportTabState viewState, PatientContext patientContext)
        {
            bool noDataInPeriods = true;

            var period1Series = viewState.KeySuccessMetricsChart.Series["KeySuccessPeriod1"];
            var period2Series = viewState.KeySuccessMetricsChart.Series["KeySuccessPeriod2"];

            var period1ReportValues = new List<double>();
            var period2ReportValues = new List<double>();

            if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
            {
                var glucoseTargetRange = patientContext.TargetGlucoseRange;
                List<GlucoseRange> ranges = Program.GenerateGlucoseTargetLowHighListFromTarget(glucoseTargetRange);
                // As in DoGetGlucoseRangeStats, the first generated range becomes the target and
                // gets the Target name. DoGetKeySuccessStats relies on that exact name to find the
                // percent-in-target band.
                glucoseTargetRange = ranges[0];
                glucoseTargetRange.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Target);
                List<GlucoseRange> rangesToReturn = DoGetSuccessGlucoseRangesForTarget(glucoseTargetRange);

                viewState.SuccessStatsPeriod1 = DoGetKeySuccessStats(rangesToReturn, viewState.Period1StartDate, viewState.Period1EndDate, patientContext);
                // Any key stat that is not exactly zero in either period counts as data, and that
                // includes an A1c average or a nonzero days-used count.
                if (viewState.SuccessStatsPeriod1.FirstOrDefault(stat => stat.Value != default(double)) != null)
                {
                    noDataInPeriods = false;
                }
                viewState.SuccessStatsPeriod2 = DoGetKeySuccessStats(rangesToReturn, viewState.Period2StartDate, viewState.Period2EndDate, patientContext);
                if (viewState.SuccessStatsPeriod2.FirstOrDefault(stat => stat.Value != default(double)) != null)
                {
                    noDataInPeriods = false;
                }

                // A blinded patient's title takes priority over the no-data title, so a blinded
                // chart never shows the no-data marker. The legend items cleared in the no-data
                // branch are cleared again at 579 in every case.
                if (patientContext != null && Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                {
                    viewState.KeySuccessMetricsChart.Titles["Default"].Text = string.Format("{0} {1}", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_KeySuccessMetricsChartTitle), Program.ResourceLookup(ResourceKeyTypes.Common_BlindedChartTitleSuffix)); 
                }
                else if (noDataInPeriods)
                {
                    viewState.KeySuccessMetricsChart.Titles["Default"].Text = string.Format("{0} ({1})", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_KeySuccessMetricsChartTitle), Program.ResourceLookup(ResourceKeyTypes.Common_NoData));
                    viewState.KeySuccessMetricsChart.Legends["Default"].CustomItems.Clear(); 
                }
                else
                {
                    viewState.KeySuccessMetricsChart.Titles["Default"].Text = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_KeySuccessMetricsChartTitle);
                }

                var dataTableForSeriesFirst = viewState.SuccessStatsPeriod1.Select(stat => stat.StatName).ToList();
                var dataTableForSeriesSecond = viewState.SuccessStatsPeriod1.Select(stat => stat.Value).ToList();
                period1Series.Points.DataBindXY(dataTableForSeriesFirst, new[] { dataTableForSeriesSecond });
                foreach (var point in period1Series.Points)
                {
                    if (point.AxisLabel.Equals(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_A1cPercentage)))
                    {
                        // A1c is stored as a plain value such as 7.2, so dividing by 100 and
                        // applying P1 displays "7.2 %". The other bars instead get a number format
                        // chosen by display units.
                        point.Label = noDataInPeriods ? string.Empty : (point.YValues[0] / 100).ToString("P1");
                    }
                    else
                    {
                        point.LabelFormat = Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn;
                    }
                }

                var dataTableForSeriesFirstSecondPeriod = viewState.SuccessStatsPeriod2.Select(stat => stat.StatName).ToList();
                var dataTableForSeriesSecondSecondPeriod = viewState.SuccessStatsPeriod2.Select(stat => stat.Value).ToList();
                period2Series.Points.DataBindXY(dataTableForSeriesFirstSecondPeriod, new[] { dataTableForSeriesSecondSecondPeriod });
                foreach (var point in period2Series.Points)
                {
                    if (point.AxisLabel.Equals(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_A1cPercentage)))
                    {
                        point.Label = noDataInPeriods ? string.Empty : (point.YValues[0] / 100).ToString("P1");
                    }
                    else
                    {
                        point.LabelFormat = Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn;
                    }
                }

                #region " set label style if 1 value is small compared to other"

                // Sorting ascending puts each period's largest stat last, giving the reference
                // value for the label placement below. Each list has at least two entries (A1c and
                // days used), so indexing the last element cannot fail.
                period1ReportValues.AddRange(viewState.SuccessStatsPeriod1.Select(stat => stat.Value));
                period2ReportValues.AddRange(viewState.SuccessStatsPeriod2.Select(stat => stat.Value));
                period1ReportValues.Sort();
                period2ReportValues.Sort();

                foreach (DataPoint point in period1Series.Points)
                {
                    if (point.YValues[0] == 0)
                    {
                        // Zero-valued bars show no label at all.
                        point.IsValueShownAsLabel = false;
                    }
                    else
                    {
                        point.IsValueShownAsLabel = true;

                        // A bar under a third of the period's largest value gets its label placed
                        // at the top. For example, with a mean of 150, any bar under 50, such as
                        // 30 days used, is labelled at the top. This assignment replaces the
                        // point's whole custom property string.
                        if (point.YValues[0] < (period1ReportValues[period1ReportValues.Count - 1]/3))
                        {
                            point.CustomProperties = "LabelStyle=Top";
                        }
                    }
                }
                foreach (DataPoint point in period2Series.Points)
                {
                    if (point.YValues[0] == 0)
                    {
                        point.IsValueShownAsLabel = false;
                    }
                    else
                    {
                        point.IsValueShownAsLabel = true;

                        if (point.YValues[0] < (period2ReportValues[period2ReportValues.Count - 1]/3))
                        {
                            point.CustomProperties = "LabelStyle=Top";
                        }
                    }
                } 
                #endregion

                //get legend and reset time values... 
                Legend legend = viewState.KeySuccessMetricsChart.Legends["Default"];
                // The automatic legend entries are replaced by one rectangle per period. Each
                // rectangle takes its series colour and the period's date span as its name.
                legend.CustomItems.Clear(); 
                LegendItem period1Legend = new LegendItem
                {
                    ImageStyle = LegendImageStyle.Rectangle, 
                    Color = period1Series.Color, 
                    BorderColor = System.Drawing.Color.Black, 
                    Name = DoGetPeriodHeader(viewState.Period1StartDate, viewState.Period1EndDate)
                };
                legend.CustomItems.Add(period1Legend);
                LegendItem period2Legend = new LegendItem
                {
                    ImageStyle = LegendImageStyle.Rectangle, 
                    Color = period2Series.Color, 
                    BorderColor = System.Drawing.Color.Black, 
                    Name = DoGetPeriodHeader(viewState.Period2StartDate, viewState.Period2EndDate)
                };
                legend.CustomItems.Add(period2Legend);
            }
        }

        /// <summary>
        /// Builds a span from the start day, abbreviated month, end day, end month and two-digit
        /// year. The start year is written out only when the two dates fall in different years. Day
        /// and month names follow the current culture.
        /// </summary>
        private string DoGetPeriodHeader(DateTime startDate, DateTime endDate)
        {
            string periodHeader = string.Empty;
            if (startDate.Year == endDate.Year)
            {
                periodHeader = startDate.ToString("dd ") + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(startDate.Month) + " - " + endDate.ToString("dd ") + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(endDate.Month) + endDate.ToString(" yy");
            }
            else
            {
                periodHeader = startDate.ToString("dd ") + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(startDate.Month) + startDate.ToString(" yy") + " - " + endDate.ToString("dd ") + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(endDate.Month) + endDate.ToString(" yy");
            }
            return periodHeader;
        }

        /// <summary>
        /// Always returns the A1c average (one decimal place) first and days with sensor data last.
        /// When the calculator ran, mean glucose, standard deviation and percent in target go
        /// between them, so the list has two, four or five entries. Mean and standard deviation are
        /// rounded to the precision for the display units.
        /// </summary>
        private List<SuccessStat> DoGetKeySuccessStats(List<GlucoseRange> glucoseRanges, DateTime startDate, DateTime endDate, PatientContext patientContext)
        {
            var matchingStats = new List<SuccessStat>();

            matchingStats.Add(new SuccessStat()
            {
                IsDisplayAsPercent = true,
                IsRangeStat = false,
                StatName = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_A1cPercentage),
                Value = Math.Round(DoGetAverageA1cValue(startDate, endDate, patientContext.PatientId), 1)
            });

            var grc = DoGetCalculatedStats(glucoseRanges, startDate, endDate, patientContext);

            if (grc.IsCalculated)
            {
                matchingStats.Add(new SuccessStat() { IsDisplayAsPercent = false, IsRangeStat = false, StatName = Program.ResourceLookup(ResourceKeyTypes.Common_MeanGlucose), Value = Math.Round(grc.SummaryStats.Mean, (Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision)) });

                matchingStats.Add(new SuccessStat() { IsDisplayAsPercent = false, IsRangeStat = false, StatName = Program.ResourceLookup(ResourceKeyTypes.Common_StandardDeviation), Value = Math.Round(grc.SummaryStats.StandardDeviation, (Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision)) });

                foreach (var stat in grc.GlucoseRangeStats)
                {
                    // Only the first band whose name is exactly the Target resource is used. If
                    // none matches, the percent-in-target entry is left out.
                    if (stat.Range.Name.Equals(Program.ResourceLookup(ResourceKeyTypes.Common_Target)))
                    {
                        matchingStats.Add(new SuccessStat() { IsDisplayAsPercent = true, IsRangeStat = false, StatName = Program.ResourceLookup(ResourceKeyTypes.Common_PercentInTarget), Value = Math.Round(stat.Stats.PercentageOfTotal * 100, Program.StatsPrecision) });
                        break;
                    }
                }
            }

            // The days count comes from the patient's per-day reading counts within the same date
            // window used for the other stats.
            var daysUsed = Program.CountDaysWithGlucose(patientContext.GlucoseReadingsPerDay, startDate, endDate);
            matchingStats.Add(new SuccessStat() { IsDisplayAsPercent = false, IsRangeStat = false, StatName = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_DaysSensorUsed), Value = daysUsed });
            return matchingStats;
        }

        #endregion
    }
}
