/*
 * Runs the main window's startup gate and its related upkeep. On start it requires the license
 * agreement, probes G4 and R2 driver state to decide whether device scanning may begin, and
 * schedules a one-time, user-confirmed import of DM3 patients. That import runs on a
 * BackgroundWorker, and its progress events drive the status bar. Shared fields link the steps:
 * m_isReadyToScanDeviceList is raised by the driver checks, and m_backgroundWorker is non-null
 * while an import runs, which blocks both the auto-import check and the reset-receiver window.
 * Other handlers queue chart refreshes through FireMessage after culture, unit or font changes,
 * rebuild filter tooltips, and tag URLs with the current culture.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.R2Receiver;
using Pridanor.ReceiverApi;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// The main window for the DataManager tool.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Applies the current display changes to all the charts.
        /// </summary>
        private void DoApplyChangesToCharts()
        {
            // Each call hands one chart, held by its view state, to the matching ChartBuilder
            // routine. The histogram also needs its current HistogramRanges, and the success
            // report state supplies three charts of its own, so a chart added to any view needs
            // its own line here.
            ChartBuilder.ApplyDisplayChangesToGlucoseTrendChart(m_glucoseTrendState.TheChart);
            ChartBuilder.ApplyDisplayChangesToPatternChart(m_patternState.TheChart);
            ChartBuilder.ApplyDisplayChangesToHistogramChart(m_glucoseDistributionState.TheChart, m_glucoseDistributionState.HistogramRanges);
            ChartBuilder.ApplyDisplayChangesToHourlyStatsChart(m_hourlyStatsState.TheChart);
            ChartBuilder.ApplyDisplayChangesToHourlyTrendChart(m_hourlyTrendState.TheChart);
            ChartBuilder.ApplyDisplayChangesToSuccessAverageHourlyChart(m_successReportState.HourlyAveragesChart);
            ChartBuilder.ApplyDisplayChangesToSuccessDualPieChart(m_successReportState.GlucoseRangesPieChart);
            ChartBuilder.ApplyDisplayChangesToSuccessKeyMetricsChart(m_successReportState.KeySuccessMetricsChart);
        }

        private void DoUpdateAfterApplicationFontSizeChanged()
        {
            // The window font size is copied from the program-wide setting before the full chart
            // rebuild below, so the rebuild runs with the new size already applied to the window.
            thisWindow.FontSize = Program.ApplicationFontSize;
            DoForceUpdateAllCharts();
        }

        /// <summary>
        /// Forces an update for all the charts.
        /// </summary>
        private void DoForceUpdateAllCharts()
        {
            // Unlike DoApplyChangesToCharts, which only passes existing charts to ChartBuilder,
            // this runs every view's full update method in turn, daily statistics and the success
            // report included.
            DoUpdateGlucoseTrendCharts();
            DoUpdatePatternChart();
            DoUpdateDistributionCharts();
            DoUpdateHourlyTrendChart();
            DoUpdateHourlyStatsChart();
            DoUpdateDailyStatistics();
            DoUpdateSuccessReport();
        }

        /// <summary>
        /// Raised when the user changes the culture.
        /// </summary>
        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            // Culture changes raised before the window has loaded are ignored here. Afterwards the
            // update is queued through FireMessage under the name DoUpdateAfterCultureChanged
            // instead of running inside the event handler.
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        /// <summary>
        /// Raised when the user changes the display units.
        /// </summary>
        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            // Same pattern as the culture handler: ignored until m_isLoaded is true, then queued
            // by message name.
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }

        /// <summary>
        /// Raised when the user changes the application font size.
        /// </summary>
        private void Program_ApplicationFontSizeChangedEvent(object sender, EventArgs e)
        {
            // The queued message name matches DoUpdateAfterApplicationFontSizeChanged in this
            // class, which copies the font size and rebuilds all charts.
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterApplicationFontSizeChanged");
            }
        }

        /// <summary>
        /// Raised when the user selects the exit menu item.
        /// </summary>
        private void DoHandleClick_ExitApplication(object sender, RoutedEventArgs e)
        {
            // Exit goes through the same DoSafeClose message that DoPerformStartupChecks sends
            // when the license agreement is refused.
            this.FireMessage("DoSafeClose");
        }

        /// <summary>
        /// Automatically loads the sessions patient when initialized.
        /// </summary>
        private void DoAutoLoadPriorSessionsPatient()
        {
            try
            {
                // The as-cast yields null if ItemsSource is not an ObservableCollection of
                // DisplayablePatientContext. The Count access then throws, and the catch below
                // logs the exception and shows the error message.
                var patientContextList = m_ctrlMainSelectedPatient.ItemsSource as ObservableCollection<DisplayablePatientContext>;
                // With exactly one patient, that patient is selected whatever id the prior session
                // saved.
                if (patientContextList.Count == 1)
                {
                    // pick the only option
                    m_ctrlMainSelectedPatient.SelectedItem = patientContextList[0];
                }
                else {
                    if (patientContextList.Count > 1)
                    {
                        // attempt to pick the best option
                        var patient_id = m_priorSessionsPatientId;
                        // With several patients, the one whose Id equals m_priorSessionsPatientId
                        // is chosen. If none matches, FirstOrDefault returns null and the
                        // selection is cleared. An empty list leaves the selection untouched.
                        var theSelectedPatient = patientContextList.FirstOrDefault(item => item.Id == patient_id);
                        m_ctrlMainSelectedPatient.SelectedItem = theSelectedPatient;
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the session log synchronously; the user sees
                // only ex.Message after the localized prefix.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorLoadingPreviousPatient) + " " + ex.Message);
            }
        }

        /// <summary>
        /// Interactive G4 driver check that can install the driver. It raises
        /// m_isReadyToScanDeviceList on every path except a cancelled prompt, a user without admin
        /// rights, or an installer process that fails to start. Progress is written to the session
        /// log at the start and end of the check.
        /// </summary>
        private void DoCheckForG4VcpDriver()
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry("G4 VCP Driver Check ... START.");
                bool isDriverAlreadyInstalled = GlobalReceiverRegistryTools.IsPridaNorVcp1002DriverInstalled();
                bool isReceiverAlreadyAttached = GlobalReceiverRegistryTools.IsEvidenceOfPridaNorCommercialGlobalReceiverEverAttached();
                bool amICurrentlyAdmin = CommonTools.IsRoleMember(CommonTools.GetBuiltInAdminstratorsGroupName());
                bool isReallyAdmin = CommonTools.IsUserReallyInAdminGroup();
                // The failed-receiver count appears only in the log line below; no decision in
                // this method uses it.
                int countReceiversAlreadyWithErrors = GlobalReceiverRegistryTools.GetListOfFailedAttachedReceivers().Count;
                ProgramContext.Current.AddSessionLogEntry(string.Format("G4 VCP Driver Check ... IsInstalled={0}, IsCurrentlyAdmin={1}, IsReallyAdmin={2}, IsEvidenceOfPriorAttached={3}, CountFailedAttachedReceivers={4}.", isDriverAlreadyInstalled, amICurrentlyAdmin, isReallyAdmin, isReceiverAlreadyAttached, countReceiversAlreadyWithErrors));
                if (isDriverAlreadyInstalled == false)
                {
                    // Holding the administrators role now, or belonging to the group according to
                    // IsUserReallyInAdminGroup, allows the install path. Any other user is only
                    // told that admin rights are required.
                    if (amICurrentlyAdmin == true || isReallyAdmin == true)
                    {
                        MessageBoxResult res = MessageWindow.Show(this, ResourceKeyTypes.MainWindow_PromptForVcpDriver, ResourceKeyTypes.MainWindow_PromptTitleDriverRequired, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);
                        if (res == MessageBoxResult.OK)
                        {
                            ProgramContext.Current.AddSessionLogEntry("G4 VCP Driver Check ... Prompt to install VCP Driver => OK'ed.");
                            // install driver
                            byte[] vcpContent = null;
                            string fileName = string.Empty;
                            // The installer bytes and file name are chosen by OS bitness.
                            // File.WriteAllBytes then writes them into the program's temporary
                            // folder, replacing any existing file of that name.
                            if (DataTools.IsOS64Bit())
                            {
                                vcpContent = ReceiverTools.GetPridaNor64BitVCP1002DriverExecutable();
                                fileName = "PridaNor64VCP1002.exe";
                            }
                            else
                            {
                                vcpContent = ReceiverTools.GetPridaNor32BitVCP1002DriverExecutable();
                                fileName = "PridaNor32VCP1002.exe";
                            }
                            string driverInstallerFilePath = System.IO.Path.Combine(Program.TemporaryFolderPath, fileName);
                            File.WriteAllBytes(driverInstallerFilePath, vcpContent);
                            Process process = new Process();
                            process.StartInfo.FileName = driverInstallerFilePath;
                            // When the user is in the admin group but the process does not
                            // currently hold that role, the "runas" verb asks Windows to start the
                            // installer elevated, which normally brings up the elevation prompt.
                            if (amICurrentlyAdmin == false && isReallyAdmin == true)
                            {
                                ProgramContext.Current.AddSessionLogEntry("G4 VCP Driver Check ... Launching driver package installer with 'RUNAS' verb.");
                                process.StartInfo.Verb = "runas";
                            }
                            // If Start returns false, nothing further happens and the flag stays
                            // unchanged. WaitForExit blocks the UI thread until the installer
                            // exits, and the installer's exit code is not inspected before the
                            // success message is shown.
                            if (process.Start())
                            {
                                process.WaitForExit();
                                MessageWindow.Show(this, ResourceKeyTypes.MainWindow_PromptAttachReceiverInstallation, ResourceKeyTypes.MainWindow_PromptTitlePreinstallPridanorDriverSucceeded);
                                m_isReadyToScanDeviceList = true;
                            }
                        }
                        else
                        {
                            ProgramContext.Current.AddSessionLogEntry("G4 VCP Driver Check ... Prompt to install VCP Driver => Cancelled.");
                        }
                    }
                    else {
                        MessageWindow.Show(this, ResourceKeyTypes.MainWindow_PromptAdminRequiredToInstallDriver, ResourceKeyTypes.MainWindow_PromptTitleAdminRequiredToInstallDriver);
                    }
                }
                else
                {
                    // With the driver already present, scanning is enabled in both branches. Only
                    // the message differs: it asks the user to attach a receiver when no receiver
                    // has ever been seen.
                    if (isReceiverAlreadyAttached == false)
                    {
                        m_isReadyToScanDeviceList = true;
                        MessageWindow.Show(this, ResourceKeyTypes.MainWindow_PromptPleaseAttachReceiverToCompleteInstallation, ResourceKeyTypes.MainWindow_PromptTitleDriverAlreadyPreInstalled);
                    }
                    else
                    {
                        m_isReadyToScanDeviceList = true;
                        MessageWindow.Show(this, Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_DriverAlreadyIntalled));
                    }
                }
                ProgramContext.Current.AddSessionLogEntry("G4 VCP Driver Check ... DONE.");
            }
            catch (Exception ex)
            {
                // Both the log entry and the unhandled-exception message mark the check as failed,
                // and the flag keeps whatever value it had before the throw.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, "G4 VCP Driver Check ... FAILED: " + ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Startup gate. Nothing past the license step runs unless the agreement is accepted.
        /// </summary>
        private void DoPerformStartupChecks()
        {
            try
            {
                // The dialog appears only when the agreement is not yet accepted. The flag is
                // tested again afterwards because DoShowLicenseAgreement may have changed it.
                if (m_didAcceptLicenseAgreement == false)
                {
                    DoShowLicenseAgreement();
                }
                if (m_didAcceptLicenseAgreement == false)
                {
                    // User closed app because the license agreement was refused!
                    FireMessage("DoSafeClose");
                }
                else
                {
                    // The driver check here shows no dialogs. The auto-import is posted at
                    // ContextIdle so it runs only after the dispatcher has finished
                    // higher-priority work such as input and rendering.
                    DoCheckIfDriversInstalledAndReadyToScanForReceivers();

                    // Begin asynchronous import of any DataManager 3.0 Patients
                    Dispatcher.BeginInvoke((Action)(() => DoCheckForAutoImportOfDM3Patients()), DispatcherPriority.ContextIdle);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Silent driver check: it shows nothing and installs nothing, and it only ever sets
        /// m_isReadyToScanDeviceList to true, never back to false. The admin and attach probes feed
        /// only the log line.
        /// </summary>
        private void DoCheckIfDriversInstalledAndReadyToScanForReceivers()
        {
            bool isDriverAlreadyInstalled = GlobalReceiverRegistryTools.IsPridaNorVcp1002DriverInstalled();
            bool isReceiverAlreadyAttached = GlobalReceiverRegistryTools.IsEvidenceOfPridaNorCommercialGlobalReceiverEverAttached();
            bool amICurrentlyAdmin = CommonTools.IsRoleMember(CommonTools.GetBuiltInAdminstratorsGroupName());
            bool isReallyAdmin = CommonTools.IsUserReallyInAdminGroup();
            int countReceiversAlreadyWithErrors = GlobalReceiverRegistryTools.GetListOfFailedAttachedReceivers().Count;
            ProgramContext.Current.AddSessionLogEntry(string.Format("G4 VCP Driver Info ... IsInstalled={0}, IsCurrentlyAdmin={1}, IsReallyAdmin={2}, IsEvidenceOfPriorAttached={3}, CountFailedAttachedReceivers={4}.", isDriverAlreadyInstalled, amICurrentlyAdmin, isReallyAdmin, isReceiverAlreadyAttached, countReceiversAlreadyWithErrors));
            if (isDriverAlreadyInstalled == true)
            {
                m_isReadyToScanDeviceList = true;
            }

            // The R2 driver information comes back through out parameters. The flag is raised only
            // when the call succeeds, reports the driver installed, and reports it as new. For
            // example, with G4 missing and R2 installed but not new, the flag is left as it was.
            bool isInstalledR2 = false;
            string driverVersionR2 = string.Empty;
            bool isNewR2 = false;
            bool gotInfoOkayR2 = R2ReceiverTools.GetVirtualComDriverInfo(out isInstalledR2, out driverVersionR2, out isNewR2);
            ProgramContext.Current.AddSessionLogEntry(string.Format("R2 VCP Driver Info ... IsInstalled={0}, DriverVersion={1}, IsNew={2}, Returned={3}", isInstalledR2, driverVersionR2, isNewR2, gotInfoOkayR2));
            if (gotInfoOkayR2 == true)
            {
                if (isInstalledR2 == true)
                {
                    if (isNewR2 == true)
                    {
                        m_isReadyToScanDeviceList = true;
                    }
                }
            }
        }

        /// <summary>
        /// One-time offer to import DM3 patients. The status file works as a run-once marker, and
        /// every settled outcome writes it. A modal window at startup makes the check re-post
        /// itself, and a failed signature check leaves the status file unwritten so the offer
        /// returns on the next start.
        /// </summary>
        private void DoCheckForAutoImportOfDM3Patients()
        {
            try
            {
                // When a background worker is already set, for example during a running import,
                // the check does nothing: no log entry, no status file, no retry.
                if (m_backgroundWorker == null)
                {
                    var autoImportResultFilePath = Program.AutoImportDM3PatientStatusFilepath;
                    // Any existing status file, whatever its content, means an earlier run already
                    // settled the offer.
                    if (File.Exists(autoImportResultFilePath) == false)
                    {
                        var foundDefaultDm3FilePath = Program.PriorDefaultDm3PatientDatabaseFilePath;
                        // The base folder is derived from the prior default database path. A null
                        // or empty result takes the skip branch, which writes the status file.
                        var foundDm3BaseFolder = DM3Tools.ExtractDM3BaseFolderPathFromPatientDatabaseFilePath(foundDefaultDm3FilePath);
                        if (foundDm3BaseFolder.IsNotNullOrEmpty())
                        {
                            // The short pause blocks the UI thread before modality is tested. If a
                            // modal window is open, the method re-posts itself at ContextIdle and
                            // may repeat this until no modal window remains.
                            Thread.Sleep(250);
                            if (ComponentDispatcher.IsThreadModal == false)
                            {
                                // load the XmlDocument
                                var xDocument = new XmlDocument();
                                // With no resolver, loading does not fetch external resources
                                // referenced from the document. Preserving whitespace lets the
                                // signature check see the document exactly as stored.
                                xDocument.XmlResolver = null;
                                xDocument.PreserveWhitespace = true;
                                xDocument.Load(foundDefaultDm3FilePath);
                                // When the signature does not verify, nothing is logged and no
                                // status file is written, so the whole check runs again on the
                                // next start.
                                if (CommonTools.VerifyDocumentSignature(xDocument))
                                {
                                    // The XPath selects Patient children of the Patients root
                                    // whose ReceiverNumber attribute is not '0'. A Patient with no
                                    // ReceiverNumber attribute is not matched, because comparing
                                    // an empty node-set yields false.
                                    var xPatientList = xDocument.SelectNodes("/Patients/Patient[@ReceiverNumber!='0']");
                                    if (xPatientList.Count > 0)
                                    {
                                        MessageBoxResult res = MessageBoxResult.No;
                                        res = MessageWindow.Show(this, 
                                            Program.ResourceLookup(ResourceKeyTypes.MainWindow_ImportDM3PatientsPromptFormatString1, xPatientList.Count.ToString()), 
                                            Program.ResourceLookup(ResourceKeyTypes.MainWindow_ImportDM3PatientsPromptTitle),
                                            MessageBoxButton.YesNo, 
                                            MessageBoxImage.Question, 
                                            MessageBoxResult.Yes);
                                        // On Yes, the import starts and the status file is written
                                        // at once. The file only records that the import was
                                        // started, so an import that later fails or is cancelled
                                        // is not offered again.
                                        if (res == MessageBoxResult.Yes)
                                        {
                                            DoImportDM3Patients(xPatientList);
                                            FileUtils.WriteTextFile(autoImportResultFilePath, "Auto Import of DM3 patients was confirmed by user and background operation was started.");
                                        }
                                        else {
                                            var pushedMessage = "Skipped because user responded with 'NO' to confirmation to proceed prompt.";
                                            FileUtils.WriteTextFile(autoImportResultFilePath, pushedMessage);
                                            ProgramContext.Current.AddSessionLogEntry(pushedMessage);
                                        }
                                    }
                                    else {
                                        var pushedMessage = "Skipped because no DM3 patients were found with receiver information.";
                                        FileUtils.WriteTextFile(autoImportResultFilePath, pushedMessage);
                                        ProgramContext.Current.AddSessionLogEntry(pushedMessage);
                                    }
                                }
                            }
                            else
                            {
                                // Some other message happened during start and we have started a modal window!
                                // Try again as an idle task.
                                Dispatcher.BeginInvoke((Action)(() => DoCheckForAutoImportOfDM3Patients()), DispatcherPriority.ContextIdle);
                            }
                        }
                        else {
                            var pushedMessage = "Skipped because default DM3 patients database or folder structure was not found.";
                            FileUtils.WriteTextFile(autoImportResultFilePath, pushedMessage);
                            ProgramContext.Current.AddSessionLogEntry(pushedMessage);
                        }
                    }
                    else
                    {
                        ProgramContext.Current.AddSessionLogEntry("Skipped Auto Import, AutoImportStatus file already exists.");
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        
        /// <summary>
        /// The node list is passed as the worker argument and read on the worker thread.
        /// m_backgroundWorker is what the auto-import check and the reset-receiver window test to
        /// detect a running import; the completed handler clears it.
        /// </summary>
        private void DoImportDM3Patients(XmlNodeList xPatientList)
        {
            //  Configure a background worker to do the import and save it as a field.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += ImportDM3PatientsBackgroundWorker_ProgressChanged;
            backgroundWorker.DoWork += ImportDM3PatientsBackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += ImportDM3PatientsBackgroundWorker_RunWorkerCompleted;
            // Progress and completion events are raised back on the UI dispatcher that called
            // RunWorkerAsync, so the field assignment and DoUpdateWindow below finish before
            // either handler runs.
            backgroundWorker.RunWorkerAsync(xPatientList);

            m_ctrlStatusItemProgress.Value = 0;


            m_backgroundWorker = backgroundWorker;
            DoUpdateWindow();
        }

        /// <summary>
        /// Runs on the worker thread and builds an ImportResults document with one ImportResult
        /// entry per patient. Each patient is exported to a file by DM3Tools, the file is read
        /// back, and the bytes go to DoImportR2PatientFile. A failure inside one patient's step is
        /// recorded and the loop moves on.
        /// </summary>
        private void ImportDM3PatientsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var backgroundWorker = sender as BackgroundWorker;
            backgroundWorker.ReportProgress(0);
            // A cancellation requested before any work starts only sets e.Cancel; no results
            // document is saved.
            if (backgroundWorker.CancellationPending == false)
            {
                var patientList = e.Argument as XmlNodeList;
                var xImportResults = new XmlDocument();
                var xRoot = new XObject("ImportResults", xImportResults);
                xImportResults.AppendChild(xRoot.Element);
                xRoot.SetAttribute("Count", patientList.Count);
                xRoot.SetAttribute("CountImported", 0);
                xRoot.SetAttribute("WasCancelled", false);
                xRoot.SetAttribute("DateTimeCreated", DateTimeOffset.Now);
                // Progress counts two steps per patient. With 4 patients pow is 8. For i = 1,
                // pCount starts at 2, then 3 gives 37.5, which Convert.ToInt32 rounds to 38, then
                // 4 gives 50. The last patient's second step reaches 100.
                var pow = patientList.Count * 2;
                var pCount = 0;
                if (patientList.Count > 0)
                {
                    for (int i = 0; i < patientList.Count; i++)
                    {
                        // pCount is recomputed from the index on each pass, so a patient that
                        // threw before its second step does not shift later percentages.
                        pCount = i * 2;

                        var xResultItem = new XObject("ImportResult", xImportResults);
                        xRoot.AppendChild(xResultItem);
                        // The Id starts as Guid.Empty and the attributes start as empty defaults,
                        // so a patient that fails at any point still leaves a complete result
                        // entry.
                        xResultItem.Id = Guid.Empty;
                        xResultItem.SetAttribute("WasImported",false);
                        xResultItem.SetAttribute("ExportedTargetFilePath", string.Empty);
                        xResultItem.SetAttribute("ErrorMessage", string.Empty);
                        xResultItem.SetAttribute("ErrorTrace", string.Empty);
                        xResultItem.SetAttribute("DateTimeCreated", DateTimeOffset.Now);
                        try
                        {
                            pCount++;
                            backgroundWorker.ReportProgress(Convert.ToInt32((double)pCount / pow * 100));
                            var xPatient = new XObject(patientList[i] as XmlElement);
                            // The patient's Id is copied before export, so an error recorded later
                            // is tied to that patient.
                            xResultItem.Id = xPatient.Id;
                            var exportedPatientFile = DM3Tools.ExportDM3Patient(xPatient);
                            // The exported file is read into memory before the cancellation check.
                            // Its path is recorded only after the read succeeds.
                            var importContent = File.ReadAllBytes(exportedPatientFile);
                            xResultItem.SetAttribute("ExportedTargetFilePath", exportedPatientFile);
                            // On cancellation, the partial results are saved here on the worker
                            // thread and e.Result stays unset, so the completed handler saves
                            // nothing more.
                            if (backgroundWorker.CancellationPending == true)
                            {
                                e.Cancel = true;
                                xRoot.SetAttribute("WasCancelled", true);
                                DoSaveImportResults(xImportResults);
                                return;
                            }
                            else {
                                pCount++;
                                backgroundWorker.ReportProgress(Convert.ToInt32((double)pCount / pow * 100));
                                DoImportR2PatientFile(importContent, false);
                                xResultItem.SetAttribute("WasImported", true);
                                xResultItem.SetAttribute("DateTimeImported", DateTimeOffset.Now);
                                // CountImported holds one more than the index of the patient just
                                // imported.
                                xRoot.SetAttribute("CountImported", (i+1));
                                if (backgroundWorker.CancellationPending == true)
                                {
                                    e.Cancel = true;
                                    xRoot.SetAttribute("WasCancelled", true);
                                    DoSaveImportResults(xImportResults);
                                    return;
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            // The error is kept on this patient's entry and the loop continues, so
                            // one bad record does not stop the batch.
                            xResultItem.SetAttribute("ErrorMessage", err.Message);
                            xResultItem.SetAttribute("ErrorTrace", err.ToString());
                        }
                    }
                }
                // This final check catches a cancellation requested after the last patient.
                // Otherwise the document becomes e.Result and a closing 100 is reported.
                if (backgroundWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    xRoot.SetAttribute("WasCancelled", true);
                    DoSaveImportResults(xImportResults);
                }
                else {
                    e.Result = xImportResults;
                    backgroundWorker.ReportProgress(100);
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread. e.Cancelled is tested first because reading e.Result after
        /// cancellation throws InvalidOperationException; cancelled runs already saved their
        /// results in DoWork. When DoWork itself threw, e.Error is set and no results document is
        /// saved.
        /// </summary>
        private void ImportDM3PatientsBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                if (e.Cancelled == true)
                {
                    DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ImportingDM3PatientsFormatString1, Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Canceled)));
                }
                else
                {
                    if (e.Error != null)
                    {
                        DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ImportingDM3PatientsFormatString1, Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, e.Error.Message)));
                        FireMessage("DoShowMessage", e.Error.Message);
                    }
                    else {
                        if (e.Result != null)
                        {
                            // Results of a normal completion are saved here, on the UI thread.
                            var xMateria = e.Result as XmlDocument;
                            DoSaveImportResults(xMateria);
                            DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ImportingDM3PatientsFormatString1, Program.ResourceLookup(ResourceKeyTypes.Common_Finished)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ex.Message));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
            finally
            {
                // Runs on every outcome. It releases the worker field, which reopens the
                // auto-import and reset-receiver gates, then refreshes the patient grid and the
                // window.
                m_backgroundWorker = null;
                DoRefreshPatientGridList();
                DoUpdateWindow();
            }
        }

        /// <summary>
        /// A null document is ignored. The file goes into PatientUpgradeFolderPath with a local
        /// timestamp; the quoted separators keep culture-specific date separators out of the file
        /// name.
        /// </summary>
        private void DoSaveImportResults(XmlDocument xImportResults)
        {
            if (xImportResults != null)
            {
                xImportResults.Save(System.IO.Path.Combine(Program.PatientUpgradeFolderPath, string.Format("Import Results {0}.xml", DateTime.Now.ToString("yyyy'-'MM'-'dd' 'HHmmss"))));
            }
        }
        
        private void ImportDM3PatientsBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Both status items are made visible on every report; the first report is the 0
                // sent at the start of DoWork.
                m_ctrlCancelStatusItem.Visibility = Visibility.Visible;
                m_ctrlStatusItemProgress.Visibility = Visibility.Visible;

                // Converts the integer percent to a fraction for "P1". For example, 38 becomes
                // 0.38 and is shown as 38.0 with the current culture's percent formatting.
                double pct = e.ProgressPercentage / 100.0;

                DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ImportingDM3PatientsFormatString1, pct.ToString("P1")));
                m_ctrlStatusItemProgress.Value = e.ProgressPercentage;
            }
            catch (Exception ex)
            {
                DoUpdateStatusMessage(Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, ex.Message));
            }
        }

        /// <summary>
        /// The current acceptance is passed into the dialog. An OK result adopts
        /// DidAcceptAgreement, which may be false. Any other result, including closing the window,
        /// keeps an earlier acceptance if HasAlreadyAccepted is still true, and otherwise records
        /// refusal.
        /// </summary>
        private void DoShowLicenseAgreement()
        {
            var window = new SoftwareLicenseWindow();
            window.Owner = this;
            window.HasAlreadyAccepted = m_didAcceptLicenseAgreement;
            var dialogResult = window.ShowDialog();
            if (dialogResult == true)
            {
                m_didAcceptLicenseAgreement = window.DidAcceptAgreement;
            }
            else
            {
                if (window.HasAlreadyAccepted == true)
                {
                    // Keep the prior acceptance
                }
                else
                {
                    m_didAcceptLicenseAgreement = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as DoShowLicenseAgreement, using its own m_didAcceptSupportAgreement flag.
        /// </summary>
        private void DoShowSupportAgreement()
        {
            var window = new SupportAgreementWindow();
            window.Owner = this;
            window.HasAlreadyAccepted = m_didAcceptSupportAgreement;
            var dialogResult = window.ShowDialog();
            if (dialogResult == true)
            {
                m_didAcceptSupportAgreement = window.DidAcceptAgreement;
            }
            else
            {
                if (window.HasAlreadyAccepted == true)
                {
                    // Keep the prior acceptance
                }
                else
                {
                    m_didAcceptSupportAgreement = false;
                }
            }
        }

        /// <summary>
        /// Updates the tooltip for the time of day filter control.
        /// </summary>
        private void DoUpdateCurrentTimesOfDayFilterToolTip()
        {
            // A null or empty selection means no filter and shows the all-day label. One entry
            // shows its ToString; several show the generic "multiple" label instead of a list.
            if (m_currentTimesOfTheDay == null || m_currentTimesOfTheDay.Count == 0)
            {
                m_ctrlTimesOfTheDayFilter.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_AllDay);
            }
            else
            {
                if (m_currentTimesOfTheDay.Count == 1)
                {
                    m_ctrlTimesOfTheDayFilter.ToolTip = m_currentTimesOfTheDay[0].ToString();
                }
                else
                {
                    m_ctrlTimesOfTheDayFilter.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_Multiple);
                }
            }
        }

        /// <summary>
        /// Updates the tooltip for the current glucose range filter control.
        /// </summary>
        private void DoUpdateCurrentGlucoseRangeFilterToolTip()
        {
            // A null or empty selection shows the "all" label. Otherwise each range's ShortDisplay
            // appears, joined with commas when there are several.
            if (m_currentGlucoseRanges == null || m_currentGlucoseRanges.Count == 0)
            {
                m_ctrlGlucoseRangeFilter.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_All);
            }
            else
            {
                if (m_currentGlucoseRanges.Count == 1)
                {
                    m_ctrlGlucoseRangeFilter.ToolTip = m_currentGlucoseRanges[0].ShortDisplay;
                }
                else
                {
                    var items = new List<string>();
                    foreach (var item in m_currentGlucoseRanges)
                    {
                        items.Add(item.ShortDisplay);
                    }
                    m_ctrlGlucoseRangeFilter.ToolTip = string.Join(", ", items.ToArray());
                }
            }
        }

        /// <summary>
        /// Updates the current days of the week filter tool tip.
        /// </summary>
        private void DoUpdateCurrentDaysOfWeekFilterToolTip()
        {
            if (m_currentDaysOfTheWeek == null || m_currentDaysOfTheWeek.Count == 0)
            {
                m_ctrlDaysOfTheWeekFilter.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_AllWeek);
            }
            else
            {
                if (m_currentDaysOfTheWeek.Count == 1)
                {
                    // Stored values are cast to DayOfWeek, where 0 is Sunday and 6 is Saturday.
                    // Names are abbreviated in the current culture, so values 1 and 3 give "Mon,
                    // Wed" under an English culture.
                    m_ctrlDaysOfTheWeekFilter.ToolTip = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek)m_currentDaysOfTheWeek[0]);
                }
                else
                {
                    var items = new List<string>();
                    foreach (var item in m_currentDaysOfTheWeek)
                    {
                        items.Add(DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName((DayOfWeek)item));
                    }
                    m_ctrlDaysOfTheWeekFilter.ToolTip = string.Join(", ", items.ToArray());
                }
            }
        }

        private void DoUpdateCurrentNighttimeRangeFilterToolTip()
        {
            string tooltip = null;
            if (Program.GlobalPatientContext != null)
            {
                // The range's Name is overwritten on the shared patient context each time, so the
                // ToString below carries the localized label. With no patient context, the tooltip
                // is set to null and cleared.
                Program.GlobalPatientContext.NighttimeRange.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Nighttime);
                tooltip = Program.GlobalPatientContext.NighttimeRange.ToString();
            }
            m_ctrlNighttimeRange.ToolTip = tooltip;
        }

        /// <summary>
        /// Opens the Reset Receiver tool window.
        /// </summary>
        private void DoOpenResetReceiverToolWindow()
        {
            // Polls on the UI thread, at most six times 500 ms (about three seconds), while the
            // receivers context is not ready or a worker is running. The window does not respond
            // during this wait. If the context is still busy afterwards, the method returns
            // without showing anything.
            for (int i = 0; ((m_currentReceiversContextReady == false || m_backgroundWorker != null) && i < 6); i++)
            {
                Thread.Sleep(500);
            }
            if (m_currentReceiversContextReady == true && m_backgroundWorker == null)
            {
                try
                {
                    // The context is marked not ready while the dialog is open, so other code
                    // treats it as busy. The finally block restores the flag and refreshes the
                    // window even if the dialog throws.
                    m_currentReceiversContextReady = false;
                    // we are not already refreshing knowledge of attached devices 
                    var window = new ResetReceiverToolWindow();
                    window.Owner = this;
                    window.ShowDialog();
                    // When at least one receiver was reset, the status text is cleared and a fresh
                    // AttachedReceiversContext replaces the old one.
                    if (window.ResetCount > 0)
                    {
                        DoUpdateStatusMessage(string.Empty);
                        m_currentReceiversContext = new AttachedReceiversContext();
                    }
                }
                finally
                {
                    m_currentReceiversContextReady = true;
                    DoUpdateWindow();
                }
            }
        }

        /// <summary>
        /// A null or empty URL returns null. A string that is not a well-formed absolute URI throws
        /// with a localized message. Otherwise the culture name is appended: "?culture=fr-FR" when
        /// the URI has no query, "&amp;culture=fr-FR" when it has one. AbsoluteUri gives the
        /// escaped canonical form of the input.
        /// </summary>
        private Uri DoAppendCultureToUrl(string url)
        {
            Uri result = null;
            if (string.IsNullOrEmpty(url) == false)
            {
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute) == true)
                {
                    var theUri = new Uri(url, UriKind.Absolute);
                    if (string.IsNullOrEmpty(theUri.Query))
                    {
                        result = new Uri(string.Format("{0}?culture={1}", theUri.AbsoluteUri, Program.CurrentCulture.Name), UriKind.Absolute);
                    }
                    else
                    {
                        result = new Uri(string.Format("{0}&culture={1}", theUri.AbsoluteUri, Program.CurrentCulture.Name), UriKind.Absolute);
                    }
                }
                else
                {
                    throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_InvalidUrlFormatString1, url));
                }
            }

            return result;
        }
        
        /// <summary>
        /// Handles patient context changed.
        /// </summary>
        private void DoHandlePatientContextChanged()
        {
            // The parameterless form passes true to the overload that takes a flag.
            this.DoHandlePatientContextChanged(true);
        }
    }
}
