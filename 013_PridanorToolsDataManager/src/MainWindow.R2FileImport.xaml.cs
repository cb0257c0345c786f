/*
 * Imports patient archives and receiver download files into the local data folders, and exports
 * selected patients to files, as part of the main window. DoImportR2PatientFile reads a zipped
 * archive in stages. It pulls out the manifest, checks for existing data, writes new receiver and
 * download entries to disk and merges the new downloads into the receiver. It then reloads that
 * receiver to build or update one patient context and its app data. DoImportR2ReceiverFile follows
 * the same merge, reload and rebuild path for a single receiver or download XML document, and both
 * imports choose between creating a patient, updating one or logging an error by how many stored
 * patient contexts match the receiver's serial number and device id. The export handler writes one
 * patient file per selected patient and copies the written paths to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Xml;

using win32 = Microsoft.Win32;

using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.R2Receiver;
using Pridanor.ReceiverApi;


namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : Window
    {
        #region Private Methods

        /// <summary>
        /// Imports a zipped patient archive held in memory. isInteractive gates every dialog, the
        /// new-patient editor and the grid refresh; when it is false the import runs silently apart
        /// from log entries and the multiple-patient error message. The order of steps matters: the
        /// manifest is read first, existing data is detected before anything is written, archive
        /// entries are written to disk, new downloads are merged into the receiver, and only then
        /// is the receiver reloaded to build the patient context.
        /// </summary>
        private void DoImportR2PatientFile(byte[] fileContents, bool isInteractive)
        {
            // Logs the trace title at the start of each import so the session log shows which
            // import path ran.
            ProgramContext.Current.AddSessionLogEntry(
                TraceTitle
            );
            
            //extract the patient manifest xml file and other manifest info from the zip file  
            Guid receiver_id = Guid.Empty;
            string serial_number = String.Empty;
            // Returns the patient manifest document and, through the out parameters, the serial
            // number and receiver id that the rest of the method uses to find and match receiver
            // files and patient contexts.
            XmlDocument x_patient_manifest = DM3Tools.ExtractR2PatientManifestFromExport(
                fileContents,
                out serial_number,
                out receiver_id
            );
            
            //establish objects to access contents of manifest fragments
            XObject x_patient_manifest_element = new XObject(
                x_patient_manifest.DocumentElement
            );
            // Wraps the Patient element of the manifest; when the XPath finds nothing the as-cast
            // yields null, and the later IsNotNull checks skip copying patient details and A1c
            // records.
            XObject x_manifest_patient = new XObject(
                x_patient_manifest.SelectSingleNode(
                    "/PatientManifest/PatientInfo/Patient"
                ) as XmlElement
            );
            // Starts with a null element so IsNotNull stays false unless a .Settings entry is
            // found in the archive; settings are applied to a new patient only when one was
            // present.
            XObject x_manifest_settings = new XObject(
                default(XmlElement)
            );

            // The manifest root's PatientId becomes the new patient's id when no stored patient
            // context matches the receiver.
            Guid patient_id = x_patient_manifest_element.GetAttribute< Guid >(
                "PatientId"
            );

            //if we have an empty patient then we do not support importing it
            if (receiver_id == Guid.Empty && serial_number.IsNullOrEmpty())
            {
                // Only an interactive import explains the refusal to the user; a silent import
                // just returns.
                if (isInteractive)
                {
                    MessageWindow.Show(
                        this,
                        Program.ResourceLookup (
                            ResourceKeyTypes.MainWindow_EmptyDM3PatientNotSupported
                        )
                    );
                }

                // Returns before any file is written, so an archive with neither a receiver id nor
                // a serial number leaves the data folders unchanged.
                return;
            }

            //determine if we already have some of contents of the imported file
            string patient_context_file_path = Program.CalculatePatientContextFilePath(
                patient_id
            );
            // Three independent signs of prior data are gathered here, before the archive is
            // unpacked: a context file for this patient id, a stored receiver for this serial
            // number and id, and any contexts whose last serial number and device id match.
            bool has_patient_context_file = File.Exists(
                patient_context_file_path
            );
            XmlDocument x_receiver = Program.LoadReceiver(
                serial_number, 
                receiver_id
            );
            // The predicate requires both the serial number and the device id to match; a context
            // matching only one of them is not counted. The number of matches later selects create
            // (0), update (1) or error (more than 1).
            List< XPatientContext > x_patient_contexts = Program.ScanForPatientContextFiles(
                (patient) => patient.LastSerialNumber == serial_number && 
                    patient.LastDeviceId == receiver_id
            );

            //confirm intent to overwrite prior patient information if ui is interactive
            if (isInteractive)
            {
                // Any one of the three checks is enough to prompt; if none holds, the import
                // proceeds without asking.
                if (has_patient_context_file || x_receiver != null || x_patient_contexts.Count > 0)
                {
                    string caption = Program.ResourceLookup(
                        ResourceKeyTypes.CommonMessage_ConfirmUpdateImportPatient
                    );
                    string receiver_name = string.Empty;
                    if (x_patient_contexts.Count > 0)
                    {
                        // When a matching patient exists the prompt names it by its display name;
                        // otherwise it falls back to an identifier built from the serial number
                        // and receiver id.
                        receiver_name = Program.CalculatePatientSystemDisplayName(
                            x_patient_contexts[ 0 ].PatientInformation
                        );
                    }
                    else
                    {
                        receiver_name = DownloadReceiverHelper.MakeUniqueReceiverIdentifier(serial_number, receiver_id);
                    }
                    string message = Program.ResourceLookup(
                        ResourceKeyTypes.CommonMessage_ConfirmUpdateImportPatientFormatString1,
                        receiver_name
                    );

                    // Cancel is the default button, so dismissing the dialog aborts the import.
                    MessageBoxResult result = MessageWindow.Show(
                        this,
                        message,
                        caption,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation,
                        MessageBoxResult.Cancel
                    );

                    // Any answer other than OK stops here, still before any archive entry is
                    // written.
                    if (result != MessageBoxResult.OK)
                    {
                        return;
                    }
                }
            }

            //associate lookup of encountered receiver identifiers for data indexing
            List< Guid > encounter_receiver_download_ids = new List< Guid >();

            // The archive is read entry by entry from the in-memory bytes, and each entry is
            // handled according to its file extension.
            using (MemoryStream import_stream = new MemoryStream(fileContents))
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipInputStream zip_stream =
                        new ICSharpCode.SharpZipLib.Zip.ZipInputStream(import_stream))
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry zip_entry = default(ICSharpCode.SharpZipLib.Zip.ZipEntry);

                    // The password is set before the first GetNextEntry call so that every entry
                    // read afterwards is read with it.
                    zip_stream.Password = "{PATIENT_ARCHIVE_PASSWORD}";

                    // GetNextEntry advances to the next entry header and returns null after the
                    // last one, which ends the loop.
                    while ((zip_entry = zip_stream.GetNextEntry()) != null)
                    {
                        // Entries whose names end in .R2Patient.xml, or whose extension is
                        // .R2Blocks or .R2PDH, are skipped without their data being read; all
                        // three comparisons ignore case.
                        if (Path.GetFileName(zip_entry.Name).EndsWith(".R2Patient.xml", StringComparison.InvariantCultureIgnoreCase) ||
                            String.Compare(
                                Path.GetExtension(zip_entry.Name),
                                ".R2Blocks",
                                StringComparison.InvariantCultureIgnoreCase
                            ) == 0 ||
                            String.Compare(
                                Path.GetExtension(zip_entry.Name),
                                ".R2PDH",
                                StringComparison.InvariantCultureIgnoreCase
                            ) == 0
                        )
                        {
                            //we do not process the receiver manifest (file name ends in ".R2Patient.xml" because
                            //  it uses a file name of ".R2Receiver.xml" instead
                            //we can also skip R2Blocks, R2PDH files, which we do not support

                            continue;
                        }

                        //load the entry buffer
                        string file_name = zip_entry.Name;
                        // The entry's timestamp is reused below as the last write time of each
                        // file saved from it, so saved files keep the time recorded in the
                        // archive.
                        DateTime file_time = zip_entry.DateTime;

                        byte[] buffer = null;
                        using (MemoryStream entry_stream = new MemoryStream())
                        {
                            // CopyTo reads from the zip stream only up to the end of the current
                            // entry, so the buffer holds exactly this entry's uncompressed bytes.
                            zip_stream.CopyTo(
                                entry_stream
                            );
                            buffer = entry_stream.ToArray();
                        }

                        //all backup file paths are stripped of drive/folder location and saved using 
                        //  our local receiver data file folder
                        if (Path.IsPathRooted(file_name))
                        {
                            // Drops a leading separator from a rooted name; for example
                            // \data\a.R2Download becomes data\a.R2Download, and GetFileName below
                            // then keeps only a.R2Download.
                            file_name = file_name.Substring(1);
                        }
                        file_name = Path.GetFileName(
                            file_name
                        );
                        // file_path is only used below to read the entry's extension; receivers
                        // and downloads are written to paths calculated from their ids, and
                        // .Settings entries are not written at all.
                        string file_path = Path.Combine(
                            Program.DeviceDataFolderPath,
                            file_name
                        );

                        // A receiver entry is considered only when no receiver was loaded for this
                        // serial number and id. Once one is imported x_receiver is set, so any
                        // further receiver entries in the same archive are ignored.
                        if (String.Compare(
                                Path.GetExtension(file_path),
                                ".R2Receiver",
                                StringComparison.InvariantCultureIgnoreCase
                            ) == 0)
                        {
                            //having multiple R2Receiver files is bad as it can lead to partial
                            //  downloads if old complete (R2Receiver) merges may lack recent data

                            if (x_receiver == null)
                            {
                                // The entry bytes are parsed as XML so that the receiver's
                                // identity can be read from them.
                                XmlDocument xml_document = null;
                                using (MemoryStream download_stream = new MemoryStream(buffer))
                                {
                                    xml_document = new XmlDocument();
                                    xml_document.Load(
                                        download_stream
                                    );
                                }

                                uint import_receiver_number = 0;
                                Guid import_receiver_id = Guid.Empty;
                                // Reads the numeric receiver number and the receiver id from the
                                // entry; the number is then converted to the serial number string
                                // so it can be compared with the manifest's serial number.
                                R2ReceiverTools.GetUniqueReceiverIdentifierFromDownloadFile(
                                    xml_document,
                                    out import_receiver_number,
                                    out import_receiver_id
                                );
                                string import_serial_number = R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(
                                    import_receiver_number
                                );

                                //if import matches user then save it to file path
                                if (receiver_id == import_receiver_id && serial_number == import_serial_number)
                                {
                                    //set the file path using the serial number and receiver id
                                    string receiver_file_path = Program.CalculateReceiverFilePath(
                                        import_serial_number,
                                        import_receiver_id
                                    );

                                    //only save the xml document if it does not already exist
                                    if (!File.Exists(receiver_file_path))
                                    {
                                        // The receiver is saved only when both its id and its
                                        // serial number match the manifest and no receiver file
                                        // exists yet at the calculated path; a receiver entry that
                                        // does not match is dropped.
                                        Program.SaveReceiver(
                                            xml_document
                                        );
                                        // Stamps the file at the calculated receiver path with the
                                        // archive entry's time.
                                        File.SetLastWriteTime(
                                            receiver_file_path,
                                            file_time
                                        );
                                        // Setting x_receiver makes the later download merges start
                                        // from this imported receiver and stops other receiver
                                        // entries in the archive from being considered.
                                        x_receiver = xml_document;
                                    }
                                }
                            }
                        }
                        else if (String.Compare(
                                Path.GetExtension(file_path),
                                ".R2Download",
                                StringComparison.InvariantCultureIgnoreCase
                            ) == 0)
                        {
                            // The download id is the entry's file name without its extension: a
                            // name of the form <guid>.R2Download yields that guid, while a name
                            // that does not parse is logged and skipped.
                            Guid download_id = Guid.Empty;

                            //validate the correctness of the download file ID
                            if (Guid.TryParse(
                                    Path.GetFileNameWithoutExtension(file_path), 
                                    out download_id
                                ))
                            {
                                //always save download history files; they are immutable
                                //  and do not get merged into the receivers but rather
                                //  get scanned individually for handling patient metada

                                string receiver_download_file_path = 
                                    Program.CalculateReceiverDownloadFilePath(
                                        download_id
                                    );
                                
                                //only save the download if it does not already exist
                                if (!File.Exists(
                                        receiver_download_file_path
                                    ))
                                {
                                    // Downloads already on disk are neither rewritten nor merged
                                    // again; only the downloads written by this import are
                                    // recorded for merging.
                                    File.WriteAllBytes(
                                        receiver_download_file_path,
                                        buffer
                                    );
                                    // Keeps the archive entry's time as the download file's last
                                    // write time.
                                    File.SetLastWriteTime(
                                        receiver_download_file_path,
                                        file_time
                                    );

                                    // The id list keeps archive order, which is the order in which
                                    // the downloads are merged into the receiver below.
                                    encounter_receiver_download_ids.Add(
                                        download_id
                                    );
                                }
                            }
                            else
                            {
                                // A download with an invalid name is logged and its entry skipped;
                                // the import continues with the next entry.
                                string error_message = "R2Patient file contained R2Download filename with invalid GUID format.";

                                ProgramContext.Current.AddSessionLogEntry(
                                    error_message
                                );
                            }
                        }
                        else if (String.Compare(
                                Path.GetExtension(file_path), 
                                ".Settings", 
                                StringComparison.InvariantCultureIgnoreCase
                            ) == 0)
                        {
                            // .Settings entries are parsed and kept for the settings restore
                            // below; if the archive holds several, the last one read replaces the
                            // earlier ones.
                            XmlDocument xml_document = null;
                            using (MemoryStream download_stream = new MemoryStream(buffer))
                            {
                                xml_document = new XmlDocument();
                                xml_document.Load(
                                    download_stream
                                );
                            }

                            x_manifest_settings = new XObject(
                                xml_document.DocumentElement
                            );
                        }
                    }

                    zip_stream.Close();
                }

                import_stream.Close();
            }

            //optimize load by evaluating only the needed receivers (as these ids are generally low)
            if (encounter_receiver_download_ids.Count > 0)
            {
                // Each newly written download is merged in turn, with each merge result feeding
                // the next; x_receiver may still be null here when no receiver was stored or
                // imported, in which case the first merge starts from null.
                foreach (Guid encounter_receiver_download_id in encounter_receiver_download_ids)
                {
                    XmlDocument x_receiver_download = Program.LoadReceiverDownload(
                        encounter_receiver_download_id
                    );

                    x_receiver = R2ReceiverTools.MergeDownloadIntoReceiver(
                        x_receiver_download,
                        x_receiver
                    );
                }

                // The merged receiver is saved once, after all merges. When no new download was
                // written this block is skipped and the stored receiver is left as it was.
                Program.SaveReceiver(
                    x_receiver
                );
            }

            //re-load the receiver to provide patient context merge data
            x_receiver = Program.LoadReceiver(
                serial_number, 
                receiver_id
            );
            // The receiver was reloaded from disk so the patient context is built from what was
            // actually saved; if no receiver exists for this serial number and id, no patient data
            // is created and the method ends.
            if (x_receiver != null)
            {
                // Zero matching contexts creates a new patient and exactly one updates it; more
                // than one is ambiguous and is reported below without any patient data being
                // saved.
                if (x_patient_contexts.Count == 0 || x_patient_contexts.Count == 1)
                {
                    //load clinical records to create the patient app state
                    byte[] database_record_data_buffer = R2ReceiverTools.ExtractDatabaseRecordsFromDownloadFile(
                        x_receiver
                    );
                    // The records come from the merged receiver, so the app data covers every
                    // download merged into it and not only those in this archive.
                    R2DatabaseRecordsParser records_parser = new R2DatabaseRecordsParser();
                    records_parser.Parse(
                        database_record_data_buffer
                    );
                    bool is_continuous_mode = false;

                    // Only the latest settings record decides the mode: a display mode code of
                    // zero sets continuous mode, while any other code or a missing settings record
                    // leaves it false.
                    if (records_parser.LatestSettingsRecord != null)
                    {
                        is_continuous_mode = records_parser.LatestSettingsRecord.DisplayModeCode == 0x00;
                    }

                    //load receiver manifest download history to provide last patient context update metadata
                    List< XObject > receiver_download_history = R2ReceiverTools.GetDownloadHistoryList(
                        x_receiver
                    );

                    //all clinical records tied to a download have identical device_id identifiers
                    XPatientAppData x_patient_app_data = Program.CreateXPatientAppData(
                        records_parser.DatabaseRecords,
                        receiver_id,
                        is_continuous_mode
                    );

                    XPatientContext x_patient_context = null;

                    // A new patient takes the manifest's PatientId for both its app data and its
                    // context. An existing patient keeps its own id, and the app data is given
                    // that id, so both saved files carry the same id.
                    if (x_patient_contexts.Count == 0)
                    {
                        x_patient_app_data.Id = patient_id;
                        x_patient_context = new XPatientContext();
                        x_patient_context.ApplyNewPatientId(
                            x_patient_app_data.Id
                        );
                    }
                    else
                    {
                        x_patient_context = x_patient_contexts[ 0 ];
                        x_patient_app_data.Id = x_patient_context.Id;
                    }

                    //update the patient context last download metadata - 
                    //  this is used for comparing how current is the file for upload
                    x_patient_context.LastDownloadId = receiver_download_history.Last().Id;
                    // Last() treats the final entry of the receiver's download history as the
                    // newest one and needs the history to hold at least one entry; that entry's id
                    // and its DateTimeNowUTC attribute become the context's last download
                    // metadata.
                    DateTime download_timestamp = receiver_download_history.Last().GetAttribute< DateTime >(
                        "DateTimeNowUTC"
                    );
                    // SpecifyKind marks the parsed time as UTC without shifting its value; for
                    // example, 10:00 with an unspecified kind becomes 10:00 UTC.
                    x_patient_context.LastDownloadTimeStamp = (DateTime)DateTime.SpecifyKind(
                        download_timestamp,
                        DateTimeKind.Utc
                    );
                    // Recording the serial number and device id here is what lets the
                    // ScanForPatientContextFiles predicate of a later import find this patient
                    // again.
                    x_patient_context.LastSerialNumber = serial_number;
                    x_patient_context.LastDeviceId = receiver_id;
                    x_patient_context.PatientInformation.SerialNumber = serial_number;

                    //restore the patient context database fields that are absent - MIDD-881
                    if (x_patient_contexts.Count == 0)
                    {
                        // Manifest details are copied only for a new patient; an existing patient
                        // keeps its stored details, A1c data and settings.
                        if (x_manifest_patient.IsNotNull())
                        {
                            XPatientInformation x_patient_info = new XPatientInformation(
                                x_manifest_patient.Element
                            );

                            // KeepPrivate is copied only when the manifest carries the attribute,
                            // so when the attribute is absent the new context keeps its default
                            // value.
                            if (x_patient_info.HasAttribute("KeepPrivate"))
                            {
                                x_patient_context.KeepPrivate = x_patient_info.GetAttribute< bool >(
                                        "KeepPrivate"
                                    );
                            }

                            // Each identity, contact and clinical text field is copied one by one
                            // from the manifest into the new context's patient information.
                            x_patient_context.PatientInformation.Name = x_patient_info.Name;
                            x_patient_context.PatientInformation.FirstName = x_patient_info.FirstName;
                            x_patient_context.PatientInformation.LastName = x_patient_info.LastName;
                            x_patient_context.PatientInformation.MiddleName = x_patient_info.MiddleName;
                            x_patient_context.PatientInformation.Initials = x_patient_info.Initials;
                            x_patient_context.PatientInformation.DisplayName = x_patient_info.DisplayName;
                            x_patient_context.PatientInformation.PatientNumber = x_patient_info.PatientNumber;
                            x_patient_context.PatientInformation.PatientIdentifier = x_patient_info.PatientIdentifier;
                            x_patient_context.PatientInformation.OtherIdentifier = x_patient_info.OtherIdentifier;
                            x_patient_context.PatientInformation.Gender = x_patient_info.Gender;
                            x_patient_context.PatientInformation.DateOfBirth = x_patient_info.DateOfBirth;
                            x_patient_context.PatientInformation.DoctorsName = x_patient_info.DoctorsName;
                            x_patient_context.PatientInformation.Comments = x_patient_info.Comments;
                            x_patient_context.PatientInformation.EMail = x_patient_info.EMail;
                            x_patient_context.PatientInformation.PhoneNumber = x_patient_info.PhoneNumber;
                            x_patient_context.PatientInformation.PhoneExtension = x_patient_info.PhoneExtension;
                        }

                        if (x_manifest_patient.IsNotNull())
                        {
                            // Finds the A1c records under the manifest's patient element; an empty
                            // result adds nothing.
                            XmlNodeList x_a1c_result_records = x_manifest_patient.Element.SelectNodes(
                                "A1cResultRecords/A1cResultRecord"
                            );

                            foreach (XmlElement x_a1c_result_record in x_a1c_result_records)
                            {
                                XObject x_ami_episode = new XObject(
                                    x_a1c_result_record
                                );

                                // Each A1c entry is created in the patient context's own XML
                                // document so that it can be added to that context's collection.
                                XA1cData x_a1c_data = new XA1cData(
                                    x_patient_context.Element.OwnerDocument
                                );
                                // A1cValue and A1cDate are read from each record as double and
                                // DateTime attributes.
                                x_a1c_data.Value = x_ami_episode.GetAttribute< double >(
                                    "A1cValue"
                                );
                                x_a1c_data.TimeStamp = x_ami_episode.GetAttribute< DateTime >(
                                    "A1cDate"
                                );

                                x_patient_context.A1cDataCollection.Add(
                                    x_a1c_data
                                );
                            }
                        }

                        if (x_manifest_settings.IsNotNull())
                        {
                            // The target range is applied only when the settings contain one and
                            // it differs from the program's default.
                            XmlElement x_target_glucose_range = x_manifest_settings.Element.SelectSingleNode(
                                "TargetGlucoseRange/GlucoseRange"
                            ) as XmlElement;
                            if (x_target_glucose_range != null)
                            {
                                XGlucoseRange x_glucose_range = new XGlucoseRange(
                                    x_target_glucose_range
                                );
                                GlucoseRange dx_default_range = Program.GenerateDefaultTargetGlucoseRange();
                                // The imported range takes the default range's name, so the two
                                // ranges being compared differ only in their imported operators
                                // and values.
                                GlucoseRange glucose_range = new GlucoseRange(
                                    dx_default_range.Name,
                                    x_glucose_range.MinOperator,
                                    x_glucose_range.MinValue,
                                    x_glucose_range.MaxOperator,
                                    x_glucose_range.MaxValue
                                );

                                // A range equal to the default is not stored, which leaves the
                                // patient on the default range.
                                if (glucose_range.CompareTo(dx_default_range) != 0)
                                {
                                    Program.SetPatientTargetGlucoseRange(
                                        x_patient_context,
                                        glucose_range
                                    );
                                }
                            }

                            XmlElement x_time_of_day_ranges = x_manifest_settings.Element.SelectSingleNode(
                                "TimeOfTheDayRanges"
                            ) as XmlElement;
                            // Time-of-day ranges are set for the patient only when the settings
                            // contain at least one TimeOfDayRange element; an empty or missing
                            // list changes nothing.
                            if (x_time_of_day_ranges != null)
                            {
                                XmlNodeList x_time_of_day_collection = x_time_of_day_ranges.SelectNodes(
                                    "TimeOfDayRange"
                                );
                                if (x_time_of_day_collection.Count > 0)
                                {
                                    //save the new patient time of day ranges
                                    List<TimeOfDayRange> time_of_day_collection = new List<TimeOfDayRange>();
                                    foreach (XmlElement x_time_of_day in x_time_of_day_collection)
                                    {
                                        XTimeOfDayRange x_time_of_day_range = new XTimeOfDayRange(
                                            x_time_of_day
                                        );
                                        // Each imported range gets a fresh id before conversion,
                                        // so ids from the archive are not carried into the
                                        // patient's ranges.
                                        x_time_of_day_range.Id = Guid.NewGuid();
                                        TimeOfDayRange time_of_day_range = new TimeOfDayRange(x_time_of_day_range);
                                        time_of_day_collection.Add(time_of_day_range);
                                    }

                                    Program.SetPatientTimesOfTheDay(
                                        x_patient_context,
                                        time_of_day_collection
                                    );
                                }
                            }
                        }
                    }

                    // App data is saved before the context, and both are written even during a
                    // silent import.
                    Program.SavePatientAppData( 
                        x_patient_app_data 
                    );
                    Program.SavePatientContext(
                        x_patient_context
                    );

                    // Only a new patient on an interactive import opens the editor. DateModified
                    // is updated and the context saved a second time only when the editor returns
                    // true; otherwise the first save stands.
                    if (isInteractive && x_patient_contexts.Count == 0)
                    {
                        if (DoEditPatient(x_patient_context, true /* isNewPatient */))
                        {
                            x_patient_context.DateModified = DateTimeOffset.Now;

                            Program.SavePatientContext(
                                x_patient_context
                            );
                        }
                    }

                    if (isInteractive)
                    {
                        // The grid is rebuilt after the saves so that the imported patient appears
                        // in it.
                        DoRefreshPatientGridList();
                        DoUpdateWindow();

                        // Selects the imported patient by id; FirstOrDefault returns null when it
                        // is absent, which clears the selection.
                        ObservableCollection< DisplayablePatientContext > patient_grid_collection = m_ctrlMainSelectedPatient.ItemsSource as ObservableCollection<DisplayablePatientContext>;
                        DisplayablePatientContext new_patient = patient_grid_collection.FirstOrDefault(
                            (item) => item.Id == x_patient_context.Id
                        );
                        m_ctrlMainSelectedPatient.SelectedItem = new_patient;
                    }
                }
                else if (x_patient_contexts.Count > 1)
                {
                    // With more than one matching context, the error naming the serial number goes
                    // to the session log and is shown through DoShowMessage. This happens even on
                    // a silent import, and the merged receiver saved earlier stays on disk.
                    string log_message = Program.ResourceLookup(
                            ResourceKeyTypes.StatusMessage_ImportingReceiverFileErrorMultPatientsFormatString1,
                            serial_number
                    );

                    ProgramContext.Current.AddSessionLogEntry(
                        log_message
                    );

                    FireMessage(
                        "DoShowMessage",
                        log_message
                    );
                }
            }
        }

        

        /// <summary>
        /// Imports one receiver or download XML document that has already been loaded, and fileType
        /// decides whether the document is stored as the receiver itself or merged into one. Unlike
        /// the archive import, this path has no silent mode: it may prompt, it opens the editor for
        /// a new patient and it refreshes the grid whenever a patient is created or updated. A null
        /// document produces only the log entry.
        /// </summary>
        private void DoImportR2ReceiverFile(XmlDocument xReceiverFileDoc, Program.ReceiverFileType fileType)
        {
            ProgramContext.Current.AddSessionLogEntry(
                TraceTitle
            );

            XmlDocument x_receiver_file_doc = xReceiverFileDoc;
            if (x_receiver_file_doc != null)
            {
                // Wraps the whole imported document; this wrapper is what SaveReceiverDownload
                // stores below.
                XObject x_patient_manifest_element = new XObject(
                    x_receiver_file_doc.DocumentElement
                );
                Guid receiver_id = Guid.Empty;
                string serial_number = string.Empty;
                uint receiver_number = 0;
                // Identity comes from the imported document itself rather than from a manifest:
                // its receiver number is converted to the serial number string used to find the
                // stored receiver and the matching patient contexts.
                R2ReceiverTools.GetUniqueReceiverIdentifierFromDownloadFile(
                    xReceiverFileDoc,
                    out receiver_number,
                    out receiver_id
                );
                serial_number = R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(
                    receiver_number
                );
                XmlDocument x_receiver = Program.LoadReceiver(
                    serial_number, 
                    receiver_id
                );
                // These records are parsed from the imported document; after the merge and reload
                // they are parsed again from the stored receiver, and that second result is the
                // one used to build the app data.
                byte[] database_record_data_buffer = R2ReceiverTools.ExtractDatabaseRecordsFromDownloadFile(
                    xReceiverFileDoc            
                );
                R2DatabaseRecordsParser records_parser = new R2DatabaseRecordsParser();
                records_parser.Parse(
                    database_record_data_buffer
                );
                // Matches on both the last serial number and the last device id; the number of
                // matches selects create (0), update (1) or error (more than 1).
                List< XPatientContext > x_patient_contexts = Program.ScanForPatientContextFiles(
                    (patient) => patient.LastSerialNumber == serial_number && 
                        patient.LastDeviceId == receiver_id
                );

                //xreceivers contain download histories (download ids which have metadata),
                //  which is sufficient for a receiver download file, but we also support incremental
                //  merges by updating these patient contexts after handling a new import
                if (x_receiver == null)
                {
                    // With no stored receiver, a receiver file is saved as it is, while a download
                    // file is merged into an empty receiver and stored both as a download and as
                    // the new receiver. No prompt is shown on this path even when matching
                    // contexts exist.
                    if (fileType == Program.ReceiverFileType.R2Receiver)
                    {
                        x_receiver = xReceiverFileDoc;

                        Program.SaveReceiver(
                            xReceiverFileDoc
                        );
                    }
                    else
                    {
                        x_receiver = R2ReceiverTools.MergeDownloadIntoReceiver(
                            xReceiverFileDoc,
                            default(XmlDocument)
                        );

                        Program.SaveReceiverDownload(
                            x_patient_manifest_element
                        );
                        Program.SaveReceiver(
                            x_receiver
                        );
                    }
                }
                else
                {
                    // The update prompt appears only when a receiver is already stored and exactly
                    // one patient matches; Cancel is the default, and any answer other than OK
                    // returns before anything is saved.
                    if (x_patient_contexts.Count == 1)
                    {
                        //confirm we want to update an existing patient
                        string caption = Program.ResourceLookup(
                            ResourceKeyTypes.CommonMessage_ConfirmUpdateImportPatient
                        );
                        string message = Program.ResourceLookup(
                            ResourceKeyTypes.CommonMessage_ConfirmUpdateImportPatientFormatString1,
                            Program.CalculatePatientSystemDisplayName(
                                    x_patient_contexts[0].PatientInformation
                            )
                        );

                        MessageBoxResult result = MessageWindow.Show(
                            this,
                            message,
                            caption,
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Exclamation,
                            MessageBoxResult.Cancel
                        );

                        if (result != MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                    
                    // With zero or one match, both branches merge the document into the stored
                    // receiver and save it as a download and as the receiver, whichever file type
                    // it is; with more than one match nothing is merged or saved.
                    if (x_patient_contexts.Count == 0 || x_patient_contexts.Count == 1)
                    {
                        if (fileType != Program.ReceiverFileType.R2Receiver)
                        {
                            x_receiver = R2ReceiverTools.MergeDownloadIntoReceiver(
                                x_receiver_file_doc,
                                x_receiver
                            );
                            Program.SaveReceiverDownload(
                                x_patient_manifest_element
                            );
                            Program.SaveReceiver(
                                x_receiver
                            );
                        }
                        else
                        {
                            //we might have a download file for this receiver - merge it in
                            //  so that our later merge to receiver has all prior patient contexts
                            //  (such as in the case of the import of a DM3 download/receiver archive)
                            x_receiver = R2ReceiverTools.MergeDownloadIntoReceiver(
                                xReceiverFileDoc,
                                x_receiver
                            );

                            Program.SaveReceiverDownload(
                                x_patient_manifest_element
                            );
                            Program.SaveReceiver(
                                x_receiver
                            );
                        }
                    }
                }

                // Reloads the receiver from disk so the patient data reflects the receiver as
                // saved.
                x_receiver = Program.LoadReceiver(
                    serial_number, 
                    receiver_id
                );
                if (x_receiver != null)
                {
                    // Zero matches creates a patient, one match updates it, and more than one logs
                    // and shows an error.
                    if (x_patient_contexts.Count == 0 || x_patient_contexts.Count == 1)
                    {
                        //load clinical records to create the patient app state
                        database_record_data_buffer = R2ReceiverTools.ExtractDatabaseRecordsFromDownloadFile(
                            x_receiver
                        );
                        // The records are parsed again from the merged receiver so that the app
                        // data spans all of its downloads.
                        records_parser = new R2DatabaseRecordsParser();
                        records_parser.Parse(
                            database_record_data_buffer
                        );
                        bool is_continuous_mode = false;

                        // As in the archive import, a latest settings record with display mode
                        // code zero means continuous mode.
                        if (records_parser.LatestSettingsRecord != null)
                        {
                            is_continuous_mode = records_parser.LatestSettingsRecord.DisplayModeCode == 0x00;
                        }

                        //load receiver manifest download history to provide last patient context update metadata
                        List< XObject > receiver_download_history = R2ReceiverTools.GetDownloadHistoryList(
                            x_receiver
                        );

                        //all clinical records tied to a download have identical device_id identifiers
                        XPatientAppData x_patient_app_data = Program.CreateXPatientAppData(
                            records_parser.DatabaseRecords,
                            receiver_id,
                            is_continuous_mode
                        );

                        XPatientContext x_patient_context = null;

                        // A new context takes the id the app data was created with, while an
                        // existing context gives its id to the app data, so both files carry the
                        // same id.
                        if (x_patient_contexts.Count == 0)
                        {
                            x_patient_context = new XPatientContext();
                            x_patient_context.ApplyNewPatientId(
                                x_patient_app_data.Id
                            );
                        }
                        else
                        {
                            x_patient_context = x_patient_contexts[ 0 ];
                            x_patient_app_data.Id = x_patient_context.Id;
                        }

                        //update the patient context last download metadata - 
                        //  this is used for comparing how current is the file for upload
                        x_patient_context.LastDownloadId = receiver_download_history.Last().Id;
                        // The newest history entry supplies the last download time, and the line
                        // above took its id; Last() needs the history to hold at least one entry.
                        DateTime download_timestamp = receiver_download_history.Last().GetAttribute< DateTime >(
                            "DateTimeNowUTC"
                        );
                        // The stored time is marked as UTC without its value changing.
                        x_patient_context.LastDownloadTimeStamp = (DateTime)DateTime.SpecifyKind(
                            download_timestamp,
                            DateTimeKind.Utc
                        );
                        x_patient_context.LastSerialNumber = serial_number;
                        x_patient_context.LastDeviceId = receiver_id;
                        x_patient_context.PatientInformation.SerialNumber = serial_number;

                        // Saves the app data and then the context; the editor below may save the
                        // context a second time.
                        Program.SavePatientAppData( 
                            x_patient_app_data 
                        );
                        Program.SavePatientContext(
                            x_patient_context
                        );

                        if (x_patient_contexts.Count == 0)
                        {
                            // A new patient always opens the editor here; when it returns true the
                            // modified time is updated and the context saved again.
                            if (DoEditPatient(x_patient_context, true /* isNewPatient */))
                            {
                                x_patient_context.DateModified = DateTimeOffset.Now;

                                Program.SavePatientContext(
                                    x_patient_context
                                );
                            }
                        }

                        //patient grid is generated from files, not from in-memory collections
                        DoRefreshPatientGridList();

                        DoUpdateWindow();

                        // Selects the patient by id in the refreshed list, or clears the selection
                        // when it is not found.
                        ObservableCollection< DisplayablePatientContext > patient_grid_collection = m_ctrlMainSelectedPatient.ItemsSource as ObservableCollection<DisplayablePatientContext>;
                        DisplayablePatientContext new_patient = patient_grid_collection.FirstOrDefault(
                            (item) => item.Id == x_patient_context.Id
                        );
                        m_ctrlMainSelectedPatient.SelectedItem = new_patient;
                    }
                    else if (x_patient_contexts.Count > 1)
                    {
                        // For an ambiguous match nothing was merged, and the error naming the
                        // serial number is logged and shown.
                        string log_message = Program.ResourceLookup(
                                ResourceKeyTypes.StatusMessage_ImportingReceiverFileErrorMultPatientsFormatString1,
                                serial_number
                        );

                        ProgramContext.Current.AddSessionLogEntry(
                            log_message
                        );

                        FireMessage(
                            "DoShowMessage",
                            log_message
                        );
                    }
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Exports the patient contexts selected in the grid to patient files and copies the
        /// written paths to the clipboard. A single patient is saved through a save-file dialog,
        /// while several are saved under their calculated file names into one folder chosen once.
        /// Any exception is logged and shown, and the finally block restores the cursor on every
        /// exit.
        /// </summary>
        private void m_ctrlPatientExportFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(
                    TraceTitle
                );

                if (m_ctrlPatientDataGrid.SelectedItems.Count >= 1)
                {
                    // OfType keeps only those selected items that are XPatientContext objects.
                    List< XPatientContext > selected_patient_items = new List< XPatientContext >(
                        m_ctrlPatientDataGrid.SelectedItems.OfType<XPatientContext>()
                    );

                    //the folder dialog can be canceled for the one file save path case
                    bool is_multiple_patient_export = selected_patient_items.Count > 1;
                    DirectoryInfo folder_location = null;

                    // Several patients need one target folder; a single patient skips the folder
                    // dialog and gets a file dialog inside the loop instead.
                    if (is_multiple_patient_export)
                    {
                        System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;

                        using (WinFormHelper_FolderBrowser winform = new WinFormHelper_FolderBrowser())
                        {
                            // The dialog opens at the folder last used for a multiple export, and
                            // a successful pick updates it for the next time.
                            winform.FolderBrowser.SelectedPath = m_priorExportDataFolder;
                            winform.FolderBrowser.Description = Program.ResourceLookup(
                                ResourceKeyTypes.MainWindow_ChooseFolderForPatientFiles
                            );

                            result = winform.ShowDialog();
                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                // A chosen folder that does not exist raises an exception, which
                                // the catch block logs and shows.
                                if (Directory.Exists(winform.FolderBrowser.SelectedPath))
                                {
                                    folder_location = new DirectoryInfo(
                                        winform.FolderBrowser.SelectedPath
                                    );

                                    //exceptions deter security holes
                                    if (folder_location.Parent == null)
                                    {
                                        // A folder with no parent is a drive root. It is refused
                                        // when it is the root of the drive that holds the system
                                        // directory, so picking the system drive's root fails
                                        // while another drive's root is accepted.
                                        if (folder_location.FullName.StartsWith(
                                                Path.GetPathRoot(Environment.SystemDirectory),
                                                StringComparison.InvariantCultureIgnoreCase
                                            ))
                                        {
                                            throw new PridaNorException(
                                                Program.ResourceLookup(
                                                    ResourceKeyTypes.Exception_FolderLocCanNotBeSetSysRoot
                                                )
                                            );
                                        }
                                    }
                                    else
                                    {
                                        // Any other folder is refused when its full path starts
                                        // with the system directory, with that directory's parent
                                        // or with the Program Files folder, using a
                                        // case-insensitive prefix match. For example, with a
                                        // system directory of C:\Windows\System32 the parent is
                                        // C:\Windows, so any folder under C:\Windows is refused.
                                        if (folder_location.FullName.StartsWith(
                                                Environment.SystemDirectory, 
                                                StringComparison.InvariantCultureIgnoreCase
                                            ))
                                        {
                                            throw new PridaNorException(
                                                Program.ResourceLookup(
                                                    ResourceKeyTypes.Exception_FolderLocCanNotBeSetSysDirFormatString1,
                                                    Environment.SystemDirectory
                                                ) 
                                            );
                                        }
                                        if (folder_location.FullName.StartsWith(
                                                Path.GetDirectoryName(Environment.SystemDirectory), 
                                                StringComparison.InvariantCultureIgnoreCase
                                            ))
                                        {
                                            throw new PridaNorException(
                                                Program.ResourceLookup(
                                                    ResourceKeyTypes.Exception_FolderLocCanNotBeSetSysDirFormatString1,
                                                    Path.GetDirectoryName(Environment.SystemDirectory)
                                                ) 
                                            );
                                        }
                                        if (folder_location.FullName.StartsWith(
                                                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                                StringComparison.InvariantCultureIgnoreCase
                                            ))
                                        {
                                            throw new PridaNorException(
                                                Program.ResourceLookup(
                                                    ResourceKeyTypes.Exception_FolderLocCanNotBeSetProgramFilesFormatString1,
                                                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                                                ) 
                                            );
                                        }
                                    }

                                    // The folder is remembered only after it has passed every
                                    // check.
                                    m_priorExportDataFolder = winform.FolderBrowser.SelectedPath;
                                }
                                else
                                {
                                    throw new PridaNorException(
                                        Program.ResourceLookup(
                                            ResourceKeyTypes.Exception_FolderLocationDoesNotExist
                                        )
                                    );
                                }
                            }

                            //bail out of tool call if cancel was selected, no need to report an exception
                            if (folder_location == null)
                            {
                                // A null folder here means the dialog was not confirmed, and the
                                // handler returns quietly without calling DoUpdateWindow.
                                return;
                            }
                        }
                    }

                    //copy each entry in common collection to an export list that we can
                    //  later place into the clipboard when we finish (MIDD-926)
                    List< string > export_dcm_path_name_collection = new List< string >();

                    // The wait cursor stays on for the whole export; the finally block clears it
                    // on every exit, including cancel and exceptions.
                    Mouse.OverrideCursor = Cursors.Wait;

                    foreach (XPatientContext patient_context in selected_patient_items)
                    {
                        // The default file name comes from the patient information, and a multiple
                        // export uses it unchanged inside the chosen folder.
                        string file_name = Program.CalculatePatientFileName(
                            patient_context.PatientInformation
                        );

                        // The patient file is generated with export rules applied, since
                        // excludeExportRules is false.
                        XmlDocument x_patient = Program.GeneratePatientFile(
                            patient_context,
                            /* excludeExportRules = */ false
                        );

                        if (!is_multiple_patient_export)
                        {
                            // For a single export the user picks the final path, starting from the
                            // calculated name and defaulting to the .Patient extension.
                            win32::SaveFileDialog save_file_dialog_perm = new win32::SaveFileDialog();

                            save_file_dialog_perm.FileName = file_name;
                            save_file_dialog_perm.Filter = 
                                Program.ResourceLookupNoPipe( 
                                    ResourceKeyTypes.FileFilter_PatientFiles 
                                ) 
                                + " (*.Patient)|*.Patient|"
                                + Program.ResourceLookupNoPipe( 
                                    ResourceKeyTypes.FileFilter_AllFiles 
                                ) 
                                + " (*.*)|*.*";
                            save_file_dialog_perm.DefaultExt = "Patient";

                            bool? dialog_result = save_file_dialog_perm.ShowDialog(
                                this 
                            );

                            // Cancelling the save dialog returns before anything is saved, so
                            // neither the clipboard copy nor the confirmation happens.
                            if ( dialog_result != true )
                            {
                                return;
                            }

                            file_name = save_file_dialog_perm.FileName;

                            // The wait cursor is set again once the dialog has closed.
                            Mouse.OverrideCursor = Cursors.Wait;
                        }
                        else
                        {
                            //save the patient to the same user data folder
                            file_name = Path.Combine(
                                folder_location.FullName,
                                file_name
                            );
                        }

                        // XmlDocument.Save overwrites any file already at the path.
                        x_patient.Save(
                            file_name
                        );

                        // Each written path is collected so that all of them are placed on the
                        // clipboard together after the loop.
                        export_dcm_path_name_collection.Add(
                            file_name
                        );
                    }

                    //copy the files that we exported to the clipboard (MIDD-926)
                    ClientTools.CopyFilesToClipboard(
                        export_dcm_path_name_collection,
                        false /* isMoveOperation */
                    );

                    //tell the user the files were saved and copied (MIDD-926)
                    MessageWindow.Show(
                        this,
                        ResourceKeyTypes.CommonMessage_PatientFilesSavedAndCopied,
                        ResourceKeyTypes.CommonMessage_PatientFilesSaved
                    );
                }

                // Runs after a completed export or when nothing was selected; the early returns
                // for a cancelled dialog skip it.
                DoUpdateWindow();
            }
            catch (Exception excp)
            {
                // The full exception text, including the stack trace, goes to the log
                // synchronously, while only the message is shown to the user.
                ProgramContext.Current.AddSessionLogEntrySync(
                    new LogEntry(
                        LogEntryCategory.Exception,
                        excp.ToString()
                    )
                );

                FireMessage(
                    "DoShowUnhandledException",
                    excp.Message
                );
            }
            finally
            {
                // Clearing the override restores normal cursor behavior whether the export
                // finished, was cancelled or threw.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
