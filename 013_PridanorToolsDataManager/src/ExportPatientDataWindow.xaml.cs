/*
 * Lets the user pick the date range for a patient data export: every date, the last 1 to 52 weeks,
 * or a custom range with an optional start and an optional finish bound. The choice is held in
 * DateOption, NumberOfWeeks, StartDate and FinishDate. It is read back from persisted window
 * settings on load and written into them only after DoSafeClose has been given true. Control
 * handlers update those properties and call DoUpdateWindow, which enables the matching controls
 * and computes m_isOkToSave, the flag the Save command's CanExecute reads. Closing, error messages
 * and culture updates are queued through FireMessage onto the dispatcher and routed by command
 * string in OnPostedMessage, all gated on m_isLoaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    public partial class ExportPatientDataWindow : Window
    {
        #region Constants

        /// <summary>
        /// Tag written to the session log at each traced entry point; CommandBinding_Executed
        /// appends the command name to it.
        /// </summary>
        private const string TraceTitle = "Trace:ExportPatientDataWindow";

        #endregion Constants

        #region Structures, enumerations, interfaces

        /// <summary>
        /// Unknown is the zero default and is rejected in Window_Loaded, so a restored setting must
        /// name one of the other three members.
        /// </summary>
        public enum DateOptionType
        {
            Unknown = 0,

            All = 1,

            LastWeeks = 2,

            Custom = 3
        }

        #endregion Structures, enumerations, interfaces

        #region Events

        /// <summary>
        /// FireMessage hands this event to Dispatcher.BeginInvoke; OnPostedMessage is attached to
        /// it in Window_Initialized and removed again in Window_Closing.
        /// </summary>
        private event Action<string, object> PostMessage;

        #endregion Events

        #region Properties

        /// <summary>
        /// After load this follows the checked radio button, and it is persisted as the member's
        /// name.
        /// </summary>
        public DateOptionType DateOption { get; set; }

        /// <summary>
        /// Used by the LastWeeks option; Window_Loaded offers the values 1 to 52 and selects this
        /// one.
        /// </summary>
        public int NumberOfWeeks { get; set; }

        /// <summary>
        /// DateTime.MinValue means no lower bound; Window_Loaded checks the start checkbox only
        /// when the value differs from it.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// DateTime.MaxValue means no upper bound, mirroring StartDate's sentinel.
        /// </summary>
        public DateTime FinishDate { get; set; }

        /// <summary>
        /// Backed by Program's shared dependency property and refreshed from Program.CurrentCulture
        /// when the culture changes.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// True from the end of a successful Window_Loaded until Window_Closing. While it is false,
        /// handlers and FireMessage do nothing, so events raised while Window_Loaded sets the
        /// initial checks and dates do not overwrite values read from settings.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Computed by DoUpdateWindow and read by CommandBinding_CanExecute to enable or disable
        /// Save.
        /// </summary>
        private bool m_isOkToSave;
        /// <summary>
        /// Set only by DoSafeClose; the settings callback writes the four values only while it is
        /// true, so Close or any other way out discards the changes.
        /// </summary>
        private bool m_isSaving;

        private WindowSettings m_windowSettings = new WindowSettings();

        #endregion Fields

        public ExportPatientDataWindow()
        {
            // Disable client features.
            m_windowSettings.SaveSize = false;
            // Only size, location and window-state persistence are turned off; the settings object
            // still stores this dialog's own attributes.
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;

            // Load persistent settings.
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            this.Closing += new CancelEventHandler(Window_Closing);
            // Handlers are attached before InitializeComponent, which raises Initialized while it
            // loads the markup.
            this.Initialized += new EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);

            InitializeComponent();

            // Defaults used when no persisted value exists; Window_Loaded replaces each one whose
            // attribute is present.
            DateOption = DateOptionType.All;
            NumberOfWeeks = 1;
            StartDate = DateTime.MinValue;
            FinishDate = DateTime.MaxValue;
        }

        /// <summary>
        /// Writes the four export options as attributes, but only while m_isSaving is true. For
        /// example, picking the last 4 weeks and pressing Save stores DateOption="LastWeeks" and
        /// NumberOfWeeks=4.
        /// </summary>
        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
            //
            // NOTE... This may be called during OnLoaded AND during OnClosing; so you must establish
            // a way to differentiate between saving and loading settings a little more closely.
            //
            if (m_isSaving)
            {
                if (xWindowSettings != null && xWindowSettings.IsNotNull())
                {
                    // Stored as the enum name so that GetAttributeAsEnum can parse it back in
                    // Window_Loaded.
                    xWindowSettings.SetAttribute("DateOption", DateOption.ToString());
                    xWindowSettings.SetAttribute("NumberOfWeeks", NumberOfWeeks);
                    xWindowSettings.SetAttribute("StartDate", StartDate);
                    xWindowSettings.SetAttribute("FinishDate", FinishDate);
                }
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            this.FontSize = Program.ApplicationFontSize;
            // Gives FireMessage a subscriber; without it the queued commands would have no
            // handler.
            PostMessage += new Action<string, object>(OnPostedMessage);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // These program-wide subscriptions are removed in Window_Closing.
                Program.CultureChangedEvent += new System.EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new System.EventHandler(Program_DisplayUnitsChangedEvent);

                // Each attribute is read only when it is present, so a missing one keeps its
                // constructor default.
                if (m_windowSettings.XWindowSettings != null)
                {
                    if (m_windowSettings.XWindowSettings.HasAttribute("DateOption"))
                    {
                        DateOption = (DateOptionType)m_windowSettings.XWindowSettings.GetAttributeAsEnum("DateOption", typeof(DateOptionType));
                    }
                    if (m_windowSettings.XWindowSettings.HasAttribute("NumberOfWeeks"))
                    {
                        NumberOfWeeks = m_windowSettings.XWindowSettings.GetAttribute<int>("NumberOfWeeks");
                    }
                    if (m_windowSettings.XWindowSettings.HasAttribute("StartDate"))
                    {
                        StartDate = m_windowSettings.XWindowSettings.GetAttribute<DateTime>("StartDate");
                    }
                    if (m_windowSettings.XWindowSettings.HasAttribute("FinishDate"))
                    {
                        FinishDate = m_windowSettings.XWindowSettings.GetAttribute<DateTime>("FinishDate");
                    }
                }

                // Populate the weeks.
                var list = new List<int>();
                for (int i = 1; i <= 52; i++)
                {
                    list.Add(i);
                }
                // The 1 to 52 list is supplied through DataContext, and the restored week count is
                // then selected from it.
                m_ctrlLastWeeks.DataContext = new ObservableCollection<int>(list);
                m_ctrlLastWeeks.SelectedItem = NumberOfWeeks;

                // Checking a radio button here raises its Checked handler, but m_isLoaded is still
                // false, so DateOption is not reassigned.
                switch (DateOption)
                {
                    case DateOptionType.All:
                        m_ctrlExportAll.IsChecked = true;
                        break;
                    case DateOptionType.LastWeeks:
                        m_ctrlExportLastWeeks.IsChecked = true;
                        break;
                    case DateOptionType.Custom:
                        m_ctrlExportCustom.IsChecked = true;
                        break;
                    default:
                    case DateOptionType.Unknown:
                        // Any value outside All, LastWeeks and Custom, including one cast from a
                        // bad setting, lands here and is handled by the catch below.
                        throw new PridaNorException("Unknown DateOption value.");
                }

                // The pickers receive the sentinel values too; the SelectedDateChanged handlers
                // ignore this because loading is not finished.
                m_ctrlStartDate.SelectedDate = StartDate;
                m_ctrlFinishDate.SelectedDate = FinishDate;

                if (StartDate != DateTime.MinValue)
                {
                    m_ctrlStartDateOption.IsChecked = true;
                }

                if (FinishDate != DateTime.MaxValue)
                {
                    m_ctrlFinishDateOption.IsChecked = true;
                }

                // Set only after every control holds its initial value, so user-driven handlers
                // start running from here on.
                m_isLoaded = true;

                DoApplyLanguage();
                // Computes enabled states and Save availability for the restored choice.
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));

                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                // Requests a close with no result, which DoSafeClose treats as not saving.
                FireMessage("DoSafeClose");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            // Cleared first so that no handler or FireMessage call acts while the window is being
            // torn down.
            m_isLoaded = false;

            this.Initialized -= new EventHandler(Window_Initialized);
            this.Loaded -= new RoutedEventHandler(Window_Loaded);
            this.Closing -= new CancelEventHandler(Window_Closing);
            PostMessage -= new Action<string, object>(OnPostedMessage);

            Program.CultureChangedEvent -= new System.EventHandler(Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new System.EventHandler(Program_DisplayUnitsChangedEvent);

            //
            // Save before disconnecting from persistent settings (just in case StudioWorkspace rebuilds the child windows.)
            // NOTE:  This should be the very last step during closing.
            //
            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            m_windowSettings.HostWindow = null;
        }

        /// <summary>
        /// The three overloads chain down to the dispatcher overload with Normal priority, and each
        /// one repeats the m_isLoaded check.
        /// </summary>
        private void FireMessage(string command)
        {
            if (m_isLoaded)
            {
                FireMessage(command, null);
            }
        }

        private void FireMessage(string command, Object message)
        {
            if (m_isLoaded)
            {
                FireMessage(System.Windows.Threading.DispatcherPriority.Normal, command, message);
            }
        }

        private void FireMessage(DispatcherPriority priority, string command, Object message)
        {
            if (m_isLoaded)
            {
                // BeginInvoke queues the call and returns at once. The command therefore runs
                // later on the UI thread, whether it was posted from a background thread or from
                // inside a command handler that must finish first.
                this.Dispatcher.BeginInvoke(priority, this.PostMessage, command, message);
            }
        }

        /// <summary>
        /// Runs queued commands on the UI thread; exceptions here are logged and shown directly
        /// instead of being queued again.
        /// </summary>
        private void OnPostedMessage(string command, Object message)
        {
            try
            {
                switch (command)
                {
                    case "DoUpdateWindow":
                        DoUpdateWindow();
                        break;
                    case "DoShowMessage":
                        // DoShowMessage is called from background threads and it is helpful
                        // to pass a string to FireMessage(...) as the message variable... However
                        // we must reset it to an object here.
                        MessageWindow.Show(this, message as string, Title);
                        break;
                    case "DoShowUnhandledException":
                        MessageWindow.Show(
                            this,
                            ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message,
                            this.Title,
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand,
                            MessageBoxResult.None);
                        break;
                    case "DoSafeClose":
                        // The message must be a bool or null; the single-argument FireMessage
                        // passes null.
                        DoSafeClose((bool?)message);
                        break;                    
                    case "DoUpdateAfterCultureChanged":
                        DoUpdateAfterCultureChanged();
                        break;
                    case "DoUpdateAfterDisplayUnitsChanged":
                        DoUpdateAfterDisplayUnitsChanged();
                        break;
                    default:
                        // An unrecognised command string throws, and the catch below reports it.
                        throw new PridaNorException("Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
            }
        }

        /// <summary>
        /// Closes owned windows first, then reports the result through DialogResult and closes this
        /// window.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            // Set before Close, because the settings callback may run while the window closes;
            // true saves, while false or null does not.
            m_isSaving = result ?? false;
            foreach (Window window in this.OwnedWindows)
            {
                window.Close();
            }
            this.DialogResult = result;
            this.Close();
        }

        /// <summary>
        /// Recomputes control enablement and whether Save is allowed. All and LastWeeks always
        /// allow Save. Custom allows it only when at least one bound checkbox is checked and
        /// StartDate &lt;= FinishDate. With only the start checked, FinishDate is MaxValue and Save
        /// is allowed; with neither checked, or with the start three days after the finish, it is
        /// not.
        /// </summary>
        private void DoUpdateWindow()
        {
            if (m_isLoaded)
            {
                bool enableLastWeeks = false;
                bool enableSpecificDates = false;
                bool enableStartDate = false;
                bool enableFinishDate = false;
                m_isOkToSave = true;

                if (m_ctrlExportLastWeeks.IsChecked.GetValueOrDefault())
                {
                    enableLastWeeks = true;
                }

                if (m_ctrlExportCustom.IsChecked.GetValueOrDefault())
                {
                    enableSpecificDates = true;

                    // Validate later.
                    m_isOkToSave = false;

                    if (m_ctrlStartDateOption.IsChecked.GetValueOrDefault())
                    {
                        enableStartDate = true;
                        if (StartDate <= FinishDate)
                        {
                            m_isOkToSave = true;
                        }
                    }

                    if (m_ctrlFinishDateOption.IsChecked.GetValueOrDefault())
                    {
                        enableFinishDate = true;
                        if (StartDate <= FinishDate)
                        {
                            m_isOkToSave = true;
                        }
                    }
                }

                m_ctrlLastWeeks.IsEnabled = enableLastWeeks;
                m_ctrlStartDateOption.IsEnabled = enableSpecificDates;
                m_ctrlFinishDateOption.IsEnabled = enableSpecificDates;
                m_ctrlStartDate.IsEnabled = enableStartDate;
                m_ctrlFinishDate.IsEnabled = enableFinishDate;
                // Hidden rather than Collapsed, so the layout keeps its space when a picker is
                // hidden.
                m_ctrlStartDate.Visibility = (enableStartDate) ? Visibility.Visible : Visibility.Hidden;
                m_ctrlFinishDate.Visibility = (enableFinishDate) ? Visibility.Visible : Visibility.Hidden;

                // Makes WPF query CommandBinding_CanExecute again, so Save follows the new
                // m_isOkToSave at once.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Close and Save both end in DoSafeClose, with false and true respectively; the close is
        /// queued, not run inside this handler.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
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

        /// <summary>
        /// CanExecute stays at its default of false before load, and for Save while m_isOkToSave is
        /// false.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        if (m_isOkToSave)
                        {
                            e.CanExecute = true;
                        }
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
            this.Title = Program.ResourceLookup(ResourceKeyTypes.ExportPatientDataWindow_Title);
        }

        /// <summary>
        /// Takes the program's new culture and then reapplies the title and control state.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            this.CurrentCulture = Program.CurrentCulture;
            DoApplyLanguage();
            DoUpdateWindow();
        }

        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        /// <summary>
        /// This may be raised off the UI thread, so the work is posted through the dispatcher.
        /// </summary>
        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                // This may be invoked from outside the main thread. Delegate if necessary.
                FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                // This may be invoked from outside the main thread. Delegate if necessary.
                FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }

        /// <summary>
        /// Each radio handler records its option and refreshes control state; the equivalent
        /// handlers follow the same pattern.
        /// </summary>
        private void m_ctrlExportAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    DateOption = DateOptionType.All;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlExportLastWeeks_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    DateOption = DateOptionType.LastWeeks;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlExportCustom_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    DateOption = DateOptionType.Custom;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Gives a finish bound a usable value. If the picker still holds the MaxValue sentinel, it
        /// is set to today first, then copied into FinishDate.
        /// </summary>
        private void m_ctrlFinishDateOption_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    if (m_ctrlFinishDate.SelectedDate.Value == DateTime.MaxValue)
                    {
                        // Assigning SelectedDate also raises m_ctrlFinishDate_SelectedDateChanged,
                        // which sets the same FinishDate.
                        m_ctrlFinishDate.SelectedDate = DateTime.Now.Date;
                    }

                    FinishDate = m_ctrlFinishDate.SelectedDate.Value;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        /// <summary>
        /// Only the property is reset; the picker keeps its date, so checking the box again reuses
        /// that date instead of today.
        /// </summary>
        private void m_ctrlFinishDateOption_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    FinishDate = DateTime.MaxValue;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Mirror of the finish-bound handler: the MinValue sentinel in the picker is replaced by
        /// today before it is copied into StartDate.
        /// </summary>
        private void m_ctrlStartDateOption_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    if (m_ctrlStartDate.SelectedDate.Value == DateTime.MinValue)
                    {
                        m_ctrlStartDate.SelectedDate = DateTime.Now.Date;
                    }

                    StartDate = m_ctrlStartDate.SelectedDate.Value;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        /// <summary>
        /// Only StartDate is reset to the sentinel; the picker's date is kept for the next time the
        /// box is checked.
        /// </summary>
        private void m_ctrlStartDateOption_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    StartDate = DateTime.MinValue;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }

        }
        /// <summary>
        /// The picker is enabled only while its checkbox is checked, so this copies a live start
        /// bound and revalidates it against FinishDate.
        /// </summary>
        private void m_ctrlStartDate_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    StartDate = m_ctrlStartDate.SelectedDate.Value;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        /// <summary>
        /// Copies the finish bound and revalidates it, so a finish before the start disables Save.
        /// </summary>
        private void m_ctrlFinishDate_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    FinishDate = m_ctrlFinishDate.SelectedDate.Value;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// SelectedValue is one of the 1 to 52 integers placed in the list by Window_Loaded.
        /// </summary>
        private void m_ctrlLastWeeks_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    NumberOfWeeks = (int)m_ctrlLastWeeks.SelectedValue;
                    DoUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
    }
}
