/*
 * A modal dialog that shows a clinical activation request key, takes a five-character activation
 * code, checks it as it is typed, and closes with a dialog result. The constructor wires the
 * Initialized, Loaded and Closing handlers. Initialized attaches OnPostedMessage to the private
 * PostMessage event. Loaded fills the controls, sets m_isLoaded and runs the first check. Much of
 * the later work is queued as a command string through FireMessage onto the Dispatcher and handled
 * by the switch in OnPostedMessage, and FireMessage queues nothing unless m_isLoaded is true.
 * DoUpdateWindow sets m_isValid, which decides whether the Save command can run.
 */
namespace Pridanor.Tools.DataManager
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
	using System.Windows.Resources;
	using System.Resources;

	using Pridanor.Common;
    using Pridanor.Client.Common;
	using Pridanor.FileTransfer;
	using System.Windows.Threading;

	/// <summary>
	/// Interaction logic for ClinicalActivationWindow.xaml
	/// </summary>
	public partial class ClinicalActivationWindow : Window
	{
        /// <summary>
        /// Tag for the session log entry written at the start of each handler; the command handlers
        /// add the command name to it.
        /// </summary>
        private const string TraceTitle = "Trace:ClinicalActivationWindow";

		/// <summary>
		/// The accessors write straight into the dl delegate, which FireMessage passes to
		/// Dispatcher.BeginInvoke, so handlers added here run later on the window's dispatcher.
		/// </summary>
		private event Action<string, object> PostMessage
		{
			add { dl += value; }
			remove { dl -= value; }
		}
        private Action<string,object> dl;
		private bool m_isLoaded;      // True if the window is loaded.
        /// <summary>
        /// True only after DoUpdateWindow has found a valid five-character code;
        /// CommandBinding_CanExecute reads it to enable Save.
        /// </summary>
        private bool m_isValid;

		/// <summary>
		/// A caller may set this before showing the window to prefill the text box. DoUpdateWindow
		/// overwrites it with the trimmed upper-case code only when that code is valid, so an
		/// invalid edit leaves the earlier value in place.
		/// </summary>
		public string ActivationCode
		{
			get;
			set;
		}

		#region -- Register Dependency Properties ---------------------------

			/// <summary>
			/// Wrapper over a dependency property registered on Program;
			/// DoUpdateAfterCultureChanged copies Program.CurrentCulture into it.
			/// </summary>
			public CultureInfo CurrentCulture
			{
				get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
				set { SetValue(Program.CurrentCultureProperty, value); }
			}

		#endregion

		/// <summary>
		/// All Save flags are turned off in the constructor, so size, location, minimized and
		/// maximized state are not stored for this window.
		/// </summary>
		private WindowSettings m_windowSettings = new WindowSettings();

		public ClinicalActivationWindow()
        {
			m_windowSettings.SaveSize = false;
			m_windowSettings.SaveLocation = false;
			m_windowSettings.SaveMinimized = false;
			m_windowSettings.SaveMaximized = false;
			m_windowSettings.HostWindow = this;
			// The attached handler has an empty body.
			m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            this.Closing += new CancelEventHandler(Window_Closing);
            this.Initialized += new EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);

            InitializeComponent();
		}

        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            this.FontSize = Program.ApplicationFontSize;
			// From here on, messages fired through FireMessage reach OnPostedMessage.
			this.PostMessage += new Action<string, object>(OnPostedMessage);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

                XObject xWindowSettings = m_windowSettings.XWindowSettings;

                if (string.IsNullOrEmpty(this.ActivationCode) == false)
                {
                    m_ctrlActivationCode.Text = this.ActivationCode;
                }

                // The request key is filled on every load, while the code box is filled only when
                // ActivationCode is non-empty.
                m_ctrlRequestKey.Text = Program.GetClinicalActivationRequestKey();

                // m_isLoaded must be set before DoUpdateWindow, which does nothing while the flag
                // is false.
                m_isLoaded = true;
                DoApplyLanguage();
                DoUpdateWindow();
            }
            catch (Exception excep)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, excep.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + excep.Message, this.Title);
                // The close request is queued only if m_isLoaded was already set when the
                // exception was thrown. Its null message becomes a null DialogResult.
                this.FireMessage("DoSafeClose");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Clearing the flag first stops FireMessage from queuing new messages and stops
            // DoUpdateWindow from touching controls during teardown.
            m_isLoaded = false;

            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            this.Initialized -= new EventHandler(Window_Initialized);
            this.Loaded -= new RoutedEventHandler(Window_Loaded);
            this.Closing -= new CancelEventHandler(Window_Closing);
            this.PostMessage -= new Action<string, object>(OnPostedMessage);
			Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
			Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            m_windowSettings.HostWindow = null;
        }

		/// <summary>
		/// The three overloads chain down to the priority overload; each one checks m_isLoaded, and
		/// the default priority is Normal.
		/// </summary>
		private void FireMessage(string command)
		{
			if (m_isLoaded)
			{
				this.FireMessage(command, null);
			}
		}

		private void FireMessage(string command, object message)
		{
			if (m_isLoaded)
			{
				this.FireMessage(DispatcherPriority.Normal, command, message);
			}
		}

		private void FireMessage(DispatcherPriority priority, string command, object message)
		{
			if (m_isLoaded)
			{
				// The command is the first argument and the message the second, so
				// FireMessage("DoSafeClose", false) later runs OnPostedMessage("DoSafeClose",
				// false). The call returns at once, so the work runs after the current handler.
				this.Dispatcher.BeginInvoke(priority, this.dl, command, new object[] { message });
			}
		}

		/// <summary>
		/// An unknown command throws into the catch below, which logs it and shows it in a message
		/// box rather than letting it escape the dispatcher callback.
		/// </summary>
		private void OnPostedMessage(string command, object message)
		{
            try
            {
                switch (command)
                {
                    case "DoUpdateWindow": this.DoUpdateWindow(); break;

                    case "DoShowMessage": MessageWindow.Show(this, message as string, Title); break;
                    case "DoShowUnhandledException": MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, Title, MessageBoxButton.OK, MessageBoxImage.Error); break;

                    // The message must be null or a boxed bool, or the cast throws.
                    case "DoSafeClose": this.DoSafeClose((bool?)message); break;
					case "DoUpdateAfterCultureChanged": this.DoUpdateAfterCultureChanged(); break;
					case "DoUpdateAfterDisplayUnitsChanged": this.DoUpdateAfterDisplayUnitsChanged(); break;

                    default: 
                        throw new PridaNorException("Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (Exception excep)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, excep.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + excep.Message, this.Title);
            }
        }

        /// <summary>
        /// Owned windows are closed before the result is set. Setting DialogResult is only allowed
        /// on a window shown with ShowDialog.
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
        /// Each call clears the error border and m_isValid, then rebuilds them from the text box.
        /// For example, " ab12c " becomes "AB12C", whose length is 5, so it is checked. "AB1" gets
        /// the length error. A box holding only spaces trims to empty and shows no error, but
        /// m_isValid stays false.
        /// </summary>
        private void DoUpdateWindow()
        {
			if (m_isLoaded == true)
			{
                DoSetError(m_ctrlActivationCodeError, (string)null);
                m_isValid = false;

                String sActivationCode = m_ctrlActivationCode.Text;
                if (string.IsNullOrEmpty(sActivationCode) == false)
                {
                    sActivationCode = sActivationCode.Trim();
                    sActivationCode = sActivationCode.ToUpper(CultureInfo.InvariantCulture);
                    
                    if (sActivationCode.Length > 0)
                    {
                        if (sActivationCode.Length == 5)
                        {
                            m_isValid = Program.IsClinicalActivationCodeValid( sActivationCode );
                            if (m_isValid)
                            {
                                this.ActivationCode = sActivationCode;
                            }
                            else
                            {
                                this.DoSetError(this.m_ctrlActivationCodeError, Program.ResourceLookup(ResourceKeyTypes.ClinicalActivationWindow_InvalidActivationCodeMessage));
                            }
                        }
                        else
                        {
                            this.DoSetError(this.m_ctrlActivationCodeError, ResourceKeyTypes.ClinicalActivationWindow_InvalidActivationCodeLengthMessage);
                        }
                    }
                }

				// Makes WPF query CanExecute again, so the Save button follows the new m_isValid.
				CommandManager.InvalidateRequerySuggested();
			}
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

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
                    // The dialog result is whether the stored ActivationCode is valid. Because
                    // Save can run only while m_isValid is true, this normally yields true.
                    this.FireMessage("DoSafeClose", Program.IsClinicalActivationCodeValid(this.ActivationCode));
                }
            }
            catch (Exception excep)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, excep.ToString()));
                this.FireMessage("DoShowUnhandledException", excep.Message);
            }
        }

        /// <summary>
        /// CanExecute starts false and is left false before loading, so Close is enabled once
        /// loaded and Save only while the code is valid.
        /// </summary>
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
                        if (m_isValid == true)
                        {
                            e.CanExecute = true;
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, excep.ToString()));
                this.FireMessage("DoShowUnhandledException", excep.Message);
            }
        }

		/// <summary>
		/// Only the title is localized here, and it is refreshed again after culture changes.
		/// </summary>
		private void DoApplyLanguage()
		{
            this.Title = Program.ResourceLookup(ResourceKeyTypes.ClinicalActivationWindow_Title);
		}

        private void DoUpdateAfterCultureChanged()
        {
            this.CurrentCulture = Program.CurrentCulture;
            this.DoApplyLanguage();
            this.DoUpdateWindow();
        }

		/// <summary>
		/// Has no body, but its command keeps a case in OnPostedMessage so it does not reach the
		/// throwing default branch.
		/// </summary>
		private void DoUpdateAfterDisplayUnitsChanged()
        {
		}

		/// <summary>
		/// These handlers only queue a message, so the refresh runs later through the dispatcher
		/// queue.
		/// </summary>
		private void Program_CultureChangedEvent(object sender, EventArgs e)
		{
			if (m_isLoaded == true) this.FireMessage("DoUpdateAfterCultureChanged");
		}

		private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
		{
			if (m_isLoaded == true) this.FireMessage("DoUpdateAfterDisplayUnitsChanged");
		}

        /// <summary>
        /// Looks up the resource text and passes it to the string overload.
        /// </summary>
        private void DoSetError(Border borderControl, ResourceKeyTypes resourceKey)
        {
            this.DoSetError(borderControl, Program.ResourceLookup(resourceKey));
        }

        /// <summary>
        /// A null or empty string clears the red border and tooltip; any other text shows the
        /// border in red with the text as its tooltip.
        /// </summary>
        private void DoSetError(Border borderControl, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                borderControl.BorderBrush = Brushes.Transparent;
                borderControl.ToolTip = null;
            }
            else
            {
                borderControl.BorderBrush = Brushes.Red;
                borderControl.ToolTip = error;
            }
        }

        /// <summary>
        /// Runs the check directly on every text change rather than through the message queue; any
        /// error is reported through a queued message.
        /// </summary>
        private void m_ctrlActivationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.DoUpdateWindow();
            }
            catch (Exception excep)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, excep.ToString()));
                this.FireMessage("DoShowUnhandledException", excep.Message);
            }
        }
	}
}
