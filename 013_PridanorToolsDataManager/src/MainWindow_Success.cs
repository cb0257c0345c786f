/*
 * Builds the success report tab, which compares two date periods of glucose statistics. Two
 * methods turn per-stat values and hourly chart points into XObject trees stored on the view
 * state. DoCalculateImprovement formats each relative change and decides whether it counts as an
 * improvement. The hourly chart gets a target band and one mean series per period, each computed
 * by a HourlyCalculator over the patient's readings. The date and period-option handlers recompute
 * the period dates, then refresh the displayed dates and the report.
 */
namespace Pridanor.Tools.DataManager
{
    using Pridanor.Common;
    using Pridanor.Common.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Forms.DataVisualization.Charting;
    using System.Xml;

    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Creates a SuccessStats root with the change and period headers, then adds one Stat child
        /// per period-1 stat. Each period-2 value is found by matching StatName with First, which
        /// throws InvalidOperationException if period 2 has no stat of that name.
        /// </summary>
        private void DoUpdateSuccessStats(SuccessReportTabState viewState)
        {
            XmlDocument rootDoc = new XmlDocument();
            XObject rootXObj = new XObject("SuccessStats", rootDoc);

            rootXObj.SetAttribute("DeltaHeader", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ChangeColumnHeader));
            rootXObj.SetAttribute("StatPeriod1Header", DoGetPeriodHeader(viewState.Period1StartDate, viewState.Period1EndDate));
            rootXObj.SetAttribute("StatPeriod2Header", DoGetPeriodHeader(viewState.Period2StartDate, viewState.Period2EndDate));

