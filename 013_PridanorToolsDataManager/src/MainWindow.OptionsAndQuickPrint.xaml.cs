/*
 * Handles the main window's options area and quick print buttons: expanding or collapsing option
 * groups, editing the glucose range lists, switching the web portal display, and configuring or
 * running quick print reports. Most handlers first write TraceTitle to the session log and then
 * pass the work on to Program or a dialog. Exceptions are logged synchronously with their full
 * text, and only the message goes on to FireMessage. DoUpdateAllOptionControls copies the stored
 * settings into the controls. A quick print goes from the launch dialog to
 * DoHandleQuickPrintReport, which builds a PDF and opens or prints it, after which
 * DoUpdateQuickPrintControls refreshes the three configure buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    public partial class MainWindow : System.Windows.Window
    {
        #region Event Handlers

        /// <summary>
        /// Passes true to DoToggleOptionExpanders; the collapse handler below passes false.
        /// </summary>
        private void m_ctrlExpandAllOptions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                DoToggleOptionExpanders(true);
            }
            catch (Exception ex)
            {
                // ex.ToString() keeps the stack trace in the log, while FireMessage gets only the
                // short message.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlCollapseAllOptions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                DoToggleOptionExpanders(false);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlOptionConfigureGlucoseRangeFilters_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // The filter list is handed to the dialog, and dlg.ItemList is saved only when the
                // dialog is accepted; cancelling or closing discards the edits.
                List<GlucoseRange> ranges = Program.GetGlucoseRangeFilters();
                ManageGlucoseRangesWindow dlg = new ManageGlucoseRangesWindow();
                dlg.Owner = this;
                dlg.ItemList = ranges;
                bool? retVal = dlg.ShowDialog();

                // ShowDialog returns bool?, so comparing with true treats both false and null as
                // "not accepted".
                if (retVal == true)
                {
                    Program.SaveGlucoseRangeList(dlg.ItemList);
                    ProgramContext.Current.AddSessionLogEntry("Application Glucose Range Filters list updated!");
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlOptionConfigurePredefinedTargetGlucoseRanges_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                List<GlucoseRange> ranges = Program.GetPredefinedTargetGlucoseRangeList();
                ManageGlucoseRangesWindow dlg = new ManageGlucoseRangesWindow();
                dlg.Owner = this;
                dlg.ItemList = ranges;
                // Unlike the filter dialog above, this one is given the generator method itself as
                // a delegate, not a list it has produced.
                dlg.DefaultSourceGlucoseRanges = Program.GeneratePredefinedTargetGlucoseRangeList;
                bool? retVal = dlg.ShowDialog();

                if (retVal == true)
                {
                    Program.SavePredefinedTargetGlucoseRangeList(dlg.ItemList);
                    ProgramContext.Current.AddSessionLogEntry("Application Predefined Target Glucose Range list updated!");
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlOptionDisplayWebPortal_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting IsChecked from code, as DoUpdateAllOptionControls does, also raises this
                // event. The m_isLoaded check keeps events raised before the window is loaded from
                // writing to Program or to the log.
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    Program.IsDisplayWebPortal = true;
                    DoUpdateWebPortal();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlOptionDisplayWebPortal_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    Program.IsDisplayWebPortal = false;
                    DoUpdateWebPortal();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Only reads settings and pushes them into the controls; nothing is saved here. Each radio
        /// pair is set from one value and its opposite, so exactly one button of the pair ends up
        /// checked.
        /// </summary>
        private void DoUpdateAllOptionControls()
        {
            this.DoInternalSelectDefaultCulture(Program.DefaultCulture);
            this.DoInternalSelectCurrentApplicationFontSize(Program.ApplicationFontSize);
            this.DoSetDefaultChartRadioButton(Program.DefaultChartAfterDownload);
            this.DoSetTabAppearanceRadioButton(Program.ApplicationTabAppearance);
            this.DoUpdateQuickPrintControls();
            this.DoUpdateDisplayOfDefaultTargetGlucoseRange();
            this.DoUpdateWebPortal();

            // With IsDisplayMMolUnits true, the mg/dL button is unchecked and the mmol button is
            // checked.
            m_ctrlGlucoseDisplayUnitsMgdl.IsChecked = Program.IsDisplayMMolUnits == false;
            m_ctrlGlucoseDisplayUnitsMmol.IsChecked = Program.IsDisplayMMolUnits == true;
            m_ctrlOptionAutoLoadPatientAtStartup.IsChecked = Program.IsAutoLoadPatientAtStartup;
            m_ctrlPromptForResetAfterDownload.IsChecked = Program.IsPromptForResetAfterDownload;
            m_ctrlExportDataFormatXml.IsChecked = Program.IsPatientDataExportFormatXml;
            // Export format is a single flag: true selects XML, and false selects tab-delimited.
            m_ctrlExportDataFormatTabDelimited.IsChecked = !Program.IsPatientDataExportFormatXml;
            // Changing IsChecked here can raise the web portal Checked or Unchecked handler, which
            // calls DoUpdateWebPortal again when m_isLoaded is set.
            m_ctrlOptionDisplayWebPortal.IsChecked = Program.IsDisplayWebPortal;

            this.DoUpdatePatientDisplayOption();
            // After a refresh from stored values, the patient display save and cancel buttons
            // start disabled.
            m_ctrlPatientDisplaySave.IsEnabled = false;
            m_ctrlPatientDisplayCancel.IsEnabled = false;
        }

        /// <summary>
        /// Does nothing at all, not even logging, when no patient is loaded in
        /// GlobalPatientContext.
        /// </summary>
        private void DoLaunchQuickPrintWindow()
        {
            try
            {
                if (Program.GlobalPatientContext != null)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // open dialog to determine which report to run...
                    QuickPrintLaunchWindow dlg = new QuickPrintLaunchWindow();
                    dlg.Owner = this;
                    bool? retVal = dlg.ShowDialog();

                    if (retVal == true)
                    {
                        // "Print" sends the report straight to the printer and "View" opens it.
                        // Any other action string, or a cancelled dialog, runs no report.
                        if (dlg.QuickPrintAction == "Print")
                        {
                            this.DoHandleQuickPrintReport(dlg.QuickPrintReportNumber, true);
                        }
                        else if (dlg.QuickPrintAction == "View")
                        {
                            this.DoHandleQuickPrintReport(dlg.QuickPrintReportNumber, false);
                        }
                    }

                    // Runs whether or not the dialog was accepted.
                    this.DoUpdateQuickPrintControls();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlQuickPrintConfigure_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // The button's Tag carries the quick print slot number, for example "2" becomes 2.
                // A null Tag converts to 0.
                Control ctrl = sender as Control;
                Int32 reportNumber = Convert.ToInt32(ctrl.Tag);

                this.DoQuickPrintConfigureReport(reportNumber);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// if a quick print report is launched with a click, user can preview or send to printer...
        /// </summary>
        private void DoHandleQuickPrintReport(Int32 reportNumber, bool isDirectToPrinter)
        {
            try
            {
                // Shows the wait cursor while the report is generated; the finally block clears
                // the override on every path.
                Mouse.OverrideCursor = Cursors.Wait;
                ProgramContext.Current.AddSessionLogEntry(TraceTitle + " : ReportNumber " + reportNumber);

                // generate report...
                string pdfFullname = this.DoGenerateQuickPrintReport(reportNumber, Program.GlobalPatientContext);

                // If generation returns an empty path or the file is not on disk, nothing is
                // opened and no message is shown.
                if (!String.IsNullOrEmpty(pdfFullname) && File.Exists(pdfFullname))
                {
                    // The verb depends on isDirectToPrinter: "Print" when true, "Open" when false.
                    this.DoStartProcessOnFile(pdfFullname, isDirectToPrinter ? "Print" : "Open");
                }
            }
            catch (PridaNorException ex)
            {
                // A PridaNorException is shown to the user directly in a message window. Any other
                // exception goes through FireMessage like the other handlers.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageWindow.Show(this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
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

        /// <summary>
        /// Has no try/catch of its own; m_ctrlQuickPrintConfigure_Click catches anything thrown
        /// here.
        /// </summary>
        private void DoQuickPrintConfigureReport(Int32 reportNumber)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle + " : ReportNumber " + reportNumber);

            XQuickPrintConfiguration config = Program.GetQuickPrintConfiguration(reportNumber);
            QuickPrintConfigurationWindow dlg = new QuickPrintConfigurationWindow();
            dlg.Owner = this;
            dlg.QuickPrintConfiguration = config;
            bool? retVal = dlg.ShowDialog();
            if (retVal == true)
            {
                config = dlg.QuickPrintConfiguration;
                // Stamps the modification time only when the dialog is accepted.
                config.DateModified = DateTimeOffset.Now;

                // A name that is blank or only whitespace is replaced with the resource format
                // string filled in with the slot number. A non-empty name is checked in trimmed
                // form but stored unchanged, with any surrounding spaces kept.
                string name = config.Name.Trim();
                if (String.IsNullOrEmpty(name))
                {
                    name = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_PrintConfigurationFormatString1, reportNumber);
                    config.Name = name;
                }

                string desc = config.Description.Trim();
                if (String.IsNullOrEmpty(desc))
                {
                    // A description of only spaces becomes empty, so DoUpdateQuickPrintControls
                    // shows no tooltip for it.
                    config.Description = string.Empty;
                }

                // Saves the configuration and then refreshes the button captions so the new name
                // shows at once.
                Program.SetQuickPrintConfiguration(dlg.QuickPrintConfiguration);
                this.DoUpdateQuickPrintControls();
            }
        }

        /// <summary>
        /// Slots 1 to 3 are handled one after another. Each button shows the configuration name,
        /// and an empty description clears the tooltip instead of leaving an empty one.
        /// </summary>
        private void DoUpdateQuickPrintControls()
        {
            XQuickPrintConfiguration config1 = Program.GetQuickPrintConfiguration(1);
            m_ctrlOptionQuickPrint1Configure.Content = config1.Name;
            if (String.IsNullOrEmpty(config1.Description))
            {
                m_ctrlOptionQuickPrint1Configure.ToolTip = null;
            }
            else
            {
                m_ctrlOptionQuickPrint1Configure.ToolTip = config1.Description;
            }

            XQuickPrintConfiguration config2 = Program.GetQuickPrintConfiguration(2);
            m_ctrlOptionQuickPrint2Configure.Content = config2.Name;
            if (String.IsNullOrEmpty(config2.Description))
            {
                m_ctrlOptionQuickPrint2Configure.ToolTip = null;
            }
            else
            {
                m_ctrlOptionQuickPrint2Configure.ToolTip = config2.Description;
            }

            XQuickPrintConfiguration config3 = Program.GetQuickPrintConfiguration(3);
            m_ctrlOptionQuickPrint3Configure.Content = config3.Name;
            if (String.IsNullOrEmpty(config3.Description))
            {
                m_ctrlOptionQuickPrint3Configure.ToolTip = null;
            }
            else
            {
                m_ctrlOptionQuickPrint3Configure.ToolTip = config3.Description;
            }
        }

        #endregion
    }
}
