/*
 * Builds the daily statistics list for a patient and runs the button logic and edit, remove and
 * selection handlers behind the A1c records tab and the patients tab of the main window. The daily
 * statistics path starts from the patient's sorted glucose data and a date window. It makes one
 * DailyStatistics entry per allowed weekday in that window and calculates each one. It also builds
 * a description string of the settings in use and stores both on the tab state. The A1c and
 * patient handlers follow one cycle: a dialog edits a copy, the patient context is reloaded from
 * storage, changed and saved, and then the grid and button states are rebuilt. Every event handler
 * writes a trace entry first and reports any exception through the session log and FireMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fills viewState.DailyStatistics and viewState.DisplayedSettings. The list is always
        /// replaced, and is left empty for a blinded patient, for no patient, or for a patient with
        /// no glucose data. Either date bound may be CommonValues.EmptyDateTime, in which case the
        /// bounds stored on viewState are used instead.
        /// </summary>
        private void DoUpdateDailyStatistics(DailyStatsTabState viewState, PatientContext patientContext, DateTime dateTimeStartCriteria, DateTime dateTimeEndCriteria)
        {
            try
            {
                // Shows the wait cursor for the whole calculation. The finally block clears it
                // even when a step throws.
                Mouse.OverrideCursor = Cursors.Wait;

                string description = string.Empty;

                if (patientContext != null && patientContext.GlucoseDataListSorted.Count > 0)
                {
                    // Blinded contexts get only the blinded text and an empty list, so no
                    // statistics are built from their readings.
                    if (Program.IsPatientContextCurrentlyBlinded(patientContext.IsBlinded))
                    {
                        description += Program.ResourceLookup(ResourceKeyTypes.DailyStatisticsChart_Blinded);
                        viewState.DailyStatistics = new List<DailyStatistics>();
                    }
                    else
                    {
                        if (m_currentDaysOfTheWeek.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(description)) description += " ## ";
                            description += Program.ResourceLookup(ResourceKeyTypes.Common_WithDaysOfTheWeek) + " ";

                            List<string> dayNames = new List<string>();
                            // Each selected weekday is shown by its abbreviated name in the
                            // current culture. This relies on DaysOfWeek sharing DayOfWeek's
                            // numbering.
                            foreach (DaysOfWeek day in m_currentDaysOfTheWeek)
                            {
                                dayNames.Add(DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek)day));
                            }
                            description += string.Join(", ", dayNames.ToArray());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(description)) description += " ## ";
                            description += Program.ResourceLookup(ResourceKeyTypes.Common_WithAllDaysOfTheWeek);
                        }

                        // Reads the first target range without a check, so TargetLowHighRanges
                        // must hold at least one entry here.
                        description += " " + Program.ResourceLookup(ResourceKeyTypes.DailyStatisticsChart_WithGlucose) + " " + viewState.TargetLowHighRanges[0].ShortDisplay;

                        viewState.DailyStatistics = new List<DailyStatistics>();

                        // If either bound is empty, both are taken from viewState. The stored
                        // start is cut to midnight; the stored end keeps its time of day.
                        if (dateTimeStartCriteria == CommonValues.EmptyDateTime || dateTimeEndCriteria == CommonValues.EmptyDateTime)
                        {
                            dateTimeStartCriteria = viewState.DateTimeStartCriteria.Date;
                            dateTimeEndCriteria = viewState.DateTimeEndCriteria;
                        }

                        // If FirstGlucoseDisplayTime is still DateTime.MaxValue,
                        // LastGlucoseDisplayTime is still DateTime.MinValue, or start falls after
                        // end, no days are built and the description gets no day count.
                        if (patientContext.FirstGlucoseDisplayTime != DateTime.MaxValue &&
                            patientContext.LastGlucoseDisplayTime != DateTime.MinValue &&
                            dateTimeStartCriteria != CommonValues.EmptyDateTime && dateTimeEndCriteria != CommonValues.EmptyDateTime &&
                            dateTimeStartCriteria <= dateTimeEndCriteria)
                        {
                            DateTime currentDate = dateTimeStartCriteria.Date;
                            TimeSpan timeSpanBetween = dateTimeEndCriteria.Date - currentDate;
                            // Counts whole calendar days, both ends included. A start at 10:00 and
                            // an end at 08:00 two days later differ by 2 days by date, so 3 days
                            // are visited.
                            int daysBetween = timeSpanBetween.Days + 1;

                            for (int i = 0; i < daysBetween; i++)
                            {
                                DateTime dateCriteria = currentDate.AddDays(i);

                                // An empty weekday filter lets every day through. Otherwise the
                                // day's DayOfWeek, cast through byte to DaysOfWeek, must be in the
                                // filter.
                                if ((m_currentDaysOfTheWeek.Count == 0) || (m_currentDaysOfTheWeek.IndexOf((DaysOfWeek)(byte)dateCriteria.DayOfWeek) != -1))
                                {
                                    if (!viewState.IsDisplayEmptyDays)
                                    {
                                        int readingCount = 0;
                                        // With empty days hidden, a day is skipped when it is
                                        // missing from GlucoseReadingsPerDay or has a count of
                                        // zero.
                                        if (!patientContext.GlucoseReadingsPerDay.TryGetValue(dateCriteria, out readingCount) || readingCount == 0)
                                        {
                                            continue;
                                        }
                                    }

                                    // The shared pie chart is passed in only when pie charts are
                                    // shown; otherwise the entry gets null.
                                    DailyStatistics stats = new DailyStatistics(viewState.IsDisplayPieCharts ? viewState.TheChart : null);
                                    stats.Date = dateCriteria;
                                    // Index is set from the list position before the list is
                                    // reversed. After the reversal below, the entry at position 0
                                    // is the latest day but keeps the highest Index, and the
                                    // earliest day keeps Index 0.
                                    stats.Index = viewState.DailyStatistics.Count;
                                    stats.Calculator.SensorCriteria.StartDateCriteria = dateCriteria;
                                    stats.Calculator.SensorCriteria.EndDateCriteria = dateCriteria + TimeOfDayRange.Midnight;
                                    // Each day is measured against the all-glucose range, with one
                                    // stats pair per target range. A null target range is replaced
                                    // by a default GlucoseRange.
                                    stats.Calculator.SensorCriteria.GlucoseRanges.Add(Program.GlucoseRangeAll);
                                    foreach (GlucoseRange range in viewState.TargetLowHighRanges)
                                    {
                                        stats.Calculator.GlucoseRangeStats.Add(new GlucoseRangeStatsPair(range ?? new GlucoseRange()));
                                    }

                                    viewState.DailyStatistics.Add(stats);
                                }
                            }

                            // Puts the newest day first in the list.
                            viewState.DailyStatistics.Reverse();

                            description += " " + Program.ResourceLookup(ResourceKeyTypes.DailyStatisticsChart_DaysCalculated) + " " + viewState.DailyStatistics.Count.ToString();

                            // Forces the calculation for every entry before the description is
                            // shown.
                            UpdateSensorsStats(viewState);

                            // Only when the GenerateValidationData app setting equals the exact
                            // string compared here are all days' XML written to a fixed file path.
                            string generateValidationData = System.Configuration.ConfigurationManager.AppSettings.Get("GenerateValidationData");
                            if (!string.IsNullOrEmpty(generateValidationData) && generateValidationData == "47")
                            {
                                XmlDocument theXmlDocument = new XmlDocument();
                                // The root element is appended to the document before the children
                                // so each statistics element is added under a rooted node of the
                                // same document.
                                XObject theXObject = new XObject("StatsCollection", theXmlDocument);
                                theXmlDocument.AppendChild(theXObject.Element);
                                foreach (var stats in viewState.DailyStatistics)
                                {
                                    XmlElement statsElem = stats.GetXml(theXmlDocument);
                                    theXObject.Element.AppendChild(statsElem);
                                }
                                Pridanor.Common.FileUtils.WriteTextFile(@"C:\DailyStatsRaw(Global).xml", CommonTools.FormatXml(theXObject.Element.OuterXml));
                            }
                        }
                    }
                }
                else
                {
                    // Covers two cases: no patient selected, and a patient with an empty glucose
                    // list.
                    if (patientContext == null)
                    {
                        description += Program.ResourceLookup(ResourceKeyTypes.DailyStatisticsChart_NoPatientSelected);
                    }
                    else
                    {
                        description += Program.ResourceLookup(ResourceKeyTypes.DailyStatisticsChart_NoReceiverData);
                    }
                    viewState.DailyStatistics = new List<DailyStatistics>();
                }

                viewState.DisplayedSettings = description;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Makes the pie chart that DoUpdateDailyStatistics passes to each day when pie charts are
        /// turned on, at a fixed size of 100 by 100.
        /// </summary>
        private void DoCreateDailyStatsChart()
        {
            m_dailyStatsState.TheChart = ChartBuilder.CreatePieChart(false, true);
            m_dailyStatsState.TheChart.Size = new System.Drawing.Size(100, 100);
        }

        /// <summary>
        /// Works out each listed day's statistics over the patient's readings now (reading a day's
        /// figures calculates them once), so the grid and the report show figures already made.
        /// </summary>
        private void UpdateSensorsStats(DailyStatsTabState viewState)
        {
            foreach (DailyStatistics stats in viewState.DailyStatistics)
            {
                int count = stats.Count;
            }
        }

        /// <summary>
        /// Without a current patient, all three buttons are disabled whatever is selected.
        /// Otherwise New is on, Remove needs one or more selected rows, and Edit needs exactly one.
        /// </summary>
        private void DoUpdateA1cRecordsTab()
        {
            bool enableNewRecord = false;
            bool enableEditRecord = false;
            bool enableRemoveRecord = false;

            if (m_currentPatientId != Guid.Empty)
            {
                enableNewRecord = true;

                if (m_ctrlA1cRecordsDataGrid.SelectedItems.Count >= 1)
                {
                    enableRemoveRecord = true;

                    if (m_ctrlA1cRecordsDataGrid.SelectedItems.Count == 1)
                    {
                        enableEditRecord = true;
                    }
                }
            }

            m_ctrlA1cNewRecord.IsEnabled = enableNewRecord;
            m_ctrlA1cEditRecord.IsEnabled = enableEditRecord;
            m_ctrlA1cRemoveRecord.IsEnabled = enableRemoveRecord;
        }

        /// <summary>
        /// Keeps the A1c buttons in step with the grid selection.
        /// </summary>
        private void m_ctrlA1cRecordsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                DoUpdateA1cRecordsTab();
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        /// <summary>
        /// Any double click on the grid, including one outside a row, is routed to the edit
        /// button's click handler. That handler's single-selection check decides whether a dialog
        /// opens.
        /// </summary>
        private void m_ctrlA1cRecordsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            m_ctrlA1cEditRecord.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, m_ctrlA1cRecordsDataGrid));
        }

        /// <summary>
        /// Adds a record for the current patient. Nothing happens when no patient is current.
        /// </summary>
        private void m_ctrlA1cNewRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (m_currentPatientId != Guid.Empty)
                {
                    // The new record is seeded with the current time and a value of 0.0 for the
                    // dialog to fill in.
                    XA1cData xA1cData = new XA1cData();
                    xA1cData.TimeStamp = DateTimeOffset.Now;
                    xA1cData.Value = 0.0;
                    if (DoEditA1cRecord(xA1cData))
                    {
                        // Works on a fresh copy of the patient context from storage rather than
                        // the grid's objects.
                        XPatientContext xPatientContext = Program.LoadPatientContext(m_currentPatientId);
                        XCollection<XA1cData> a1cDataCollection = xPatientContext.A1cDataCollection;
                        // The dialog's element belongs to a different XmlDocument, so it is
                        // imported into the collection's owner document before it is added.
                        // Appending a node from another document throws.
                        XA1cData theA1cData = new XA1cData((((XmlDocument)a1cDataCollection.Element.OwnerDocument).ImportNode(xA1cData.Element, true) as XmlElement));
                        a1cDataCollection.Add(theA1cData);
                        // Keeps the ItemCount attribute equal to the number of records after the
                        // add.
                        a1cDataCollection.SetAttribute("ItemCount", a1cDataCollection.Count);
                        xPatientContext.A1cDataCollection = a1cDataCollection;
                        xPatientContext.DateModified = DateTimeOffset.Now;
                        Program.SavePatientContext(xPatientContext);
                        ProgramContext.Current.AddSessionLogEntry("A1cData record for patient added.");

                        // Rebuilds the grid from the saved context, then recomputes the buttons
                        // for the new selection. Both run only after the save.
                        DoRefreshA1cRecordsList(m_currentPatientId);
                        DoUpdateA1cRecordsTab();
                        m_isSuccessA1cDirty = true;
                    }
                    else
                    {
                        ProgramContext.Current.AddSessionLogEntry("Add A1c Record operation canceled by user.");
                    }
                }
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        /// <summary>
        /// Edits the single selected record. It does nothing unless exactly one row is selected.
        /// </summary>
        private void m_ctrlA1cEditRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (m_ctrlA1cRecordsDataGrid.SelectedItems.Count == 1)
                {
                    if (m_ctrlA1cRecordsDataGrid.SelectedItem is XA1cData xA1cData)
                    {
                        // The dialog gets a clone of the element, so cancelling leaves the record
                        // shown in the grid untouched.
                        xA1cData = new XA1cData(xA1cData.Element.Clone() as XmlElement);

                        if (DoEditA1cRecord(xA1cData))
                        {
                            XPatientContext xPatientContext = Program.LoadPatientContext(m_currentPatientId);
                            XCollection<XA1cData> a1cDataCollection = xPatientContext.A1cDataCollection;
                            XA1cData theA1cData = new XA1cData((((XmlDocument)a1cDataCollection.Element.OwnerDocument).ImportNode(xA1cData.Element, true) as XmlElement));
                            // Replaces the old record by Id, so the dialog must keep the Id. The
                            // edited copy is appended at the end of the collection; the grid order
                            // comes from its sort settings, not from this position.
                            a1cDataCollection.RemoveFirstIf(item => item.Id == xA1cData.Id);
                            a1cDataCollection.Add(theA1cData);
                            a1cDataCollection.SetAttribute("ItemCount", a1cDataCollection.Count);
                            xPatientContext.A1cDataCollection = a1cDataCollection;
                            xPatientContext.DateModified = DateTimeOffset.Now;
                            Program.SavePatientContext(xPatientContext);
                            ProgramContext.Current.AddSessionLogEntry("A1cData record for patient modified.");

                            DoRefreshA1cRecordsList(m_currentPatientId);
                            DoUpdateA1cRecordsTab();
                            m_isSuccessA1cDirty = true;
                        }
                        else
                        {
                            ProgramContext.Current.AddSessionLogEntry("Edit A1c Record operation canceled by user.");
                        }
                    }
                }
                DoUpdateWindow();
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        /// <summary>
        /// Opens the A1c editor as a modal child of this window on the given record. It returns
        /// true only when the dialog result is true; false or null both count as cancel.
        /// </summary>
        private bool DoEditA1cRecord(XA1cData xA1cData)
        {
            EditA1cRecordWindow theEditA1cRecordWindow = new EditA1cRecordWindow();
            theEditA1cRecordWindow.Owner = this;
            theEditA1cRecordWindow.A1cData = xA1cData;

            return theEditA1cRecordWindow.ShowDialog() == true;
        }

        private void m_ctrlA1cRemoveRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // The confirmation defaults to No, and its message carries the number of selected
                // rows.
                if (m_ctrlA1cRecordsDataGrid.SelectedItems.Count > 0)
                {
                    string items = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmRemoveA1cRecordsFormatString1, m_ctrlA1cRecordsDataGrid.SelectedItems.Count);
                    string title = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmRemoveA1cRecord);
                    if (MessageWindow.Show(this, items, title,
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        XPatientContext xPatientContext = Program.LoadPatientContext(m_currentPatientId);
                        XCollection<XA1cData> a1cDataCollection = xPatientContext.A1cDataCollection;
                        // Removes the first stored record matching each selected row's Id. All
                        // removals are saved together with a single save.
                        foreach (XA1cData xA1cData in m_ctrlA1cRecordsDataGrid.SelectedItems)
                        {
                            a1cDataCollection.RemoveFirstIf(item => item.Id == xA1cData.Id);
                        }
                        a1cDataCollection.SetAttribute("ItemCount", a1cDataCollection.Count);
                        xPatientContext.A1cDataCollection = a1cDataCollection;
                        xPatientContext.DateModified = DateTimeOffset.Now;
                        Program.SavePatientContext(xPatientContext);
                        ProgramContext.Current.AddSessionLogEntry("A1cData records removed for patient.");

                        DoRefreshA1cRecordsList(m_currentPatientId);
                        DoUpdateA1cRecordsTab();
                        m_isSuccessA1cDirty = true;
                    }
                    else
                    {
                        ProgramContext.Current.AddSessionLogEntry("Remove A1c Record confirmation rejected.");
                    }
                }
                DoUpdateWindow();
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        /// <summary>
        /// Rebinds the A1c grid to the records of the given patient, or to null when the Id is
        /// empty. The user's sort order and selected record are kept across the rebind.
        /// </summary>
        private void DoRefreshA1cRecordsList(Guid patientId)
        {
            XCollection<XA1cData> theListOfA1cData = null;
            if (patientId != Guid.Empty)
            {
                XPatientContext xPatientContext = Program.LoadPatientContext(patientId);
                theListOfA1cData = xPatientContext.A1cDataCollection;
            }

            ICollectionView dataViewA1cRecords = CollectionViewSource.GetDefaultView(m_ctrlA1cRecordsDataGrid.ItemsSource);
            // Sort descriptions are copied before ItemsSource is replaced, because the new
            // collection gets a new default view without them.
            SortDescriptionCollection previousSorting = new SortDescriptionCollection();

            if (dataViewA1cRecords != null && dataViewA1cRecords.SortDescriptions.Count > 0)
            {
                foreach (SortDescription priorDescription in dataViewA1cRecords.SortDescriptions)
                {
                    previousSorting.Add(new SortDescription(priorDescription.PropertyName, priorDescription.Direction));
                }
            }

            if (previousSorting.Count == 0)
            {
                // With no earlier sort, the grid is sorted newest first by TimeStamp.
                previousSorting.Add(new SortDescription("TimeStamp", ListSortDirection.Descending));
            }

            // The selection is remembered by Id, because the rebuilt list holds new objects and
            // the old item cannot be reselected directly.
            Guid prior_selected_a1c_id = Guid.Empty;
            XA1cData previous_selected_a1c = m_ctrlA1cRecordsDataGrid.SelectedItem as XA1cData;
            if (previous_selected_a1c != null)
            {
                prior_selected_a1c_id = previous_selected_a1c.Id;
            }

            ObservableCollection<XA1cData> ObservableCollectionA1cRecords = theListOfA1cData == null ? null :
                new ObservableCollection<XA1cData>(theListOfA1cData);

            m_ctrlA1cRecordsDataGrid.ItemsSource = ObservableCollectionA1cRecords;

            dataViewA1cRecords = CollectionViewSource.GetDefaultView(m_ctrlA1cRecordsDataGrid.ItemsSource);

            if (dataViewA1cRecords != null)
            {
                dataViewA1cRecords.SortDescriptions.Clear();

                foreach (SortDescription description in previousSorting)
                {
                    dataViewA1cRecords.SortDescriptions.Add(description);

                    // Sets the header arrow on the column whose binding path matches the sort
                    // property. Each column checked must be a DataGridBoundColumn with a Binding,
                    // and one must match, or First throws.
                    m_ctrlA1cRecordsDataGrid.Columns.First
                        (column => ((column as DataGridBoundColumn).Binding as Binding).Path.Path == description.PropertyName).SortDirection =
                        description.Direction;
                }
            }

            if (prior_selected_a1c_id != Guid.Empty && ObservableCollectionA1cRecords != null)
            {
                // If the remembered record no longer exists, for example after it was removed, no
                // row is selected.
                XA1cData currently_selected_a1c = ObservableCollectionA1cRecords.FirstOrDefault(item => item.Id == prior_selected_a1c_id);

                if (currently_selected_a1c != null)
                {
                    m_ctrlA1cRecordsDataGrid.SelectedItem = currently_selected_a1c;

                    // Scrolling is deferred to Background priority so the rebound and sorted rows
                    // are laid out before it runs.
                    Dispatcher.BeginInvoke(
                        (Action<object>)((item) =>
                            {
                                m_ctrlA1cRecordsDataGrid.ScrollIntoViewBestEffort(item);
                            }),
                        DispatcherPriority.Background,
                        currently_selected_a1c);
                }
            }
        }

        /// <summary>
        /// Remove, export data, export file and edit target accept any non-empty selection. Edit,
        /// select current and send to support need exactly one patient.
        /// </summary>
        private void DoUpdatePatientsTab()
        {
            bool enableEditPatient = false;
            bool enableRemovePatient = false;
            bool enableExportData = false;
            bool enableImportFile = false;
            bool enableSelectCurrentPatient = false;
            bool enableSendFileToSupport = false;
            bool enableEditPatientTarget = false;

            if (m_ctrlPatientDataGrid.SelectedItems.Count >= 1)
            {
                enableRemovePatient = true;
                enableExportData = true;
                enableImportFile = true;
                enableEditPatientTarget = true;

                if (m_ctrlPatientDataGrid.SelectedItems.Count == 1)
                {
                    enableEditPatient = true;
                    enableSelectCurrentPatient = true;
                    enableSendFileToSupport = true;
                }
            }

            m_ctrlPatientEdit.IsEnabled = enableEditPatient;
            m_ctrlPatientEditTarget.IsEnabled = enableEditPatientTarget;
            m_ctrlPatientEditMenuItem.IsEnabled = enableEditPatient;
            m_ctrlPatientRemove.IsEnabled = enableRemovePatient;
            m_ctrlPatientExportData.IsEnabled = enableExportData;
            m_ctrlPatientExportFile.IsEnabled = enableImportFile;
            m_ctrlPatientSelectCurrent.IsEnabled = enableSelectCurrentPatient;
            m_ctrlPatientSelectCurrentMenuItem.IsEnabled = enableSelectCurrentPatient;
            m_ctrlPatientFileSendToSupport.IsEnabled = enableSendFileToSupport;
        }

        private void m_ctrlPatientDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                DoUpdatePatientsTab();
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        private void m_ctrlPatientDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                DataGrid dataGrid = sender as DataGrid;
                // Finds the row under the clicked element, so double clicks on headers or empty
                // space do not open the editor.
                DataGridRow dataGridRow = ItemsControl.ContainerFromElement(dataGrid, e.OriginalSource as DependencyObject) as DataGridRow;
                if (dataGridRow != null)
                {
                    m_ctrlPatientEdit.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, m_ctrlPatientDataGrid));
                }
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        /// <summary>
        /// Edits a fresh copy loaded by the selected patient's Id rather than the grid item itself.
        /// </summary>
        private void m_ctrlPatientEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (m_ctrlPatientDataGrid.SelectedItems.Count == 1)
                {
                    XPatientContext xPatientContext = m_ctrlPatientDataGrid.SelectedItem as XPatientContext;
                    Guid selectedID = xPatientContext.PatientInformation.Id;
                    XPatientContext xPatientContextToEdit = Program.LoadPatientContext(selectedID);

                    if (DoEditPatient(xPatientContextToEdit, false))
                    {
                        Program.SavePatientContext(xPatientContextToEdit);
                        // Reloads after saving so the logged patient XML is the stored version.
                        // The grid is then rebuilt and the buttons recomputed.
                        xPatientContextToEdit = Program.LoadPatientContext(xPatientContextToEdit.Id);
                        ProgramContext.Current.AddSessionLogEntry("Patient edited.  See XPatient below.");
                        ProgramContext.Current.AddSessionLogEntry(xPatientContextToEdit.PatientInformation.Xml);
                        DoRefreshPatientGridList();
                        DoUpdatePatientsTab();
                    }
                }
                DoUpdateWindow();
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        /// <summary>
        /// Makes the selected grid patient the window's current patient by selecting the entry with
        /// the same Id in the main patient selector. If no entry matches, that selector's selection
        /// is set to null.
        /// </summary>
        private void m_ctrlPatientSelectCurrent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (m_ctrlPatientDataGrid.SelectedItems.Count == 1)
                {
                    XPatientContext x_patient_context = m_ctrlPatientDataGrid.SelectedItem as XPatientContext;

                    ObservableCollection<DisplayablePatientContext> collection =
                        m_ctrlMainSelectedPatient.ItemsSource as ObservableCollection<DisplayablePatientContext>;

                    DisplayablePatientContext x_displayable_patient_context =
                        collection.FirstOrDefault(item => item.Id == x_patient_context.Id);

                    m_ctrlMainSelectedPatient.SelectedItem = x_displayable_patient_context;
                }

                DoUpdateWindow();
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }

        /// <summary>
        /// Opens the patient editor as a modal child of this window. New patients start with
        /// Program.DefaultKeepPrivate and existing ones with their own KeepPrivate setting. On OK
        /// the context is marked active, takes the dialog's KeepPrivate, and both modified dates
        /// are stamped with the current time. It returns true only on OK.
        /// </summary>
        private bool DoEditPatient(XPatientContext xPatientContext, bool isNewPatient)
        {
            XPatientInformation xPatientInformation = xPatientContext.PatientInformation;

            EditPatientWindow theEditPatientWindow = new EditPatientWindow();
            theEditPatientWindow.Owner = this;
            theEditPatientWindow.KeepPrivate = isNewPatient ? Program.DefaultKeepPrivate : xPatientContext.KeepPrivate;
            theEditPatientWindow.DoctorNames = DoctorNames;
            theEditPatientWindow.DisplayedFields = Program.PatientFieldNameList;
            theEditPatientWindow.PatientInformation = xPatientInformation;
            theEditPatientWindow.IsNewPatient = isNewPatient;

            // Clears any wait cursor while the dialog is open and puts the earlier cursor back
            // once it closes.
            Cursor currentCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
            bool? dialogResult = theEditPatientWindow.ShowDialog();
            Mouse.OverrideCursor = currentCursor;

            if (dialogResult == true)
            {
                xPatientContext.IsActive = true;
                xPatientContext.KeepPrivate = theEditPatientWindow.KeepPrivate;
                xPatientContext.DateModified = DateTimeOffset.Now;
                xPatientContext.PatientInformation.DateModified = DateTimeOffset.Now;
            }

            return dialogResult == true;
        }

        private void m_ctrlPatientRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (m_ctrlPatientDataGrid.SelectedItems.Count > 0)
                {
                    string items = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmRemoveSelectedPatientsFormatString1, m_ctrlPatientDataGrid.SelectedItems.Count);
                    string title = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmRemovePatient);
                    // The confirmation defaults to No. Rejecting it returns at once, so
                    // DoUpdateWindow does not run on that path.
                    if (MessageWindow.Show(this, items, title,
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    {
                        ProgramContext.Current.AddSessionLogEntry("Remove Patient confirmation rejected.");
                        return;
                    }

                    // Each selected patient is deleted by Id. The grid is rebuilt only after the
                    // whole loop.
                    foreach (XPatientContext xPatientContext in m_ctrlPatientDataGrid.SelectedItems)
                    {
                        Program.DeletePatient(xPatientContext.Id);
                    }

                    DoRefreshPatientGridList();
                }
                DoUpdateWindow();
            }
            catch (Exception theException)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, theException.ToString()));
                FireMessage("DoShowUnhandledException", theException.Message);
            }
        }
    }
}
