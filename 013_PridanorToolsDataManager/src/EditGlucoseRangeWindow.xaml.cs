/*
 * A WPF dialog for editing one glucose range: a name, a lower bound with >= or > and an optional
 * upper bound with <= or <. Loading fills the value lists and then the controls from Range. Each
 * later edit marks the window dirty and runs DoUpdateWindow, which validates the controls and, if
 * they pass, rebuilds m_editedRange. Save copies m_editedRange into Range and closes with a true
 * dialog result. Deferred work such as closing, error display and culture refresh goes through
 * FireMessage, which queues commands on the dispatcher for OnPostedMessage and is silent until
 * m_isLoaded is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    #region EditGlucoseRangeWindow
    public partial class EditGlucoseRangeWindow : Window
    {
        /// <summary>
        /// Tag written to the session log by the lifecycle handlers, the command handler and the
        /// button handlers.
        /// </summary>
        private const string TraceTitle = "Trace:EditGlucoseRangeWindow";

        #region Private Fields
        /// <summary>
        /// Set near the end of Window_Loaded and cleared in Window_Closing; while false,
        /// FireMessage posts nothing and DoUpdateWindow and CommandBinding_CanExecute do nothing.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Set by every control change handler; together with m_hasErrors it decides whether Save
        /// can execute.
        /// </summary>
        private bool m_isDirty;
        /// <summary>
        /// Result of the last DoValidateUserInput run; true blocks Save.
        /// </summary>
        private bool m_hasErrors;
        /// <summary>
        /// Cleared while a whole range is pushed into the controls, so the change events raised on
        /// the way do not validate a half-updated mix of old and new values.
        /// </summary>
        private bool m_doUpdate;
        /// <summary>
        /// Re-entrancy guard so a validation run started from DoUpdateWindow cannot start a nested
        /// one.
        /// </summary>
        private bool m_inUpdate;

        /// <summary>
        /// Window settings with size, location and window-state saving all turned off in the
        /// constructor.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();
        /// <summary>
        /// Names of ExistingRanges, captured once in Window_Loaded and used for the unique-name
        /// check.
        /// </summary>
        private List<string> m_existingNames = new List<string>();
        /// <summary>
        /// Name of Range at load time; keeping this name (in any case) skips the unique-name check
        /// for an existing range.
        /// </summary>
        private string m_originalName = string.Empty;
        /// <summary>
        /// Last range built by a successful validation, or set by the Default and Quick Pick
        /// buttons; Save hands this object back through Range.
        /// </summary>
        private GlucoseRange m_editedRange = new GlucoseRange();
        /// <summary>
        /// Low and high labels, filled into the "please specify a value between" validation
        /// message.
        /// </summary>
        private string m_minValueText = Program.ResourceLookup(ResourceKeyTypes.Common_Low);
        private string m_maxValueText = Program.ResourceLookup(ResourceKeyTypes.Common_High);
        #endregion

        #region Public Properties
        /// <summary>
        /// When true the window opens already dirty, and the name is checked for uniqueness even if
        /// it equals the original name.
        /// </summary>
        public bool IsNewRange { get; set; }
        public bool AllowDefault { get; set; }
        public bool AllowQuickPick { get; set; }
        /// <summary>
        /// When false the name box is read-only, and a quick-picked range keeps the current name.
        /// </summary>
        public bool IsNameEditable { get; set; }
        /// <summary>
        /// Passed to Program.GenerateDefaultTargetGlucoseRange when the Default button is pressed.
        /// </summary>
        public bool UseInternalDefaults { get; set; }

        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads its name and values;
        /// after Save it holds the edited range.
        /// </summary>
        public GlucoseRange Range { get; set; }
        /// <summary>
        /// Read only in Window_Loaded, so ranges added later are not part of the name check.
        /// </summary>
        public List<GlucoseRange> ExistingRanges { get; set; }

        public string WindowSettingsSuffix
        {
            get { return m_windowSettings.WindowSuffix; }
            set { m_windowSettings.WindowSuffix = value; }
        }

        /// <summary>
        /// Backed by Program.CurrentCultureProperty as a dependency property;
        /// DoUpdateAfterCultureChanged sets it again from Program.CurrentCulture.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)this.GetValue(Program.CurrentCultureProperty); }
            set { this.SetValue(Program.CurrentCultureProperty, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the option defaults for a new, editable range with Default shown and Quick Pick
        /// hidden, then hooks the lifecycle events before InitializeComponent builds the controls.
        /// </summary>
        public EditGlucoseRangeWindow()
        {
            ExistingRanges = new List<GlucoseRange>();
            IsNewRange = true;
            AllowDefault = true;
            AllowQuickPick = false;
            IsNameEditable = true;
            UseInternalDefaults = false;

            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            this.Initialized += new EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);

            InitializeComponent();
        }

        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }

        /// <summary>
        /// Logs the window opening, applies the program font size and connects the private
        /// PostMessage event to its dispatcher handler.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(EditGlucoseRangeWindow.TraceTitle);
            this.FontSize = Program.ApplicationFontSize;

            PostMessage += new Action<string, object>(OnPostedMessage);
        }

        /// <summary>
        /// Loads the window in a fixed order: subscribe to program events, fill the operator and
        /// value lists, record the original and existing names, push Range into the controls, and
        /// only then enable loading and updates. Any exception is logged and shown, and a close is
        /// requested.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);
                XObject xWindowSettings = m_windowSettings.XWindowSettings;

                // Buttons that are not allowed are collapsed, so they take no layout space.
                m_ctrlDefault.Visibility = AllowDefault ? Visibility.Visible : Visibility.Collapsed;
                m_ctrlQuickPick.Visibility = AllowQuickPick ? Visibility.Visible : Visibility.Collapsed;

                // Index 0 is >= and index 1 is >, which is the index mapping
                // DoUpdateWindowWithRange relies on.
                m_ctrlMinRangeOp.Items.Add(new KeyValuePair<string, MinRangeOperator>(">=", MinRangeOperator.GreaterThanOrEqual));
                m_ctrlMinRangeOp.Items.Add(new KeyValuePair<string, MinRangeOperator>(">", MinRangeOperator.GreaterThan));
                m_ctrlMinRangeOp.SelectedIndex = 0;

                // Index 0 is <= and index 1 is <; the default selection is < until the range is
                // applied.
                m_ctrlMaxRangeOp.Items.Add(new KeyValuePair<string, MaxRangeOperator>("<=", MaxRangeOperator.LessThanOrEqual));
                m_ctrlMaxRangeOp.Items.Add(new KeyValuePair<string, MaxRangeOperator>("<", MaxRangeOperator.LessThan));
                m_ctrlMaxRangeOp.SelectedIndex = 1;

                m_originalName = Range.Name;
                foreach (GlucoseRange existing_range in ExistingRanges)
                {
                    m_existingNames.Add(existing_range.Name);
                }

                // DoApplyLanguage must fill the value lists first, because DoUpdateWindowWithRange
                // selects items by index.
                DoApplyLanguage();
                DoUpdateWindowWithRange(Range);

                // These flags are set only after the controls are filled, so the change events
                // raised while filling did not validate. Those events still set m_isDirty through
                // their handlers.
                m_isLoaded = true;
                m_doUpdate = true;

                // A new range stays dirty, so it can be saved as it is once it validates.
                if (IsNewRange)
                {
                    m_isDirty = true;
                }
                else
                {
                    // For an existing range the dirty flag is cleared by a queued message at
                    // Render priority, after the load-time control changes have marked it dirty,
                    // so Save stays disabled until the user really edits something.
                    FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
                }

                // First real validation, which also builds m_editedRange from the loaded controls.
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                // FireMessage posts only when m_isLoaded is already true, so this close request is
                // dropped if the failure happened earlier in loading.
                this.FireMessage("DoSafeClose");
            }
        }

        /// <summary>
        /// Clears m_isLoaded first, so queued or later messages are ignored. It then unhooks every
        /// handler. Removing a newly created delegate works because delegates compare equal by
        /// target and method. The static Program events would otherwise keep this window reachable.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(EditGlucoseRangeWindow.TraceTitle);
            m_isLoaded = false;

            this.Initialized -= new EventHandler(Window_Initialized);
            this.Loaded -= new RoutedEventHandler(Window_Loaded);
            this.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);
            PostMessage -= new Action<string, object>(OnPostedMessage);

            Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            m_windowSettings.HostWindow = null;
        }
        #endregion

        #region Message Handling
        /// <summary>
        /// Private event used as the delegate queued on the dispatcher; its only subscriber is
        /// OnPostedMessage.
        /// </summary>
        private event Action<string, object> PostMessage;

        /// <summary>
        /// Fire a message without a object payload.
        /// </summary>
        /// <param name="command">The command id to use for dispatch in the OnPostedMessage handler.</param>
        private void FireMessage(string command)
        {
            if (m_isLoaded)
            {
                FireMessage(command, null);
            }
        }

        /// <summary>
        /// Fire a message with a object payload.
        /// </summary>
        /// <param name="command">The command id to use for dispatch in the OnPostedMessage handler.</param>
        /// <param name="message">The message payload.</param>
        private void FireMessage(string command, object message)
        {
            if (m_isLoaded)
            {
                FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        /// <summary>
        /// Fire a message with a object payload.
        /// </summary>
        /// <param name="priority">The DispatcherPriority to use for the delegate.</param>
        /// <param name="command">The command id to use for dispatch in the OnPostedMessage handler.</param>
        /// <param name="message">The message payload.</param>
        private void FireMessage(System.Windows.Threading.DispatcherPriority priority, string command, object message)
        {
            if (m_isLoaded)
            {
                // BeginInvoke returns at once; the handler runs later on the UI thread at the
                // given priority with command and message as arguments.
                this.Dispatcher.BeginInvoke(priority, PostMessage, command, message);
            }
        }

        /// <summary>
        /// Handling of the delegate posted messages.
        /// </summary>
        /// <param name="command">The command to dispatch from.</param>
        /// <param name="message">The message payload.</param>
        /// <remarks>
        /// This allows for message passing through the Dispatch queue as a 
        /// way of asychronously processing delegate handling.
        /// </remarks>
        private void OnPostedMessage(string command, object message)
        {
            try
            {
                // Unknown commands throw and are caught below, where they are logged and shown
                // like any other failure.
                switch (command)
                {
                    case "DoUpdateWindow":
                        DoUpdateWindow();
                        break;
                    case "DoShowMessage":
                        {
                            MessageWindow.Show(this, message as string, this.Title);
                        }
                        break;
                    case "DoShowUnhandledException":
                        {
                            MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        }
                        break;
                    case "DoSafeClose":
                        // A missing or non-bool payload becomes null, which is the dialog result
                        // used for the close.
                        DoSafeClose(message as bool?);
                        break;
                    case "DoSetDirtyFlag":
                        // The payload must be a bool; the command then revalidates so the Save
                        // state is refreshed.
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
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
            }
        }

        /// <summary>
        /// Owned windows such as an open range picker are closed first. The dialog result is set
        /// next, then the window closes, which runs Window_Closing.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            // Close all children first
            foreach (Window win in OwnedWindows)
            {
                win.Close();
            }
            DialogResult = result;
            Close();
        }
        #endregion

        /// <summary>
        /// The central refresh after any change. When updates are enabled and no validation is
        /// already running, it revalidates into m_hasErrors. In every loaded case it asks WPF to
        /// requery the command states. Exceptions are logged and shown through a posted message.
        /// </summary>
        private void DoUpdateWindow()
        {
            try
            {
                if (m_isLoaded)
                {
                    if (m_doUpdate && !m_inUpdate)
                    {
                        m_inUpdate = true;
                        try
                        {
                            m_hasErrors = DoValidateUserInput();
                        }
                        finally
                        {
                            // Reset in finally, so an exception in validation does not leave later
                            // updates locked out.
                            m_inUpdate = false;
                        }
                    }

                    // Makes WPF call CommandBinding_CanExecute again, so the Save button follows
                    // the new dirty and error state.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Close ends the dialog with false. Save first publishes m_editedRange as Range, then ends
        /// with true. Both close through the dispatcher, not directly.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ":" + " CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ":" + " CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    // m_editedRange is current here, because Save can only execute when the last
                    // validation had no errors.
                    Range = m_editedRange;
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
                if (m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        // Save needs an edit (or a new range) and a clean validation. Before
                        // loading, neither command is enabled, because CanExecute keeps its
                        // default of false.
                        e.CanExecute = m_isDirty && !m_hasErrors;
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
        /// Rebuilds the localized title and both value lists. The selected indexes are saved and
        /// restored; this works because the lists always hold the same values in the same order and
        /// only their display text changes with culture or units.
        /// </summary>
        private void DoApplyLanguage()
        {
            this.Title = Program.ResourceLookup(ResourceKeyTypes.EditGlucoseRangeWindow_Title);

            int selected_minvalue_index = m_ctrlMinValue.SelectedIndex;
            int selected_maxvalue_index = m_ctrlMaxValue.SelectedIndex;

            m_ctrlMinValue.Items.Clear();
            m_ctrlMaxValue.Items.Clear();

            // The max list alone starts with a "not set" entry of value 0, so every max index is
            // one more than the matching min index.
            m_ctrlMaxValue.Items.Add(new KeyValuePair<string, double>(Program.ResourceLookup(ResourceKeyTypes.Common_NotSet), 0.0));
            // 363 entries, 39 to 401. The item value is always the integer i; only the label is
            // formatted as mmol with two decimals or as whole numbers. Min index = value - 39.
            for (int i = 39; i <= 401; ++i)
            {
                if (Program.IsDisplayMMolUnits)
                {
                    m_ctrlMinValue.Items.Add(new KeyValuePair<string, double>(CommonTools.FormatGlucoseValue(i, false, true, 2), i));
                    m_ctrlMaxValue.Items.Add(new KeyValuePair<string, double>(CommonTools.FormatGlucoseValue(i, false, true, 2), i));
                }
                else
                {
                    m_ctrlMinValue.Items.Add(new KeyValuePair<string, double>(CommonTools.FormatGlucoseValue(i, false, false, 0), i));
                    m_ctrlMaxValue.Items.Add(new KeyValuePair<string, double>(CommonTools.FormatGlucoseValue(i, false, false, 0), i));
                }
            }

            // An index of -1 (nothing selected, as on first load) is left alone.
            if (selected_minvalue_index >= 0)
            {
                m_ctrlMinValue.SelectedIndex = selected_minvalue_index;
            }
            if (selected_maxvalue_index >= 0)
            {
                m_ctrlMaxValue.SelectedIndex = selected_maxvalue_index;
            }
        }

        /// <summary>
        /// Runs through a posted message: it refreshes the culture property, rebuilds the localized
        /// lists and revalidates.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            CurrentCulture = Program.CurrentCulture;
            DoApplyLanguage();
            DoUpdateWindow();
        }

        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        /// <summary>
        /// Handlers for the static program events. They only queue work, so the refresh runs later
        /// on this window's dispatcher.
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
        /// Copies a range into the controls. Operators map to index 0 (inclusive) or 1 (strict).
        /// Values map by offset: a min of 70 selects index 70 - 39 = 31, and a max of 180 selects
        /// 180 - 39 + 1 = 142. NaN selects index 0 in each list.
        /// </summary>
        private void DoUpdateWindowWithRange(GlucoseRange range)
        {
            m_ctrlName.Text = range.Name;
            // Read-only is applied here, so it also takes effect when Default or Quick Pick refill
            // the controls.
            m_ctrlName.IsReadOnly = (this.IsNameEditable ? false : true);

            m_ctrlMinRangeOp.SelectedIndex = (range.MinOperator == MinRangeOperator.GreaterThanOrEqual) ? 0 : 1;
            m_ctrlMaxRangeOp.SelectedIndex = (range.MaxOperator == MaxRangeOperator.LessThanOrEqual) ? 0 : 1;

            if (double.IsNaN(range.MinValue))
            {
                m_ctrlMinValue.SelectedIndex = 0;
            }
            else
            {
                m_ctrlMinValue.SelectedIndex = Convert.ToInt32(range.MinValue) - 39;
            }

            if (double.IsNaN(range.MaxValue))
            {
                // Index 0 of the max list is the "not set" entry, so a NaN max shows as an open
                // upper bound.
                m_ctrlMaxValue.SelectedIndex = 0;
            }
            else
            {
                m_ctrlMaxValue.SelectedIndex = (Convert.ToInt32(range.MaxValue) - 39 + 1);
            }
        }

        /// <summary>
        /// Replaces the controls with the program's default range. Updates are turned off while the
        /// controls change and turned back on in finally. One revalidation then rebuilds
        /// m_editedRange from the controls and marks nothing extra, since the change handlers
        /// already set dirty.
        /// </summary>
        private void m_ctrlDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(EditGlucoseRangeWindow.TraceTitle);

                m_editedRange = Program.GenerateDefaultTargetGlucoseRange(this.UseInternalDefaults);
                try
                {
                    m_doUpdate = false;
                    DoUpdateWindowWithRange(m_editedRange);
                }
                finally
                {
                    m_doUpdate = true;
                }
                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Looks up the resource text and applies it through the string overload.
        /// </summary>
        private void DoSetError(Border borderControl, ResourceKeyTypes resourceKey)
        {
            DoSetError(borderControl, Program.ResourceLookup(resourceKey));
        }

        /// <summary>
        /// An empty or null message clears the marker: a transparent border and no tooltip. Any
        /// other text gives a red border with the text as tooltip.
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
        /// Returns true on any error. All markers are cleared first, then the name, the min value,
        /// the max value and their order are checked in that order, and a failing check marks its
        /// own border. Only when everything passes is a new GlucoseRange built into m_editedRange;
        /// if that constructor throws, the text is shown and the result counts as an error.
        /// </summary>
        private bool DoValidateUserInput()
        {
            bool hasError = false;
            DoSetError(m_ctrlMinValueError, string.Empty);
            DoSetError(m_ctrlMaxValueError, string.Empty);
            DoSetError(m_ctrlNameError, string.Empty);

            double minValue = double.NaN;
            double maxValue = double.NaN;
            string rangeName = string.Empty;
            MinRangeOperator minRangeOperator;
            MaxRangeOperator maxRangeOperator;

            // Both operator lists are filled in Window_Loaded with a selected item, so these
            // unboxing casts expect that to have happened.
            KeyValuePair<string, MinRangeOperator> minop_item = (KeyValuePair<string, MinRangeOperator>)m_ctrlMinRangeOp.SelectedItem;
            minRangeOperator = minop_item.Value;

            KeyValuePair<string, MaxRangeOperator> maxop_item = (KeyValuePair<string, MaxRangeOperator>)m_ctrlMaxRangeOp.SelectedItem;
            maxRangeOperator = maxop_item.Value;

            // Leading and trailing spaces are ignored, so "  Fasting " is both checked and saved
            // as "Fasting".
            rangeName = m_ctrlName.Text.Trim();
            if (!string.IsNullOrEmpty(rangeName))
            {
                // Case-insensitive, so renaming "fasting" to "Fasting" on an existing range skips
                // the uniqueness check.
                bool sameName = (string.Compare(rangeName, m_originalName, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (IsNewRange || !sameName)
                {
                    // Compared against the names captured at load.
                    if (!StringUtils.IsUniqueName(rangeName, m_existingNames))
                    {
                        DoSetError(m_ctrlNameError, ResourceKeyTypes.CommonMessage_NameAlreadyExists);
                        hasError = true;
                    }
                }
            }
            else
            {
                DoSetError(m_ctrlNameError, ResourceKeyTypes.CommonMessage_EnterName);
                hasError = true;
            }

            string errormessage = Program.ResourceLookup(ResourceKeyTypes.EditGlucoseRangeWindow_PleaseSpecifyAValueBetweenStringFormat2, m_minValueText, m_maxValueText);
            // A lower bound is required: with no selected item the min marker shows the
            // between-values message.
            if (m_ctrlMinValue.SelectedItem != null && m_ctrlMinValue.SelectedItem is KeyValuePair<string, double>)
            {
                if (((KeyValuePair<string, double>)m_ctrlMinValue.SelectedItem).Value == 0)
                {
                    minValue = double.NaN;
                    DoSetError(m_ctrlMinValueError, errormessage);
                    hasError = true;
                }
                else
                {
                    minValue = ((KeyValuePair<string, double>)m_ctrlMinValue.SelectedItem).Value;
                    // 401 is the top of the list, so "> 401" leaves no value the range could
                    // contain.
                    if (minValue == 401 && minRangeOperator == MinRangeOperator.GreaterThan)
                    {
                        DoSetError(m_ctrlMinValueError, errormessage);
                        hasError = true;
                    }
                }
            }
            else
            {
                DoSetError(m_ctrlMinValueError, errormessage);
                hasError = true;
            }

            if (m_ctrlMaxValue.SelectedItem != null && m_ctrlMaxValue.SelectedItem is KeyValuePair<string, double>)
            {
                // The "not set" entry gives a NaN max without an error, meaning the range has no
                // upper bound.
                if (((KeyValuePair<string, double>)m_ctrlMaxValue.SelectedItem).Value == 0)
                {
                    maxValue = double.NaN;
                }
                else
                {
                    maxValue = ((KeyValuePair<string, double>)m_ctrlMaxValue.SelectedItem).Value;
                    // 39 is the bottom of the list, so "< 39" leaves no value the range could
                    // contain.
                    if (maxValue == 39 && maxRangeOperator == MaxRangeOperator.LessThan)
                    {
                        DoSetError(m_ctrlMaxValueError, errormessage);
                        hasError = true;
                    }
                }
            }
            else
            {
                DoSetError(m_ctrlMaxValueError, errormessage);
                hasError = true;
            }

            // Strict operators are turned into inclusive whole-number bounds before comparing. For
            // example, > 70 and < 71 give 71 against 70, which is reported as max below min, and
            // >= 70 with <= 70 gives 70 against 70, reported as equal. With a NaN max both
            // comparisons are false, so an open range passes.
            double check_minvalue = minValue;
            double check_maxvalue = maxValue;
            if (minRangeOperator == MinRangeOperator.GreaterThan)
            {
                check_minvalue += 1.0;
            }
            if (maxRangeOperator == MaxRangeOperator.LessThan)
            {
                check_maxvalue -= 1.0;
            }

            if (check_minvalue == check_maxvalue)
            {
                DoSetError(m_ctrlMaxValueError, ResourceKeyTypes.EditGlucoseRangeWindow_RangeValidationMinMaxCannotBeSameMessage);
                hasError = true;
            }
            else if (check_minvalue > check_maxvalue)
            {
                DoSetError(m_ctrlMinValueError, ResourceKeyTypes.EditGlucoseRangeWindow_RangeValidationMaxIsLessThanMinMessage);
                hasError = true;
            }

            if (!hasError)
            {
                try
                {
                    // Built only when all checks passed; a range with errors leaves the previous
                    // m_editedRange in place.
                    m_editedRange = new GlucoseRange(rangeName, minRangeOperator, minValue, maxRangeOperator, maxValue);
                }
                catch (Exception ex)
                {
                    hasError = true;
                    MessageWindow.Show(this, ex.Message);
                }
            }

            return hasError;
        }

        /// <summary>
        /// Each change handler marks the window dirty and refreshes. DoUpdateWindow ignores these
        /// calls while m_doUpdate is off or before loading ends, but the dirty flag is still set.
        /// </summary>
        private void m_ctrlName_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_isDirty = true;
            DoUpdateWindow();
        }

        private void m_ctrlMinRangeOp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_isDirty = true;
            DoUpdateWindow();
        }

        private void m_ctrlMinValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_isDirty = true;
            DoUpdateWindow();
        }

        private void m_ctrlMaxRangeOp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_isDirty = true;
            DoUpdateWindow();
        }

        private void m_ctrlMaxValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_isDirty = true;
            DoUpdateWindow();
        }

        /// <summary>
        /// Opens a single-select picker of predefined ranges below the button. On OK with exactly
        /// one selection, that range becomes the edited range and fills the controls, then the
        /// window revalidates.
        /// </summary>
        private void m_ctrlQuickPick_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(EditGlucoseRangeWindow.TraceTitle);

                List<GlucoseRange> selectedRanges = new List<GlucoseRange>();
                List<GlucoseRange> allRanges = Program.GetPredefinedTargetGlucoseRangeList();
                // Preselects the predefined range that compares equal to the current edited range,
                // if any; otherwise the picker opens with nothing selected.
                GlucoseRange selectedrange = allRanges.Where(item => (item.CompareTo(m_editedRange) == 0)).FirstOrDefault();
                if (selectedrange != null)
                {
                    selectedRanges.Add(selectedrange);
                }

                SelectGlucoseRangesWindow win = new SelectGlucoseRangesWindow();
                win.AllowMultipleSelect = false;
                win.AutoSelectDefault = false;
                win.Owner = this;
                win.SelectedGlucoseRanges = selectedRanges;
                // The picker gets delegates to generate, save and fetch the predefined list, not a
                // fixed list.
                win.DefaultSourceGlucoseRanges = Program.GeneratePredefinedTargetGlucoseRangeList;
                win.SaveSourceGlucoseRanges = Program.SavePredefinedTargetGlucoseRangeList;
                win.FetchSourceGlucoseRanges = Program.GetPredefinedTargetGlucoseRangeList;

                Button button = sender as Button;
                // The button's position inside this window is shifted by the window's screen
                // origin and moved down by the button height. Half the picker's MinWidth is
                // subtracted, so the picker opens below the button, centered on its left edge.
                Point pt = this.PointToScreen(new Point(0, 0));
                Point pos = button.TranslatePoint(new Point(), this);
                pos.Offset(pt.X - (win.MinWidth / 2.0), pt.Y + button.ActualHeight);
                win.WindowStartupLocation = WindowStartupLocation.Manual;
                win.Left = pos.X;
                win.Top = pos.Y;

                bool? result = win.ShowDialog();
                if (result == true)
                {
                    if (win.SelectedGlucoseRanges != null && win.SelectedGlucoseRanges.Count == 1)
                    {
                        string oldName = m_editedRange.Name;
                        m_editedRange = win.SelectedGlucoseRanges[0];
                        // With the name locked, the picked range keeps the current edited name, so
                        // the name box does not change.
                        if (!IsNameEditable)
                        {
                            m_editedRange.Name = oldName;
                        }

                        try
                        {
                            // Updates are off while the controls change and are restored in
                            // finally; the DoUpdateWindow call below then validates once and
                            // rebuilds m_editedRange from the controls.
                            m_doUpdate = false;
                            DoUpdateWindowWithRange(m_editedRange);
                        }
                        finally
                        {
                            m_doUpdate = true;
                        }
                    }
                }

                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
    }
    #endregion
}
