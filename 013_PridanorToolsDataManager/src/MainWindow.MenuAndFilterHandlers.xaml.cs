/*
 * Handles the main window's menu commands, tab switches, patient selection and chart filter
 * buttons. Every handler wraps its work in a try block. The catch writes the full exception text
 * to the session log synchronously and fires "DoShowUnhandledException" with only the message, so
 * no exception escapes an event handler. The filter handlers need Program.GlobalPatientContext.
 * Each opens a modal dialog below the clicked button, and on OK either stores the choice in window
 * fields or saves it through Program, then redraws only the charts and tooltips involved. The
 * blind tool keeps m_currentReceiversContextReady false while it talks to a single attached
 * receiver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.ReceiverApi;
using Pridanor.R2Receiver;
using AppCommon = Pridanor.Common.ProgramContext;

namespace Pridanor.Tools.DataManager
{
    #region MainWindow

    public partial class MainWindow : Window
    {
        #region Event Handlers

        /// <summary>
        /// Opens the activation dialog preloaded with the stored code. The stored code is replaced
        /// only when the dialog returns true, but the window and all charts are redrawn however the
        /// dialog closes.
        /// </summary>
        private void m_ctrlActivateClinicalFeatures_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While m_isLoaded is false the click is ignored entirely, with nothing logged and
                // nothing redrawn.
                if (m_isLoaded)
                {
                    AppCommon.Current.AddSessionLogEntry(TraceTitle);
                    var activateWindow = new ClinicalActivationWindow();
                    activateWindow.ActivationCode = Program.ClinicalActivationCode;
                    activateWindow.Owner = this;
                    // ShowDialog returns a nullable bool, and the ?? false makes a null result
                    // count as Cancel, so only an explicit true stores the new code.
                    if (activateWindow.ShowDialog() ?? false)
                    {
                        Program.ClinicalActivationCode = activateWindow.ActivationCode;
                    }

                    // Runs after Cancel too, so the window and charts always match whatever
                    // Program.ClinicalActivationCode holds once the dialog is gone.
                    DoUpdateWindow();
                    DoForceUpdateAllCharts();
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
        }

        /// <summary>
        /// Copies the menu item's checked state into Program.IsForceDisplayOfBlindedData and
        /// rebuilds every chart. Unlike the activation handler it does not call DoUpdateWindow.
        /// </summary>
        private void m_ctrlShowHideBlindedData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    AppCommon.Current.AddSessionLogEntry(TraceTitle);
                    Program.IsForceDisplayOfBlindedData = m_ctrlShowHideBlindedData.IsChecked;

                    DoForceUpdateAllCharts();
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
        }

        /// <summary>
        /// Switches blinded mode on the one attached receiver, either through the G4 receiver API
        /// or through the R2 API on m_virtualR2Port. It works only when the receiver context is
        /// ready and no background worker exists; otherwise it just refreshes the window. The wait
        /// cursor is set before the check and cleared in the outer finally, so it is reset on every
        /// path, including an exception.
        /// </summary>
        private void m_ctrlBlindTool_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppCommon.Current.AddSessionLogEntry(TraceTitle);

                Mouse.OverrideCursor = Cursors.Wait;
                // Both conditions must hold. A null m_backgroundWorker means no background
                // operation is in progress, and the ready flag is cleared by this handler while it
                // works, so the receiver is not touched when either check fails.
                if (m_currentReceiversContextReady && m_backgroundWorker == null)
                {
                    try
                    {
                        // Cleared for the whole receiver exchange and set back in the inner
                        // finally. Anything that checks the flag meanwhile sees the context as
                        // busy, and it returns to true even if a receiver call throws.
                        m_currentReceiversContextReady = false;
                        // Only a context holding exactly one receiver is handled. With zero or
                        // several receivers nothing is written, and the finally just refreshes the
                        // window.
                        if (m_currentReceiversContext.Count == 1)
                        {
                            // A single G4 receiver takes this branch. Otherwise the R2 receiver is
                            // tried, and if neither is present nothing happens.
                            if (m_currentReceiversContext.AttachedG4Receivers.Count == 1)
                            {
                                DeviceRegistryInfo device = m_currentReceiversContext.AttachedG4Receivers[0];
                                // Finds the port that matches the registry entry's port number.
                                // The API object built on it is disposed when the using block
                                // ends, before the device is processed again below.
                                Pridanor.ReceiverApi.UsbComPort port = Pridanor.ReceiverApi.ReceiverApi.FindPortWithReceiver(device.PortNumber);
                                bool isReceiverUpdated = false;
                                using (Pridanor.ReceiverApi.ReceiverApi receiverApi = new Pridanor.ReceiverApi.ReceiverApi(port))
                                {
                                    // If connecting or the version check throws, no prompt is
                                    // shown and nothing is written. The inner finally restores the
                                    // ready flag and the outer catch reports the error.
                                    receiverApi.Connect();
                                    receiverApi.VerifyApiVersion();

                                    //Retrieve the G4 serial number
                                    string serialnumber = receiverApi.ReadReceiverSerialNumber();


                                    //Update the receiver blind mode
                                    BlindedModeType blindedMode = receiverApi.ReadBlindMode();
                                    // Any mode other than Blinded is treated as unblinded, so the
                                    // user is offered blinding. Each prompt defaults to Cancel, so
                                    // the receiver changes only on an explicit OK.
                                    if (blindedMode == BlindedModeType.Blinded)
                                    {
                                        // On OK the receiver is written first, and only then is
                                        // isReceiverUpdated set and the success logged. If the
                                        // write throws, the device is not reprocessed and no
                                        // success message appears.
                                        MessageBoxResult result = MessageWindow.Show(this,
                                            ResourceKeyTypes.MainWindow_PromptOkToUnblind,
                                            ResourceKeyTypes.EmptyString,
                                            MessageBoxButton.OKCancel,
                                            MessageBoxImage.Question,
                                            MessageBoxResult.Cancel);

                                        if (result == MessageBoxResult.OK)
                                        {
                                            receiverApi.WriteBlindMode(BlindedModeType.Unblinded);
                                            isReceiverUpdated = true;
                                            AppCommon.Current.AddSessionLogEntry(String.Format("Blind Tool: Unblinded G4 receiver '{0}'", serialnumber));
                                            FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ReceiverInUnblindedMode));
                                        }
                                    }
                                    else
                                    {
                                        // Mirror of the unblind branch. On OK the receiver is set
                                        // to Blinded, the change is logged with the serial number
                                        // read above, and the user is told the receiver is now
                                        // blinded.
                                        MessageBoxResult result = MessageWindow.Show(this,
                                            ResourceKeyTypes.MainWindow_PromptOkToBlind,
                                            ResourceKeyTypes.EmptyString,
                                            MessageBoxButton.OKCancel,
                                            MessageBoxImage.Question,
                                            MessageBoxResult.Cancel);

                                        if (result == MessageBoxResult.OK)
                                        {
                                            receiverApi.WriteBlindMode(BlindedModeType.Blinded);
                                            isReceiverUpdated = true;
                                            AppCommon.Current.AddSessionLogEntry(String.Format("Blind Tool: Blinded G4 receiver '{0}'", serialnumber));
                                            FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ReceiverInBlindedMode));
                                        }
                                    }
                                }
                                // Runs after the using block has disposed the receiver API object.
                                // After Cancel the flag stays false, so neither the device nor the
                                // context id changes.
                                if (isReceiverUpdated)
                                {
                                    DoProcessAttachedDevice(device);
                                    // A fresh Guid replaces the context id, so it differs from any
                                    // value taken before this update.
                                    m_currentReceiversContextId = Guid.NewGuid();
                                }
                            }
                            else if (m_currentReceiversContext.AttachedR2Receiver != null)
                            {
                                // Same prompt flow as the G4 branch. Here the API is opened on
                                // m_virtualR2Port and the current mode comes from the settings
                                // record instead of a direct read.
                                bool isR2ReceiverUpdated = false;
                                using (API api = new API(m_virtualR2Port))
                                {
                                    // When ConnectToFirmware returns false, nothing is read or
                                    // prompted and isR2ReceiverUpdated stays false, so the handler
                                    // ends with only a window refresh.
                                    if (api.ConnectToFirmware(true))
                                    {
                                        //Retrieve the receiver serial number
                                        HardwareConfiguration hwConfig = api.ReadHardwareConfiguration();
                                        uint receiverId = hwConfig.ReceiverId;
                                        // The numeric receiver id from the hardware configuration
                                        // is turned into the serial string used in the log
                                        // messages.
                                        string serialnumber = R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(receiverId);


                                        //Update the receiver blind mode
                                        SettingsRecord record = api.ReadSettings();
                                        // DisplayMode is a string parsed by name into
                                        // BlindedModeType. Enum.Parse throws if the text names no
                                        // member; the throw reaches the outer catch after the
                                        // inner finally has restored the ready flag.
                                        BlindedModeType blindedMode = (BlindedModeType)Enum.Parse(typeof(BlindedModeType), record.DisplayMode);
                                        if (blindedMode == BlindedModeType.Blinded)
                                        {
                                            MessageBoxResult result = MessageWindow.Show(this,
                                                ResourceKeyTypes.MainWindow_PromptOkToUnblind,
                                                ResourceKeyTypes.EmptyString,
                                                MessageBoxButton.OKCancel,
                                                MessageBoxImage.Question,
                                                MessageBoxResult.Cancel);

                                            if (result == MessageBoxResult.OK)
                                            {
                                                // The R2 API takes a bool rather than the enum:
                                                // false unblinds, and true in the other branch
                                                // blinds.
                                                api.WriteBlindedMode(false);
                                                isR2ReceiverUpdated = true;
                                                AppCommon.Current.AddSessionLogEntry(String.Format("Blind Tool: Unblinded R2 receiver '{0}'", serialnumber));
                                                FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ReceiverInUnblindedMode));
                                            }
                                        }
                                        else
                                        {
                                            MessageBoxResult result = MessageWindow.Show(this,
                                                ResourceKeyTypes.MainWindow_PromptOkToBlind,
                                                ResourceKeyTypes.EmptyString,
                                                MessageBoxButton.OKCancel,
                                                MessageBoxImage.Question,
                                                MessageBoxResult.Cancel);

                                            if (result == MessageBoxResult.OK)
                                            {
                                                api.WriteBlindedMode(true);
                                                isR2ReceiverUpdated = true;
                                                AppCommon.Current.AddSessionLogEntry(String.Format("Blind Tool: Blinded R2 receiver '{0}'", serialnumber));
                                                FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ReceiverInBlindedMode));
                                            }
                                        }
                                    }
                                }
                                if (isR2ReceiverUpdated)
                                {
                                    // The attached receiver is part of our 'attachment context'
                                    // Because we're updating the receiver status, we need to refresh the attached receiver context.
                                    m_currentReceiversContext.AttachedR2Receiver = Program.GetQuickR2ReceiverInfo(this, m_virtualR2Port);
                                    m_currentReceiversContextId = Guid.NewGuid();
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, including a thrown receiver
                        // error, so the context does not stay marked busy.
                        m_currentReceiversContextReady = true;
                        DoUpdateWindow();
                    }
                }
                else
                {
                    // The context is busy or a background worker exists, so the receiver is left
                    // alone and only the window state is refreshed.
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
            finally
            {
                // Clears the override set at the top, after success, after an early exit and after
                // an exception alike.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// CancelAsync only records a cancellation request, which the worker has to notice itself,
        /// so the operation may still be running when DoUpdateWindow runs. With no worker, the
        /// click only refreshes the window.
        /// </summary>
        private void m_ctrlCancelStatusItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppCommon.Current.AddSessionLogEntry(TraceTitle);

                if (m_backgroundWorker != null)
                {
                    m_backgroundWorker.CancelAsync();
                }

                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
        }

        /// <summary>
        /// Shows the license agreement again. If m_didAcceptLicenseAgreement is false once
        /// DoShowLicenseAgreement returns, the "DoSafeClose" message is fired, so declining at this
        /// point closes the window.
        /// </summary>
        private void m_ctrlShowLicenseAgreement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppCommon.Current.AddSessionLogEntry(TraceTitle);

                DoShowLicenseAgreement();

                if (!m_didAcceptLicenseAgreement)
                {
                    FireMessage("DoSafeClose");
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
        }

        /// <summary>
        /// Sets which of the four filter buttons are visible for the tab just selected. For the
        /// success report tab it also rebuilds the report when m_isSuccessA1cDirty is set.
        /// </summary>
        private void m_ctrlMainTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged is a routed event that also bubbles up from selectors inside
                // the tabs, such as lists and combo boxes. Comparing OriginalSource with the tab
                // control ignores those, so only a real tab switch gets here.
                if (e.OriginalSource == m_ctrlMainTabs)
                {
                    //Calculate filters for controls on the page about to be active
                    bool isFilterVisible_DaysOfWeek = false;
                    // Together with the flag above, all four filters start hidden. Each tab branch
                    // turns on only its own, and tabs with empty branches show none.
                    bool isFilterVisible_TimesOfDay = false;
                    bool isFilterVisible_GlucoseRanges = false;
                    bool isFilterVisible_Nighttime = false;

                    //Log flow of control and state
                    AppCommon.Current.AddSessionLogEntry("Trace:MainWindow : " + (m_ctrlMainTabs.SelectedItem as TabItem).Name);

                    //Update page contents for currently selected tab
                    if (m_ctrlMainTabs.SelectedItem == m_ctrlHomeTab)
                    {
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlSuccessReportTab)
                    {
                        // The report is rebuilt only while m_isSuccessA1cDirty is set, so
                        // returning to the tab does not redo the work when nothing has changed.
                        if (m_isSuccessA1cDirty)
                        {
                            DoUpdateSuccessReport();
                        }
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlGlucoseTrendTab)
                    {
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlPatternTab)
                    {
                        // Filter Type: [Nighttime]
                        isFilterVisible_Nighttime = true;
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlHourlyStatsTab ||
                             m_ctrlMainTabs.SelectedItem == m_ctrlHourlyTrendTab)
                    {
                        // Filter Type: [Days Of Week]
                        isFilterVisible_DaysOfWeek = true;

                        // Filter Type: [Times Of Day]
                        isFilterVisible_TimesOfDay = true;

                        // Filter Type: [Glucose Ranges]
                        isFilterVisible_GlucoseRanges = true;
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlGlucoseDistributionTab)
                    {
                        // Filter Type: [Days Of Week]
                        isFilterVisible_DaysOfWeek = true;

                        // Filter Type: [Times Of Day]
                        isFilterVisible_TimesOfDay = true;
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlDailyStatsTab)
                    {
                        // Filter Type: [Days Of Week]
                        isFilterVisible_DaysOfWeek = true;
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlPatientsTab)
                    {
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlA1cRecordsTab)
                    {
                    }
                    else if (m_ctrlMainTabs.SelectedItem == m_ctrlOptionsTab)
                    {
                    }

                    //Update the potentially-visible filter buttons
                    m_ctrlDaysOfTheWeekFilter.Visibility = isFilterVisible_DaysOfWeek == true ? Visibility.Visible : Visibility.Collapsed;
                    // Example: on the glucose distribution tab, days-of-week and times-of-day are
                    // Visible and glucose ranges and nighttime are Collapsed. Collapsed rather
                    // than Hidden means hidden buttons take no layout space.
                    m_ctrlTimesOfTheDayFilter.Visibility = isFilterVisible_TimesOfDay == true ? Visibility.Visible : Visibility.Collapsed;
                    m_ctrlGlucoseRangeFilter.Visibility = isFilterVisible_GlucoseRanges == true ? Visibility.Visible : Visibility.Collapsed;
                    m_ctrlNighttimeRange.Visibility = isFilterVisible_Nighttime == true ? Visibility.Visible : Visibility.Collapsed;

                    // Reached only on a real tab switch, after the filter buttons have been set.
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
        }

        /// <summary>
        /// Edits the patient's target glucose range in a dialog placed below the button. On OK the
        /// range is stored on the shared patient context, saved for the patient through Program,
        /// and passed on through DoHandlePatientContextChanged(false). With no patient selected the
        /// click does nothing.
        /// </summary>
        private void m_ctrlTargetGlucoseRange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var patientContext = Program.GlobalPatientContext;
                if (patientContext != null)
                {
                    AppCommon.Current.AddSessionLogEntry(TraceTitle);

                    EditGlucoseRangeWindow editGlucoseRangeWindow = new EditGlucoseRangeWindow();
                    // The dialog edits the existing range. It is not a new range and its name is
                    // fixed, but the default and quick-pick choices are offered.
                    editGlucoseRangeWindow.IsNewRange = false;
                    editGlucoseRangeWindow.IsNameEditable = false;
                    editGlucoseRangeWindow.AllowDefault = true;
                    editGlucoseRangeWindow.AllowQuickPick = true;

                    editGlucoseRangeWindow.Owner = this;
                    editGlucoseRangeWindow.Range = patientContext.TargetGlucoseRange;

                    //Position the Filter Window underneath the control, but centered with it
                    Button control = (sender as Button);
                    // Builds screen coordinates from the window's screen origin plus the button's
                    // offset inside the window, moved left by half the dialog's MinWidth and down
                    // by the button's height. Example: window at (100, 50), button at (300, 20)
                    // with height 24 and MinWidth 200 give Left 300 and Top 94. The middle of a
                    // MinWidth-wide dialog then lines up with the button's left edge at 400.
                    Point screenPos = this.PointToScreen(new Point(0, 0));
                    Point relativeFilterPos = control.TranslatePoint(new Point(), this);
                    relativeFilterPos.Offset(screenPos.X - editGlucoseRangeWindow.MinWidth / 2, screenPos.Y + control.ActualHeight);
                    // Set explicitly so that Left and Top are used even if the dialog declares
                    // another startup location.
                    editGlucoseRangeWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    editGlucoseRangeWindow.Left = relativeFilterPos.X;
                    editGlucoseRangeWindow.Top = relativeFilterPos.Y;

                    // Only a true result applies the change; false or null leaves both the context
                    // and the stored settings as they were.
                    if (editGlucoseRangeWindow.ShowDialog() == true)
                    {
                        patientContext.TargetGlucoseRange = editGlucoseRangeWindow.Range;
                        // The context is updated before the save, so the in-memory range and the
                        // stored one agree. This handler passes false to
                        // DoHandlePatientContextChanged, while the patient selection handler calls
                        // it with no argument.
                        Program.SetPatientTargetGlucoseRange(patientContext.PatientId, patientContext.TargetGlucoseRange);

                        DoHandlePatientContextChanged(false);
                    }
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Keeps m_currentPatientId and Program.GlobalPatientContext in step with the patient combo
        /// box. The context is replaced only when the selected id differs from it, and is cleared
        /// when nothing is selected; only then does DoHandlePatientContextChanged run. The A1c list
        /// and the window are refreshed on every call, even when the patient did not change.
        /// </summary>
        private void m_ctrlMainSelectedPatient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                AppCommon.Current.AddSessionLogEntry(TraceTitle);

                bool refreshPatientContext = false;
                // A selection that is not an XPatientContext, or no selection at all, counts as no
                // patient and gives Guid.Empty.
                XPatientContext newContext = m_ctrlMainSelectedPatient.SelectedItem as XPatientContext;
                if (newContext != null)
                {
                    m_currentPatientId = newContext.Id;
                }
                else
                {
                    m_currentPatientId = Guid.Empty;
                }

                // Cases: no context with a patient selected creates one, and no context with
                // nothing selected does nothing. A different patient replaces the context, and
                // clearing the selection sets it to null. Reselecting the current patient keeps
                // the existing context object.
                if (Program.GlobalPatientContext == null)
                {
                    if (m_currentPatientId != Guid.Empty)
                    {
                        Program.GlobalPatientContext = new PatientContext(m_currentPatientId);
                        refreshPatientContext = true;
                    }
                }
                else if (m_currentPatientId != Program.GlobalPatientContext.PatientId)
                {
                    if (m_currentPatientId != Guid.Empty)
                    {
                        Program.GlobalPatientContext = new PatientContext(m_currentPatientId);
                        refreshPatientContext = true;
                    }
                    else
                    {
                        Program.GlobalPatientContext = null;
                        refreshPatientContext = true;
                    }
                }

                if (refreshPatientContext)
                {
                    DoHandlePatientContextChanged();
                }

                // Called with Guid.Empty when no patient is selected.
                DoRefreshA1cRecordsList(m_currentPatientId);
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Works differently on the glucose distribution tab, where it opens the editor for the
        /// patient's saved times-of-day list and saves the result. On the other tabs it opens a
        /// selector that changes only the unsaved m_currentTimesOfTheDay filter, though the
        /// selector can also report that saved definitions were modified. Both paths compare the
        /// context's nighttime range before and after, and redraw the pattern chart only when it
        /// changed.
        /// </summary>
        private void m_ctrlTimesOfTheDayFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var patientContext = Program.GlobalPatientContext;
                if (patientContext != null)
                {
                    if (m_ctrlMainTabs.SelectedItem == m_ctrlGlucoseDistributionTab)
                    {
                        AppCommon.Current.AddSessionLogEntry(TraceTitle);

                        #region Pre-configure filter based on current patient context

                        // The list is read fresh from Program, so the editor starts from the
                        // stored definitions.
                        List<TimeOfDayRange> timesOfDay = Program.GetPatientTimesOfTheDay(patientContext.PatientId);

                        #endregion

                        #region Create + present TimesOfDay picker window

                        ManageTimesOfDayWindow timesOfDayWindow = new ManageTimesOfDayWindow();
                        timesOfDayWindow.Owner = this;
                        timesOfDayWindow.ItemList = timesOfDay;

                        //Position the Filter Window underneath the control, but centered with it
                        Button control = (sender as Button);
                        Point screenPos = this.PointToScreen(new Point(0, 0));
                        Point relativeFilterPos = control.TranslatePoint(new Point(), this);
                        relativeFilterPos.Offset(screenPos.X - timesOfDayWindow.MinWidth / 2, screenPos.Y + control.ActualHeight);
                        timesOfDayWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                        timesOfDayWindow.Left = relativeFilterPos.X;
                        timesOfDayWindow.Top = relativeFilterPos.Y;

                        if (timesOfDayWindow.ShowDialog() == true)
                        {
                            // Captured before saving so it can be compared with the context's
                            // nighttime range after the saved list is reloaded.
                            TimeOfDayRange oldNighttimeRange = patientContext.NighttimeRange;

                            Program.SetPatientTimesOfTheDay(patientContext.PatientId, timesOfDayWindow.ItemList);
                            // The context is reloaded from storage rather than given the dialog's
                            // list, so it holds exactly what Program saved.
                            patientContext.PatientTimesOfTheDay = Program.GetPatientTimesOfTheDay(patientContext.PatientId);
                            DoUpdateDistributionCharts();

                            //Clear unsaved filters
                            if (m_currentTimesOfTheDay != null && m_currentTimesOfTheDay.Count > 0)
                            {
                                // An active ad-hoc selection is reset to an empty list once the
                                // saved definitions change, and only then are the hourly charts
                                // and their tooltip redrawn. With no active selection, the hourly
                                // charts are left alone.
                                m_currentTimesOfTheDay = new List<TimeOfDayRange>();
                                DoUpdateHourlyStatsChart();
                                DoUpdateHourlyTrendChart();
                                DoUpdateCurrentTimesOfDayFilterToolTip();
                            }

                            TimeOfDayRange newNighttimeRange = patientContext.NighttimeRange;
                            // CompareTo returns nonzero when the ranges differ, and only then are
                            // the pattern chart and the nighttime tooltip redrawn.
                            if (oldNighttimeRange.CompareTo(newNighttimeRange) != 0)
                            {
                                DoUpdatePatternChart();
                                DoUpdateCurrentNighttimeRangeFilterToolTip();
                            }
                        }

                        #endregion
                    }
                    else
                    {
                        AppCommon.Current.AddSessionLogEntry(TraceTitle);

                        #region Pre-configure filter based on current page state

                        // Saved before the selector opens, because the selector can edit saved
                        // definitions and the context's nighttime range may then differ.
                        TimeOfDayRange oldNighttimeRange = patientContext.NighttimeRange;

                        #endregion

                        #region Create + present TimesOfTheDay selector window

                        SelectTimesOfTheDayWindow selectionWindow = new SelectTimesOfTheDayWindow();
                        selectionWindow.Owner = this;
                        // The selector gets a new list made by ToList, so its edits reach
                        // m_currentTimesOfTheDay only when OK assigns the returned list.
                        selectionWindow.SelectedTimesOfDay = m_currentTimesOfTheDay.ToList();

                        //Position the Filter Window underneath the control, but centered with it
                        Button control = (sender as Button);
                        Point screenPos = this.PointToScreen(new Point(0, 0));
                        Point relativeFilterPos = control.TranslatePoint(new Point(), this);
                        relativeFilterPos.Offset(screenPos.X - selectionWindow.MinWidth / 2, screenPos.Y + control.ActualHeight);
                        selectionWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                        selectionWindow.Left = relativeFilterPos.X;
                        selectionWindow.Top = relativeFilterPos.Y;

                        if (selectionWindow.ShowDialog() == true)
                        {
                            m_currentTimesOfTheDay = selectionWindow.SelectedTimesOfDay;
                            DoUpdateHourlyStatsChart();
                            DoUpdateHourlyTrendChart();
                            DoUpdateCurrentTimesOfDayFilterToolTip();
                        }

                        #endregion

                        #region Potentially handle updating filter window

                        // Checked whether the selector was confirmed or cancelled. The selector
                        // can change saved definitions itself, so even after Cancel the context is
                        // reloaded and the distribution charts are redrawn when it reports a
                        // change.
                        if (selectionWindow.IsTimesOfTheDayModified)
                        {
                            patientContext.PatientTimesOfTheDay = Program.GetPatientTimesOfTheDay(patientContext.PatientId);
                            DoUpdateDistributionCharts();

                            TimeOfDayRange newNighttimeRange = patientContext.NighttimeRange;
                            if (oldNighttimeRange.CompareTo(newNighttimeRange) != 0)
                            {
                                DoUpdatePatternChart();
                                DoUpdateCurrentNighttimeRangeFilterToolTip();
                            }
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Sets the days-of-week filter in m_currentDaysOfTheWeek and remembers whether it allows
        /// single or multiple selection. Nothing is saved. On OK the hourly stats, hourly trend,
        /// distribution and daily statistics views are all redrawn together with the tooltip.
        /// </summary>
        private void m_ctrlDaysOfTheWeekFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var patientContext = Program.GlobalPatientContext;
                if (patientContext != null)
                {
                    AppCommon.Current.AddSessionLogEntry(TraceTitle);

                    #region Create + present DaysOfWeek selector window

                    SelectDaysOfTheWeekWindow selectionWindow = new SelectDaysOfTheWeekWindow();
                    selectionWindow.Owner = this;
                    selectionWindow.IsMultipleSelect = m_isCurrentDaysOfTheWeekMultipleSelect;
                    // A ToList copy is edited, so Cancel leaves the current filter unchanged.
                    selectionWindow.SelectedDaysOfWeek = m_currentDaysOfTheWeek.ToList();

                    //Position the Filter Window underneath the control
                    Button control = (sender as Button);
                    Point screenPos = this.PointToScreen(new Point(0, 0));
                    Point relativeFilterPos = control.TranslatePoint(new Point(), this);
                    // Unlike the other filter dialogs, this one is not shifted left by half its
                    // width; its left edge lines up with the button's left edge. Example: window
                    // at (100, 50) and button at (40, 20) with height 24 give Left 140 and Top 94.
                    relativeFilterPos.Offset(screenPos.X, screenPos.Y + control.ActualHeight);
                    selectionWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    selectionWindow.Left = relativeFilterPos.X;
                    selectionWindow.Top = relativeFilterPos.Y;

                    if (selectionWindow.ShowDialog() == true)
                    {
                        m_currentDaysOfTheWeek = selectionWindow.SelectedDaysOfWeek;
                        // Keeping the mode chosen in the dialog means the next opening starts in
                        // the same single or multiple mode.
                        m_isCurrentDaysOfTheWeekMultipleSelect = selectionWindow.IsMultipleSelect;

                        DoUpdateHourlyStatsChart();
                        DoUpdateHourlyTrendChart();
                        DoUpdateDistributionCharts();
                        DoUpdateDailyStatistics();

                        DoUpdateCurrentDaysOfWeekFilterToolTip();
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Sets the glucose ranges used by the two hourly charts. The chosen list is stored in
        /// m_currentGlucoseRanges and given to both hourly chart states before those charts redraw.
        /// The distribution and daily charts are not touched.
        /// </summary>
        private void m_ctrlGlucoseRangeFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var patientContext = Program.GlobalPatientContext;
                if (patientContext != null)
                {
                    AppCommon.Current.AddSessionLogEntry(TraceTitle);

                    SelectGlucoseRangesWindow Window = new SelectGlucoseRangesWindow();

                    Window.Owner = this;
                    #region "rollback for non-DB filters"
                    // Only a copy is edited, so Cancel keeps the previous selection.
                    Window.SelectedGlucoseRanges = m_currentGlucoseRanges.ToList();
                    #endregion

                    //Position the Filter Window underneath the control, but centered with it
                    Button control = (sender as Button);
                    Point screenPos = this.PointToScreen(new Point(0, 0));
                    Point relativeFilterPos = control.TranslatePoint(new Point(), this);
                    relativeFilterPos.Offset(screenPos.X - Window.MinWidth / 2, screenPos.Y + control.ActualHeight);
                    Window.WindowStartupLocation = WindowStartupLocation.Manual;
                    Window.Left = relativeFilterPos.X;
                    Window.Top = relativeFilterPos.Y;

                    //Show window and evaluate results if OK'd
                    if (Window.ShowDialog() == true)
                    {
                        #region "rollback for non-DB filters"
                        m_currentGlucoseRanges = Window.SelectedGlucoseRanges;

                        // Both states get the same list object, so they stay in step with
                        // m_currentGlucoseRanges until that field is replaced again.
                        m_hourlyStatsState.CurrentGlucoseRanges = m_currentGlucoseRanges;
                        m_hourlyTrendState.CurrentGlucoseRanges = m_currentGlucoseRanges;

                        DoUpdateHourlyStatsChart();
                        DoUpdateHourlyTrendChart();
                        DoUpdateCurrentGlucoseRangeFilterToolTip();
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Edits the patient's nighttime range. On OK the range gets the localized nighttime name
        /// and the fixed DefaultNighttimeRangeId, and is stored on the context. The patient's times
        /// of day are then saved and read back from storage. If the current ad-hoc times-of-day
        /// filter holds the nighttime entry, that entry is swapped for the new range.
        /// </summary>
        private void m_ctrlNighttimeRange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var patientContext = Program.GlobalPatientContext;
                if (patientContext != null)
                {
                    AppCommon.Current.AddSessionLogEntry(TraceTitle);
                    EditTimeOfDayRangeWindow Window = new EditTimeOfDayRangeWindow();

                    Window.Owner = this;
                    Window.Range = patientContext.NighttimeRange;
                    // The name is set to the localized text before editing, and the dialog is told
                    // it cannot be edited. The same name is applied again to the result below.
                    Window.Range.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Nighttime);
                    Window.IsNameEditable = false;
                    Window.IsNewRange = false;

                    //Position the Filter Window underneath the control, but centered with it
                    Button control = (sender as Button);
                    Point screenPos = this.PointToScreen(new Point(0, 0));
                    Point relativeFilterPos = control.TranslatePoint(new Point(), this);
                    relativeFilterPos.Offset(screenPos.X - Window.MinWidth / 2, screenPos.Y + control.ActualHeight);
                    Window.WindowStartupLocation = WindowStartupLocation.Manual;
                    Window.Left = relativeFilterPos.X;
                    Window.Top = relativeFilterPos.Y;

                    //Show window and evaluate results if OK'd
                    if (Window.ShowDialog() == true)
                    {
                        TimeOfDayRange newNighttimeRange = Window.Range;
                        newNighttimeRange.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Nighttime);
                        // Forcing DefaultNighttimeRangeId means the filter lookup below finds this
                        // entry by id, whatever id the dialog returned.
                        newNighttimeRange.Id = TimeOfDayRange.DefaultNighttimeRangeId;

                        patientContext.NighttimeRange = newNighttimeRange;
                        DoUpdatePatternChart();
                        DoUpdateCurrentNighttimeRangeFilterToolTip();

                        // Saves the context's times-of-day list and reads it back, so the context
                        // holds what Program stored before the distribution charts redraw.
                        Program.SetPatientTimesOfTheDay(patientContext.PatientId, patientContext.PatientTimesOfTheDay);
                        patientContext.PatientTimesOfTheDay = Program.GetPatientTimesOfTheDay(patientContext.PatientId);
                        DoUpdateDistributionCharts();

                        //Update filters if changed
                        if (m_currentTimesOfTheDay != null && m_currentTimesOfTheDay.Count > 0)
                        {
                            // The entry is replaced rather than edited in place: every entry with
                            // the nighttime id is removed and the new range is appended once.
                            // Example: a filter [Morning, Nighttime(old)] becomes [Morning,
                            // Nighttime(new)]. A filter without a nighttime entry is left as it
                            // is, and no hourly chart is redrawn.
                            if (m_currentTimesOfTheDay.Exists((TimeOfDayRange item) => { return item.Id == TimeOfDayRange.DefaultNighttimeRangeId; }))
                            {
                                m_currentTimesOfTheDay.RemoveAll((TimeOfDayRange item) => { return item.Id == TimeOfDayRange.DefaultNighttimeRangeId; });
                                m_currentTimesOfTheDay.Add(newNighttimeRange);

                                DoUpdateHourlyStatsChart();
                                DoUpdateHourlyTrendChart();
                                DoUpdateCurrentTimesOfDayFilterToolTip();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// The driver check itself happens in DoCheckForR2VcpDriver. This handler only adds the
        /// shared error logging and reporting.
        /// </summary>
        private void m_ctrlCheckR2Driver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DoCheckForR2VcpDriver();
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
        }

        /// <summary>
        /// Same wrapper as the R2 check, calling DoCheckForG4VcpDriver.
        /// </summary>
        private void m_ctrlCheckG4Driver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DoCheckForG4VcpDriver();
            }
            catch (Exception ex)
            {
                AppCommon.Current.AddSessionLogEntrySync(
                    new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException",
                    ex.Message);
            }
        }

        #endregion
    }

    #endregion
}
