/*
 * Handles the Options tab of the main window. Most handlers copy one control's state or Tag into a
 * static Program setting, and several also write a session log entry. Handlers for checked,
 * selection and text changes act only once m_isLoaded is set, so events raised while the window
 * sets up its controls leave stored settings alone. Every event handler catches any exception,
 * logs its full text and passes the message on through FireMessage. The patient display editor
 * works as a cycle: DoInitializePatientDisplayOptionFields fills five selectors,
 * DoUpdatePatientDisplayOption copies stored values in, edits rerun
 * DoValidatePatientDisplayOptions, and Save, Cancel or Defaults end the edit. Loading or resetting
 * all settings refreshes every option control and the patient grid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
namespace Pridanor.Tools.DataManager
{
    // Interaction logic for MainWindow.xaml
    /// <summary>
    /// Contains the main UI of the application
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Event Handlers


        #region Optins Setting Event Handlers

        /// <summary>
        /// The m_isLoaded check makes selection changes raised while the window is still loading
        /// update nothing. Only the first added item is used.
        /// </summary>
        private void UserSelectedApplicationFontSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // e.AddedItems is empty when the selection is cleared rather than changed, and
                // that case is skipped instead of being indexed.
                if ((this.m_isLoaded) && (e.AddedItems.Count > 0))
                {
                    // An added item that is not a ComboBoxItem becomes null through the as cast
                    // and is then ignored, with no log entry at all.
                    System.Windows.Controls.ComboBoxItem item = e.AddedItems[0] as System.Windows.Controls.ComboBoxItem;
                    if (item != null)
                    {
                        // The trace entry is written only once a usable item exists, so ignored
                        // selection events leave nothing in the session log.
                        Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                        // The Tag is parsed with the invariant culture so that a value such as
                        // "12.5" reads the same in any UI language. A missing or non-numeric Tag
                        // throws, and that is reported through the catch.
                        System.Double fontSize = System.Double.Parse(item.Tag as string, System.Globalization.CultureInfo.InvariantCulture);
                        // The parsed value goes to the setting without a range check, so the Tag
                        // values offered in the combo box are what limit the sizes a user can
                        // pick.
                        Program.ApplicationFontSize = fontSize;
                        // ToString here uses the current culture, so the logged text may read
                        // "12,5" even though the parse above read "12.5" with the invariant
                        // culture.
                        Pridanor.Common.ProgramContext.Current.AddSessionLogEntry("Font Size = " + fontSize.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.ToString carries the exception type, message and stack trace into the log,
                // while only the shorter ex.Message is passed along with the message name. The
                // same pair of calls ends every event handler in this file.
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }

        }

        /// <summary>
        /// select the correct culture item
        /// </summary>
        /// <param name="defaultCulture">culture to select</param>
        private void DoInternalSelectDefaultCulture(System.Globalization.CultureInfo defaultCulture)
        {
            // Matching is on the item Tag against CultureInfo.Name, for example "en-US". If no
            // item's Tag matches, the current selection is left as it is.
            foreach (System.Windows.Controls.ComboBoxItem childItem in this.m_ctrlUserSelectedDefaultCulture.Items)
            {
                // The foreach casts each item to ComboBoxItem, so an item of any other type throws
                // InvalidCastException, and this method has no catch of its own to report it.
                string item = childItem.Tag as string;
                // A null defaultCulture throws NullReferenceException at .Name. The == comparison
                // is ordinal and case-sensitive, so a Tag of "en-us" does not match the name
                // "en-US".
                if (item == defaultCulture.Name)
                {
                    // Detach the handler while selecting so that setting SelectedItem here does
                    // not write the culture back to Program.DefaultCulture and log it as a user
                    // change.
                    this.m_ctrlUserSelectedDefaultCulture.SelectionChanged -= this.UserSelectedDefaultCulture_SelectionChanged;
                    this.m_ctrlUserSelectedDefaultCulture.SelectedItem = childItem;
                    this.m_ctrlUserSelectedDefaultCulture.SelectionChanged += this.UserSelectedDefaultCulture_SelectionChanged;
                    // Only the first item whose Tag matches is selected. Any later item with the
                    // same Tag is never reached.
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the culture the user picks into Program.DefaultCulture. A selection made by
        /// DoInternalSelectDefaultCulture never arrives here, because that method detaches this
        /// handler around its own change.
        /// </summary>
        private void UserSelectedDefaultCulture_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if ((this.m_isLoaded) && (e.AddedItems.Count > 0))
                {
                    System.Windows.Controls.ComboBoxItem item = e.AddedItems[0] as System.Windows.Controls.ComboBoxItem;
                    // As with the font size, an added item that is not a ComboBoxItem is skipped
                    // without logging.
                    if (item != null)
                    {
                        Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                        // A Tag that is not a string becomes null here, and new CultureInfo(null)
                        // throws ArgumentNullException, which ends in the same catch below.
                        string newCulture = item.Tag as string;
                        // A Tag that is not a valid culture name throws here, before the setting
                        // is changed, and the error is reported through the catch.
                        Program.DefaultCulture = new CultureInfo(newCulture);

                        // CultureInfo.ToString returns the culture name, so the entry reads like
                        // "Default Culture = de-DE".
                        Pridanor.Common.ProgramContext.Current.AddSessionLogEntry("Default Culture = " + Program.DefaultCulture.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// This pair of handlers maps the checkbox state directly onto the setting. While the
        /// window is loading, neither handler writes.
        /// </summary>
        private void m_ctrlPromptForResetAfterDownload_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    // Only the trace title marks this change in the session log. Unlike the font
                    // size and culture handlers, the new value itself is not logged.
                    Program.IsPromptForResetAfterDownload = true;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlPromptForResetAfterDownload_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    Program.IsPromptForResetAfterDownload = false;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// The auto-load option follows the same pattern as the prompt option: Checked writes true
        /// and Unchecked writes false, each only once m_isLoaded is set.
        /// </summary>
        private void m_ctrlOptionAutoLoadPatientAtStartup_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    // As with the other checkboxes, this write is not followed by a log entry
                    // holding the new value.
                    Program.IsAutoLoadPatientAtStartup = true;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlOptionAutoLoadPatientAtStartup_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    Program.IsAutoLoadPatientAtStartup = false;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Only the Checked events of the two unit radio buttons are handled. Checking one button
        /// unchecks the other, so one handler fires for each switch.
        /// </summary>
        private void m_ctrlGlucoseDisplayUnitsMgdl_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    // False here stands for mg/dL display. This handler and the mmol handler below
                    // are the only places in this file that write IsDisplayMMolUnits.
                    Program.IsDisplayMMolUnits = false;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Counterpart of the mg/dL handler: checking the mmol button sets IsDisplayMMolUnits to
        /// true.
        /// </summary>
        private void m_ctrlGlucoseDisplayUnitsMmol_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    Program.IsDisplayMMolUnits = true;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Export format works the same way: XML when this button is checked, tab-delimited when
        /// the other one is checked.
        /// </summary>
        private void m_ctrlExportDataFormatXml_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    // XML export is represented as IsPatientDataExportFormatXml set to true.
                    Program.IsPatientDataExportFormatXml = true;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Tab-delimited export has no setting of its own. It exists only as
        /// IsPatientDataExportFormatXml being false.
        /// </summary>
        private void m_ctrlExportDataFormatTabDelimited_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    Program.IsPatientDataExportFormatXml = false;
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        #region Patient Display Options Handling

        /// <summary>
        /// Builds the one list of patient fields shared by the five display selectors. Each pair
        /// holds a field key, which the selectors carry as SelectedValue and Save stores, and a
        /// localized label from Program.ResourceLookup. It has to run before
        /// DoUpdatePatientDisplayOption, since selecting a stored key needs the items to be in
        /// place.
        /// </summary>
        private void DoInitializePatientDisplayOptionFields()
        {
            // The list holds 18 fields, plus the "<None>" entry added below. The keys stay fixed,
            // but the labels are read from resources at this moment, so new labels appear only
            // when this method runs again.
            List<KeyValuePair<string, string>> fieldList = new List<KeyValuePair<string, string>>
            {     
                new KeyValuePair<string, string>("PatientNumber", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PatientNumber)),
                new KeyValuePair<string, string>("FirstName", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_FirstName)),
                new KeyValuePair<string, string>("LastName", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_LastName)),
                new KeyValuePair<string, string>("MiddleName", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_MiddleName)),
                new KeyValuePair<string, string>("Initials", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Initials)),
                new KeyValuePair<string, string>("DisplayName", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DisplayName)),
                new KeyValuePair<string, string>("DoctorsName", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DoctorsName)),
                new KeyValuePair<string, string>("PatientIdentifier", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PatientIdentifier)),
                new KeyValuePair<string, string>("OtherIdentifier", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_OtherIdentifier)),
                new KeyValuePair<string, string>("DateOfBirth", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_DateOfBirth)),
                new KeyValuePair<string, string>("Gender", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Gender)),
                new KeyValuePair<string, string>("EMail", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_EMailAddress)),
                new KeyValuePair<string, string>("PhoneNumber", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PhoneNumber)),
                new KeyValuePair<string, string>("PhoneExtension", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_PhoneExtension)),
                new KeyValuePair<string, string>("SerialNumber", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_SerialNumber)),
                new KeyValuePair<string, string>("Comments", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_Comments)),
                new KeyValuePair<string, string>("SiteIdentifier", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_SiteIdentifier)),
                new KeyValuePair<string, string>("StudyIdentifier", Program.ResourceLookup(ResourceKeyTypes.PatientInfo_StudyIdentifier)),
            };

            // Items are sorted by their localized display text, not by key, so the order follows
            // the current language.
            fieldList.Sort((KeyValuePair<string, string> first, KeyValuePair<string, string> second) =>
            {
                // The InvariantCulture comparison gives the same ordering whatever the current
                // culture is. List.Sort is not stable, so two labels that compare equal may come
                // out in either order.
                return string.Compare(first.Value, second.Value, StringComparison.InvariantCulture);
            });

            // The "<None>" entry is inserted after sorting so that it stays first. Its
            // empty-string key is the value that means "no field" in every selector and in the
            // saved options.
            fieldList.Insert(0, new KeyValuePair<string, string>(string.Empty, string.Format("<{0}>", Program.ResourceLookup(ResourceKeyTypes.Common_None))));

            // All five selectors share one list instance, so the list must not be changed after
            // this point or every selector will see the change.
            this.m_ctrlPatientFields1.ItemsSource = fieldList;
            this.m_ctrlPatientFields2.ItemsSource = fieldList;
            this.m_ctrlPatientFields3.ItemsSource = fieldList;
            this.m_ctrlPatientFields4.ItemsSource = fieldList;
            this.m_ctrlPatientFields5.ItemsSource = fieldList;

            // Selecting the empty key shows "<None>" until saved settings are applied by
            // DoUpdatePatientDisplayOption.
            this.m_ctrlPatientFields1.SelectedValue = string.Empty;
            // These assignments can raise the field SelectionChanged handlers, which do nothing
            // until m_isLoaded is set.
            this.m_ctrlPatientFields2.SelectedValue = string.Empty;
            this.m_ctrlPatientFields3.SelectedValue = string.Empty;
            this.m_ctrlPatientFields4.SelectedValue = string.Empty;
            this.m_ctrlPatientFields5.SelectedValue = string.Empty;
        }

        /// <summary>
        /// Copies the saved patient display fields and separators into the controls.
        /// PatientFieldNameList must hold at least five entries and PatientFieldSeparatorList at
        /// least four, or indexing throws. A null entry is shown as the "&lt;None&gt;" key or as an
        /// empty separator.
        /// </summary>
        private void DoUpdatePatientDisplayOption()
        {
            // Stored names map by position: entry 0 goes to the first selector and entry 4 to the
            // fifth. Any entries past index 4 are not read.
            this.m_ctrlPatientFields1.SelectedValue = string.IsNullOrEmpty(Program.PatientFieldNameList[0]) ? string.Empty : Program.PatientFieldNameList[0];
            this.m_ctrlPatientFields2.SelectedValue = string.IsNullOrEmpty(Program.PatientFieldNameList[1]) ? string.Empty : Program.PatientFieldNameList[1];
            this.m_ctrlPatientFields3.SelectedValue = string.IsNullOrEmpty(Program.PatientFieldNameList[2]) ? string.Empty : Program.PatientFieldNameList[2];
            this.m_ctrlPatientFields4.SelectedValue = string.IsNullOrEmpty(Program.PatientFieldNameList[3]) ? string.Empty : Program.PatientFieldNameList[3];
            this.m_ctrlPatientFields5.SelectedValue = string.IsNullOrEmpty(Program.PatientFieldNameList[4]) ? string.Empty : Program.PatientFieldNameList[4];

            // Four separator boxes go with the five fields. Setting Text here can raise the
            // separator TextChanged handlers, which rerun validation, so the Save and Cancel
            // handlers disable both buttons after calling this method.
            this.m_ctrlPatientSeparator1.Text = string.IsNullOrEmpty(Program.PatientFieldSeparatorList[0]) ? string.Empty : Program.PatientFieldSeparatorList[0];
            this.m_ctrlPatientSeparator2.Text = string.IsNullOrEmpty(Program.PatientFieldSeparatorList[1]) ? string.Empty : Program.PatientFieldSeparatorList[1];
            this.m_ctrlPatientSeparator3.Text = string.IsNullOrEmpty(Program.PatientFieldSeparatorList[2]) ? string.Empty : Program.PatientFieldSeparatorList[2];
            this.m_ctrlPatientSeparator4.Text = string.IsNullOrEmpty(Program.PatientFieldSeparatorList[3]) ? string.Empty : Program.PatientFieldSeparatorList[3];

        }
        /// <summary>
        /// Saving requires the first field to be set. Cancel stays enabled either way so that an
        /// edit can always be discarded.
        /// </summary>
        private void DoValidatePatientDisplayOptions()
        {
            // Only the first selector is checked, so fields 2 to 5 and every separator may be left
            // empty. A SelectedValue that is not a string reads as null here and counts as unset,
            // which keeps Save disabled.
            if (!string.IsNullOrEmpty(this.m_ctrlPatientFields1.SelectedValue as string))
            {
                this.m_ctrlPatientDisplaySave.IsEnabled = true;
                this.m_ctrlPatientDisplayCancel.IsEnabled = true;
            }
            else
            {
                this.m_ctrlPatientDisplaySave.IsEnabled = false;
                this.m_ctrlPatientDisplayCancel.IsEnabled = true;
            }
        }

        #endregion

        #region Default Chart Options Handling

        /// <summary>
        /// The sender's Tag string is stored as the default chart. A null Tag stores null.
        /// </summary>
        private void DefaultChartOption_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    // A sender that is not a Control is ignored, and nothing beyond the trace
                    // title is logged.
                    System.Windows.Controls.Control item = sender as System.Windows.Controls.Control;
                    if (item != null)
                    {
                        string newDefaultChartCommand = item.Tag as string;
                        // The Tag string is stored as it is. No list of valid chart commands is
                        // checked here.
                        Program.DefaultChartAfterDownload = newDefaultChartCommand;
                    }
                }
            }
            catch (Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        #endregion

        #region Application Appearance Handling

        /// <summary>
        /// Applies and stores the appearance named by the checked control's Tag. The m_isLoaded
        /// check means Checked events raised while the window loads never reach
        /// DoChangeTabAppearance.
        /// </summary>
        private void ApplicationTabAppearance_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                    // A sender that is not a Control leaves both the appearance and the stored
                    // setting unchanged.
                    System.Windows.Controls.Control item = sender as System.Windows.Controls.Control;
                    if (item != null)
                    {
                        string newApplicationTabAppearance = item.Tag as string;
                        // The new appearance is applied before it is stored. If applying it
                        // throws, the stored setting keeps its previous value.
                        this.DoChangeTabAppearance(newApplicationTabAppearance);
                        Program.ApplicationTabAppearance = newApplicationTabAppearance;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }

        }
        #endregion

        #region Glucose Range Options Handling

        /// <summary>
        /// This click handler has no m_isLoaded check. It edits the default target range in a modal
        /// dialog and saves only when the dialog returns true.
        /// </summary>
        private void m_ctrlEditDefaultTargetGlucoseRange_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);

                // The dialog edits the default range: the name is locked, a new range cannot be
                // created, and the default values are allowed.
                EditGlucoseRangeWindow editRangeDisplay = new EditGlucoseRangeWindow();
                editRangeDisplay.Owner = this;
                editRangeDisplay.IsNewRange = false;
                editRangeDisplay.IsNameEditable = false;
                editRangeDisplay.AllowDefault = true;
                // The dialog starts from a freshly generated default range. On confirmation, the
                // Range property is read back and saved, holding whatever the dialog left in it.
                editRangeDisplay.Range = Program.GenerateDefaultTargetGlucoseRange();
                editRangeDisplay.UseInternalDefaults = true;
                // ShowDialog blocks until the dialog closes, and with Owner set the dialog stays
                // above this window.
                bool? result = editRangeDisplay.ShowDialog();
                // A null result from the dialog counts as cancel, so nothing is saved unless the
                // user confirms.
                if (result ?? false)
                {
                    Program.SaveDefaultTargetGlucoseRange(editRangeDisplay.Range);
                    // The label is rebuilt from Program after saving, so it shows the stored
                    // range.
                    this.DoUpdateDisplayOfDefaultTargetGlucoseRange();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Regenerates the default range from Program and shows its ToString text, so the label
        /// matches the stored range after an edit, a load or a reset.
        /// </summary>
        private void DoUpdateDisplayOfDefaultTargetGlucoseRange()
        {
            Pridanor.Common.Data.GlucoseRange defaultRange = Program.GenerateDefaultTargetGlucoseRange();
            this.m_ctrlDefaultTargetGlucoseRangeDisplay.Content = defaultRange.ToString();
        }

        #endregion

        #region Patient Display Option Handling

        /// <summary>
        /// Collects the editor controls into an XPatientDisplayOptions object and stores it through
        /// Program.SavePatientDisplayInfo.
        /// </summary>
        private void m_ctrlPatientDisplaySave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                // Selector values are read with an as string cast, so a selector with no value
                // saves null. Separator text is saved exactly as typed, leading and trailing
                // spaces included.
                Pridanor.Common.Data.XPatientDisplayOptions options = new Pridanor.Common.Data.XPatientDisplayOptions()
                {
                    PatientDisplayField1 = this.m_ctrlPatientFields1.SelectedValue as string,
                    PatientDisplayField2 = this.m_ctrlPatientFields2.SelectedValue as string,
                    PatientDisplayField3 = this.m_ctrlPatientFields3.SelectedValue as string,
                    PatientDisplayField4 = this.m_ctrlPatientFields4.SelectedValue as string,
                    PatientDisplayField5 = this.m_ctrlPatientFields5.SelectedValue as string,
                    PatientDisplaySeparator1 = this.m_ctrlPatientSeparator1.Text,
                    PatientDisplaySeparator2 = this.m_ctrlPatientSeparator2.Text,
                    PatientDisplaySeparator3 = this.m_ctrlPatientSeparator3.Text,
                    PatientDisplaySeparator4 = this.m_ctrlPatientSeparator4.Text
                };

                // If saving throws, the catch below runs, and the controls and buttons keep their
                // edited state.
                Program.SavePatientDisplayInfo(options);
                // Reloads the controls from Program after the save, so the controls show what was
                // stored rather than what was typed.
                this.DoUpdatePatientDisplayOption();
                // Both buttons are disabled once the controls match the stored options. Any later
                // field or separator change enables them again through
                // DoValidatePatientDisplayOptions.
                this.m_ctrlPatientDisplaySave.IsEnabled = false;
                this.m_ctrlPatientDisplayCancel.IsEnabled = false;

                // The patient grid is refreshed because the patient name display in it depends on
                // these options.
                this.DoRefreshPatientGridList();
                // DoUpdateWindow runs last, after the grid has been rebuilt with the new display
                // options.
                this.DoUpdateWindow();
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Discards unsaved edits in the patient display editor.
        /// </summary>
        private void m_ctrlPatientDisplayCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                // Cancel restores the controls from the stored options. Program settings are left
                // untouched.
                this.DoUpdatePatientDisplayOption();
                // Reloading the controls can enable the buttons again through the change handlers,
                // so both are disabled after the reload and not before.
                this.m_ctrlPatientDisplaySave.IsEnabled = false;
                this.m_ctrlPatientDisplayCancel.IsEnabled = false;

            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Places the default display settings in the editor without storing them.
        /// </summary>
        private void m_ctrlPatientDisplayDefaults_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);
                // A fresh options object gives its own defaults. Any value that is empty falls
                // back to the literals below. For example, with all fields empty the result is
                // LastName ", " FirstName " [" SerialNumber "]".
                Pridanor.Common.Data.XPatientDisplayOptions defaultOptions = new Pridanor.Common.Data.XPatientDisplayOptions();

                // The fallback keys "LastName", "FirstName" and "SerialNumber" must stay among the
                // keys built in DoInitializePatientDisplayOptionFields for these selections to
                // show an item.
                this.m_ctrlPatientFields1.SelectedValue = string.IsNullOrEmpty(defaultOptions.PatientDisplayField1) ? "LastName" : defaultOptions.PatientDisplayField1;
                this.m_ctrlPatientFields2.SelectedValue = string.IsNullOrEmpty(defaultOptions.PatientDisplayField2) ? "FirstName" : defaultOptions.PatientDisplayField2;
                this.m_ctrlPatientFields3.SelectedValue = string.IsNullOrEmpty(defaultOptions.PatientDisplayField3) ? "SerialNumber" : defaultOptions.PatientDisplayField3;
                // Fields 4 and 5 fall back to the empty key, which shows "<None>".
                this.m_ctrlPatientFields4.SelectedValue = string.IsNullOrEmpty(defaultOptions.PatientDisplayField4) ? string.Empty : defaultOptions.PatientDisplayField4;
                this.m_ctrlPatientFields5.SelectedValue = string.IsNullOrEmpty(defaultOptions.PatientDisplayField5) ? string.Empty : defaultOptions.PatientDisplayField5;

                this.m_ctrlPatientSeparator1.Text = string.IsNullOrEmpty(defaultOptions.PatientDisplaySeparator1) ? ", " : defaultOptions.PatientDisplaySeparator1;
                this.m_ctrlPatientSeparator2.Text = string.IsNullOrEmpty(defaultOptions.PatientDisplaySeparator2) ? " [" : defaultOptions.PatientDisplaySeparator2;
                this.m_ctrlPatientSeparator3.Text = string.IsNullOrEmpty(defaultOptions.PatientDisplaySeparator3) ? "]" : defaultOptions.PatientDisplaySeparator3;
                // The fourth separator falls back to empty text, matching the two unused fields.
                this.m_ctrlPatientSeparator4.Text = string.IsNullOrEmpty(defaultOptions.PatientDisplaySeparator4) ? string.Empty : defaultOptions.PatientDisplaySeparator4;
                // Defaults are only placed in the controls here. Nothing is stored until Save is
                // clicked, so both buttons are enabled.
                this.m_ctrlPatientDisplaySave.IsEnabled = true;
                this.m_ctrlPatientDisplayCancel.IsEnabled = true;
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// The five selector handlers and the four separator handlers all just rerun
        /// DoValidatePatientDisplayOptions, so Save follows the state of field 1. None of them
        /// writes a session log entry.
        /// </summary>
        private void m_ctrlPatientFields1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// A separator never decides whether Save is enabled, but editing one still reruns
        /// validation, and validation always enables Cancel.
        /// </summary>
        private void m_ctrlPatientSeparator1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// A change to field 2 cannot change whether Save is enabled. It reruns the same check on
        /// field 1 and enables Cancel.
        /// </summary>
        private void m_ctrlPatientFields2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlPatientSeparator2_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Field 3 is handled the same way as fields 2, 4 and 5.
        /// </summary>
        private void m_ctrlPatientFields3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// As with the other separators, any text, including empty text, is accepted here.
        /// </summary>
        private void m_ctrlPatientSeparator3_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlPatientFields4_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlPatientSeparator4_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Field 5 is the last selector. There is no fifth separator box to go with it.
        /// </summary>
        private void m_ctrlPatientFields5_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded)
                {
                    this.DoValidatePatientDisplayOptions();
                }
            }
            catch (Exception ex)
            {

                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        #endregion

        #region Manage Options

        /// <summary>
        /// Writes all application settings to an XML file chosen by the user.
        /// </summary>
        private void m_ctrlSaveSettingsToFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);

                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // The suggested name only fills in the dialog. The user can change both the name
                // and the folder.
                dlg.FileName = "MyApplicationSettings.xml";
                // The filter needs "text|pattern" pairs. Resource text is looked up with the
                // pipe-free variant so that it cannot break this format.
                dlg.Filter = Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_ApplicationSettings) + " (*.xml)|*.xml|" + Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_AllFiles) + "(*.*)|*.*";
                dlg.DefaultExt = "xml";

                // A cancelled dialog returns false, and a null result is treated the same way, so
                // nothing is written in either case.
                bool? dlgResult = dlg.ShowDialog(this);
                if (dlgResult ?? false)
                {
                    // No control refresh follows a save, unlike the load and reset handlers below.
                    Program.SaveApplicationSettings(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Replaces the current settings with those read from an XML file chosen by the user.
        /// </summary>
        private void m_ctrlLoadSettingsFromFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);

                // The open dialog suggests no file name. Its filter matches the one in the save
                // dialog, so files written there are listed here.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_ApplicationSettings) + " (*.xml)|*.xml|" + Program.ResourceLookupNoPipe(ResourceKeyTypes.FileFilter_AllFiles) + "(*.*)|*.*";
                dlg.DefaultExt = "xml";

                bool? dlgResult = dlg.ShowDialog(this);
                if (dlgResult ?? false)
                {
                    // After loading, every options control and the patient grid are refreshed,
                    // because any setting may have changed. A load failure throws before the
                    // refresh and is reported through the catch.
                    Program.LoadApplicationSettings(dlg.FileName);
                    this.DoUpdateAllOptionControls();
                    this.DoRefreshPatientGridList();
                }

            }
            catch (Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Resets every application setting to its default after the user confirms.
        /// </summary>
        private void m_ctrlResetAllSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntry(MainWindow.TraceTitle);

                // Cancel is the default button, so an accidental Enter does not reset the
                // settings.
                System.Windows.MessageBoxResult result = MessageWindow.Show(this, ResourceKeyTypes.CommonMessage_ConfirmResetAllSettings, ResourceKeyTypes.CommonMessage_ResetAllSettings, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.Cancel);
                // Only OK goes ahead with the reset. Cancel or any other result leaves the
                // settings untouched.
                if (result == System.Windows.MessageBoxResult.OK)
                {                                       
                    // Resetting needs the same refresh of the controls and the patient grid as
                    // loading does.
                    Program.ResetAllApplicationSettings();
                    this.DoUpdateAllOptionControls();
                    this.DoRefreshPatientGridList();
                }
            }
            catch (Exception ex)
            {
                Pridanor.Common.ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(Pridanor.Common.LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        #endregion

        #region Handling helpers

        /// <summary>
        /// Expands or collapses every options section at once. A new section has to be added here
        /// to take part.
        /// </summary>
        private void DoToggleOptionExpanders(bool isExpanded)
        {
            // The nine expanders are set one after another. Setting IsExpanded to the value it
            // already holds leaves that expander as it is.
            this.m_ctrlOptionsExpanderGlucoseDisplayUnits.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderDataExportType.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderDefaultChart.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderQuickPrint.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderHealthCare.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderPatientDisplay.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderGlucoseRangeLists.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderManageOptions.IsExpanded = isExpanded;
            this.m_ctrlOptionsExpanderApplicationAppearance.IsExpanded = isExpanded;
        }

        #endregion
    }
}
