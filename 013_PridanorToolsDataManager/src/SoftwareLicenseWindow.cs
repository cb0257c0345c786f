/*
 * Shows a license agreement as RTF read from an embedded resource chosen by the current culture,
 * and reports whether the user accepted it. The Close and Save commands do not act inline. They
 * post string messages through the dispatcher to OnPostedMessage, which calls the matching Do
 * method. m_isLoaded gates both posting and command enabling: it is true from the end of
 * Window_Loaded until Window_Closing, so messages fired outside that span are dropped. After the
 * dialog closes, a caller reads DidAcceptAgreement together with DialogResult.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using D = System.Diagnostics;
using C = System.ComponentModel;

using Pridanor.Common;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
	/// <summary>
	/// Interaction logic for SoftwareLicenseWindow
	/// </summary>
	public partial class SoftwareLicenseWindow : Window
	{
		#region User Context

		/// <summary>
		/// Prefix for the session log entries this window writes; the command handlers append the
		/// command name to it.
		/// </summary>
		const string TraceTitle = "Trace:SoftwareLicenseWindow";

		#endregion

		/// <summary>
		/// When true at Loaded, the accept option starts checked and Save is enabled whatever the
		/// option's state. Window_Initialized resets it to false, so a value set before that event
		/// is lost.
		/// </summary>
		public bool HasAlreadyAccepted { get; set; }

		/// <summary>
		/// Set from the accept option when Save runs, or set to true at load when
		/// HasAlreadyAccepted is true; the Close command leaves it unchanged.
		/// </summary>
		public bool DidAcceptAgreement { get; private set; }

		/// <summary>
		/// Backed by a dependency property registered on Program; DoUpdateAfterCultureChanged
		/// copies Program.CurrentCulture into it.
		/// </summary>
		public CultureInfo CurrentCulture
		{
			get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
			set { SetValue(Program.CurrentCultureProperty, value); }
		}

		/// <summary>
		/// The constructor turns every save flag off, and the handler attached to its save event is
		/// empty.
		/// </summary>
		private WindowSettings m_windowSettings = new WindowSettings();

		#region Command Message Processor

		/// <summary>
		/// Subscribed to OnPostedMessage between Initialized and Closing; the FireMessage overloads
		/// raise it asynchronously through the dispatcher.
		/// </summary>
		private event Action<string, object> PostMessage;

		private bool m_isLoaded = false;

		#endregion

		#region Command Handlers

		private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				ProgramContext.Current.AddSessionLogEntry(TraceTitle);

				if (e.Command == ApplicationCommands.Close)
				{
					ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
					e.Handled = true;
					// Closing is queued rather than done here, so this handler returns before the
					// window closes; false becomes the DialogResult.
					FireMessage("DoSafeClose", false);

					return;
				}

				if (e.Command == ApplicationCommands.Save)
				{
					ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
					e.Handled = true;
					// If HasAlreadyAccepted was true but the user then picked the reject option,
					// Save is still enabled and this records false.
					DidAcceptAgreement = m_ctrlAcceptOption.IsChecked ?? false;
					FireMessage("DoSafeClose", true);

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
		/// Before load, CanExecute keeps its default of false, so both buttons stay disabled.
		/// </summary>
		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			try
			{
				if (m_isLoaded == false)
					return;

				if (e.Command == ApplicationCommands.Close)
				{
					e.CanExecute = true;
					return;
				}

				if (e.Command == ApplicationCommands.Save)
				{
					// Example: with HasAlreadyAccepted false and the accept option unchecked, Save
					// is disabled; checking it enables Save on the next requery.
					e.CanExecute = (HasAlreadyAccepted || (m_ctrlAcceptOption.IsChecked ?? false));
					return;
				}
			}
			catch (Exception ex)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
				FireMessage("DoShowUnhandledException", ex.Message);
			}
		}

		#endregion

		#region Initialized and Loaded Events

		/// <summary>
		/// Handlers are attached before InitializeComponent so that the Initialized event raised
		/// while it runs is caught.
		/// </summary>
		public SoftwareLicenseWindow()
		{
			m_windowSettings.SaveSize = false;
			m_windowSettings.SaveLocation = false;
			m_windowSettings.SaveMinimized = false;
			m_windowSettings.SaveMaximized = false;
			m_windowSettings.HostWindow = this;
			m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
			Closing += new CancelEventHandler(Window_Closing);
			Initialized += new EventHandler(Window_Initialized);
			Loaded += new RoutedEventHandler(Window_Loaded);
			InitializeComponent();
		}

		void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
		{
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			ProgramContext.Current.AddSessionLogEntry(TraceTitle);

			FontSize = Program.ApplicationFontSize;
			this.HasAlreadyAccepted = false;
			this.DidAcceptAgreement = false;
			PostMessage += new Action<string, object>(OnPostedMessage);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
				Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

				XObject xWindowSettings = m_windowSettings.XWindowSettings;

				if (this.HasAlreadyAccepted)
				{
					m_ctrlAcceptOption.IsChecked = true;
					this.DidAcceptAgreement = true;
				}

				// Must be set before DoUpdateWindow, which returns early while m_isLoaded is
				// false.
				m_isLoaded = true;
				DoApplyLanguage();
				DoUpdateWindow();
			}
			catch (Exception ex)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
				MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
				FireMessage("DoSafeClose");
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			ProgramContext.Current.AddSessionLogEntry(TraceTitle);

			// Cleared first so that any later FireMessage, CanExecute or culture event does
			// nothing.
			m_isLoaded = false;

			// Removing a new delegate instance works because delegates compare equal when their
			// target and method match.
			Initialized -= new EventHandler(Window_Initialized);
			Loaded -= new RoutedEventHandler(Window_Loaded);
			Closing -= new CancelEventHandler(Window_Closing);
			PostMessage -= new Action<string, object>(OnPostedMessage);
			Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
			Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);
			m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
			m_windowSettings.HostWindow = null;
		}

		#endregion

		#region Message Processor Methods

		/// <summary>
		/// The overloads chain down to Normal dispatcher priority, and each one checks m_isLoaded.
		/// </summary>
		private void FireMessage(string command)
		{
			if (m_isLoaded == false)
				return;
			FireMessage(command, null);
		}

		private void FireMessage(string command, object message)
		{
			if (m_isLoaded == false)
				return;
			FireMessage(DispatcherPriority.Normal, command, message);
		}

		private void FireMessage(DispatcherPriority priority, string command, object message)
		{
			if (m_isLoaded == false)
				return;
			// The message is wrapped in an array so that a null message still reaches the handler
			// as one argument.
			Dispatcher.BeginInvoke(priority, this.PostMessage, command, new object[] { message });
		}

		/// <summary>
		/// Runs later on the UI thread. An unknown command throws and is reported by the catch
		/// below rather than ignored.
		/// </summary>
		private void OnPostedMessage(string command, object message)
		{
			try
			{
				switch (command)
				{
					case "DoUpdateWindow":
						DoUpdateWindow();
						break;

					case "DoShowMessage":
						MessageWindow.Show(this, message as string, this.Title);
						break;

					case "DoShowUnhandledException":
						MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
						break;

					case "DoSafeClose":
						// A message that is not a bool, such as the null from the one-argument
						// FireMessage, gives a null DialogResult.
						DoSafeClose(message as bool?);
						break;

					case "DoUpdateAfterCultureChanged":
						DoUpdateAfterCultureChanged();
						break;

					case "DoUpdateAfterDisplayUnitsChanged":
						DoUpdateAfterDisplayUnitsChanged();
						break;

					default:
						throw new PridaNorException(String.Concat("Unknown command string in OnPostedMessage: ", command));
				}
			}
			catch (Exception ex)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
				MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
			}
		}

		/// <summary>
		/// Owned windows are closed first. Setting DialogResult only works on a window opened with
		/// ShowDialog and closes it; on other windows WPF throws InvalidOperationException.
		/// </summary>
		private void DoSafeClose(bool? result)
		{
			foreach (Window child in this.OwnedWindows)
			{
				child.Close();
			}

			DialogResult = result;

			Close();
		}

		private void DoUpdateWindow()
		{
			if (m_isLoaded == false)
				return;

			// Forces WPF to run CommandBinding_CanExecute again, which refreshes whether Save is
			// enabled.
			CommandManager.InvalidateRequerySuggested();
		}

		#endregion

		#region Language Support

		/// <summary>
		/// Also reloads the license text, so its language follows the culture along with the
		/// labels.
		/// </summary>
		private void DoApplyLanguage()
		{
			this.Title = Program.ResourceLookup(ResourceKeyTypes.SoftwareLicenseWindow_Title);

			m_ctrlOK.Content = Program.ResourceLookup(ResourceKeyTypes.Common_OK);
			m_ctrlCancel.Content = Program.ResourceLookup(ResourceKeyTypes.Common_Cancel);
			m_ctrlRejectOptionLabel.Text = Program.ResourceLookup(ResourceKeyTypes.SoftwareLicenseWindow_DenyAgreementOption);
			m_ctrlAcceptOptionLabel.Text = Program.ResourceLookup(ResourceKeyTypes.SoftwareLicenseWindow_AcceptAgreementOption);
			DoUpdateSoftwareLicense();
		}

		private void DoUpdateAfterCultureChanged()
		{
			this.CurrentCulture = Program.CurrentCulture;
			DoApplyLanguage();
			DoUpdateWindow();
		}

		#endregion

		#region Unit of Measure

		private void DoUpdateAfterDisplayUnitsChanged()
		{
		}

		#endregion

		#region ProgramContext Events

		/// <summary>
		/// Posted rather than run inline, so the update runs from the dispatcher after the event
		/// returns.
		/// </summary>
		private void Program_CultureChangedEvent(object sender, EventArgs e)
		{
			if (m_isLoaded == false)
				return;
			FireMessage("DoUpdateAfterCultureChanged");
		}

		private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
		{
			if (m_isLoaded == false)
				return;
			FireMessage("DoUpdateAfterDisplayUnitsChanged");
		}

		#endregion
	
		#region License Agreement Methods
		/// <summary>
		/// If loading throws, the re-enable line is skipped and the accept option stays disabled.
		/// </summary>
		private void DoUpdateSoftwareLicense()
		{
			// Disable the Accept Radio Button until we've loaded the Software License
			m_ctrlAcceptOption.IsEnabled = false;

			// Load the Software License
			using (Stream stream = DoGetLicenseAgreementFile())
			{
				FlowDocument fd = new FlowDocument();

				// The range spans the whole empty document; loading RTF into it replaces that
				// content, and the using block disposes the stream afterwards.
				TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);
				range.Load(stream, DataFormats.Rtf);
				m_ctrlMessage.Document = fd;
			}

			// Re-enable the Accept Radio Button
			m_ctrlAcceptOption.IsEnabled = true;
		}

		/// <summary>
		/// Gets the current license agreement file based on the current UI language.
		/// </summary>
		/// <returns>A readonly stream of the current license.</returns>
		/// <exception cref="PridaNorException">The current license could not be found.</exception>
		private Stream DoGetLicenseAgreementFile()
		{
			// The resource name uses the full culture name. For example, "en-US" gives
			// "PridaNor_Click-Thru_Software_License_en-US.rtf". There is no fallback to a neutral
			// or default culture.
			string fileName = String.Format("PridaNor_Click-Thru_Software_License_{0}.rtf", Program.CurrentCulture.Name);
			// The name is the default resource namespace plus the file name;
			// GetManifestResourceStream returns null when no resource has that name, hence the
			// check below.
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pridanor.Tools.DataManager.Resources." + fileName);

			if (stream == null)
			{
				throw new PridaNorException(String.Format("Assembly resource missing '{0}' document.", fileName));
			}

			return stream;
		}
		#endregion
	}
}
