/*
 * Dialog that lets the user pick one of three quick-print report slots and view, print or
 * configure it. View and Print record the slot number from the clicked button's Tag and the action
 * name, then close with a true dialog result for the opener to read; Configure opens
 * QuickPrintConfigurationWindow and stores its result without closing. Work triggered by events
 * and errors goes through PostMessage: FireMessage queues a command on the Dispatcher and
 * OnPostedMessage runs it later on the UI thread. m_isLoaded, set in Window_Loaded and cleared in
 * Window_Closing, gates that messaging, so commands raised before load or after closing starts are
 * dropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Automation.Peers;
using Pridanor.Common;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
  /// <summary>
  /// Interaction logic for QuickPrintLaunchWindow.xaml
  /// </summary>
  public partial class QuickPrintLaunchWindow : Window
  {
    #region Constants & Statics

    /// <summary>
    /// Prefix for the session-log trace entries the handlers write.
    /// </summary>
    const string TraceTitle = "Trace:QuickPrintLaunchWindow";

    #endregion Constants & Statics

    #region Events

    /// <summary>
    /// Private event that carries queued commands; OnPostedMessage subscribes in Window_Initialized
    /// and unsubscribes in Window_Closing.
    /// </summary>
    event Action<string, object> PostMessage;
    
    #endregion Events

    #region Properties

    /// <summary>
    /// Set to "View" or "Print" by the matching button just before closing with a true result;
    /// stays null if the window closes any other way.
    /// </summary>
    public string QuickPrintAction { get; private set; }

    /// <summary>
    /// Report slot number parsed from the clicked button's Tag, e.g. a Tag of "2" gives 2.
    /// </summary>
    public int QuickPrintReportNumber { get; private set; }

    /// <summary>
    /// Stored in the dependency property Program.CurrentCultureProperty, so bindings are notified
    /// when DoUpdateAfterCultureChanged copies in Program.CurrentCulture.
    /// </summary>
    public System.Globalization.CultureInfo CurrentCulture
    {
      get { return (System.Globalization.CultureInfo)GetValue(Program.CurrentCultureProperty); }
      set { SetValue(Program.CurrentCultureProperty, value); }
    }

    #endregion Properties

    #region Construction/Disposal

    /// <summary>
    /// True only from late in Window_Loaded until Window_Closing; gates messaging, command enabling
    /// and window refresh.
    /// </summary>
    bool m_isLoaded;

    /// <summary>
    /// Settings helper configured in the constructor to save nothing; its host link and save
    /// callback are undone in Window_Closing.
    /// </summary>
    WindowSettings m_windowSettings = new WindowSettings();

    public QuickPrintLaunchWindow()
    {
      // Set up the window settings
      m_windowSettings.SaveSize = false;
      m_windowSettings.SaveLocation = false;
      m_windowSettings.SaveMinimized = false;
      m_windowSettings.SaveMaximized = false;
      m_windowSettings.HostWindow = this;
      m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

      Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
      Initialized += new EventHandler(Window_Initialized);
      Loaded += new RoutedEventHandler(Window_Loaded);
      
      // Handlers are attached before InitializeComponent because WPF raises Initialized as the
      // XAML load finishes inside it, so subscribing afterwards would miss Window_Initialized.
      InitializeComponent();
    }

    void m_windowSettings_SaveWindowSettings(WindowSettings sender, Common.XObject xWindowSettings)
    {
    }

    #endregion Construction/Disposal

    #region Event Handlers

    private void Window_Initialized(object sender, EventArgs e)
    {
      ProgramContext.Current.AddSessionLogEntry(TraceTitle);

      FontSize = Program.ApplicationFontSize;

      // Subscribed before Loaded, so OnPostedMessage is in place by the time m_isLoaded lets
      // FireMessage dispatch anything.
      PostMessage += new Action<string, object>(OnPostedMessage);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Program's static events are subscribed only once loaded and removed in Window_Closing,
        // since a static event keeps its handlers' windows reachable.
        Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
        Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

        // Get the window settings
        Common.XObject xWindowSettings = m_windowSettings.XWindowSettings;

        DoUpdateQuickPrintControls();

        // Set after the first label fill but before DoApplyLanguage and DoUpdateWindow, which
        // needs it to requery commands.
        m_isLoaded = true;

        DoApplyLanguage();
        DoUpdateWindow();
      }
      catch (Exception ex)
      {
        // A load failure is logged, shown, then a close with a null result is requested;
        // FireMessage sends it only if m_isLoaded was already set when the error happened.
        ProgramContext.Current.AddSessionLogEntrySync(new Common.LogEntry(Common.LogEntryCategory.Error, ex.ToString()));
        MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
        FireMessage("DoSafeClose");
      }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      ProgramContext.Current.AddSessionLogEntry(TraceTitle);

      m_isLoaded = false;

      // Removing a freshly created delegate works because delegates compare equal when they target
      // the same instance and method.
      Initialized -= new EventHandler(Window_Initialized);
      Loaded -= new RoutedEventHandler(Window_Loaded);
      Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);

      PostMessage -= new Action<string, object>(OnPostedMessage);

      Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
      Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

      m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
      // Clearing HostWindow drops the settings helper's reference to this window.
      m_windowSettings.HostWindow = null;
    }

    #endregion Event Handlers

    #region Messaging

    /// <summary>
    /// Each overload rechecks m_isLoaded; the shorter forms end up at Normal priority.
    /// </summary>
    void FireMessage(string command)
    {
      if (m_isLoaded)
        FireMessage(command, null);
    }

    void FireMessage(string command, object message)
    {
      if (m_isLoaded)
        FireMessage(System.Windows.Threading.DispatcherPriority.Normal, command, message);
    }

    void FireMessage(System.Windows.Threading.DispatcherPriority priority, string command, object message)
    {
      // BeginInvoke returns at once and the command runs later on this window's UI thread, so a
      // handler can request a close without closing inside its own call.
      if (m_isLoaded)
        Dispatcher.BeginInvoke(priority, PostMessage, command, message);
    }

    void OnPostedMessage(string command, object message)
    {
      try
      {
        // Command strings must match the FireMessage call sites exactly; an unknown one throws
        // into the catch below and is shown to the user.
        switch (command)
        {
          case "DoUpdateWindow":
            DoUpdateWindow();
            break;

          case "DoShowMessage":
            MessageWindow.Show(this, message as string, this.Title);
            break;

          case "DoShowUnhandledException":
            MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message as string, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            break;

          case "DoSafeClose":
            // The cast turns true or false into a dialog result and anything else, including the
            // null sent from Window_Loaded, into null.
            DoSafeClose(message as bool?);
            break;

          case "DoUpdateAfterCultureChanged":
            DoUpdateAfterCultureChanged();
            break;

          case "DoUpdateAfterDisplayUnitsChanged":
            DoUpdateAfterDisplayUnitsChanged();
            break;

          default:
            throw new PridaNorException("Unknown command string in OnPostedMessage: " + command);
        }
      }
      catch (Exception ex)
      {
        ProgramContext.Current.AddSessionLogEntrySync(new Common.LogEntry(Common.LogEntryCategory.Error, ex.ToString()));
        MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
      }
    }
    #endregion Messaging

    #region Closing

    void DoSafeClose(bool? result)
    {
      // Owned windows are closed before this one so none are left open.
      foreach (Window window in OwnedWindows)
        window.Close();

      // Setting DialogResult before Close lets the opener tell View or Print (true) from the Close
      // command (false).
      DialogResult = result;
      Close();
    }

    #endregion Closing
  
    #region Support
    void DoUpdateWindow()
    {
      if (m_isLoaded)
      {
        // Makes WPF rerun CanExecute handlers such as CommandBinding_CanExecute, so command-bound
        // controls refresh their enabled state.
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
      }
    }

    private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      try
      {
        ProgramContext.Current.AddSessionLogEntry(TraceTitle);

        // Only ApplicationCommands.Close is handled; it requests a close with a false result
        // through the queue instead of closing directly.
        if (e.Command == System.Windows.Input.ApplicationCommands.Close)
        {
          ProgramContext.Current.AddSessionLogEntry("Trace:QuickPrintLaunchWindow: CommandBinding=" + (e.Command as System.Windows.Input.RoutedUICommand).Name);
          e.Handled = true;
          FireMessage("DoSafeClose", false);
        }
      }
      catch (Exception ex)
      {
        ProgramContext.Current.AddSessionLogEntrySync(new Common.LogEntry(Common.LogEntryCategory.Error, ex.ToString()));
        FireMessage("DoShowUnhandledException", ex.Message);
      }
    }

    private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      try
      {
        // Close stays disabled until the window has loaded and again once closing starts.
        if (m_isLoaded)
        {
          if (e.Command == System.Windows.Input.ApplicationCommands.Close)
            e.CanExecute = true;
        }
      }
      catch (Exception ex)
      {
        ProgramContext.Current.AddSessionLogEntrySync(new Common.LogEntry(Common.LogEntryCategory.Error, ex.ToString()));
        FireMessage("DoShowUnhandledException", ex.Message);
      }
    }
    #endregion Support

    #region Language

    void DoApplyLanguage()
    {
      Title = Program.ResourceLookup(ResourceKeyTypes.QuickPrintLaunchWindow_Title);

      DoUpdateQuickPrintControls();
    }

    /// <summary>
    /// Runs from the queue after Program raises CultureChangedEvent: copies the new culture,
    /// reloads the title and slot labels, then requeries commands.
    /// </summary>
    void DoUpdateAfterCultureChanged()
    {
      CurrentCulture = Program.CurrentCulture;

      DoApplyLanguage();

      DoUpdateWindow();
    }

    #endregion Language

    #region Units

    void DoUpdateAfterDisplayUnitsChanged()
    {
    }

    #endregion Units

    #region Common Event Handlers

    void Program_CultureChangedEvent(object sender, EventArgs e)
    {
      // Defers the refresh through the queue; nothing happens while the window is not loaded.
      if (m_isLoaded)
        FireMessage("DoUpdateAfterCultureChanged");
    }

    void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
    {
      if (m_isLoaded)
        FireMessage("DoUpdateAfterDisplayUnitsChanged");
    }

    #endregion Common Event Handlers

    #region Default QuickPrint Support

    void DoHandleActionView_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ProgramContext.Current.AddSessionLogEntry(TraceTitle);
        Control ctrl = sender as Control;
        // A Tag that is not numeric throws here and is reported through DoShowUnhandledException
        // instead of closing.
        QuickPrintReportNumber = Convert.ToInt32(ctrl.Tag);
        QuickPrintAction = "View";
        FireMessage("DoSafeClose", true);
      }
      catch (Exception ex)
      {
        ProgramContext.Current.AddSessionLogEntrySync(new Common.LogEntry(Common.LogEntryCategory.Error, ex.ToString()));
        FireMessage("DoShowUnhandledException", ex.Message);
      }
    }

    void DoHandleActionPrint_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ProgramContext.Current.AddSessionLogEntry(TraceTitle);
        Control ctrl = sender as Control;
        // Same flow as View except the recorded action is "Print".
        QuickPrintReportNumber = Convert.ToInt32(ctrl.Tag);
        QuickPrintAction = "Print";
        FireMessage("DoSafeClose", true);
      }
      catch (Exception ex)
      {
        ProgramContext.Current.AddSessionLogEntrySync(new Common.LogEntry(Common.LogEntryCategory.Error, ex.ToString()));
        FireMessage("DoShowUnhandledException", ex.Message);
      }
    }

    void DoHandleActionConfigure_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ProgramContext.Current.AddSessionLogEntry(TraceTitle);

        Control ctrl = sender as Control;
        int reportNumber = Convert.ToInt32(ctrl.Tag);
        // Configuring keeps this window open; only the slot labels change afterwards.
        DoQuickPrintConfigureReport(reportNumber);
      }
      catch (Exception ex)
      {
        ProgramContext.Current.AddSessionLogEntrySync(new Common.LogEntry(Common.LogEntryCategory.Error, ex.ToString()));
        FireMessage("DoShowUnhandledException", ex.Message);
      }
    }

    void DoQuickPrintConfigureReport(int reportNumber)
    {
      ProgramContext.Current.AddSessionLogEntry(TraceTitle + " : ReportNumber " + reportNumber);

      Common.Data.XQuickPrintConfiguration xQuickPrintConfiguration = Program.GetQuickPrintConfiguration(reportNumber);
      QuickPrintConfigurationWindow window = new QuickPrintConfigurationWindow();
      window.Owner = this;
      window.QuickPrintConfiguration = xQuickPrintConfiguration;
      // Nothing is stored or refreshed unless the dialog returns true.
      if (window.ShowDialog() == true)
      {
        xQuickPrintConfiguration = window.QuickPrintConfiguration;
        xQuickPrintConfiguration.DateModified = DateTimeOffset.Now;

        string name = xQuickPrintConfiguration.Name.Trim();
        // A blank or whitespace-only name is replaced by the localized format string filled with
        // the slot number, so every saved slot has a label.
        if (string.IsNullOrEmpty(name))
        {
          name = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_PrintConfigurationFormatString1, reportNumber);
          xQuickPrintConfiguration.Name = name;
        }

        string description = xQuickPrintConfiguration.Description.Trim();
        // A whitespace-only description is stored as empty; a non-blank one keeps its untrimmed
        // text.
        if (string.IsNullOrEmpty(description))
        {
          xQuickPrintConfiguration.Description = string.Empty;
        }

        Program.SetQuickPrintConfiguration(window.QuickPrintConfiguration);

        // Rereads the stored names so a renamed slot shows its new label.
        DoUpdateQuickPrintControls();
      }
    }

    void DoUpdateQuickPrintControls()
    {
      // Slots 1, 2 and 3 map to the three labels in order; called on load, on language change and
      // after configuring.
      Common.Data.XQuickPrintConfiguration xQuickPrintConfiguration = Program.GetQuickPrintConfiguration(1);
      m_ctrlQuickPrintLabel1.Content = xQuickPrintConfiguration.Name;

      xQuickPrintConfiguration = Program.GetQuickPrintConfiguration(2);
      m_ctrlQuickPrintLabel2.Content = xQuickPrintConfiguration.Name;

      xQuickPrintConfiguration = Program.GetQuickPrintConfiguration(3);
      m_ctrlQuickPrintLabel3.Content = xQuickPrintConfiguration.Name;
    }
    #endregion Default QuickPrint Support
  }
}
