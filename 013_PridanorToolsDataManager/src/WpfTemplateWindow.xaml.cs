/*
 * A WPF window that routes most of its work through a posted-message loop. Event handlers and
 * command bindings call FireMessage with a command string and an optional payload. FireMessage
 * queues OnPostedMessage on the window's Dispatcher, and a switch there runs the matching Do
 * method. The m_isLoaded flag gates the whole flow: it is set in Window_Loaded and cleared in
 * Window_Closing, and while it is false no message is posted and both Close and Save stay
 * disabled. The m_isDirty flag decides whether Save can execute, and both Save and Close end in
 * DoSafeClose, with a DialogResult of true or false.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Pridanor.Common;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
    public partial class WpfTemplateWindow : Window
    {
        /// <summary>
        /// The same label is written to the session log on initialization, closing, command
        /// execution and button clicks.
        /// </summary>
        const string TraceTitle = "Trace:" + nameof(WpfTemplateWindow);

        /// <summary>
        /// True only between Window_Loaded and Window_Closing; every FireMessage overload and
        /// DoUpdateWindow check it, so anything fired outside that span is silently dropped.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Unsaved-changes flag read by CommandBinding_CanExecute; the button sets it, and the
        /// DoSetDirtyFlag message posted at load clears it.
        /// </summary>
        private bool m_isDirty;

        // Routed property implementation.
        public CultureInfo CurrentCulture
        {
            // The value lives in a dependency property registered on Program;
            // DoUpdateAfterCultureChanged copies Program.CurrentCulture into it.
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        // Message queue to post messages.
        private event Action<string, object> PostMessage;

        // Used for storing and restoring window settings from applicaiton settings.
        private WindowSettings m_windowSettings = new WindowSettings();

        public WpfTemplateWindow()
        {
            // Initialize window settings handler.
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            // These handlers must be attached before InitializeComponent, because that call raises
            // Initialized; attaching afterwards would skip Window_Initialized, and PostMessage
            // would never get a handler.
            Closing += new CancelEventHandler(Window_Closing);
            Initialized += new System.EventHandler(Window_Initialized);
            Loaded += new RoutedEventHandler(Window_Loaded);

            InitializeComponent();
        }

        /// <summary>
        /// Empty hook that runs when WindowSettings saves; extra values would be added to
        /// xWindowSettings here.
        /// </summary>
        void m_windowSettings_SaveWindowSettings(WindowSettings sender, Pridanor.Common.XObject xWindowSettings)
        {
            // Additional WindowSettings can be saved here.
        }

        /// <summary>
        /// Runs during InitializeComponent and connects OnPostedMessage to PostMessage, so later
        /// BeginInvoke calls have a target.
        /// </summary>
        void Window_Initialized(object sender, System.EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            FontSize = Program.ApplicationFontSize; // Used when the font size is changed from the Options/Display Font menu item.

            // Enable message posting and processing.
            PostMessage += new Action<string, object>(OnPostedMessage);
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Subscribe to routed global events.
                Program.CultureChangedEvent += new System.EventHandler(Program_CultureChangedEvent);
                // These are static events on Program, so Window_Closing removes both handlers;
                // otherwise Program would keep the closed window alive and keep calling it.
                Program.DisplayUnitsChangedEvent += new System.EventHandler(Program_DisplayUnitsChangedEvent);

                // Get saved WindowSettings (if needed).
                XObject xWindowSettings = m_windowSettings.XWindowSettings;

                // Other setup and initialization.
                this.m_isLoaded = true;
                // m_isLoaded is set before these calls because DoUpdateWindow and FireMessage do
                // nothing while it is false.
                DoApplyLanguage();
                DoUpdateWindow();
                // Render priority lets queued work at higher priority run first; the flag is then
                // cleared, so Save starts disabled.
                FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
            }
            catch (System.Exception x)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, x.ToString()));
                System.Windows.MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + x.Message, this.Title);
                // No payload is passed, so DoSafeClose receives null and DialogResult becomes
                // null.
                FireMessage("DoSafeClose");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Clearing the flag first stops any further posts while the handlers below are
            // removed; removal with new delegate instances works because delegates compare equal
            // by target and method.
            this.m_isLoaded = false;

            Initialized -= new System.EventHandler(Window_Initialized);
            Loaded -= new RoutedEventHandler(Window_Loaded);

            Closing -= new CancelEventHandler(Window_Closing);
            PostMessage -= new Action<string, object>(OnPostedMessage);

            Program.CultureChangedEvent -= new System.EventHandler(Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new System.EventHandler(Program_DisplayUnitsChangedEvent);

            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(this.m_windowSettings_SaveWindowSettings);
            // Drops the settings object's reference to this window once it closes.
            m_windowSettings.HostWindow = null;
        }

        // Message posting and dispatch.
        private void FireMessage(string command)
        {
            // Each overload repeats the m_isLoaded check, so calling any one of them before load
            // or after closing does nothing.
            if (m_isLoaded)
            {
                FireMessage(command, null);
            }
        }

        private void FireMessage(string command, object message)
        {
            if (m_isLoaded)
            {
                FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            if (m_isLoaded)
            {
                // BeginInvoke only queues the call, so OnPostedMessage runs later on the UI thread
                // after the current handler has returned.
                this.Dispatcher.BeginInvoke(priority, PostMessage, command, message);
            }
        }

        private void OnPostedMessage(string command, object message)
        {
            try
            {
                // For example, FireMessage("DoSafeClose", true) arrives here with command
                // "DoSafeClose" and message true. An unknown command throws, and the catch below
                // reports it.
                switch (command)
                {
                    case "DoUpdateWindow":
                        DoUpdateWindow();
                        break;

                    case "DoShowMessage":
                        MessageWindow.Show(this, message as string, this.Title);
                        break;

                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message,
                                           this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        break;

                    case "DoSafeClose":
                        // The payload must be a bool or null; any other type makes the cast throw,
                        // and the catch below reports it.
                        DoSafeClose((bool?)message);
                        break;

                    case "DoSetDirtyFlag":
                        // Unboxing needs an actual bool here; a null payload throws instead of
                        // clearing the flag.
                        m_isDirty = (bool)message;
                        DoUpdateWindow();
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
            catch (System.Exception x)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, x.ToString()));
                System.Windows.MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + x.Message, this.Title);
            }
        }

        private void DoSafeClose(bool? result)
        {
            // Owned windows are closed before this one so none stay open after it.
            foreach (Window window in OwnedWindows) // Closes window save popups.
            {
                window.Close();
            }
            // The result is set before Close: true comes from Save, false from Close, and null
            // from a load failure.
            this.DialogResult = result;
            this.Close();
        }

        private void DoUpdateWindow()
        {
            if (m_isLoaded)
            {
                // Makes WPF call CommandBinding_CanExecute again, so the Save button follows the
                // current m_isDirty value.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        // CommandBinding event handlers.
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Neither command closes the window directly; each posts DoSafeClose, which then
                // runs from the dispatcher queue.
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:WpfTemplateWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:WpfTemplateWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    FireMessage("DoSafeClose", true);
                }
            }
            catch (System.Exception x)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, x.ToString()));
                // The error box is posted rather than shown here, so it appears after the command
                // routing finishes.
                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Before Loaded or after Closing, CanExecute stays false, so Close is disabled.
                // Save is enabled only while there are unsaved changes.
                if (m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        e.CanExecute = m_isDirty;
                    }
                }
            }
            catch (System.Exception x)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, x.ToString()));
                FireMessage("DoShowUnhandledException", x.Message);
            }
        }

        void DoApplyLanguage()
        {
            // The title is a fixed literal, so re-applying it after a culture change leaves it
            // unchanged.
            this.Title = "WPF Template";
        }

        void DoUpdateAfterCultureChanged()
        {
            // Syncs the window's culture property from Program, then re-applies the title and
            // requeries the commands.
            this.CurrentCulture = Program.CurrentCulture;
            DoApplyLanguage();
            DoUpdateWindow();
        }

        /// <summary>
        /// Empty handler; the display-units message currently leads to no change.
        /// </summary>
        void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        void Program_CultureChangedEvent(object sender, System.EventArgs e)
        {
            if (m_isLoaded)
            {
                // The update is posted rather than run inline, so it happens on the dispatcher
                // after the event returns.
                FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        void Program_DisplayUnitsChangedEvent(object sender, System.EventArgs e)
        {
            if (m_isLoaded)
            {
                FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }

        private void m_ctrlButton1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Marks unsaved changes; the requery below then enables Save.
                m_isDirty = true;
                DoUpdateWindow();
            }
            catch (System.Exception x)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, x.ToString()));
                FireMessage("DoShowUnhandledException", x.Message);
            }
        }
    }
}
