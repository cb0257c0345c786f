/*
 * Draws the glucose trend tab's charts and works out its date window, and drives the hourly
 * statistics tab: its scroll bar, view size selector, chart refresh and Word report. On the trend
 * tab, sensor and meter readings go into the "Trend" chart area and patient events go into the
 * "Events" area. Each plotted event is also recorded in an XML events list that is stored on the
 * view state. The trend range recalculation, the hourly scroll handlers and the view size handler
 * all use one rule for the date window. The end is the database's last date plus
 * TimeOfDayRange.Midnight, moved back one day per step the current index lies behind the last
 * index. The start is the end minus the view size in days, plus one tick. The report path loads an
 * embedded Word template, fills its merge fields, inserts a picture of the chart and a table built
 * from the stats XML, and saves a temporary .doc that is then opened or printed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Imaging;

using System.Windows.Forms.DataVisualization.Charting;
using Aspose.Words;
using Pridanor.FileTransfer;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Client.Common;
using Pridanor.Tools.DataManager.Properties;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        #region "Tabs"
        #region "Trend" Tab

        /// <summary>
        /// Redraws the event chart for the trend tab, using the tab's stored date criteria and the
        /// global patient context.
        /// </summary>
        private void DoUpdateGlucoseTrendEventChart()
        {
            // The stored criteria must already be set, for example by
            // DoRecalculateGlucoseTrendDateRanges, or the chart is drawn over whatever range they
            // last held.
            DoUpdateGlucoseTrendEventChart(m_glucoseTrendState, Program.GlobalPatientContext, m_glucoseTrendState.DateTimeStartCriteria, m_glucoseTrendState.DateTimeEndCriteria);
        }

        /// <summary>
        /// Places the "Events" chart area under the "Trend" area and adds one point for each
        /// patient event whose time falls in the given range, inclusive at both ends. Events are
        /// split into the Carbs, Insulin, Exercise and Health series. Each series has a fixed Y
        /// position taken from Program, so its markers form a horizontal row. The same events are
        /// collected into an "EventsList" XObject, which is stored on the view state.
        /// </summary>
        private void DoUpdateGlucoseTrendEventChart(
            GlucoseTrendTabState viewState, 
            PatientContext patientContext,
            DateTime dateTimeStartCriteria, 
            DateTime dateTimeEndCriteria)
        {
            try
            {
                // Shows the wait cursor while the chart is built. The finally block clears the
                // override even if building throws.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                Chart chart = viewState.TheChart;

                // ElementPosition values are percentages of the chart. The Events area is 25
                // percent tall and starts 1.5 percent below the bottom edge of the Trend area. For
                // example, if Trend has Y 5 and height 60, Events starts at 66.5.
                chart.ChartAreas["Events"].Position.Height = 25f;
                chart.ChartAreas["Events"].Position.Y = chart.ChartAreas["Trend"].Position.Y + chart.ChartAreas["Trend"].Position.Height + 1.5f;
                Series seriesCarbs = chart.Series["Carbs"];
                Series seriesInsulin = chart.Series["Insulin"];
                Series seriesExercise = chart.Series["Exercise"];
                Series seriesHealth = chart.Series["Health"];
                Series seriesDummyEvents = chart.Series["DummyEvents"];

                // These four points at Y = -1 sit at both ends of the range and one minute inside
                // each end. The DummyEvents series therefore has data that reaches across the
                // whole window even when no event falls inside it.
                seriesDummyEvents.Points.Add(new DataPoint(dateTimeStartCriteria.ToOADate(), -1));
                seriesDummyEvents.Points.Add(new DataPoint(dateTimeEndCriteria.ToOADate(), -1));
                seriesDummyEvents.Points.Add(new DataPoint((dateTimeStartCriteria + TimeSpan.FromMinutes(1)).ToOADate(), -1));
                seriesDummyEvents.Points.Add(new DataPoint((dateTimeEndCriteria - TimeSpan.FromMinutes(1)).ToOADate(), -1));

                // Any zoom is reset before the axis limits are set, so the view shows the full new
                // range and not an earlier zoomed part.
                if (chart.ChartAreas["Events"].AxisX.ScaleView.IsZoomed)
                {
                    chart.ChartAreas["Events"].AxisX.ScaleView.ZoomReset(0);
                }

                // The X axis uses OLE Automation dates, which DataPoint X values also use. The
                // axis bounds are therefore exactly the requested start and end.
                chart.ChartAreas["Events"].AxisX.Minimum = dateTimeStartCriteria.ToOADate();
                chart.ChartAreas["Events"].AxisX.Maximum = dateTimeEndCriteria.ToOADate();

                // With no patient context, only the dummy points and axis limits are updated, and
                // viewState.XEventsList keeps its previous value.
                if (patientContext != null)
                {
                    XObject xEventsList = new XObject("EventsList");

                    foreach (EventData current in patientContext.EventDataList)
                    {
                        // The filter is inclusive: an event exactly at the start or end time is
                        // still plotted and listed.
                        if (current.EventTime >= dateTimeStartCriteria && current.EventTime <= dateTimeEndCriteria)
                        {
                            string typeOfEvent = Program.GetEventDescription(current);
                            DateTime eventTime = current.EventTime;

                            // The tooltip text comes from a localized format resource. It is given
                            // two newlines, the event description and the event time, in that
                            // order.
                            string textForToolTip = Program.ResourceLookup(ResourceKeyTypes.GlucoseTrendChart_EventsFormatString4, 
                                Environment.NewLine, typeOfEvent, Environment.NewLine, eventTime);

                            // The event element is created in the list's own XML document so that
                            // it can be appended to that list.
                            XObject xEvent = new XObject("Event", xEventsList.Element.OwnerDocument);
                            xEvent.SetAttribute("DateTime", eventTime.ToString());
                            xEvent.Description = typeOfEvent;
                            // The event is appended before the switch. An event type with no
                            // matching case is still listed in XEventsList, but no point is drawn
                            // for it.
                            xEventsList.AppendChild(xEvent);

                            // Several old and new event type values map to the same series. Carbs
                            // and EventCarbs both go to the Carbs row, for example. Any type not
                            // listed falls to default and is not drawn.
                            switch (current.TypeOfEvent)
                            {
                                // Carbs
                                case EventData.EventType.Carbs:
                                case EventData.EventType.EventCarbs:
                                    DataPoint carbsEvent = new DataPoint(eventTime.ToOADate(), Program.CarbsEventPositionOnYAxis);
                                    carbsEvent.ToolTip = textForToolTip;
                                    seriesCarbs.Points.Add(carbsEvent);
                                    break;
                                // Insulin
                                case EventData.EventType.Insulin:
                                case EventData.EventType.EventInsulin:
                                    DataPoint insulinEvent = new DataPoint(eventTime.ToOADate(), Program.InsulinEventPositionOnYAxis);
                                    insulinEvent.ToolTip = textForToolTip;
                                    seriesInsulin.Points.Add(insulinEvent);
                                    break;
                                // Exercise
                                case EventData.EventType.Exercise:
                                case EventData.EventType.Light:
                                case EventData.EventType.Medium:
                                case EventData.EventType.EventExercise:
                                case EventData.EventType.EventExerciseMedium:
                                case EventData.EventType.EventExerciseHeavy:
                                    DataPoint exerciseEvent = new DataPoint(eventTime.ToOADate(), Program.ExerciseEventPositionOnYAxis);
                                    exerciseEvent.ToolTip = textForToolTip;
                                    seriesExercise.Points.Add(exerciseEvent);
                                    break;
                                // Health
                                case EventData.EventType.Other:
                                case EventData.EventType.Stress:
                                case EventData.EventType.Illness:
                                case EventData.EventType.Health:
                                case EventData.EventType.Sick:
                                case EventData.EventType.Ketones:
                                case EventData.EventType.EventHealthIllness:
                                case EventData.EventType.EventHealthStress:
                                case EventData.EventType.EventHealthHighSymptoms:
                                case EventData.EventType.EventHealthLowSymptoms:
                                case EventData.EventType.EventHealthCycle:
                                case EventData.EventType.EventHealthAlcohol:
                                    DataPoint otherEvent = new DataPoint(eventTime.ToOADate(), Program.HealthEventPositionOnYAxis);
                                    otherEvent.ToolTip = textForToolTip;
                                    seriesHealth.Points.Add(otherEvent);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // The list is stored only after every event has been processed. If an
                    // exception is thrown partway through, the view state keeps the older list.
                    viewState.XEventsList = xEventsList;
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Builds the same "EventsList" XML as the event chart does, using the same inclusive time
        /// filter, but draws nothing and stores nothing. If the patient context is null, it returns
        /// an empty list element.
        /// </summary>
        private XObject DoLookupGlucoseTrendEventsList(
            PatientContext patientContext, 
            DateTime dateTimeStartCriteria, 
            DateTime dateTimeEndCriteria)
        {
            XObject xEventsList = new XObject("EventsList");

            if (patientContext != null)
            {
                foreach (EventData current in patientContext.EventDataList)
                {
                    if (current.EventTime >= dateTimeStartCriteria && current.EventTime <= dateTimeEndCriteria)
                    {
                        string typeOfEvent = Program.GetEventDescription(current);
                        DateTime eventTime = current.EventTime;

                        XObject xEvent = new XObject("Event", xEventsList.Element.OwnerDocument);
                        // Unlike the chart method, which calls ToString, this passes the DateTime
                        // itself as the attribute value.
                        xEvent.SetAttribute("DateTime", eventTime);
                        xEvent.Description = typeOfEvent;
                        xEventsList.AppendChild(xEvent);
                    }
                }
            }

            return xEventsList;
        }
        /// <summary>
        /// Sets the trend tab's database start and end, its date indexes and its initial date
        /// window. The index counts whole calendar days from the first day with data, and the
        /// window opens at the last day. It takes the earliest and latest times over glucose, meter
        /// and event data. When there is no data, it uses a two-hour span around the current time.
        /// </summary>
        private void DoRecalculateGlucoseTrendDateRanges(GlucoseTrendTabState viewState, PatientContext patientContext)
        {
            // Any one of the three lists being non-empty is enough to take this branch. The
            // glucose first and last times are still used as the starting values.
            if (patientContext != null &&
                (patientContext.GlucoseDataListSorted.Count > 0 ||
                 patientContext.EventDataList.Count > 0 ||
                 patientContext.MeterDataList.Count > 0))
            {
                DateTime startOfDatabase = patientContext.FirstGlucoseInternalTimePlusLastDisplayOffset;
                DateTime endOfDatabase = patientContext.LastGlucoseInternalTimePlusLastDisplayOffset;

                // When the chart uses display time, the glucose bounds switch from internal time
                // plus the last display offset to display times. Meter bounds follow the same
                // choice below, so that every value is compared in one time base.
                if (viewState.IsChartUsingDisplayTime)
                {
                    startOfDatabase = patientContext.FirstGlucoseDisplayTime;
                    endOfDatabase = patientContext.LastGlucoseDisplayTime;
                }

                // The meter range can only widen the span: start takes the earlier value and end
                // takes the later one.
                if (patientContext.MeterDataList.Count > 0)
                {
                    if (viewState.IsChartUsingDisplayTime)
                    {
                        startOfDatabase = (startOfDatabase < patientContext.FirstMeterMeterDisplayTime) ? startOfDatabase : patientContext.FirstMeterMeterDisplayTime;
                        endOfDatabase = (endOfDatabase > patientContext.LastMeterMeterDisplayTime) ? endOfDatabase : patientContext.LastMeterMeterDisplayTime;
                    }
                    else
                    {
                        startOfDatabase = (startOfDatabase < patientContext.FirstMeterMeterTimePlusLastDisplayOffset) ? startOfDatabase : patientContext.FirstMeterMeterTimePlusLastDisplayOffset;
                        endOfDatabase = (endOfDatabase > patientContext.LastMeterMeterTimePlusLastDisplayOffset) ? endOfDatabase : patientContext.LastMeterMeterTimePlusLastDisplayOffset;
                    }
                }

                // Event times are used as stored, whichever time base the chart uses.
                if (patientContext.EventDataList.Count > 0)
                {
                    startOfDatabase = (startOfDatabase < patientContext.FirstEventEventTime) ? startOfDatabase : patientContext.FirstEventEventTime;
                    endOfDatabase = (endOfDatabase > patientContext.LastEventEventTime) ? endOfDatabase : patientContext.LastEventEventTime;
                }

                // Start is truncated down to the whole minute. End is truncated and then moved one
                // minute later, so the range still includes the final reading. For example,
                // 10:15:42 becomes 10:15 and 18:03:20 becomes 18:04.
                startOfDatabase = CommonTools.TruncateDateTimeToMinutes(startOfDatabase);
                endOfDatabase = CommonTools.TruncateDateTimeToMinutes(endOfDatabase) + TimeSpan.FromMinutes(1);

                viewState.StartOfDatabase = startOfDatabase;
                viewState.EndOfDatabase = endOfDatabase;
                // LastDateIndex counts calendar days between the two dates and ignores the time of
                // day. For a span from the 1st at 10:15 to the 5th at 18:04, the index is 4. A
                // span within a single day gives 0.
                viewState.LastDateIndex = (endOfDatabase.Date - startOfDatabase.Date).Days;
                // The current index starts at the last index, so the first view shows the most
                // recent days.
                viewState.CurrentDateIndex = viewState.LastDateIndex;
                // The current index equals the last index here, so no days are subtracted. The end
                // criterion is the end date plus TimeOfDayRange.Midnight.
                viewState.DateTimeEndCriteria = viewState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(viewState.LastDateIndex - viewState.CurrentDateIndex);
                // The start is one tick later than a whole number of days before the end. With a
                // view size of 7, the window covers seven days minus one tick.
                viewState.DateTimeStartCriteria = viewState.DateTimeEndCriteria - TimeSpan.FromDays(viewState.CurrentViewSize) + TimeSpan.FromTicks(1);
            }
            else
            {
                // With no data, the bounds are one hour before and one hour after the current
                // time, rounded the same way as in the data branch.
                DateTime startOfDatabase = DateTime.Now - TimeSpan.FromHours(1);
                DateTime endOfDatabase = DateTime.Now + TimeSpan.FromHours(1);

                startOfDatabase = CommonTools.TruncateDateTimeToMinutes(startOfDatabase);
                endOfDatabase = CommonTools.TruncateDateTimeToMinutes(endOfDatabase) + TimeSpan.FromMinutes(1);

                viewState.StartOfDatabase = startOfDatabase;
                viewState.EndOfDatabase = endOfDatabase;
                // Both indexes are 0, so the date window is a single slot ending today at
                // TimeOfDayRange.Midnight.
                viewState.CurrentDateIndex = 0;
                viewState.LastDateIndex = 0;
                viewState.DateTimeEndCriteria = DateTime.Now.Date + TimeOfDayRange.Midnight;
                viewState.DateTimeStartCriteria = viewState.DateTimeEndCriteria - TimeSpan.FromDays(viewState.CurrentViewSize) + TimeSpan.FromTicks(1);
            }
        }

        /// <summary>
        /// Redraws the Trend chart area for the given range: the target band, sensor readings and
        /// meter readings. It first records the range as the view's current start and end.
        /// </summary>
        private void DoUpdateGlucoseTrendStripChart(GlucoseTrendTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            try
            {
                viewState.DateTimeStartView = dateTimeStartCriteria;
                viewState.DateTimeEndView = dateTimeEndCriteria;

                Chart chart = viewState.TheChart;

                // The strip chart is cleared before new points and the target strip are added to
                // it.
                DoClearGlucoseTrendStripChart(chart);

                Series series_sensor = chart.Series["Sensor"];
                Series series_meter = chart.Series["Meter"];
                Series seriesDummyTrend = chart.Series["DummyTrend"];

                // As with the event area, dummy points at Y = -1 at both ends of the range, and
                // one minute inside each end, give the Trend area data across the whole window.
                seriesDummyTrend.Points.Add(new DataPoint(dateTimeStartCriteria.ToOADate(), -1));
                seriesDummyTrend.Points.Add(new DataPoint(dateTimeEndCriteria.ToOADate(), -1));
                seriesDummyTrend.Points.Add(new DataPoint((dateTimeStartCriteria + TimeSpan.FromMinutes(1)).ToOADate(), -1));
                seriesDummyTrend.Points.Add(new DataPoint((dateTimeEndCriteria - TimeSpan.FromMinutes(1)).ToOADate(), -1));

                chart.ChartAreas["Trend"].AxisX.Minimum = dateTimeStartCriteria.ToOADate();
                chart.ChartAreas["Trend"].AxisX.Maximum = dateTimeEndCriteria.ToOADate();

                if (patientContext != null &&
                    (patientContext.GlucoseDataListSorted.Count > 0 ||
                     patientContext.MeterDataList.Count > 0 ||
                     patientContext.EventDataList.Count > 0))
                {
                    // The target range is turned into a low/high list, and only its first entry is
                    // used to draw the shaded band.
                    GlucoseRange targetGlucoseRange = patientContext.TargetGlucoseRange;
                    List<GlucoseRange> updatedGlucoseTargetLowHighList = Program.GenerateGlucoseTargetLowHighListFromTarget(targetGlucoseRange);

                    // update the target strip
                    targetGlucoseRange = updatedGlucoseTargetLowHighList[0];
                    StripLine target = new StripLine();
                    target.BorderWidth = 0;
                    // The band's lower edge is the target minimum, converted to mmol/L with 2
                    // decimal places when the display uses mmol units. Its height is max minus
                    // min, computed in mg/dL and converted the same way below. For example, a
                    // target of 70 to 180 mg/dL gives a band that starts at 70 and is 110 wide.
                    target.IntervalOffset = Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)targetGlucoseRange.MinValue, 2) : targetGlucoseRange.MinValue;
                    target.StripWidth = targetGlucoseRange.MaxValue - targetGlucoseRange.MinValue;

                    if (Program.IsDisplayMMolUnits)
                    {
                        target.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(Convert.ToUInt32(target.StripWidth), 2);
                    }
                    target.BackColor = Program.ColorGlucoseTarget;
                    chart.ChartAreas["Trend"].AxisY.StripLines.Add(target);

                    // update the sensor values
                    bool viewHasSensorOrMeterValues = false;

                    // Sensor readings are drawn only when the patient is not currently blinded.
                    // Meter readings below are drawn in either case.
                    if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded) == false)
                    {
                        string sensor = Program.ResourceLookup(ResourceKeyTypes.Common_Sensor);
                        // Display-time charts read the sorted list and internal-time charts read
                        // the unsorted list. The break below assumes the list chosen is in
                        // ascending time order.
                        List<GlucoseData> glucoseDataList = viewState.IsChartUsingDisplayTime ? patientContext.GlucoseDataListSorted : patientContext.GlucoseDataList;

                        foreach (GlucoseData glucoseData in glucoseDataList)
                        {
                            // By default a reading's time is its internal time plus the patient's
                            // last display offset, which is the same time base
                            // DoRecalculateGlucoseTrendDateRanges uses.
                            DateTime dataTime = glucoseData.InternalTime + patientContext.LastDisplayOffset;

                            if (viewState.IsChartUsingDisplayTime)
                            {
                                dataTime = glucoseData.DisplayTime;
                            }

                            // Readings before the start are skipped. The first reading after the
                            // end stops the loop, so every later reading is ignored.
                            if (dataTime >= dateTimeStartCriteria)
                            {
                                if (dataTime > dateTimeEndCriteria)
                                {
                                    break;
                                }

                                // Readings are stored in mg/dL. They are converted to mmol/L with
                                // 2 decimal places only for display, while the low/high checks
                                // below use the raw mg/dL value.
                                DataPoint point = new DataPoint(dataTime.ToOADate(), Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)glucoseData.Value, 2) : glucoseData.Value);

                                // Only low and high readings get a tooltip. It combines the
                                // localized sensor and low or high label with "#VALX{g}", which
                                // the chart control replaces with the point's X value.
                                if (CommonTools.IsLowGlucose(glucoseData.Value, false))
                                {
                                    point.ToolTip = sensor + " " + Program.ResourceLookup(ResourceKeyTypes.Common_Low) + Environment.NewLine + "#VALX{g}";
                                }
                                else if (CommonTools.IsHighGlucose(glucoseData.Value, false))
                                {
                                    point.ToolTip = sensor + " " + Program.ResourceLookup(ResourceKeyTypes.Common_High) + Environment.NewLine + "#VALX{g}";
                                }

                                series_sensor.Points.Add(point);
                                viewHasSensorOrMeterValues = true;
                            }
                        }
                    }

                    // update the meter values
                    foreach (MeterData meterData in patientContext.MeterDataList)
                    {
                        // Meter readings use the same time base rule as sensor readings and the
                        // same early break. MeterDataList is therefore expected to be in ascending
                        // time order.
                        DateTime dataTime = meterData.MeterTime + patientContext.LastDisplayOffset;

                        if (viewState.IsChartUsingDisplayTime)
                        {
                            dataTime = meterData.MeterDisplayTime;
                        }

                        if (dataTime >= dateTimeStartCriteria)
                        {
                            if (dataTime > dateTimeEndCriteria)
                            {
                                break;
                            }

                            // Meter points have no tooltip. Their Y value gets the same unit
                            // conversion as sensor points.
                            DataPoint point = new DataPoint(dataTime.ToOADate(), Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)meterData.Value, 2) : meterData.Value);
                            series_meter.Points.Add(point);
                            viewHasSensorOrMeterValues = true;
                        }
                    }
                }
                else
                {
                    // put a dummy to clear out the range so the AxisX date labels do not show
                    DataPoint point = new DataPoint(DateTime.Now.ToOADate(), Program.IsDisplayMMolUnits ? CommonTools.ConvertMG_DL_To_MMOL_L(1, 2) : 1);
                    // With no patient data, a single point at the current time is drawn in place
                    // of any readings. Its value is 1 mg/dL, converted when the display uses mmol.
                    series_sensor.Points.Add(point);
                }
            }
            finally
            {
                // The cursor override is cleared here whether or not drawing succeeded.
                Mouse.OverrideCursor = null;
            }
        }

        #endregion "Trend" fields

        #region "HourlyStats" Tab

        /// <summary>
        /// Enables the hourly stats print and view buttons only when a global patient context is
        /// loaded. Both buttons are disabled otherwise.
        /// </summary>
        private void DoUpdateHourlyStatsTab()
        {
            bool isViewPossible = false;

            if (Program.GlobalPatientContext != null)
            {
                isViewPossible = true;
            }

            m_ctrlHourlyStatsPrintReport.IsEnabled = isViewPossible;
            m_ctrlHourlyStatsViewReport.IsEnabled = isViewPossible;
        }

        /// <summary>
        /// The idle timer tick redraws the hourly stats chart while the scroll thumb is being
        /// dragged. Nothing happens until the window has loaded and a drag index of 0 or more is
        /// set.
        /// </summary>
        private void m_idleDragUpdateHourlyStats_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    if (m_idleDragUpdateHourlyStats != null && m_idleDragUpdateHourlyStats.IsEnabled && m_hourlyStatsState.CurrentDragIndex >= 0)
                    {
                        int currentDragIndex = m_hourlyStatsState.CurrentDragIndex;

                        // Redrawing happens only when the drag index changed since the last tick.
                        // A thumb that has stopped moving does not trigger repeated redraws.
                        if (currentDragIndex >= 0 && currentDragIndex != m_hourlyStatsState.PreviousDragIndex)
                        {
                            m_hourlyStatsState.PreviousDragIndex = currentDragIndex;
                            // Uses the shared window rule. For example, with LastDateIndex 10 and
                            // drag index 7, the end is three days before EndOfDatabase.Date plus
                            // Midnight. The computed range is passed straight to the chart and is
                            // not saved as the tab's criteria.
                            DateTime newDateTimeEnd = m_hourlyStatsState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_hourlyStatsState.LastDateIndex - currentDragIndex);
                            DateTime newDateTimeStart = newDateTimeEnd - TimeSpan.FromDays(m_hourlyStatsState.CurrentViewSize) + TimeSpan.FromTicks(1);

                            DoUpdateHourlyStatsChart(newDateTimeStart, newDateTimeEnd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are written synchronously to the session log before the message is
                // raised, so the log entry is recorded even if showing the message fails.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Every scroll event type except ThumbTrack ends a drag and commits the new position.
        /// ThumbTrack only updates the date popup during the drag.
        /// </summary>
        private void m_ctrlHourlyStatsDaysRangeSlider_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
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
                        // reset variables to indicate the end of the scrolling event.
                        m_hourlyStatsState.CurrentDragIndex = -1;
                        m_hourlyStatsState.PreviousDragIndex = -1;
                        m_idleDragUpdateHourlyStats.IsEnabled = false;

                        // The scroll value is rounded down to a whole day index, so 3.7 becomes 3.
                        // The value is then written back to the scroll bar, which snaps the thumb
                        // to that day.
                        m_hourlyStatsState.CurrentDateIndex = Convert.ToInt32(Math.Floor(e.NewValue));
                        m_hourlyStatsState.DateTimeEndCriteria = m_hourlyStatsState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_hourlyStatsState.LastDateIndex - m_hourlyStatsState.CurrentDateIndex);
                        m_hourlyStatsState.DateTimeStartCriteria = m_hourlyStatsState.DateTimeEndCriteria - TimeSpan.FromDays(m_hourlyStatsState.CurrentViewSize) + TimeSpan.FromTicks(1);
                        m_ctrlHourlyStatsDaysRangeSlider.Value = m_hourlyStatsState.CurrentDateIndex;
                        // The tooltip shows the committed window as two short dates.
                        m_ctrlHourlyStatsDaysRangeSlider.ToolTip = String.Format("{0} - {1}", m_hourlyStatsState.DateTimeStartCriteria.ToShortDateString(), m_hourlyStatsState.DateTimeEndCriteria.ToShortDateString());
                        // The date popup used during dragging is closed and its text cleared
                        // before the chart is redrawn with the committed criteria.
                        m_ctrlHourlyStatsPopupDate.IsOpen = false;
                        m_ctrlHourlyStatsPopupDateText.Text = String.Empty;
                        DoUpdateHourlyStatsChart();
                        break;
                    case System.Windows.Controls.Primitives.ScrollEventType.ThumbTrack:
                        ChartDisplayViewState viewState = m_hourlyStatsState;
                        System.Windows.Controls.Primitives.Popup popup = m_ctrlHourlyStatsPopupDate;
                        TextBlock popuptext = m_ctrlHourlyStatsPopupDateText;
                        System.Windows.Controls.Primitives.ScrollBar scrollbar = m_ctrlHourlyStatsDaysRangeSlider;
                        // The thumb is found inside the scroll bar's template by the name
                        // "CTRL_ScrollThumb". The popup helper receives the thumb together with
                        // the shared view state, popup, text block and idle timer.
                        System.Windows.Controls.Primitives.Thumb thumb = ClientTools.GetFrameworkElementByName<System.Windows.Controls.Primitives.Thumb>(scrollbar, "CTRL_ScrollThumb");
                        DispatcherTimer idleTimer = m_idleDragUpdateHourlyStats;
                        DoUpdateScrollingPopupDate(e, viewState, popup, popuptext, thumb, idleTimer);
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
        /// Changing the number of days shown keeps the current day index and recomputes the window
        /// around it, using the same end rule as the scroll handler. Choosing the size already in
        /// use does nothing.
        /// </summary>
        private void m_ctrlHourlyStatsViewSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    if (m_ctrlHourlyStatsViewSize.SelectedItem != null)
                    {
                        // The selection is recorded in the session log before it is applied.
                        ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                        // The selected item is converted to an integer number of days. An item
                        // that cannot be converted throws, and the catch below reports the error.
                        int newViewSize = Convert.ToInt32(m_ctrlHourlyStatsViewSize.SelectedItem);

                        if (newViewSize != m_hourlyStatsState.CurrentViewSize)
                        {
                            m_hourlyStatsState.CurrentViewSize = newViewSize;
                            m_hourlyStatsState.DateTimeEndCriteria = m_hourlyStatsState.EndOfDatabase.Date + TimeOfDayRange.Midnight - TimeSpan.FromDays(m_hourlyStatsState.LastDateIndex - m_hourlyStatsState.CurrentDateIndex);
                            m_hourlyStatsState.DateTimeStartCriteria = m_hourlyStatsState.DateTimeEndCriteria - TimeSpan.FromDays(m_hourlyStatsState.CurrentViewSize) + TimeSpan.FromTicks(1);

                            // The scroll bar's range is updated from the new state before the
                            // chart is redrawn.
                            DoUpdateDaysRangeSliderValues(m_ctrlHourlyStatsDaysRangeSlider, m_hourlyStatsState);
                            DoUpdateHourlyStatsChart();
                        }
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
        /// Print sends the generated report to the printer, and View opens it. Both go through
        /// DoHandleHourlyStatsPrintReport.
        /// </summary>
        private void m_ctrlHourlyStatsPrintReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleHourlyStatsPrintReport(true);
        }

        private void m_ctrlHourlyStatsViewReport_Click(object sender, RoutedEventArgs e)
        {
            DoHandleHourlyStatsPrintReport(false);
        }

        /// <summary>
        /// Generates the hourly stats report and hands the file to DoStartProcessOnFile with the
        /// verb "Print" or "Open". Nothing is started unless a non-empty path is returned and the
        /// file exists.
        /// </summary>
        private void DoHandleHourlyStatsPrintReport(bool isDirectToPrinter)
        {
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                string outFilePath = DoGenerateHourlyStatsReport(m_hourlyStatsState, Program.GlobalPatientContext);

                if (String.IsNullOrEmpty(outFilePath) == false && File.Exists(outFilePath))
                {
                    DoStartProcessOnFile(outFilePath, isDirectToPrinter ? "Print" : "Open");
                }
            }
            catch (PridaNorException ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageWindow.Show(this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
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
        /// Builds the report from the embedded "ReportTemplateHourlyStats.doc" template. It fills
        /// simple merge fields, inserts the chart image, merges the stats table and saves a new
        /// .doc in the temporary folder. The file name is a new GUID followed by "_temp.doc", so
        /// each call writes a separate file. If the template resource is not found, it throws a
        /// PridaNorException.
        /// </summary>
        private string DoGenerateHourlyStatsReport(ChartDisplayViewState viewState, PatientContext patientContext)
        {
            string reportName = String.Format("{0}_temp.doc", CommonTools.ConvertToString(Guid.NewGuid()));
            string outFilePath = Path.Combine(Program.TemporaryFolderPath, reportName);

            Stream wordDocumentStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateHourlyStats.doc");

            if (wordDocumentStream != null)
            {
                Document document = null;
                Aspose.Words.License license = new Aspose.Words.License();

                // The Aspose.Words license is applied from a file named "Aspose.Words.lic" before
                // the document is loaded.
                license.SetLicense("Aspose.Words.lic");

                // The resource stream is disposed once the document has been loaded from it.
                using (wordDocumentStream)
                {
                    document = new Document(wordDocumentStream);
                }

                // The field names and values are two parallel lists. Each Add to one list is
                // followed by an Add to the other, so that MailMerge.Execute pairs them by
                // position.
                List<string> fieldNameList = new List<string>();

                List<string> fieldValueList = new List<string>();

                fieldNameList.Add("Header_Stat");
                fieldValueList.Add(Program.ResourceLookup(ResourceKeyTypes.Common_AbbreviationOfStatistic));
                fieldNameList.Add("Header_Total");
                fieldValueList.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Totals));

                // Adds 24 hour column headers: Header_Hour1 through Header_Hour24, for hours 0
                // through 23. For example, Header_Hour1 gets the label for hour 0.
                for (int i = 0; i < 24; i++)
                {
                    fieldNameList.Add(String.Format("Header_Hour{0}", (i + 1).ToString()));
                    fieldValueList.Add(TimeOfDayRange.ConvertToHourOfTheDayString(TimeSpan.FromHours(i)));
                }

                fieldNameList.Add("Confidential");
                fieldValueList.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));

                fieldNameList.Add("ReportDateTime");
                fieldValueList.Add(DateTime.Now.ToString());

                fieldNameList.Add("PatientDisplay");
                fieldValueList.Add(patientContext.SystemDisplayName);

                fieldNameList.Add("DisplayedSettings");
                fieldValueList.Add(viewState.DisplayedSettings);

                fieldNameList.Add("HourlyStatsReportTitle");
                fieldValueList.Add(Program.ResourceLookup(ResourceKeyTypes.MainWindow_ModalDayStatistics));

                // A criterion equal to CommonValues.EmptyDateTime becomes an empty string. That
                // side of the date range is left blank.
                string dateTimeStart = viewState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? String.Empty : viewState.DateTimeStartCriteria.ToString("d");
                string dateTimeEnd = viewState.DateTimeEndCriteria == CommonValues.EmptyDateTime ? String.Empty : viewState.DateTimeEndCriteria.ToString("d");
                fieldNameList.Add("HourlyStatsDatesSelected");
                fieldValueList.Add(String.Format("{0} - {1}", dateTimeStart, dateTimeEnd));

                // The simple fields are merged before the builder moves to the chart field and
                // before the region merge.
                document.MailMerge.Execute(fieldNameList.ToArray(), fieldValueList.ToArray());

                // inserts the chart into the document as an image
                Aspose.Words.DocumentBuilder builder = new DocumentBuilder(document);
                // The builder is placed at the "HourlyStatsChartLocation" merge field, so the
                // chart picture is inserted at that point.
                builder.MoveToMergeField("HourlyStatsChartLocation");

                using (MemoryStream ms = new MemoryStream())
                {
                    Chart chart = viewState.TheChart;
                    // The chart is painted at its on-screen pixel size into a bitmap tagged at 110
                    // DPI.
                    using (Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
                    {
                        bitmap.SetResolution(110, 110);

                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            chart.Printing.PrintPaint(graphics, new Rectangle(0, 0, chart.Width, chart.Height));

                            // Word image sizes are in points, 72 per inch, so the pixel size
                            // divided by DPI times 72 gives the natural size. The image is then
                            // scaled to fit a 705 by 460 point box while keeping its aspect ratio.
                            // For example, 800x500 pixels gives about 523.6x327.3 points, a ratio
                            // of 1.6, which is at least 705/460 (about 1.53). Width then sets the
                            // scale, about 1.35, and the result is about 705x440.7 points.
                            double scaleRatio = 705d / 460d;
                            double imageWidth = (double)(bitmap.Width) / (double)(bitmap.HorizontalResolution) * 72;
                            double imageHeight = (double)(bitmap.Height) / (double)(bitmap.VerticalResolution) * 72;
                            double imageRatio = imageWidth / imageHeight;
                            double scalingFactor = 1;

                            if (imageRatio >= scaleRatio)
                            {
                                scalingFactor = 705 / imageWidth;
                            }
                            else
                            {
                                scalingFactor = 460 / imageHeight;
                            }

                            imageHeight = scalingFactor * imageHeight;
                            imageWidth = scalingFactor * imageWidth;

                            builder.InsertImage(bitmap, imageWidth, imageHeight);
                        }
                    }
                }

                // The stats XML is converted to a DataSet. Its first table is renamed
                // "HourlyStats" so that ExecuteWithRegions finds the template region with that
                // name. With no stats, the table is not merged.
                DataSet dataSetHourlyStats = DoCreateDataSetForHourlyStats(viewState as HourlyStatsTabState);
                if (dataSetHourlyStats != null && dataSetHourlyStats.Tables.Count > 0)
                {
                    dataSetHourlyStats.Tables[0].TableName = "HourlyStats";

                    // Fill the fields in the document with user data.
                    document.MailMerge.ExecuteWithRegions(dataSetHourlyStats);
                }

                // Any merge fields still unfilled are removed before saving, so they do not appear
                // in the output.
                document.MailMerge.DeleteFields();

                document.Save(outFilePath, SaveFormat.Doc);

                return outFilePath;
            }
            else
            {
                throw new PridaNorException("Assembly resource missing report template/doc content.");
            }
        }

        /// <summary>
        /// Reads the tab's stats XML into a new DataSet, inferring the tables from the element's
        /// structure. It returns null when there are no stats, and callers check for that.
        /// </summary>
        private DataSet DoCreateDataSetForHourlyStats(HourlyStatsTabState viewState)
        {
            DataSet dataSetResult = null;

            if (viewState.XHourlyStats != null && viewState.XHourlyStats.IsNotNull())
            {
                dataSetResult = new DataSet("HourlyStats");

                XmlNodeReader xmlNodeReader = new XmlNodeReader(viewState.XHourlyStats.Element);

                dataSetResult.ReadXml(xmlNodeReader);
            }

            return dataSetResult;
        }


        /// <summary>
        /// Redraws the hourly stats tab for its stored criteria.
        /// </summary>
        private void DoUpdateHourlyStatsChart()
        {
            DoUpdateHourlyStatsChart(m_hourlyStatsState.DateTimeStartCriteria, m_hourlyStatsState.DateTimeEndCriteria);
        }

        /// <summary>
        /// Redraws the hourly stats chart for an explicit range, then refreshes the settings text
        /// and the data grid from the state that the redraw updated. The idle drag timer uses this
        /// overload to preview a range without changing the stored criteria.
        /// </summary>
        private void DoUpdateHourlyStatsChart(DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            DoUpdateHourlyStatsChart(m_hourlyStatsState, Program.GlobalPatientContext, dateTimeStartCriteria, dateTimeEndCriteria);

            m_ctrlHourlyStatsDisplayedSettings.Text = m_hourlyStatsState.DisplayedSettings;

            if (m_hourlyStatsState.XHourlyStats != null && m_hourlyStatsState.XHourlyStats.IsNotNull())
            {
                // The grid is bound to the "Stat" child nodes of the stats XML, one row per node.
                // When there are no stats, the binding is cleared.
                m_ctrlHourlyStatsDataGrid.DataContext = m_hourlyStatsState.XHourlyStats.Element.SelectNodes("Stat");
            }
            else
            {
                m_ctrlHourlyStatsDataGrid.DataContext = null;
            }

            // Column widths are reset after every rebind, so the columns fit the new content.
            DoResetColumnWidthsOnListGridView(m_ctrlHourlyStatsDataGrid, 0);
        }

        #endregion "HourlyStats" fields

        #endregion
    }
}
