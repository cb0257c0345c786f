/*
 * Lets the operator erase a single attached receiver, of either the G4 or the R2 kind, and write
 * key settings back afterwards. A dispatcher timer, enabled only after the window has rendered,
 * polls for attached receivers and records what it finds in m_currentReceiversContext. When that
 * context's id changes, the timer updates the serial number and redraws the window. The Save
 * command, after a confirmation box, starts a BackgroundWorker whose DoWork runs the
 * device-specific reset steps, writes each step into an XML reset log and reports progress numbers
 * that the matching ProgressChanged handler turns into status text. While the worker field is
 * non-null, polling, closing and new resets are held off; RunWorkerCompleted clears it, keeps the
 * returned log for display and copies it to the session log. Other work reaches the window through
 * FireMessage, which queues a named command on the dispatcher for OnPostedMessage to run inside
 * one exception handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.R2Receiver;
using Pridanor.ReceiverApi;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
	/// <summary>
	/// Interaction logic for ResetReceiverToolWindow.xaml
	/// </summary>
	public partial class ResetReceiverToolWindow : Window
	{
       
        #region === Local Types ===
        /// <summary>
        /// Declaration order matters because DoCheckForR2Receiver compares states with &lt;=. Only
        /// None and WaitingForReceiver let an attached receiver be checked, while
        /// IncompatibleReceiver and AttachedReady stop repeated checks until the receiver is lost.
        /// </summary>
        enum R2ReceiverState { None, IncompatibleReceiver, WaitingForReceiver, AttachedReady };
        #endregion

        #region === Constants ===
        /// <summary>
        /// Written to the session log at the start of initialization, closing, command execution,
        /// device probing, reset start and reset completion.
        /// </summary>
        private const string TraceTitle = "Trace:" + "ResetReceiverToolWindow";
        #endregion

        #region === Events ===
        /// <summary>
        /// FireMessage hands this event's delegate to Dispatcher.BeginInvoke, so each command runs
        /// OnPostedMessage later on the UI thread instead of inside the caller. Window_Initialized
        /// attaches the handler and Window_Closing detaches it.
        /// </summary>
        private event Action<string, object> PostMessage;
        #endregion

        #region === Properties ===
        /// <summary>
        /// Counts reset workers started during this window's lifetime. It is incremented right
        /// after each RunWorkerAsync call, so a reset that later fails is still counted.
        /// </summary>
        public int ResetCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Backed by the dependency property registered on Program; DoUpdateAfterCultureChanged
        /// copies Program.CurrentCulture into it when the application culture changes.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo) GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }
        #endregion

        #region === Private Members ===
        /// <summary>
        /// Set true near the end of Window_Loaded's setup and false in Window_Closing. While it is
        /// false, FireMessage, DoUpdateWindow, CanExecute and the program-event handlers do
        /// nothing, which keeps queued work away from a window that is not loaded yet or is
        /// closing.
        /// </summary>
        private bool m_isLoaded;
		private WindowSettings m_windowSettings = new WindowSettings();
		/// <summary>
		/// Ticks at ApplicationIdle priority, so a poll runs only after pending input, layout and
		/// rendering work on the dispatcher has been handled.
		/// </summary>
		private DispatcherTimer m_idleUpdateTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
        /// <summary>
        /// Non-null exactly while a reset runs: DoResetAttachedDevice assigns it and
        /// RunWorkerCompleted clears it in a finally block. The tick handler, the device probes,
        /// Window_Closing, CanExecute and DoUpdateWindow all test it to hold off polling, closing
        /// and a second reset.
        /// </summary>
        private BackgroundWorker m_resetDeviceBackgroundWorker = null;

        /// <summary>
        /// Serial number of the single attached receiver, or empty when there is none, when several
        /// are attached, or just after a reset. A non-empty value is the only thing that enables
        /// the reset button in DoUpdateWindow, and the G4 worker compares the device's serial with
        /// it before erasing.
        /// </summary>
        private string m_receiverSerialNumber = string.Empty;
        private bool m_enableReset = false;
        /// <summary>
        /// Log returned by the last reset worker. While no serial number is set, DoUpdateWindow
        /// reads its ResetState attribute to colour the status line. The tick handler drops it when
        /// several receivers appear or when a single receiver is seen under a new context.
        /// </summary>
        private XObject m_xCurrentResetLog = null;

        /// <summary>
        /// Holds the G4 device list and the R2 receiver info found by polling. Each probe replaces
        /// its ContextId with a new Guid whenever what it sees changes.
        /// </summary>
        AttachedReceiversContext m_currentReceiversContext = new AttachedReceiversContext();
        /// <summary>
        /// Context id the window was last refreshed for; the tick handler updates the messages and
        /// serial number only when the context carries a different id.
        /// </summary>
        Guid m_currentContextId = Guid.NewGuid();

        /// <summary>
        /// Kept across polls so that a known R2 port is reconnected rather than searched for again.
        /// The R2 reset worker opens its API on this same object, and Window_Closing disposes it.
        /// </summary>
        private Pridanor.R2Receiver.UsbComPort m_virtualR2Port;
        /// <summary>
        /// Port number of the last R2 port found, zero until one has been found, passed to
        /// FindPortWithReceiver whenever a new search is needed.
        /// </summary>
        private int m_lastKnownR2ReceiverPort;
        private R2ReceiverState m_r2ReceiverState = R2ReceiverState.None;
        #endregion

        /// <summary>
        /// Turns off every saved part of the window's placement and hooks SaveWindowSettings to a
        /// handler that discards the data. Closing, Initialized and Loaded are subscribed before
        /// InitializeComponent because WPF raises Initialized while the XAML is loaded inside that
        /// call.
        /// </summary>
        public ResetReceiverToolWindow()
		{
			// Window settings are not saved for this window.
			m_windowSettings.SaveSize = false;
			m_windowSettings.SaveLocation = false;
			m_windowSettings.SaveMinimized = false;
			m_windowSettings.SaveMaximized = false;
			m_windowSettings.HostWindow = this;
			m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

			this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
			this.Initialized += new EventHandler(Window_Initialized);
			this.Loaded += new RoutedEventHandler(Window_Loaded);
			
			// Required to initialize variables
			InitializeComponent();
		}

		/// <summary>
		/// Receives the settings whenever WindowSettings wants them saved and ignores them, so
		/// together with the flags cleared in the constructor nothing about this window is
		/// persisted.
		/// </summary>
		void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
		{
			// Nothing to do here, just don't save window settings.
		}

		/// <summary>
		/// Applies the application font size and attaches OnPostedMessage, which must be in place
		/// before any command queued by FireMessage is executed.
		/// </summary>
		void Window_Initialized(object sender, EventArgs e)
		{
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Apply last known font size to this window.
			this.FontSize = Program.ApplicationFontSize;

            // Start listening to events.
            PostMessage += OnPostedMessage;
		}
        
        /// <summary>
        /// Hooks program-wide events, prepares the polling timer in a disabled state and sets the
        /// initial messages before setting m_isLoaded. The flag must be set at that point because
        /// DoApplyLanguage, DoUpdateWindow and every FireMessage call need it.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Start listening to program level events.
				Program.CultureChangedEvent += new System.EventHandler(Program_CultureChangedEvent);
				Program.DisplayUnitsChangedEvent += new System.EventHandler(Program_DisplayUnitsChangedEvent);

                // Start timer that monitors attach and detach of Global Receivers.
                m_idleUpdateTimer.Interval = TimeSpan.FromSeconds(1.2);
                m_idleUpdateTimer.Tick += new EventHandler(m_idleUpdateTimer_Tick);
                // The interval is 1.2 seconds between polls. The timer is left disabled here so
                // that no poll can run before the window has been shown.
                m_idleUpdateTimer.IsEnabled = false;
                
				// Load Window Settings.
				var xWindowSettings = m_windowSettings.XWindowSettings;
                
                // Indicate window is loaded.                
                m_ctrlReceiverMessage.Text = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_NoReceiverAttached);
                m_ctrlStatusMessage.Text = String.Empty;
                m_isLoaded = true;

                DoApplyLanguage();
                DoUpdateWindow();

                // Normally we would set IsEnabled = true, however we chose to delay automatically
                // querying the attached receiver to let the window open before talking to a receiver.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    // Runs once the dispatcher reaches ContextIdle, which is below Render and
                    // Loaded priority, so the first poll waits until the window has been laid out
                    // and drawn.
                    m_idleUpdateTimer.IsEnabled = true;
                }));
			}
			catch (Exception exception)
			{
                // This catch is a work around -- normally we handle all exceptions in PostMessage.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, exception.ToString()));
                // The full exception text was logged above. The box shows only its message, and
                // then a close is requested through the message queue.
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + exception.Message, Title);
                FireMessage("DoSafeClose");
			}
		}

        /// <summary>
        /// Refuses to close while a reset worker exists, setting e.Cancel and queueing an
        /// instruction to wait. Otherwise it clears m_isLoaded first, so later FireMessage calls
        /// are dropped, then removes every subscription and disposes the R2 port. Removing with
        /// freshly created delegates works because C# delegates to the same method on the same
        /// instance compare equal.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_resetDeviceBackgroundWorker == null)
            {
                // Stop listening to events.
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                m_isLoaded = false;
                this.Initialized -= new System.EventHandler(Window_Initialized);
                this.Loaded -= new System.Windows.RoutedEventHandler(Window_Loaded);
                this.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);
                PostMessage -= OnPostedMessage;

                Program.CultureChangedEvent -= new System.EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent -= new System.EventHandler(Program_DisplayUnitsChangedEvent);
                m_idleUpdateTimer.Tick -= new System.EventHandler(m_idleUpdateTimer_Tick);
                m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
                m_windowSettings.HostWindow = null;

                if (m_virtualR2Port != null)
                {
                    m_virtualR2Port.Dispose();
                    m_virtualR2Port = null;
                }
            }
            else
            {
                e.Cancel = true;
                FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_WaitToCloseInstruction));
            }
        }

		#region === CommandBindings and Event Handlers ===
        /// <summary>
        /// Every overload checks m_isLoaded again. The short forms forward with a null message and
        /// Normal priority, so FireMessage("DoSafeClose") ends in DoSafeClose(null).
        /// </summary>
        void FireMessage(string command)
        {
            if (m_isLoaded)
            {
                FireMessage(command, null);
            }
        }

        void FireMessage(string command, object message)
        {
            if (m_isLoaded)
            {
                FireMessage(DispatcherPriority.Normal, command, message);
            }
        }
		
        /// <summary>
        /// Queues PostMessage with the command and message as its two arguments and returns at
        /// once. When called on the UI thread, the command runs in OnPostedMessage only after the
        /// current dispatcher operation has finished.
        /// </summary>
        void FireMessage(DispatcherPriority priority, string command, object message)
		{
			if (m_isLoaded)
			{
				Dispatcher.BeginInvoke(priority, PostMessage, command, new object[] { message });
			}
		}

        /// <summary>
        /// Single dispatch point for queued commands: the string picks a method and message carries
        /// its argument. Any exception, including the one thrown for an unrecognized command, is
        /// logged and shown in a message box and does not leave this handler.
        /// </summary>
        void OnPostedMessage(string command, object message)
        {
            try
            {
                switch (command)
                {
                    case "DoUpdateWindow":
                        DoUpdateWindow();
                        break;
                    case "DoShowMessage":
                        // The message must be a string here; any other type fails the cast and is
                        // reported by the catch below.
                        MessageWindow.Show(this, (string)message, Title);
                        break;

                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, Title,
                            MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        break;

                    case "DoSafeClose":
                        // A null message casts to a null bool?, so FireMessage("DoSafeClose") sets
                        // DialogResult to null, while the Close command passes false.
                        DoSafeClose((bool?)message);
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
            catch (Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, exception.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + exception.Message, Title);
            }
        }
        
        /// <summary>
        /// Closes every owned window, then sets DialogResult and calls Close. Close runs
        /// Window_Closing, which can still refuse while a reset worker exists.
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

        /// <summary>
        /// Rebuilds m_enableReset and the status line from three inputs, in order. A running worker
        /// shows the in-progress text. Otherwise a non-empty serial number shows the press-reset
        /// instruction, the only case that enables reset. Otherwise the last reset log picks the
        /// text and colour, or the attach instruction appears when there is no log. Example: after
        /// a successful reset the serial is empty and ResetState is Success, so the line turns
        /// light green with reset disabled.
        /// </summary>
        private void DoUpdateWindow()
		{
			if (m_isLoaded)
			{
                // Cleared first, so that every branch except the one with a serial number leaves
                // reset disabled.
                m_enableReset = false;

                if (m_resetDeviceBackgroundWorker == null)
                {
                    if (String.IsNullOrEmpty(m_receiverSerialNumber))
                    {
                        if (m_xCurrentResetLog == null)
                        {
                            m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_AttachReceiverInstruction);
                            m_ctrlCurrentState.Background = Brushes.Transparent;
                            m_ctrlCurrentState.ToolTip = null;
                        }
                        else
                        {
                            // Show last reset status
                            switch (m_xCurrentResetLog.GetAttribute<string>("ResetState"))
                            {
                                // The workers set ResetState to NotStarted, Success or Failed. Any
                                // value other than the two handled cases, including NotStarted or
                                // a missing attribute, falls to the default case and shows the
                                // failed text with an unknown-error tooltip.
                                case "Failed":
                                    m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_ResetFailedStatus);
                                    m_ctrlCurrentState.Background = Brushes.LightPink;
                                    m_ctrlCurrentState.ToolTip = null;
                                    // A failed log carries the exception message written by the
                                    // worker's catch block, and that message becomes the tooltip.
                                    if (m_xCurrentResetLog.HasAttribute("Exception"))
                                    {
                                        m_ctrlCurrentState.ToolTip = m_xCurrentResetLog.GetAttribute<string>("Exception");
                                    }
                                    break;

                                case "Success":
                                    m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_ResetCompleteStatus);
                                    m_ctrlCurrentState.Background = Brushes.LightGreen;
                                    m_ctrlCurrentState.ToolTip = null;
                                    break;

                                default:
                                    m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_ResetFailedStatus);
                                    m_ctrlCurrentState.Background = Brushes.LightPink;
                                    m_ctrlCurrentState.ToolTip = Program.ResourceLookup(ResourceKeyTypes.Common_UnknownError);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_PressResetReceiverInstructionFormatString1, m_receiverSerialNumber);
                        m_ctrlCurrentState.Background = Brushes.Transparent; 
                        m_ctrlCurrentState.ToolTip = null;
                        m_enableReset = true;
                    }
                }
                else
                {
                    m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_ResetInProgressStatus);
                    m_ctrlCurrentState.Background = Brushes.Transparent;
                    m_ctrlCurrentState.ToolTip = null;
                }
                
                // Update state of reset button.
                m_ctrlResetReceiver.IsEnabled = m_enableReset;

                // Notify all commands to refresh their canExecute value.
			    CommandManager.InvalidateRequerySuggested();
			}
		}
        #endregion

        #region === Command and Event Bindings ===
        /// <summary>
        /// Close is intercepted and turned into a queued DoSafeClose(false). Save serves as the
        /// reset command. It is carried out only when exactly one receiver is in the current
        /// context and the operator answers OK to the warning box. DoResetAttachedDevice checks
        /// both conditions again before starting a worker.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Override the default Close.
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:ResetReceiverToolWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    if (m_currentReceiversContext.Count == 1)
                    {
                        ProgramContext.Current.AddSessionLogEntry("Trace:ResetReceiverToolWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                        MessageBoxResult result = MessageWindow.Show(this,
                            ResourceKeyTypes.ResetReceiverToolWindow_ResetConfirmationMessage,
                            ResourceKeyTypes.ResetReceiverToolWindow_ResetConfirmationMessageTitle,
                            MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                        if (result == MessageBoxResult.OK)
                        {
                            DoResetAttachedDevice();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, exception.ToString()));
                FireMessage("DoShowUnhandledException", exception.Message);
            }
        }

        /// <summary>
        /// CanExecute starts false. It becomes true for Close only when no reset worker exists, and
        /// for Save only when DoUpdateWindow last set m_enableReset; before loading, both stay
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
                        if (m_resetDeviceBackgroundWorker == null)
                        {
                            e.CanExecute = true;
                        }
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        if (m_enableReset)
                        {
                            e.CanExecute = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, exception.ToString()));
                FireMessage("DoShowUnhandledException", exception.Message);
            }
        }
        #endregion

        #region === Language, Font, and Display Handling ===
        /// <summary>
        /// Only the title is localized here; DoUpdateWindow rebuilds the status line from resources
        /// on its own.
        /// </summary>
        void DoApplyLanguage()
        {
            Title = Program.ResourceLookup(ResourceKeyTypes.ResetReceiverToolWindow_Title);
        }

        /// <summary>
        /// Copies the program culture into the window's property, then reapplies the title and
        /// redraws the status line, so text taken from resources follows the new language.
        /// </summary>
        void DoUpdateAfterCultureChanged()
        {
            CurrentCulture = Program.CurrentCulture;
            DoApplyLanguage();
            DoUpdateWindow();
        }

        void DoUpdateAfterDisplayUnitsChanged()
        {
        }
        
        #region === Event Handlers ===
        /// <summary>
        /// Queues the update instead of running it directly, so it executes inside
        /// OnPostedMessage's exception handling on the dispatcher.
        /// </summary>
        void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }
        #endregion
		#endregion

        #region === Receiver Attached Handling ===

        /// <summary>
        /// Each poll runs both probes and reacts only if either of them changed the context id. The
        /// reaction depends on how many receivers are attached. Zero clears the serial but keeps
        /// the last reset log, so its result stays visible. Several clear both. Exactly one stores
        /// the serial and drops the log, which brings back the press-reset prompt.
        /// </summary>
        void m_idleUpdateTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // This if block used to protect against the tick timer trying to synchronized with the background thread during shutdown.
                if (m_idleUpdateTimer != null && m_idleUpdateTimer.IsEnabled)
                {
                    // Turn off timer so we don't recursively enter this event handler.
                    m_idleUpdateTimer.IsEnabled = false;

                    // If the m_resetDeviceBackgroundWorker is not null then we shouldn't be checking to see if a receiver is attached.
                    if (m_resetDeviceBackgroundWorker == null)
                    {
                        // G4 is probed before R2. Both probes only record what they see in
                        // m_currentReceiversContext and renew its ContextId, and the comparison
                        // below reacts to a change from either one.
                        DoCheckForG4Receivers();
                        DoCheckForR2Receiver();

                        if (m_currentReceiversContext.ContextId != m_currentContextId)
                        {
                            // Update current reset result if it exists.
                            m_currentContextId = m_currentReceiversContext.ContextId;
                            if (m_currentReceiversContext.Count == 0)
                            {
                                m_ctrlReceiverMessage.Text = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_NoReceiverAttached);
                                m_ctrlStatusMessage.Text = string.Empty;
                                m_receiverSerialNumber = string.Empty;
                            }
                            else if (m_currentReceiversContext.Count > 1)
                            {
                                m_ctrlReceiverMessage.Text = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_ErrorMultipleReceiversAttachedFormatString1, m_currentReceiversContext.Count);
                                m_xCurrentResetLog = null;
                                m_receiverSerialNumber = string.Empty;
                            }
                            else
                            {
                                // If the context yields no serial, the receiver message is left as
                                // it was, and the empty value stored below keeps reset disabled in
                                // DoUpdateWindow.
                                string serialNumber = m_currentReceiversContext.SerialNumber;

                                if (serialNumber.IsNotNullOrEmpty())
                                {
                                    m_ctrlReceiverMessage.Text = Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_ReceiverSNAttachedFormatString1, m_currentReceiversContext.SerialNumber);
                                }

                                m_receiverSerialNumber = serialNumber;
                                m_xCurrentResetLog = null;
                            }

                            DoUpdateWindow();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, exception.ToString()));
                FireMessage("DoShowUnhandledException", exception.Message);
            }
            finally
            {
                //We Have to Handle this Null case  b/c sometimes if the timer is Null, the program Crashes
                if (m_idleUpdateTimer != null)
                {
                    // Re-enabled in finally so polling continues after an exception, and also
                    // after a tick that was skipped because a reset was running.
                    m_idleUpdateTimer.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Compares the fresh device list with the stored one. A different count, or an equal count
        /// with any element whose CompareTo is non-zero at the same index, replaces the stored list
        /// and issues a new ContextId. The new list is probed for a serial number only when it
        /// holds exactly one device. Example: going from one device to two issues a new id without
        /// a probe, and the tick handler then reports multiple receivers.
        /// </summary>
        private void DoCheckForG4Receivers()
        {
            if (m_resetDeviceBackgroundWorker == null)
            {
                var attachedReceivers = GlobalReceiverRegistryTools.GetAttachedGlobalReceiverDeviceList();
                if (attachedReceivers.Count != m_currentReceiversContext.AttachedG4Receivers.Count)
                {
                    m_currentReceiversContext.AttachedG4Receivers = attachedReceivers;
                    m_currentReceiversContext.ContextId = Guid.NewGuid();
                    if (m_currentReceiversContext.AttachedG4Receivers.Count == 1)
                    {
                        DoProcessAttachedDevice(m_currentReceiversContext.AttachedG4Receivers[0]);
                    }
                }
                else
                {
                    if (attachedReceivers.Count > 0)
                    {
                        for (int i = 0; i < attachedReceivers.Count; i++)
                        {
                            // The comparison goes index by index, so the same devices returned in
                            // a different order also count as a change.
                            if (attachedReceivers[i].CompareTo(m_currentReceiversContext.AttachedG4Receivers[i]) != 0)
                            {
                                m_currentReceiversContext.AttachedG4Receivers = attachedReceivers;
                                m_currentReceiversContext.ContextId = Guid.NewGuid();
                                if (m_currentReceiversContext.AttachedG4Receivers.Count == 1)
                                {
                                    DoProcessAttachedDevice(m_currentReceiversContext.AttachedG4Receivers[0]);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (m_currentReceiversContext.AttachedG4Receivers.Count > 0)
                        {
                            m_currentReceiversContext.AttachedG4Receivers = new List<DeviceRegistryInfo>();
                            m_currentReceiversContext.ContextId = Guid.NewGuid();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Read the serial number of an attached receiver and store it in the device tag.
        /// </summary>
        private void DoProcessAttachedDevice(DeviceRegistryInfo device)
        {
            // Runs on the dispatcher thread from the tick, so its waits hold up the window: one
            // probe plus up to six retries 500 ms apart, about three seconds at most. A reachable
            // receiver's serial is stored as a SerialNumber attribute in an XObject placed in
            // device.Tag. A receiver that never answers gets a null Tag and a queued
            // not-responding message. Exceptions are logged and shown instead of reaching the tick
            // handler.
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                if (m_resetDeviceBackgroundWorker == null && device != null)
                {
                    // We need to retry if the receiver is not responding for some reason.
                    bool receiverAttachedOn = Pridanor.ReceiverApi.ReceiverApi.IsReceiverOnPort(device.PortNumber);
                    // retryCount counts down from 6, and the loop stops as soon as a probe
                    // succeeds, so a receiver that answers at once costs no sleep.
                    for (int retryCount = 6; !receiverAttachedOn && retryCount > 0; retryCount--)
                    {
                        Thread.Sleep(500);
                        receiverAttachedOn = Pridanor.ReceiverApi.ReceiverApi.IsReceiverOnPort(device.PortNumber);
                    }

                    Pridanor.ReceiverApi.UsbComPort port = null;
                    if (receiverAttachedOn)
                    {
                        // Connect directly to the known receiver port.
                        port = Pridanor.ReceiverApi.UsbComPort.LookupPort(device.PortNumber);
                    }

                    if (port != null)
                    {
                        using (Pridanor.ReceiverApi.ReceiverApi receiverApi = new Pridanor.ReceiverApi.ReceiverApi(port))
                        {
                            receiverApi.Connect();
                            // If the version check or the serial read throws, the catch below
                            // reports it and device.Tag keeps whatever value it held before.
                            receiverApi.VerifyApiVersion();
                            string serialNumber = receiverApi.ReadReceiverSerialNumber();

                            // Encapsulate data structure in XObject for debugging/testing/logging.
                            XObject xReceiverInfo = new XObject("ReceiverInfo");
                            xReceiverInfo.SetAttribute("SerialNumber", serialNumber);
                            device.Tag = xReceiverInfo;
                        }
                    }
                    else
                    {
                        FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.ReceiverMessage_AttachedReceiverNotResponding));
                        device.Tag = null;
                    }
                }
            }
            catch (Exception exception)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, exception.ToString()));
                FireMessage("DoShowUnhandledException", exception.Message);
            }
        }
        #endregion

        #region === Device Reset Handling ===
        /// <summary>
        /// Appends a LogEntry child with a timestamp and the given text. The element is created in
        /// the log's own OwnerDocument because System.Xml only appends nodes that belong to the
        /// same document. The method is static and touches no window state, so both workers call it
        /// from their background threads.
        /// </summary>
        private static void DoAddResetLogEntry(XObject xResetLog, string entry)
        {
            XObject xLogEntry = new XObject("LogEntry", xResetLog.Element.OwnerDocument);
            xLogEntry.SetAttribute("DateCreated", DateTimeOffset.Now);
            xLogEntry.SetAttribute("Value", entry);
            xResetLog.AppendChild(xLogEntry);
        }

        /// <summary>
        /// Starts one reset worker when none is running and the context holds exactly one receiver.
        /// A single G4 device is chosen first, then an attached R2 receiver; with neither, only the
        /// window is refreshed. Both paths seed a ResetReceiverLog with a new Id, the creation
        /// time, the port number and a copy of the device description. That log is passed as the
        /// worker argument, and both paths share the same completion handler.
        /// </summary>
        private void DoResetAttachedDevice()
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                if (m_resetDeviceBackgroundWorker == null)
                {
                    if (m_currentReceiversContext.Count == 1)
                    {
                        if (m_currentReceiversContext.AttachedG4Receivers.Count == 1)
                        {
                            ProgramContext.Current.AddSessionLogEntry("Trace:ResetReceiverToolWindow : G4 Receiver = " + m_currentReceiversContext.SerialNumber);
                            XObject xDeviceLog = new XObject("ResetReceiverLog");
                            xDeviceLog.Id = Guid.NewGuid();
                            xDeviceLog.SetAttribute("DateCreated", DateTimeOffset.Now);
                            xDeviceLog.SetAttribute("PortNumber", m_currentReceiversContext.AttachedG4Receivers[0].PortNumber);
                            // ToXml is given the log's document so its element can be appended
                            // directly. The R2 branch instead imports its info element, which
                            // belongs to another document.
                            xDeviceLog.Element.AppendChild(m_currentReceiversContext.AttachedG4Receivers[0].ToXml(xDeviceLog.Element.OwnerDocument));

                            BackgroundWorker resetDeviceBackgroundWorker = new BackgroundWorker();
                            resetDeviceBackgroundWorker.WorkerSupportsCancellation = true;
                            resetDeviceBackgroundWorker.WorkerReportsProgress = true;
                            resetDeviceBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ResetG4DeviceBackgroundWorker_ProgressChanged);
                            resetDeviceBackgroundWorker.DoWork += new DoWorkEventHandler(ResetG4DeviceBackgroundWorker_DoWork);
                            resetDeviceBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResetDeviceBackgroundWorker_RunWorkerCompleted);
                            resetDeviceBackgroundWorker.RunWorkerAsync(xDeviceLog);
                            // The field is assigned after RunWorkerAsync. Progress and completion
                            // callbacks are posted to this UI thread and cannot run before this
                            // handler returns, so they always find the field set.
                            m_resetDeviceBackgroundWorker = resetDeviceBackgroundWorker;
                            this.ResetCount += 1;
                        }
                        else if (m_currentReceiversContext.AttachedR2Receiver != null)
                        {
                            ProgramContext.Current.AddSessionLogEntry("Trace:ResetReceiverToolWindow : R2 Receiver = " + m_currentReceiversContext.SerialNumber);
                            XObject xDeviceLog = new XObject("ResetReceiverLog");
                            xDeviceLog.Id = Guid.NewGuid();
                            xDeviceLog.SetAttribute("DateCreated", DateTimeOffset.Now);
                            xDeviceLog.SetAttribute("PortNumber", m_currentReceiversContext.AttachedR2Receiver.GetAttribute<int>("PortNumber"));
                            // ImportNode with deep set to true copies the receiver info element
                            // and all of its children into the log's document, leaving the
                            // context's own element untouched.
                            xDeviceLog.Element.AppendChild(xDeviceLog.Element.OwnerDocument.ImportNode(m_currentReceiversContext.AttachedR2Receiver.Element, true));

                            BackgroundWorker resetDeviceBackgroundWorker = new BackgroundWorker();
                            resetDeviceBackgroundWorker.WorkerSupportsCancellation = true;
                            resetDeviceBackgroundWorker.WorkerReportsProgress = true;
                            resetDeviceBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ResetR2DeviceBackgroundWorker_ProgressChanged);
                            resetDeviceBackgroundWorker.DoWork += new DoWorkEventHandler(ResetR2DeviceBackgroundWorker_DoWork);
                            resetDeviceBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResetDeviceBackgroundWorker_RunWorkerCompleted);
                            resetDeviceBackgroundWorker.RunWorkerAsync(xDeviceLog);
                            m_resetDeviceBackgroundWorker = resetDeviceBackgroundWorker;
                            this.ResetCount += 1;
                        }
                        else
                        {
                            DoUpdateWindow();
                        }
                    }
                    else
                    {
                        DoUpdateWindow();
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure while starting the reset is shown both in the status line and in a
                // queued message box.
                m_ctrlStatusMessage.Text = "Error: " + exception.Message;
                FireMessage("DoShowUnhandledException", exception.Message);
            }
        }
        
        /// <summary>
        /// Runs on the UI thread after either worker ends. It clears the serial number first, so
        /// reset stays disabled until polling sees a receiver again under a new context.
        /// Cancellation and errors only set the status line, while a normal result is kept as
        /// m_xCurrentResetLog and written to the session log. Both workers catch their own step
        /// failures and still return the log, so a failed reset arrives here as a result with
        /// ResetState Failed, not as e.Error.
        /// </summary>
        private void ResetDeviceBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                m_xCurrentResetLog = null;
                m_receiverSerialNumber = string.Empty;

                if (e.Cancelled)
                {
                    m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Canceled);
                }
                else if (e.Error != null)
                {
                    m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, e.Error.Message);
                    FireMessage("DoShowMessage", e.Error.Message);
                }
                else if (e.Result != null)
                {
                    m_xCurrentResetLog = e.Result as XObject;
                    m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_Done);
                    ProgramContext.Current.AddSessionLogEntrySync(m_xCurrentResetLog.FullOuterXml());
                }
            }
            catch (Exception exception)
            {
                m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ErrorFormatString1, exception.Message);
                FireMessage("DoShowUnhandledException", exception.Message);
            }
            finally
            {
                // Cleared in finally so that polling, closing and new resets can resume even if
                // handling the result failed; DoUpdateWindow below then runs with no worker.
                m_resetDeviceBackgroundWorker = null;
            }

            DoUpdateWindow();
        }

        /// <summary>
        /// Runs the G4 reset on the worker thread in a fixed order. It reads and logs the prior
        /// serial, blind mode, transmitter id and PC parameter ids, and confirms the serial still
        /// matches the one shown. It sets the clock if SNTP answered and erases the database. It
        /// then waits up to 60 seconds for the receiver to come back, checks that it is the same
        /// unit, and writes new PC parameters, the prior blind mode and the prior transmitter id.
        /// Progress values 0 to 8 mark the stages, and any exception marks the log Failed.
        /// </summary>
        private void ResetG4DeviceBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var backgroundWorker = sender as BackgroundWorker;

            // Indicate we're starting.
            backgroundWorker.ReportProgress(0);
            // Cancellation is checked only here, before any device traffic; once the steps begin,
            // the worker runs to the end or to an exception.
            if (backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // The argument is the ResetReceiverLog built by DoResetAttachedDevice, whose
            // PortNumber attribute selects the port searched below.
            XObject xResetLog = (XObject)e.Argument;
            xResetLog.SetAttribute("ResetState", "NotStarted");
            xResetLog.SetAttribute("DeviceType", "G4");

            try
            {
                Pridanor.ReceiverApi.UsbComPort portWithReceiver = Pridanor.ReceiverApi.ReceiverApi.FindPortWithReceiver(xResetLog.GetAttribute<int>("PortNumber"));

                using (Pridanor.ReceiverApi.ReceiverApi receiverApi = new Pridanor.ReceiverApi.ReceiverApi(portWithReceiver))
                {
                    receiverApi.Connect();
                    receiverApi.VerifyApiVersion();
                    
                    xResetLog.Element.AppendChild(xResetLog.Element.OwnerDocument.ImportNode(((XObject)receiverApi.CachedFirmwareHeader).Element, true));

                    // Store prior data in reset log ... this data should be logged in the session log in case of problems with the reset.
                    string serialNumber = string.Empty;
                    string transmitterId = string.Empty;
                    BlindedModeType blindedMode = BlindedModeType.Unblinded;
                    Guid receiverId = Guid.Empty;
                    Guid pcParamId = Guid.Empty;
                    serialNumber = receiverApi.ReadReceiverSerialNumber();
                    blindedMode = receiverApi.ReadBlindMode();
                    transmitterId = receiverApi.ReadTransmitterId();
                    // Without PC parameters both ids stay Guid.Empty, and that empty firmware id
                    // is what goes into the new PC parameters written after the erase.
                    if (receiverApi.HasPcParameters())
                    {
                        receiverId = receiverApi.ReadPcParameters().Parameters.ReceiverId;
                        pcParamId = receiverApi.ReadPcParameters().Parameters.FirmwareImageId;
                    }

                    xResetLog.SetAttribute("SerialNumber", serialNumber);
                    xResetLog.SetAttribute("PriorTransmitterId", transmitterId);
                    xResetLog.SetAttribute("PriorBlindMode", blindedMode.ToString());
                    xResetLog.SetAttribute("PriorReceiverId", receiverId);
                    xResetLog.SetAttribute("PriorFirmwareId", pcParamId);
                    DoAddResetLogEntry(xResetLog, "Prior receiver information read.");
                    backgroundWorker.ReportProgress(1);

                    // Verify receiver serial number at start and when receiving is connected.
                    if (serialNumber != m_receiverSerialNumber)
                    {
                        throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_AttachedReceiverChangedBeforeReset));
                    }

                    // Setup some use local variables.
                    bool sntpConnected = false;
                    // sntpConnected reports whether a time server answered. The offset is added to
                    // UTC only for the clock writes when it did, but it is added to the PC
                    // parameter creation time in every case.
                    TimeSpan localClockOffset = CommonTools.LocalClockOffset(out sntpConnected);
                    backgroundWorker.ReportProgress(2);

                    // ** If we were able to get the time offset, then write the time first so we know we're in real
                    // local time by the time we write the PC parameters record.
                    if (sntpConnected)
                    {
                        DoAddResetLogEntry(xResetLog, "Connected to SNTP for time offset: " + localClockOffset.ToString());
                        // Both values come from the same baseTime. Example: with an offset of +2
                        // seconds the receiver gets baseTime plus 2 seconds as system time, and in
                        // a zone at UTC-5 the display offset is baseTime.ToLocalTime() minus
                        // baseTime, that is minus five hours.
                        DateTime baseTime = DateTime.UtcNow;
                        DateTime updatedUniversalTime = baseTime + localClockOffset;
                        receiverApi.WriteSystemTime(updatedUniversalTime);
                        DoAddResetLogEntry(xResetLog, "Receiver system time set: " + updatedUniversalTime.ToString());
                        TimeSpan displayOffset = baseTime.ToLocalTime() - baseTime;
                        receiverApi.WriteDisplayTimeOffset(displayOffset);
                        DoAddResetLogEntry(xResetLog, "Receiver display offset set: " + displayOffset.ToString());
                    }
                    else
                    {
                        DoAddResetLogEntry(xResetLog, "NOT Connected to SNTP for time offset.  Receiver time not changed.");
                    }
                    backgroundWorker.ReportProgress(3);

                    // Do reset of receiver.
                    DoAddResetLogEntry(xResetLog, "Starting erase of receiver database.");
                    receiverApi.EraseDatabase();
                    DoAddResetLogEntry(xResetLog, "Finished erase of receiver database.");
                    // Step 4 is reported after the erase and before the reboot wait, and the
                    // progress handler shows the rebooting text for it during that wait.
                    backgroundWorker.ReportProgress(4);

                    // Wait for receiver to reboot.
                    DoAddResetLogEntry(xResetLog, "Waiting for reconnect to receiver after reboot.");
                    // The connection is dropped because the receiver reboots after the erase; the
                    // wait below gives it up to 60 seconds to reappear on the same port number.
                    receiverApi.Disconnect();
                    bool found = Pridanor.ReceiverApi.ReceiverApi.WaitForReceiverOnPort(receiverApi.PortNumber, TimeSpan.FromSeconds(60.0));
                    if (!found)
                    {
                        throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_FailedToReconnectToReceiverAfterReboot));
                    }
                    receiverApi.Connect();
                    string serialNumberAfterReset = receiverApi.ReadReceiverSerialNumber();
                    // Comparing with the serial read before the erase catches a different unit
                    // appearing on that port during the reboot.
                    if (serialNumber != serialNumberAfterReset)
                    {
                        throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_FailedToReconnectToSameReceiverAfterReboot));
                    }
                    DoAddResetLogEntry(xResetLog, "Reconnected to receiver.");
                    backgroundWorker.ReportProgress(5);

                    //  ** Write PC parameters to turn off recalibration.
                    XPCParameterRecord pcPramRecord = new XPCParameterRecord(xResetLog.Element.OwnerDocument.CreateElement("Parameters"));
                    // The new record gets a fresh receiver id, a creation time shifted by the
                    // clock offset and the firmware image id read before the erase. It is kept in
                    // the log, and its XML is what gets written to the receiver.
                    pcPramRecord.ReceiverId = Guid.NewGuid();
                    pcPramRecord.DateTimeCreated = DateTimeOffset.Now + localClockOffset;
                    pcPramRecord.FirmwareImageId = pcParamId;
                    pcPramRecord.Nickname = String.Empty;
                    xResetLog.AppendChild(pcPramRecord);
                    receiverApi.WritePcParameters(pcPramRecord.FullOuterXml());
                    DoAddResetLogEntry(xResetLog, "New PC Parameters written to receiver.");
                    backgroundWorker.ReportProgress(6);

                    //  ** Write blind mode to original value prior to the reset.
                    receiverApi.WriteBlindMode(blindedMode);
                    DoAddResetLogEntry(xResetLog, "Prior blinded mode written to receiver.");
                    backgroundWorker.ReportProgress(7);

                    //  ** Write transmitter id down to the receiver again.
                    receiverApi.WriteTransmitterId(transmitterId);
                    DoAddResetLogEntry(xResetLog, "Prior transmitter id written to receiver.");
                    backgroundWorker.ReportProgress(8);

                    //  ** Indicate success.
                    xResetLog.SetAttribute("ResetState", "Success");
                    DoAddResetLogEntry(xResetLog, "Finished.");
                }
            }
            catch (Exception exception)
            {
                // Any failed step lands here. The log records Failed and the exception message and
                // is still returned as the result, so the window can show why the reset failed.
                xResetLog.SetAttribute("ResetState", "Failed");
                xResetLog.SetAttribute("Exception", exception.Message);
            }

            // Indiciate we're all done.
            e.Result = xResetLog;
            // e.Result is set after the try block, so both outcomes return the log. The final
            // value 10 then appears as a plain step number in the G4 status text.
            backgroundWorker.ReportProgress(10);
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress call from the G4 worker. Value 4, reported
        /// just before the reboot wait, gets the rebooting text. Every other value is shown as a
        /// bare number through the step format string.
        /// </summary>
        private void ResetG4DeviceBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int step = e.ProgressPercentage;
            if (step == 4)
            {
                m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_RebootingPleaseWait);
            }
            else
            {
                m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetStepProgressFormatString1, step);
            }
            DoUpdateWindow();
        }

        /// <summary>
        /// Keeps one R2 port object across polls: it searches only when none is held, reconnects a
        /// held port that has dropped, and counts the receiver as present when either succeeds. A
        /// lost receiver clears the context's R2 info and returns the state to WaitingForReceiver.
        /// A present receiver without info gets it from GetQuickR2ReceiverInfo. Each of these
        /// changes issues a new ContextId, and a newly attached receiver is then checked once for
        /// an acceptable database revision.
        /// </summary>
        private void DoCheckForR2Receiver()
        {
            bool receiverConnected = false;
            if (m_virtualR2Port == null)
            {
                // Search for new receiver
                m_virtualR2Port = R2Receiver.API.FindPortWithReceiver(m_lastKnownR2ReceiverPort);
            }

            if (m_virtualR2Port != null)
            {
                m_lastKnownR2ReceiverPort = m_virtualR2Port.PortNumber;
                if (!m_virtualR2Port.IsConnected)
                {
                    // Reconnect's result decides presence. The port object is kept even when
                    // reconnecting fails, so later polls keep trying to reconnect it instead of
                    // searching again.
                    receiverConnected = m_virtualR2Port.Reconnect();
                }
                else
                {
                    receiverConnected = true;
                }
            }

            if (!receiverConnected)
            {
                if (m_currentReceiversContext.AttachedR2Receiver != null)
                {
                    m_currentReceiversContext.AttachedR2Receiver = null;
                    m_currentReceiversContext.ContextId = Guid.NewGuid();
                }
                m_r2ReceiverState = R2ReceiverState.WaitingForReceiver;
            }
            else
            {
                if (m_currentReceiversContext.AttachedR2Receiver == null)
                {
                    // If the info cannot be read, nothing changes and AttachedR2Receiver stays
                    // null, so the next poll tries again.
                    XObject receiverInfo = Program.GetQuickR2ReceiverInfo(this, m_virtualR2Port);
                    if (receiverInfo != null)
                    {
                        m_currentReceiversContext.AttachedR2Receiver = receiverInfo;
                        m_currentReceiversContext.ContextId = Guid.NewGuid();
                    }
                }
            }

            // Because of the enum's declaration order, this condition allows only None and
            // WaitingForReceiver, so each attach is checked once. Losing the receiver sets
            // WaitingForReceiver again and re-arms the check.
            if (m_currentReceiversContext.AttachedR2Receiver != null && 
                m_r2ReceiverState <= R2ReceiverState.WaitingForReceiver && m_r2ReceiverState != R2ReceiverState.IncompatibleReceiver)
            {
                string receiverId = m_currentReceiversContext.AttachedR2Receiver.GetAttribute("ReceiverId");
                Guid receiverInstanceId = m_currentReceiversContext.AttachedR2Receiver.GetAttribute<Guid>("ReceiverInstanceId");
                uint revision = m_currentReceiversContext.AttachedR2Receiver.GetAttribute<uint>("DatabaseRevision");
                // The revision is compared as an unsigned number with the fixed upper limit. Above
                // it, one modal box and one log entry are produced and the state becomes
                // IncompatibleReceiver. The timer stays disabled during the tick, so no second
                // poll starts until the box is dismissed.
                if (revision > 0x02000006u)
                {
                    MessageWindow.Show(this, ResourceKeyTypes.CommonMessage_ReceiverNotCompatibleWithApplication);
                    ProgramContext.Current.AddSessionLogEntrySync("Attached PridaNor R2 Receiver not compatible. ReceiverId=" + receiverId + " DatabaseRevision=" + CommonTools.RevisionToString(revision));
                    m_r2ReceiverState = R2ReceiverState.IncompatibleReceiver;
                    return;
                }
                else
                {
                    m_r2ReceiverState = R2ReceiverState.AttachedReady;
                }
            }
        }

        /// <summary>
        /// Runs the R2 reset as twelve numbered steps on the worker thread, using the port object
        /// held by the window. It connects to the firmware, reads the prior settings, switches to
        /// the BIOS and erases the database, event log and error log when they hold data. It then
        /// sets the clock, writes a new instance id, reconnects, rereads the settings to learn the
        /// record type, writes the prior values back and finishes. Each step reports its number and
        /// logs start and finish lines.
        /// </summary>
        private void ResetR2DeviceBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Created before any device traffic so that the same id is recorded in the log and
            // written into the hardware configuration in step 8.
            Guid instanceId = Guid.NewGuid();

            var backgroundWorker = sender as BackgroundWorker;

            // Indicate we're starting.
            backgroundWorker.ReportProgress(0);
            if (backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            XObject xResetLog = (XObject)e.Argument;
            xResetLog.SetAttribute("ResetState", "NotStarted");
            xResetLog.SetAttribute("DeviceType", "R2");

            try
            {
                using (API receiverApi = new API(m_virtualR2Port))
                {
                    if (!receiverApi.IsReceiverAttached)
                    {
                        // Should never happen since the operator would have had to verify receiver attached.
                        throw new ApplicationException(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ReceiverNotAttached));
                    }

                    Thread.Sleep(1000);

                    bool sntpConnected = false;
                    // Read once before the steps; both the clock step and the local-time step
                    // consult sntpConnected.
                    TimeSpan localClockOffset = CommonTools.LocalClockOffset(out sntpConnected);
                    
                    // totalSteps must match the 12 fixed in
                    // ResetR2DeviceBackgroundWorker_ProgressChanged. Each step increments
                    // stepCount before reporting it, so progress runs from 1 to 12.
                    int stepCount = 0;
                    int totalSteps = 12;
                    
                    // Connect to the firmware.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Connecting to PridaNor Receiver.", stepCount, totalSteps));
                    if (!receiverApi.ConnectToFirmware(true))
                    {
                        // The halted-step format is joined with the step-specific text and filled
                        // in with stepCount and totalSteps, for example step 1 of 12. The thrown
                        // exception ends in the Failed branch below.
                        throw new ApplicationException(String.Format(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ResetHaltedStepFormatString2) + Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_UnableToConnectReceiver), stepCount, totalSteps));
                    }
                    Thread.Sleep(1000);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Connected to PridaNor Receiver.", stepCount, totalSteps));

                    // Get the current settings with a read since we are going to want to get the transmitter id later.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Reading PridaNor Receiver's Prior Settings Record.", stepCount, totalSteps));
                    // These prior settings survive the erase only in this variable. Step 11 takes
                    // the display mode, transmitter number and, without SNTP, the user offset from
                    // it.
                    SettingsRecord settings = receiverApi.ReadSettings();
                    uint priorFirmwareRevision = receiverApi.ReadDatabaseRevision();
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Read PridaNor Receiver's Prior Settings Record.", stepCount, totalSteps));
                    Thread.Sleep(1000);

                    // Get the bios.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Connecting to PridaNor Receiver", stepCount, totalSteps));
                    if (!receiverApi.ConnectToBios(true))
                    {
                        throw new ApplicationException(String.Format(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ResetHaltedStepFormatString2) + Program.ResourceLookup(ResourceKeyTypes.Exception_R2UpdateWorker_UnableToConnectReceiverBios), stepCount, totalSteps));
                    }
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Connected to PridaNor Receiver", stepCount, totalSteps));
                    // The prior values come from data cached on the API object. Any exception here
                    // is swallowed, so a missing value only leaves attributes out of the log and
                    // does not stop the reset.
                    try
                    {
                        DoAddResetLogEntry(xResetLog, string.Format("Connected to exisiting BIOS Revision {0}", CommonTools.RevisionToString(receiverApi.CachedBiosRevision)));
                        xResetLog.SetAttribute("PriorBiosRevision", CommonTools.RevisionToString(receiverApi.CachedBiosRevision));
                        xResetLog.SetAttribute("PriorFirmwareRevision", CommonTools.RevisionToString(receiverApi.CachedFirmwareRevision));
                        xResetLog.SetAttribute("PriorReceiverId", receiverApi.CachedHardwareConfiguration.ReceiverId);
                        xResetLog.SetAttribute("PriorReceiverInstanceId", CommonTools.ConvertToString(receiverApi.CachedHardwareConfiguration.ReceiverInstanceId));
                        xResetLog.SetAttribute("ReceiverId", receiverApi.CachedHardwareConfiguration.ReceiverId);
                        xResetLog.SetAttribute("ReceiverInstanceId", instanceId);
                        xResetLog.SetAttribute("PriorDisplayMode", settings.DisplayMode);
                        xResetLog.SetAttribute("PriorTransmitterCode", settings.TransmitterCode);
                    }
                    catch { }

                    // Erase database.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Erasing PridaNor Receiver's sensor database.", stepCount, totalSteps));

                    // Check to see if the first block of the database is erased.
                    byte[] dataBlock = receiverApi.ReadBlock(R2ReceiverValues.DatabaseStartAddress, 1024u);
                    bool databaseErased = false;
                    if (dataBlock != null && dataBlock.Length == 1024)
                    {
                        databaseErased = Array.TrueForAll(dataBlock, (byte val) => { return val == 0xFF; });
                    }

                    // Only erase if database has data.
                    if (!databaseErased)
                    {
                        if (!receiverApi.EraseDatabase())
                        {
                            throw new ApplicationException(String.Format(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ResetHaltedStepFormatString2) + Program.ResourceLookup(ResourceKeyTypes.Exception_R2UpdateWorker_UnableToEraseDatabase), stepCount, totalSteps));
                        }
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Erased PridaNor Receiver's sensor database.", stepCount, totalSteps));
                    }
                    else
                    {
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Erase Database SKIPPED ... database appears to be erased.", stepCount, totalSteps));
                    }

                    // Erase event logs please
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Erasing PridaNor Receiver's Event Log.", stepCount, totalSteps));
                    // As with the database, the erase is skipped when the API reports the log
                    // empty, and a false return from the erase halts the reset at this step.
                    if (!receiverApi.IsEventLogEmpty())
                    {
                        if (!receiverApi.EraseEventLog())
                        {
                            throw new ApplicationException(String.Format(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ResetHaltedStepFormatString2) + Program.ResourceLookup(ResourceKeyTypes.Exception_R2UpdateWorker_UnableToEraseEvent), stepCount, totalSteps));
                        }
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Erased PridaNor Receiver's Event Log.", stepCount, totalSteps));
                    }
                    else
                    {
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Erase Event Log SKIPPED ... event log marked empty already.", stepCount, totalSteps));
                    }
                    Thread.Sleep(1000);
                    
                    // Erase firmware error log.

                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Erasing PridaNor Receiver's Error Log.", stepCount, totalSteps));
                    if (!receiverApi.IsErrorLogEmpty())
                    {
                        if (!receiverApi.EraseErrorLog())
                        {
                            throw new ApplicationException(String.Format(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ResetHaltedStepFormatString2) + Program.ResourceLookup(ResourceKeyTypes.Exception_R2UpdateWorker_UnableToEraseError), stepCount, totalSteps));
                        }
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Erased PridaNor Receiver's Error Log.", stepCount, totalSteps));
                    }
                    else
                    {
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Erase Error Log SKIPPED ... error log marked empty already.", stepCount, totalSteps));
                    }
                    Thread.Sleep(1000);

                    // Write the display clock.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);

                    if (sntpConnected)
                    {
                        DoAddResetLogEntry(xResetLog, "Connected to SNTP for time offset: " + localClockOffset.ToString());
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Resetting PridaNor Receiver's Real Time Clock (RTC)", stepCount, totalSteps));
                        // Example: if the corrected UTC time is 1000.4 seconds after
                        // R2BaseDateTime, Convert.ToUInt32 rounds it to 1000 and that count is
                        // written. A time before the base, or beyond the uint range, throws
                        // OverflowException and fails the reset.
                        DateTime updatedUniversalTime = DateTime.UtcNow + localClockOffset;
                        TimeSpan timeSinceR2BaseTime = updatedUniversalTime - R2ReceiverValues.R2BaseDateTime;
                        uint secondsSinceR2BaseTime = Convert.ToUInt32(timeSinceR2BaseTime.TotalSeconds);
                        receiverApi.WriteRTC(secondsSinceR2BaseTime);
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Reset PridaNor Receiver's Real Time Clock (RTC)", stepCount, totalSteps));
                    }
                    else
                    {
                        DoAddResetLogEntry(xResetLog, "NOT Connected to SNTP for time offset.  Receiver time not changed.");
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: SKIPPED Reset PridaNor Receiver's Real Time Clock (RTC)", stepCount, totalSteps));
                    }
                    Thread.Sleep(1000);

                    // Write receiver instance id into the receiver.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Writing new Receiver Instance identifier.", stepCount, totalSteps));
                    // Only the instance id of the cached hardware configuration is changed before
                    // it is written back, so every other field keeps its cached value.
                    HardwareConfiguration hwConfig = receiverApi.CachedHardwareConfiguration;
                    hwConfig.ReceiverInstanceId = instanceId;
                    receiverApi.WriteHWConfig(hwConfig);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Write new Receiver Instance identifier.", stepCount, totalSteps));
                    Thread.Sleep(1000);
                    // Connect back to the firmware.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Reconnecting to PridaNor Receiver.", stepCount, totalSteps));
                    if (!receiverApi.ConnectToFirmware(true))
                    {
                        throw new ApplicationException(String.Format(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ResetHaltedStepFormatString2) + Program.ResourceLookup(ResourceKeyTypes.Exception_R2UpdateWorker_UnableToReconnectReceiver), stepCount, totalSteps));
                    }
                    Thread.Sleep(2000);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Reconnected to PridaNor Receiver.", stepCount, totalSteps));

                    // Read the settings record to determine what type we have.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Reading PridaNor Receiver's Settings Record.", stepCount, totalSteps));
                    // This fresh read is used only for its RecordType, which selects how step 11
                    // writes the prior values back.
                    SettingsRecord settingsRecord = receiverApi.ReadSettings();
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Read PridaNor Receiver's Settings Record.", stepCount, totalSteps));
                    Thread.Sleep(1000);

                    // Handle time updates here
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1}: Writing PridaNor Receiver's Settings Record (Local Time Update)", stepCount, totalSteps));
                    
                    // This seems to be required to make the receiver report the correct local time.
                    Thread.Sleep(6000);
                    // The offset is local time minus UTC for one instant. Example: in a zone at
                    // UTC-5 it is minus five hours, which the record formats below store as
                    // -18,000,000 milliseconds. Without SNTP, the offset saved in the prior
                    // settings replaces it.
                    DateTime currentUtcTime = DateTime.UtcNow;
                    DateTime currentLocalTime = currentUtcTime.ToLocalTime();
                    TimeSpan userOffsetTime = currentLocalTime - currentUtcTime;
                    if (!sntpConnected)
                    {
                        userOffsetTime = settings.UserOffset;
                    }
                    // The record type picks the write method. Settings1 and older Settings2
                    // firmware get a whole binary record rewritten. Newer Settings2 firmware and
                    // Settings3 to Settings6 get separate display offset, blind mode and
                    // transmitter commands. Any other type halts the reset.
                    if (settingsRecord.RecordType == R2RecordType.Settings1Text)
                    {
                        // G4-1.0 Receivers
                        R2SettingsRecord internalSettingsRecord = settingsRecord.GetInternalRecordAsSettings1Record();
                        internalSettingsRecord.m_externalOffset = Convert.ToInt64(userOffsetTime.TotalMilliseconds);
                        internalSettingsRecord.m_displayMode = settings.DisplayModeCode;
                        internalSettingsRecord.m_transmitterSerialNumber = settings.TransmitterSerialNumber;
                        
                        // Write the new value out to the receiver.
                        byte[] recordAsBytes = DataTools.ConvertObjectToBytes(internalSettingsRecord);
                        // The CRC is computed over the serialized record with the length minus
                        // three as its last argument, for example 37 for a 40-byte record. It is
                        // stored in the footer only afterwards, just before the record is written.
                        UInt16 newCrc16 = Crc.CalculateCrc16(recordAsBytes, 0, recordAsBytes.Length - 3);
                        internalSettingsRecord.m_footer.m_crc = newCrc16;
                        receiverApi.WriteSettings1(internalSettingsRecord);
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteSettings1 finished.", stepCount, totalSteps));
                    }
                    else if (settingsRecord.RecordType == R2RecordType.Settings2Text)
                    {
                        // Firmware revisions numerically below the constant have the whole record
                        // rewritten; at or above it, the individual write commands are used.
                        if (receiverApi.CachedFirmwareRevision < 0x05000500u)
                        {
                            // G4-2 Receivers pre-G4-2.4
                            R2Settings2Record internalSettingsRecord = settingsRecord.GetInternalRecordAsSettings2Record();
                            internalSettingsRecord.m_externalOffset = Convert.ToInt64(userOffsetTime.TotalMilliseconds);
                            internalSettingsRecord.m_displayMode = settings.DisplayModeCode;
                            internalSettingsRecord.m_transmitterSerialNumber = settings.TransmitterSerialNumber;

                            // Write the new value out to the receiver.
                            byte[] recordAsBytes = DataTools.ConvertObjectToBytes(internalSettingsRecord);
                            UInt16 newCrc16 = Crc.CalculateCrc16(recordAsBytes, 0, recordAsBytes.Length - 3);
                            internalSettingsRecord.m_footer.m_crc = newCrc16;
                            receiverApi.WriteSettings2(internalSettingsRecord);
                            DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteSettings2 finished.", stepCount, totalSteps));
                        }
                        else
                        {
                            // G4-2 Receivers G4-2.4 and later
                            uint transmitterId = settings.TransmitterSerialNumber;
                            // A prior transmitter number equal to the constant is written as zero,
                            // and every other value is written unchanged; the Settings3 to
                            // Settings6 branch applies the same substitution.
                            if (transmitterId == 0x01000000)
                            {
                                transmitterId = 0x00000000;
                            }
                            receiverApi.WriteDisplayTimeOffset(userOffsetTime);
                            DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteDisplayTimeOffset finished.", stepCount, totalSteps));
                            // Blind mode is set only when the prior display mode text equals
                            // "Blinded"; any other text is written as not blinded.
                            receiverApi.WriteBlindedMode(settings.DisplayMode == "Blinded");
                            DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteBlindedMode finished.", stepCount, totalSteps));
                            receiverApi.WriteTransmitterId(transmitterId);
                            DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteTransmitterId finished.", stepCount, totalSteps));
                        }
                    }
                    else if (settingsRecord.RecordType == R2RecordType.Settings3Text ||  // G4-2.4 Add Settings3Text record as G4-2.9 
                             settingsRecord.RecordType == R2RecordType.Settings4Text ||   //Dot
                             settingsRecord.RecordType == R2RecordType.Settings5Text ||   // Mercury
                             settingsRecord.RecordType == R2RecordType.Settings6Text)     //Mars
                    {
                        // G4-2.9 and later use these configuration commands.
                        uint transmitterId = settings.TransmitterSerialNumber;
                        if (transmitterId == 0x01000000)
                        {
                            transmitterId = 0x00000000;
                        }
                        receiverApi.WriteDisplayTimeOffset(userOffsetTime);
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteDisplayTimeOffset finished.", stepCount, totalSteps));
                        receiverApi.WriteBlindedMode(settings.DisplayMode == "Blinded");
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteBlindedMode finished.", stepCount, totalSteps));
                        receiverApi.WriteTransmitterId(transmitterId);
                        DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} WriteTransmitterId finished.", stepCount, totalSteps));
                    }
                    else
                    {
                        throw new ApplicationException(String.Format(Program.ResourceLookup(ResourceKeyTypes.Exception_R2ResetWorker_ResetHaltedStepFormatString2) + Program.ResourceLookup(ResourceKeyTypes.Exception_R2UpdateWorker_UnknownSettingFormat), stepCount, totalSteps));
                    }
                    DoAddResetLogEntry(xResetLog, String.Format("Step {0} of {1} finished: Write PridaNor Receiver's Settings Record (Local Time Update)", stepCount, totalSteps));
                    Thread.Sleep(1000);

                    // Indiciate the reset has completed.
                    stepCount += 1;
                    backgroundWorker.ReportProgress(stepCount);
                    xResetLog.SetAttribute("ResetState", "Success");
                    DoAddResetLogEntry(xResetLog, "Finished.");
                    Thread.Sleep(2000);
                }
            }
            catch (Exception exception)
            {
                // Any thrown step lands here: the log is marked Failed with the message. The
                // four-second pause keeps the worker alive, so the in-progress status and the
                // disabled Close command last that much longer before completion.
                xResetLog.SetAttribute("ResetState", "Failed");
                xResetLog.SetAttribute("Exception", exception.Message);
                Thread.Sleep(4000);
            }

            // Indiciate we're all done.
            e.Result = xResetLog;
            backgroundWorker.ReportProgress(10);
        }

        /// <summary>
        /// Turns the step number from the R2 worker into an "n of 12" prefix plus a stage label,
        /// and values outside 0 to 12 keep an empty label. Cases 3 and 9 share the rebooting text;
        /// they match the steps that switch to the BIOS and back to the firmware.
        /// </summary>
        private void ResetR2DeviceBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int currentStep = e.ProgressPercentage;
            // The total of 12 is fixed here and has to stay in step with totalSteps in the R2
            // worker.
            string stepCount = Program.ResourceLookup(ResourceKeyTypes.Common_NofMFormatString2, currentStep, 12);
            string stepState = string.Empty;
            switch (currentStep)
            {
                case 0: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetLocatingPort); break;
                case 1: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetOpeningReceiver); break;
                case 2: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetReadingPriorSettings); break;
                case 3:                
                case 9: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_RebootingPleaseWait); break;
                case 4: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetErasingRecords); break;
                case 5: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetErasingEvents); break;
                case 6: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetErasingErrors); break;
                case 7: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetUpdatingTime); break;
                case 8: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetUpdatingConfiguration); break;                
                case 10: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetReadingSettings); break;
                case 11: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetWritingSettings); break;
                case 12: stepState = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetFinished); break;
            }

            m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.StatusMessage_ResetStepProgressFormatString1, stepCount + ": " + stepState);
            DoUpdateWindow();
        }

#endregion

	}
}
