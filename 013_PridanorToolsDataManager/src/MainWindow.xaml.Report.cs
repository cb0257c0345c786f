/*
 * Builds the printable daily strip report and drives the glucose trend tab of the main window. The
 * report path fills a Word template through Aspose mail merge: simple fields first, then one
 * region row per day, and an image handler renders a chart bitmap for each row. The trend tab
 * keeps its date window, cursor position and chart in m_glucoseTrendState. The scroll bar,
 * view-size list, display-time check box and chart cursor events rewrite that state and redraw
 * through DoUpdateGlucoseTrendCharts. Each chart redraw clears and reuses the same eight named
 * series.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Input;
using Aspose.Words;
using Aspose.Words.Reporting;
using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow
    {
        /// <summary>
        /// Returns the path of a new .doc file in the program's temporary folder, named from a new
        /// Guid so each call writes a separate file; the caller is left to use or delete it. The
        /// order of steps matters: the license is set before the template is loaded, simple fields
        /// are merged before the region merge, and leftover fields are deleted just before saving.
        /// </summary>
        private string DoGenerateGlucoseTrendStripPrintReport(ChartDisplayViewState viewState, PatientContext patientContext)
        {
            // setup temporary document path
            var tempFilename = string.Format("{0}_temp.doc", CommonTools.ConvertToString(Guid.NewGuid()));
            // The Guid makes the name unique per call, so two reports generated in one session
            // never overwrite each other's temporary file.
            var tempPath = Path.Combine(Program.TemporaryFolderPath, tempFilename);

            // load report template

            var templateStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources.ReportTemplateStripPrint.doc");

            // The template is an embedded resource, and GetManifestResourceStream returns null
            // when no resource with that exact name is in the assembly.
            if (templateStream == null)
            {
                // Failing here stops the report before a license or document object is created.
                throw new PridaNorException("Assembly resource missing report template/doc content.");
            }

            // load the license first so we can avoid all the evaluation banners
            Aspose.Words.License license = new Aspose.Words.License();
            // The license file is looked up by name only, so it has to be found from wherever
            // Aspose resolves relative names at run time.
            license.SetLicense("Aspose.Words.lic");

            // Declared outside the using block so the loaded document outlives the template
            // stream, which is disposed once the Document constructor has read it.
            Document doc = null;
            // Disposing the stream here is enough because the Document constructor has already
            // read the template by the time the using block ends.
            using (templateStream)
            {
                // All later merges and the save work on this in-memory copy; the embedded template
                // itself is never changed.
                doc = new Document(templateStream);
            }

            // replace merge-text data

            List<String> fieldNames = new List<string>();
            // fieldNames and fieldValues are parallel lists: entry n of each becomes one
            // name/value pair for Execute, so every Add to one list must be matched by an Add to
            // the other in the same order.
            List<String> fieldValues = new List<string>();

            // Each name here must match a merge field name in the template for its value to appear
            // in the document.
            fieldNames.Add("Confidential");
            fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.Common_Confidential));

            fieldNames.Add("ReportDateTime");
            // Uses the current culture's default date and time format, so the printed timestamp
            // follows the machine's regional settings.
            fieldValues.Add(DateTime.Now.ToString());

            fieldNames.Add("PatientDisplay");
            // The patient's display name as shown by the system.
            fieldValues.Add(patientContext.SystemDisplayName);

            fieldNames.Add("StripPrintReportTitle");
            fieldValues.Add(Program.ResourceLookup(ResourceKeyTypes.GlucoseStrip_StripReportTitle));

            // An empty start or end date prints as a blank instead of the sentinel value; for
            // example, with only an end date the field reads " - 5/3/2024" in a culture whose
            // short date looks like that.
            var dateTimeStartText = viewState.DateTimeStartCriteria == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeStartCriteria.ToString("d");
            var dateTimeEndText   = viewState.DateTimeEndCriteria   == CommonValues.EmptyDateTime ? string.Empty : viewState.DateTimeEndCriteria.ToString("d");
            fieldNames.Add("StripPrintDatesSelected");
            // The "d" format gives the culture's short date, so the range prints as "start - end".
            fieldValues.Add(string.Format("{0} - {1}", dateTimeStartText, dateTimeEndText));


            // This merge fills only the simple fields outside any region; region rows are filled
            // by ExecuteWithRegions further down.
            doc.MailMerge.Execute(fieldNames.ToArray(), fieldValues.ToArray());

            // generate data source

            var eventSource = DoCreateDataSetForGlucoseStripPrintEvents(viewState as GlucoseTrendTabState);

            // create images

            if (eventSource != null && eventSource.Tables.Count > 0)
            {
                // Tracks whether the culture below was switched, so it is switched back only in
                // that case.
                bool isDateFormatChanged = false;
                // When the Windows Forms application culture has this one identifier, it is
                // replaced by another one for the length of the region merge and chart rendering,
                // then set back to the first identifier afterwards.
                if (System.Windows.Forms.Application.CurrentCulture.LCID == 1055)
                {
                    // This change covers both the merge and the chart drawing the image handler
                    // does during the merge.
                    System.Windows.Forms.Application.CurrentCulture = new CultureInfo(1033);
                    // Set only on this branch, so other cultures are never touched.
                    isDateFormatChanged = true;
                }
                // The table inferred from the XML is named after its element; renaming it to
                // StripRows lets ExecuteWithRegions match it to the template region of that name.
                eventSource.Tables[0].TableName = "StripRows";
                // The image handler is attached only around the region merge, so each StripImage
                // field in a row causes one chart render for that row's day.
                doc.MailMerge.MergeImageField += DoHandleStripPrintMergeImage;
                doc.MailMerge.ExecuteWithRegions(eventSource);
                // Detached again so later merges on this document do not re-render charts.
                doc.MailMerge.MergeImageField -= DoHandleStripPrintMergeImage;
                // Restores with a new culture object built from the same identifier, not the
                // object that was active before.
                if (isDateFormatChanged)
                {
                    System.Windows.Forms.Application.CurrentCulture = new CultureInfo(1055);
                }
            }

            // Removes any merge fields that were not filled, so unmatched field codes do not
            // appear in the saved report.
            doc.MailMerge.DeleteFields();

            // save report

            doc.Save(tempPath, SaveFormat.Doc);
            // The file at this path belongs to the caller.
            return tempPath;
        }

        /// <summary>
        /// Called once for each image merge field in each region row. Only the StripImage field is
        /// handled; any other image field is left as it was.
        /// </summary>
        private void DoHandleStripPrintMergeImage(object sender, MergeImageFieldEventArgs e)
        {
            if (e.FieldName == "StripImage")
            {
                // The dates come from m_glucoseTrendStripState and not from the state passed to
                // the report, so the images line up with the row dates only when that state is the
                // one the report was built from.
                var stripViewState = m_glucoseTrendStripState;

                // Rows are built in day order from the start date, so region row n is day n. For
                // example, with a start of May 1, RecordIndex 2 draws May 3.
                var startDate = stripViewState.DateTimeStartCriteria.AddDays(e.RecordIndex);
                // Uses the same one-day window as the row that
                // DoCreateDataSetForGlucoseStripPrintEvents built for this index.
                var endDate = startDate + TimeOfDayRange.Midnight;

                // prepare charts

                DoUpdateGlucoseTrendStripChart(stripViewState, Program.GlobalPatientContext, startDate, endDate);
                // Both charts are redrawn into the strip state's chart before it is captured, so
                // the bitmap shows this day's data.
                DoUpdateGlucoseTrendEventChart(stripViewState, Program.GlobalPatientContext, startDate, endDate);

                // The same chart object is redrawn for every row, so each image has to be captured
                // here, before the next row's event redraws the chart.
                e.Image = ClientTools.ConvertChartToBitmap(stripViewState.TheChart);
            }
        }

        /// <summary>
        /// Builds a DataSet from the view state's events XML by letting ReadXml infer its tables.
        /// Returns null when XEventsList is null or its IsNotNull check fails.
        /// </summary>
        private DataSet DoCreateDataSetForGlucoseTrendEvents(GlucoseTrendTabState viewState)
        {
            // Stays null when there is no events XML, so callers have to test for null.
            DataSet result = null;

            if (viewState.XEventsList != null && viewState.XEventsList.IsNotNull())
            {
                result = new DataSet("EventsList");
                // The XML is read straight from the element through a node reader, without saving
                // it to text first.
                result.ReadXml(new System.Xml.XmlNodeReader(viewState.XEventsList.Element));
            }

            return result;
        }

        /// <summary>
        /// Builds one DailyStripEvents element per day of the current view, each with a StripDate
        /// and a StripEvents attribute, and turns the collection into a DataSet whose first table
        /// feeds the StripRows region. A view size of 0 gives a root with no children.
        /// </summary>
        private DataSet DoCreateDataSetForGlucoseStripPrintEvents(GlucoseTrendTabState viewState)
        {
            // filter events, and assemble each date individually

            var resultXObject = new XObject("DailyStripEventsCollection");

            // Index n stands for the day that starts n days after DateTimeStartCriteria, which is
            // the same mapping the image handler uses through RecordIndex.
            for (int index = 0; index < viewState.CurrentViewSize; index++)
            {
                // AddDays keeps the start's time of day, so every day's window starts at the same
                // time as the view's start.
                var startDate = viewState.DateTimeStartCriteria.AddDays(index);
                // Each day's window is the start date plus the shared Midnight span.
                var endDate = startDate + TimeOfDayRange.Midnight;

                // The events are fetched for the patient in the global context, not for a patient
                // taken from viewState.
                var filteredEventsXObject = DoLookupGlucoseTrendEventsList(Program.GlobalPatientContext, startDate, endDate);

                // The child is created in the root's owner document so it can be appended under
                // the root.
                var dailyStripEventXObject = new XObject("DailyStripEvents", resultXObject.Element.OwnerDocument);
                // Appended before its attributes are set, so each day keeps its place in index
                // order whatever data it gets.
                resultXObject.AppendChild(dailyStripEventXObject);

                // The "D" format gives the culture's long date, so the printed date follows the
                // culture active during the merge.
                dailyStripEventXObject.SetAttribute("StripDate", viewState.DateTimeStartCriteria.AddDays(index).ToString("D"));

                // Collects one line per event for this day, in the order the lookup returned them.
                var eventList = new List<String>();
                // Only direct Event children of the filtered result are read.
                var xEvents = filteredEventsXObject.Element.SelectNodes("Event");
                foreach (System.Xml.XmlElement xEvent in xEvents)
                {
                    var xEventNew = new XObject(xEvent);

                    // Only the time of day of the event's DateTime attribute is printed, because
                    // the strip date already shows the day.
                    var timeOfDay = xEventNew.GetAttribute<DateTime>("DateTime").TimeOfDay;

                    // Each line reads "<time>\t<description>", so the tab lines the descriptions
                    // up in the template's text.
                    eventList.Add(string.Format("{0}\t{1}",
                        TimeOfDayRange.ConvertToTimeString(timeOfDay),
                        xEventNew.Description
                        ));
                }

                {
                    // Lines are joined with CRLF; a day with no events gets an empty string, so
                    // its row prints a blank events area.
                    string eventsText = String.Join("\r\n", eventList.ToArray());
                    dailyStripEventXObject.SetAttribute("StripEvents", eventsText);
                }


            }

            // populate dataset collection object

            DataSet result = null;

            // The root was created a few lines above, so only the IsNotNull result decides whether
            // a DataSet is built.
            if (resultXObject != null && resultXObject.IsNotNull())
            {
                result = new DataSet("EventsList");
                // ReadXml infers the tables from element and attribute names, so StripDate and
                // StripEvents become columns of the DailyStripEvents table.
                result.ReadXml(new System.Xml.XmlNodeReader(resultXObject.Element));
            }

            return result;
        }

        /// <summary>
        /// Handles the days-range scroll bar. Every event except ThumbTrack commits the new
        /// position and redraws at once; ThumbTrack passes the drag to DoUpdateScrollingPopupDate,
        /// which shows the date popup and works with the idle timer.
        /// </summary>
        private void m_ctrlGlucoseTrendDaysRangeSlider_Scroll(
            object sender,
            ScrollEventArgs e
        ) {
            // Any exception is logged and reported, not rethrown, so a failed redraw does not take
            // the UI event loop down.
            try {
                switch (e.ScrollEventType) {
                    // catch these irregular events to ensure correct rendering
                    case ScrollEventType.EndScroll:
                    // These cases share one branch, because each one ends at a final slider
                    // position that needs a full redraw.
                    case ScrollEventType.First:
                    case ScrollEventType.LargeDecrement:
                    case ScrollEventType.LargeIncrement:
                    case ScrollEventType.Last:
                    case ScrollEventType.SmallDecrement:
                    case ScrollEventType.SmallIncrement:
                    case ScrollEventType.ThumbPosition:
                        // set state

                        m_glucoseTrendState.CurrentDragIndex = -1;
                        // Both drag indices at -1 mean that no drag is in progress.
                        m_glucoseTrendState.PreviousDragIndex = -1;

                        // Stopping the idle timer keeps a deferred drag update from redrawing over
                        // the committed position.
                        m_idleDragUpdateGlucoseTrend.IsEnabled = false;

                        // The value is floored to a whole day index; for example, a NewValue of
                        // 12.7 gives index 12.
                        m_glucoseTrendState.CurrentDateIndex = Convert.ToInt32(
                            Math.Floor(e.NewValue)
                        );

                        // The end of the window is counted back from the last day in the database.
                        // For example, with LastDateIndex 30 and CurrentDateIndex 27, the end is
                        // three days before EndOfDatabase.Date plus Midnight.
                        m_glucoseTrendState.DateTimeEndCriteria =
                            m_glucoseTrendState.EndOfDatabase.Date +
                            TimeOfDayRange.Midnight -
                            TimeSpan.FromDays(
                                m_glucoseTrendState.LastDateIndex -
                                    m_glucoseTrendState.CurrentDateIndex
                            );

                        // The start is CurrentViewSize days before the end plus one tick. For
                        // example, a 7-day view spans seven days less one tick, so it does not
                        // overlap the window that ends where this one begins.
                        m_glucoseTrendState.DateTimeStartCriteria =
                            m_glucoseTrendState.DateTimeEndCriteria -
                            TimeSpan.FromDays(
                                m_glucoseTrendState.CurrentViewSize
                            ) +
                            TimeSpan.FromTicks(1);

                        // update controls

                        m_ctrlGlucoseTrendDaysRangeSlider.Value =
                            m_glucoseTrendState.CurrentDateIndex;

                        // The tooltip shows the committed range in short dates.
                        m_ctrlGlucoseTrendDaysRangeSlider.ToolTip = string.Format(
                            "{0} - {1}",
                            m_glucoseTrendState.DateTimeStartCriteria.ToShortDateString(),
                            m_glucoseTrendState.DateTimeEndCriteria.ToShortDateString()
                        );

                        // The drag popup is closed once the position is committed.
                        m_ctrlGlucoseTrendPopupDate.IsOpen = false;

                        // redraw charts

                        DoUpdateGlucoseTrendCharts();
                        // The ThumbTrack case below does not redraw; the chart is redrawn only
                        // when a final scroll event arrives.
                        break;

                    // when dragging, we will be called very often and must enqueue minimal updates
                    case ScrollEventType.ThumbTrack:
                        // use local copy to minimize dictionary lookups

                        var tempViewState = m_glucoseTrendState;
                        // These locals are handed to DoUpdateScrollingPopupDate, which updates the
                        // popup as the thumb moves.
                        var tempPopup = m_ctrlGlucoseTrendPopupDate;
                        var tempText = m_ctrlGlucoseTrendPopupDateText;
                        var tempScrollBar = m_ctrlGlucoseTrendDaysRangeSlider;
                        // The thumb is found by name in the scroll bar's template, so the template
                        // must contain a Thumb called CTRL_ScrollThumb.
                        var tempScrollThumb = ClientTools
                            .GetFrameworkElementByName<Thumb>(tempScrollBar, "CTRL_ScrollThumb");
                        // The idle timer is passed in so the drag handling can schedule a redraw
                        // for when dragging pauses.
                        var tempDispatcherTimer = m_idleDragUpdateGlucoseTrend;

                        DoUpdateScrollingPopupDate(
                            e,
                            tempViewState,
                            tempPopup,
                            tempText,
                            tempScrollThumb,
                            tempDispatcherTimer
                        );
                        break;
                }
            }
            catch (Exception x) {
                // The full exception text is written to the session log; the user sees only the
                // message.
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, x.ToString())
                );

                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        /// <summary>
        /// Changes how many days are shown. Nothing happens before the window has loaded, when no
        /// item is selected, or when the size is unchanged, so picking the same size again does not
        /// redraw.
        /// </summary>
        private void m_ctrlGlucoseTrendViewSize_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e
        ) {
            try {
                // The selection can change while the window is being built, and m_isLoaded blocks
                // those early events.
                if (m_isLoaded && m_ctrlGlucoseTrendViewSize.SelectedItem != null) {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // The selected item's value must convert to a whole number of days.
                    var newSize = Convert.ToInt32(
                        m_ctrlGlucoseTrendViewSize.SelectedItem
                    );

                    if (newSize != m_glucoseTrendState.CurrentViewSize) {
                        m_glucoseTrendState.CurrentViewSize = newSize;

                        // The end date comes from CurrentDateIndex, which stays the same, so the
                        // window keeps its end and grows or shrinks at the start.
                        m_glucoseTrendState.DateTimeEndCriteria =
                            m_glucoseTrendState.EndOfDatabase.Date +
                            TimeOfDayRange.Midnight -
                            TimeSpan.FromDays(
                                m_glucoseTrendState.LastDateIndex -
                                    m_glucoseTrendState.CurrentDateIndex
                            );

                        // Same rule as in the scroll handler: CurrentViewSize days back from the
                        // end, plus one tick.
                        m_glucoseTrendState.DateTimeStartCriteria =
                            m_glucoseTrendState.DateTimeEndCriteria -
                            TimeSpan.FromDays(
                                m_glucoseTrendState.CurrentViewSize
                            ) +
                            TimeSpan.FromTicks(1);

                        // The slider range and value are refreshed before the redraw so they match
                        // the new view size.
                        DoUpdateDaysRangeSliderValues(
                            m_ctrlGlucoseTrendDaysRangeSlider,
                            m_glucoseTrendState
                        );

                        DoUpdateGlucoseTrendCharts();
                    }
                }
            }
            catch (Exception x) {
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, x.ToString())
                );

                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        /// <summary>
        /// Checking the box turns display-time adjustments off, so the charts plot internal times
        /// plus the last display offset.
        /// </summary>
        private void m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments_Checked(
            object sender,
            RoutedEventArgs e
        ) {
            try {
                if (m_isLoaded) {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // This flag also decides which glucose list DoUpdateGlucoseTrendChart reads
                    // from.
                    m_glucoseTrendState.IsChartUsingDisplayTime = false;

                    DoUpdateGlucoseTrendCharts();
                }
            }
            catch (Exception x) {
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, x.ToString())
                );

                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        /// <summary>
        /// Unchecking the box turns display-time adjustments back on, so the charts plot each
        /// reading's display time.
        /// </summary>
        private void m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments_Unchecked(
            object sender,
            RoutedEventArgs e
        ) {
            try {
                if (m_isLoaded) {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    m_glucoseTrendState.IsChartUsingDisplayTime = true;

                    DoUpdateGlucoseTrendCharts();
                }
            }
            catch (Exception x) {
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, x.ToString())
                );

                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        /// <summary>
        /// Redraws the trend chart and then the event chart for the current window, always in that
        /// order.
        /// </summary>
        private void DoUpdateGlucoseTrendCharts() {
            DoUpdateGlucoseTrendChart();
            DoUpdateGlucoseTrendEventChart();
        }

        /// <summary>
        /// Replaces the chart hosted in the trend control. The handlers are moved from the old
        /// chart to the new one, so only the hosted chart updates m_glucoseTrendState.
        /// </summary>
        private void DoCreateGlucoseTrendChart() {
            // Child holds a Windows Forms chart inside the WPF host, and on the first call there
            // is no old chart to unhook.
            var oldChart = m_ctrlGlucoseTrendControlHost.Child as Chart;

            if (oldChart != null) {
                oldChart.CursorPositionChanged -=
                    GlucoseTrendChart_CursorPositionChanged;
                oldChart.CursorPositionChanging -=
                    GlucoseTrendChart_CursorPositionChanging;
                oldChart.AxisViewChanged -=
                    GlucoseTrendChart_AxisViewChanged;
            }

            // The new chart comes from ChartBuilder, which supplies the named areas, series and
            // titles the redraw code looks up.
            var newChart = ChartBuilder.CreateGlucoseTrendChart();

            newChart.CursorPositionChanged +=
                GlucoseTrendChart_CursorPositionChanged;
            newChart.CursorPositionChanging +=
                GlucoseTrendChart_CursorPositionChanging;
            newChart.AxisViewChanged +=
                GlucoseTrendChart_AxisViewChanged;

            // Fill makes the chart take up the whole host area.
            newChart.Dock = System.Windows.Forms.DockStyle.Fill;

            // The chart is stored in the state before it is hosted, because the redraw methods get
            // it from there.
            m_glucoseTrendState.TheChart = newChart;

            m_ctrlGlucoseTrendControlHost.Child = newChart;
            // UpdateLayout makes the host lay out the new child right away.
            m_ctrlGlucoseTrendControlHost.UpdateLayout();
        }

        /// <summary>
        /// Sets CursorPosition after a scroll or zoom of the chart. NaN means a value is not set,
        /// so the cursor's X position is used first, then the event's NewPosition, then the left
        /// edge of the visible view.
        /// </summary>
        private void GlucoseTrendChart_AxisViewChanged(
            object sender,
            ViewEventArgs e
        ) {
            try {
                if (e.ChartArea != null) {
                    // Chart X values are OLE Automation dates, because every point is added with
                    // ToOADate, so FromOADate turns them back into dates.
                    if (!double.IsNaN(e.ChartArea.CursorX.Position)) {
                        var newCursorPosition = DateTime.FromOADate(
                            e.ChartArea.CursorX.Position
                        );

                        m_glucoseTrendState.CursorPosition = newCursorPosition;

                        DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
                    }
                    else if (!double.IsNaN(e.NewPosition)) {
                        // Without a cursor, the new view position becomes the displayed position.
                        var newViewStart = DateTime.FromOADate(e.NewPosition);

                        m_glucoseTrendState.CursorPosition = newViewStart;

                        DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
                    }
                    else if (!double.IsNaN(e.ChartArea.AxisX.ScaleView.ViewMinimum)) {
                        var newViewStart = DateTime.FromOADate(
                            e.ChartArea.AxisX.ScaleView.ViewMinimum
                        );

                        m_glucoseTrendState.CursorPosition = newViewStart;

                        DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
                    }
                }
            }
            catch (Exception x) {
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, x.ToString())
                );

                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        /// <summary>
        /// Runs while the cursor is moving, so the settings text follows the pointer before the
        /// move ends.
        /// </summary>
        private void GlucoseTrendChart_CursorPositionChanging(
            object sender,
            CursorEventArgs e
        ) {
            try {
                // A NaN position means the cursor is being cleared, so the displayed position is
                // left as it was.
                if (e.ChartArea != null && !double.IsNaN(e.NewPosition)) {
                    var newCursorPosition = DateTime.FromOADate(e.NewPosition);

                    m_glucoseTrendState.CursorPosition = newCursorPosition;

                    DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
                }
            }
            catch (Exception x) {
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, x.ToString())
                );

                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        /// <summary>
        /// Sets the cursor position when a cursor move is finished, using the event's NewPosition
        /// first, then the area cursor, then the view minimum. This is a different order of
        /// fallbacks from the axis-view handler.
        /// </summary>
        private void GlucoseTrendChart_CursorPositionChanged(
            object sender,
            CursorEventArgs e
        ) {
            try {
                if (e.ChartArea != null) {
                    if (!double.IsNaN(e.NewPosition)) {
                        var newCursorPosition = DateTime.FromOADate(e.NewPosition);

                        m_glucoseTrendState.CursorPosition = newCursorPosition;

                        DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
                    }
                    else if (!double.IsNaN(e.ChartArea.CursorX.Position)) {
                        var newCursorPosition = DateTime.FromOADate(
                            e.ChartArea.CursorX.Position
                        );

                        m_glucoseTrendState.CursorPosition = newCursorPosition;

                        DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
                    }
                    else if (!double.IsNaN(e.ChartArea.AxisX.ScaleView.ViewMinimum)) {
                        var newCursorPosition = DateTime.FromOADate(
                            e.ChartArea.AxisX.ScaleView.ViewMinimum
                        );

                        m_glucoseTrendState.CursorPosition = newCursorPosition;

                        DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
                    }
                }
            }
            catch (Exception x) {
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, x.ToString())
                );

                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        /// <summary>
        /// Empties the trend chart while keeping its eight named series and their settings. It also
        /// blanks the title, removes the target band and clears the cursor.
        /// </summary>
        private void DoClearGlucoseTrendChart(Chart chart) {
            // The series are looked up by name before the collection is cleared, because after
            // Clear they could no longer be found by name; each of these eight names has to exist
            // in the chart.
            Series seriesSensor             = chart.Series["Sensor"];
            Series seriesMeter              = chart.Series["Meter"];
            Series seriesCarbs              = chart.Series["Carbs"];
            Series seriesInsulin            = chart.Series["Insulin"];
            Series seriesExercise           = chart.Series["Exercise"];
            Series seriesHealth             = chart.Series["Health"];
            Series seriesDummyEvents        = chart.Series["DummyEvents"];
            Series seriesDummyTrend         = chart.Series["DummyTrend"];

            // Removing and re-adding the series puts them back in the fixed order below.
            chart.Series.Clear();

            seriesSensor.Points.Clear();
            seriesMeter.Points.Clear();
            seriesCarbs.Points.Clear();
            seriesInsulin.Points.Clear();
            seriesExercise.Points.Clear();
            seriesHealth.Points.Clear();
            seriesDummyTrend.Points.Clear();
            seriesDummyEvents.Points.Clear();

            // The order of these Add calls sets the series order in the collection, with
            // DummyEvents before DummyTrend.
            chart.Series.Add(seriesSensor);
            chart.Series.Add(seriesMeter);
            chart.Series.Add(seriesCarbs);
            chart.Series.Add(seriesInsulin);
            chart.Series.Add(seriesExercise);
            chart.Series.Add(seriesHealth);
            chart.Series.Add(seriesDummyEvents);
            chart.Series.Add(seriesDummyTrend);

            // The cursor is set to NaN, which removes it until a new position is set.
            chart.Titles["Default"].Text = string.Empty;
            chart.ChartAreas["Trend"].AxisY.StripLines.Clear();
            chart.ChartAreas["Trend"].CursorX.SetCursorPosition(double.NaN);
        }

        /// <summary>
        /// Does the same series reset as DoClearGlucoseTrendChart but leaves the title and cursor
        /// alone and clears only the strip lines.
        /// </summary>
        private void DoClearGlucoseTrendStripChart(Chart chart) {

            Series seriesSensor = chart.Series["Sensor"];
            Series seriesMeter = chart.Series["Meter"];
            Series seriesCarbs = chart.Series["Carbs"];
            Series seriesInsulin = chart.Series["Insulin"];
            Series seriesExercise = chart.Series["Exercise"];
            Series seriesHealth = chart.Series["Health"];
            Series seriesDummyEvents = chart.Series["DummyEvents"];
            Series seriesDummyTrend = chart.Series["DummyTrend"];

            chart.Series.Clear();

            seriesSensor.Points.Clear();
            seriesMeter.Points.Clear();
            seriesCarbs.Points.Clear();
            seriesInsulin.Points.Clear();
            seriesExercise.Points.Clear();
            seriesHealth.Points.Clear();
            seriesDummyTrend.Points.Clear();
            seriesDummyEvents.Points.Clear();

            chart.Series.Add(seriesSensor);
            chart.Series.Add(seriesMeter);
            chart.Series.Add(seriesCarbs);
            chart.Series.Add(seriesInsulin);
            chart.Series.Add(seriesExercise);
            chart.Series.Add(seriesHealth);
            chart.Series.Add(seriesDummyEvents);
            chart.Series.Add(seriesDummyTrend);

            chart.ChartAreas["Trend"].AxisY.StripLines.Clear();
        }

        /// <summary>
        /// Redraws the trend chart for the window held in m_glucoseTrendState, then updates the
        /// settings text from the state the redraw just set.
        /// </summary>
        private void DoUpdateGlucoseTrendChart() {
            DoUpdateGlucoseTrendChart(
                m_glucoseTrendState,
                Program.GlobalPatientContext,
                m_glucoseTrendState.DateTimeStartCriteria,
                m_glucoseTrendState.DateTimeEndCriteria
            );

            DoUpdateGlucoseTrendDisplayedSettings(m_glucoseTrendState);
        }

        /// <summary>
        /// Builds the settings text from the view state. An empty-date sentinel shows as a blank,
        /// the cursor uses the "f" format (full date, short time) and the view range uses the "D"
        /// long date.
        /// </summary>
        private void DoUpdateGlucoseTrendDisplayedSettings(
            GlucoseTrendTabState viewState
        ) {
            var displayCursorName = viewState.CursorPosition == CommonValues.EmptyDateTime
                ? string.Empty
                : viewState.CursorPosition.ToString("f");

            var displayStartView = viewState.DateTimeStartView == CommonValues.EmptyDateTime
                ? string.Empty
                : viewState.DateTimeStartView.ToString("D");

            var displayEndView = viewState.DateTimeEndView == CommonValues.EmptyDateTime
                ? string.Empty
                : viewState.DateTimeEndView.ToString("D");

            // The resource format string receives six arguments: the settings text, a newline, the
            // cursor, a newline, and the start and end of the view.
            m_ctrlGlucoseTrendDisplayedSettings.Text = string.Format(
                Program.ResourceLookup(
                    ResourceKeyTypes.MainWindow_GlucoseTrendDisplayedSettingsFormatString5),
                viewState.DisplayedSettings,
                Environment.NewLine,
                displayCursorName,
                Environment.NewLine,
                displayStartView,
                displayEndView
            );
        }

        /// <summary>
        /// Redraws the trend chart for one date window. It resets the chart, pins the X range with
        /// dummy points, adds the target band and any sensor and meter readings inside the window,
        /// and sets the title and DisplayedSettings for one of five cases: blinded, no values in
        /// range, data, no patient, or no receiver data.
        /// </summary>
        private void DoUpdateGlucoseTrendChart(GlucoseTrendTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {

            try
            {
                // The wait cursor is always cleared in the finally block, even when the redraw
                // throws.
                Mouse.OverrideCursor = Cursors.Wait;

                //
                // setup chart and misc.
                //

                var displayedSettings = string.Empty;

                // The view state is reset first so the cursor and view range start at the window's
                // beginning, whichever path follows.
                viewState.DisplayedSettings = displayedSettings;
                viewState.CursorPosition = dateTimeStartCriteria;
                viewState.DateTimeStartView = dateTimeStartCriteria;
                viewState.DateTimeEndView = dateTimeEndCriteria;
                var chart = viewState.TheChart;
                
                // The Trend area is given 55 percent of the chart's height.
                chart.ChartAreas["Trend"].Position.Height = 55f;
                DoClearGlucoseTrendChart(chart);

                //
                // hook up the data
                // 

                var seriesSensor = chart.Series["Sensor"];
                var seriesMeter = chart.Series["Meter"];
                var seriesDummyTrend = chart.Series["DummyTrend"];

                // Four DummyTrend points at Y -1, at both window edges and one minute inside each
                // edge, give the series points that span the whole window even when there are no
                // readings.
                seriesDummyTrend.Points.Add(new DataPoint(dateTimeStartCriteria.ToOADate(), -1));
                seriesDummyTrend.Points.Add(new DataPoint(dateTimeEndCriteria.ToOADate(), -1));
                seriesDummyTrend.Points.Add(new DataPoint((dateTimeStartCriteria + TimeSpan.FromMinutes(1)).ToOADate(), -1));
                seriesDummyTrend.Points.Add(new DataPoint((dateTimeEndCriteria - TimeSpan.FromMinutes(1)).ToOADate(), -1));

                // Any zoom is reset before the new axis limits are set, so the new window is not
                // shown zoomed in.
                if (chart.ChartAreas["Trend"].AxisX.ScaleView.IsZoomed)
                {
                    chart.ChartAreas["Trend"].AxisX.ScaleView.ZoomReset(0);
                }

                chart.ChartAreas["Trend"].AxisX.Minimum = dateTimeStartCriteria.ToOADate();
                chart.ChartAreas["Trend"].AxisX.Maximum = dateTimeEndCriteria.ToOADate();

                if (patientContext != null)
                {
                    // Event data counts as data here, but this method plots only sensor and meter
                    // readings; with events alone, the title reports no values in range.
                    if (patientContext.GlucoseDataListSorted.Count > 0
                        || patientContext.MeterDataList.Count > 0
                        || patientContext.EventDataList.Count > 0)
                    {
                        // Only the first range from the generated list is drawn as the target
                        // band.
                        GlucoseRange glucoseRange = patientContext.TargetGlucoseRange;

                        List<GlucoseRange> rangeList = Program.GenerateGlucoseTargetLowHighListFromTarget(
                            glucoseRange);

                        //
                        // display glucose target

                        glucoseRange = rangeList[0];

                        var stripLine = new StripLine();
                        stripLine.BorderWidth = 0;
                        // The band starts at the range minimum in mg/dL, converted to mmol/L to
                        // two places when those units are shown.
                        stripLine.IntervalOffset = Program.IsDisplayMMolUnits
                                                       ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)glucoseRange.MinValue, 2)
                                                       : glucoseRange.MinValue;
                        // The width is worked out in mg/dL and converted afterwards. For example,
                        // a range of 70 to 180 gives a width of 110, which is then converted when
                        // mmol/L is shown.
                        stripLine.StripWidth = glucoseRange.MaxValue - glucoseRange.MinValue;

                        if (Program.IsDisplayMMolUnits)
                        {
                            stripLine.StripWidth = CommonTools.ConvertMG_DL_To_MMOL_L(Convert.ToUInt32(stripLine.StripWidth), 2);
                        }

                        stripLine.BackColor = Program.ColorGlucoseTarget;
                        chart.ChartAreas["Trend"].AxisY.StripLines.Add(stripLine);

                        //
                        // hookup specific data per series
                        //

                        bool dataAvailableInRange = false;

                        //
                        // glucose
                        
                        if (!Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                        {                            
                            var toolTipSensor = Program.ResourceLookup(ResourceKeyTypes.Common_Sensor);

                            // use correct data per user preferences

                            var glucoseDataList = viewState.IsChartUsingDisplayTime
                                                      ? patientContext.GlucoseDataListSorted
                                                      : patientContext.GlucoseDataList;

                            // The loop stops at the first reading after the end, so the list must
                            // be in ascending order of the time being compared.
                            foreach (GlucoseData glucoseData in glucoseDataList)
                            {
                                // In internal-time mode the stored time is moved by the patient's
                                // last display offset.
                                var glucoseTime =
                                    glucoseData.InternalTime + patientContext.LastDisplayOffset;

                                if (viewState.IsChartUsingDisplayTime)
                                {
                                    glucoseTime = glucoseData.DisplayTime;
                                }

                                // only use data in our desired scale
                                if (glucoseTime >= dateTimeStartCriteria)
                                {
                                    // Stopping here skips the rest of the list; readings before
                                    // the window are skipped one at a time.
                                    if (glucoseTime > dateTimeEndCriteria)
                                    {
                                        break;
                                    }

                                    var dataPoint = new DataPoint(
                                        glucoseTime.ToOADate(),
                                        Program.IsDisplayMMolUnits
                                            ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)glucoseData.Value, 2)
                                            : glucoseData.Value
                                        );

                                    // Only low and high readings get a tooltip, and the low/high
                                    // checks use the raw mg/dL value.
                                    if (CommonTools.IsLowGlucose(glucoseData.Value, false))
                                    {
                                        dataPoint.ToolTip = toolTipSensor
                                                            + " "
                                                            + Program.ResourceLookup(ResourceKeyTypes.Common_Low)
                                                            + Environment.NewLine
                                                            + "#VALX{g}";
                                    }
                                    else if (CommonTools.IsHighGlucose(glucoseData.Value, false))
                                    {
                                        // #VALX{g} is a chart keyword that the chart replaces with
                                        // the point's X value in the general format.
                                        dataPoint.ToolTip = toolTipSensor
                                                            + " "
                                                            + Program.ResourceLookup(ResourceKeyTypes.Common_High)
                                                            + Environment.NewLine
                                                            + "#VALX{g}";
                                    }

                                    seriesSensor.Points.Add(dataPoint);
                                    dataAvailableInRange = true;
                                }
                            }
                        }

                        //
                        // meter
                        
                        foreach (MeterData meterData in patientContext.MeterDataList)
                        {
                            
                            // Meter times follow the same rule as sensor times: internal time plus
                            // the offset unless display time is used.
                            var meterTime =
                                meterData.MeterTime + patientContext.LastDisplayOffset;

                            if (viewState.IsChartUsingDisplayTime)
                            {
                                meterTime = meterData.MeterDisplayTime;
                            }

                            // only use data in our desired scale
                            if (meterTime >= dateTimeStartCriteria)
                            {
                                // As with sensor data, this break assumes the meter list is in
                                // ascending time order.
                                if (meterTime > dateTimeEndCriteria)
                                {
                                    break;
                                }

                                var dataPoint = new DataPoint(
                                    meterTime.ToOADate(),
                                    Program.IsDisplayMMolUnits
                                        ? CommonTools.ConvertMG_DL_To_MMOL_L((uint)meterData.Value, 2)
                                        : meterData.Value
                                    );

                                seriesMeter.Points.Add(dataPoint);

                                dataAvailableInRange = true;
                            }
                        }
                        
                        //
                        // update title
                        
                        if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                        {
                            displayedSettings = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseTrendBlinded);
                            chart.Titles["Default"]
                                .Text = Program.ResourceLookup(
                                    ResourceKeyTypes.MainWindow_GlucoseTrendBlindedFormatString1,
                                    patientContext.SystemDisplayName);
                        }
                        else if (dataAvailableInRange == false)
                        {
                            displayedSettings = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseTrendNoValuesInSelectedDates);
                            chart.Titles["Default"]
                                .Text = Program.ResourceLookup(
                                    ResourceKeyTypes.MainWindow_GlucoseTrendNoValuesInSelectedDatesFormatString1,
                                    patientContext.SystemDisplayName);
                        }
                        else
                        {
                            displayedSettings = Program.ResourceLookup(ResourceKeyTypes.Common_GlucoseTrend);
                            chart.Titles["Default"]
                                .Text = Program.ResourceLookup(
                                    ResourceKeyTypes.MainWindow_GlucoseTrendFormatString1,
                                    patientContext.SystemDisplayName);
                        }
                        viewState.DisplayedSettings = displayedSettings;
                        // Returning here skips the placeholder point below, which is only for the
                        // no-patient and no-data cases.
                        return;
                    }
                }

                // Reached when there is no patient, or a patient with empty glucose, meter and
                // event lists.
                if (patientContext == null)
                {
                    displayedSettings = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseTrendNoPatientSelected);
                    chart.Titles["Default"].Text = displayedSettings;
                }
                else
                {
                    displayedSettings = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseTrendNoReceiverData);
                    chart.Titles["Default"]
                        .Text = Program.ResourceLookup(
                            ResourceKeyTypes.MainWindow_GlucoseTrendNoReceiverDataFormatString1,
                            patientContext.SystemDisplayName);
                }

                // A single sensor point of value 1 (converted when mmol/L is shown) is placed at
                // the current time as a placeholder.
                var timeNow = DateTime.Now;

                var seriesSensorValue = Program.IsDisplayMMolUnits
                                            ? CommonTools.ConvertMG_DL_To_MMOL_L(1, 2)
                                            : 1;

                var dataPoint2 = new DataPoint(timeNow.ToOADate(), seriesSensorValue);

                seriesSensor.Points.Add(dataPoint2);

                // Set last so the settings text matches the title chosen for this case.
                viewState.DisplayedSettings = displayedSettings;
            }
            finally
            {
                // Clearing the override gives control of the mouse cursor back to WPF.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
