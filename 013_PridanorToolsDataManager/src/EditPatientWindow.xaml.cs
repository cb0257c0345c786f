/*
 * A WPF dialog for editing one patient record. Before the window loads, the caller must set
 * PatientInformation and DisplayedFields, because Window_Loaded reads both. Loading bolds the
 * labels whose Tag names a displayed field, copies the doctor's name into the combo box, binds the
 * window to PatientInformation and then marks the window as loaded. Most follow-up work goes
 * through FireMessage: it queues the private PostMessage event on the Dispatcher, and
 * OnPostedMessage then dispatches on a command string. Edits set m_isDirty, which enables Save;
 * Save closes the window with DialogResult true and Close closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Client.Common;

using SystemWindows = System.Windows;

namespace Pridanor.Tools.DataManager
{
	//----------------------------------------------------------------------------------------------

	/// <summary>
	/// Interaction logic for EditPatientWindow.xaml
	/// </summary>
	public partial class EditPatientWindow : Window
	{
		//==============================================================================================

		const string TraceTitle = "Trace:EditPatientWindow";

		/// <summary>
		/// No default metadata is given, so the value starts as false; being a dependency property
		/// lets it serve as a binding source or target.
		/// </summary>
		public static readonly DependencyProperty KeepPrivateProperty = DependencyProperty.Register("KeepPrivate", typeof(bool), typeof(EditPatientWindow));
		/// <summary>
		/// Starts as null until the caller assigns a list.
		/// </summary>
		public static readonly DependencyProperty DoctorNamesProperty = DependencyProperty.Register("DoctorNames", typeof(List<string>), typeof(EditPatientWindow));

		//==============================================================================================

		private event Action<string, object> PostMessage;


		//----------------------------------------------------------------------------------------------

		public bool IsNewPatient { get; set; }
		/// <summary>
		/// Field names compared with label Tags in DoBoldLabels; it must be non-null by Loaded or
		/// the bolding step throws.
		/// </summary>
		public List<string> DisplayedFields { get; set; }
		/// <summary>
		/// Becomes the DataContext on load; DoUpdatePatientDoctorNameFromDisplay writes DoctorsName
		/// back into it directly.
		/// </summary>
		public XPatientInformation PatientInformation { get; set; }
		public string WindowSettingsSuffix
		{
			// Forwards to the window settings object rather than storing anything here.
			get { return this.m_windowSettings.WindowSuffix; }
			set { this.m_windowSettings.WindowSuffix = value; }
		}
		public bool KeepPrivate
		{
			get { return (bool)GetValue(KeepPrivateProperty); }
			set { SetValue(KeepPrivateProperty, value); }
		}
		public List<string> DoctorNames
		{
			get { return (List<string>)GetValue(DoctorNamesProperty); }
			set { SetValue(DoctorNamesProperty, value); }
		}
		public System.Globalization.CultureInfo CurrentCulture
		{
			// Keeps the culture on this window under the property key exposed by Program;
			// DoUpdateAfterCultureChanged refreshes it.
			get { return (System.Globalization.CultureInfo)GetValue(Program.CurrentCultureProperty); }
			set { SetValue(Program.CurrentCultureProperty, value); }
		}

		//----------------------------------------------------------------------------------------------

		private WindowSettings m_windowSettings = new WindowSettings();
		//----------------------------------------------------------------------------------------------

		public EditPatientWindow()
		{
			// All four save flags are off, so the settings object keeps no size, location or
			// window state for this dialog.
			m_windowSettings.SaveSize = false;
			m_windowSettings.SaveLocation = false;
			m_windowSettings.SaveMinimized = false;
			m_windowSettings.SaveMaximized = false;
			m_windowSettings.HostWindow = this;
			m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

			// Closing unhooks every subscription made here and in Window_Loaded.
			Closing += Window_Closing;

			this.Initialized += Window_Initialized;
			this.Loaded += Window_Loaded;

			// Handlers are attached before InitializeComponent because the Initialized event is
			// raised while the XAML is loaded.
			InitializeComponent();
		}

		//----------------------------------------------------------------------------------------------

		void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
		{

		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handle the Initialized event of the Window control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Window_Initialized(object sender, EventArgs e)
		{
			ProgramContext.Current.AddSessionLogEntry(TraceTitle);
			FontSize = Program.ApplicationFontSize;
			// FireMessage posts nothing until m_isLoaded is set in Loaded, so this subscription is
			// in place before any message can be queued.
			PostMessage += OnPostedMessage;
		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handles the Loaded event of the Window control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// These are static events, so they are removed in Window_Closing; otherwise the
				// static event would keep this window referenced after it closes.
				Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
				Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

				XObject xWindowSettings = m_windowSettings.XWindowSettings;
				// Runs first and throws if DisplayedFields is null; the catch below logs and
				// reports the exception.
				DoBoldLabels();

				// Initialize the Doctor's name control
				if (!string.IsNullOrEmpty(PatientInformation.DoctorsName))
				{
					// An empty or null name leaves the combo box text as it is.
					m_ctrlDoctorsName.Text = PatientInformation.DoctorsName;
				}

				DataContext = PatientInformation;

				// Set before DoApplyLanguage and the FireMessage call, because FireMessage
				// silently drops messages while this flag is false.
				m_isLoaded = true;

				DoApplyLanguage();

				// Render priority is below DataBind, so this reset runs after queued binding work,
				// which may have marked the window dirty through SourceUpdated. The result is that
				// a freshly opened window starts clean.
				FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
				DoUpdateWindow();
			}
			catch (Exception exc)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, exc.ToString()));
				// Shown directly rather than queued, since a queued message would be dropped while
				// the window is not yet marked loaded.
				MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + exc.Message, Title);
				FireMessage("DoSafeClose");
			}
		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handles the Closing event of the Window control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			ProgramContext.Current.AddSessionLogEntry(TraceTitle);

			// Cleared first so that handlers and FireMessage ignore anything arriving while the
			// window closes.
			m_isLoaded = false;

			// Unhook events:

			this.Initialized -= Window_Initialized;
			this.Loaded -= Window_Loaded;

			Closing -= Window_Closing;
			PostMessage -= OnPostedMessage;

			Program.CultureChangedEvent -= Program_CultureChangedEvent;
			Program.DisplayUnitsChangedEvent -= Program_DisplayUnitsChangedEvent;
			m_windowSettings.SaveWindowSettings -= m_windowSettings_SaveWindowSettings;
			// Releases the settings object's reference to this window.
			m_windowSettings.HostWindow = null;
		}

		//==============================================================================================
		//------------------------------------------------------------------------
		// FireMessage
		//------------------------------------------------------------------------

		private void FireMessage(string command)
		{
			// Every overload checks m_isLoaded, so messages sent before Loaded or after Closing
			// are dropped.
			if (m_isLoaded)
			{
				FireMessage(command, null);
			}
		}
		//----------------------------------------------------------------------------------------------
		private void FireMessage(string command, object message)
		{
			if (m_isLoaded)
			{
				FireMessage(DispatcherPriority.Normal, command, message);
			}
		}
		//----------------------------------------------------------------------------------------------
		private void FireMessage(DispatcherPriority priority, string command, object message)
		{
			if (m_isLoaded)
			{
				// The call returns at once and the handler runs later on the UI thread. For
				// example, a DoSafeClose sent from a command handler runs only after that handler
				// has finished.
				Dispatcher.BeginInvoke(priority, PostMessage, command, message);
			}
		}
		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Called when a message is posted to <see cref="PostMessage"/>.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="message">The message.</param>
		void OnPostedMessage(string command, object message)
		{
			try
			{
				// Commands are plain strings; an unknown one throws and ends up in the catch
				// below, which logs it and shows a message box.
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
						// The message is a boxed bool or null; a null message gives a null
						// DialogResult.
						DoSafeClose((bool?)message);
						break;

					case "DoSetDirtyFlag":
						// The message must be a boxed bool; the cast throws on null.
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
			catch (Exception e)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, e.ToString()));
				MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + e.Message, Title);
			}
		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Ensures the window is closed properly, as opposed to closing from a Windows close request.
		/// </summary>
		private void DoSafeClose(bool? result)
		{
			// Close all of the owned windows
			foreach (Window w in this.OwnedWindows)
			{
				// Owned windows are closed before this window so none is left behind.
				w.Close();
			}

			// True comes from Save and false from Close, and the value reaches whoever showed the
			// dialog.
			this.DialogResult = result;
			Close();
		}

		//----------------------------------------------------------------------------------------------
		private void DoUpdateWindow()
		{
			if (m_isLoaded)
			{
				// Makes WPF raise CanExecute again, so the enabled state of Save follows
				// m_isDirty.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		//----------------------------------------------------------------------------------------------
		private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				ProgramContext.Current.AddSessionLogEntry(TraceTitle);

				if (e.Command == ApplicationCommands.Close)
				{
					ProgramContext.Current.AddSessionLogEntry("Trace:EditPatientWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);

					e.Handled = true;

					// Close reports false; edits are already in PatientInformation through
					// binding, so Save below only closes with true.
					FireMessage("DoSafeClose", false);
				}
				else if (e.Command == ApplicationCommands.Save)
				{
					ProgramContext.Current.AddSessionLogEntry("Trace:EditPatientWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);

					e.Handled = true;

					FireMessage("DoSafeClose", true);
				}
			}
			catch (Exception exc)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, exc.ToString()));
				FireMessage("DoShowUnhandledException", exc.Message);
			}
		}

		//----------------------------------------------------------------------------------------------

		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			try
			{
				// Before Loaded, CanExecute keeps its default of false, so neither command is
				// available.
				if (m_isLoaded)
				{
					if (e.Command == ApplicationCommands.Close)
					{
						e.CanExecute = true;
					}
					else if (e.Command == ApplicationCommands.Save)
					{
						// A new patient can be saved without any edit, whereas an existing one
						// needs a change first.
						e.CanExecute = this.m_isDirty || IsNewPatient;
					}
				}
			}
			catch (Exception exc)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, exc.ToString()));
				FireMessage("DoShowUnhandledException", exc.Message);
			}
		}

		//----------------------------------------------------------------------------------------------

		private void DoApplyLanguage()
		{
			// Re-read on every culture change so the title follows the current language.
			Title = Program.ResourceLookup(ResourceKeyTypes.EditPatientWindow_Title);

			// just use to convert date to LocalDateTime format for each culture - will rebind
			m_ctrlDateOfBirth.Language = XmlLanguage.GetLanguage(Program.CurrentCulture.Name);
			// Setting SelectedDate to null and then back to the same value makes the picker
			// reformat its text under the new Language. Simply assigning the same value again
			// would not change anything.
			DateTime? selectedDate = m_ctrlDateOfBirth.SelectedDate;
			m_ctrlDateOfBirth.SelectedDate = null;
			m_ctrlDateOfBirth.SelectedDate = selectedDate;
		}

		//----------------------------------------------------------------------------------------------

		private void DoUpdateAfterCultureChanged()
		{
			// Refreshes this window's culture value from Program before the language is reapplied.
			CurrentCulture = Program.CurrentCulture;
			DoApplyLanguage();
			DoUpdateWindow();
		}

		//----------------------------------------------------------------------------------------------

		private void DoUpdateAfterDisplayUnitsChanged()
		{
		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handles the CultureChangedEvent event of the Program control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Program_CultureChangedEvent(object sender, EventArgs e)
		{
			// Queued rather than handled directly, so the update runs on the UI thread after the
			// current event finishes.
			if (m_isLoaded)
			{
				FireMessage("DoUpdateAfterCultureChanged");
			}
		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handles the DisplayUnitsChangedEvent event of the Program control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
		{
			if (m_isLoaded)
			{
				FireMessage("DoUpdateAfterDisplayUnitsChanged");
			}
		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handles the OnSourceUpdated event of most controls.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Data.DataTransferEventArgs"/> instance containing the event data.</param>
		private void DoMarkDirtyOnSourceUpdated(object sender, DataTransferEventArgs e)
		{
			try
			{
				// Any source update counts as an edit, even one that writes back the same value;
				// the requery then enables Save.
				this.m_isDirty = true;
				DoUpdateWindow();
			}
			catch (Exception exc)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, exc.ToString()));
				FireMessage("DoShowUnhandledException", exc.Message);
			}
		}

		//----------------------------------------------------------------------------------------------

		private void DoBoldLabels()
		{
			// Only labels whose Tag is a string are collected, and that Tag is treated as a field
			// name.
			List<Label> labels = ClientTools.GetFrameworkElements<Label>(this, (child) => child.Tag != null && child.Tag is string);

			foreach (Label label in labels)
			{
				string node = label.Tag as string;
				// The comparison is exact and case-sensitive; a label whose Tag is "Name" is
				// bolded only if DisplayedFields holds "Name".
				if (DisplayedFields.Exists((entry) => entry == node))
					label.FontWeight = FontWeights.Bold;
			}

		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handles the SelectionChanged event of the m_ctrlDoctorsName control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void m_ctrlDoctorsName_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (m_isLoaded)
				{
					// Selection and typing both feed the same update, so a picked name and a typed
					// name end up in PatientInformation the same way.
					DoUpdatePatientDoctorNameFromDisplay();
					DoUpdateWindow();
				}
			}
			catch (Exception exc)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, exc.ToString()));
				FireMessage("DoShowUnhandledException", exc.Message);
			}

		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Handles the KeyUp event of the m_ctrlDoctorsName control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
		private void m_ctrlDoctorsName_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				if (m_isLoaded)
				{
					DoUpdatePatientDoctorNameFromDisplay();
					DoUpdateWindow();
				}
			}
			catch (Exception exc)
			{
				ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, exc.ToString()));
				FireMessage("DoShowUnhandledException", exc.Message);
			}
		}

		//----------------------------------------------------------------------------------------------

		/// <summary>
		/// Updates the patient doctor name.
		/// </summary>
		private void DoUpdatePatientDoctorNameFromDisplay()
		{
			// Marks the window dirty on every call, even a key press that changes nothing, such as
			// an arrow key.
			m_isDirty = true;
			// Update the PatientInformation object to reflect the current combo box state
			if (m_ctrlDoctorsName.SelectedItem != null && m_ctrlDoctorsName.SelectedItem is string)
				PatientInformation.DoctorsName = m_ctrlDoctorsName.SelectedItem as string;
			else
			{
				// truncate entered text
				string textProxy = m_ctrlDoctorsName.Text.TrimStart();
				// Only leading spaces are removed; for example, "  Smith " becomes "Smith ".
				string text = textProxy;

				// Typed names are capped at 50 characters, so a 60-character entry keeps its first
				// 50.
				if (text.Length > 50)
					text = text.Substring(0, 50);

				// Only assigned when different, which avoids redundant writes into the record.
				if (PatientInformation.DoctorsName != text)
					PatientInformation.DoctorsName = text;

				// The trimmed or shortened text is written back so the box shows exactly what is
				// stored.
				if (m_ctrlDoctorsName.Text != text)
					m_ctrlDoctorsName.Text = text;
			}
		}


		#region Members
		// members

		private bool m_isLoaded = false;
		/// <summary>
		/// Set by edits and reset by DoSetDirtyFlag; together with IsNewPatient it decides whether
		/// Save is enabled.
		/// </summary>
		private bool m_isDirty = false;

		#endregion Members
	}
}
