using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using Pridanor;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.R2Receiver;
using Pridanor.ReceiverApi;
using System.ComponentModel;
using System.Threading;
using System.Collections.ObjectModel;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : System.Windows.Window
    {
        //-------------------------------------------------------------------------------------
        #region Window Event Handlers
        //-------------------------------------------------------------------------------------

        private void m_idleUpdateTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread via the dispatcher timer. The body disables the timer for the
            // duration of one scan and the outer finally always re-enables it, so a slow scan or a
            // modal dialog shown from inside it cannot cause a second tick to re-enter this
            // handler.
            try
            {
                if (m_idleUpdateTimer != null && m_idleUpdateTimer.IsEnabled)
                {
                    m_idleUpdateTimer.IsEnabled = false;

                    // The ready flag acts as a second re-entrancy guard around the receiver
                    // context. It is cleared before any scan work and restored in the inner
                    // finally, so an exception thrown while scanning still leaves the context
                    // usable on the next tick.
                    if (m_currentReceiversContextReady)
                    {
                        try
                        {
                            m_currentReceiversContextReady = false;

                            if (!ComponentDispatcher.IsThreadModal                      // Do not do when a modal dialog is open.
                                && m_didAcceptLicenseAgreement                          // Do not do until a license agreement has been accepted.
                                && m_isReadyToScanDeviceList                            // Do not do until the form is ready to scan.
                                && m_backgroundWorker == null                           // Do not do if we are uploading or downloading anything.
                                )
                            {
                                // Method 1:  Checking the USB-HID Receiver Registry.

                                this.DoCheckForG4Receivers();

                                // Method 2:  Checking the USB-VCP Receiver Registry.

                                this.DoCheckForR2Receiver();

                                // Did we detect a state change that requires a regeneration of the receiver status list Id?

                                if (m_currentReceiversContext.ContextId != m_currentReceiversContextId)
                                {
                                    // Update our cached Id for the associated status  list.

                                    m_currentReceiversContextId = m_currentReceiversContext.ContextId;

                                    // If we lost all the receivers...

                                    if (m_currentReceiversContext.Count == 0)
                                    {
                                        // Display a message to the UI.

                                        m_ctrlReceiverMessage.Content = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_NoReceiverAttached);

                                        // Update the toolbar to reflect there are no receivers to show.

                                        this.DoUpdateStatusMessage(string.Empty);
                                    }
                                    else if (m_currentReceiversContext.Count > 1)
                                    {
                                        // Display a message to the UI.

                                        m_ctrlReceiverMessage.Content = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_ErrorMultipleReceiversAttachedFormatString1, m_currentReceiversContext.Count);

                                        // Update the toolbar to reflect there are no receivers to show.

                                        this.DoUpdateStatusMessage(string.Empty);
                                    }
                                    else
                                    {
                                        // Get a readable serial number.

                                        string serial_number = m_currentReceiversContext.SerialNumber;

                                        // A single receiver can be counted before its serial
                                        // number has been read. In that case no download is
                                        // queued, and because the context id is already cached, no
                                        // download is queued on a later tick until the context id
                                        // changes again.
                                        if (serial_number.IsNotNullOrEmpty())
                                        {
                                            // Display a message to the UI.

                                            m_ctrlReceiverMessage.Content = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_ReceiverSNAttachedFormatString1, m_currentReceiversContext.SerialNumber);

                                            // Add a sequence to the serial port peer request queue to automatically read the data
                                            // from this unique receiver.

                                            FireMessage("DoDownloadAttachedReceiver");
                                        }
                                    }

                                    // Update the windows state for any changes that were made.

                                    this.DoUpdateWindow();
                                }

                            }
                        }
                        finally
                        {
                            // This must run even when a scan throws. Otherwise every later tick
                            // would skip the scan and receiver detection would stop for the rest
                            // of the session.
                            m_currentReceiversContextReady = true;
                        }
                    }
                }
            }
            catch (Exception ErrorMessage)
            {
                // Log the error for later review.

                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ErrorMessage.ToString()));

                // Show a nasty dialog ...

                FireMessage("DoShowUnhandledException", ErrorMessage.Message);
            }
            finally
            {
                // The timer is re-enabled unconditionally, even after an exception has been logged
                // and reported, so detection keeps polling after a failure.
                if (m_idleUpdateTimer != null) m_idleUpdateTimer.IsEnabled = true;
            }
        }

        #endregion

        //-------------------------------------------------------------------------------------
        #region Gen5 Receiver Detection Routines
        //-------------------------------------------------------------------------------------

        private void DoCheckForG4Receivers()
        {
            // Detection compares the live registry list with the cached list by position. Matching
            // entries must therefore come back in the same order on every call, which the
            // serial-number-then-path comparison below depends on.
            List<DeviceRegistryInfo> AttachedDeviceList = GlobalReceiverRegistryTools.GetAttachedGlobalReceiverDeviceList();

            // Whenever registry list changes sizes, i.e. someone plugged in/out a receiver...

            if (AttachedDeviceList.Count != m_currentReceiversContext.AttachedG4Receivers.Count)
            {
                // Replacing the list and issuing a new context id is what signals the timer
                // handler to refresh the receiver message and possibly start a download. A change
                // that does not generate a new id is invisible to the UI.
                m_currentReceiversContext.AttachedG4Receivers = AttachedDeviceList;

                m_currentReceiversContext.ContextId = Guid.NewGuid();

                // Only a lone receiver is probed. With several attached, the tick handler reports
                // a multiple-receivers error and never downloads, so probing them would be wasted
                // port traffic.
                if (1 == m_currentReceiversContext.AttachedG4Receivers.Count)
                {
                    // We have only a single receiver, so 
                    // process it to finish its reconnect.

                    this.DoProcessAttachedDevice(m_currentReceiversContext.AttachedG4Receivers[0]);
                }
            }
            else if (AttachedDeviceList.Count > 0)
            {
                // Determine if the serial numbers of the receivers are the same or different.  If different,
                // then regenerate the context id.  Pass through if they are the same ...

                for (int i = 0; i < AttachedDeviceList.Count; i++)
                {
                    // Both lists have the same count here, so indexing the cached list with the
                    // live index cannot go out of range. CompareTo returning nonzero means the
                    // serial number or the path differs at that position.
                    if (0 != AttachedDeviceList[i].CompareTo(m_currentReceiversContext.AttachedG4Receivers[i]))        // Sorts by serial number, then by path data member.
                    {
                        // Found a case where the serial numbers (or paths) differ between 
                        // the receivers in the current list and the live list.  Force a
                        // state change to avoid unintentional state change errors ...

                        m_currentReceiversContext.AttachedG4Receivers = AttachedDeviceList;

                        m_currentReceiversContext.ContextId = Guid.NewGuid();

                        if (1 == m_currentReceiversContext.AttachedG4Receivers.Count)
                        {
                            // We have only a single receiver, so 
                            // process it to finish its reconnect.

                            this.DoProcessAttachedDevice(m_currentReceiversContext.AttachedG4Receivers[0]);
                        }

                        // A single mismatch is enough to replace the whole list and raise one new
                        // context id. Continuing the loop would only generate further ids for the
                        // same change.
                        break;
                    }
                }
            }
            else if (m_currentReceiversContext.AttachedG4Receivers.Count > 0)
            {
                // Reset to our empty state ...

                m_currentReceiversContext.AttachedG4Receivers = new List<DeviceRegistryInfo>();

                // When all receivers are unplugged, the cached list is reset and a new id is
                // issued. This makes the tick handler show the no-receiver message once rather
                // than on every tick.
                m_currentReceiversContext.ContextId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Opens the receiver once when it is plugged in and caches its serial number and blind
        /// mode in device.Tag. The tag is set to null when the port never answers, so stale info
        /// from an earlier plug-in does not survive. Exceptions are reported rather than rethrown,
        /// so a bad device cannot stop the scan.
        /// </summary>
        private void DoProcessAttachedDevice(DeviceRegistryInfo device)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (device != null)
                {
                    // Wait for the port to show ready for receiver traffic ...

                    bool IsReady = ReceiverApi.ReceiverApi.IsReceiverOnPort(device.PortNumber);

                    // The port can take a moment to answer after plug-in. This gives one initial
                    // probe plus up to six retries 500 ms apart, about 3 s in all, and it blocks
                    // the UI thread for that time.
                    for (int i = 6; !IsReady && i > 0; i--)
                    {
                        Thread.Sleep(500);

                        IsReady = ReceiverApi.ReceiverApi.IsReceiverOnPort(device.PortNumber);
                    }

                    ReceiverApi.UsbComPort port = null;

                    if (IsReady)
                    {
                        // Setup a pointer to a UsbComPort object that we can pass to
                        // the ReceiverApi methods ...

                        port = ReceiverApi.UsbComPort.LookupPort(device.PortNumber);
                    }

                    if (port != null)
                    {
                        // At this point, we have connected to the receiver.  Use this time
                        // to harvest some initial read-only data from the receiver to
                        // cache locally for performance reasons.  It is ASSUMED that these
                        // data items will not change during the course of using this 
                        // specific receiver.

                        using (ReceiverApi.ReceiverApi receiver = new ReceiverApi.ReceiverApi(port))
                        {
                            // The connection and API version check must both succeed before
                            // anything is read. If either throws, the catch below reports the
                            // error and device.Tag is left unchanged.
                            receiver.Connect();

                            receiver.VerifyApiVersion();

                            string serial_number = receiver.ReadReceiverSerialNumber();

                            var mode = receiver.ReadBlindMode();

                            var tag = new XObject("ReceiverInfo");

                            tag.SetAttribute("SerialNumber", serial_number);

                            tag.SetAttribute("BlindMode", mode.ToString());

                            device.Tag = tag;
                        }
                    }
                    else
                    {
                        // We found a serial port with a bad USB-HID peripheral device
                        // attached to it.  The receiver registry isn't self-describing
                        // enough to tell us that the current port<->path assocation 
                        // is incorrect, so there's not a whole lot we can do at this point.
                        // Tell the user that something's funky.

                        m_ctrlReceiverMessage.Content = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_AttachedReceiverNotResponding);

                        // Clearing the tag lets later code tell a non-responding port apart from
                        // one whose receiver info was read.
                        device.Tag = null;
                    }
                }
            }
            catch (System.Exception ErrorMessage)
            {
                // Log the error for later review.

                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ErrorMessage.ToString()));

                // Show a nasty dialog ...

                FireMessage("DoShowUnhandledException", ErrorMessage.Message);
            }
        }

        /// <summary>
        /// This method is intended to run when there is a single receiver attached.
        /// </summary>
        private void DoDownloadAttachedReceiver()
        {
            // Queued from the timer when exactly one receiver was seen. The count is checked again
            // because the receiver set may have changed before this message was handled. An R2
            // receiver takes precedence over a G4 registry entry.
            if (m_currentReceiversContext != null && m_currentReceiversContext.Count == 1)
            {
                if (m_currentReceiversContext.AttachedR2Receiver != null)
                {
                    this.DoDownloadAttachedR2Receiver(m_currentReceiversContext.AttachedR2Receiver);
                }
                else if (m_currentReceiversContext.AttachedG4Receivers.Count == 1
                    && m_currentReceiversContext.AttachedG4Receivers[0] != null)
                {
                    this.DoDownloadAttachedG4Device(m_currentReceiversContext.AttachedG4Receivers[0]);
                }

                DoUpdateWindow();
            }
        }

        /// <summary>
        /// Serves as both start and cancel. With no worker running it starts one; with one already
        /// running, the same call requests cancellation instead. m_backgroundWorker is the lock
        /// that also keeps the timer from scanning until RunWorkerCompleted clears it.
        /// </summary>
        private void DoDownloadAttachedG4Device(DeviceRegistryInfo device)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (m_backgroundWorker == null)
                {
                    // Setup the BackgroundWorker.

                    BackgroundWorker worker = new BackgroundWorker();

                    worker.WorkerSupportsCancellation = true;

                    worker.WorkerReportsProgress = true;

                    worker.ProgressChanged += new ProgressChangedEventHandler(DownloadG4ReceiverBackgroundWorker_ProgressChanged);

                    worker.DoWork += new DoWorkEventHandler(DownloadG4ReceiverBackgroundWorker_DoWork);

                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadG4ReceiverBackgroundWorker_RunWorkerCompleted);

                    // Start the operation.

                    worker.RunWorkerAsync(device);

                    // Reset the progress control.

                    m_ctrlStatusItemProgress.Value = 0;

                    // The worker field is assigned only after RunWorkerAsync has been called. If
                    // the start throws, the field stays null and another download can still be
                    // attempted.
                    m_backgroundWorker = worker;
                }
                else
                {
                    // Send a cancel signal to our background worker thread.

                    m_backgroundWorker.CancelAsync();
                }
            }
            catch (Exception ErrorMessage)
            {
                this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ErrorMessage.Message));

                // Show a nasty dialog ...

                this.FireMessage("DoShowUnhandledException", ErrorMessage.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread, so it must not touch window controls. Progress is reported on a
        /// 0–1000 scale; the ProgressChanged handler divides by 10 to get a percentage. Any
        /// exception thrown here reaches RunWorkerCompleted through e.Error.
        /// </summary>
        private void DownloadG4ReceiverBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Force the progress bar to display visibly.

            worker.ReportProgress(0);

            // Cancellation pending check.

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                // Cancellation is checked only before the receiver is opened and after the
                // download returns. A cancel request made during the transfer takes effect only
                // once DownloadReceiver returns.
                return;
            }

            // Setup a temporary storage area for the download.

            XmlDocument download_xml = null;

            Guid receiver_id = System.Guid.Empty;
            string serial_number = string.Empty;

            // Cast our argument to a Pridanor.ReceiverApi.DeviceRegistryInfo object, which may be NULL.

            DeviceRegistryInfo device = (e.Argument as DeviceRegistryInfo);

            // device is dereferenced without a null check. The caller only passes a non-null
            // registry entry.
            ReceiverApi.UsbComPort port = ReceiverApi.ReceiverApi.FindPortWithReceiver(device.PortNumber);

            using (ReceiverApi.ReceiverApi receiver = new ReceiverApi.ReceiverApi(port))
            {
                // Intitialize our connection to the receiver.

                receiver.Connect();

                receiver.VerifyApiVersion();

                // A receiver with no PC parameters is given a fresh random receiver id. That id,
                // together with the serial number, is the key for the stored receiver record and
                // for matching patients, so writing a new id starts a new record for this
                // receiver.
                if (receiver.HasPcParameters() == false)
                {
                    XPCParameterRecord pc_parameter_record = new XPCParameterRecord();
                    pc_parameter_record.ReceiverId = System.Guid.NewGuid();
                    pc_parameter_record.DateTimeCreated = System.DateTimeOffset.Now;

                    receiver.WritePcParameters(pc_parameter_record.FullOuterXml());
                }

                // The id is read back rather than taken from the record just written, so a
                // receiver that already had parameters keeps its existing id.
                receiver_id = receiver.ReadPcParameters().Parameters.ReceiverId;

                serial_number = receiver.ReadReceiverSerialNumber();

                // Both parts of the identity key are required. Without them, the download could
                // not be merged into, or matched against, any stored record.
                if (receiver_id == Guid.Empty || string.IsNullOrEmpty(serial_number))
                {
                    throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_AttachedReceiverMissingProperId));
                }

                // Construct some specific arguments to our API call ...

                // Case 1:  We have a known receiver, so download only the deltas of what we have plus what they
                //          have.

                List<KeyValuePair<ReceiverRecordType, XPageHeader>> db_headers = null;

                // Passing the stored page headers lets the helper fetch only pages newer than the
                // ones already held. A null value, for a receiver never seen before, requests a
                // full download.
                XmlDocument x_receiver_download = Program.LoadReceiver(serial_number, receiver_id);
                if (x_receiver_download != null)
                {
                    db_headers = DownloadReceiverHelper.GetPageHeadersFromDownload(x_receiver_download.DocumentElement);
                }

                // Action ...

                var filter_mask = ReceiverValues.MatchAnythingReceiverRecordTypeFlags;

                // The worker is passed in so the helper can report progress and check for
                // cancellation during long transfers.
                download_xml = DownloadReceiverHelper.DownloadReceiver(receiver, filter_mask, db_headers, worker);
            }

            // Cancellation pending check.

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            // Optionally, determine if any new data was received and merge it into the "master
            // receiver record" for later retrieval and examination.  Return it as our result object ...

            e.Result = download_xml;

            // Clear the progress control.

            worker.ReportProgress(1000);
        }

        /// <summary>
        /// Runs on the UI thread. It is reached on success, on cancellation and on any exception
        /// thrown in DoWork. The finally block always clears m_backgroundWorker, so scanning and
        /// new downloads are never permanently blocked after a failure.
        /// </summary>
        private void DownloadG4ReceiverBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // NOTE: This method is an event handler of the background worker process; however,
            //       it is executed on this thread by that infrastructure.  Therefore it is
            //       reasonable and safe for whatever needs updating in the window itself ...

            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Cancelled is checked before Error. On a cancelled worker, reading Result would
                // throw, so neither Result nor Error is read on this path.
                if (e.Cancelled == true)
                {
                    this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Canceled)));
                }
                else if (e.Error != null)
                {
                    // Display a message.

                    this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, e.Error.Message)));

                    // Also, display a nasty dialog box ...

                    FireMessage("DoShowMessage", e.Error.Message);
                }
                else
                {
                    bool new_data_was_downloaded_and_merged = false;

                    if (e.Result != null)
                    {
                        XmlDocument download_xml = e.Result as XmlDocument;
                        if (download_xml != null)
                        {
                            XObject x_result = new XObject(download_xml.DocumentElement);

                            Guid receiver_id = System.Guid.Empty;
                            string serial_number = string.Empty;
                            // The identity is re-read from the downloaded XML rather than passed
                            // along from DoWork. The merge target and patient matching therefore
                            // follow whatever receiver the data actually came from.
                            DownloadReceiverHelper.GetUniqueReceiverIdentifierFromDownloadFile(download_xml, out serial_number, out receiver_id);

                            XmlDocument x_receiver_download = Program.LoadReceiver(serial_number, receiver_id);

                            int page_count = DownloadReceiverHelper.GetPageCount(download_xml);

                            var download_blind_mode = DownloadReceiverHelper.GetBlindMode(download_xml);
                            // A receiver with no stored record counts as blind mode "empty". Any
                            // reported mode then differs from it, so a first download is always
                            // merged even with zero pages.
                            var db_blind_mode = x_receiver_download == null ? string.Empty : DownloadReceiverHelper.GetBlindMode(x_receiver_download);

                            // Update the UI ...

                            if (page_count > 0 || download_blind_mode != db_blind_mode)
                            {
                                // Display a message.

                                this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverProcessing));

                                // Merge the new receiver data into the old receiver data.

                                x_receiver_download = DownloadReceiverHelper.MergeDownloadIntoReceiver(download_xml, x_receiver_download);

                                // Validate the receiver ...

                                ReceiverDatabaseRecordsParser r = new ReceiverDatabaseRecordsParser();

                                // The merged record is parsed before anything is saved. A parse
                                // exception skips both saves and the patient update, and the catch
                                // below reports it.
                                r.Parse(x_receiver_download);

                                // Save the file as a new something to our application data directory tagged with 
                                // the USB-HID peripheral serial number.

                                new_data_was_downloaded_and_merged = true;

                                // The raw download is saved before the merged receiver record. If
                                // the second save fails, the download file still exists.
                                Program.SaveReceiverDownload(x_result);
                                Program.SaveReceiver(x_receiver_download);

                                // Scan for receiver download files that have the same peripheral serial number and 
                                // re-synchronize their group of RE rolled up, factory and user events accordingly.

                                Predicate<XPatientContext> filter = delegate(XPatientContext patient)
                                {
                                    // Patients are matched on the serial number and receiver id
                                    // together, so two receivers sharing a serial number but with
                                    // different PC-parameter ids count as different devices.
                                    return patient.LastSerialNumber == serial_number
                                        && patient.LastDeviceId == receiver_id;
                                };

                                List<XPatientContext> patient_list = Program.ScanForPatientContextFiles(filter);

                                // Check to see if there is more than 1 patient matching.

                                if (patient_list.Count == 0
                                    || patient_list.Count == 1)
                                {
                                    // Create a new patient app data before saving the receiver ...

                                    XPatientAppData x_patient_app_data = Program.CreateXPatientAppData(r, receiver_id, download_blind_mode == BlindedModeType.Blinded.ToString());

                                    // If the patient context doesn't exist, create one patient context for
                                    // this new batch of patient app data.

                                    XPatientContext x_patient_context = null;
                                    // With no match, a new patient context takes its id from the
                                    // new app data. With one match, the existing patient id is
                                    // reused, so repeated downloads accumulate under one patient.
                                    if (patient_list.Count == 0)
                                    {
                                        // Setup the new patient.

                                        x_patient_context = new XPatientContext();

                                        x_patient_context.ApplyNewPatientId(x_patient_app_data.Id);
                                    }
                                    else
                                    {
                                        // We didn't need to create it, so just grab the existing one.

                                        x_patient_context = patient_list[0];

                                        // If we edit the user information, save with this patient id.

                                        x_patient_app_data.Id = x_patient_context.Id;
                                    }

                                    // The last-download fields and device key are refreshed on
                                    // every merge. The filter above relies on them to find this
                                    // patient on the next download.
                                    x_patient_context.LastDownloadId = x_result.Id;
                                    x_patient_context.LastDownloadTimeStamp = x_result.GetAttribute<DateTimeOffset>("DateTimeCreated");

                                    x_patient_context.LastSerialNumber = serial_number;
                                    x_patient_context.LastDeviceId = receiver_id;

                                    // Wire this thing up ...

                                    x_patient_context.PatientInformation.SerialNumber = serial_number;

                                    // App data is saved before the context that refers to it.
                                    Program.SavePatientAppData(x_patient_app_data);

                                    Program.SavePatientContext(x_patient_context);

                                    // Auto-popup the Patient Information dialog box if someone doesn't already have this
                                    // receiver linked into their patient record.

                                    if (patient_list.Count == 0)
                                    {
                                        // Only a newly created patient gets the edit dialog. The
                                        // context is saved a second time, with a new modified
                                        // date, only if the dialog reports a change.
                                        if (DoEditPatient(x_patient_context, true))
                                        {
                                            x_patient_context.DateModified = DateTimeOffset.Now;
                                            Program.SavePatientContext(x_patient_context);
                                        }
                                    }

                                    // Update the patient list in the listview ...

                                    this.DoRefreshPatientGridList();

                                    // Force an update of the various available display controls ...

                                    this.DoUpdateWindow();

                                    // Check to see if we are in a position where the selection can be
                                    // changed, i.e. no modal window is shown.

                                    if (!ComponentDispatcher.IsThreadModal)
                                    {
                                        // Change the selected patient display to ...

                                        DisplayablePatientContext dpc =
                                            (m_ctrlMainSelectedPatient.ItemsSource
                                            as ObservableCollection<DisplayablePatientContext>).FirstOrDefault(item => item.Id == x_patient_context.Id);

                                        // The grid list was refreshed just above, so the new
                                        // patient should be present. FirstOrDefault yields null if
                                        // it is not, which clears the selection.
                                        m_ctrlMainSelectedPatient.SelectedItem = dpc;

                                        // Force the selection of the first default tab ...

                                        DoChangeSelectedMainWindowTab(Program.DefaultChartAfterDownload);
                                    }
                                    else
                                    {
                                        // If a modal dialog is open, then instruct the user to set the
                                        // patient selection manually.

                                        string patient_name = Program.CalculatePatientSystemDisplayName(x_patient_context.PatientInformation);

                                        // Changing the selection while a modal dialog is open is
                                        // avoided, so the user is told which patient to pick
                                        // instead.
                                        string format1 = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChoosePatientManuallyAfterTaskFormatString1, patient_name);

                                        string title = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChoosePatientManuallyAfterTaskTitle);

                                        MessageWindow.Show(this, format1, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }

                                    // Display a finished message.

                                    DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, Program.ResourceLookup(ResourceKeyTypes.Common_Finished)));
                                }
                                else if (patient_list.Count > 1)
                                {
                                    // With several patients linked to this receiver, the data is
                                    // still saved but linked to none of them. The user has to
                                    // resolve the duplicates by hand.
                                    string msg = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverErrorMultPatientsFormatString1, serial_number);

                                    ProgramContext.Current.AddSessionLogEntry(msg);

                                    this.DoUpdateStatusMessage(msg);

                                    // Also, display a nasty dialog box ...

                                    FireMessage("DoShowMessage", msg);
                                }
                            }
                            else
                            {
                                // Display a message.

                                this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverNoNewInfo));

                                // Check to see if we can do this.

                                if (!ComponentDispatcher.IsThreadModal)
                                {
                                    // It is not a little odd that this is being done in this manner; however,
                                    // eventually the software state will become aligned with the hardware
                                    // state ...

                                    Predicate<XPatientContext> filter = delegate(XPatientContext patient)
                                    {
                                        // Nothing was merged, so the same identity filter only
                                        // reselects the already-linked patient to keep the display
                                        // in step with the attached device.
                                        return patient.LastSerialNumber == serial_number
                                            && patient.LastDeviceId == receiver_id;
                                    };

                                    List<XPatientContext> patient_list = Program.ScanForPatientContextFiles(filter);

                                    // We cannot show the selected patient if there are multiple patients
                                    // with the same serial number attached to the cache ...

                                    if (1 == patient_list.Count)
                                    {
                                        // Change the selected patient display to ...

                                        DisplayablePatientContext dpc =
                                            (m_ctrlMainSelectedPatient.ItemsSource
                                            as ObservableCollection<DisplayablePatientContext>).FirstOrDefault(item => item.Id == patient_list[0].Id);

                                        m_ctrlMainSelectedPatient.SelectedItem = dpc;

                                        // Force the selection of the first default tab ...

                                        DoChangeSelectedMainWindowTab(Program.DefaultChartAfterDownload);
                                    }
                                }
                            }

                            // Display a message telling the user to go update their receiver.

                            if (new_data_was_downloaded_and_merged == true)
                            {
                                // The reset prompt is shown only when data was actually merged, so
                                // a download with no new pages does not ask for a reset.
                                FireMessage("DoPromptForReceiverResetAfterDownload");
                            }
                        }
                    }
                }
            }
            catch (Exception ErrorMessage)
            {
                this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ErrorMessage.Message));

                // Show a nasty dialog ...

                this.FireMessage("DoShowUnhandledException", ErrorMessage.Message);
            }
            finally
            {
                // Regardless of our success or failure, release this lock ...

                m_backgroundWorker = null;

                // Force an update of the various available display controls ...

                this.DoUpdateWindow();
            }
        }

        /// <summary>
        /// Runs on the UI thread. Example: ProgressPercentage 250 becomes 250/10/100 = 0.25, which
        /// displays as "25.0%" and sets the bar to 25; the final report of 1000 gives 100%.
        /// </summary>
        private void DownloadG4ReceiverBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // NOTE: This method is an event handler of the background worker process; however,
            //       it is executed on this thread by that infrastructure.  Therefore it is
            //       reasonable and safe for whatever needs updating in the window itself ...

            try
            {
                m_ctrlCancelStatusItem.Visibility = System.Windows.Visibility.Visible;

                m_ctrlStatusItemProgress.Visibility = System.Windows.Visibility.Visible;

                // Update the progress bar with the latest number value.

                double progress_vector = ((((double)e.ProgressPercentage / 10.0) / 100));

                this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ReadingAttachedReceiverMessageFormatString1, progress_vector.ToString("P1")));

                m_ctrlStatusItemProgress.Value = System.Convert.ToInt32(progress_vector * 100.0);
            }
            catch (Exception ErrorMessage)
            {
                this.DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ErrorMessage.Message));
            }
        }

        #endregion

        //-------------------------------------------------------------------------------------
        #region Gen4 Receiver Detection Routines
        //-------------------------------------------------------------------------------------

        private void DoCheckForR2VcpDriver()
        {
            // Checks the USB serial driver and offers to remove an older package or install the
            // bundled one. m_isReadyToScanDeviceList is set only when the driver is found or an
            // install was launched. Until then the timer never scans for receivers.
            Pridanor.Common.ProgramContext.Current.AddSessionLogEntry("R2 VCP Driver Check ... START.");

            // Is the driver installed?  (Or are we checking for our "anytime" options?)

            bool IsDriverInstalled = false;
            string VirtualComDriverVersion = string.Empty;
            bool IsCp2101DriverInstalled = false;

            // Create a temporary directory for the mini-installer.

            var task_directory = @"SiLabs 6.30 VCP Driver";

            // The installer is extracted to a fixed folder under the user temp path. It is
            // re-extracted on each check where the driver is missing, and its presence decides
            // which prompts are offered.
            var installer_dir = System.IO.Path.Combine(
                                    System.IO.Path.GetTempPath(), task_directory);

            string installer_path = System.IO.Path.Combine(installer_dir, "CP210xVCPInstaller.exe");

            // Determine if we are a member of the Administrators group or "Server Operators" group, i.e. we are
            // running under a Right-Click --> Run As Administrator.

            bool isAdmin = CommonTools.IsRoleMember(CommonTools.GetBuiltInAdminstratorsGroupName());

            // Determine if we have unfettered access after tripping the UAC ...

            bool runAsAdmin = CommonTools.IsUserReallyInAdminGroup();

            // Step 0 -- Extract Data
            if (R2ReceiverTools.GetVirtualComDriverInfo(out IsDriverInstalled, out VirtualComDriverVersion, out IsCp2101DriverInstalled))
            {
                // The bundled installer is extracted only when something is missing. If driver
                // info cannot be read, nothing is extracted, and the later checks see whichever
                // installer file already exists.
                if (!IsDriverInstalled || !IsCp2101DriverInstalled)
                {
                    System.IO.DirectoryInfo mini_installer_directory = new System.IO.DirectoryInfo(installer_dir);

                    R2ReceiverTools.UnzipVirtualComDriver(mini_installer_directory);
                }
            }


            System.IO.FileInfo mini_installer = new System.IO.FileInfo(installer_path);

            // Step 1 -- Is Driver Installed?
            if (R2ReceiverTools.GetVirtualComDriverInfo(out IsDriverInstalled, out VirtualComDriverVersion, out IsCp2101DriverInstalled))
            {
                // Driver info is read again after extraction. A driver that is installed but not
                // the CP2101 package is treated as an old driver to remove before installing.
                if (IsDriverInstalled && IsCp2101DriverInstalled == false)
                {
                    MessageBoxResult result = MessageBoxResult.None;

                    // Step 2:  Prompt to Delete Driver

                    if (isAdmin || runAsAdmin)
                    {
                        if (mini_installer.Exists)
                        {
                            result = MessageWindow.Show(
                                this,
                                Program.ResourceLookup(ResourceKeyTypes.Program_UninstallOldDriver),
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverUpdateRecommended),
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Question);
                        }
                        else
                        {
                            MessageWindow.Show(
                                this,
                                Program.ResourceLookup(ResourceKeyTypes.Program_ContactPridaNorSupportToUninstallOldDriver),
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverUpdateRecommended));
                        }
                    }
                    else
                    {
                        if (mini_installer.Exists)
                        {
                            MessageWindow.Show(
                                this,
                                Program.ResourceLookup(ResourceKeyTypes.Program_UninstallOldDriverAdminRightsRequired) + Environment.NewLine + Program.ResourceLookup(ResourceKeyTypes.Program_WindowsVistaRunAsAdministrator),
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverUpdateRecommended));
                        }
                        else
                        {
                            MessageWindow.Show(
                                this,
                                Program.ResourceLookup(ResourceKeyTypes.Program_ContactPridaNorSupportToUninstallOldDriver),
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverUpdateRecommended));
                        }
                    }

                    // Step 3:  If YES, launch driver UN-installer.

                    if (result == MessageBoxResult.OK)
                    {
                        if (isAdmin || runAsAdmin)
                        {
                            // Find the UN-installer and launch it.

                            if (mini_installer.Exists)
                            {
                                string uninstall_type = string.Empty;

                                // An empty uninstall type and path mean the registry gave no
                                // uninstall command, which triggers the fallback search below.
                                string uninstall_path =
                                    R2ReceiverTools.GetVirtualComDriverUninstallString(out uninstall_type);

                                // Work around the case where the install updates the Version value, but
                                // doesn't write the driver package uninstall string.  Check for known
                                // locations and values and force the default uninstall string in these 
                                // cases.

                                if (uninstall_type == string.Empty
                                    && uninstall_path == string.Empty)
                                {
                                    System.IO.FileInfo cp2101_uninstaller =
                                        new System.IO.FileInfo(
                                            @"C:\Windows\System32\uninstall.ini");

                                    // The fallback is used only when the ini file names a SLABCOMM
                                    // entry. Any other uninstall.ini in System32 is ignored.
                                    if (cp2101_uninstaller.Exists)
                                    {
                                        bool verified_cp2101_uninstaller = false;

                                        using (System.IO.StreamReader reader = cp2101_uninstaller.OpenText())
                                        {
                                            string cur = reader.ReadLine();

                                            while (cur != null)
                                            {
                                                // At present, it appears the installer is pretty specific
                                                // with respect to driver identification, i.e. the data
                                                // for the receiver driver and the data for the CP-2101
                                                // drivers are similiar enough that "startwith" works ...

                                                if (cur.StartsWith(@"SLABCOMM"))
                                                {
                                                    verified_cp2101_uninstaller = true;
                                                    break;
                                                }

                                                cur = reader.ReadLine();
                                            }
                                        }

                                        if (verified_cp2101_uninstaller)
                                        {
                                            uninstall_type = "CP2101";

                                            uninstall_path =
                                                @"C:\Windows\System32\uninstall.exe C:\Windows\System32\uninstall.ini";
                                        }
                                    }
                                }

                                // The command is split at the first space into executable and
                                // arguments, so a path containing spaces in the executable name
                                // would be split at the wrong place.
                                if (uninstall_type.StartsWith("CP2101")
                                    && !string.IsNullOrEmpty(uninstall_path))
                                {
                                    Process process = new Process();

                                    string[] split = uninstall_path.Split(" ".ToCharArray(), 2);

                                    if (split != null && split.Length == 2)
                                    {
                                        process.StartInfo.FileName = split[0];
                                        process.StartInfo.Arguments = split[1];

                                        // The runas verb is used only for a user who can elevate
                                        // but is not running elevated. An elevated process starts
                                        // the uninstaller directly.
                                        if (!isAdmin)
                                        {
                                            if (runAsAdmin)
                                            {
                                                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry("R2 VCP Driver Check ... Launching driver uninstaller with 'RUNAS' verb.");

                                                process.StartInfo.Verb = @"runas";
                                            }
                                        }

                                        if (process.Start())
                                        {
                                            // This blocks the UI thread until the uninstaller
                                            // exits. The driver state is then read again, so a
                                            // cancelled uninstall leaves IsDriverInstalled true
                                            // and the failure message below is shown.
                                            process.WaitForExit();

                                            // If cancelled, should have not deleted ...

                                            R2ReceiverTools.GetVirtualComDriverInfo(out IsDriverInstalled, out VirtualComDriverVersion, out IsCp2101DriverInstalled);
                                        }
                                    }
                                }

                                // IsDriverInstalled still holds its pre-uninstall value when the
                                // uninstaller was not launched, so this message also covers a
                                // missing or unrecognised uninstall command.
                                if (IsDriverInstalled)
                                {
                                    MessageWindow.Show(
                                        this,
                                        Program.ResourceLookup(ResourceKeyTypes.Program_DriverUninstallFailedOrCancelled),
                                        Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverUninstall),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);
                                }
                            }
                        }
                    }
                }

                // Step 4 - Check

                if (IsDriverInstalled == false)
                {
                    // Step 5:  Prompt to Install Driver

                    MessageBoxResult result = MessageBoxResult.None;

                    if (isAdmin || runAsAdmin)
                    {
                        if (mini_installer.Exists)
                        {
                            result = MessageWindow.Show(
                                this,
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverInstallation),
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverRequired),
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Question);
                        }
                        else
                        {
                            MessageWindow.Show(
                                this,
                                Program.ResourceLookup(ResourceKeyTypes.Program_ContactPridaNorSupportToInstallDriver),
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverRequired));
                        }
                    }
                    else
                    {
                        if (mini_installer.Exists)
                        {
                            MessageWindow.Show(
                                this,
                                ResourceKeyTypes.MainWindow_PromptAdminRequiredToInstallDriver,
                                ResourceKeyTypes.Program_ReceiverDriverRequired);
                        }
                        else
                        {
                            MessageWindow.Show(
                                this,
                                Program.ResourceLookup(ResourceKeyTypes.Program_ContactPridaNorSupportToInstallDriver),
                                Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverRequired));
                        }
                    }

                    // Step 6:  If YES, launch driver installer.

                    if (result == MessageBoxResult.OK
                        && (isAdmin || runAsAdmin)
                        && mini_installer.Exists)
                    {
                        Process process = new Process();

                        process.StartInfo.FileName = installer_path;

                        process.StartInfo.ErrorDialog = true;

                        // The error dialog needs an owning window handle. This assumes the window
                        // has already been shown, so PresentationSource returns an HwndSource.
                        process.StartInfo.ErrorDialogParentHandle = (PresentationSource.FromVisual(this) as HwndSource).Handle;

                        if (!isAdmin)
                        {
                            if (runAsAdmin)
                            {
                                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry("R2 VCP Driver Check ... Launching driver package installer with 'RUNAS' verb.");

                                process.StartInfo.Verb = @"runas";
                            }
                        }

                        if (process.Start())
                        {
                            // The UI thread is blocked until the installer exits. Scanning is
                            // enabled once it exits, even if the install failed, because the exit
                            // code is not checked.
                            process.WaitForExit();

                            MessageWindow.Show(
                                    this,
                                    Program.ResourceLookup(ResourceKeyTypes.Program_FinishDriverInstallation),
                                    Program.ResourceLookup(ResourceKeyTypes.Program_ReceiverDriverRequired));

                            m_isReadyToScanDeviceList = true;
                        }
                    }
                }
                else
                {
                    m_isReadyToScanDeviceList = true;

                    MessageWindow.Show(
                        this,
                        Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_DriverAlreadyIntalled));
                }
            }

            Pridanor.Common.ProgramContext.Current.AddSessionLogEntry("R2 VCP Driver Check ... DONE.");
        }

        /// <summary>
        /// Sees if member (m_virtualR2Port) contains a valid object.  If NULL, tries to
        /// find it through searching.  If found, then checks to see if the port is connected.
        /// If connected it trues true.  If the port is not connected (unplugged and re-plugged)
        /// then reconnection is attempted to autodetect if it is in blinded or unblinded state.
        /// </summary>
        /// <returns>false if nothing found in VCP ports.  True if a VCP port with a found R2 receiver is found and connected.</returns>
        private bool DoCheckIfPridanorR2ReceiverCurrentlyAttached()
        {
            // Check to see if we have already connectd to a receiver.  If not,
            // do so now.  Then try to connect if port is connected...

            bool IsConnected = false;

            // The found port is cached across calls. The search starts from the last port where a
            // receiver was seen, since a receiver usually stays on the same port.
            if (m_virtualR2Port == null)
            {
                m_virtualR2Port = R2Receiver.API.FindPortWithReceiver(m_lastKnownR2ReceiverPort);
            }

            if (m_virtualR2Port != null)
            {
                // Remember the port where the R2 receiver was found for our next
                // search (usually we keep it plugged in to the same port all the time.
                m_lastKnownR2ReceiverPort = m_virtualR2Port.PortNumber;

                // An existing but disconnected port, for example after an unplug and re-plug, is
                // reconnected. This reconnect also re-detects whether the receiver is blinded or
                // unblinded.
                if (m_virtualR2Port.IsConnected == false)
                {
                    // Try to connect the port if not connected.  R2Receiver class
                    // will autodetect if it is the Blinded-Only or Unblinded receiver
                    // device.  NOTE: This method should be able to be run without
                    // having to start the 'VCP Thread'

                    IsConnected = m_virtualR2Port.Reconnect();

                }
                else
                {
                    // The port is already connected (we did not disconnect it).
                    IsConnected = true;
                }
            }

            // Returns false both when no port is found and when reconnecting fails. The cached
            // port object is kept in either case.
            return IsConnected;
        }

        #endregion
    }
}
