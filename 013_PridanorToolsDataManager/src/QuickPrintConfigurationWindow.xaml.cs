/*
 * Edits one XQuickPrintConfiguration in a modal WPF window: a period combo box, seven view-size
 * combo boxes, four days-of-week dialogs, and text boxes and check boxes that only mark the window
 * dirty. Control handlers write straight into QuickPrintConfiguration and then post a
 * "DoSetDirtyFlag" message. FireMessage queues each message on the Dispatcher, and OnPostedMessage
 * runs it, switching on the command string. m_isLoaded gates nearly everything: posts, selection
 * write-backs and command availability are ignored until Window_Loaded finishes binding and again
 * after Window_Closing starts. Save and Close both end in DoSafeClose, which sets DialogResult to
 * true or false for the ShowDialog caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Globalization;

using Pridanor.Common;
using Pridanor.Client.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for QuickPrintConfigurationWindow.xaml
    /// </summary>
    public partial class QuickPrintConfigurationWindow : Window
    {
        #region Private constants

        /// <summary>
        /// Written to the session log on entry to the window's event handlers, so the log shows
        /// which window handled each event.
        /// </summary>
        const string TraceTitle = "Trace:QuickPrintConfigurationWindow";

        #endregion Private constants

        #region Private variables

        /// <summary>
        /// Private dispatch target for posted messages. Window_Initialized subscribes
        /// OnPostedMessage to it and Window_Closing removes it; FireMessage passes it to
        /// Dispatcher.BeginInvoke, so the delegate's value at posting time is the one that runs.
        /// </summary>
        event Action<string, object> PostMessage;

        /// <summary>
        /// True only between the end of Window_Loaded's setup and the start of Window_Closing.
        /// While false, FireMessage drops every message, selection handlers skip their write-back,
        /// and CanExecute leaves both commands disabled.
        /// </summary>
        bool m_isLoaded = false;
        /// <summary>
        /// Set only through the "DoSetDirtyFlag" message. Save can execute only while this is true.
        /// </summary>
        bool m_isDirty = false;

        #endregion Private variables

        #region Public methods, properties, and events

        /// <summary>
        /// The object being edited and the window's DataContext. The constructor gives it a fresh
        /// instance, so a caller must assign its own configuration before the window loads. After a
        /// reset to defaults this holds a new instance, not the one the caller passed in.
        /// </summary>
        public XQuickPrintConfiguration QuickPrintConfiguration
        {
            get;
            set;
        }

        /// <summary>
        /// Wraps Program.CurrentCultureProperty, a dependency property declared elsewhere, so
        /// bindings in this window can follow the culture. DoUpdateAfterCultureChanged refreshes it
        /// from Program.CurrentCulture.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        #endregion Public methods, properties, and events

        #region Private members

        // Controls WindowSettings for this window
        WindowSettings m_windowSettings = new WindowSettings();

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Constructor called from XAML.
        /// </summary>
        public QuickPrintConfigurationWindow()
        {
            // Initialize QuickPrint Object
            QuickPrintConfiguration = new XQuickPrintConfiguration();

            // Initialize WindowSettings
            m_windowSettings.SaveSize = false;
            // With size, location, minimized and maximized saving all turned off, the helper has
            // nothing of this window's placement to persist.
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;
            m_windowSettings.HostWindow = this;
            // Subscribed here and removed in Window_Closing; the handler adds nothing to the
            // settings object it receives.
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            // Wire window event
            Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            Initialized += new EventHandler(Window_Initialized);
            Loaded += new RoutedEventHandler(Window_Loaded);

            // The window events are wired before InitializeComponent because Initialized is raised
            // as the XAML finishes loading inside that call. Wired later, Window_Initialized would
            // never run, and PostMessage would stay empty.
            InitializeComponent();
        }

        /// <summary>
        /// Receives the helper's save callback and writes nothing into xWindowSettings.
        /// </summary>
        void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }


        #endregion Constructors

        /// <summary>
        /// Handles the Initialized event of the Window tag.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // Trace entry marking that the window has been initialized.
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Change font size based on UI Setting
            this.FontSize = Program.ApplicationFontSize;

            // From here on, queued messages have a handler; FireMessage calls made before this
            // point would have nothing to invoke.
            PostMessage += new Action<string, object>(OnPostedMessage);
        }

        /// <summary>
        /// Handles the Loaded event of the Window tag.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure during setup is logged and shown, and the window is asked to close
            // instead of staying half-bound.
            try
            {
                // Program raises these static events; Window_Closing removes both handlers so
                // Program no longer holds a reference to this window.
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

                // Populate quarterly/monthly/weekly combo box
                List<KeyValuePair<string, Program.SuccessChartPeriodOptions>> successChartPeriodOptionsList = new List<KeyValuePair<string, Program.SuccessChartPeriodOptions>>();
                // The order of this list fixes the combo box indexes: Quarterly is 0, Monthly is 1
                // and Weekly is 2. DoApplyManualDataBinding relies on the same numbering, so
                // reordering here means changing its switch too.
                successChartPeriodOptionsList.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Quarterly), Program.SuccessChartPeriodOptions.Quarterly));
                successChartPeriodOptionsList.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Monthly), Program.SuccessChartPeriodOptions.Monthly));
                successChartPeriodOptionsList.Add(new KeyValuePair<string, Program.SuccessChartPeriodOptions>(Program.ResourceLookup(ResourceKeyTypes.SuccessReport_Weekly), Program.SuccessChartPeriodOptions.Weekly));

                // Each item pairs a localized caption with its enum value; the selection handler
                // reads the enum half back through SelectedValue.
                m_ctrlSuccessReportPeriodOption.ItemsSource = successChartPeriodOptionsList;
                // A default selection only. m_isLoaded is still false, so the selection handler
                // ignores this change, and DoApplyManualDataBinding replaces it with the stored
                // option a few lines later.
                m_ctrlSuccessReportPeriodOption.SelectedIndex = 0;


                // Initialize ViewSizeCollections
                m_ctrlPatternReportViewSize.DataContext = Program.PatternViewSizeCollection;
                // The glucose trend and glucose trend strip combo boxes share one size collection,
                // so they offer the same choices.
                m_ctrlGlucoseTrendViewSize.DataContext = Program.GlucoseTrendViewSizeCollection;
                m_ctrlGlucoseTrendStripViewSize.DataContext = Program.GlucoseTrendViewSizeCollection;
                m_ctrlHourlyStatsViewSize.DataContext = Program.HourlyStatsViewSizeCollection;
                m_ctrlHourlyTrendViewSize.DataContext = Program.HourlyTrendViewSizeCollection;
                m_ctrlDistributionViewSize.DataContext = Program.DistributionViewSizeCollection;
                m_ctrlDailyStatsViewSize.DataContext = Program.DailyStatsViewSizeCollection;

                // Set the top level data context to the target object
                this.DataContext = QuickPrintConfiguration;

                // Apply manual data binding for selected items, etc
                DoApplyManualDataBinding();


                // Load the saved window size and position.
                var windowSettings = m_windowSettings.XWindowSettings;

                // Set first time loaded flag to false
                m_isLoaded = true;

                // Apply language
                DoApplyLanguage();

                // Call DoUpdateWindow to refresh anything as a result of data being loaded
                DoUpdateWindow();

                // Clear dirty flag
                FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
            }
            catch (Exception ex)
            {
                // Logged synchronously, so the full exception text is recorded before the message
                // box blocks.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));

                // Uses a built-in English prefix when the resource key cannot be found.
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);

                // Do it as a message for now. There is some bug where exceptions that are thrown from Loaded event kills the application
                // and program still works.
                FireMessage("DoSafeClose");
            }
        }

        /// <summary>
        /// Handles the Closing event of the Window tag.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Trace entry marking the start of closing.
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Cleared first so that anything raised during teardown, such as selection changes or
            // culture events, posts nothing. Messages already queued still run, but DoUpdateWindow
            // returns at once.
            m_isLoaded = false;

            // Unwire events
            Initialized -= new EventHandler(Window_Initialized);
            // Removing a newly created delegate works because delegates compare equal when they
            // share the same target and method.
            Loaded -= new RoutedEventHandler(Window_Loaded);
            Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);
            // Only stops new posts from finding a handler; calls already queued through
            // BeginInvoke keep the delegate captured when they were posted.
            PostMessage -= new Action<string, object>(OnPostedMessage);

            // Unsubscribes from Program's static events, matching the subscriptions made in
            // Window_Loaded.
            Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

            // Unwire window settings
            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            // Detaches the settings helper from this window once its save callback has been
            // removed.
            m_windowSettings.HostWindow = null;
        }

        #region Messages

        /// <summary>
        /// Posts a command with no payload at Normal priority; dropped while the window is not
        /// loaded.
        /// </summary>
        private void FireMessage(string command)
        {
            if (!m_isLoaded)
                return;

            FireMessage(command, null);
        }

        /// <summary>
        /// Posts a command and payload at Normal priority; dropped while the window is not loaded.
        /// </summary>
        private void FireMessage(string command, object message)
        {
            if (!m_isLoaded)
                return;

            FireMessage(DispatcherPriority.Normal, command, message);
        }

        /// <summary>
        /// Every overload ends here. BeginInvoke queues the call and returns at once, so the
        /// handler runs on a later dispatcher pass in priority order, not inside the event that
        /// posted it.
        /// </summary>
        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            if (!m_isLoaded)
                return;

            // PostMessage is an Action<string, object>, so the dispatcher passes command and
            // message as its two arguments.
            this.Dispatcher.BeginInvoke(priority, PostMessage, command, message);
        }

        /// <summary>
        /// Runs each queued command on the UI thread. Any failure, including an unknown command, is
        /// logged and shown in a message box, so one bad message does not end the dispatcher loop.
        /// </summary>
        private void OnPostedMessage(string command, object message)
        {
            try
            {
                // Branch on command
                switch (command)
                {
                    // Re-queries command availability; ignored while the window is not loaded.
                    case "DoUpdateWindow":
                        DoUpdateWindow();
                        break;

                    // A non-string payload is passed on as null.
                    case "DoShowMessage":
                        // Show the posted message
                        MessageWindow.Show(this, message as string, this.Title);
                        break;

                    // The payload is expected to be the exception's message text, as the catch
                    // blocks in this window post it.
                    case "DoShowUnhandledException":
                        // Raise a message to advertise that a unhandled exception occurred
                        MessageWindow.Show(this, (ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message), Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        break;

                    // The payload must be a bool or null: Save posts true, Close posts false, and
                    // Window_Loaded's catch posts null.
                    case "DoSafeClose":
                        DoSafeClose((bool?)message);

                        break;

                    // The unboxing cast needs a bool payload; every caller in this window passes a
                    // bool.
                    case "DoSetDirtyFlag":
                        // Set Dirty Flag
                        m_isDirty = (bool)message;

                        // Command availability is refreshed right after the flag changes, so Save
                        // turns on or off straight away.
                        DoUpdateWindow();
                        break;

                    // Posted from Program_CultureChangedEvent.
                    case "DoUpdateAfterCultureChanged":
                        DoUpdateAfterCultureChanged();
                        break;

                    // Posted from Program_DisplayUnitsChangedEvent; its handler does nothing.
                    case "DoUpdateAfterDisplayUnitsChanged":
                        DoUpdateAfterDisplayUnitsChanged();
                        break;
                    // Any other string is treated as an error, so a misspelt command surfaces in
                    // the catch below instead of being silently dropped.
                    default:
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
        /// Closes every owned window first, so none is left open without its owner, then reports
        /// the result and closes.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            // OwnedWindows hands back a copy of the list, so closing windows while iterating over
            // it does not disturb the loop.
            foreach (Window ownedWindow in this.OwnedWindows)
            {
                ownedWindow.Close();
            }

            // DialogResult is what ShowDialog returns to the caller: true after Save, false after
            // Close, null if setup failed. WPF only accepts this on a window shown with
            // ShowDialog.
            this.DialogResult = result;
            // Now close us
            this.Close();
        }

        /// <summary>
        /// The only refresh this window needs is command state, because the controls themselves
        /// follow their bindings.
        /// </summary>
        private void DoUpdateWindow()
        {
            if (!m_isLoaded)
                return;

            // Makes WPF raise CanExecute again for all commands, which is how the Save button
            // notices a change to m_isDirty.
            CommandManager.InvalidateRequerySuggested();
        }

        // Executed event for the CommandBindings
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Handles both commands the window binds; any other command is left unhandled and can
            // keep routing.
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Close quits without saving: DialogResult becomes false.
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    // Queued instead of closing inline, so the window does not close while the
                    // command is still being routed.
                    FireMessage("DoSafeClose", false);
                    return;
                }

                // Save accepts the edits: DialogResult becomes true, and the caller reads
                // QuickPrintConfiguration afterwards.
                if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    // Like Close, the save result is delivered through the message queue.
                    FireMessage("DoSafeClose", true);
                    return;
                }
            }
            catch (Exception ex)
            {
                // The error is shown through a queued message rather than inside the command
                // handler.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        // CanExecute event for the CommandBindings
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts as false, so any path that returns without setting it leaves the
            // command disabled.
            try
            {
                // Before loading completes, both Save and Close stay disabled.
                if (m_isLoaded == false)
                    return;

                // Close is always available once the window is loaded.
                if (e.Command == ApplicationCommands.Close)
                {
                    e.CanExecute = true;
                    return;
                }

                // Save follows m_isDirty. For example, right after loading the posted
                // "DoSetDirtyFlag" false makes it disabled, and the first edit posts true and
                // enables it.
                if (e.Command == ApplicationCommands.Save)
                {
                    // Only let it save if something is dirty
                    if (m_isDirty)
                    {
                        // A clean window leaves CanExecute at false.
                        e.CanExecute = true;
                    }

                    // Returns here so Save never falls through to the code below.
                    return;
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Re-reads the localized title; run during loading and after each culture change.
        /// </summary>
        private void DoApplyLanguage()
        {
            this.Title = Program.ResourceLookup(ResourceKeyTypes.QuickPrintConfigurationWindow_Title);
        }

        /// <summary>
        /// Called only through the queued "DoUpdateAfterCultureChanged" message, so it always runs
        /// on the UI thread.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            // Update culture
            this.CurrentCulture = Program.CurrentCulture;

            // Update window language
            this.DoApplyLanguage();

            // Update the window only.
            DoUpdateWindow();
        }

        /// <summary>
        /// Nothing in this window depends on display units.
        /// </summary>
        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        /// <summary>
        /// Queues the update instead of doing it inside Program's event, so it runs after Program
        /// has finished raising the event.
        /// </summary>
        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded == false)
                return;

            // Update after culture change
            FireMessage("DoUpdateAfterCultureChanged");
        }

        /// <summary>
        /// Same pattern as the culture event; the queued handler is empty.
        /// </summary>
        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded == false)
                return;

            // Update after display units change
            FireMessage("DoUpdateAfterDisplayUnitsChanged");
        }

        #endregion Messages

        #region Control event handlers
        /// <summary>
        /// Apply data binding manually to the User Interface.
        /// </summary>
        private void DoApplyManualDataBinding()
        {
            // Manually select the SuccessChart options
            switch (this.QuickPrintConfiguration.SuccessChartPeriodOption)
            {
                // These indexes must match the order in which Window_Loaded added the options.
                case Program.SuccessChartPeriodOptions.Quarterly:
                    m_ctrlSuccessReportPeriodOption.SelectedIndex = 0;
                    break;
                case Program.SuccessChartPeriodOptions.Monthly:
                    m_ctrlSuccessReportPeriodOption.SelectedIndex = 1;
                    break;
                case Program.SuccessChartPeriodOptions.Weekly:
                    m_ctrlSuccessReportPeriodOption.SelectedIndex = 2;
                    break;
                // A value outside the three options throws; the caller's catch logs and reports
                // it, and the view-size selections below are then not applied.
                default:
                    throw new PridaNorException("Unknown SuccessChartPeriodOptions.");
            }


            // These will set the appropriate items in the combo box programmatically based on the index of the numeric type.
            m_ctrlPatternReportViewSize.SelectedItem = QuickPrintConfiguration.PatternReportViewSize;
            // The size is assigned as SelectedItem, so it must equal an item in the bound
            // collection; a size that is not in the collection leaves the combo box without a
            // selection.
            m_ctrlGlucoseTrendViewSize.SelectedItem = QuickPrintConfiguration.GlucoseTrendViewSize;
            m_ctrlGlucoseTrendStripViewSize.SelectedItem = QuickPrintConfiguration.GlucoseTrendStripViewSize;
            m_ctrlHourlyStatsViewSize.SelectedItem = QuickPrintConfiguration.HourlyStatsViewSize;
            m_ctrlHourlyTrendViewSize.SelectedItem = QuickPrintConfiguration.HourlyTrendViewSize;
            m_ctrlDistributionViewSize.SelectedItem = QuickPrintConfiguration.DistributionViewSize;
            m_ctrlDailyStatsViewSize.SelectedItem = QuickPrintConfiguration.DailyStatsViewSize;
        }

        /// <summary>
        /// Handles the TextChanged event of the TextBox tag.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text edits are assumed to be written through bindings, so the window only records
            // that something changed.
            FireMessage("DoSetDirtyFlag", true);
        }

        /// <summary>
        /// Check boxes, like text boxes, rely on bindings for their values and only mark the window
        /// dirty.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FireMessage("DoSetDirtyFlag", true);
        }

        /// <summary>
        /// Unchecking counts as a change, just as checking does.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FireMessage("DoSetDirtyFlag", true);
        }

        /// <summary>
        /// Copies the chosen period into the configuration. Programmatic selections made during
        /// loading are skipped because m_isLoaded is false then.
        /// </summary>
        private void m_ctrlSuccessReportPeriodOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    // The cast below needs SelectedValue to yield the enum half of the selected
                    // pair; any other value throws and is reported through
                    // DoShowUnhandledException.
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected period option
                    Program.SuccessChartPeriodOptions successChartPeriodOption = (Program.SuccessChartPeriodOptions)m_ctrlSuccessReportPeriodOption.SelectedValue;

                    // Change the report period option
                    QuickPrintConfiguration.SuccessChartPeriodOption = successChartPeriodOption;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Writes the chosen pattern report size back into the configuration; skipped until the
        /// window has loaded.
        /// </summary>
        private void m_ctrlPatternReportViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    // Convert.ToInt32 takes a boxed number or a numeric string, so an item of 12
                    // or "12" both store 12; a null selection stores 0.
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected view size
                    int viewSize = Convert.ToInt32(m_ctrlPatternReportViewSize.SelectedItem);

                    // Change the report view size
                    QuickPrintConfiguration.PatternReportViewSize = viewSize;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same write-back as the pattern report size, for the glucose trend view size.
        /// </summary>
        private void m_ctrlGlucoseTrendViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected view size
                    int viewSize = Convert.ToInt32(m_ctrlGlucoseTrendViewSize.SelectedItem);

                    // Change the report view size
                    QuickPrintConfiguration.GlucoseTrendViewSize = viewSize;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same write-back, for the glucose trend strip view size; its choices come from the
        /// glucose trend collection.
        /// </summary>
        private void m_ctrlGlucoseTrendStripViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected view size
                    int viewSize = Convert.ToInt32(m_ctrlGlucoseTrendStripViewSize.SelectedItem);

                    // Change the report view size
                    QuickPrintConfiguration.GlucoseTrendStripViewSize = viewSize;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same write-back, for the hourly stats view size.
        /// </summary>
        private void m_ctrlHourlyStatsViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected view size
                    int viewSize = Convert.ToInt32(m_ctrlHourlyStatsViewSize.SelectedItem);

                    // Change the report view size
                    QuickPrintConfiguration.HourlyStatsViewSize = viewSize;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same write-back, for the hourly trend view size.
        /// </summary>
        private void m_ctrlHourlyTrendViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected view size
                    int viewSize = Convert.ToInt32(m_ctrlHourlyTrendViewSize.SelectedItem);

                    // Change the report view size
                    QuickPrintConfiguration.HourlyTrendViewSize = viewSize;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same write-back, for the distribution view size.
        /// </summary>
        private void m_ctrlDistributionViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected view size
                    int viewSize = Convert.ToInt32(m_ctrlDistributionViewSize.SelectedItem);

                    // Change the report view size
                    QuickPrintConfiguration.DistributionViewSize = viewSize;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same write-back, for the daily stats view size.
        /// </summary>
        private void m_ctrlDailyStatsViewSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only do this if we're loaded...
                if (m_isLoaded)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    // Get the selected view size
                    int viewSize = Convert.ToInt32(m_ctrlDailyStatsViewSize.SelectedItem);

                    // Change the report view size
                    QuickPrintConfiguration.DailyStatsViewSize = viewSize;

                    // Set Dirty BIT
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Opens a modal day picker for the hourly stats report and copies the choice back only if
        /// the user accepts it.
        /// </summary>
        private void m_ctrlHourlyStatsDaysOfWeek_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Create the dialog object
                SelectDaysOfTheWeekWindow selectDaysOfTheWeekWindow = new SelectDaysOfTheWeekWindow();
                // Owned by this window, so DoSafeClose would close it, and it stays above this
                // window.
                selectDaysOfTheWeekWindow.Owner = this;

                // Initialize the radio buttons and data members in the dialog
                selectDaysOfTheWeekWindow.IsMultipleSelect = QuickPrintConfiguration.HourlyStatsDaysOfTheWeekIsMultipleSelect;
                // The dialog starts from the stored mode and days, so cancelling leaves both
                // unchanged.
                selectDaysOfTheWeekWindow.SelectedDaysOfWeek = QuickPrintConfiguration.HourlyStatsDaysOfTheWeek;

                // Show the dialog
                bool? result = selectDaysOfTheWeekWindow.ShowDialog();

                // If accepted, keep the selection.
                if (result == true)
                {
                    // Save the user data from dialog to object model.
                    QuickPrintConfiguration.HourlyStatsDaysOfTheWeek = selectDaysOfTheWeekWindow.SelectedDaysOfWeek;
                    // The days and the multiple-select mode are copied back together, so they
                    // always come from the same dialog session.
                    QuickPrintConfiguration.HourlyStatsDaysOfTheWeekIsMultipleSelect = selectDaysOfTheWeekWindow.IsMultipleSelect;

                    // Update target for tool tip.
                    var bindingExpression = m_ctrlHourlyStatsDaysOfWeek.GetBindingExpression(ToolTipProperty);
                    // Forces the button's tooltip to re-read its bound value now, so it shows the
                    // new days; when the tooltip has no binding there is nothing to refresh.
                    if (bindingExpression != null)
                        bindingExpression.UpdateTarget();

                    // Only an accepted dialog marks the window dirty; a dialog result of false or
                    // null changes nothing.
                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// The same dialog flow as hourly stats, for the hourly trend days and mode.
        /// </summary>
        private void m_ctrlHourlyTrendDaysOfWeek_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Create the dialog object
                SelectDaysOfTheWeekWindow selectDaysOfTheWeekWindow = new SelectDaysOfTheWeekWindow();
                selectDaysOfTheWeekWindow.Owner = this;

                // Initialize the radio buttons and data members in the dialog
                selectDaysOfTheWeekWindow.IsMultipleSelect = QuickPrintConfiguration.HourlyTrendDaysOfTheWeekIsMultipleSelect;
                selectDaysOfTheWeekWindow.SelectedDaysOfWeek = QuickPrintConfiguration.HourlyTrendDaysOfTheWeek;

                // Show the dialog
                bool? result = selectDaysOfTheWeekWindow.ShowDialog();

                // If accepted, keep the selection.
                if (result == true)
                {
                    // Save the user data from dialog to object model.
                    QuickPrintConfiguration.HourlyTrendDaysOfTheWeek = selectDaysOfTheWeekWindow.SelectedDaysOfWeek;
                    QuickPrintConfiguration.HourlyTrendDaysOfTheWeekIsMultipleSelect = selectDaysOfTheWeekWindow.IsMultipleSelect;

                    // Update target for tool tip.
                    var bindingExpression = m_ctrlHourlyTrendDaysOfWeek.GetBindingExpression(ToolTipProperty);
                    if (bindingExpression != null)
                        bindingExpression.UpdateTarget();

                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }


        /// <summary>
        /// The same dialog flow, for the daily stats days and mode.
        /// </summary>
        private void m_ctrlDailyStatsDaysOfWeek_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Create the dialog object
                SelectDaysOfTheWeekWindow selectDaysOfTheWeekWindow = new SelectDaysOfTheWeekWindow();
                selectDaysOfTheWeekWindow.Owner = this;

                // Initialize the radio buttons and data members in the dialog
                selectDaysOfTheWeekWindow.IsMultipleSelect = QuickPrintConfiguration.DailyStatsDaysOfTheWeekIsMultipleSelect;
                selectDaysOfTheWeekWindow.SelectedDaysOfWeek = QuickPrintConfiguration.DailyStatsDaysOfTheWeek;

                // Show the dialog
                bool? result = selectDaysOfTheWeekWindow.ShowDialog();

                // If accepted, keep the selection.
                if (result == true)
                {
                    // Save the user data from dialog to object model.
                    QuickPrintConfiguration.DailyStatsDaysOfTheWeek = selectDaysOfTheWeekWindow.SelectedDaysOfWeek;
                    QuickPrintConfiguration.DailyStatsDaysOfTheWeekIsMultipleSelect = selectDaysOfTheWeekWindow.IsMultipleSelect;

                    // Update target for tool tip.
                    var bindingExpression = m_ctrlDailyStatsDaysOfWeek.GetBindingExpression(ToolTipProperty);
                    if (bindingExpression != null)
                        bindingExpression.UpdateTarget();

                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }


        /// <summary>
        /// The same dialog flow, for the distribution days and mode.
        /// </summary>
        private void m_ctrlDistributionDaysOfWeek_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Create the dialog object
                SelectDaysOfTheWeekWindow selectDaysOfTheWeekWindow = new SelectDaysOfTheWeekWindow();
                selectDaysOfTheWeekWindow.Owner = this;

                // Initialize the radio buttons and data members in the dialog
                selectDaysOfTheWeekWindow.IsMultipleSelect = QuickPrintConfiguration.DistributionDaysOfTheWeekIsMultipleSelect;
                selectDaysOfTheWeekWindow.SelectedDaysOfWeek = QuickPrintConfiguration.DistributionDaysOfTheWeek;

                // Show the dialog
                bool? result = selectDaysOfTheWeekWindow.ShowDialog();

                // If accepted, keep the selection.
                if (result == true)
                {
                    // Save the user data from dialog to object model.
                    QuickPrintConfiguration.DistributionDaysOfTheWeek = selectDaysOfTheWeekWindow.SelectedDaysOfWeek;
                    QuickPrintConfiguration.DistributionDaysOfTheWeekIsMultipleSelect = selectDaysOfTheWeekWindow.IsMultipleSelect;

                    // Update target for tool tip.
                    var bindingExpression = m_ctrlDistributionDaysOfWeek.GetBindingExpression(ToolTipProperty);
                    if (bindingExpression != null)
                        bindingExpression.UpdateTarget();

                    FireMessage("DoSetDirtyFlag", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Replaces the whole configuration with a default one and rebinds the window to it.
        /// </summary>
        private void m_ctrlResetToDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Keeps the current ConfigurationNumber and builds the defaults against a fresh
                // XmlDocument. The property now refers to a new object, so whoever opened the
                // window must read it back from here.
                this.QuickPrintConfiguration = Program.GenerateDefaultQuickPrintConfiguration(this.QuickPrintConfiguration.ConfigurationNumber, new System.Xml.XmlDocument());

                // Set the top level data context to the target object
                this.DataContext = QuickPrintConfiguration;

                // Apply manual data binding for selected items, etc
                DoApplyManualDataBinding();

                // The window is loaded at this point, so the selection changes made by
                // DoApplyManualDataBinding run their handlers and post dirty messages too. This
                // explicit post makes sure Save is enabled even when no selection changed.
                FireMessage("DoSetDirtyFlag", true);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion Control event handlers
    }
}
