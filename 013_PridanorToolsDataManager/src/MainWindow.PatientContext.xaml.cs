using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml;
using ASPOSE = Aspose.Words;
using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
	public partial class MainWindow
	{
		#region Private/Internal/Protected/Friend Methods
        /// <summary>
        /// Shared application logic which needs to happen when the Global PatientContext changes.
        /// </summary>
        private void DoHandlePatientContextChanged(Boolean resetCurrentOptionsAndFilters)
        {
			//// Update the chart date range to match the new patient context.
			DoRecalculateGlucoseTrendDateRanges(m_glucoseTrendState, Program.GlobalPatientContext);
			DoRecalculateDateRanges(m_glucoseDistributionState, Program.GlobalPatientContext);
			DoRecalculateDateRanges(m_patternState, Program.GlobalPatientContext);
			DoRecalculateDateRanges(m_hourlyStatsState, Program.GlobalPatientContext);
			DoRecalculateDateRanges(m_hourlyTrendState, Program.GlobalPatientContext);
			DoRecalculateDateRanges(m_dailyStatsState, Program.GlobalPatientContext);
			DoRecalculateDateRanges(m_successReportState, Program.GlobalPatientContext);
			//// Update the sliders, including the names of the start/end dates for each slider.
			DoUpdateDaysRangeSliderValues(m_ctrlGlucoseTrendDaysRangeSlider, m_glucoseTrendState);
			DoUpdateDaysRangeSliderValues(m_ctrlPatternDaysRangeSlider, m_patternState);
			DoUpdateDaysRangeSliderValues(m_ctrlDistributionDaysRangeSlider, m_glucoseDistributionState);
			DoUpdateDaysRangeSliderValues(m_ctrlHourlyStatsDaysRangeSlider, m_hourlyStatsState);
			DoUpdateDaysRangeSliderValues(m_ctrlHourlyTrendDaysRangeSlider, m_hourlyTrendState);
			DoUpdateDaysRangeSliderValues(m_ctrlDailyStatsDaysRangeSlider, m_dailyStatsState);
			// The success report uses its own update in place of a slider.
			DoUpdateDaysRangeOnSuccessReport(m_successReportState);
			/// Set the time of day index in case it exceeds the number of time ranges we have.
			m_glucoseDistributionState.CurrentTimeOfTheDayIndex = 0;
			//// Update the Modal Days Report
			DoCalculatePatternMaps(m_patternState);

			// The target range name is set from the localized resource each time a patient is
			// selected, so it follows the current UI language.
			if (Program.GlobalPatientContext != null)
			{
				Program.GlobalPatientContext.TargetGlucoseRange.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Target);

				m_ctrlTargetGlucoseRange.ToolTip = Program.GlobalPatientContext.TargetGlucoseRange.Display;
				m_ctrlMainSelectedPatient.ToolTip = null;
				// Filters reset only on request when a patient exists, but always reset when none
				// is selected.
				if (resetCurrentOptionsAndFilters)
				{
					m_currentDaysOfTheWeek = new List<DaysOfWeek>();
					m_isCurrentDaysOfTheWeekMultipleSelect = false;
					m_currentTimesOfTheDay = new List<TimeOfDayRange>();
					m_ctrlMainSelectedPatientIndicator.Visibility = Visibility.Hidden;
					m_currentGlucoseRanges = new List<GlucoseRange>();
					// Both hourly states share the same new list instance as
					// m_currentGlucoseRanges, so later changes to that list reach both.
					m_hourlyStatsState.CurrentGlucoseRanges = m_currentGlucoseRanges;
					m_hourlyTrendState.CurrentGlucoseRanges = m_currentGlucoseRanges;
				}
			}
			else
			{
				m_ctrlTargetGlucoseRange.ToolTip = Program.GenerateDefaultTargetGlucoseRange().Display;
				m_ctrlMainSelectedPatient.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_PleaseChooseAPatient);
				m_currentDaysOfTheWeek = new List<DaysOfWeek>();
				m_isCurrentDaysOfTheWeekMultipleSelect = false;
				m_currentTimesOfTheDay = new List<TimeOfDayRange>();
				m_ctrlMainSelectedPatientIndicator.Visibility = Visibility.Visible;
				m_currentGlucoseRanges = new List<GlucoseRange>();
				m_hourlyStatsState.CurrentGlucoseRanges = m_currentGlucoseRanges;
				m_hourlyTrendState.CurrentGlucoseRanges = m_currentGlucoseRanges;
			}

			//// Update all of the Current filter tool tips
			DoUpdateCurrentTimesOfDayFilterToolTip();
			DoUpdateCurrentDaysOfWeekFilterToolTip();
			DoUpdateCurrentGlucoseRangeFilterToolTip();
			DoUpdateCurrentNighttimeRangeFilterToolTip();

			///Update all of the charts
			DoForceUpdateAllCharts();
		}

		/// <summary>
		/// Helper function. Resets Width to NaN, so columns will size to their content.
		/// Resizing doesn't happen automatically when we add new content, so if you
		/// want to resize all columns to their content, just call this
		/// function whenever you add new content.
		/// Implementation comes from http://www.codeproject.com/wpf/AutoSizedGridViewColumn.asp
		/// </summary>
		/// <param name="listView">The ListView.</param>
		/// <param name="startColumn">The first column to reset</param>
		private void DoResetColumnWidthsOnListGridView(ListView listView, Int32 startColumn)
		{
			// Nothing happens for a null list or one whose view is not a GridView.
			if (listView != null && listView.View is GridView)
			{
				// Columns before startColumn keep their widths; a startColumn at or beyond the
				// column count leaves every column alone.
				for (Int32 i = startColumn; i < (listView.View as GridView).Columns.Count; i++)
				{
					GridViewColumn column = (listView.View as GridView).Columns[i];

					//set column width to zero if autoSize to make NaN effective, then automatically column will size to the maximum
					if (Double.IsNaN(column.Width))
					{
						// Setting an already-NaN width to NaN again raises no change, so a real
						// value is set first to force the column to measure its content again.
						column.Width = 1;
					}

					//this is for auto resize the column to it's maximum width
					column.Width = Double.NaN;
				}
			}
		}

		/// <summary>
		/// Update days range slider values on the statistics report
		/// </summary>
		/// <param name="daysRangeSlider">The daysRangeSlider to update</param>
		/// <param name="viewState">The ChartDisplayViewState holding the date indexes, view size and database range</param>
		private void DoUpdateDaysRangeSliderValues(ScrollBar daysRangeSlider, ChartDisplayViewState viewState)
		{
			// Value is set before Maximum, so a value above the old maximum may be coerced by the
			// ScrollBar; the same value is set again when Maximum changes only if WPF re-coerces
			// it.
			daysRangeSlider.Value = viewState.CurrentDateIndex;
			daysRangeSlider.ToolTip = String.Format("{0} - {1}", viewState.DateTimeStartCriteria.ToShortDateString(), viewState.DateTimeEndCriteria.ToShortDateString());

			daysRangeSlider.SmallChange = 1;
			// A page step moves the window by exactly one view width, and the viewport size makes
			// the thumb length proportional to that width against the total day count.
			daysRangeSlider.LargeChange = viewState.CurrentViewSize;
			daysRangeSlider.ViewportSize = viewState.CurrentViewSize;
			daysRangeSlider.Minimum = 0;
			// Maximum is the last day index, so the slider value is a day offset from
			// StartOfDatabase, matching the date shown in the scrolling popup.
			daysRangeSlider.Maximum = viewState.LastDateIndex;

			// set the tool tip for the thumb and page buttons
			DoUpdateDaysRangeSliderToolTips(daysRangeSlider, viewState.StartOfDatabase, viewState.EndOfDatabase, viewState.CurrentViewSize);
		}

		/// <summary>
		/// Update days range slider's tool tips
		/// </summary>
		/// <param name="scrollBar"></param>
		private void DoUpdateDaysRangeSliderToolTips(ScrollBar scrollBar, DateTime start, DateTime end, Int32 viewSize)
		{
			// get all the controls
			RepeatButton leftEndButton = scrollBar.GetFrameworkElementByName<RepeatButton>("CTRL_LeftEnd");
			// Each template part may be missing, so every button is checked for null before its
			// tooltip is set.
			RepeatButton rightEndButton = scrollBar.GetFrameworkElementByName<RepeatButton>("CTRL_RightEnd");
			RepeatButton leftButton = scrollBar.GetFrameworkElementByName<RepeatButton>("CTRL_Left");
			RepeatButton rightButton = scrollBar.GetFrameworkElementByName<RepeatButton>("CTRL_Right");
			RepeatButton pageLeftButton = scrollBar.GetFrameworkElementByName<RepeatButton>("CTRL_PageLeft");
			RepeatButton pageRightButton = scrollBar.GetFrameworkElementByName<RepeatButton>("CTRL_PageRight");
			// update tool tips
			if (leftEndButton != null)
			{
				leftEndButton.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_JumpToDateFormatString1, start.ToShortDateString());
			}
			if (rightEndButton != null)
			{
				rightEndButton.ToolTip = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_JumpToDateFormatString1, end.ToShortDateString());
			}
			String leftTips, rightTips;
			// SmallChange is set to 1 before this runs from DoUpdateDaysRangeSliderValues, so the
			// single-day wording is used there; the plural wording only applies if a caller sets a
			// larger step.
			if (Convert.ToInt32(scrollBar.SmallChange) > 1)
			{
				leftTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysEarlierFormatString1);
				rightTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysLaterFormatString1);
			}
			else
			{
				leftTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDayEarlierFormatString1);
				rightTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDayLaterFormatString1);
			}

			if (leftButton != null)
			{
				leftButton.ToolTip = String.Format(leftTips, Convert.ToInt32(scrollBar.SmallChange));
			}
			if (rightButton != null)
			{
				rightButton.ToolTip = String.Format(rightTips, Convert.ToInt32(scrollBar.SmallChange));
			}

			String pageLeftTips, pageRightTips;
			// A view size of 1 picks the singular "day" wording for the page buttons; any larger
			// size picks the plural.
			if (viewSize > 1)
			{
				pageLeftTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysEarlierFormatString1);
				pageRightTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDaysLaterFormatString1);
			}
			else
			{
				pageLeftTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDayEarlierFormatString1);
				pageRightTips = Program.ResourceLookup(ResourceKeyTypes.CommonToolTip_NumDayLaterFormatString1);
			}

			if (pageLeftButton != null)
			{
				pageLeftButton.ToolTip = String.Format(pageLeftTips, viewSize);
			}
			if (pageRightButton != null)
			{
				pageRightButton.ToolTip = String.Format(pageRightTips, viewSize);
			}
		}

		/// <summary>
		/// Recalculate the start of database, end of database and the view size.
		/// </summary>
		/// <param name="viewState">The DataManager ChartDisplayViewState used by DataManager charts</param>
		/// <param name="patientContext">The global patient context</param>
		private void DoRecalculateDateRanges(ChartDisplayViewState viewState, PatientContext patientContext)
		{
			// The target low/high ranges are rebuilt whenever a patient is selected, even one
			// without glucose data; with no patient the previous ranges are left in place.
			if (patientContext != null)
				viewState.TargetLowHighRanges = Program.GenerateGlucoseTargetLowHighListFromTarget(patientContext.TargetGlucoseRange);

			// if there is a patient context then use it to calculate the db end/start dates
			if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
			{
				DateTime start = patientContext.FirstGlucoseDisplayTime;
				DateTime end = patientContext.LastGlucoseDisplayTime;

				// align times to minute boundaries
				start = start.TruncateDateTimeToMinutes();
				// One minute is added after truncation so the end bound still covers a reading
				// stamped partway through its last minute, e.g. 10:42:30 becomes 10:43:00.
				end = end.TruncateDateTimeToMinutes() + TimeSpan.FromMinutes(1);

				viewState.StartOfDatabase = start;
				viewState.EndOfDatabase = end;

				// Whole calendar days between the first and last reading, ignoring time of day;
				// readings on 3 March and 17 March give an index of 14, so the slider has 15
				// positions from 0 to 14.
				viewState.LastDateIndex = (end.Date - start.Date).Days;
				// A new patient context always opens on the most recent day, discarding any
				// earlier slider position.
				viewState.CurrentDateIndex = viewState.LastDateIndex;

				// CurrentDateIndex equals LastDateIndex here, so the subtracted day count is zero
				// and the end criterion is midnight on the last day of data; the start criterion
				// then lies CurrentViewSize days earlier plus one tick, e.g. a view size of 14
				// gives a window that opens just after midnight fourteen days before the end.
				viewState.DateTimeEndCriteria = viewState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(viewState.LastDateIndex - viewState.CurrentDateIndex);
				viewState.DateTimeStartCriteria = viewState.DateTimeEndCriteria - TimeSpan.FromDays(viewState.CurrentViewSize) + TimeSpan.FromTicks(1);
			}
			else // no glucose data, so default to one day from now
			{
				// With no readings the database span is a two-hour window around now, so both
				// indexes are zero and the slider has a single position.
				DateTime start = DateTime.Now - TimeSpan.FromHours(1);
				DateTime end = DateTime.Now + TimeSpan.FromHours(1);

				// align times to minute boundaries
				start = start.TruncateDateTimeToMinutes();
				end = end.TruncateDateTimeToMinutes() + TimeSpan.FromMinutes(1);

				viewState.StartOfDatabase = start;
				viewState.EndOfDatabase = end;

				viewState.CurrentDateIndex = 0;
				viewState.LastDateIndex = 0;

				// The criteria still span CurrentViewSize days ending at midnight today, so charts
				// show an empty window of the usual width rather than a zero-length range.
				viewState.DateTimeEndCriteria = DateTime.Now.Date + TimeOfDayRange.Midnight;
				viewState.DateTimeStartCriteria = viewState.DateTimeEndCriteria - TimeSpan.FromDays(viewState.CurrentViewSize) + TimeSpan.FromTicks(1);
			}
		}

		/// <summary>
		/// Create overall summary and hourly stats in the Xml format which contains all the data in a similar format
		/// as the UI
		/// </summary>
		/// <param name="hourlyCalculator">The hourly stats data</param>
		private XObject DoCreateHourlyXmlStatistics(HourlyCalculator hourlyCalculator)
		{
			XmlDocument doc = new XmlDocument();
			XObject HourlyStatsXML = new XObject("Stats", doc);

			XObject rowCountNode = new XObject("Stat", doc);
			XObject averageNode = new XObject("Stat", doc);
			XObject minNode = new XObject("Stat", doc);
			XObject percentile25Node = new XObject("Stat", doc);
			XObject medianNode = new XObject("Stat", doc);
			XObject percentile75Node = new XObject("Stat", doc);
			XObject maxNode = new XObject("Stat", doc);
			XObject standardDeviationNode = new XObject("Stat", doc);
			XObject estimatedStandardDeviationNode = new XObject("Stat", doc);
			XObject interQuartileRangeNode = new XObject("Stat", doc);
			XObject standardErrorOfMeanNode = new XObject("Stat", doc);
			XObject coefficientOfVariationNode = new XObject("Stat", doc);

			//Must appended in correct order
			HourlyStatsXML.AppendChild(rowCountNode);
			HourlyStatsXML.AppendChild(averageNode);
			HourlyStatsXML.AppendChild(minNode);
			HourlyStatsXML.AppendChild(percentile25Node);
			HourlyStatsXML.AppendChild(medianNode);
			HourlyStatsXML.AppendChild(percentile75Node);
			HourlyStatsXML.AppendChild(maxNode);
			HourlyStatsXML.AppendChild(standardDeviationNode);
			HourlyStatsXML.AppendChild(estimatedStandardDeviationNode);
			HourlyStatsXML.AppendChild(interQuartileRangeNode);
			HourlyStatsXML.AppendChild(standardErrorOfMeanNode);
			HourlyStatsXML.AppendChild(coefficientOfVariationNode);

			rowCountNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_NumberOfReadings));
			averageNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_Average));
			minNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_Min));
			percentile25Node.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_Quartile25));
			medianNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_Median));
			percentile75Node.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_Quartile75));
			maxNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_Max));
			standardDeviationNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStandardDeviation));
			estimatedStandardDeviationNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfEstimatedStandardDeviation));
			interQuartileRangeNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfInterQuartileRange));
			standardErrorOfMeanNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStandardErrorOfMean));
			coefficientOfVariationNode.SetAttribute("StatName", Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfPercentageCoefficientOfVariation));

			//construct overall summary stats
			if (Program.IsDisplayMMolUnits)
			{
				// The reading count is written unformatted in both unit modes.
				rowCountNode.SetAttribute("Total", hourlyCalculator.SummaryStats.Count);
				averageNode.SetAttribute("Total", hourlyCalculator.SummaryStats.Mean.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
				minNode.SetAttribute("Total", hourlyCalculator.SummaryStats.MinValue.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
				percentile25Node.SetAttribute("Total", hourlyCalculator.SummaryStats.Quartile25.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
				medianNode.SetAttribute("Total", hourlyCalculator.SummaryStats.Median.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
				percentile75Node.SetAttribute("Total", hourlyCalculator.SummaryStats.Quartile75.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
				maxNode.SetAttribute("Total", hourlyCalculator.SummaryStats.MaxValue.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
				// Spread statistics are rounded and formatted directly instead of going through
				// FormatGlucoseValue, using the mmol precision when mmol units are shown.
				standardDeviationNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.StandardDeviation, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
				estimatedStandardDeviationNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.EstimatedStandardDeviation, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
				interQuartileRangeNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.InterQuartileRange, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
				standardErrorOfMeanNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.StandardErrorOfMean, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
				// The coefficient of variation is a fraction shown as a percentage, e.g. 0.285
				// becomes 28.5, and uses the general precision and format even in mmol mode
				// because it has no glucose unit.
				coefficientOfVariationNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.CoefficientOfVariation * 100, Program.StatsPrecision).ToString(Program.FormatColumn));
			}
			else
			{
				rowCountNode.SetAttribute("Total", hourlyCalculator.SummaryStats.Count);
				averageNode.SetAttribute("Total", hourlyCalculator.SummaryStats.Mean.FormatGlucoseValue(false, false, Program.StatsPrecision));
				minNode.SetAttribute("Total", hourlyCalculator.SummaryStats.MinValue.FormatGlucoseValue(false, false, Program.StatsPrecision));
				percentile25Node.SetAttribute("Total", hourlyCalculator.SummaryStats.Quartile25.FormatGlucoseValue(false, false, Program.StatsPrecision));
				medianNode.SetAttribute("Total", hourlyCalculator.SummaryStats.Median.FormatGlucoseValue(false, false, Program.StatsPrecision));
				percentile75Node.SetAttribute("Total", hourlyCalculator.SummaryStats.Quartile75.FormatGlucoseValue(false, false, Program.StatsPrecision));
				maxNode.SetAttribute("Total", hourlyCalculator.SummaryStats.MaxValue.FormatGlucoseValue(false, false, Program.StatsPrecision));
				standardDeviationNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.StandardDeviation, Program.StatsPrecision).ToString(Program.FormatColumn));
				estimatedStandardDeviationNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.EstimatedStandardDeviation, Program.StatsPrecision).ToString(Program.FormatColumn));
				interQuartileRangeNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.InterQuartileRange, Program.StatsPrecision).ToString(Program.FormatColumn));
				standardErrorOfMeanNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.StandardErrorOfMean, Program.StatsPrecision).ToString(Program.FormatColumn));
				coefficientOfVariationNode.SetAttribute("Total", Math.Round(hourlyCalculator.SummaryStats.CoefficientOfVariation * 100, Program.StatsPrecision).ToString(Program.FormatColumn));
			}

			// construct the hourly stats
			int hour = 0;
			foreach (SensorStats theStat in hourlyCalculator.HourlyStats)
			{
				hour++;

				// Attribute names run Hour1, Hour2, and so on, numbered from one in the order the
				// calculator lists its hourly stats.
				String propName = "Hour" + hour.ToString();				

				//construct overall summary stats
				if (Program.IsDisplayMMolUnits)
				{
					rowCountNode.SetAttribute(propName, theStat.Count);
					averageNode.SetAttribute(propName, theStat.Mean.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
					minNode.SetAttribute(propName, theStat.MinValue.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
					percentile25Node.SetAttribute(propName, theStat.Quartile25.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
					medianNode.SetAttribute(propName, theStat.Median.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
					percentile75Node.SetAttribute(propName, theStat.Quartile75.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
					maxNode.SetAttribute(propName, theStat.MaxValue.FormatGlucoseValue(true, false, Program.MMolStatsPrecision));
					standardDeviationNode.SetAttribute(propName, Math.Round(theStat.StandardDeviation, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
					estimatedStandardDeviationNode.SetAttribute(propName, Math.Round(theStat.EstimatedStandardDeviation, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
					interQuartileRangeNode.SetAttribute(propName, Math.Round(theStat.InterQuartileRange, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
					standardErrorOfMeanNode.SetAttribute(propName, Math.Round(theStat.StandardErrorOfMean, Program.MMolStatsPrecision).ToString(Program.MMolFormatColumn));
					coefficientOfVariationNode.SetAttribute(propName, Math.Round(theStat.CoefficientOfVariation * 100, Program.StatsPrecision).ToString(Program.FormatColumn));
				}
				else
				{
					rowCountNode.SetAttribute(propName, theStat.Count);
					averageNode.SetAttribute(propName, theStat.Mean.FormatGlucoseValue(false, false, Program.StatsPrecision));
					minNode.SetAttribute(propName, theStat.MinValue.FormatGlucoseValue(false, false, Program.StatsPrecision));
					percentile25Node.SetAttribute(propName, theStat.Quartile25.FormatGlucoseValue(false, false, Program.StatsPrecision));
					medianNode.SetAttribute(propName, theStat.Median.FormatGlucoseValue(false, false, Program.StatsPrecision));
					percentile75Node.SetAttribute(propName, theStat.Quartile75.FormatGlucoseValue(false, false, Program.StatsPrecision));
					maxNode.SetAttribute(propName, theStat.MaxValue.FormatGlucoseValue(false, false, Program.StatsPrecision));
					standardDeviationNode.SetAttribute(propName, Math.Round(theStat.StandardDeviation, Program.StatsPrecision).ToString(Program.FormatColumn));
					estimatedStandardDeviationNode.SetAttribute(propName, Math.Round(theStat.EstimatedStandardDeviation, Program.StatsPrecision).ToString(Program.FormatColumn));
					interQuartileRangeNode.SetAttribute(propName, Math.Round(theStat.InterQuartileRange, Program.StatsPrecision).ToString(Program.FormatColumn));
					standardErrorOfMeanNode.SetAttribute(propName, Math.Round(theStat.StandardErrorOfMean, Program.StatsPrecision).ToString(Program.FormatColumn));
					coefficientOfVariationNode.SetAttribute(propName, Math.Round(theStat.CoefficientOfVariation * 100, Program.StatsPrecision).ToString(Program.FormatColumn));
				}
			}
			return HourlyStatsXML;
		}

		/// <summary>
		/// Update the scrolling popup
		/// </summary>
		/// <param name="e">The Scroll Event arguments which contains the new/old value</param>
		/// <param name="viewState">The ChartDisplayViewState</param>
		/// <param name="popup">The popup to update</param>
		/// <param name="popupText">The popup's text component</param>
		/// <param name="thumb">The thumb on the slider</param>
		/// <param name="timer">The popup timer</param>
		private void DoUpdateScrollingPopupDate(ScrollEventArgs e, ChartDisplayViewState viewState, Popup popup, TextBlock popupText, Thumb thumb, DispatcherTimer timer)
		{
			popup.IsOpen = false;
			popup.StaysOpen = false;
			if (popup.PlacementTarget == null)
				popup.PlacementTarget = thumb;
			// The scroll value can be fractional while dragging; flooring maps it to the day whose
			// date the thumb is over.
			Int32 dayIndex = Convert.ToInt32(Math.Floor(e.NewValue));
			DateTime date = viewState.StartOfDatabase.Date + TimeSpan.FromDays(dayIndex);
			String popupTextString = date.ToShortDateString();
			popupText.Text = popupTextString;
			popup.IsOpen = true;

			// -1 marks that no drag is in progress, so the index from before the drag is recorded
			// only on the first scroll event.
			if (viewState.PreviousDragIndex == -1)
				viewState.PreviousDragIndex = viewState.CurrentDateIndex;

			// reset popup timer values if the user continues to move thumb
			if (dayIndex != viewState.CurrentDragIndex && timer.IsEnabled == true)
			{
				viewState.CurrentDragIndex = -1;
				timer.IsEnabled = false;
			}

			// allow the popup to disappear if the user decides not to move the thumb
			if (timer.IsEnabled == false)
			{
				timer.IsEnabled = true;
				viewState.CurrentDragIndex = dayIndex;
			}
		}

		/// <summary>
		/// Start an application based on a file path and defines a verb for the file, only if the verb is associated with the file
		/// </summary>
		/// <param name="filepath">The file path</param> 
		/// <param name="verb">The verb which tells the OS how you should handle this specific file. Usually "Print" or "Open",
		/// You can view this through Explorer in View>Options>File Types, e.g. .doc file type with Print verb and the description given to it.</param>
		private void DoStartProcessOnFile(String filepath, string verb)
		{
			ProgramContext.Current.AddSessionLogEntry(TraceTitle);
			ProgramContext.Current.AddSessionLogEntry(String.Format("Verb: {0}; File: {1}", verb, filepath));

			// Create a description of how to start the process.
			Process proc = new Process();
			ProcessStartInfo startInfo = new ProcessStartInfo(filepath);
			if (!String.IsNullOrEmpty(verb))
			{
				// The verb must be one the operating system registers for this file type, compared
				// without regard to case; otherwise an exception is thrown before any prompt or
				// process start.
				if (startInfo.Verbs.ToList().Exists((item) => String.Compare(item, verb, StringComparison.InvariantCultureIgnoreCase) == 0))
				{
					startInfo.Verb = verb;
				}
				else
				{
					throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_ComputerNotConfigVerbFileTypeFormatString2, verb, Path.GetExtension(filepath)));
				}
			}
			proc.StartInfo = startInfo;

			Boolean goForward = true;
			// This comparison is case-sensitive, unlike the verb lookup above, so only the exact
			// text "Print" asks the user to confirm before printing.
			if (verb == "Print")
			{
				MessageBoxResult result = MessageWindow.Show(this,
					ResourceKeyTypes.MainWindow_PromptReportPeparedPrint,
					ResourceKeyTypes.MainWindow_PromptTitleOkToPrint,
					MessageBoxButton.OKCancel,
					MessageBoxImage.Question, MessageBoxResult.Cancel);

				// Closing the prompt any way other than OK cancels printing, and the default
				// button is Cancel.
				if (result != MessageBoxResult.OK)
				{
					goForward = false;
				}
			}

			if (goForward)
			{
				proc.Start();
			}
		}

		/// <summary>
		/// Setup default chart from user configuration choices
		/// </summary>
		/// <param name="defaultChart">The chart name from user configuration choices</param>
		private Boolean DoSetDefaultChartRadioButton(String defaultChart)
		{
			Boolean setDefaultChart = false;

			switch (defaultChart)
			{
				case "None":
					m_ctrlDefaultChartNone.IsChecked = true;
					setDefaultChart = true;
					break;

				case "PatternReport":
					m_ctrlDefaultChartPatternReport.IsChecked = true;
					setDefaultChart = true;
					break;

				case "GlucoseTrend":
					m_ctrlDefaultChartGlucoseTrend.IsChecked = true;
					setDefaultChart = true;
					break;

				case "SuccessReport":
					m_ctrlDefaultChartSuccessReport.IsChecked = true;
					setDefaultChart = true;
					break;

				case "HourlyStats":
					m_ctrlDefaultChartHourlyStats.IsChecked = true;
					setDefaultChart = true;
					break;

				case "HourlyTrend":
					m_ctrlDefaultChartHourlyTrend.IsChecked = true;
					setDefaultChart = true;
					break;

				case "GlucoseDistribution":
					m_ctrlDefaultChartGlucoseDistribution.IsChecked = true;
					setDefaultChart = true;
					break;

				case "DailStats":
					m_ctrlDefaultChartDailStats.IsChecked = true;
					setDefaultChart = true;
					break;
			}

			// False means the configured name matched no chart and no button was checked; the
			// spelling "DailStats" must match the stored configuration value.
			return setDefaultChart;
		}

		/// <summary>
		/// Setup tab appearance radio button from user configuration choices
		/// </summary>
		/// <param name="tabAppearance">The tab appearance from user configuration choices</param>
		private Boolean DoSetTabAppearanceRadioButton(String tabAppearance)
		{
			Boolean setTabAppearance = false;

			switch (tabAppearance)
			{
				case "ImageAndText":
					m_ctrlApplicationTabAppearanceImageAndText.IsChecked = true;
					setTabAppearance = true;
					break;

				case "ImageOnly":
					m_ctrlApplicationTabAppearanceImageOnly.IsChecked = true;
					setTabAppearance = true;
					break;

				case "TextOnly":
					m_ctrlApplicationTabAppearanceTextOnly.IsChecked = true;
					setTabAppearance = true;
					break;
			}

			// False means the value matched no appearance and every button kept its previous
			// state.
			return setTabAppearance;
		}

		/// <summary>
		/// Change the selected window.
		/// </summary>
		/// <param name="hint">Possible values: None, Home, SuccessReport, GlucoseTrend, PatternReport, HourlyStats, HourlyTrend, GlucoseDistribution, DailStats, Patients, A1cRecords, Options</param>
		private void DoChangeSelectedMainWindowTab(String hint)
		{
			switch (hint)
			{
				// "None" and any unknown hint leave the selected tab unchanged.
				case "None":
					break;

				case "Home":
					m_ctrlMainTabs.SelectedItem = m_ctrlHomeTab;
					break;

				case "SuccessReport":
					m_ctrlMainTabs.SelectedItem = m_ctrlSuccessReportTab;
					break;

				case "GlucoseTrend":
					m_ctrlMainTabs.SelectedItem = m_ctrlGlucoseTrendTab;
					break;

				case "PatternReport":
					m_ctrlMainTabs.SelectedItem = m_ctrlPatternTab;
					break;

				case "HourlyStats":
					m_ctrlMainTabs.SelectedItem = m_ctrlHourlyStatsTab;
					break;

				case "HourlyTrend":
					m_ctrlMainTabs.SelectedItem = m_ctrlHourlyTrendTab;
					break;

				case "GlucoseDistribution":
					m_ctrlMainTabs.SelectedItem = m_ctrlGlucoseDistributionTab;
					break;

				case "DailStats":
					m_ctrlMainTabs.SelectedItem = m_ctrlDailyStatsTab;
					break;

				case "Patients":
					m_ctrlMainTabs.SelectedItem = m_ctrlPatientsTab;
					break;

				case "A1cRecords":
					m_ctrlMainTabs.SelectedItem = m_ctrlA1cRecordsTab;
					break;

				case "Options":
					m_ctrlMainTabs.SelectedItem = m_ctrlOptionsTab;
					break;
			}
		}
        #endregion
	}
}
