/*
 * A WPF dialog lets the user choose no, one or several time-of-day ranges for the current patient,
 * kept in SelectedTimesOfDay, which is read at load to preselect options and edited by the
 * selection handlers. On load, DoUpdateOptionsLists builds a single-select list that starts with
 * an all-day entry and a separate multiple-select list, both from the patient's ranges. UI work
 * and program-wide events pass through FireMessage, which queues a command on the dispatcher only
 * while m_isLoaded is true; OnPostedMessage then carries it out. Save and Close both end in
 * DoSafeClose, with DialogResult true or false, and Window_Closing unhooks every handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Pridanor.Common;
using Pridanor.Common.Data;
using System.ComponentModel;
using System.Windows.Threading;
using System;
using Pridanor.Client.Common;
using System.Linq;

namespace Pridanor.Tools.DataManager
{
    public partial class SelectTimesOfTheDayWindow : Window
    {
        #region Structures and Constants
        // Tracing
        private const string TraceTitle = "Trace:SelectTimesOfTheDayWindow";
        #endregion

        #region Fields
        /// <summary>
        /// Holds OnPostedMessage from Window_Initialized until Window_Closing; FireMessage passes
        /// it to Dispatcher.BeginInvoke, so commands run later on the UI thread instead of inside
        /// the caller.
        /// </summary>
        private event Action<string, object> PostMessage;
        /// <summary>
        /// Gates FireMessage, DoUpdateWindow, CanExecute and the mode switch; set true at the end
        /// of Window_Loaded, false in Window_Closing, and false for the duration of the list
        /// rebuild in m_ctrlCustomize_Click.
        /// </summary>
        private bool m_isLoaded = false;
        /// <summary>
        /// The constructor turns off all four save flags, and its SaveWindowSettings handler is
        /// empty.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();
        /// <summary>
        /// Save can execute only while this is true; the DoSetDirtyFlag message and the radio and
        /// checkbox handlers set it.
        /// </summary>
        private bool m_isDirty = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Handlers are attached before InitializeComponent, so the Initialized event raised while
        /// the XAML loads reaches Window_Initialized.
        /// </summary>
        public SelectTimesOfTheDayWindow()
        {
            this.IsTimesOfTheDayModified = false;
            // An empty list is shown as the all-day choice by DoUpdateOptionsLists.
            this.SelectedTimesOfDay = new List<Pridanor.Common.Data.TimeOfDayRange>();

            this.m_windowSettings.SaveSize = false;
            this.m_windowSettings.SaveLocation = false;
            this.m_windowSettings.SaveMinimized = false;
            this.m_windowSettings.SaveMaximized = false;
            this.m_windowSettings.HostWindow = this;
            this.m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            this.Closing += new CancelEventHandler(Window_Closing);
            this.Initialized += new EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);

            this.InitializeComponent();
        }
        #endregion
        #region Methods
        void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }
        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            this.FontSize = Program.ApplicationFontSize;
            this.PostMessage += new Action<string,object>(OnPostedMessage);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both are static events, so they keep a reference to this window until
                // Window_Closing removes them.
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);
                var xWindowSettings = this.m_windowSettings.XWindowSettings;
                this.DoUpdateOptionsLists();
                this.DoApplyLanguage();
                // Must come before FireMessage, which drops every command while m_isLoaded is
                // false.
                this.m_isLoaded = true;
                // Queued at Render priority, which the dispatcher runs after Normal and DataBind
                // work, so Save starts disabled once loading settles.
                this.FireMessage(System.Windows.Threading.DispatcherPriority.Render, "DoSetDirtyFlag", false);
                this.DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                // FireMessage queues this only if the failure came after m_isLoaded was set; the
                // null message becomes a null DialogResult.
                FireMessage("DoSafeClose");
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            // Cleared first, so any FireMessage call during or after closing is dropped rather
            // than queued against the detached PostMessage.
            this.m_isLoaded = false;
            // Removing with a new delegate works because delegate equality compares target and
            // method.
            this.Initialized -= new EventHandler(Window_Initialized);
            this.Loaded -= new RoutedEventHandler(Window_Loaded);
            this.Closing -= new CancelEventHandler(Window_Closing);
            this.PostMessage -= new Action<string,object>(OnPostedMessage);
            Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

            this.m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            // Drops the settings object's reference to this window.
            this.m_windowSettings.HostWindow = null;
        }
        /// <summary>
        /// Each overload fills a default (null message, then Normal priority) and forwards to the
        /// next, ending in the dispatcher call.
        /// </summary>
        private void FireMessage(string command)
        {
            if (this.m_isLoaded == true)
            {
                FireMessage(command, null);
            }
        }
        private void FireMessage(string command, object message)
        {
            if (this.m_isLoaded == true)
            {
                FireMessage(DispatcherPriority.Normal, command, message);
            }
        }
        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            if (this.m_isLoaded == true)
            {
                // BeginInvoke returns at once; the command runs when the dispatcher reaches the
                // given priority.
                this.Dispatcher.BeginInvoke(priority, this.PostMessage, command, message);
            }
        }
        /// <summary>
        /// Runs on the dispatcher for every queued command; an unknown command string throws into
        /// the catch below and is reported there.
        /// </summary>
        private void OnPostedMessage(string command, object message)
        {
            try
            {
                // Switch based on incoming command string.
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
                            MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        break;
                    case "DoSafeClose":
                        // Close sends false, Save sends true, and the one-argument overload sends
                        // null, which leaves DialogResult null.
                        this.DoSafeClose((bool?)message);
                        break;
                    case "DoUpdateAfterCultureChanged":
                        DoUpdateAfterCultureChanged();
                        break;
                    case "DoUpdateAfterDisplayUnitsChanged":
                        DoUpdateAfterDisplayUnitsChanged();
                        break;
                    case "DoSetDirtyFlag":
                        // The message must be a boxed bool; unboxing null here throws and lands in
                        // the catch.
                        m_isDirty = (bool)message;
                        DoUpdateWindow();
                        break;
                    default:
                        throw new Common.PridaNorException("Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                // Reports directly instead of posting DoShowUnhandledException, so a failure while
                // handling that message is not posted back into this method.
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
            }
        }
        /// <summary>
        /// Owned windows, such as an open ManageTimesOfDayWindow, are closed first. Setting
        /// DialogResult requires the window to have been opened with ShowDialog and also closes it.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            foreach (Window window in this.OwnedWindows)
            {
                window.Close();
            }

            this.DialogResult = result;
            this.Close();
        }
        private void DoUpdateWindow()
        {
            if (m_isLoaded == true)
            {
                // Makes WPF raise CanExecute again, so Save's enabled state follows m_isDirty and
                // the current selection.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Both commands go through FireMessage, so the close happens after the current
                // routed event finishes. RadioButton_Checked also reaches the Save branch, by
                // executing Save directly.
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:SelectTimesOfTheDayWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:SelectTimesOfTheDayWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", true);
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
                if (m_isLoaded == true)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        // Example: dirty with multiple mode off gives true, even with an empty
                        // list, which means all day; dirty with multiple mode on and no boxes
                        // ticked gives false.
                        e.CanExecute = this.m_isDirty && (!(this.m_ctrlSelectMultiple.IsChecked ?? false) || this.SelectedTimesOfDay.Count > 0);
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
        }
        private void DoUpdateAfterCultureChanged()
        {
            // Writes the dependency property backed by Program.CurrentCultureProperty.
            this.CurrentCulture = Program.CurrentCulture;
            this.DoApplyLanguage();
            this.DoUpdateWindow();
        }
        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }
        /// <summary>
        /// The update is deferred through the dispatcher rather than done inside the raiser's call.
        /// </summary>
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
        /// Wraps one range for list binding, with the controls' Tag holding the instance.
        /// IsSelected raises no change notification, so m_ctrlSelectMultiple_Checked builds fresh
        /// options rather than resetting this flag to clear ticks.
        /// </summary>
        class TimeOfDayOption
        {
            public string Name { get { return TimeOfDay.Name; } }
            public string DisplayName { get { return TimeOfDay.Display; } }
            public Pridanor.Common.Data.TimeOfDayRange TimeOfDay { get; set; }
            public bool IsSelected { get; set; }

            /// <summary>
            /// The parameterless form wraps a new, empty TimeOfDayRange.
            /// </summary>
            public TimeOfDayOption()
            {
                TimeOfDay = new TimeOfDayRange();
                IsSelected = false;
            }

            public TimeOfDayOption(TimeOfDayRange range)
            {
                TimeOfDay = range;
                IsSelected = false;
            }
        }

        /// <summary>
        /// Reads the patient's ranges and marks the entries that match SelectedTimesOfDay by Id;
        /// Ids with no match are skipped. Example: selected {A, B} turns on multiple mode with A
        /// and B ticked; {A} selects radio A; an empty list selects the all-day radio.
        /// </summary>
        private void DoUpdateOptionsLists()
        {
            var allDayLocalized = Program.ResourceLookup(ResourceKeyTypes.Common_AllDay);
            var timesOfDay = Program.GetPatientTimesOfTheDay(Program.GlobalPatientContext.PatientId);
            // Two ConvertAll calls create separate wrapper objects, so marking an option in one
            // list leaves the other list unchanged.
            var singleSelectList = timesOfDay.ConvertAll<TimeOfDayOption>(delegate(TimeOfDayRange item) { return new TimeOfDayOption(item); });
            var multipleSelectList = timesOfDay.ConvertAll<TimeOfDayOption>(delegate(TimeOfDayRange item) { return new TimeOfDayOption(item); });
            // Guid.Empty marks this entry; RadioButton_Checked tests for it to clear the
            // selection.
            singleSelectList.Insert(0, new TimeOfDayOption(new TimeOfDayRange() { Id = Guid.Empty, Name = allDayLocalized }));

            TimeOfDayOption option;
            if (this.SelectedTimesOfDay.Count > 1)
            {
                // m_isLoaded is false whenever this method runs, both before Window_Loaded sets it
                // and inside m_ctrlCustomize_Click, so if m_ctrlSelectMultiple_Checked is raised
                // by this change it skips its clearing branch and the preselection survives.
                this.m_ctrlSelectMultiple.IsChecked = true;
                foreach (var tod in this.SelectedTimesOfDay)
                {
                    option = multipleSelectList.FirstOrDefault(item => item.TimeOfDay.Id == tod.Id);
                    if (option != null)
                    {
                        option.IsSelected = true;
                    }
                }
            }
            else if(this.SelectedTimesOfDay.Count == 1)
            {
                var tod = this.SelectedTimesOfDay[0];
                option = singleSelectList.FirstOrDefault(item => item.TimeOfDay.Id == tod.Id);
                if (option != null)
                {
                    option.IsSelected = true;
                }
            }
            else
            {
                singleSelectList[0].IsSelected = true;
            }
            // Assigning new lists replaces the previous ones, and their items are shown afresh.
            this.m_ctrlSingleSelectOptionsList.ItemsSource = singleSelectList;
            this.m_ctrlMultipleSelectOptionsList.ItemsSource = multipleSelectList;
        }
#endregion

        /// <summary>
        /// Set true once the customize dialog is accepted and the patient's ranges are stored;
        /// nothing here resets it.
        /// </summary>
        public bool IsTimesOfTheDayModified { get; set; }
        public List<Pridanor.Common.Data.TimeOfDayRange> SelectedTimesOfDay { get; set; }

        #region Properties
        public System.Globalization.CultureInfo CurrentCulture
        {
            get
            {
                return (System.Globalization.CultureInfo)this.GetValue(Program.CurrentCultureProperty);
            }
            set
            {
                this.SetValue(Program.CurrentCultureProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Always shows the checkbox panel. Only after load does a switch by the user empty the
        /// selection and swap in unticked copies of the options. Example: radio A chosen, then
        /// multiple mode turned on, gives an empty list, so Save stays disabled until a box is
        /// ticked.
        /// </summary>
        private void m_ctrlSelectMultiple_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.m_ctrlMultipleSelectPanel.Visibility = Visibility.Visible;
                if(this.m_isLoaded)
                { 
                    this.SelectedTimesOfDay.Clear();
                    var options = this.m_ctrlMultipleSelectOptionsList.ItemsSource as List<TimeOfDayOption>;
                    this.m_ctrlMultipleSelectOptionsList.ItemsSource = options.ConvertAll<TimeOfDayOption>(delegate(TimeOfDayOption item) { return new TimeOfDayOption(item.TimeOfDay); });
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Only hides the panel; ranges ticked in multiple mode stay in SelectedTimesOfDay.
        /// </summary>
        private void m_ctrlSelectMultiple_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.m_ctrlMultipleSelectPanel.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                var control = sender as Control;
                // A radio the binding checks before it is loaded is not a choice.
                if (control != null && control.IsLoaded && control.Tag is TimeOfDayOption)
                {
                    var option = control.Tag as TimeOfDayOption;
                    // A real range replaces the selection with just that range; the all-day entry
                    // leaves the selection empty.
                    if (option.TimeOfDay.Id != Guid.Empty)
                    {
                        this.SelectedTimesOfDay.Clear();
                        this.SelectedTimesOfDay.Add(option.TimeOfDay);
                    }
                    else
                    {
                        SelectedTimesOfDay.Clear();
                    }
                    this.m_isDirty = true;
                    // Picking a radio commits at once: CommandBinding_Executed handles Save and
                    // posts DoSafeClose(true).
                    ApplicationCommands.Save.Execute(null, this);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Set without checking IsLoaded, unlike RadioButton_Checked.
                this.m_isDirty = true;
                var control = sender as Control;
                if (control != null && control.Tag is TimeOfDayOption)
                {
                    var option = control.Tag as TimeOfDayOption;
                    var tod = option.TimeOfDay;
                    // Matching by Id keeps one entry per range, even if the same range is ticked
                    // again.
                    var index = this.SelectedTimesOfDay.FindIndex(item => item.Id == tod.Id);
                    
                    if(index == -1)
                    { 
                        this.SelectedTimesOfDay.Add(tod);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.m_isDirty = true;
                var control = sender as Control;
                if (control != null && control.Tag is TimeOfDayOption)
                {
                    var option = control.Tag as TimeOfDayOption;
                    var tod = option.TimeOfDay;
                    // Removes the first entry with this Id; an absent range is ignored.
                    var index = this.SelectedTimesOfDay.FindIndex(item => item.Id == tod.Id);
                    
                    if(index >= 0)
                    { 
                        this.SelectedTimesOfDay.RemoveAt(index);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Opens ManageTimesOfDayWindow as an owned modal dialog over the patient's ranges. On
        /// acceptance it stores the edited list for the patient and rebuilds both option lists,
        /// keeping SelectedTimesOfDay as it is.
        /// </summary>
        private void m_ctrlCustomize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                var patientContext = Program.GlobalPatientContext;
                var itemList = Program.GetPatientTimesOfTheDay(patientContext.PatientId);
                var manageWindow = new ManageTimesOfDayWindow();
                // As an owned window, DoSafeClose also closes this dialog if it is still open.
                manageWindow.Owner = this;
                manageWindow.ItemList = itemList;

                var dialogResult = manageWindow.ShowDialog();
                if (dialogResult == true)
                {
                    this.IsTimesOfTheDayModified = true;
                    Program.SetPatientTimesOfTheDay(patientContext.PatientId, manageWindow.ItemList);
                    // Cleared during the rebuild so that handlers gated on m_isLoaded, such as the
                    // mode switch's clearing branch, leave the selection alone. The finally block
                    // restores it even if the rebuild throws.
                    this.m_isLoaded = false;
                    try
                    {
                        this.DoUpdateOptionsLists();
                        // Forces a layout pass before m_isLoaded is set again.
                        this.UpdateLayout();
                    }
                    finally
                    {
                        this.m_isLoaded = true;
                    }
                    ProgramContext.Current.AddSessionLogEntry("PatientTimesOfTheDay updated!");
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
