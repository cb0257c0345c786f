/*
 * Runs the main window's lifecycle and its internal string-command message loop. The constructor
 * hooks the Initialized, Loaded and Closing events and the settings-save callback before
 * InitializeComponent. Window_Loaded then subscribes to program-wide culture, unit and font
 * events, configures an idle timer and per-report drag timers, builds the report charts, binds
 * view-size lists and restores saved tab settings. It ends by queuing the idle timer, start-up
 * checks and an optional reload of the previous patient at ContextIdle priority. FireMessage
 * queues a command on the dispatcher only while m_isLoaded is true, and OnPostedMessage dispatches
 * it by name to a handler. Window_Closing clears m_isLoaded and detaches the window, program-wide,
 * timer and settings handlers, while DoUpdateWindow and DoApplyLanguage pass refresh and
 * localization to each tab in turn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shell;

using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.ReceiverApi;
using Pridanor.Client.Common;
using Pridanor.FileTransfer;


using System.ServiceModel;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for the main window.
    /// </summary>
    public partial class MainWindow
    {
        //==================================================================================
        #region Private VARIABLES and PROPERTIES

        private WindowSettings m_windowSettings = new WindowSettings();

        //-- Highlight wait timer
        private DispatcherTimer m_idleUpdateTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

        //-- Drag events for the reports
        private DispatcherTimer m_idleDragUpdateGlucoseTrend = new DispatcherTimer(DispatcherPriority.Background);
        /// <summary>
        /// Each report has one throttle timer at Background priority, like the glucose trend one
        /// above. Window_Loaded gives each a 0.5 s interval and its Tick handler and leaves it
        /// disabled, and the Tick handler does the deferred report update.
        /// </summary>
        private DispatcherTimer m_idleDragUpdatePattern = new DispatcherTimer(DispatcherPriority.Background);
        private DispatcherTimer m_idleDragUpdateDistribution = new DispatcherTimer(DispatcherPriority.Background);
        private DispatcherTimer m_idleDragUpdateHourlyStats = new DispatcherTimer(DispatcherPriority.Background);
        private DispatcherTimer m_idleDragUpdateHourlyTrend = new DispatcherTimer(DispatcherPriority.Background);
        private DispatcherTimer m_idleDragUpdateDailyStats = new DispatcherTimer(DispatcherPriority.Background);

        //-- Prevents a tab control from responding to an event during tab selection operations
        private List<object> m_emptyDataContext = new List<object>(); 

        //-- Information about user selected @ most recent time
        private List<DaysOfWeek> m_currentDaysOfTheWeek = new List<DaysOfWeek>();
        /// <summary>
        /// These hold the current time-of-day and glucose-range filter selections, alongside the
        /// days-of-week list above, and start empty.
        /// </summary>
        private List<TimeOfDayRange> m_currentTimesOfTheDay = new List<TimeOfDayRange>();
        private List<GlucoseRange> m_currentGlucoseRanges = new List<GlucoseRange>();

        private Guid m_priorSessionsPatientId = Guid.Empty;  // Needed for QuickPrint binding

        /// <summary>
        /// These localized strings are cached when the window is constructed, and DoApplyLanguage
        /// reloads both so later tooltips and statistics use the current culture.
        /// </summary>
        private string m_successStatNotApplicable = Program.ResourceLookup(ResourceKeyTypes.Common_NA);
        private string m_toolTipNofMFormatString2 = Program.ResourceLookup(ResourceKeyTypes.Common_NofMFormatString2);

        //-- Provides state information for the Receivers tab
        private AttachedReceiversContext m_currentReceiversContext = new AttachedReceiversContext();
        /// <summary>
        /// Each window instance gets a new Guid for its receivers context, and the ready flag below
        /// starts as true.
        /// </summary>
        private Guid m_currentReceiversContextId = Guid.NewGuid();
        private bool m_currentReceiversContextReady = true;

        /// <summary>
        /// There is one view-state object per report tab. Window_Loaded reads most of them for
        /// CurrentViewSize and passes them to the days-range slider update, and DoApplyLanguage
        /// rebuilds their target low/high names.
        /// </summary>
        private PatternTabState m_patternState = new PatternTabState();
        private SuccessReportTabState m_successReportState = new SuccessReportTabState();
        private GlucoseTrendTabState m_glucoseTrendState = new GlucoseTrendTabState();
        /// <summary>
        /// The trend strip uses its own instance of the trend state type, which neither
        /// Window_Loaded nor DoApplyLanguage touches.
        /// </summary>
        private GlucoseTrendTabState m_glucoseTrendStripState = new GlucoseTrendTabState();
        private HourlyStatsTabState m_hourlyStatsState = new HourlyStatsTabState();
        private HourlyTrendTabState m_hourlyTrendState = new HourlyTrendTabState();
        private GlucoseDistributionTabState m_glucoseDistributionState = new GlucoseDistributionTabState();
        private DailyStatsTabState m_dailyStatsState = new DailyStatsTabState();

        private string m_priorExportDataFolder = String.Empty;
               
        #endregion Private VARIABLES and PROPERTIES
        //==================================================================================

        //==================================================================================
        #region Window, Window Event and Private Message Handling
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Called when the main window is created.
        /// </summary>
        public MainWindow()
        {
            // This links the settings helper to this window, and Window_Closing sets it back to
            // null after detaching the save callback.
            m_windowSettings.HostWindow = this;

            // The callback is subscribed before InitializeComponent, so each save raised by
            // WindowSettings also writes every tab's settings into the same XML object.
            m_windowSettings.SaveWindowSettings += m_windowSettings_SaveWindowSettings;

            // These handlers must be attached before InitializeComponent, because a XAML-loaded
            // window raises Initialized while InitializeComponent runs, and attaching them
            // afterwards would miss it.
            this.Initialized += Window_Initialized;
            this.Loaded += Window_Loaded;
            this.Closing += Window_Closing;

            InitializeComponent();
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Rendering callback.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Safely save user settings to our settings XML
        /// </summary>
        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
            // Each tab writes its own part of the settings XML in a fixed order, with the patient
            // tab and the main window last. An exception in any step skips the remaining steps,
            // gets logged and is shown in a message box instead of escaping the save callback.
            try
            {
                // Save out the tab info
                DoSaveSuccessReportTabSettings(xWindowSettings);
                DoSaveGlucoseTrendTabSettings(xWindowSettings);
                DoSavePatternTabSettings(xWindowSettings);
                DoSaveHourlyTrendModalDayTabSettings(xWindowSettings);
                DoSaveHourlyStatsModalDayTabSettings(xWindowSettings);
                DoSaveGlucoseDistributionTabSettings(xWindowSettings);
                DoSaveDailyStatsTabSettings(xWindowSettings);
                DoSavePatientTabSettings(xWindowSettings);
                DoSaveMainWindowSettings(xWindowSettings);
            }
            catch (Exception xx)
            {
                // The exception is logged with the synchronous call, unlike the trace entries,
                // before the modal message box blocks the thread.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, xx.ToString()));
                MessageBox.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + xx.Message, this.Title);
            }
        }
        #endregion Window, Window Event and Private Message Handling
        //==================================================================================

        //==================================================================================
        #region Window, Control Event and Private Message Handling
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Called when the main window has been physically created.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // The configured font size is applied as soon as the window is initialized, so the
            // first layout already measures with it.
            this.FontSize = Program.ApplicationFontSize;

            // -- Initial trace logging for the log file
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // PostMessage delivers commands from elsewhere in the program straight to
            // OnPostedMessage. Inside this window FireMessage reaches the same handler through the
            // dispatcher instead.
            PostMessage += OnPostedMessage;  // -- Use this instead of FireMessage for main app
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Called when the main window has been loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception during start-up is logged synchronously and shown, and then a
            // DoSafeClose message is fired.
            try
            {
                // -- Initial trace logging for the log file
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // GPU hardware capabilitiy test
                int nBuildAndTier = System.Windows.Media.RenderCapability.Tier >> 16;  // -- Test for GPU hardware capabilities
                // RenderCapability.Tier keeps the rendering tier in its high word, so shifting
                // right by 16 gives 0, 1 or 2. For example, a raw value of 0x00020000 is logged as
                // Tier=2.
                ProgramContext.Current.AddSessionLogEntry("RenderCapability.Tier=" + nBuildAndTier.ToString());

                //--------------------------------------------------------------------------
                // Window global event handlers for events
                //--------------------------------------------------------------------------
                Program.CultureChangedEvent += Program_CultureChangedEvent;
                // Each of these program-wide handlers is removed again in Window_Closing, so the
                // Program events no longer reference this window after it closes.
                Program.DisplayUnitsChangedEvent += Program_DisplayUnitsChangedEvent;
                Program.ApplicationFontSizeChangedEvent += Program_ApplicationFontSizeChangedEvent;

                //--------------------------------------------------------------------------
                // Setup Culture information
                //--------------------------------------------------------------------------
                DoInternalSelectDefaultCulture(Program.DefaultCulture);

                // Select the correct application font size information
                DoInternalSelectCurrentApplicationFontSize(Program.ApplicationFontSize);

                // Change the appearance of the tabs
                DoChangeTabAppearance(Program.ApplicationTabAppearance);

                // Create the combobox collections
                DoInitializePatientDisplayOptionFields();
                // This runs after the display option fields have been created, so the option
                // controls are refreshed from collections that already exist.
                DoUpdateAllOptionControls();

                //--------------------------------------------------------------------------
                // Setup idle time mechanism
                //--------------------------------------------------------------------------
                m_idleUpdateTimer.Interval = TimeSpan.FromSeconds(1.2);
                // The idle timer ticks every 1.2 s at ApplicationIdle priority but is left
                // disabled here. It is switched on only by the ContextIdle callback queued near
                // the end of this method.
                m_idleUpdateTimer.Tick += m_idleUpdateTimer_Tick;
                m_idleUpdateTimer.IsEnabled = false;

                // Drag update from reports so we do not update too much...
                m_idleDragUpdateGlucoseTrend.Interval = TimeSpan.FromSeconds(0.5);
                // Every report timer gets the same setup: a 0.5 s interval, its own Tick handler,
                // and a disabled state at start.
                m_idleDragUpdateGlucoseTrend.Tick += m_idleDragUpdateGlucoseTrend_Tick;
                m_idleDragUpdateGlucoseTrend.IsEnabled = false;

                m_idleDragUpdatePattern.Interval = TimeSpan.FromSeconds(0.5);
                m_idleDragUpdatePattern.Tick += m_idleDragUpdatePattern_Tick;
                m_idleDragUpdatePattern.IsEnabled = false;

                m_idleDragUpdateDistribution.Interval = TimeSpan.FromSeconds(0.5);
                m_idleDragUpdateDistribution.Tick += m_idleDragUpdateDistribution_Tick;
                m_idleDragUpdateDistribution.IsEnabled = false;

                m_idleDragUpdateHourlyStats.Interval = TimeSpan.FromSeconds(0.5);
                m_idleDragUpdateHourlyStats.Tick += m_idleDragUpdateHourlyStats_Tick;
                m_idleDragUpdateHourlyStats.IsEnabled = false;

                m_idleDragUpdateHourlyTrend.Interval = TimeSpan.FromSeconds(0.5);
                m_idleDragUpdateHourlyTrend.Tick += m_idleDragUpdateHourlyTrend_Tick;
                m_idleDragUpdateHourlyTrend.IsEnabled = false;

                // The daily stats timer is the last of the six report timers and follows the same
                // setup.
                m_idleDragUpdateDailyStats.Interval = TimeSpan.FromSeconds(0.5);
                m_idleDragUpdateDailyStats.Tick += m_idleDragUpdateDailyStats_Tick;
                m_idleDragUpdateDailyStats.IsEnabled = false;

                //--------------------------------------------------------------------------
                // Create and initialize all the tabs content
                //--------------------------------------------------------------------------
                // Create tabs
                DoCreateSuccessReportCharts();
                // All report charts are built here, before their view-size controls are bound
                // below and before any saved tab settings are restored.
                DoCreateGlucoseTrendChart();
                DoCreatePatternChart();
                DoCreateHourlyTrendModalDayChart();
                DoCreateHourlyStatsModalDayChart();
                DoCreateGlucoseDistributionChart();
                DoCreateDailyStatsChart();

                // Hide the display units changer
                m_ctrlOptionsExpanderGlucoseDisplayUnits.Visibility = Program.IsDisplayUnitsLocked ? Visibility.Collapsed : Visibility.Visible;

                // Create the Glucose Trend Report
                m_ctrlProxyWinFormsHost.Child = ChartBuilder.CreateGlucoseTrendChart();

                // Bind collections to tabs
                m_ctrlGlucoseTrendViewSize.DataContext = Program.GlucoseTrendViewSizeCollection;
                // Each view-size selector first receives its list as DataContext. Its SelectedItem
                // is then set from the matching tab state, and a selector shows nothing selected
                // if that CurrentViewSize is not one of the list's items.
                m_ctrlPatternViewSize.DataContext = Program.PatternViewSizeCollection;
                m_ctrlHourlyStatsViewSize.DataContext = Program.HourlyStatsViewSizeCollection;
                m_ctrlHourlyTrendViewSize.DataContext = Program.HourlyTrendViewSizeCollection;
                m_ctrlDistributionViewSize.DataContext = Program.DistributionViewSizeCollection;
                m_ctrlDailyStatsViewSize.DataContext = Program.DailyStatsViewSizeCollection;

                // Adjust the selected item for all the tabs
                m_ctrlGlucoseTrendViewSize.SelectedItem = m_glucoseTrendState.CurrentViewSize;
                m_ctrlPatternViewSize.SelectedItem = m_patternState.CurrentViewSize;
                m_ctrlHourlyTrendViewSize.SelectedItem = m_hourlyTrendState.CurrentViewSize;
                m_ctrlHourlyStatsViewSize.SelectedItem = m_hourlyStatsState.CurrentViewSize;
                m_ctrlDistributionViewSize.SelectedItem = m_glucoseDistributionState.CurrentViewSize;
                m_ctrlDailyStatsViewSize.SelectedItem = m_dailyStatsState.CurrentViewSize;

                // These checkboxes take the daily stats state's values as they are now. Saved
                // settings are restored only later in this method.
                m_ctrlDailyStatsIsDisplayEmptyDays.IsChecked = m_dailyStatsState.IsDisplayEmptyDays;
                m_ctrlDailyStatsIsDisplayPieCharts.IsChecked = m_dailyStatsState.IsDisplayPieCharts;

                // The blinded-data checkbox reflects the program-level setting that forces blinded
                // data to display.
                m_ctrlShowHideBlindedData.IsChecked = Program.IsForceDisplayOfBlindedData;

                // Adjust the days range slider
                m_ctrlGlucoseTrendIgnoreDisplayTimeAdjustments.IsChecked = !m_glucoseTrendState.IsChartUsingDisplayTime;
                // The range values are pushed in each slider's own Loaded event rather than now.
                // Each lambda pairs one slider with its tab's state, and it runs every time that
                // slider raises Loaded, which WPF can do more than once.
                m_ctrlGlucoseTrendDaysRangeSlider.Loaded += (lsender, le) =>
                    {
                        DoUpdateDaysRangeSliderValues(m_ctrlGlucoseTrendDaysRangeSlider, m_glucoseTrendState);
                    };

                m_ctrlPatternDaysRangeSlider.Loaded += (lsender, le) =>
                    {
                        DoUpdateDaysRangeSliderValues(m_ctrlPatternDaysRangeSlider, m_patternState);
                    };

                m_ctrlDistributionDaysRangeSlider.Loaded += (lsender, le) =>
                    {
                        DoUpdateDaysRangeSliderValues(m_ctrlDistributionDaysRangeSlider, m_glucoseDistributionState);
                    };

                m_ctrlHourlyStatsDaysRangeSlider.Loaded += (lsender, le) =>
                    {
                        DoUpdateDaysRangeSliderValues(m_ctrlHourlyStatsDaysRangeSlider, m_hourlyStatsState);
                    };

                m_ctrlHourlyTrendDaysRangeSlider.Loaded += (lsender, le) =>
                    {
                        DoUpdateDaysRangeSliderValues(m_ctrlHourlyTrendDaysRangeSlider, m_hourlyTrendState);
                    };

                m_ctrlDailyStatsDaysRangeSlider.Loaded += (lsender, le) =>
                    {
                        DoUpdateDaysRangeSliderValues(m_ctrlDailyStatsDaysRangeSlider, m_dailyStatsState);
                    };


                //--------------------------------------------------------------------------
                // Restore window
                //--------------------------------------------------------------------------
                if (m_windowSettings.XWindowSettings != null && m_windowSettings.XWindowSettings.IsNotNull())
                {
                    // Restore the tab settings
                    DoRestoreSuccessReportTabSettings(m_windowSettings.XWindowSettings);
                    // Settings are restored in the same order they are saved in
                    // m_windowSettings_SaveWindowSettings, with the main window last. The whole
                    // block is skipped when no saved settings exist.
                    DoRestoreGlucoseTrendTabSettings(m_windowSettings.XWindowSettings);
                    DoRestorePatternTabSettings(m_windowSettings.XWindowSettings);
                    DoRestoreHourlyTrendModalDayTabSettings(m_windowSettings.XWindowSettings);
                    DoRestoreHourlyStatsModalDayTabSettings(m_windowSettings.XWindowSettings);
                    DoRestoreGlucoseDistributionTabSettings(m_windowSettings.XWindowSettings);
                    DoRestoreDailyStatsTabSettings(m_windowSettings.XWindowSettings);
                    DoRestorePatientTabSettings(m_windowSettings.XWindowSettings);
                    DoRestoreMainWindowSettings(m_windowSettings.XWindowSettings);
                }

                // Stretch, but do not go smaller!
                m_ctrlOptionsPanel.MaxWidth = Double.PositiveInfinity;
                // Only the maximum sizes are lifted, so the panels can grow with the window. For
                // the patients panel only the width limit changes, and its height keeps whatever
                // limit it already has.
                m_ctrlOptionsPanel.MaxHeight = Double.PositiveInfinity;

                m_ctrlPatientsPanel.MaxWidth = Double.PositiveInfinity;
                
                //--------------------------------------------------------------------------
                // Initialize the data sources we have in the UI
                //--------------------------------------------------------------------------
                // Sort the patient select grid 
                m_ctrlMainSelectedPatient.Items.SortDescriptions.Add(new SortDescription("SystemDisplayName", ListSortDirection.Ascending));
                // The sort description is added before the list is first filled, so patients
                // appear in ascending display-name order from the start.
                DoRefreshPatientGridList();

                // The patient context is processed after the grid refresh, so the current patient,
                // if any, is applied before the first full DoUpdateWindow.
                DoHandlePatientContextChanged();                

                // Set receiver message
                m_ctrlReceiverMessage.Content = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_NoReceiverAttached);
                // Passing an empty string clears the status bar text.
                DoUpdateStatusMessage(String.Empty);

                // -- Kickoff the UI Binding checks
                m_isLoaded = true;
                // m_isLoaded must be set first, because DoUpdateWindow returns immediately and
                // FireMessage drops messages while it is false.
                DoApplyLanguage();
                DoUpdateWindow();

                // We are idle process only from this point forwards...
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)delegate()
                {
                    // This is queued at ContextIdle, so the idle timer starts only after the
                    // dispatcher has worked through the start-up work queued ahead of it.
                    m_idleUpdateTimer.IsEnabled = true;
                });

                // -- This needs to be at ContextIdle so the spinner can spin elsewhere...
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() => DoPerformStartupChecks()));
                // The previous patient is reloaded only when auto-load is enabled and neither of
                // the two attached-receiver checks reports a device. An attached receiver
                // therefore takes precedence over the reload.
                if (Program.IsAutoLoadPatientAtStartup)
                {
                    if (!GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached())
                    {
                        if (!DoCheckIfPridanorR2ReceiverCurrentlyAttached())
                        {
                            // -- Load the last session
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() => DoAutoLoadPriorSessionsPatient()));
                        }
                    }
                }
            }
            catch (Exception xx)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, xx.ToString()));
                MessageBox.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + xx.Message, this.Title);
                // After the error is reported, the close is requested through the message path
                // instead of by calling Close directly.
                FireMessage("DoSafeClose");
            }
        }
        
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Called when the main window is about to be destroyed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Tell our DataSource not to send us anymore events
            m_isLoaded = false;
            // With m_isLoaded already false, later FireMessage calls post nothing and
            // DoUpdateWindow returns at once. The lifecycle and PostMessage handlers attached in
            // the constructor and in Window_Initialized are detached here.
            this.Initialized -= Window_Initialized;
            this.Loaded -= Window_Loaded;
            this.Closing -= Window_Closing;
            PostMessage -= OnPostedMessage;

            // Remove our glabal event handlers
            Program.CultureChangedEvent -= Program_CultureChangedEvent;
            Program.DisplayUnitsChangedEvent -= Program_DisplayUnitsChangedEvent;
            Program.ApplicationFontSizeChangedEvent -= Program_ApplicationFontSizeChangedEvent;

            // Stop the events from sending us notification
            m_idleUpdateTimer.Tick -= m_idleUpdateTimer_Tick;

            // Each report timer's Tick handler is detached to match the wiring done in
            // Window_Loaded.
            m_idleDragUpdateGlucoseTrend.Tick -= m_idleDragUpdateGlucoseTrend_Tick;
            m_idleDragUpdatePattern.Tick -= m_idleDragUpdatePattern_Tick;
            m_idleDragUpdateDistribution.Tick -= m_idleDragUpdateDistribution_Tick;
            m_idleDragUpdateHourlyStats.Tick -= m_idleDragUpdateHourlyStats_Tick;
            m_idleDragUpdateHourlyTrend.Tick -= m_idleDragUpdateHourlyTrend_Tick;
            m_idleDragUpdateDailyStats.Tick -= m_idleDragUpdateDailyStats_Tick;

            // The settings callback is removed and the host window cleared as the final detach
            // steps, before the support server logout.
            m_windowSettings.SaveWindowSettings -= m_windowSettings_SaveWindowSettings;
            m_windowSettings.HostWindow = null;

            Program.SupportServerLogout();
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Simple fired message
        /// </summary>
        /// <param name="command"></param>
        private void FireMessage(string command)
        {
            // This overload posts the command with a null payload at Normal priority.
            FireMessage(command, null);
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Simple fired message
        /// </summary>
        /// <param name="command"></param>
        /// <param name="message"></param>
        private void FireMessage(string command, object message)
        {
            // This overload fixes the priority at DispatcherPriority.Normal, and the
            // three-argument overload accepts any other priority.
            FireMessage(DispatcherPriority.Normal, command, message);
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Fired message
        /// </summary>
        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            // -- Test for no windows created yet...
            if (m_isLoaded == true)
            {
                // BeginInvoke queues OnPostedMessage asynchronously, so the caller returns before
                // the command runs. The command later executes on the window's dispatcher thread
                // in priority order, and when m_isLoaded is false the message is silently dropped.
                this.Dispatcher.BeginInvoke(priority, new Action<string, object>(OnPostedMessage), command, message);
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Called when someone else posts a message.
        /// </summary>
        private void OnPostedMessage(string command, object message)
        {
            // Any exception raised by a command, including the one thrown for an unknown command
            // string, is caught, logged and shown, so it never escapes the dispatcher callback.
            try
            {
                // Payloads are cast with 'as' per command, so a payload of the wrong type arrives
                // as null instead of throwing. For example, DoSafeClose expects a bool? and
                // DoScrollPatientIntoView expects an XPatientContext.
                switch (command)
                {
                    case "DoUpdateWindow":
                        {
                            DoUpdateWindow();
                            break;
                        }
                    case "DoShowMessage":
                        {
                            MessageWindow.Show(this, message as string);
                            break;
                        }
                    case "DoShowUnhandledException":
                        {
                            // The payload is appended as it is after the localized prefix, and the
                            // command handlers in this class send the exception's Message string
                            // here.
                            MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, null, MessageBoxButton.OK, MessageBoxImage.Hand);
                            break;
                        }
                    case "DoSafeClose":
                        {
                            // -- Close any windows first
                            DoSafeClose(message as Nullable<bool>);
                            break;
                        }
                    case "DoUpdateAfterCultureChanged":
                        {
                            DoUpdateAfterCultureChanged();
                            break;
                        }
                    case "DoUpdateAfterDisplayUnitsChanged":
                        {
                            DoUpdateAfterDisplayUnitsChanged();
                            break;
                        }
                    case "DoUpdateAfterApplicationFontSizeChanged":
                        {
                            DoUpdateAfterApplicationFontSizeChanged();
                            break;
                        }
                    case "DoScrollPatientIntoView":
                        {
                            DoScrollPatientIntoView(message as XPatientContext);
                            break;
                        }
                    case "DoPromptForReceiverResetAfterDownload":
                        {
                            DoPromptForReceiverResetAfterDownload();
                            break;
                        }
                    case "DoDownloadAttachedReceiver":
                        {
                            DoDownloadAttachedReceiver();
                            break;
                        }
                    case "DoUpdateStatusMessage":
                        {
                            DoUpdateStatusMessage(message as string);
                            break;
                        }
                    default:
                        {
                            // An unknown command throws, and the catch below logs the error and
                            // shows it in a message box.
                            throw new PridaNorException("Unknown command string in OnPostedMessage: " + command);
                        }
                }
            }
            catch (Exception e)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, e.ToString()));
                MessageBox.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + e.Message, this.Title);
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Safely close the window.  Pass NULL for cancel and bool for Yes/No.
        /// </summary>
        private void DoSafeClose(Nullable<bool> result)
        {
            // -- Close any other windows we may have running...
            foreach (Window window in this.OwnedWindows)
            {
                // Owned windows are closed one by one before this window closes itself, and
                // closing this window then triggers Window_Closing.
                window.Close();
            }

            // -- Then close ourself
            this.Close();
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Update the status bar information
        /// </summary>
        private void DoUpdateStatusMessage(string message)
        {
            m_ctrlStatusMessage.Content = message;
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Call to update the window UI to reflect the current data.
        /// </summary>
        private void DoUpdateWindow()
        {
            // This guard skips all refreshing until Window_Loaded sets m_isLoaded, and again after
            // Window_Closing clears it.
            if (m_isLoaded == true)
            {
                // The main window and toolbar state are refreshed first, then each tab in a fixed
                // order ending with the options tab.
                DoUpdateMainWindow();

                DoUpdateSuccessReportTab();

                DoUpdateGlucoseTrendTab();
                DoUpdatePatternTab();

                DoUpdateHourlyStatsTab();
                DoUpdateHourlyTrendTab();
                DoUpdateDailyStatsTab();

                DoUpdateGlucoseDistributionTab();

                DoUpdatePatientsTab();
                DoUpdateA1cRecordsTab();

                DoUpdateOptionsTab();
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Master update for MainWindow and ToolBar processing.
        /// </summary>
        private void DoUpdateMainWindow()
        {
            // Show/hide some tools
            if (Program.GlobalPatientContext != null)
            {
                // The five filter and range tools are enabled together only when a global patient
                // context exists, and disabled together otherwise.
                m_ctrlTargetGlucoseRange.IsEnabled = true;
                m_ctrlTimesOfTheDayFilter.IsEnabled = true;
                m_ctrlDaysOfTheWeekFilter.IsEnabled = true;
                m_ctrlGlucoseRangeFilter.IsEnabled = true;
                m_ctrlNighttimeRange.IsEnabled = true;
            }
            else
            {
                m_ctrlTargetGlucoseRange.IsEnabled = false;
                m_ctrlTimesOfTheDayFilter.IsEnabled = false;
                m_ctrlDaysOfTheWeekFilter.IsEnabled = false;
                m_ctrlGlucoseRangeFilter.IsEnabled = false;
                m_ctrlNighttimeRange.IsEnabled = false;
            }

            // Show/hide features for clinical features which are activated
            if (Program.AreClinicalFeaturesActivated)
            {
                // When clinical features are active, the activation entry is hidden and both blind
                // tools are shown; otherwise the reverse applies.
                m_ctrlActivateClinicalFeatures.Visibility = Visibility.Collapsed;
                m_ctrlBlindTool.Visibility = Visibility.Visible;
                m_ctrlShowHideBlindedData.Visibility = Visibility.Visible;

                // -- Change the text of the blind label
                if (m_currentReceiversContext.Count == 1)
                {
                    // Specific wording appears only when exactly one receiver is attached, and the
                    // header then names the opposite of its current blind state. With zero or
                    // several receivers, a generic label is shown and the tool is disabled.
                    if (m_currentReceiversContext.IsBlinded == true)
                    {
                        m_ctrlBlindTool.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_UnblindAttachedReceiver);
                    }
                    else
                    {
                        m_ctrlBlindTool.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_BlindAttachedReceiver);
                    }

                    // -- Test for busy
                    m_ctrlBlindTool.IsEnabled = (m_backgroundWorker == null);
                }
                else
                {
                    m_ctrlBlindTool.Header = Program.ResourceLookup(ResourceKeyTypes.MainWindow_BlindUnblindReceiver);
                    m_ctrlBlindTool.IsEnabled = false;
                }
            }
            else
            {
                m_ctrlActivateClinicalFeatures.Visibility = Visibility.Visible;
                m_ctrlBlindTool.Visibility = Visibility.Collapsed;
                m_ctrlShowHideBlindedData.Visibility = Visibility.Collapsed;
            }

            // -- Test for busy
            m_ctrlResetReceiver.IsEnabled = (m_backgroundWorker == null);
            // A non-null m_backgroundWorker marks a running background operation. While it runs,
            // the receiver reset and database upgrade tools are disabled and the cancel and
            // progress status items are shown.
            m_ctrlUpgradeDM3Database.IsEnabled = (m_backgroundWorker == null);

            // -- Show/Hide the progress elements
            m_ctrlCancelStatusItem.Visibility = (m_backgroundWorker == null) ? Visibility.Collapsed : Visibility.Visible;
            m_ctrlStatusItemProgress.Visibility = (m_backgroundWorker == null) ? Visibility.Collapsed : Visibility.Visible;
        }

        //-------------------------------------------------------------------------------
        /// <summary>
        /// Master Command Handler routine for the MainWindow.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // This holds the trace text for the matched command, and it stays empty when
                // neither command matches.
                string routeCallPath = "";

                // -- Building call path...
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Close
                if (e.Command == ApplicationCommands.Close)
                {
                    // Close goes through FireMessage with false as its payload, so the actual
                    // close happens later on the dispatcher rather than inside this command
                    // handler. Setting e.Handled stops further routing of the command.
                    routeCallPath = "Trace:MainWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name;
                    ProgramContext.Current.AddSessionLogEntry(routeCallPath);
                    e.Handled = true;
                    FireMessage("DoSafeClose", false);
                }
                // QuickPrint
                else if (e.Command == QuickPrintCommand)
                {
                    routeCallPath = "Trace:MainWindow: CommandBinding=" + (e.Command as RoutedCommand).Name;
                    ProgramContext.Current.AddSessionLogEntry(routeCallPath);
                    // QuickPrint opens its window directly, without going through the message
                    // queue.
                    DoLaunchQuickPrintWindow();
                }
            }
            catch (Exception xx)
            {
                // Errors here are shown through the message path, so the message box appears after
                // this handler has returned.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, xx.ToString()));
                FireMessage("DoShowUnhandledException", xx.Message);
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Master Command Enable routine for the MainWindow.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Close
                if (e.Command == ApplicationCommands.Close)
                {
                    // Close can always execute, while QuickPrint can execute only with a loaded
                    // patient. Any other command keeps the default CanExecute of false.
                    e.CanExecute = true;
                }
                // QuickPrint
                else if (e.Command == QuickPrintCommand)
                {
                    if (Program.GlobalPatientContext != null)
                    {
                        e.CanExecute = true;
                    }
                }
            }
            catch (Exception xx)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, xx.ToString()));
                FireMessage("DoShowUnhandledException", xx.Message);
            }
        }
        #endregion Window, Control Event and Private Message Handling
        //==================================================================================

        //==================================================================================
        #region Localization of UI widgets
        //----------------------------------------------------------------------------------

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// UI ONLY.  Changes the values observed in the UI in controls and forced text fields. 
        /// Does not force a refresh as data server information may change. 
        /// </summary>
        private void DoApplyLanguage()
        {
            // The title and cached strings are refreshed first, so the tab updates below already
            // use the new language.
            Title = ProgramContext.Current.ApplicationTitle;

            // Save off
            m_toolTipNofMFormatString2 = Program.ResourceLookup(ResourceKeyTypes.Common_NofMFormatString2);
            m_successStatNotApplicable = Program.ResourceLookup(ResourceKeyTypes.Common_NA);

            // Patient-dependent text is updated only when a patient is loaded. The patient's times
            // of day are reloaded, the target range is renamed, and each tab state except the
            // trend strip gets regenerated target low/high names.
            if (Program.GlobalPatientContext != null)
            {
                // Refresh the patient's times of the day
                Program.GlobalPatientContext.PatientTimesOfTheDay = Program.GetPatientTimesOfTheDay(Program.GlobalPatientContext.PatientId);                

                // Setup the target region names...
                Program.GlobalPatientContext.TargetGlucoseRange.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Target);

                // This runs after the rename above, so the tooltip is built from the freshly
                // localized target range.
                m_ctrlTargetGlucoseRange.ToolTip = Program.GlobalPatientContext.TargetGlucoseRange.Display;

                // ReInitialize the glucose target for the controls
                DoUpdateTargetLowHighNamesInViewState(m_glucoseTrendState, Program.GlobalPatientContext);
                DoUpdateTargetLowHighNamesInViewState(m_glucoseDistributionState, Program.GlobalPatientContext);
                DoUpdateTargetLowHighNamesInViewState(m_patternState, Program.GlobalPatientContext);
                DoUpdateTargetLowHighNamesInViewState(m_hourlyStatsState, Program.GlobalPatientContext);
                DoUpdateTargetLowHighNamesInViewState(m_hourlyTrendState, Program.GlobalPatientContext);
                DoUpdateTargetLowHighNamesInViewState(m_dailyStatsState, Program.GlobalPatientContext);
                DoUpdateTargetLowHighNamesInViewState(m_successReportState, Program.GlobalPatientContext);
            }

            m_ctrlNighttimeRange.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_NighttimeRange);
            m_ctrlGlucoseRangeFilter.Content = Program.ResourceLookup(ResourceKeyTypes.MainWindow_GlucoseRangeFilter);
            m_ctrlTimesOfTheDayFilter.Content = Program.ResourceLookup(ResourceKeyTypes.Common_TimesOfTheDay);
            m_ctrlDaysOfTheWeekFilter.Content = Program.ResourceLookup(ResourceKeyTypes.Common_DaysOfTheWeek);
            m_ctrlTargetGlucoseRange.Content = Program.ResourceLookup(ResourceKeyTypes.Common_TargetGlucoseRange);

            // The main menu is localized first, then each tab through its own routine.
            DoApplyLanguageMainMenu();

            // Apply to all the tabs
            DoApplyLanguageHomeTab();
            DoApplyLanguageSuccessReportTab();
            DoApplyLanguageGlucoseTrendTab();
            DoApplyLanguagePatternTab();
            DoApplyLanguageHourlyStatsTab();
            DoApplyLanguageHourlyTrendTab();
            DoApplyLanguageGlucoseDistributionTab();
            DoApplyLanguageDailyStatsTab();
            DoApplyLanguageA1cRecordsTab();
            DoApplyLanguagePatientsTab();
            DoApplyLanguageOptionsTab();

            // Save off to sorted pairs and fix the tooltips...
            DoUpdateCurrentTimesOfDayFilterToolTip();
            // The filter tooltips are rebuilt from the current selections, and the charts then
            // receive the accumulated changes.
            DoUpdateCurrentGlucoseRangeFilterToolTip();
            DoUpdateCurrentDaysOfWeekFilterToolTip();

            DoApplyChangesToCharts();
        }

        //---------------------------------------------------------------------------------------
        private void DoUpdateTargetLowHighNamesInViewState(ChartDisplayViewState viewState, PatientContext patientContext)
        {
            // This does nothing for a null state, a null patient, or a patient without a target
            // range. Otherwise it replaces the state's low/high list with one generated from the
            // patient's target range.
            if (viewState != null && patientContext != null && patientContext.TargetGlucoseRange != null)
            {
                viewState.TargetLowHighRanges = Program.GenerateGlucoseTargetLowHighListFromTarget(patientContext.TargetGlucoseRange);
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// UI ONLY.  Changes the values observed in the Homepage directly in UI controls and forced text fields. 
        /// Does not force a refresh as data server information may change.  Link labels are reset...
        /// </summary>
        private void DoApplyLanguageHomeTab()
        {
            // The home tab's text is set first, and then the web portal part of the tab is
            // refreshed.
            m_ctrlHomeTabText.Text = Program.ResourceLookup(ResourceKeyTypes.MainWindow_Home);
            DoUpdateWebPortal();
        }
        #endregion Localization of UI widgets
        //==================================================================================
    }
}
