/*
 * Runs a dialog for choosing days of the week, either one preset (whole week, weekdays or
 * weekends) or any set of single days, read and written through SelectedDaysOfWeek, with
 * IsMultipleSelect choosing the mode. On Loaded it builds both option lists, marks the entries
 * that match the incoming selection and binds them to the two list controls. After that, radio
 * button and check box handlers rewrite SelectedDaysOfWeek and set m_isDirty. Deferred work goes
 * through FireMessage, which queues a command string on the Dispatcher for OnPostedMessage, but
 * only while m_isLoaded is true, from the end of Loaded setup until Closing starts. The Save
 * command closes the dialog with a true result and Close closes it with false; Save is enabled
 * only when the window is dirty and, in multiple mode, at least one day is checked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.ComponentModel;
using System.Windows.Threading;
using Pridanor.Common;
using Pridanor.Client.Common;
using Pridanor.Common.Data;
using Pridanor.Tools.DataManager;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for SelectDaysOfTheWeekWindow.xaml
    /// </summary>
    public partial class SelectDaysOfTheWeekWindow : Window
    {
        #region Private fields and constants.

        /// <summary>
        /// Every session log entry this window writes starts with this text, and the command
        /// handlers append the command name after it.
        /// </summary>
        private const string TraceTitle = "Trace:SelectDaysOfTheWeekWindow";
        WindowSettings m_windowSettings = new WindowSettings();
        /// <summary>
        /// Private event used as the Dispatcher queue target: FireMessage passes its delegate to
        /// BeginInvoke, and OnPostedMessage is its only subscriber, added in Window_Initialized and
        /// removed in Window_Closing.
        /// </summary>
        private event Action<string, object> PostMessage;
        /// <summary>
        /// Gates all queued messages and the selection clearing in m_ctrlSelectMultiple_Checked; it
        /// is false until Window_Loaded has built the lists, and false again once closing starts.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Set by user changes to the selection and cleared by the DoSetDirtyFlag message queued at
        /// load; Save can only run while it is true.
        /// </summary>
        private bool m_isDirty;

        #endregion

        #region Public properties.

        /// <summary>
        /// Holds the incoming selection shown at load and the result read after the dialog closes.
        /// An empty list matches the AllWeek preset; in single mode it becomes the chosen option's
        /// own list, not a copy.
        /// </summary>
        public List<DaysOfWeek> SelectedDaysOfWeek { get; set; }
        /// <summary>
        /// Chooses the mode shown at load, with false listing the presets and true checking single
        /// days; the Select Multiple toggle handlers update it later, and Save's enable test reads
        /// it.
        /// </summary>
        public bool IsMultipleSelect { get; set; }

        /// <summary>
        /// Used to cause Databinding updates when culture is changed
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)this.GetValue(Program.CurrentCultureProperty); }
            set { this.SetValue(Program.CurrentCultureProperty, value); }
        }

        #endregion

        #region Construction and initialization methods.

        public SelectDaysOfTheWeekWindow()
        {
            // Whatever these hold when Loaded fires is what DoUpdateOptionsLists shows, since it
            // reads them only once.
            this.SelectedDaysOfWeek = new List<DaysOfWeek>();
            this.IsMultipleSelect = false;

            // With all four flags off, none of size, location, minimized or maximized state is
            // flagged to be kept.
            this.m_windowSettings.SaveSize = false;
            this.m_windowSettings.SaveLocation = false;
            this.m_windowSettings.SaveMinimized = false;
            this.m_windowSettings.SaveMaximized = false;
            this.m_windowSettings.HostWindow = this;
            this.m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            // These handlers are attached before InitializeComponent, which raises Initialized as
            // the XAML load finishes, so Window_Initialized still runs.
            this.Closing += new CancelEventHandler(Window_Closing);
            this.Initialized += new EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);
            InitializeComponent();
        }

        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, Pridanor.Common.XObject xWindowSettings)
        {
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            this.FontSize = Program.ApplicationFontSize;
            // Subscribing here means OnPostedMessage is in place before Loaded queues its first
            // message.
            this.PostMessage += new Action<string, object>(this.OnPostedMessage);
        }

        /// <summary>
        /// Fully initializes the form after it is safely created and initialized.
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event arguments.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // These Program events are static, so Window_Closing must undo these subscriptions
                // or the static delegate lists would keep this window reachable.
                Program.CultureChangedEvent += new System.EventHandler(this.Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new System.EventHandler(this.Program_DisplayUnitsChangedEvent);

                // Initialize the controls with form's current contents.
                XObject xWindowSettings = m_windowSettings.XWindowSettings;

                // The lists are built while m_isLoaded is still false, so if setting
                // m_ctrlSelectMultiple.IsChecked raises m_ctrlSelectMultiple_Checked, that handler
                // keeps the incoming SelectedDaysOfWeek instead of clearing it.
                this.DoUpdateOptionsLists();
                this.DoApplyLanguage();
                this.m_isLoaded = true;
                // Queued at Render priority, below Normal and DataBind, so it runs after items
                // already queued at those priorities and clears any dirty mark set before then,
                // leaving Save disabled until the user changes something.
                this.FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
                this.DoUpdateWindow();
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                System.Windows.MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + exception.Message, this.Title);
                this.FireMessage("DoSafeClose");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Clearing m_isLoaded first turns every FireMessage into a no-op, so nothing new is
            // queued while the handlers below are detached.
            this.m_isLoaded = false;
            // Removing with new delegate instances works because delegate equality compares target
            // and method.
            this.Initialized -= new System.EventHandler(this.Window_Initialized);
            this.Loaded -= new RoutedEventHandler(this.Window_Loaded);
            this.Closing -= new CancelEventHandler(this.Window_Closing);
            this.PostMessage -= new Action<string, object>(this.OnPostedMessage);
            Program.CultureChangedEvent -= new System.EventHandler(this.Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new System.EventHandler(this.Program_DisplayUnitsChangedEvent);
            this.m_windowSettings.SaveWindowSettings -= m_windowSettings_SaveWindowSettings;
            this.m_windowSettings.HostWindow = null;
        }

        #endregion

        #region Private event handlers mapped from XAML.

        #region Message routing handlers.

        /// <summary>
        /// Fires a delegated message to be processed later.
        /// </summary>
        private void FireMessage(string command)
        {
            if (this.m_isLoaded)
            {
                // Passes a null message; for DoSafeClose that becomes a null DialogResult.
                this.FireMessage(command, null);
            }
        }

        /// <summary>
        /// Pass a message to this window.
        /// </summary>
        /// <param name="command">Message command token.</param>
        /// <param name="message">Message data.</param>
        private void FireMessage(string command, object message)
        {
            if (this.m_isLoaded)
            {
                this.FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        /// <summary>
        /// Pass a message to this window with a specified priority.
        /// </summary>
        /// <param name="command">Message command token.</param>
        /// <param name="priority">Dequeue priority.</param>
        /// <param name="message">Message data.</param>
        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            if (this.m_isLoaded)
            {
                // BeginInvoke returns at once and later calls PostMessage(command, message) on
                // this window's Dispatcher thread, so the handler runs after the current one
                // finishes; the delegate is read now, while it still holds OnPostedMessage.
                this.Dispatcher.BeginInvoke(priority, this.PostMessage, command, message);
            }
        }

        /// <summary>
        /// Receives notifications of async messages for this window.
        /// </summary>
        /// <param name="command">Message command token.</param>
        /// <param name="message">Message data.</param>
        private void OnPostedMessage(string command, object message)
        {
            try
            {
                // Commands are matched by exact string; any other string throws, and the catch
                // below logs it and shows its message.
                switch (command)
                {
                    case "DoUpdateWindow":
                        this.DoUpdateWindow();
                        break;

                    case "DoShowMessage":
                        MessageWindow.Show(this, message as string, this.Title);
                        break;

                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                        break;

                    case "DoSafeClose":
                        // The message must be a bool or null; it becomes the DialogResult, true
                        // from Save and false from Close.
                        this.DoSafeClose((bool?)message);
                        break;

                    case "DoUpdateAfterCultureChanged":
                        this.DoUpdateAfterCultureChanged();
                        break;

                    case "DoUpdateAfterDisplayUnitsChanged":
                        this.DoUpdateAfterDisplayUnitsChanged();
                        break;

                    case "DoSetDirtyFlag":
                        // The message is unboxed as bool, so this command needs a true or false
                        // value; the refresh lets Save's enabled state follow the new flag.
                        this.m_isDirty = (bool)message;
                        this.DoUpdateWindow();
                        break;

                    default:
                        throw new Pridanor.Common.PridaNorException("Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                System.Windows.MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + exception.Message, this.Title);
            }
        }

        /// <summary>
        /// Closes child windows and this window safely.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            foreach (Window window in this.OwnedWindows)
            {
                window.Close();
            }

            // DialogResult can only be set on a window opened with ShowDialog; on a modeless
            // window WPF throws InvalidOperationException, which OnPostedMessage catches and
            // reports.
            this.DialogResult = result;
            this.Close();
        }

        #endregion

        #region Private methods.

        /// <summary>
        /// Updates the window by invalidating commands. This will
        /// force re-evaluation of the CanExecute methods on all RelayCommands.
        /// </summary>
        private void DoUpdateWindow()
        {
            if (this.m_isLoaded)
            {
                // Asks CommandManager to raise RequerySuggested, which makes bound commands re-run
                // CommandBinding_CanExecute, so Save follows m_isDirty and the selection.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region ContentCommandBinding.

        /// <summary>
        /// Handles command executions. Simply dispatches the command to the
        /// window's current content.
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event arguments.</param>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Both commands close through the queue, so the window closes after this handler
                // returns; Close gives false and Save gives true as DialogResult.
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", true);
                }
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                this.FireMessage("DoShowUnhandledException", exception.Message);
            }
        }

        /// <summary>
        /// Tests to see if a command can be executed.
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event arguments.</param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Before load and once closing starts, CanExecute stays at its default of false,
                // so neither command is enabled.
                if (this.m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        // Example: in multiple mode with the dirty flag set and no day checked,
                        // Count is 0, so Save is disabled; in single mode any dirty choice enables
                        // it, even AllWeek with its empty list.
                        e.CanExecute = (this.m_isDirty == true && (IsMultipleSelect == false || SelectedDaysOfWeek.Count > 0));
                    }
                }
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                this.FireMessage("DoShowUnhandledException", exception.Message);
            }
        }

        #endregion

        #region Window-based methods.

        /// <summary>
        /// Has no body; it is called at load and after each culture change.
        /// </summary>
        private void DoApplyLanguage()
        {
        }

        /// <summary>
        /// Performs an actual culture change.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            this.CurrentCulture = Program.CurrentCulture;
            this.DoApplyLanguage();
            this.DoUpdateWindow();
        }

        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        #region Global notification handlers.

        /// <summary>
        /// Handles global notification to change culture.
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event arguments.</param>
        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            // Nothing happens before load or after closing starts; otherwise the refresh is
            // deferred through the queue instead of running inside Program's event.
            if (m_isLoaded)
                this.FireMessage("DoUpdateAfterCultureChanged");
        }

        /// <summary>
        /// Handles global notification to change display units.
        /// </summary>
        /// <param name="sender">Object that sent this event.</param>
        /// <param name="e">Event arguments.</param>
        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
                this.FireMessage("DoUpdateAfterDisplayUnitsChanged");
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// One entry in either list: Name is the key, DisplayName the looked-up label, DaysOfWeek
        /// the days it stands for, and IsSelected the mark DoUpdateOptionsLists sets before
        /// binding. The radio and check box handlers get it back from the sender's Tag.
        /// </summary>
        private class DaysOfTheWeekOption
        {
            public DaysOfTheWeekOption()
            {
                this.Name = string.Empty;
                this.DisplayName = string.Empty;
                // Starts with an empty day list, which the AllWeek preset keeps.
                this.DaysOfWeek = new List<DaysOfWeek>();
                this.IsSelected = false;
            }

            public string Name { get; set; }
            public string DisplayName { get; set; }
            public List<DaysOfWeek> DaysOfWeek { get; set; }
            public bool IsSelected { get; set; }
        }

        private void DoUpdateOptionsLists()
        {
            // Fresh lists are built on each call, so marks from an earlier call do not carry over.
            List<DaysOfTheWeekOption> oneDayList = this.DoCreateSingleSelectListOfOptions();
            List<DaysOfTheWeekOption> sevenDayList = this.DoCreateMultipleSelectListOfOptions();

            if (this.IsMultipleSelect == false)
            {
                // A preset matches only with the same days in the same order: an empty selection
                // matches AllWeek, while Saturday then Sunday does not match Weekends, which lists
                // Sunday then Saturday, so no preset is marked.
                DaysOfTheWeekOption showThisOne = oneDayList.Where(item =>
                    item.DaysOfWeek.SequenceEqual(SelectedDaysOfWeek)).FirstOrDefault();
                if (showThisOne != null)
                    showThisOne.IsSelected = true;
            }
            else
            {
                // Each day in the selection marks its single-day entry; a duplicate day marks the
                // same entry again, and a day with no entry is skipped.
                this.m_ctrlSelectMultiple.IsChecked = true;

                foreach (DaysOfWeek dow in this.SelectedDaysOfWeek)
                {
                    DaysOfTheWeekOption showThisOne = sevenDayList.Where(item =>
                        item.DaysOfWeek[0] == dow).FirstOrDefault();
                    if (showThisOne != null)
                        showThisOne.IsSelected = true;
                }
            }

            // Both lists are bound whatever the mode, so switching mode later shows a list that is
            // already built.
            this.m_ctrlSingleSelectOptionsList.ItemsSource = oneDayList;
            this.m_ctrlMultipleSelectOptionsList.ItemsSource = sevenDayList;
        }

        private List<DaysOfTheWeekOption> DoCreateSingleSelectListOfOptions()
        {
            // The presets: the whole week (an empty list, which the callers read as every day),
            // weekdays and weekends, each day list in DaysOfWeek order.
            List<DaysOfTheWeekOption> list = new List<DaysOfTheWeekOption>();
            list.Add(new DaysOfTheWeekOption()
            {
                Name = "AllWeek",
                DisplayName = Program.ResourceLookup(ResourceKeyTypes.Common_AllWeek)
            });
            list.Add(new DaysOfTheWeekOption()
            {
                Name = "Weekdays",
                DisplayName = Program.ResourceLookup(ResourceKeyTypes.Common_Weekdays),
                DaysOfWeek = new List<DaysOfWeek>() { DaysOfWeek.Monday, DaysOfWeek.Tuesday, DaysOfWeek.Wednesday, DaysOfWeek.Thursday, DaysOfWeek.Friday }
            });
            list.Add(new DaysOfTheWeekOption()
            {
                Name = "Weekends",
                DisplayName = Program.ResourceLookup(ResourceKeyTypes.Common_Weekends),
                DaysOfWeek = new List<DaysOfWeek>() { DaysOfWeek.Sunday, DaysOfWeek.Saturday }
            });
            return list;
        }

        private List<DaysOfTheWeekOption> DoCreateMultipleSelectListOfOptions()
        {
            List<DaysOfTheWeekOption> list = new List<DaysOfTheWeekOption>();
            // One single-day entry per enum value, in the order Enum.GetValues returns, each
            // labelled with its localized enum text.
            foreach (DaysOfWeek value in Enum.GetValues(typeof(DaysOfWeek)))
            {
                List<DaysOfWeek> singleDayList = new List<DaysOfWeek>();
                singleDayList.Add(value);
                string displayValue = Program.GetLocalizedEnumString(value);
                DaysOfTheWeekOption oneDayItem = new DaysOfTheWeekOption()
                {
                    Name = value.ToString(),
                    DisplayName = displayValue,
                    DaysOfWeek = singleDayList,
                    IsSelected = false
                };
                list.Add(oneDayItem);
            }
            return list;
        }

        private void m_ctrlSelectMultiple_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Once loaded, switching to multiple mode empties the selection, so Save's test
                // fails until a day is checked.
                this.m_ctrlMultipleSelectPanel.Visibility = System.Windows.Visibility.Visible;
                this.IsMultipleSelect = true;
                if (this.m_isLoaded == true)
                    SelectedDaysOfWeek.Clear();
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                this.FireMessage("DoShowUnhandledException", exception.Message);
            }
        }

        private void m_ctrlSelectMultiple_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Switching back to single mode keeps the checked days in SelectedDaysOfWeek until
                // a preset is chosen.
                this.m_ctrlMultipleSelectPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.IsMultipleSelect = false;
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                this.FireMessage("DoShowUnhandledException", exception.Message);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Tag carries the bound option. A sender that is not a loaded control tagged with
                // an option is ignored, so the initial check applied by binding is not a choice.
                Control radio = sender as Control;
                if ((radio != null) && radio.IsLoaded && (radio.Tag is DaysOfTheWeekOption))
                {
                    DaysOfTheWeekOption item = radio.Tag as DaysOfTheWeekOption;

                    // Takes the option's own list object, so choosing AllWeek gives an empty list.
                    this.SelectedDaysOfWeek = item.DaysOfWeek;
                    this.m_isDirty = true;
                    // Routes Save to this window; when the binding runs CommandBinding_Executed,
                    // that queues DoSafeClose with true, so one preset pick ends the dialog.
                    ApplicationCommands.Save.Execute(null, this);
                }
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                this.FireMessage("DoShowUnhandledException", exception.Message);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Any check marks the window dirty, even from an untagged sender or for a day
                // already in the list.
                this.m_isDirty = true;

                Control radio = sender as Control;
                if ((radio != null) && (radio.Tag is DaysOfTheWeekOption))
                {
                    DaysOfTheWeekOption item = radio.Tag as DaysOfTheWeekOption;
                    // Each day entry holds exactly one day, so index 0 is that day.
                    DaysOfWeek dow = item.DaysOfWeek[0];
                    int indexMatch = SelectedDaysOfWeek.FindIndex(delegate(DaysOfWeek item2)
                    {
                        return (item2 == dow);
                    });

                    // Adding only when absent keeps the list free of duplicates, and sorting keeps
                    // it in ascending enum order whatever order the days were checked in.
                    if (indexMatch == -1)
                    {
                        SelectedDaysOfWeek.Add(dow);
                        SelectedDaysOfWeek.Sort();
                    }
                }
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                this.FireMessage("DoShowUnhandledException", exception.Message);
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.m_isDirty = true;

                Control radio = sender as Control;
                if ((radio != null) && (radio.Tag is DaysOfTheWeekOption))
                {
                    DaysOfTheWeekOption item = radio.Tag as DaysOfTheWeekOption;
                    DaysOfWeek dow = item.DaysOfWeek[0];
                    int indexMatch = SelectedDaysOfWeek.FindIndex(delegate(DaysOfWeek item2)
                    {
                        return (item2 == dow);
                    });

                    // Since CheckBox_Checked never adds a day twice, removing the first match
                    // takes the day out entirely; a day not in the list is ignored.
                    if (indexMatch >= 0)
                    {
                        SelectedDaysOfWeek.RemoveAt(indexMatch);
                    }
                }
            }
            catch (System.Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new Pridanor.Common.LogEntry(LogEntryCategory.Error, exception.ToString()));
                this.FireMessage("DoShowUnhandledException", exception.Message);
            }
        }
    }
}
