/*
 * Imports a patient or receiver data file chosen by the user into the local store behind the
 * patient list. The click handler collects the path and wraps each import in logging, a wait
 * cursor and error dialogs. DoImportFileContents reads the bytes, works out the file kind from a
 * leading "PK" or from the parsed XML, and hands off to the matching importer. Patients are linked
 * to a receiver through their LastSerialNumber and LastDeviceId, and both importers stop with a
 * message when more than one stored patient matches. Importers report failures by throwing, and
 * the click handler catches, logs and displays them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.ReceiverApi;
using Pridanor.R2Receiver;
using Program = Pridanor.Tools.DataManager.Program;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow
    {
        #region event methods

        /// <summary>
        /// Handles the import button: asks for one file, imports it, then refreshes the window.
        /// Each failure is logged to the session log as well as shown to the user.
        /// </summary>
        private void m_ctrlPatientImportFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes the window's trace title to the session log so the import attempt shows
                // up there even if it fails.
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Clears any earlier status text so a stale message does not sit beside this
                // import.
                DoUpdateStatusMessage(string.Empty);
                List<string> importPaths = new List<string>();
                // The first filter entry shows both patient extensions together. The later entries
                // narrow to a single kind or to all files.
                var ofd = new Microsoft.Win32.OpenFileDialog
                {
                    Multiselect = false,
                    Filter = Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_PatientFiles) + " (*.Patient;*R2Patient)|*.Patient;*R2Patient|" +
                              Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_PatientFiles) + " (*.Patient)|*.Patient|" +
                              Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_DM3PatientFiles) + " (*.R2Patient)|*.R2Patient|" +
                              Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_AllFiles) + " (*.*)|*.*",
                    DefaultExt = "Patient"
                };

                // ShowDialog returns a nullable bool, and a closed or cancelled dialog gives false
                // or null. Only an explicit true goes on to import.
                bool? result = ofd.ShowDialog(this);
                if (!(result.HasValue && result.Value))
                {
                    return;
                }

                // With Multiselect off, FileNames holds at most the one chosen path. The loop
                // keeps the same error handling for each entry.
                importPaths.AddRange(ofd.FileNames);
                foreach (var filepath in importPaths)
                {
                    try
                    {
                        // The wait cursor is set inside the per-file try so that the finally block
                        // always clears it, even when the import throws.
                        Mouse.OverrideCursor = Cursors.Wait;
                        DoImportFileContents(filepath);
                    }
                    catch (PridaNorException ex)
                    {
                        // PridaNorException carries a message meant for the user, such as an
                        // unrecognised file. It is shown as a plain warning, and the loop goes on
                        // with the next path.
                        ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                        MessageWindow.Show(this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception, for example an XmlException from a file that is not
                        // XML, goes through the window's unhandled-exception message instead.
                        ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                        this.FireMessage("DoShowUnhandledException", ex.Message);
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }

                // Runs after the loop whether or not an import failed, so the window reflects
                // whatever was written before the error.
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion event methods

        #region import methods

        /// <summary>
        /// Decides which importer to use from the file bytes, not the extension. Files of three
        /// bytes or fewer stay Unknown and end in the "unexpected content" exception.
        /// </summary>
        private void DoImportFileContents(string filepath)
        {
            Program.ReceiverFileType fileType = Program.ReceiverFileType.Unknown;

            byte[] fileContents = File.ReadAllBytes(filepath);
            XmlDocument xFileContentsDoc = null;
            if (fileContents.Length > 2)
            {
                // A file starting with the bytes "P" then "K" is taken to be an R2Patient file and
                // is never parsed as XML. Its raw bytes are passed on as they are.
                if (fileContents[0] == 'P' && fileContents[1] == 'K')
                {
                    fileType = Program.ReceiverFileType.R2Patient;
                }
                else
                {
                    // Anything else must load as XML. A load failure throws out of this method, so
                    // nothing is written for that file.
                    using (var stream = new MemoryStream(fileContents))
                    {
                        xFileContentsDoc = new XmlDocument();
                        xFileContentsDoc.Load(stream);

                        // The type comes from the document content. Patient, Receiver,
                        // ReceiverDownload, R2Receiver and R2Download each have a branch below,
                        // and any other result throws.
                        fileType = Program.GetReceiverFileType(xFileContentsDoc);
                    }
                }
            }
            switch (fileType)
            {
                case Program.ReceiverFileType.Patient:
                    DoImportPatientFile(xFileContentsDoc, filepath);
                    break;

                // A single download and a whole receiver file share the same importer, which tells
                // them apart by the document's download type.
                case Program.ReceiverFileType.ReceiverDownload:
                case Program.ReceiverFileType.Receiver:
                    DoImportReceiverFile(xFileContentsDoc);
                    break;

                case Program.ReceiverFileType.R2Patient:
                    DoImportR2PatientFile(fileContents, true);
                    break;

                case Program.ReceiverFileType.R2Download:
                case Program.ReceiverFileType.R2Receiver:
                    DoImportR2ReceiverFile(xFileContentsDoc, fileType);
                    break;

                default:
                    throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_UnexpectedContentPatientFile));
            }
        }

        /// <summary>
        /// Restores a patient exported as one XML document. The embedded download, receiver, app
        /// data and patient context files are written to their store paths. Older A1c data or
        /// demographics are then carried over, the patient app data is rebuilt from the receiver
        /// records, and the patient is reselected in the grid.
        /// </summary>
        private void DoImportPatientFile(
            XmlDocument xPatientFileDoc,
            string filepathPatient)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            // Collects the ids of download files that this import actually wrote. Only those are
            // merged into an existing receiver later.
            List<Guid> allXferFilesList = new List<Guid>();
            // Gets the receiver id only when a receiver file for this serial and device was
            // already on disk. That is the sign that new downloads must be merged rather than
            // written fresh.
            List<Guid> existingDevicesList = new List<Guid>();
            bool doRefreshGrid = false;
            var xPatientFileContext = new XObject(xPatientFileDoc.DocumentElement);

            Guid receiver_id = xPatientFileContext.GetAttribute<Guid>("DeviceId");
            string serial_number = xPatientFileContext.GetAttribute<string>("SerialNumber");
            Guid patient_id = xPatientFileContext.GetAttribute<Guid>("PatientId");
            // Finds the stored patients currently linked to the same receiver serial number and
            // device id as the imported file.
            var importedPatients = Program.ScanForPatientContextFiles(
                patient =>
                {
                    return
                        patient.LastSerialNumber == serial_number &&
                        patient.LastDeviceId == receiver_id;
                }
                );

            // A receiver linked to several patients is ambiguous. The import stops here with a
            // logged status message, before any file is written.
            if (importedPatients.Count > 1)
            {
                string strStatusCode = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_LoadingPatientFileErrorMultPatientsFormatString1, serial_number);

                ProgramContext.Current.AddSessionLogEntry(strStatusCode);
                this.FireMessage("DoShowMessage", strStatusCode);
                return;
            }
            else if (importedPatients.Count == 1)
            {
                string displayMessage = Program.ResourceLookup(ResourceKeyTypes.ImportExportPatient_PatientAlreadyExistsMessage);
                string dialogTitle = Program.ResourceLookup(ResourceKeyTypes.ImportExportPatient_OverwritePatientTitleMessage);

                // Same patient id means the import refreshes that patient. A different id means
                // the receiver moves to the imported patient, and the message warns about that.
                if (patient_id == importedPatients[0].Id)
                {
                    displayMessage = filepathPatient + " : " + Environment.NewLine + Program.ResourceLookup(ResourceKeyTypes.ImportExportPatient_PatientAlreadyExistsMessage);
                }
                else
                {
                    displayMessage = filepathPatient + " : " + Environment.NewLine + Program.ResourceLookup(ResourceKeyTypes.ImportExportPatient_OverwriteReceiverInformationMessage);
                }

                // Cancel is the default button, so dismissing the dialog leaves the store
                // untouched.
                MessageBoxResult answer = MessageWindow.Show(this, displayMessage, dialogTitle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                if (answer != MessageBoxResult.OK)
                {
                    return;
                }
                else if (patient_id != importedPatients[0].Id)
                {
                    // When the receiver passes to a different patient id, the old patient's app
                    // data and context files are removed first. That stops two patients from
                    // claiming the receiver. The old context object in importedPatients[0] stays
                    // in memory and is read again below.
                    string oldPatientAppDataFilePath = Program.CalculatePatientAppDataFilePath(importedPatients[0].Id);
                    string oldPatientContextFilePath = Program.CalculatePatientContextFilePath(importedPatients[0].Id);
                    if (File.Exists(oldPatientAppDataFilePath))
                    {
                        File.Delete(oldPatientAppDataFilePath);
                    }
                    if (File.Exists(oldPatientContextFilePath))
                    {
                        File.Delete(oldPatientContextFilePath);
                    }
                }
            }

            #region save the receiver download files

            string downloadFilesPath = string.Format("DeviceData/DownloadFiles/{0}", "FileInfo");
            XmlNodeList xferNodes = xPatientFileContext.Element.SelectNodes(downloadFilesPath);
            // Each embedded download is written only if its id has no file yet, so a download that
            // is already stored is never replaced. SetLastWriteTime keeps the exported
            // modification time on the restored file.
            foreach (XmlElement fileInfoElem in xferNodes)
            {
                var fileInfo = new XFileInfo(fileInfoElem);
                Guid fileId = fileInfo.Id;
                string downloadFilePath = Program.CalculateReceiverDownloadFilePath(fileId);
                if (!File.Exists(downloadFilePath))
                {
                    byte[] contents = DataTools.ExtractFileContents(fileInfo);
                    File.WriteAllBytes(downloadFilePath, contents);
                    File.SetLastWriteTime(downloadFilePath, fileInfo.DateModified);
                    allXferFilesList.Add(fileId);
                    doRefreshGrid = true;
                }
            }

            #endregion save the receiver download files

            #region save the receiver file

            string receiverFilePath = Program.CalculateReceiverFilePath(serial_number, receiver_id);
            bool existsReceiverFile = File.Exists(receiverFilePath);

            string receiverFilesPath = string.Format("DeviceData/ReceiverFiles/{0}", "FileInfo");
            // SelectSingleNode gives null when the patient file has no receiver FileInfo element.
            // The IsNotNull check is what skips this block in that case.
            XFileInfo xferReceiverFileContext = new XFileInfo(xPatientFileContext.Element.SelectSingleNode(receiverFilesPath) as XmlElement);
            if (xferReceiverFileContext.IsNotNull())
            {
                byte[] contents = DataTools.ExtractFileContents(xferReceiverFileContext);
                // An existing receiver file is never overwritten. Its id is recorded instead, so
                // the new downloads get merged into it further down.
                if (!existsReceiverFile)
                {
                    File.WriteAllBytes(receiverFilePath, contents);
                    File.SetLastWriteTime(receiverFilePath, xferReceiverFileContext.DateModified);
                    doRefreshGrid = true;
                }
                else
                {
                    existingDevicesList.Add(receiver_id);
                }
            }

            #endregion save the receiver file

            #region save the patient app data file

            string patientAppDataFilePath = Program.CalculatePatientAppDataFilePath(patient_id);

            string patientAppDataPath = string.Format("PatientAppData/{0}", "FileInfo");
            XFileInfo xferPatientAppData = new XFileInfo(xPatientFileContext.Element.SelectSingleNode(patientAppDataPath) as XmlElement);
            byte[] patientAppDataContents = DataTools.ExtractFileContents(xferPatientAppData);

            // The app data file is always overwritten with the exported copy. When a receiver
            // document is found afterwards, it is regenerated again from the receiver records.
            File.WriteAllBytes(patientAppDataFilePath, patientAppDataContents);
            File.SetLastWriteTime(patientAppDataFilePath, xferPatientAppData.DateModified);
            doRefreshGrid = true;

            #endregion save the patient app data file

            #region save the patient context file

            string patientContextFilePath = Program.CalculatePatientContextFilePath(patient_id);

            XPatientContext x_patient_context_old = null;

            // The current context has to be loaded before the overwrite at 270, or its A1c entries
            // would be lost.
            if (Program.DoesPatientContextExist(patient_id))
            {
                x_patient_context_old = Program.LoadPatientContext(patient_id);
            }

            string patientContextPath = string.Format("PatientContext/{0}", "FileInfo");
            XFileInfo xferPatientContext = new XFileInfo(xPatientFileContext.Element.SelectSingleNode(patientContextPath) as XmlElement);
            byte[] patientContextContents = DataTools.ExtractFileContents(xferPatientContext);

            File.WriteAllBytes(patientContextFilePath, patientContextContents);
            File.SetLastWriteTime(patientContextFilePath, xferPatientContext.DateModified);
            doRefreshGrid = true;

            #endregion save the patient context file

            #region update the existing patient context

            // The patient already existed, so A1c entries that are only in the old context are
            // added to the imported one.
            if (x_patient_context_old != null)
            {
                var x_patient_new = Program.LoadPatientContext(patient_id);

                var a1cDataList1 = x_patient_context_old.A1cDataCollection.ToList();
                var a1cDataList2 = x_patient_new.A1cDataCollection.ToList();
                var doUpdate = false;
                foreach (var x_old_a1c in a1cDataList1)
                {
                    // An old entry counts as present when it has the same Id, or the same Value
                    // and TimeStamp. For example, old {Id A, 7.1, t1} and {Id B, 6.5, t2} against
                    // new {Id C, 6.5, t2}: B matches C by value and time, so only A is appended.
                    var a1cItem = a1cDataList2.FirstOrDefault(item => (item.Id == x_old_a1c.Id || (item.Value == x_old_a1c.Value && item.TimeStamp == x_old_a1c.TimeStamp)));
                    if (a1cItem == null)
                    {
                        a1cDataList2.Add(x_old_a1c);
                        doUpdate = true;
                    }
                }

                if (doUpdate)
                {
                    // The collection is rebuilt because the merged list holds elements from two
                    // different XML documents. They cannot be appended as they are.
                    var x_a1c_data_collection = new XCollection<XA1cData>("A1cDataCollection");
                    foreach (var a1cData in a1cDataList2)
                    {
                        // ImportNode with deep set to true copies each element and its children
                        // into the new collection's document. XmlDocument rejects appending a node
                        // that belongs to another document.
                        var newA1cData = new XA1cData(x_a1c_data_collection.Element.OwnerDocument.ImportNode(a1cData.Element, true) as XmlElement);
                        x_a1c_data_collection.AppendChild(newA1cData);
                    }
                    x_patient_new.A1cDataCollection = x_a1c_data_collection;
                    x_patient_new.DateModified = DateTimeOffset.Now;
                    Program.SavePatientContext(x_patient_new);
                }
            }
            else if ((importedPatients.Count == 1) && (patient_id != importedPatients[0].Id))
            {
                var x_patient_new = Program.LoadPatientContext(patient_id);
                var doUpdate = false;

                // Numeric, enum and date fields are mapped to an empty string when they hold their
                // default and to "XXX" otherwise, so one emptiness test covers all of them. For
                // example, PatientNumber 0 gives empty, but 42 gives "XXX" and stops the copy.
                var list = new List<string> { x_patient_new.PatientInformation.FirstName
                                , x_patient_new.PatientInformation.LastName
                                , x_patient_new.PatientInformation.MiddleName
                                , x_patient_new.PatientInformation.Initials
                                , x_patient_new.PatientInformation.DisplayName
                                , x_patient_new.PatientInformation.PatientNumber == 0 ? String.Empty : "XXX"
                                , x_patient_new.PatientInformation.PatientIdentifier
                                , x_patient_new.PatientInformation.OtherIdentifier
                                , x_patient_new.PatientInformation.Gender == default(GenderType) ? String.Empty : "XXX"
                                , (x_patient_new.PatientInformation.DateOfBirth == CommonValues.EmptyDateTime) ? String.Empty : "XXX"
                                , x_patient_new.PatientInformation.DoctorsName
                                , x_patient_new.PatientInformation.EMail
                                , x_patient_new.PatientInformation.PhoneNumber
                                , x_patient_new.PatientInformation.PhoneExtension
                                , x_patient_new.PatientInformation.SiteIdentifier
                                , x_patient_new.PatientInformation.StudyIdentifier
                                , x_patient_new.PatientInformation.Comments };
                // Demographics and glucose settings come from the previous owner only when every
                // imported field is empty. One filled field keeps the imported data exactly as
                // exported.
                if (list.TrueForAll(item => String.IsNullOrEmpty(item)))
                {
                    x_patient_new.PatientInformation.FirstName = importedPatients[0].PatientInformation.FirstName;
                    x_patient_new.PatientInformation.LastName = importedPatients[0].PatientInformation.LastName;
                    x_patient_new.PatientInformation.MiddleName = importedPatients[0].PatientInformation.MiddleName;
                    x_patient_new.PatientInformation.Initials = importedPatients[0].PatientInformation.Initials;
                    x_patient_new.PatientInformation.DisplayName = importedPatients[0].PatientInformation.DisplayName;
                    x_patient_new.PatientInformation.PatientNumber = importedPatients[0].PatientInformation.PatientNumber;
                    x_patient_new.PatientInformation.PatientIdentifier = importedPatients[0].PatientInformation.PatientIdentifier;
                    x_patient_new.PatientInformation.OtherIdentifier = importedPatients[0].PatientInformation.OtherIdentifier;
                    x_patient_new.PatientInformation.Gender = importedPatients[0].PatientInformation.Gender;
                    x_patient_new.PatientInformation.DateOfBirth = importedPatients[0].PatientInformation.DateOfBirth;
                    x_patient_new.PatientInformation.DoctorsName = importedPatients[0].PatientInformation.DoctorsName;
                    x_patient_new.PatientInformation.EMail = importedPatients[0].PatientInformation.EMail;
                    x_patient_new.PatientInformation.PhoneNumber = importedPatients[0].PatientInformation.PhoneNumber;
                    x_patient_new.PatientInformation.PhoneExtension = importedPatients[0].PatientInformation.PhoneExtension;
                    x_patient_new.PatientInformation.SiteIdentifier = importedPatients[0].PatientInformation.SiteIdentifier;
                    x_patient_new.PatientInformation.StudyIdentifier = importedPatients[0].PatientInformation.StudyIdentifier;
                    x_patient_new.PatientInformation.Comments = importedPatients[0].PatientInformation.Comments;
                    x_patient_new.PatientInformation.DateModified = DateTimeOffset.Now;

                    x_patient_new.PatientSettings.TargetGlucoseRange = importedPatients[0].PatientSettings.TargetGlucoseRange;
                    x_patient_new.PatientSettings.TimeOfTheDayRanges = importedPatients[0].PatientSettings.TimeOfTheDayRanges;
                    x_patient_new.PatientSettings.DateModified = DateTimeOffset.Now;
                    doUpdate = true;
                }

                // A1c history is copied only when the imported patient has none and the previous
                // owner has some. The two collections are never merged here.
                if (x_patient_new.A1cDataCollection.Count == 0 && importedPatients[0].A1cDataCollection.Count > 0)
                {
                    x_patient_new.A1cDataCollection = importedPatients[0].A1cDataCollection;
                    doUpdate = true;
                }

                // The patient context is saved only when something was copied, so an untouched
                // import keeps the DateModified from its file.
                if (doUpdate)
                {
                    x_patient_new.DateModified = DateTimeOffset.Now;
                    Program.SavePatientContext(x_patient_new);
                }
            }

            #endregion update the existing patient context

            #region update the device and device download

            string currentDeviceFilePath = Program.CalculateReceiverFilePath(serial_number, receiver_id);
            XmlDocument xDeviceFileDoc = null;
            // A merge is needed only when the receiver file already existed and at least one new
            // download was written. For example, one existing receiver and two new downloads means
            // both are merged in order, and the result is saved once.
            if (existingDevicesList.Count == 1 && allXferFilesList.Count >= 1)
            {
                xDeviceFileDoc = Program.LoadReceiver(serial_number, receiver_id);
                foreach (var download_id in allXferFilesList)
                {
                    var xDownloadDoc = Program.LoadReceiverDownload(download_id);
                    var downloadtype = Program.GetReceiverFileType(xDownloadDoc);
                    if (downloadtype == Program.ReceiverFileType.ReceiverDownload)
                    {
                        // Each download is merged with the helper for its own format. Download
                        // types other than these two are skipped.
                        xDeviceFileDoc = DownloadReceiverHelper.MergeDownloadIntoReceiver(xDownloadDoc, xDeviceFileDoc);
                    }
                    else if (downloadtype == Program.ReceiverFileType.R2Download)
                    {
                        xDeviceFileDoc = R2ReceiverTools.MergeDownloadIntoReceiver(xDownloadDoc, xDeviceFileDoc);
                    }
                }

                Program.SaveReceiver(xDeviceFileDoc);
            }
            else
            {
                // When there is nothing to merge, the receiver file on disk, which may be the one
                // just restored, is used as is.
                bool existsDeviceFile = File.Exists(currentDeviceFilePath);
                if (existsDeviceFile)
                {
                    xDeviceFileDoc = Program.LoadReceiver(currentDeviceFilePath);
                }
            }

            // The patient app data is regenerated from the full receiver record set and keeps the
            // imported patient's id.
            if (xDeviceFileDoc != null)
            {
                var currentdevicefileType = Program.GetReceiverFileType(xDeviceFileDoc);
                if (currentdevicefileType == Program.ReceiverFileType.Receiver)
                {
                    var parser = new ReceiverDatabaseRecordsParser();
                    parser.Parse(xDeviceFileDoc);

                    // The blind mode string is compared with the name of the Blinded enum value to
                    // get the flag.
                    string blindMode = DownloadReceiverHelper.GetBlindMode(xDeviceFileDoc);

                    XPatientAppData x_patient_app_data = Program.CreateXPatientAppData(parser, receiver_id, blindMode == BlindedModeType.Blinded.ToString());
                    x_patient_app_data.Id = patient_id;
                    Program.SavePatientAppData(x_patient_app_data);
                }
                else if (currentdevicefileType == Program.ReceiverFileType.R2Receiver)
                {
                    var receiverDatabaseRecords = R2ReceiverTools.ExtractDatabaseRecordsFromDownloadFile(xDeviceFileDoc);
                    R2DatabaseRecordsParser r2Parser = new R2DatabaseRecordsParser();
                    r2Parser.Parse(receiverDatabaseRecords);
                    bool isBlindedMode = false;
                    if (r2Parser.LatestSettingsRecord != null)
                    {
                        // For R2 receivers, blinded mode is read from the latest settings record,
                        // where a display mode code of 0 means blinded. Without a settings record,
                        // the mode stays not blinded.
                        isBlindedMode = r2Parser.LatestSettingsRecord.DisplayModeCode == 0;
                    }

                    XPatientAppData x_patient_app_data = Program.CreateXPatientAppData(r2Parser.DatabaseRecords, receiver_id, isBlindedMode);
                    x_patient_app_data.Id = patient_id;
                    Program.SavePatientAppData(x_patient_app_data);
                }
            }

            #endregion update the device and  device download

            #region restore the last selected item

            // The grid is rebuilt from the store, and the imported patient is selected again by
            // id. FirstOrDefault leaves the selection null if that id is not in the list.
            if (doRefreshGrid)
            {
                this.DoRefreshPatientGridList();
                var listSource = m_ctrlMainSelectedPatient.ItemsSource as ObservableCollection<DisplayablePatientContext>;
                DisplayablePatientContext selectedItem = listSource.FirstOrDefault(item => item.Id == patient_id);
                this.m_ctrlMainSelectedPatient.SelectedItem = selectedItem;
            }

            #endregion restore the last selected item
        }

        /// <summary>
        /// Imports a receiver file or a single receiver download for one serial number and device
        /// id. It stores or merges the receiver document, then creates or updates the single
        /// patient linked to that receiver.
        /// </summary>
        private void DoImportReceiverFile(XmlDocument xReceiverFileDoc)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // A null document arrives when the file was too short to parse, and it ends the import
            // quietly.
            if (xReceiverFileDoc == null) return;

            XmlDocument xDownloadDoc = xReceiverFileDoc;

            var xDownloadContext = new XObject(xDownloadDoc.DocumentElement);
            System.Guid receiver_id = System.Guid.Empty;
            string serial_number = string.Empty;
            // Both identifiers come from the document itself. They decide which stored receiver
            // and which patients are affected.
            DownloadReceiverHelper.GetUniqueReceiverIdentifierFromDownloadFile(xDownloadDoc, out serial_number, out receiver_id);

            // A "Merged" document is already a complete receiver and is used directly. Any other
            // type is a single download that has to be merged into a receiver.
            string downloadType = DownloadReceiverHelper.GetDownloadType(xDownloadDoc);

            // A null result is treated below as no stored receiver for this serial and device.
            XmlDocument x_device_file_doc = Program.LoadReceiver(serial_number, receiver_id);
            var databaseParser = new ReceiverDatabaseRecordsParser();
            databaseParser.Parse(xDownloadDoc);
            var currentPatients = Program.ScanForPatientContextFiles(
                patient =>
                {
                    return
                        patient.LastSerialNumber == serial_number &&
                        patient.LastDeviceId == receiver_id;
                });
            // With no stored receiver, the document becomes the receiver whatever the number of
            // linked patients, so it is saved even when the import later stops at 571.
            if (x_device_file_doc == null)
            {
                if (downloadType == "Merged")
                {
                    x_device_file_doc = xDownloadDoc;
                    Program.SaveReceiver(xDownloadDoc);
                }
                else
                {
                    // Merging into null builds a new receiver from the lone download. The raw
                    // download is also kept as its own file.
                    x_device_file_doc = DownloadReceiverHelper.MergeDownloadIntoReceiver(xDownloadDoc, null);
                    Program.SaveReceiverDownload(xDownloadContext);
                    Program.SaveReceiver(x_device_file_doc);
                }
            }
            else
            {
                // Exactly one linked patient would be updated, so the user must confirm first.
                // Cancel returns before anything is written.
                if (currentPatients.Count == 1)
                {
                    string caption = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmUpdateImportPatient);
                    string warningMessage = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmUpdateImportPatientFormatString1,
                        Pridanor.Tools.DataManager.Program.CalculatePatientSystemDisplayName(currentPatients[0].PatientInformation));
                    MessageBoxResult answer = MessageWindow.Show(this,
                        warningMessage, caption, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);

                    if (answer != MessageBoxResult.OK)
                    {
                        return;
                    }
                }

                // More than one linked patient skips the merge completely and leaves the stored
                // receiver unchanged.
                if (currentPatients.Count == 0 || currentPatients.Count == 1)
                {
                    if (downloadType != "Merged")
                    {
                        x_device_file_doc = DownloadReceiverHelper.MergeDownloadIntoReceiver(xDownloadDoc, x_device_file_doc);
                        Program.SaveReceiverDownload(xDownloadContext);
                        Program.SaveReceiver(x_device_file_doc);
                    }
                    else
                    {
                        x_device_file_doc = DownloadReceiverHelper.MergeReceiverIntoReceiver(xDownloadDoc, x_device_file_doc);
                        Program.SaveReceiverDownload(xDownloadContext);
                        Program.SaveReceiver(x_device_file_doc);
                    }
                }
            }

            // The receiver is reloaded from the store so that the patient data is built from what
            // was actually saved.
            x_device_file_doc = Program.LoadReceiver(serial_number, receiver_id);
            if (x_device_file_doc != null)
            {
                if (currentPatients.Count == 0 || currentPatients.Count == 1)
                {
                    var parser = new ReceiverDatabaseRecordsParser();
                    parser.Parse(x_device_file_doc);
                    string blindMode = DownloadReceiverHelper.GetBlindMode(x_device_file_doc);
                    var downloadhistorylist = DownloadReceiverHelper.GetDownloadHistoryList(x_device_file_doc);
                    XPatientAppData x_patient_app_data = Program.CreateXPatientAppData(parser, receiver_id, blindMode == BlindedModeType.Blinded.ToString());
                    XPatientContext x_patient_context = null;
                    // For a new patient, the context takes the id of the freshly created app data,
                    // which links the two. For an existing patient, the app data takes that
                    // patient's id instead.
                    if (currentPatients.Count == 0)
                    {
                        x_patient_context = new XPatientContext();
                        x_patient_context.ApplyNewPatientId(x_patient_app_data.Id);
                    }
                    else
                    {
                        x_patient_context = currentPatients[0];
                        x_patient_app_data.Id = x_patient_context.Id;
                    }
                    // The last entry of the download history sets the patient's last download id
                    // and time. Enumerable.Last throws InvalidOperationException if the history is
                    // empty.
                    x_patient_context.LastDownloadId = downloadhistorylist.Last().Id;
                    x_patient_context.LastDownloadTimeStamp = downloadhistorylist.Last().GetAttribute<DateTimeOffset>("DateTimeCreated");
                    x_patient_context.LastSerialNumber = serial_number;
                    x_patient_context.LastDeviceId = receiver_id;
                    x_patient_context.PatientInformation.SerialNumber = serial_number;

                    // App data and context are both saved before the edit dialog opens, so the
                    // patient exists even if the user cancels the dialog.
                    Program.SavePatientAppData(x_patient_app_data);
                    Program.SavePatientContext(x_patient_context);

                    if (currentPatients.Count == 0)
                    {
                        // A new patient opens in the edit dialog. The context is saved again with
                        // a new DateModified only when the dialog reports a change.
                        var doUpdate = this.DoEditPatient(x_patient_context, true);
                        if (doUpdate)
                        {
                            x_patient_context.DateModified = DateTimeOffset.Now;
                            Program.SavePatientContext(x_patient_context);
                        }
                    }

                    // The grid is refreshed, and the patient just created or updated is selected
                    // by id.
                    this.DoRefreshPatientGridList();
                    this.DoUpdateWindow();

                    var listSource = m_ctrlMainSelectedPatient.ItemsSource as ObservableCollection<DisplayablePatientContext>;
                    DisplayablePatientContext selectedItem = listSource.FirstOrDefault(item => item.Id == x_patient_context.Id);
                    this.m_ctrlMainSelectedPatient.SelectedItem = selectedItem;

                    return;
                }
                else if (currentPatients.Count > 1)
                {
                    // More than one linked patient is only reported here. Any receiver saved at
                    // 480 or 486 stays in the store.
                    string strStatusCode = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ImportingReceiverFileErrorMultPatientsFormatString1, serial_number);

                    ProgramContext.Current.AddSessionLogEntry(strStatusCode);
                    this.FireMessage("DoShowMessage", strStatusCode);
                    return;
                }
            }
        }

        #endregion import methods
    }
}
