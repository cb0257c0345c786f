using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows.Controls;

namespace Pridanor.Tools.DataManager
{
    public partial class EditA1cRecordWindow : Window
    {
        private const string TraceTitle = "Trace:EditA1cRecordWindow";

        // Generic delegate that all window commands must be marshaled through which maps our generic DoCommandSpecific method.
        // This is the heart of the MVC style implementation of this window.
        private event Action<string, object> PostMessage;
        private bool m_isLoaded;
        private bool m_isDirty;
        private bool m_hasErrors;
        public bool IsNew { get; set; }
        /// <summary>
        /// This must be set before Loaded, where it becomes the DataContext that every binding
        /// writes into.
        /// </summary>
        public XA1cData A1cData { get; set; }

        public EditA1cRecordWindow()
        {
            // None of this window's size, location or state is persisted. The save handler below
            // does nothing.
            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(this.m_windowSettings_SaveWindowSettings);
            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);

            this.Initialized += new EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);
            
            InitializeComponent();
        }

        /// <summary>
        /// This bindable property is used instead of Culture.Current, because we only want to change the culture
        /// for a certain identifiable section of the UI. So we must trigger a change event manually for this 
        /// property, so it is always bound to Culture.Current.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)this.GetValue(Program.CurrentCultureProperty); }
            set { this.SetValue(Program.CurrentCultureProperty, value); }
        }

        // We don't save settings
        private readonly WindowSettings m_windowSettings = new WindowSettings();

        /// <summary>
        /// This function is called when the event that indicates that the m_windowSettings object
        /// should save its settings is triggered. Give the object a chance to save it's window settings
        /// to the XML.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="xWindowSettings"></param>
        void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
            // No settings saved
        }

        void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            this.FontSize = Program.ApplicationFontSize;

            // Map our generic PostedMessage function to our specific DoCommandSpecific function
            this.PostMessage += DoCommandSpecific;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // These handlers are removed in Window_Closing. Without that, Program's events
                // would keep the closed window referenced and keep posting to it.
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

                var xWindowSettings = m_windowSettings.XWindowSettings;

                // Set the A1cData object as the DataContext so that all bound controls will
                // update this object
                this.DataContext = A1cData;

                // This must be set before the next calls. FireMessage drops messages and
                // DoUpdateWindow does nothing while it is false.
                m_isLoaded = true;

                // Give everything a second chance...
                DoApplyLanguage();

                // Render priority runs after queued Normal and DataBind work. This clears the
                // dirty flag only after the source updates from loading, including the date toggle
                // in DoApplyLanguage.
                FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                FireMessage("DoSafeClose");
            }
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            m_isLoaded = false;

            this.Initialized -= new EventHandler(Window_Initialized);
            this.Loaded -= new RoutedEventHandler(Window_Loaded);
            this.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);

            this.PostMessage -= DoCommandSpecific;
            Program.CultureChangedEvent -= Program_CultureChangedEvent;
            Program.DisplayUnitsChangedEvent -= Program_DisplayUnitsChangedEvent;

            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            m_windowSettings.HostWindow = null;

        }

        void FireMessage(string command)
        {
            // Using the postedMessage delegate provides the MVC abstraction.
            if (m_isLoaded)
            {
                FireMessage(command, null);
            }
        }

        void FireMessage(string command, object message)
        {
            // Using the postedMessage delegate provides the MVC abstraction.
            if (m_isLoaded)
            {
                FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        void FireMessage(DispatcherPriority priority, string command, object message)
        {
            // Using the postedMessage delegate provides the MVC abstraction.
            if (m_isLoaded)
            {
                // Messages run later on the UI thread, after the current handler returns. The
                // delegate is captured when queued, so a message posted before Closing still runs
                // after the unsubscribe there.
                Dispatcher.BeginInvoke(priority, this.PostMessage, command, new object[] { message });
            }
        }

        /// <summary>
        ///     Our master message processing function.
        /// </summary>
        private void DoCommandSpecific(string command, object message)
        {
            try
            {
                switch (command)
                {
                    case "DoUpdateWindow":
                        DoUpdateWindow();
                        break;
                    case "DoShowMessage":
                        // Shows an informational message to the user.
                        MessageWindow.Show(this, message as string, this.Title);
                        break;
                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title, MessageBoxButton.OK, 
                                    MessageBoxImage.Error, MessageBoxResult.None);
                        break;
                    case "DoSafeClose":
                        DoSafeClose((bool?)message);
                        break;
                    case "DoSetDirtyFlag":
                        m_isDirty = (bool) message;
                        DoUpdateWindow();
                        break;
                    case "DoUpdateAfterCultureChanged":
                        DoUpdateAfterCultureChanged();
                        break;
                    case "DoUpdateAfterDisplayUnitsChanged":
                        DoUpdateAfterDisplayUnitsChanged();
                        break;
                    // The throw is caught below, then logged and shown to the user.
                    default:
                        // Could not find the command specified.
                        throw new PridaNorException(
                            "Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
            }
        }

        void DoSafeClose(Nullable<bool> result)
        {
            // Get a list of our descendants and close ownedwindow first
            foreach (Window ownedWindow in this.OwnedWindows)
            {
                ownedWindow.Close();
            }

            // Setting DialogResult requires the window to have been shown with ShowDialog. A null
            // result, as from a message sent with no argument, leaves it null.
            this.DialogResult = result;
            this.Close();
        }

        /// <summary>
        ///     This function is called many places in the program by functions that need to update the window to reflect
        ///     some new state.
        /// </summary>
        private void DoUpdateWindow()
        {
            if (m_isLoaded)
            {
                // Updates the state of any visual controls based on commands.
                CommandManager.InvalidateRequerySuggested();
            }
        }


        void DoCheckForErrors()
        {
            // Only errors on these two controls block Save, and they are re-read on every requery.
            var myControlErrors = (ReadOnlyObservableCollection<ValidationError>)m_ctrlA1cValue.GetValue(Validation.ErrorsProperty);            
            var controlErrors = (ReadOnlyObservableCollection<ValidationError>)m_ctrlA1cDate.GetValue(Validation.ErrorsProperty);
            m_hasErrors = (myControlErrors.Count > 0) || (controlErrors.Count > 0);
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:EditA1cRecordWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    // The bindings edit A1cData in place, so earlier edits stay in it after Close.
                    // Callers tell the outcomes apart by DialogResult: false for Close, true for
                    // Save.
                    FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:EditA1cRecordWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    FireMessage("DoSafeClose", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Before load and after closing, both commands stay disabled.
                if (m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        DoCheckForErrors();
                        // Rules run only when a control pushes a value, not on load, so fields
                        // never edited carry no errors. A new, untouched record can therefore be
                        // saved.
                        e.CanExecute = (m_isDirty || IsNew) && !m_hasErrors;
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void DoApplyLanguage()
        {
            this.Title = Program.ResourceLookup(ResourceKeyTypes.EditA1cRecordWindow_Title);
            // Bindings with no ConverterCulture convert using the element's Language, so the typed
            // value and date are read under the program culture.
            m_ctrlA1cValue.Language = XmlLanguage.GetLanguage(Program.CurrentCulture.Name);
            m_ctrlA1cDate.Language = XmlLanguage.GetLanguage(Program.CurrentCulture.Name);

            // Force the EditEventTimePicker to reload itself under this new culture
            DateTime? currentDateTime = m_ctrlA1cDate.SelectedDate;
            // Clearing and restoring the date makes the DatePicker reformat under the new
            // Language. The restore pushes the value back to the source and raises SourceUpdated,
            // which sets m_isDirty.
            m_ctrlA1cDate.SelectedDate = null;
            m_ctrlA1cDate.SelectedDate = currentDateTime;
        }


        private void DoUpdateAfterCultureChanged()
        {
            this.CurrentCulture = Program.CurrentCulture;
            DoApplyLanguage();
            DoUpdateWindow();
        }

        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }
        
        /// <summary>
        /// If a control that causes an update to the A1C record, then mark the form
        /// as dirty. SourceUpdated handlers should attach to an A1cData object to ensure
        /// that a change occurs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DoMarkDirtyOnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            try
            {
                // Any source update marks the record dirty, even one that restores the original
                // value. Only DoSetDirtyFlag clears it.
                m_isDirty = true;
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Invalid text never reaches the source, so SourceUpdated does not fire. Requerying here
        /// keeps Save's state current while such text is typed.
        /// </summary>
        private void m_ctrlA1cValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            DoUpdateWindow();
        }

        private void m_ctrlA1cValue_Error(object sender, ValidationErrorEventArgs e)
        {
            // This is raised because NotifyOnValidationError is set, both when an error is added
            // and when one is removed.
            DoUpdateWindow();
        }

    }

    /// <summary>
    /// Provides validation for the number entry of the A1C Value
    /// Range is 0.1 to 99.9.
    /// </summary>
    public class A1cValueRule : ValidationRule
    {
        private double Min { get; set; }
        private double Max { get; set; }

        public A1cValueRule()
        {
            Min = 0.1;
            Max = 99.9;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Empty text leaves 0 here, which the range check rejects.
            double a1cValue = 0;
            string a1cStringValue = null;

            try
            {
                a1cStringValue = value as String;
                if (!String.IsNullOrEmpty(a1cStringValue))
                {
                    // With only AllowDecimalPoint, the parse rejects signs, group separators and
                    // leading or trailing blanks, so " 5.5" or "-5" fails through the catch below
                    // with the exception's message. The Trim after it does not help the parse. The
                    // culture passed to the rule decides the separator.
                    a1cValue = Double.Parse(value as String, System.Globalization.NumberStyles.AllowDecimalPoint, cultureInfo);
                    a1cStringValue = a1cStringValue.Trim();
                }

                // The pattern applies only when a separator is typed: one or two digits, then at
                // most one decimal digit. "12.5" and "5." pass, while "5.25" fails. Text without a
                // separator, such as "123", skips this check and is left to the range check. A
                // null value ends in the catch.
                if (a1cStringValue.Contains(System.Globalization.NumberFormatInfo.GetInstance(cultureInfo).NumberDecimalSeparator) && !System.Text.RegularExpressions.Regex.IsMatch(a1cStringValue, @"^\d{1,2}(\" + System.Globalization.NumberFormatInfo.GetInstance(cultureInfo).NumberDecimalSeparator + @"\d{0,1})?$"))
                {
                    return new ValidationResult(false, Program.ResourceLookup(ResourceKeyTypes.EditA1cRecordWindow_ValidateOnlyDigitsDecimalOnePlace));
                }
            }
            catch(Exception ex)
            {
                return new ValidationResult(false, ex.Message);
            }

            // Both limits are inclusive. Empty text leaves a1cValue at 0, so it fails here.
            if ((a1cValue < Min) || (a1cValue > Max))
            {
                return new ValidationResult(false, Program.ResourceLookup(ResourceKeyTypes.EditA1cRecordWindow_ValidateA1cValueRangeMinMaxFormatString2, Min, Max));
            }

            return new ValidationResult(true, null);
        }
    }
    /// <summary>
    /// Provies validation for the Date of the A1C record.
    /// </summary>
    public class A1cDateRule : ValidationRule
    {
        private DateTime Min { get; set; }
        private DateTime Max { get; set; }

        public A1cDateRule()
        {
            Min = new DateTime(2009, 1,1);
            // Max is taken when the rule is built, which happens with the window, so later dates
            // are rejected. A date picked today carries no time, so it stays at or below Max.
            Max = DateTime.Now;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                // Unboxing a cleared date (null) throws, so an empty date fails validation with
                // the exception's message.
                var date = (DateTime)value;
                if ((date < Min) || (date > Max))
                {
                    return new ValidationResult(false, Program.ResourceLookup(ResourceKeyTypes.EditA1cRecordWindow_ValidateA1cDateRangeMinMaxFormatString2, Min, Max));
                }
            }
            catch(Exception ex)
            {
                return new ValidationResult(false, ex.Message);
            }
            return new ValidationResult(true, null);
        }
    }

}
