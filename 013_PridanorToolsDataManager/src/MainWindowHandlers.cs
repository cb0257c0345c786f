/*
 * Exports selected patients' readings to XML or tab-delimited files, sends one patient's
 * de-identified data to support, applies a glucose target range to selected patients, rebuilds the
 * patient grid, and silently selects a font size. The export, support and target handlers share
 * one pattern: log the trace title, act on m_ctrlPatientDataGrid.SelectedItems, set a wait cursor
 * during work, and route any exception to a synchronous error log entry plus a queued
 * "DoShowUnhandledException" message. DoRefreshPatientGridList rescans patient files and replaces
 * both item sources. It then restores the sorting and selection it captured beforehand, and queues
 * DoScrollPatientIntoView to run later on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.FileTransfer;
using Pridanor.ReceiverApi;
using Microsoft.Win32;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Xml;
using Pridanor.Client.Common;
using System.Globalization;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// This is the main display window and program controller.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// This is the method that handles the actual exporting of the patient data into the file.
        /// </summary>
        private void m_ctrlPatientExportData_Click(object sender, RoutedEventArgs e)
        {
            // Every failure below, including a rejected export folder, is thrown and ends in the
            // catch, which logs it and shows its message; the finally clears the wait cursor even
            // after the early returns.
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // The format is read once, so every patient in this run is written in the same
                // format and with the same extension.
                bool exportXMLData = Program.IsPatientDataExportFormatXml;
                // With nothing selected, the handler only calls DoUpdateWindow.
                if (m_ctrlPatientDataGrid.SelectedItems.Count >= 1)
                {
                    ExportPatientDataWindow exportPatientDataWindow = new ExportPatientDataWindow();
                    exportPatientDataWindow.Owner = this;
                    if (exportPatientDataWindow.ShowDialog() == true)
                    {
                        // Copied into a list so the loop works on a fixed snapshot of the
                        // selection; OfType drops any selected item that is not an
                        // XPatientContext.
                        List<XPatientContext> patientContextList = new List<XPatientContext>(m_ctrlPatientDataGrid.SelectedItems.OfType<XPatientContext>());
                        // These defaults are overwritten for each patient inside the loop,
                        // according to the chosen date option.
                        DateTime startDate = DateTime.MinValue;
                        DateTime finishDate = DateTime.MaxValue;

                        // Several patients are written into one chosen folder without further
                        // prompts, while a single patient gets a save dialog later in the loop.
                        bool isMuliplePatieints = (patientContextList.Count > 1);
                        // Length of the "last weeks" window, used only by the LastWeeks option;
                        // for example 2 weeks at 7 days per week gives 14 days.
                        TimeSpan supportShow = TimeSpan.FromDays(exportPatientDataWindow.NumberOfWeeks * EltavanConst.NumberOfDaysPerWeek);

                        // Stays null for a single patient, which is why only the multiple-patient
                        // path combines a file name with it.
                        DirectoryInfo destinationFolder = null;

                        if (isMuliplePatieints)  // ask user where to save the export results
                        {
                            // Starts as Cancel, so closing the browser without OK leaves
                            // destinationFolder null.
                            System.Windows.Forms.DialogResult dr = System.Windows.Forms.DialogResult.Cancel;
                            using (WinFormHelper_FolderBrowser folderBrowser = new WinFormHelper_FolderBrowser())
                            {
                                // Opens the browser at the last folder that passed the checks
                                // below in this window.
                                folderBrowser.FolderBrowser.SelectedPath = m_priorExportDataFolder;

                                folderBrowser.FolderBrowser.Description = Program.ResourceLookup(ResourceKeyTypes.MainWindow_ChooseFolderForExportedData);

                                dr = folderBrowser.ShowDialog();
                                if (dr == System.Windows.Forms.DialogResult.OK)
                                {
                                    if (Directory.Exists(folderBrowser.FolderBrowser.SelectedPath))
                                    {
                                        destinationFolder = new DirectoryInfo(folderBrowser.FolderBrowser.SelectedPath);
                                        // A null Parent means a drive root; only the root of the
                                        // drive holding the system directory is rejected, and
                                        // other drive roots are allowed.
                                        if (destinationFolder.Parent == null)
                                        {
                                            if (destinationFolder.FullName.StartsWith(Path.GetPathRoot(Environment.SystemDirectory), StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_FolderLocCanNotBeSetSysRoot));
                                            }
                                        }
                                        else if (destinationFolder.FullName.StartsWith(Environment.SystemDirectory, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Rejects the system directory and every path starting
                                            // with it; this test runs before the test on its
                                            // parent, so such paths get the more specific message.
                                            throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_FolderLocCanNotBeSetSysDirFormatString1, Environment.SystemDirectory));
                                        }
                                        else if (destinationFolder.FullName.StartsWith(Path.GetDirectoryName(Environment.SystemDirectory), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Rejects the system directory's parent folder by a
                                            // plain string prefix test, so any path beginning with
                                            // that text matches.
                                            throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_FolderLocCanNotBeSetSysDirFormatString1, Path.GetDirectoryName(Environment.SystemDirectory)));
                                        }
                                        else if (destinationFolder.FullName.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Rejects the Program Files folder reported for this
                                            // process and everything under it.
                                            throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_FolderLocCanNotBeSetProgramFilesFormatString1, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));
                                        }

                                        // Stored only after all checks pass, so a rejected folder
                                        // is not offered again next time.
                                        m_priorExportDataFolder = folderBrowser.FolderBrowser.SelectedPath;
                                    }
                                    else
                                    {
                                        // A folder path that does not exist ends the export
                                        // through the catch below.
                                        throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_FolderLocationDoesNotExist));
                                    }
                                }

                                //If user didnt select a folder skip exporting

                                if (destinationFolder == null)
                                {
                                    // A cancelled or closed browser returns before any file is
                                    // written or the cursor is changed.
                                    return;
                                }
                            }

                        }

                        // Set once for the whole loop; the single-patient path sets it again after
                        // its save dialog closes.
                        Mouse.OverrideCursor = Cursors.Wait;

                        foreach (XPatientContext xPatient in patientContextList)
                        {
                            Guid id = xPatient.PatientInformation.Id;
                            // The PatientContext built from the Id supplies the reading lists, the
                            // blinding flag and the latest times used below; xPatient supplies the
                            // identity attributes.
                            PatientContext contextOfPatient = new PatientContext(id);

                            // Handle the definition of the time range within which we export events, etc
                            // based on the user supplied information.
                            
                            if (exportPatientDataWindow.DateOption == ExportPatientDataWindow.DateOptionType.All)
                            {
                                // All: the full DateTime range, so every reading passes the
                                // inclusive filters below.
                                startDate = DateTime.MinValue;
                                finishDate = DateTime.MaxValue;
                            }
                            else if (exportPatientDataWindow.DateOption == ExportPatientDataWindow.DateOptionType.LastWeeks)
                            {
                                // Inverted bounds: if no latest time is found, startDate stays
                                // later than finishDate, no reading passes the filters, and all
                                // three sections stay empty.
                                startDate = DateTime.MaxValue;
                                finishDate = DateTime.MinValue;
                                // Becomes the latest of the last event, glucose and meter times;
                                // it stays MinValue only if none of them is later than MinValue.
                                DateTime latestDate = DateTime.MinValue;

                                // Account for special case where there were no glucose readings, etc
                                latestDate = (contextOfPatient.LastEventEventTime > latestDate) ? contextOfPatient.LastEventEventTime : latestDate;
                                latestDate = (contextOfPatient.LastGlucoseDisplayTime > latestDate) ? contextOfPatient.LastGlucoseDisplayTime : latestDate;
                                latestDate = (contextOfPatient.LastMeterMeterDisplayTime > latestDate) ? contextOfPatient.LastMeterMeterDisplayTime : latestDate;

                                if (latestDate != DateTime.MinValue)
                                {
                                    // The window ends on the latest day and reaches back
                                    // supportShow. Example: latest time 15:30 on day D and 14 days
                                    // gives start = midnight of D+1 minus 14 days = start of D-13,
                                    // covering days D-13 through D.
                                    startDate = latestDate.Date + TimeSpan.FromDays(1) - supportShow;
                                    // The upper bound is the latest day's date plus
                                    // TimeOfDayRange.Midnight, compared inclusively.
                                    finishDate = latestDate.Date + TimeOfDayRange.Midnight;
                                }
                            }
                            else if (exportPatientDataWindow.DateOption == ExportPatientDataWindow.DateOptionType.Custom)
                            {
                                // The custom start is taken from the dialog as is.
                                startDate = exportPatientDataWindow.StartDate;
                                // A MaxValue finish means no upper limit and is kept unchanged,
                                // since adding TimeOfDayRange.Midnight to it could pass the
                                // DateTime range; other finish dates get that span added.
                                finishDate = (exportPatientDataWindow.FinishDate == DateTime.MaxValue) ? DateTime.MaxValue : exportPatientDataWindow.FinishDate + TimeOfDayRange.Midnight;
                            }

                            // One XmlDocument per patient owns all nodes built for that patient's
                            // file.
                            XmlDocument doc = new XmlDocument();

                            // The patient node is the root that gets written; the three section
                            // nodes are attached to it only for XML output, while the text output
                            // reads them directly.
                            XObject patientNode = new XObject("Patient", doc);

                            XObject meterNode = new XObject("MeterReadings", doc);
                            XObject glucoseNode = new XObject("GlucoseReadings", doc);
                            XObject eventNode = new XObject("EventMarkers", doc);

                            // Private patients get only Id, serial number and the two flags; no
                            // names, contact details, birth date or comments are written.
                            if (xPatient.KeepPrivate)
                            {
                                // The order of these calls fixes the row order of the
                                // PatientInfoField column in the tab-delimited output, since row i
                                // prints attribute i.
                                patientNode.SetAttribute("Id", xPatient.Id);
                                patientNode.SetAttribute("SerialNumber", xPatient.PatientInformation.SerialNumber);

                                // Records whether the data counts as blinded now; the same check
                                // below decides whether glucose readings are written.
                                patientNode.SetAttribute("IsDataBlinded", Program.IsPatientContextCurrentlyBlinded(contextOfPatient.IsBlinded));
                                patientNode.SetAttribute("IsKeepPrivate", xPatient.KeepPrivate);
                            }
                            else
                            {
                                // Full identity set for non-private patients; as in the private
                                // branch, the call order here is the row order in the text output.
                                patientNode.SetAttribute("Id", xPatient.Id);
                                patientNode.SetAttribute("FirstName", xPatient.PatientInformation.FirstName);
                                patientNode.SetAttribute("LastName", xPatient.PatientInformation.LastName);
                                patientNode.SetAttribute("MiddleName", xPatient.PatientInformation.MiddleName);
                                patientNode.SetAttribute("Initials", xPatient.PatientInformation.Initials);
                                patientNode.SetAttribute("SerialNumber", xPatient.PatientInformation.SerialNumber);
                                patientNode.SetAttribute("PreferredName", xPatient.PatientInformation.DisplayName);
                                patientNode.SetAttribute("PatientNumber", xPatient.PatientInformation.PatientNumber);
                                patientNode.SetAttribute("PatientIdentifier", xPatient.PatientInformation.PatientIdentifier);
                                patientNode.SetAttribute("OtherIdentifier", xPatient.PatientInformation.OtherIdentifier);
                                patientNode.SetAttribute("Gender", xPatient.PatientInformation.Gender.ToString());
                                patientNode.SetAttribute("DateOfBirth", xPatient.PatientInformation.DateOfBirth);
                                patientNode.SetAttribute("DoctorsName", xPatient.PatientInformation.DoctorsName);
                                patientNode.SetAttribute("Email", xPatient.PatientInformation.EMail);
                                patientNode.SetAttribute("PhoneNumber", xPatient.PatientInformation.PhoneNumber);
                                patientNode.SetAttribute("PhoneExtension", xPatient.PatientInformation.PhoneExtension);
                                patientNode.SetAttribute("SiteIdentifier", xPatient.PatientInformation.SiteIdentifier);
                                patientNode.SetAttribute("StudyIdentifier", xPatient.PatientInformation.StudyIdentifier);
                                patientNode.SetAttribute("Comments", xPatient.PatientInformation.Comments);
                                
                                patientNode.SetAttribute("IsDataBlinded", Program.IsPatientContextCurrentlyBlinded(contextOfPatient.IsBlinded));
                                patientNode.SetAttribute("IsKeepPrivate", xPatient.KeepPrivate);
                            }

                            // Meter readings are written whether or not the patient is blinded,
                            // filtered by their display time.
                            foreach (MeterData md in contextOfPatient.MeterDataList)
                            {
                                // Use display time to determine where something goes, vs internal,
                                // due to situations where internal can be way off from display
                                if (md.MeterDisplayTime >= startDate && md.MeterDisplayTime <= finishDate)
                                {
                                    XObject meterReadingNode = new XObject("Meter", doc);

                                    meterNode.AppendChild(meterReadingNode);
                                    meterReadingNode.SetAttribute("InternalTime", md.MeterTime);
                                    meterReadingNode.SetAttribute("DisplayTime", md.MeterDisplayTime);
                                    // In mmol/L mode the value goes through
                                    // CommonTools.ConvertMG_DL_To_MMOL_L and is formatted with two
                                    // decimals ("N2") in the current culture's number format.
                                    if (Program.IsDisplayMMolUnits)
                                    {
                                        meterReadingNode.SetAttribute("Value", CommonTools.ConvertMG_DL_To_MMOL_L(md.Value).ToString("N2"));
                                    }
                                    else
                                    {
                                        // Otherwise the stored value is written unconverted.
                                        meterReadingNode.SetAttribute("Value", md.Value);
                                    }
                                }
                            }

                            // Blinded patients export an empty GlucoseReadings section; meter
                            // readings and events are still written.
                            if (!(Program.IsPatientContextCurrentlyBlinded(contextOfPatient.IsBlinded)))
                            {
                                foreach (GlucoseData gd in contextOfPatient.GlucoseDataList)
                                {
                                    // Use display time to determine where something goes, vs internal,
                                    // due to situations where internal can be way off from display
                                    if (gd.DisplayTime >= startDate && gd.DisplayTime <= finishDate)
                                    {
                                        XObject glucoseReadingNode = new XObject("Glucose", doc);

                                        glucoseNode.AppendChild(glucoseReadingNode);
                                        glucoseReadingNode.SetAttribute("InternalTime", gd.InternalTime);
                                        glucoseReadingNode.SetAttribute("DisplayTime", gd.DisplayTime);

                                        // Out-of-range values are replaced by localized Low or
                                        // High text before any unit conversion, so the Value
                                        // attribute may hold text instead of a number.
                                        if (CommonTools.IsLowGlucose(gd.Value, false))
                                        {
                                            glucoseReadingNode.SetAttribute("Value", Program.ResourceLookup(ResourceKeyTypes.Common_Low));
                                        }
                                        else if (CommonTools.IsHighGlucose(gd.Value, false))
                                        {
                                            glucoseReadingNode.SetAttribute("Value", Program.ResourceLookup(ResourceKeyTypes.Common_High));
                                        }
                                        else if (Program.IsDisplayMMolUnits)
                                        {
                                            glucoseReadingNode.SetAttribute("Value", CommonTools.ConvertMG_DL_To_MMOL_L(gd.Value).ToString("N2"));
                                        }
                                        else
                                        {
                                            glucoseReadingNode.SetAttribute("Value", gd.Value);
                                        }
                                    }
                                }
                            }

                            // Events are not affected by blinding.
                            foreach (EventData ed in contextOfPatient.EventDataList)
                            {
                                // Use EventTime to determine where something goes, vs EventLoggedTime,
                                // due to situations where EventLogged can be way off from EventTime
                                // (or sometimes even the same value)
                                if (ed.EventTime >= startDate && ed.EventTime <= finishDate)
                                {
                                    XObject eventNodeC = new XObject("Event", doc);
                                    eventNode.AppendChild(eventNodeC);
                                    eventNodeC.SetAttribute("InternalTime", ed.InternalTime);
                                    eventNodeC.SetAttribute("DisplayTime", ed.DisplayTime);
                                    eventNodeC.SetAttribute("EventTime", ed.EventTime);
                                    eventNodeC.SetAttribute("EventType", ed.TypeOfEvent.ToString());
                                    // The attribute name "Decription" is also read by the text
                                    // writer below; the two names must stay identical.
                                    eventNodeC.SetAttribute("Decription", Program.GetEventDescription(ed));
                                }
                            }

                            // The base name comes from the patient information, and the extension
                            // tells XML and text exports apart.
                            string fileName = Program.CalculatePatientFileNameNoExtension(contextOfPatient.Patient.PatientInformation);

                            if (exportXMLData)
                            {
                                fileName += ".Export.xml";
                            }
                            else
                            {
                                fileName += ".Export.txt";
                            }

                            // For a single patient the save dialog opens after the document is
                            // built, so cancelling discards it.
                            if (!isMuliplePatieints)
                            {
                                SaveFileDialog saveFileDialog = new SaveFileDialog();
                                saveFileDialog.FileName = fileName;
                                if (exportXMLData)
                                {
                                    // SaveFileDialog expects pipe-separated description|pattern
                                    // pairs; ResourceLookupNoPipe supplies the localized
                                    // descriptions for those slots.
                                    saveFileDialog.Filter = Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_ExportedData) + " (*.Export.xml)|*.Export.xml" +
                                       "|" + Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_XMLFiles) + " (*.xml)|*.xml" +
                                       "|" + Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_AllFiles) + "(*.*)|*.*";

                                    saveFileDialog.DefaultExt = "Export.xml";
                                }
                                else
                                {
                                    saveFileDialog.Filter = Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_ExportedData) + " (*.Export.txt)|*.Export.txt" +
                                       "|" + Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_TextFiles) + " (*.txt)|*.txt" +
                                       "|" + Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_AllFiles) + "(*.*)|*.*";

                                    saveFileDialog.DefaultExt = "Export.txt";
                                }

                                // Any result other than true (cancel or close) returns at once,
                                // skipping the completion message; the finally clears the cursor.
                                bool? savedWithFileDialog = saveFileDialog.ShowDialog(this);
                                if (savedWithFileDialog != true)
                                {
                                    return;
                                }

                                fileName = saveFileDialog.FileName;
                                // The user's chosen path has replaced the computed name; the wait
                                // cursor is restored for the file write that follows.
                                Mouse.OverrideCursor = Cursors.Wait;
                            }
                            else
                            {
                                // With several patients, the computed name is placed in the folder
                                // checked above.
                                fileName = Path.Combine(destinationFolder.FullName, fileName);
                            }

                            if (exportXMLData)
                            {
                                // Sections are attached in meter, glucose, event order, which is
                                // their order in the XML file.
                                patientNode.AppendChild(meterNode);
                                patientNode.AppendChild(glucoseNode);
                                patientNode.AppendChild(eventNode);
                                // Only the patient element's OuterXml is written, not the
                                // XmlDocument as a whole.
                                FileUtils.WriteTextFile(fileName, patientNode.Element.OuterXml);
                            }
                            else
                            {
                                // File.CreateText creates or overwrites the file and writes UTF-8.
                                using (StreamWriter writer = File.CreateText(fileName))
                                {
                                    // Thirteen columns in four groups: two for patient info, three
                                    // glucose, three meter and five event; the row writer below
                                    // emits fields in the same group order.
                                    List<String> headerNames = new List<string>();
                                    headerNames.Add("PatientInfoField");
                                    headerNames.Add("PatientInfoValue");
                                    headerNames.Add("GlucoseInternalTime");
                                    headerNames.Add("GlucoseDisplayTime");
                                    headerNames.Add("GlucoseValue");
                                    headerNames.Add("MeterInternalTime");
                                    headerNames.Add("MeterDisplayTime");
                                    headerNames.Add("MeterValue");
                                    headerNames.Add("EventLoggedInternalTime");
                                    headerNames.Add("EventLoggedDisplayTime");
                                    headerNames.Add("EventTime");
                                    headerNames.Add("EventType");
                                    headerNames.Add("EventDescription");

                                    // Holds the tab-joined header line, written as the first row.
                                    String seperator = String.Join("\t", headerNames.ToArray());
                                    writer.WriteLine(seperator);

                                    // i is the row number and indexes all four lists at once.
                                    int i = 0;

                                    XmlNodeList meters;
                                    XmlNodeList glucose;
                                    XmlNodeList events;

                                    // Read back from the section elements built above; in this
                                    // branch they are not attached to patientNode, so each is
                                    // queried directly.
                                    meters = meterNode.Element.SelectNodes("Meter");
                                    glucose = glucoseNode.Element.SelectNodes("Glucose");
                                    events = eventNode.Element.SelectNodes("Event");

                                    // Runs for as many rows as the longest of the four lists.
                                    // Example: 4 patient attributes, 3 glucose, 1 meter and 0
                                    // events gives 4 rows; row 0 has all but events, and row 3 has
                                    // only patient info.
                                    while (i < meters.Count || i < glucose.Count || i < events.Count || i < patientNode.Element.Attributes.Count)
                                    {
                                        // Attribute name and value form the first two columns.
                                        if (i < patientNode.Element.Attributes.Count)
                                        {
                                            writer.Write(patientNode.Element.Attributes[i].Name.ToString());
                                            writer.Write("\t");
                                            writer.Write(patientNode.Element.Attributes[i].Value.ToString());
                                            writer.Write("\t");
                                        }
                                        else
                                        {
                                            // Two tabs stand in for the two patient-info columns
                                            // once the attributes are used up.
                                            writer.Write("\t\t");
                                        }

                                        if (i < glucose.Count)
                                        {
                                            // The nodes come from SelectNodes on element names, so
                                            // each one is an XmlElement.
                                            XmlElement g = (XmlElement)glucose[i];
                                            writer.Write(g.GetAttribute("InternalTime"));
                                            writer.Write("\t");
                                            writer.Write(g.GetAttribute("DisplayTime"));
                                            writer.Write("\t");
                                            // Value may be localized Low/High text or a formatted
                                            // number, as set above.
                                            writer.Write(g.GetAttribute("Value"));
                                            writer.Write("\t");
                                        }
                                        else
                                        {
                                            // Three tabs stand in for the three glucose columns.
                                            writer.Write("\t\t\t");
                                        }

                                        if (i < meters.Count)
                                        {
                                            XmlElement m = (XmlElement)meters[i];
                                            writer.Write(m.GetAttribute("InternalTime"));
                                            writer.Write("\t");
                                            writer.Write(m.GetAttribute("DisplayTime"));
                                            writer.Write("\t");
                                            writer.Write(m.GetAttribute("Value"));
                                            writer.Write("\t");
                                        }
                                        else
                                        {
                                            writer.Write("\t\t\t");
                                        }

                                        if (i < events.Count)
                                        {
                                            XmlElement ed = (XmlElement)events[i];
                                            writer.Write(ed.GetAttribute("InternalTime"));
                                            writer.Write("\t");
                                            writer.Write(ed.GetAttribute("DisplayTime"));
                                            writer.Write("\t");
                                            writer.Write(ed.GetAttribute("EventTime"));
                                            writer.Write("\t");
                                            writer.Write(ed.GetAttribute("EventType"));
                                            writer.Write("\t");
                                            // Reads the same "Decription" attribute name that was
                                            // written above.
                                            writer.Write(ed.GetAttribute("Decription").ToString());
                                            writer.Write("\t");
                                        }
                                        else
                                        {
                                            // Padding for rows without event data.
                                            writer.Write("\t\t\t\t");
                                        }

                                        // Ends the row; each line keeps the group order patient,
                                        // glucose, meter, event, matching the header.
                                        writer.WriteLine();
                                        i++;
                                    }
                                }
                            }
                        }

                        // Reached only after every patient's file is written; one message covers
                        // all files.
                        if (exportXMLData)
                        {
                            ProgramContext.Current.AddSessionLogEntry("DoExportData: Xml file(s) written.");
                            MessageWindow.Show(this, Program.ResourceLookup(ResourceKeyTypes.ExportData_DoneWritingXmlFileMessage), Program.ResourceLookup(ResourceKeyTypes.ExportData_FileWrittenMessage));
                        }
                        else
                        {
                            ProgramContext.Current.AddSessionLogEntry("DoExportData: Tab Delimited file(s) written.");
                            MessageWindow.Show(this, Program.ResourceLookup(ResourceKeyTypes.ExportData_DoneWritingTabFileMessage), Program.ResourceLookup(ResourceKeyTypes.ExportData_FileWrittenMessage));
                        }
                    }
                }

                // Runs after a finished export, and also when nothing was selected or the options
                // dialog was cancelled, but not after an early return or an exception.
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                // Logged synchronously, so the error is recorded before the message is queued.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                // The message is queued by handler name and not shown here.
                FireMessage("DoShowUnhandledException", ex.Message);
            }
            finally
            {
                // Clears the override set during the export, including after the early returns.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Rebuilds the patient grid and the main patient selector from a fresh scan while keeping
        /// the sort order, the highlighted grid row and the application-selected patient. The
        /// capture must happen before ItemsSource is replaced, because a new collection gets a new
        /// default view without the old sort descriptions.
        /// </summary>
        private void DoRefreshPatientGridList()
        {
            ICollectionView icv = CollectionViewSource.GetDefaultView(m_ctrlPatientDataGrid.ItemsSource);
            // A separate copy, because the old view's SortDescriptions belong to the view that is
            // about to be discarded.
            SortDescriptionCollection priorSortDescriptions = new SortDescriptionCollection();
            if (icv != null)
            {
                if (icv.SortDescriptions.Count > 0)
                {
                    foreach (SortDescription description in icv.SortDescriptions)
                    {
                        priorSortDescriptions.Add(new SortDescription(description.PropertyName, description.Direction));
                    }
                }
            }
            // With no prior sort, ascending serial number is used.
            if (priorSortDescriptions.Count == 0)
            {
                priorSortDescriptions.Add(new SortDescription("PatientInformation.SerialNumber", ListSortDirection.Ascending));
            }

            Guid priorGridSelectedPatientID = Guid.Empty;
            // m_currentPatientId is the patient the application has selected, separate from the
            // grid's highlighted row.
            Guid priorAppSelectedPatientID = m_currentPatientId;

            XPatientContext priorGridSelectedPatient = m_ctrlPatientDataGrid.SelectedItem as XPatientContext;
            if (priorGridSelectedPatient != null)
            {
                priorGridSelectedPatientID = priorGridSelectedPatient.Id;
            }

            // The scan yields new objects, so the selections below are matched against the
            // converted list by Id and not by reference.
            List<XPatientContext> patientContextList = Program.ScanForPatientContextFiles();
            List<DisplayablePatientContext> displayablePatientContextList = patientContextList.ConvertAll<DisplayablePatientContext>(item => new DisplayablePatientContext(item));
            
            // Each control gets its own ObservableCollection over the same
            // DisplayablePatientContext objects, so sorting the grid's view leaves the selector's
            // order alone.
            m_ctrlPatientDataGrid.ItemsSource = new ObservableCollection<DisplayablePatientContext>(displayablePatientContextList);
            m_ctrlMainSelectedPatient.ItemsSource = new ObservableCollection<DisplayablePatientContext>(displayablePatientContextList);

            //Cache the doctor names

            this.DoctorNames = Program.ScanForDoctorNamesUsed(patientContextList);

            // Fetches the default view created for the new collection.
            icv = CollectionViewSource.GetDefaultView(m_ctrlPatientDataGrid.ItemsSource);
            if (icv != null)
            {
                icv.SortDescriptions.Clear();
                foreach (SortDescription description in priorSortDescriptions)
                {
                    icv.SortDescriptions.Add(description);
                    // Also sets the column header's sort arrow; First needs a bound column whose
                    // binding path equals each sort property name, including the default
                    // "PatientInformation.SerialNumber", otherwise it throws and the refresh stops
                    // here.
                    m_ctrlPatientDataGrid.Columns.First(column =>
                        ((column as DataGridBoundColumn).Binding as Binding).Path.Path == description.PropertyName)
                        .SortDirection = description.Direction;
                }
            }

            if (priorAppSelectedPatientID != Guid.Empty)
            {
                // If the patient is gone, FirstOrDefault gives null and the selector is left with
                // no selection.
                XPatientContext xPatient = displayablePatientContextList.FirstOrDefault(item => item.Id == priorAppSelectedPatientID);
                m_ctrlMainSelectedPatient.SelectedItem = xPatient;
            }

            if (priorGridSelectedPatientID != Guid.Empty)
            {
                XPatientContext xPatient = displayablePatientContextList.FirstOrDefault(item => item.Id == priorGridSelectedPatientID);
                if (xPatient != null)
                {
                    // Queued at Background priority, so the selection and scroll run after the
                    // dispatcher has handled higher-priority work such as layout and rendering of
                    // the new items.
                    FireMessage(DispatcherPriority.Background, "DoScrollPatientIntoView", xPatient);
                }
            }
        }

        private void DoScrollPatientIntoView(XPatientContext selectedItem)
        {
            if (selectedItem != null)
            {
                // Selects the item first, then brings its row into view; a null item is ignored.
                m_ctrlPatientDataGrid.SelectedItem = selectedItem;

                m_ctrlPatientDataGrid.ScrollIntoViewBestEffort(selectedItem);
            }
        }

        /// <summary>
        /// Sends the selected patient's data, without personal identification, to support once the
        /// support agreement has been accepted.
        /// </summary>
        private void m_ctrlPatientFileSendToSupport_Click(object sender, RoutedEventArgs e)
        {
            // There is no finally at this level; the wait cursor is handled by the inner try.
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Works only on a single selection; with none or several, the handler just
                // refreshes the window.
                if (m_ctrlPatientDataGrid.SelectedItems.Count == 1)
                {
                    XPatientContext xPatient = m_ctrlPatientDataGrid.SelectedItem as XPatientContext;

                    Guid selectedPatientID = xPatient.PatientInformation.Id;
                    // The grid item supplies only the Id; the context used from here on is loaded
                    // by Program.LoadPatientContext.
                    XPatientContext currentPatientContext = Program.LoadPatientContext(selectedPatientID);

                    // If no connection is made, nothing further happens apart from the window
                    // update.
                    if (DoEstablishConnectionToPridaNorSupport())
                    {
                        // Authorization is checked for the patient's last receiver serial number.
                        if (Program.SupportServerCheckReceiverAuthorization(currentPatientContext.LastSerialNumber))
                        {
                            // m_didAcceptSupportAgreement is a window field, so the agreement is
                            // shown only until it is accepted once; later sends just log the
                            // earlier grant.
                            if (m_didAcceptSupportAgreement == false)
                            {
                                DoShowSupportAgreement();
                                
                                // The flag is read again after the agreement is shown, so a new
                                // acceptance is logged.
                                if (m_didAcceptSupportAgreement == true)
                                {
                                    ProgramContext.Current.AddSessionLogEntry("Authorization to use and disclose health information GRANTED.");
                                }
                            }
                            else
                            {
                                ProgramContext.Current.AddSessionLogEntry("Authorization to use and disclose health information PREVIOUSLY GRANTED.");
                            }

                            // Still false means the user declined now, and the support session is
                            // logged out.
                            if (m_didAcceptSupportAgreement == false)
                            {
                                ProgramContext.Current.AddSessionLogEntry("Authorization to use and disclose health information DENIED.");
                                Program.SupportServerLogout();
                            }
                            else
                            {
                                try
                                {
                                    Mouse.OverrideCursor = Cursors.Wait;

                                    currentPatientContext.KeepPrivate = true;         // keep personal identification out of the receiver file(s)

                                    bool deleteExistingData = false;
                                    // deleteExistingData is passed as false; the generated
                                    // document is saved to the temporary folder under the support
                                    // file name.
                                    XmlDocument doc = Program.GeneratePatientFile(currentPatientContext, deleteExistingData);

                                    string tempFileName = Program.CalculatePatientSupportFileName(currentPatientContext);

                                    string tempPath = Path.Combine(Program.TemporaryFolderPath, tempFileName);
                                    doc.Save(tempPath);

                                    // Wraps the saved file; its Id and attributes are set below
                                    // only when a receiver file exists.
                                    XFileInfo file2 = DataTools.GetXFileInfo(tempPath);

                                    // We will also need to find/attach a receiver file (only one file since we are not migrating multiple files anymore)

                                    XmlDocument receiverDocumentFile1 = Program.LoadReceiver(currentPatientContext.LastSerialNumber, currentPatientContext.LastDeviceId);
                                    // Without a receiver file nothing is sent, and a message is
                                    // shown instead.
                                    if (receiverDocumentFile1 != null)
                                    {
                                        // The support file takes the receiver document's merged
                                        // Id, which ties the two together, plus support type,
                                        // serial number and receiver file type attributes.
                                        file2.Id = DownloadReceiverHelper.GetMergedId(receiverDocumentFile1);
                                        file2.SetAttribute("SupportType", "Studio");
                                        file2.SetAttribute("SerialNumber", currentPatientContext.LastSerialNumber);
                                        file2.SetAttribute("ReceiverFileType", Program.GetReceiverFileType(receiverDocumentFile1).ToString());

                                        // Shows the normal cursor while the modal support window
                                        // is open.
                                        Mouse.OverrideCursor = null;
                                        
                                        // Modal; SupportToolWindow receives the prepared file
                                        // through PatientSupportFile.
                                        new SupportToolWindow { Owner = this, PatientSupportFile = file2 }.ShowDialog();
                                    }
                                    else
                                    {
                                        MessageWindow.Show(this, Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_PatientMissingReceiverFiles));
                                    }
                                }
                                finally
                                {
                                    Mouse.OverrideCursor = null;
                                }
                            }
                        }
                        else
                        {
                            // An unauthorized receiver gets a message and no support window.
                            MessageWindow.Show(this, Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_ReceiverNotAuthorizedMessage));
                        }
                    }
                }

                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Applies one edited target glucose range to every selected patient after a Yes/No
        /// confirmation. If the global patient context is among them, it is updated last through
        /// its in-memory object, followed by DoHandlePatientContextChanged.
        /// </summary>
        private void m_ctrlPatientEditTarget_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_ctrlPatientDataGrid.SelectedItems.Count >= 1)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // New-range mode with a fixed name; default and quick-pick choices are
                    // enabled.
                    EditGlucoseRangeWindow editGlucoseRangeWindow = new EditGlucoseRangeWindow {
                        IsNewRange = true,
                        IsNameEditable = false,
                        AllowDefault = true,
                        AllowQuickPick = true
                    };
                    editGlucoseRangeWindow.Owner = this;

                    // Load Target for the single patient selected or the Default if multiple patients selected
                    editGlucoseRangeWindow.Range = Program.GenerateDefaultTargetGlucoseRange();

                    // One selected patient shows that patient's current range; several start from
                    // the default range set just above.
                    if (m_ctrlPatientDataGrid.SelectedItems.Count == 1)
                    {
                        // Load Target for the one patient selected
                        editGlucoseRangeWindow.Range = Program.GetPatientTargetGlucoseRange((m_ctrlPatientDataGrid.SelectedItems[0] as XPatientContext).Id);
                    }

                    if (editGlucoseRangeWindow.ShowDialog() == true)
                    {
                        // The confirmation text includes the selected count, and the default
                        // answer is No.
                        string message = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmChangeTargetOnSelectedPatientsFormatString1, m_ctrlPatientDataGrid.SelectedItems.Count);
                        string title = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmChangeTargetForPatients);

                        MessageBoxResult messageBoxResult = MessageWindow.Show(this, message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        bool applyToGlobalPatient = false;
                        if (messageBoxResult == MessageBoxResult.Yes)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;

                            // Iterates the live SelectedItems; each item is cast to
                            // XPatientContext by the foreach, and any other item type throws.
                            foreach(XPatientContext xPatientContext in m_ctrlPatientDataGrid.SelectedItems)
                            {
                                // If the global patient exists and was selected for this operation,
                                // defere the setting of the target
                                
                                if (Program.GlobalPatientContext != null && xPatientContext.Id == Program.GlobalPatientContext.PatientId)
                                {
                                    // Deferred, so the global patient is updated through
                                    // Program.GlobalPatientContext after all others.
                                    applyToGlobalPatient = true;
                                    continue;
                                }

                                // Saves the range for this patient by Id.
                                Program.SetPatientTargetGlucoseRange(xPatientContext.Id, editGlucoseRangeWindow.Range);
                            }

                            // Cleared before the global-patient update; the finally clears it
                            // again.
                            Mouse.OverrideCursor = null;

                            //If the global patient was selected, Set the global patient context and control
                            // properly, and then set the target and handle it
                            if (applyToGlobalPatient)
                            {
                                // The in-memory context gets the range first, then the same range
                                // is saved by Id, and finally the change handler runs with false.
                                Program.GlobalPatientContext.TargetGlucoseRange = editGlucoseRangeWindow.Range;
                                Program.SetPatientTargetGlucoseRange(Program.GlobalPatientContext.PatientId, Program.GlobalPatientContext.TargetGlucoseRange);
                                DoHandlePatientContextChanged(false);
                            }
                        }
                    }
                }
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

        private void DoUpdateOptionsTab()
        {
        }

        /// <summary>
        /// Selects the combo box item whose Tag matches fontSize without running the user-change
        /// handler. Each Tag must be a number string in invariant format, such as "12" or "12.5"; a
        /// null or non-numeric Tag makes Double.Parse throw.
        /// </summary>
        private void DoInternalSelectCurrentApplicationFontSize(double fontSize)
        {
            foreach (ComboBoxItem comboItem in m_ctrlUserSelectedApplicationFontSize.Items)
            {
                double compareSize = Double.Parse(comboItem.Tag as string, CultureInfo.InvariantCulture);
                // Exact double equality; a size that matches no tag leaves the selection
                // unchanged.
                if (compareSize == fontSize)
                {
                    // Detaching the handler keeps this programmatic selection from running
                    // UserSelectedApplicationFontSize_SelectionChanged; it is reattached right
                    // after.
                    m_ctrlUserSelectedApplicationFontSize.SelectionChanged -= UserSelectedApplicationFontSize_SelectionChanged;
                    m_ctrlUserSelectedApplicationFontSize.SelectedItem = comboItem;
                    m_ctrlUserSelectedApplicationFontSize.SelectionChanged += UserSelectedApplicationFontSize_SelectionChanged;
                    // Stops at the first matching item.
                    break;
                }
            }
        }
    }
}
