/*
 * Detects an R2 receiver on a virtual serial port, downloads its data on a BackgroundWorker, and
 * imports the result into the stored receiver and patient records. DoCheckForR2Receiver keeps
 * m_virtualR2Port, m_lastKnownR2ReceiverPort, m_currentReceiversContext and m_r2ReceiverState in
 * step with what is plugged in. DoDownloadAttachedR2Receiver either starts the worker or cancels
 * the one already running. DoWork talks to the firmware off the UI thread, sends progress to
 * ProgressChanged and hands the downloaded XmlDocument to RunWorkerCompleted as e.Result.
 * RunWorkerCompleted merges and saves the data, links it to a patient and clears
 * m_backgroundWorker so another download can start.
 */
namespace Pridanor.Tools.DataManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Forms.DataVisualization.Charting;
    using System.Windows.Interop;
    using Pridanor.Client.Common;
    using Pridanor.Common;
    using Pridanor.Common.Data;
    using Pridanor.R2Receiver;
    using Aspose.Words;
    using System.Windows.Threading;
    using System.Xml;

    /// <summary>
    /// The main window of the application.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Do the various R2 receiver checks.
        /// </summary>
        private void DoCheckForR2Receiver()
        {
            // Stays false unless a port is held and is either already connected or reconnects.
            // False leads to the attached receiver being forgotten below.
            bool isConnected = false;
            if (m_virtualR2Port == null)
            {
                // A search runs only when no port is held. The last known port number is passed
                // in, and it is refreshed below whenever a port is held.
                m_virtualR2Port = API.FindPortWithReceiver(m_lastKnownR2ReceiverPort);
                // A port found without owning its mutex is held by another process, so the check
                // stops here and the port is dropped, so the next check searches again.
                if ((m_virtualR2Port != null) && (!m_virtualR2Port.IsMutexCreator))
                {
                    MessageWindow.Show(this, Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_R2ComPortAlreadyInUse));
                    m_virtualR2Port = null;
                    return;
                }
            }

            if (m_virtualR2Port != null)
            {
                // Kept up to date so that a later FindPortWithReceiver call, after the port has
                // been dropped, gets the most recent port number.
                m_lastKnownR2ReceiverPort = m_virtualR2Port.PortNumber;
                if (!m_virtualR2Port.IsConnected)
                {
                    // A held port that has lost its connection is reconnected in place rather than
                    // searched for again. Reconnect's result alone decides the state for this
                    // check.
                    isConnected = m_virtualR2Port.Reconnect();
                }
                else
                {
                    isConnected = true;
                }
            }

            if (!isConnected)
            {
                // Forgetting the receiver also issues a new ContextId, so code keyed on the
                // context id sees that the receiver went away. If no receiver was known, the id is
                // left unchanged.
                if (m_currentReceiversContext.AttachedR2Receiver != null)
                {
                    m_currentReceiversContext.AttachedR2Receiver = null;
                    m_currentReceiversContext.ContextId = Guid.NewGuid();
                }

                // This overwrites whatever state was set before, including IncompatibleReceiver,
                // so a later attachment is checked afresh.
                m_r2ReceiverState = R2ReceiverState.WaitingForReceiver;
            }
            else
            {
                // Only load the quick receiver info when none is known yet, so the
                // context id only changes when a new receiver is detected.
                if (m_currentReceiversContext.AttachedR2Receiver == null)
                {
                    XObject xAttachedReceiverInfo;
                    // Receiver info is read only once per attachment. A null result leaves
                    // AttachedR2Receiver null, so the next check tries again.
                    xAttachedReceiverInfo = Program.GetQuickR2ReceiverInfo(this, m_virtualR2Port);
                    if (xAttachedReceiverInfo != null)
                    {
                        m_currentReceiversContext.AttachedR2Receiver = xAttachedReceiverInfo;
                        m_currentReceiversContext.ContextId = Guid.NewGuid();
                    }
                }
            }

            // Only states that compare at or below DownloadingDataFromReceiver in the enum order
            // are checked. IncompatibleReceiver is skipped until a failed connection resets the
            // state.
            if (m_currentReceiversContext.AttachedR2Receiver != null && m_r2ReceiverState <= R2ReceiverState.DownloadingDataFromReceiver && m_r2ReceiverState != R2ReceiverState.IncompatibleReceiver)
            {
                // The receiver id is used only in the incompatibility log line below.
                string receiverId = m_currentReceiversContext.AttachedR2Receiver.GetAttribute("ReceiverId");
                Guid receiverInstanceId = m_currentReceiversContext.AttachedR2Receiver.GetAttribute<Guid>("ReceiverInstanceId");

                // If we have a receiver attached that is incompatible with this version, let the user know and not let start new work.
                uint databaseRevision = m_currentReceiversContext.AttachedR2Receiver.GetAttribute<uint>("DatabaseRevision");
                // Any revision greater than this constant is refused. A revision equal to it or
                // lower falls through to AttachedReady.
                if (databaseRevision > 0x02000006u)
                {
                    MessageWindow.Show(this, ResourceKeyTypes.CommonMessage_ReceiverNotCompatibleWithApplication);
                    ProgramContext.Current.AddSessionLogEntrySync("Attached PridaNor R2 Receiver not compatible. ReceiverId=" + receiverId + " DatabaseRevision=" + CommonTools.RevisionToString(databaseRevision));
                    // With this state set, the condition above is false on later checks, so the
                    // message and log line appear once per attachment instead of on every check.
                    m_r2ReceiverState = R2ReceiverState.IncompatibleReceiver;
                    return;
                }

                // Set on each check that passes, so it also replaces DownloadingDataFromReceiver
                // or any lower state while the receiver stays compatible.
                m_r2ReceiverState = R2ReceiverState.AttachedReady;
            }
        }

        /// <summary>
        /// Start downloading the attached R2 receiver, or cancel the running download.
        /// </summary>
        private void DoDownloadAttachedR2Receiver(XObject xAttachedR2ReceiverInfo)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Can only work on one of these jobs at a time...
                if (m_backgroundWorker == null)
                {
                    // A worker is created only when none is running. m_backgroundWorker is cleared
                    // in the completion handler's finally block, which limits downloads to one at
                    // a time.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.WorkerSupportsCancellation = true;
                    backgroundWorker.WorkerReportsProgress = true;
                    backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(DownloadR2ReceiverBackgroundWorker_ProgressChanged);
                    backgroundWorker.DoWork += new DoWorkEventHandler(DownloadR2ReceiverBackgroundWorker_DoWork);
                    backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadR2ReceiverBackgroundWorker_RunWorkerCompleted);
                    // The receiver info arrives in DoWork as e.Argument and is read there for its
                    // serial number and instance id.
                    backgroundWorker.RunWorkerAsync(xAttachedR2ReceiverInfo);
                    // Resetting the bar here means a previous download's value does not show
                    // before the first progress report arrives.
                    m_ctrlStatusItemProgress.Value = 0;
                    // Stored after RunWorkerAsync. The completion event is raised back on this UI
                    // thread, so it cannot clear the field before this assignment.
                    m_backgroundWorker = backgroundWorker;
                }
                else
                {
                    // A second call while a download runs only requests cancellation. DoWork
                    // honours it solely at its CancellationPending checkpoints.
                    m_backgroundWorker.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                // Failures while starting go to the status bar and the unhandled-exception
                // message. m_backgroundWorker is left unset if the worker never started.
                DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ex.Message));
                FireMessage("DoShowUnhandledException", (object)ex.Message);
            }
        }

        /// <summary>
        /// The work to connect and download data from a receiver.
        /// </summary>
        /// <param name="sender">the sender param</param>
        /// <param name="e">the e param</param>
        private void DownloadR2ReceiverBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // A report of 0 with no user state reaches the last branch of the progress handler, so
            // the status shows 0%.
            worker.ReportProgress(0);

            // This early checkpoint lets a cancel issued right after start return before the port
            // is touched.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            XmlDocument xReceiver = null;
            bool logsErased = false;
            // This is the XObject passed to RunWorkerAsync by DoDownloadAttachedR2Receiver.
            XObject xAttachedReceiverInfo = e.Argument as XObject;

            // Downloading a receiver is broken into two main concepts:
            //  1: Get the receiver loaded from the explorers...
            //  2: Download the data...
            String serialNumber = xAttachedReceiverInfo.GetAttribute<String>("SerialNumber");
            // The serial number and instance id together select the previously stored receiver, if
            // one exists.
            Guid receiverInstanceId = xAttachedReceiverInfo.GetAttribute<Guid>("ReceiverInstanceId");
            // The API object is disposed when this block ends, including when the connection
            // failure below throws.
            using (API receiverAPI = new API(m_virtualR2Port))
            {
                // If the firmware connection fails, the throw below becomes e.Error in
                // RunWorkerCompleted, whose message is then shown to the user.
                if (receiverAPI.ConnectToFirmware(true))
                {
                    // The receiver is loaded to build up a "PriorDownloadInfo" node to pass along to the downloader,
                    // since the downloader has no concept of a receiver itself.
                    XObject xPriorDownloadInfo = null;
                    // With no stored receiver, xPriorDownloadInfo stays null and the downloader
                    // gets no prior information.
                    XmlDocument xLoadedReceiver = Program.LoadReceiver(serialNumber, receiverInstanceId);
                    if (xLoadedReceiver != null)
                    {
                        // These defaults (block 0, count 0, R2BaseDateTime) are used when the
                        // stored data has no error-log attributes.
                        uint priorLastFixedBlock = 0;
                        uint priorErrorCount = 0;
                        DateTime priorErrorLogTime = R2ReceiverValues.R2BaseDateTime;

                        XObject xLoadedReceiverData = new XObject(xLoadedReceiver.SelectSingleNode("ReceiverDownload/ReceiverData") as XmlElement);
                        priorLastFixedBlock = xLoadedReceiverData.GetAttribute<uint>("LastFixedBlockInDatabase");
                        // The error count and time are read whenever the HasErrorLogInfo attribute
                        // exists, whatever its value.
                        if (xLoadedReceiverData.HasAttribute("HasErrorLogInfo"))
                        {
                            priorErrorCount = xLoadedReceiverData.GetAttribute<uint>("NumberOfErrors");
                            priorErrorLogTime = xLoadedReceiverData.GetAttribute<DateTime>("DateTimeLastError");
                        }

                        xPriorDownloadInfo = new XObject("PriorDownloadInfo");
                        xPriorDownloadInfo.SetAttribute("PriorLastFixedBlock", priorLastFixedBlock);
                        xPriorDownloadInfo.SetAttribute("PriorNumberOfErrors", priorErrorCount);
                        xPriorDownloadInfo.SetAttribute("PriorTimeLastError", priorErrorLogTime);
                    }

                    // The worker is passed in so the downloader can post progress reports. A null
                    // result skips all log handling below.
                    xReceiver = R2ReceiverTools.DownloadReceiver(receiverAPI, worker, xPriorDownloadInfo);
                    if (xReceiver != null)
                    {
                        XObject xReceiverData = new XObject(xReceiver.SelectSingleNode("ReceiverDownload/ReceiverData") as XmlElement);

                        bool isEventLogEmpty = true;
                        bool isErrorLogEmpty = true;
                        bool hasErrorLogInfo = false;

                        xReceiverData.GetAttribute("IsEventLogEmpty", ref isEventLogEmpty);
                        xReceiverData.GetAttribute("IsErrorLogEmpty", ref isErrorLogEmpty);
                        // A missing HasErrorLogInfo attribute counts as false, which allows the
                        // log-erase pass to run.
                        if (xReceiverData.HasAttribute("HasErrorLogInfo"))
                        {
                            hasErrorLogInfo = xReceiverData.GetAttribute<bool>("HasErrorLogInfo");
                        }

                        // Cancelling at this point discards the download entirely, because nothing
                        // has been erased yet.
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        // Although we download the event log and error log and then delete them in one pass, 
                        // it is possible to run part one and delete them in one pass and then part two later and delete them in another pass.
                        if ((!isEventLogEmpty || !isErrorLogEmpty) 
                            && (!hasErrorLogInfo && receiverAPI.ConnectToFirmware(true)))
                        {
                            // Erasing happens only when some log has content, HasErrorLogInfo is
                            // false, and a second firmware connection succeeds. If that reconnect
                            // fails, nothing is erased and the download is still returned.
                            if (!isEventLogEmpty)
                            {
                                ProgramContext.Current.AddSessionLogEntry("Erasing R2 event log.");
                                receiverAPI.EraseEventLog();
                                // From this point on, a cancel no longer discards the result,
                                // because the receiver's event log is already gone.
                                logsErased = true;
                            }

                            // A cancel before any erase leaves the error log intact; it is erased on
                            // a later pass. Once the event log is erased, the pass goes on.
                            if (worker.CancellationPending && !logsErased)
                            {
                                e.Cancel = true;
                                return;
                            }
                            
                            if (!isErrorLogEmpty)
                            {
                                ProgramContext.Current.AddSessionLogEntry("Erasing R2 error log.");
                                receiverAPI.EraseErrorLog();
                                logsErased = true;
                            }
                        }
                    }
                }
                else
                {
                    // The message is looked up from resources and is what the user finally sees
                    // via e.Error.
                    throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_UnableToConnectReceiver));
                }
            }

            // A cancel after erasing keeps the download result, since the receiver logs are
            // already cleared.
            if (worker.CancellationPending && !logsErased)
            {
                // Example: a cancel requested after the event log was erased sets logsErased to
                // true, so this branch is skipped and the download is still returned.
                e.Cancel = true;
                return;
            }

            // This may be null if DownloadReceiver returned null. The completion handler then
            // imports nothing and shows no prompt.
            e.Result = xReceiver;
            // A report of 100 with no user state reaches the progress handler's last branch and
            // shows 100%.
            worker.ReportProgress(100);
            if (xReceiver != null)
            {
                // This status goes through FireMessage because DoWork runs off the UI thread,
                // whereas the UI-thread handlers call DoUpdateStatusMessage directly.
                FireMessage("DoUpdateStatusMessage", Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverProcessing));
            }
        }

        /// <summary>
        /// Ui thread that fires after the worker finishes its job.
        /// </summary>
        /// <param name="sender">The sender param.</param>
        /// <param name="e">The e param.</param>
        private void DownloadR2ReceiverBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Cancellation is tested before errors, so a cancelled run reports only
                // "canceled", even if an error also occurred.
                if (e.Cancelled)
                {
                    DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Canceled)));
                }
                else if (e.Error != null)
                {
                    // The error text is written to the status bar and also shown in a message.
                    DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, e.Error.Message)));
                    FireMessage("DoShowMessage", e.Error.Message);
                }
                else
                {
                    bool importComplete = false;
                    // A result that is not an XmlDocument is ignored without any status change.
                    if (e.Result != null)
                    {
                        XmlDocument newDownloadResult = e.Result as XmlDocument;
                        if (newDownloadResult != null)
                        {
                            DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverProcessing));

                            // Sweet, we got a new receiver downloaded, so we want to store this download in the default location, storing the download id
                            // with the patient information automatically.
                            XObject xReceiverDownload = new XObject(newDownloadResult.DocumentElement);
                            
                            // First, recover the receiver and the receiver_id
                            Guid receiverId = Guid.Empty;
                            string serialNumber = string.Empty;
                            UInt32 receiverNumber = 0;
                            // The receiver number is converted to the serial-number string that is
                            // also used to look up the stored receiver and the patients.
                            R2ReceiverTools.GetUniqueReceiverIdentifierFromDownloadFile(newDownloadResult, out receiverNumber, out receiverId);
                            serialNumber = R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(receiverNumber);

                            // Second, load the existing receiver (if it exists)
                            XmlDocument currentSystemReceiver = Program.LoadReceiver(serialNumber, receiverId);

                            // Third, merge the new receiver download into the current system receiver
                            currentSystemReceiver = R2ReceiverTools.MergeDownloadIntoReceiver(newDownloadResult, currentSystemReceiver);
                            
                            // Fourth, read the database records to determine the lifetime command sequence number... 
                            // In order to get there, we extrac that database...
                            byte[] databaseRecordsBinaryData = R2ReceiverTools.ExtractDatabaseRecordsFromDownloadFile(currentSystemReceiver);
                            // The parsed records come from the merged receiver rather than from
                            // the new download alone, so the patient data below covers all merged
                            // history.
                            R2DatabaseRecordsParser newDatabaseRecords = new R2DatabaseRecordsParser();
                            newDatabaseRecords.Parse(databaseRecordsBinaryData);

                            // Fifth, save all this updated information...
                            Program.SaveReceiverDownload(xReceiverDownload);
                            // The receiver data is saved before the patient association, so it
                            // stays stored even if the association step later fails.
                            Program.SaveReceiver(currentSystemReceiver);

                            // Sixth, what to do with the patient association?
                            List<XPatientContext> foundPatients = Program.ScanForPatientContextFiles(patient => (patient.LastSerialNumber == serialNumber) && (patient.LastDeviceId == receiverId));
                            // Patients are matched on both serial number and device id. No match
                            // creates a patient, one match reuses it, and more than one stops the
                            // import with an error.
                            if (foundPatients.Count == 0 || foundPatients.Count == 1)
                            {
                                // If the downloaded patients display mode code is 'Change' that means the user has previously selected "Ignore Sensors" on a receiver that has collected data.
                                // See F37096, so treat this as ignored data...
                                bool changeSettingsIfNecessaryOnIgnoredSensor = false;
                                // Without a settings record the flag stays false, and the data is
                                // treated normally.
                                if (newDatabaseRecords.LatestSettingsRecord != null)
                                {
                                    changeSettingsIfNecessaryOnIgnoredSensor = newDatabaseRecords.LatestSettingsRecord.DisplayModeCode == (byte)R2DisplayMode.Change;
                                }

                                // The history comes from the merged receiver. Its last entry is
                                // taken as this download when setting LastDownloadId below.
                                List<XObject> downloadHistory = R2ReceiverTools.GetDownloadHistoryList(currentSystemReceiver);
                                XPatientAppData xNewPatientApp = Program.CreateXPatientAppData(newDatabaseRecords.DatabaseRecords, receiverId, changeSettingsIfNecessaryOnIgnoredSensor);

                                XPatientContext patientContext = null;
                                if (foundPatients.Count == 0)
                                {
                                    // There are no patient associations yet, so connect it together...
                                    patientContext = new XPatientContext();
                                    // A new context takes the id of the freshly created app data.
                                    patientContext.ApplyNewPatientId(xNewPatientApp.Id);
                                }
                                else
                                {
                                    // There is only one, no problem, so grab it and use it...
                                    patientContext = foundPatients[0];
                                    // For an existing patient, the new app data is saved under
                                    // that patient's id instead of its own.
                                    xNewPatientApp.Id = patientContext.Id;
                                }

                                // In both cases, we validate that the newly imported receiver becomes the most recent...
                                patientContext.LastDownloadId = downloadHistory.Last().Id;
                                DateTime lastDownloadTimeSpecified = downloadHistory.Last().GetAttribute<DateTime>("DateTimeNowUTC");
                                // SpecifyKind marks the stored time as UTC without shifting its
                                // value.
                                patientContext.LastDownloadTimeStamp = DateTime.SpecifyKind(lastDownloadTimeSpecified, DateTimeKind.Utc);
                                patientContext.LastSerialNumber = serialNumber;
                                patientContext.LastDeviceId = receiverId;
                                patientContext.PatientInformation.SerialNumber = serialNumber;

                                Program.SavePatientAppData(xNewPatientApp);
                                // The app data and the context are saved before the edit dialog,
                                // so cancelling the dialog still leaves the import stored.
                                Program.SavePatientContext(patientContext);

                                // Set before the edit dialog, so the reset prompt appears whether
                                // or not the user confirms the edit.
                                importComplete = true;
                                // The edit dialog opens only for a newly created patient. The
                                // context is saved again, with DateModified, only when the edit
                                // returns true.
                                if (foundPatients.Count == 0 && DoEditPatient(patientContext, true))
                                {
                                    patientContext.DateModified = DateTimeOffset.Now;
                                    Program.SavePatientContext(patientContext);
                                }
                                
                                // The list is refreshed before selecting, so a newly created
                                // patient can be found in ItemsSource.
                                DoRefreshPatientGridList();
                                DoUpdateWindow();

                                // While another modal window is open, the selection is not changed
                                // and the user is told which patient to choose.
                                if (!ComponentDispatcher.IsThreadModal)
                                {
                                    // switch to the main patient...
                                    ObservableCollection<DisplayablePatientContext> allPatients = m_ctrlMainSelectedPatient.ItemsSource as ObservableCollection<DisplayablePatientContext>;
                                    // FirstOrDefault yields null if the patient is not in the
                                    // refreshed list, and the selection then becomes null.
                                    DisplayablePatientContext displayableItem = allPatients.FirstOrDefault(item => item.Id == patientContext.Id);
                                    m_ctrlMainSelectedPatient.SelectedItem = displayableItem;

                                    // Switch to the default chart after download...
                                    DoChangeSelectedMainWindowTab(Program.DefaultChartAfterDownload);
                                }
                                else
                                {
                                    string displayNameOfPatient = Program.CalculatePatientSystemDisplayName(patientContext.PatientInformation);
                                    string warningMessage = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChoosePatientManuallyAfterTaskFormatString1, displayNameOfPatient);
                                    string warningTitle = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChoosePatientManuallyAfterTaskTitle);
                                    MessageWindow.Show(this, warningMessage, warningTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                                }

                                DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, Program.ResourceLookup(ResourceKeyTypes.Common_Finished)));
                            }
                            else if (foundPatients.Count > 1)
                            {
                                // More than one patient matches this receiver, so alert the user and log the error.
                                string errorString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ImportingReceiverFileErrorMultPatientsFormatString1, serialNumber);
                                ProgramContext.Current.AddSessionLogEntry(errorString);
                                FireMessage("DoShowMessage", errorString);
                            }

                            if (importComplete)
                            {
                                // The reset prompt follows only an import that reached the save
                                // step, never the multiple-patient error path.
                                FireMessage("DoPromptForReceiverResetAfterDownload");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ex.Message));
                FireMessage("DoShowUnhandledException", (object)ex.Message);
            }
            finally
            {
                // Clearing the worker field in finally, even after an exception, means the next
                // download request starts a new worker instead of cancelling a finished one.
                m_backgroundWorker = null;
                DoUpdateWindow();
            }
        }

        /// <summary>
        /// Workers progress on the ui thread, used to update the progress bar...
        /// </summary>
        /// <param name="sender">The sender param.</param>
        /// <param name="e">The e param.</param>
        private void DownloadR2ReceiverBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // The cancel button and the progress bar become visible on the first report and
                // stay visible thereafter.
                m_ctrlCancelStatusItem.Visibility = Visibility.Visible;
                m_ctrlStatusItemProgress.Visibility = Visibility.Visible;

                // UserState is either a ProgressEventArgs or an XObject, and which cast succeeds
                // selects the branch below.
                ProgressEventArgs progress = e.UserState as ProgressEventArgs;
                XObject progressInfoObject = e.UserState as XObject;
                // An XObject sent with 0 percent is a state-change message, shown as text with the
                // bar set to 0.
                if (e.ProgressPercentage == 0 && progressInfoObject != null)
                {
                    string stateString = string.Empty;
                    if (progressInfoObject.HasAttribute("DownloadState"))
                    {
                        stateString = progressInfoObject.GetAttribute("DownloadState");
                        // Example: "ReadingEventLog" shows the event-log text. An unknown state is
                        // shown unchanged, and a missing attribute shows empty text.
                        switch (stateString)
                        {
                            case "Connecting":
                                stateString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Connecting);
                                break;
                            case "ReadingSettings":
                                stateString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Settings);
                                break;
                            case "ReadingDatabase":
                                stateString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Database);
                                break;
                            case "ReadingEventLog":
                                stateString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_EventLog);
                                break;
                            case "ReadingErrorLog":
                                stateString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ErrorLog);
                                break;
                            case "ValidatingDatabase":
                                stateString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Validating);
                                break;
                            case "CreatingXmlDownload":
                                stateString = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Saving);
                                break;
                            default:
                                // don't alter the text...
                                break;
                        }
                    }

                    DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, stateString));
                    m_ctrlStatusItemProgress.Value = (double)e.ProgressPercentage;
                }
                else
                {
                    // R2 node progress messages carry their own percentage, all others use the reported one...
                    if (progress != null &&
                        (e.ProgressPercentage == R2ReceiverValues.BackgroundWorkerIdForDatabase ||
                        e.ProgressPercentage == R2ReceiverValues.BackgroundWorkerIdForEventLog ||
                        e.ProgressPercentage == R2ReceiverValues.BackgroundWorkerIdForErrorLog))
                    {
                        // In this branch ProgressPercentage is a node id and the real percent is
                        // progress.Percentage. Standby is prevented only in RoutingState at
                        // multiples of 10, such as 0, 10 and up to 100.
                        if (progress.State != ProgressEventArgs.ProgressState.InitiatingState && progress.State == ProgressEventArgs.ProgressState.RoutingState && progress.Percentage % 10 == 0)
                        { 
                            R2ReceiverTools.PreventStandby();
                        }
                        string nodeText = string.Empty;
                        if (e.ProgressPercentage == R2ReceiverValues.BackgroundWorkerIdForDatabase)
                        {
                            nodeText = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Database);
                        }

                        if (e.ProgressPercentage == R2ReceiverValues.BackgroundWorkerIdForEventLog)
                        {
                            nodeText = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_EventLog);
                        }

                        if (e.ProgressPercentage == R2ReceiverValues.BackgroundWorkerIdForErrorLog)
                        {
                            nodeText = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ErrorLog);
                        }

                        // Example: a Percentage of 45 becomes 0.45, which "P0" formats as a whole
                        // percent such as 45%.
                        double percentSoFar = progress.Percentage / 100.0;
                        DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, nodeText + " " + percentSoFar.ToString("P0")));
                        m_ctrlStatusItemProgress.Value = (double)progress.Percentage;
                    }
                    else
                    {
                        // Reports with no recognised state use the reported value directly. For
                        // example, DoWork's final 100 shows as 100%.
                        double percentSoFar = e.ProgressPercentage / 100.0;
                        DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, percentSoFar.ToString("P0")));
                        m_ctrlStatusItemProgress.Value = (double)e.ProgressPercentage;
                    }
                }
            }
            catch (Exception ex)
            {
                // Progress failures only update the status text. No dialog is shown and the worker
                // keeps running.
                DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ex.Message));
            }
        }
    }
}