            foreach (SuccessStat sucStat in viewState.SuccessStatsPeriod1)
            {
                // Percent in target is left out of this table.
                if (sucStat.StatName.Equals(Program.ResourceLookup(ResourceKeyTypes.Common_PercentInTarget)))
                {
                    continue;
                }
                XObject statNode = new XObject("Stat", rootDoc);
                statNode.SetAttribute("StatName", sucStat.StatName);

                if (sucStat.IsDisplayAsPercent)
                {
                    // Percentage stats are held as 0–100, so they are divided by 100 for the "P1"
                    // format; for example, 72.35 becomes 0.7235 and shows as about 72.4 percent.
                    // Other stats use the mmol or mg format chosen by the display units.
                    statNode.SetAttribute("StatPeriod1", (sucStat.Value / 100.0).ToString("P1"));
                }
                else
                {
                    statNode.SetAttribute("StatPeriod1", sucStat.Value.ToString(Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn));
                }
                if (sucStat.IsDisplayAsPercent)
                {
                    statNode.SetAttribute("StatPeriod2", (viewState.SuccessStatsPeriod2.First(stat => stat.StatName == sucStat.StatName).Value / 100.0).ToString("P1"));
                }
                else
                {
                    statNode.SetAttribute("StatPeriod2", viewState.SuccessStatsPeriod2.First(stat => stat.StatName == sucStat.StatName).Value.ToString(Program.IsDisplayMMolUnits ? Program.MMolFormatColumn : Program.FormatColumn));
                }

                string statDelta = string.Empty;
                bool isImprovement = true;

                // Non-percent values are rounded to the display precision before comparing, so the
                // delta and the improvement flag match the numbers shown. Percentage stats are
                // compared unrounded.
                if (sucStat.IsDisplayAsPercent)
                {
                    isImprovement = DoCalculateImprovement(
                        sucStat.StatName,
                        sucStat.Value,
                        viewState.SuccessStatsPeriod2.First(stat => stat.StatName == sucStat.StatName).Value,
                        out statDelta);
                }
                else
                {
                    isImprovement = DoCalculateImprovement(
                        sucStat.StatName,
                        Math.Round(sucStat.Value, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision),
                        Math.Round(viewState.SuccessStatsPeriod2.First(stat => stat.StatName == sucStat.StatName).Value, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision),
                        out statDelta);
                }
                
                statNode.SetAttribute("Delta", statDelta);
                statNode.SetAttribute("IsImprovement", isImprovement);
                statNode.SetAttribute("IsRangeStat", sucStat.IsRangeStat);

                // An arrow image is set only when a real delta exists; a not-applicable delta gets
                // an empty image.
                if (!statDelta.Equals(m_successStatNotApplicable))
                {
                    if (isImprovement)
                    {
                        statNode.SetAttribute("Image", "pack://application:,,,/Pridanor.Studio;component/Resources/positive_improvement.png");
                    }
                    else
                    {
                        statNode.SetAttribute("Image", "pack://application:,,,/Pridanor.Studio;component/Resources/negative_improvement.png");
                    }
                }
                else
                {
                    statNode.SetAttribute("Image", string.Empty);
                }
                rootXObj.AppendChild(statNode);
            }
            viewState.XSuccessStats = rootXObj;
        }

        /// <summary>
        /// Builds three rows: period-1 hourly means, period-2 hourly means and their change. Each
        /// row has attributes Hour1, Hour2 and so on, numbered from 1 in point order. The values
        /// are read from the Mean and Mean2 chart series, so the result matches whatever the chart
        /// currently holds.
        /// </summary>
        private void DoUpdateHourlyStats(SuccessReportTabState viewState)
        {
            Series hourlySeries1 = viewState.HourlyAveragesChart.Series["Mean"];
            Series hourlySeries2 = viewState.HourlyAveragesChart.Series["Mean2"];

            XmlDocument rootDoc = new XmlDocument();
            XObject rootXObj = new XObject("HourlyStats", rootDoc);

            XObject row1Node = new XObject("Stat", rootDoc);
            XObject row2Node = new XObject("Stat", rootDoc);
            XObject row3Node = new XObject("Stat", rootDoc);

            rootXObj.AppendChild(row1Node);
            rootXObj.AppendChild(row2Node);
            rootXObj.AppendChild(row3Node);

            row1Node.SetAttribute("StatName", DoGetPeriodHeader(viewState.Period1StartDate, viewState.Period1EndDate));
            row2Node.SetAttribute("StatName", DoGetPeriodHeader(viewState.Period2StartDate, viewState.Period2EndDate));
            row3Node.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.SuccessReport_ChangeColumnHeader));

            int hourCounter = 0;

            foreach (DataPoint tmpPoint in hourlySeries1.Points)
            {
                ++hourCounter;
                string hourAttTag = "Hour" + hourCounter.ToString();
                row1Node.SetAttribute(hourAttTag, tmpPoint.YValues[0]);
            }

            hourCounter = 0;
            foreach (DataPoint tmpPoint in hourlySeries2.Points)
            {
                ++hourCounter;
                string hourAttTag = "Hour" + hourCounter.ToString();
                row2Node.SetAttribute(hourAttTag, tmpPoint.YValues[0]);
            }

            hourCounter = 0;

            // Loops over Mean's point count and indexes Mean2 at the same position, so Mean2 must
            // have at least as many points.
            for (int idx = 0; idx < hourlySeries1.Points.Count; idx++)
            {
                ++hourCounter;
                DataPoint point1 = hourlySeries1.Points[idx];
                DataPoint point2 = hourlySeries2.Points[idx];
                double value1 = Math.Round(point1.YValues[0], Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision);
                double value2 = Math.Round(point2.YValues[0], Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision);

                string hourAttTag = "Hour" + hourCounter.ToString();
                string statDelta = string.Empty;
                // Every hour is judged with the mean glucose rule. Only the delta text is kept;
                // the improvement result is not used here.
                DoCalculateImprovement(Program.ResourceLookup(ResourceKeyTypes.Common_MeanGlucose), value1, value2, out statDelta);
                row3Node.SetAttribute(hourAttTag, statDelta);
            }

            viewState.XHourlyStats = rootXObj;
        }

        /// <summary>
        /// The delta stays the not-applicable marker unless both values are non-zero. Otherwise it
        /// is the relative change in "P0"; for example, 150 to 135 gives (135−150)/150 = −0.1,
        /// about −10 percent.
        /// </summary>
        private bool DoCalculateImprovement(string statName, double period1Value, double period2Value, out string delta)
        {
            delta = m_successStatNotApplicable;
            if (period1Value != 0 && period2Value != 0)
            {
                delta = ((period2Value - period1Value) / period1Value).ToString("P0");
            }

            // Zero percent is formatted the same way, so small changes that round to zero (such as
            // 0.3 percent) compare equal to it.
            String zeroPercent = (0.0).ToString("P0");
            //remove the %, mg/L, mmol/L part of strings
            if (statName.Contains("(") && statName.Contains(")"))
            {
                // Cuts the name one character before "(", dropping a space-separated unit suffix;
                // for example, "Mean Glucose (mg/dL)" becomes "Mean Glucose".
                statName = statName.Substring(0, statName.IndexOf("(") - 1);
            }
            
            bool isImprovement = false;
            
            // An unchanged or not-applicable delta always counts as an improvement, before any
            // stat-specific rule applies.
            if (delta.Equals(zeroPercent) || delta.Equals(m_successStatNotApplicable))
            {
                isImprovement = true;
            }
            else if (statName.Equals(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_A1cPercentage)))
            {
                // For A1c, equal or lower counts as better.
                isImprovement = period2Value <= period1Value;
            }
            else if (statName.Equals(Program.ResourceLookup(ResourceKeyTypes.Common_MeanGlucose)))
            {
                // Mean glucose is judged against the minimum of the default Target range. Rising
                // to or above the minimum from below is better, and falling below it is worse.
                // Otherwise, being closer to the minimum is better; for example, with a minimum of
                // 70, going from 100 to 90 is better (distance 30 to 20). If no Target range
                // exists, the result stays false.
                List<GlucoseRange> rangeList = Program.GenerateDefaultGlucoseRangeList();
                foreach (var range in rangeList)
                {
                    if (range.Name.Equals(Program.ResourceLookup(ResourceKeyTypes.Common_Target)))
                    {
                        double targetMin = Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)range.MinValue, 2) : range.MinValue;
                        double diff1 = period1Value - targetMin;
                        double diff2 = period2Value - targetMin;
                        if (diff1 < 0 && diff2 >= 0)
                        {
                            isImprovement = true;
                        }
                        else if (diff1 >= 0 && diff2 < 0)
                        {
                            isImprovement = false;
                        }
                        else
                        {
                            isImprovement = Math.Abs(diff2) <= Math.Abs(diff1);
                        }
                        break;
                    }
                }
            }
            else if (statName.Equals(Program.ResourceLookup(ResourceKeyTypes.Common_StandardDeviation)))
            {
                // Standard deviation must strictly drop, and days of sensor use must strictly
                // rise, to count as better.
                isImprovement = period2Value < period1Value;
            }
            else if (statName.Equals(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_DaysSensorUsed)))
            {
                isImprovement = period2Value > period1Value;
            }
            else if (statName.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_Hypoglycemia)))
            {
                // These checks use Contains and run in this order, so a name holding more than one
                // keyword takes the first matching branch. A name matching no branch returns
                // false.
                isImprovement = period2Value <= period1Value;
            }
            else if (statName.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_Low)))
            {
                isImprovement = period2Value <= period1Value;
            }
            else if (statName.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_Target)))
            {
                isImprovement = period2Value >= period1Value;
            }
            else if (statName.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_High)))
            {
                isImprovement = period2Value <= period1Value;
            }
            else if (statName.Contains(Program.ResourceLookup(ResourceKeyTypes.Common_Hyperglycemia)))
            {
                isImprovement = period2Value <= period1Value;
            }
            return isImprovement;
        }

        /// <summary>
        /// Recalculating the axis scale after clearing the points and strip lines drops the old
        /// value range from the empty chart.
        /// </summary>
        private void DoClearHourlyChart(SuccessReportTabState viewState)
        {
            foreach (Series hourlySeries in viewState.HourlyAveragesChart.Series)
            {
                hourlySeries.Points.Clear();
            }
            viewState.HourlyAveragesChart.ChartAreas[0].AxisY.StripLines.Clear();
            viewState.HourlyAveragesChart.ChartAreas[0].RecalculateAxesScale();            
        }

        /// <summary>
        /// The target band uses the first entry generated from the patient's target range. The band
        /// starts at its minimum and spans max minus min, and both are converted to mmol when
        /// needed. Because the band is appended to the existing strip lines, DoClearHourlyChart is
        /// what removes earlier bands.
        /// </summary>
        private void DoUpdateHourlyChart(SuccessReportTabState viewState, PatientContext patientContext)
        {
            GlucoseRange tmpGlucoseRange = patientContext.TargetGlucoseRange;
            List<GlucoseRange> rangeList = Program.GenerateGlucoseTargetLowHighListFromTarget(tmpGlucoseRange);
            tmpGlucoseRange = rangeList[0];
            StripLine tmpStripLine = new StripLine();
            tmpStripLine.BorderWidth = 0;
            tmpStripLine.IntervalOffset = Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)tmpGlucoseRange.MinValue, 2) : tmpGlucoseRange.MinValue;
            tmpStripLine.StripWidth = tmpGlucoseRange.MaxValue - tmpGlucoseRange.MinValue;
            if (Program.IsDisplayMMolUnits)
            {
                tmpStripLine.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(Convert.ToUInt32(tmpStripLine.StripWidth), 2);
            }
            tmpStripLine.BackColor = Program.ColorGlucoseTarget;
            viewState.HourlyAveragesChart.ChartAreas[0].AxisY.StripLines.Add(tmpStripLine);

            Series hourlySeries1 = viewState.HourlyAveragesChart.Series["Mean"];
            HourlyCalculator hourlyCalcGraph = DoGetCalculatedHourlyStats(
                viewState.Period1StartDate,
                viewState.Period1EndDate,
                patientContext);
            hourlySeries1.Points.Clear();
            int hourCount = 0;
            foreach (SensorStats statPoint in hourlyCalcGraph.HourlyStats)
            {
                ++hourCount;
                DataPoint newPoint = new DataPoint(hourlySeries1);
                // Centres hour n between n−1 and n on the X axis; for example, the first hour
                // plots at 0.5.
                newPoint.XValue = hourCount - 0.5;
                newPoint.YValues[0] = Math.Round(statPoint.Mean, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision);
                // A zero mean (checked before rounding) marks the point empty, so the chart shows
                // a gap instead of a drop to zero.
                if (statPoint.Mean == 0.0)
                {
                    newPoint.IsEmpty = true;
                }
                hourlySeries1.Points.Add(newPoint);
            }

            Series hourlySeries2 = viewState.HourlyAveragesChart.Series["Mean2"];
            hourlyCalcGraph = DoGetCalculatedHourlyStats(
                viewState.Period2StartDate,
                viewState.Period2EndDate,
                patientContext);
            hourCount = 0;
            foreach (SensorStats statPoint in hourlyCalcGraph.HourlyStats)
            {
                ++hourCount;
                DataPoint newPoint = new DataPoint(hourlySeries2);
                newPoint.XValue = hourCount - 0.5;
                newPoint.YValues[0] = Math.Round(statPoint.Mean, Program.IsDisplayMMolUnits ? Program.MMolStatsPrecision : Program.StatsPrecision);
                if (statPoint.Mean == 0.0)
                {
                    newPoint.IsEmpty = true;
                }
                hourlySeries2.Points.Add(newPoint);
            }
            hourlySeries1.LegendText = DoGetPeriodHeader(viewState.Period1StartDate, viewState.Period1EndDate);
            hourlySeries2.LegendText = DoGetPeriodHeader(viewState.Period2StartDate, viewState.Period2EndDate);
        }

        /// <summary>
        /// Every sorted reading is added by its DisplayTime value. Calculate runs once after all
        /// readings are in, and only then is the calculator returned for HourlyStats to be read.
        /// </summary>
        private HourlyCalculator DoGetCalculatedHourlyStats(
            DateTime startDate, 
            DateTime endDate,
            PatientContext patientContext)
        {
            HourlyCalculator tmpHourlyStats = new HourlyCalculator();
            tmpHourlyStats.SensorCriteria.StartDateCriteria = startDate;
            tmpHourlyStats.SensorCriteria.EndDateCriteria = endDate;
            tmpHourlyStats.SensorCriteria.GlucoseRanges.Add(Program.GlucoseRangeAll);

            foreach (GlucoseData tmpGlucoseData in patientContext.GlucoseDataListSorted)
            {
                tmpHourlyStats.Add(tmpGlucoseData.DisplayTime, tmpGlucoseData.Value);
            }

            tmpHourlyStats.Calculate();
            return tmpHourlyStats;
        }

        private void m_ctrlSuccessReportPeriod1Date_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Period 2 is moved to start the day after period 1 ends, so the two periods stay
                // adjacent. A null SelectedDate throws and is handled by the catch block.
                m_successReportState.Period1StartDate = m_ctrlSuccessReportPeriod1Date.SelectedDate.Value.Date;
                m_successReportState.Period1EndDate = DoCalculatePeriodEndDate(m_successReportState.Period1StartDate);
                m_successReportState.Period2StartDate = m_successReportState.Period1EndDate.Date.AddDays(1);
                m_successReportState.Period2EndDate = DoCalculatePeriodEndDate(m_successReportState.Period2StartDate);
                DoUpdateSuccessDisplayDates();
                DoUpdateSuccessReport();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }

        }

        private void m_ctrlSuccessReportPeriod2Date_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Only period 2 moves here; period 1 stays as it was.
                m_successReportState.Period2StartDate = m_ctrlSuccessReportPeriod2Date.SelectedDate.Value.Date;
                m_successReportState.Period2EndDate = DoCalculatePeriodEndDate(m_successReportState.Period2StartDate);
                DoUpdateSuccessDisplayDates();
                DoUpdateSuccessReport();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlSuccessReportPeriodOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // The period type must be set before the labels and the automatic periods are
                // computed, because both read CurrentPeriodType.
                m_successReportState.CurrentPeriodType = (Program.SuccessChartPeriodOptions)m_ctrlSuccessReportPeriodOption.SelectedValue;
                DoUpdatePeriodOptionLabels();
                DoCalculateAutoEndingPeriods(Program.GlobalPatientContext, m_successReportState);
                DoUpdateSuccessDisplayDates();
                DoUpdateSuccessReport();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void DoUpdatePeriodOptionLabels()
        {
            // Only the weekly, monthly and quarterly types are handled; any other value leaves
            // both labels as they were.
            switch (m_successReportState.CurrentPeriodType)
            {
                case Program.SuccessChartPeriodOptions.Weekly:
                {
                    m_ctrlPeriod1Label.Content = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_FirstWeekStartDateLabel);
                    m_ctrlPeriod2Label.Content = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_SecondWeekStartDateLabel);
                    break;
                }
                case Program.SuccessChartPeriodOptions.Monthly:
                {
                    m_ctrlPeriod1Label.Content = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_FirstMonthStartDateLabel);
                    m_ctrlPeriod2Label.Content = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_SecondMonthStartDateLabel);
                    break;
                }
                case Program.SuccessChartPeriodOptions.Quarterly:
                {
                    m_ctrlPeriod1Label.Content = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_FirstQuarterStartDateLabel);
                    m_ctrlPeriod2Label.Content = Program.ResourceLookup(ResourceKeyTypes.SuccessReport_SecondQuarterStartDateLabel);
                    break;
                }
            }
        }
    }
}
