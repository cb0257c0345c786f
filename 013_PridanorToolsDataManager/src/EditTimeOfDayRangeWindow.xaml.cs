/*
 * A WPF dialog that edits one time-of-day range (a name, a lower and an upper operator, and start
 * and end times), plus a small WinForms form that shows a folder browser modally. The caller fills
 * Range, ExistingRanges and the flags before showing the dialog. Loaded fills the combo boxes and
 * copies Range into the controls. After that, every control change marks the window dirty and
 * reruns DoUpdateWindow, which validates the input and rebuilds m_editedRange. Save copies
 * m_editedRange back into Range and closes with a true result. Deferred work is queued on the
 * dispatcher as string commands and handled in OnPostedMessage, but only while the window is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
    #region EditTimeOfDayRangeWindow

    /// <summary>
    /// Interaction logic for EditTimeOfDayRangeWindow.xaml
    /// </summary>
    public partial class EditTimeOfDayRangeWindow : Window
    {
        #region Properties

        /// <summary>
        /// When true, the name is always checked for uniqueness and the window starts dirty, so
        /// Save is enabled as soon as the input is valid.
        /// </summary>
        public bool IsNewRange { get; set; }
        /// <summary>
        /// When false, the name box is made read-only in DoUpdateWindowWithRange.
        /// </summary>
        public bool IsNameEditable { get; set; }
        /// <summary>
        /// Input and output of the dialog. Loaded reads it, so it must be set before the window
        /// loads. After a Save it holds m_editedRange.
        /// </summary>
        public TimeOfDayRange Range { get; set; }
        /// <summary>
        /// The shortest Duration that validation accepts for the edited range. The constructor sets
        /// it to 30 minutes.
        /// </summary>
        public TimeSpan MinDuration { get; set; }
        /// <summary>
        /// Only the names are used, and they are copied into m_existingNames once in Loaded, so
        /// later changes to this list are not seen by the uniqueness check.
        /// </summary>
        public List<TimeOfDayRange> ExistingRanges { get; set; }
        /// <summary>
        /// Reads and writes WindowSuffix on m_windowSettings.
        /// </summary>
        public string WindowSettingsSuffix { get { return m_windowSettings.WindowSuffix; } set { m_windowSettings.WindowSuffix = value; } }

        public CultureInfo CurrentCulture
        {
            // The value is kept in the dependency property Program.CurrentCultureProperty.
            // DoUpdateAfterCultureChanged refreshes it from Program.CurrentCulture.
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        #endregion

        #region Non public members

        private const string TraceTitle = "Trace:EditTimeOfDayRangeWindow";

        /// <summary>
        /// All four save flags are turned off in the constructor, and its SaveWindowSettings
        /// handler does nothing.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();
        private List<string> m_existingNames = new List<string>();
        private string m_originalName = String.Empty;
        /// <summary>
        /// The last range built from input that passed validation. Save hands this object to the
        /// caller.
        /// </summary>
        private TimeOfDayRange m_editedRange = new TimeOfDayRange();

        /// <summary>
        /// True from the end of Loaded until Closing. While false, every FireMessage overload and
        /// DoUpdateWindow does nothing.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Set by every control handler. Together with m_hasErrors it decides whether Save can
        /// execute.
        /// </summary>
        private bool m_isDirty;
        private bool m_hasErrors;
        /// <summary>
        /// Set only after the controls are filled in Loaded, so validation never runs against
        /// half-filled combo boxes.
        /// </summary>
        private bool m_doUpdate;
        /// <summary>
        /// Re-entrancy guard: validation itself changes SelectedIndex, which raises the selection
        /// handlers and calls DoUpdateWindow again.
        /// </summary>
        private bool m_inUpdate;

        #endregion

        #region Constructors

        public EditTimeOfDayRangeWindow()
        {
            ExistingRanges = new List<TimeOfDayRange>();
            IsNewRange = true;
            IsNameEditable = true;
            MinDuration = TimeSpan.FromHours(0.5);

            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;
            m_windowSettings.HostWindow = this;
            // All handlers are hooked before InitializeComponent, which raises Initialized for a
            // XAML-defined window, so Window_Initialized is not missed.
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            this.Initialized += new EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);

            InitializeComponent();
        }

        void m_windowSettings_SaveWindowSettings(WindowSettings sender, Pridanor.Common.XObject xWindowSettings)
        {
        }

        #endregion

        #region Window Events

        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            this.FontSize = Program.ApplicationFontSize;

            // The PostMessage handler is attached before Loaded, so commands queued from Loaded
            // onward have a receiver.
            this.PostMessage += new Action<string, object>(OnPostedMessage);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

                XObject xWindowSettings = m_windowSettings.XWindowSettings;

                // configure window for desired s/w & use flow
                m_ctrlMinRangeOp.Items.Add(new KeyValuePair<string, MinRangeOperator>(">=", MinRangeOperator.GreaterThanOrEqual));
                m_ctrlMinRangeOp.Items.Add(new KeyValuePair<string, MinRangeOperator>(">",  MinRangeOperator.GreaterThan));
                m_ctrlMinRangeOp.SelectedIndex = 0;

                m_ctrlMaxRangeOp.Items.Add(new KeyValuePair<string, MaxRangeOperator>("<=", MaxRangeOperator.LessThanOrEqual));
                m_ctrlMaxRangeOp.Items.Add(new KeyValuePair<string, MaxRangeOperator>("<",  MaxRangeOperator.LessThan));
                // The upper bound defaults to "<" (index 1) and the lower bound to ">=" (index 0).
                m_ctrlMaxRangeOp.SelectedIndex = 1;

                string notSet = Program.ResourceLookup(ResourceKeyTypes.Common_NotSet);
                // TimeSpan.MaxValue stands for "not set" throughout this window. It sits at index
                // 0 of both time lists.
                m_ctrlMinValue.Items.Add(new KeyValuePair<string, TimeSpan>(notSet, TimeSpan.MaxValue));

                m_ctrlMaxValue.Items.Add(new KeyValuePair<string, TimeSpan>(notSet, TimeSpan.MaxValue));

                for (int minute = 0; minute < 48; minute++)
                {
                    // DateTime.MinValue.TimeOfDay is zero, so each entry is the loop index times
                    // 30 minutes. For example, index 3 gives 90 minutes, shown as 01:30. The 48
                    // entries run from 00:00 to 23:30 and occupy list positions 1 to 48.
                    TimeSpan time = DateTime.MinValue.TimeOfDay + TimeSpan.FromMinutes(minute * 30);
                    m_ctrlMinValue.Items.Add(new KeyValuePair<string, TimeSpan>(TimeOfDayRange.ConvertToTimeString(time), time));
                    m_ctrlMaxValue.Items.Add(new KeyValuePair<string, TimeSpan>(TimeOfDayRange.ConvertToTimeString(time), time));
                }

                // Kept so that an existing range keeping its own name (ignoring case) is not
                // reported as a duplicate of itself.
                m_originalName = Range.Name;

                foreach (TimeOfDayRange range in ExistingRanges)
                {
                    m_existingNames.Add(range.Name);
                }

                // Hidden until validation builds a range whose SpansMidnight is true.
                m_ctrlSpansMidnight.Visibility = Visibility.Hidden;

                // Runs while m_isLoaded is still false, so the selection handlers raised by
                // filling the controls set m_isDirty but do not validate.
                DoUpdateWindowWithRange(Range);

                DoApplyLanguage();

                m_isLoaded = true;
                m_doUpdate = true;
                if (IsNewRange)
                {
                    m_isDirty = true;
                }
                else
                {
                    // update the window controls, but don't update the dirty flag so the Esc key will not prompt before closing
                    FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
                }

                // First validation pass. It sets m_hasErrors and m_editedRange and requeries the
                // Save command.
                DoUpdateWindow();

            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                // The window is not yet marked loaded here, so this path reports through a plain
                // MessageBox rather than a posted message.
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                FireMessage("DoSafeClose");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // destructor
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Cleared first so that any command already queued or raised during teardown is
            // ignored by FireMessage and DoUpdateWindow.
            m_isLoaded = false;

            // unhook events
            this.Initialized -= new EventHandler(Window_Initialized);
            this.Loaded -= new RoutedEventHandler(Window_Loaded);
            this.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);
            this.PostMessage -= new Action<string, object>(OnPostedMessage);

            // Program's events are static, so detaching them stops them calling into this closed
            // window.
            Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            // Releases the window reference held by the settings object.
            m_windowSettings.HostWindow = null;
        }

        #endregion

        #region Message Passing

        /// <summary>
        /// A private event used as the dispatcher target. Its only subscriber is OnPostedMessage,
        /// which is attached in Window_Initialized and detached in Window_Closing.
        /// </summary>
        private event Action<string, object> PostMessage;

        private void FireMessage(string command)
        {
            if (m_isLoaded)
            {
                FireMessage(command, null);
            }
        }

        private void FireMessage(string command, object message)
        {
            if (m_isLoaded)
            {
                FireMessage(System.Windows.Threading.DispatcherPriority.Normal, command, message);
            }
        }

        private void FireMessage(System.Windows.Threading.DispatcherPriority priority, string command, object message)
        {
            if (m_isLoaded)
            {
                // Queued with BeginInvoke, so the command runs later on the UI thread, after the
                // current handler returns. The array becomes the second argument, so the delegate
                // receives (command, message).
                this.Dispatcher.BeginInvoke(priority, PostMessage, command, new object[] { message });
            }
        }

        /// <summary>
        /// Dispatches queued commands by name. DoSafeClose expects a bool? payload and
        /// DoSetDirtyFlag a bool. Any failure, including an unknown name, is logged and shown
        /// instead of escaping the dispatcher.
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
                        DoSafeClose((bool?)message);
                        break;
                    case "DoSetDirtyFlag":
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
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
            }
        }

        #endregion

        #region Window Update

        /// <summary>
        /// Closes owned windows first, then sets DialogResult. This becomes the ShowDialog return
        /// value: true from Save, false from the Close command.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            // close any owned windows
            foreach (Window window in this.OwnedWindows)
            {
                window.Close();
            }

            this.DialogResult = result;
            this.Close();
        }

        /// <summary>
        /// Reruns validation, unless the window is still loading or a validation is already in
        /// progress. In either case it still asks WPF to requery CanExecute, so Save's enabled
        /// state tracks m_isDirty and m_hasErrors.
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
                            // DoValidateUserInput returns true when at least one error was found.
                            m_hasErrors = DoValidateUserInput();
                        }
                        finally
                        {
                            m_inUpdate = false;
                        }
                    }

                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        #region Command Events

        /// <summary>
        /// Handles the Close and Save commands. Both close through a posted DoSafeClose, so the
        /// close happens after this handler returns.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:EditTimeOfDayRangeWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;

                    FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:EditTimeOfDayRangeWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);

                    // Safe to hand over without further checks, because CanExecute allows Save
                    // only when the last validation found no errors, and m_editedRange is rebuilt
                    // only on a passing validation.
                    Range = m_editedRange;
                    e.Handled = true;
                    FireMessage("DoSafeClose", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Nothing is enabled before Loaded finishes, because CanExecute stays at its default until
        /// m_isLoaded is true.
        /// </summary>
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
                        // Save needs an unsaved change and a clean validation. An unchanged
                        // existing range therefore cannot be saved, while a new one can as soon as
                        // it validates.
                        e.CanExecute = m_isDirty && !m_hasErrors;
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        #region Language, Culture and DisplayUnits

        /// <summary>
        /// Applies localized text for the title and the spans-midnight notice. It is called from
        /// Loaded and again after each culture change.
        /// </summary>
        private void DoApplyLanguage()
        {
            this.Title = Program.ResourceLookup(ResourceKeyTypes.EditTimeOfDayRangeWindow_Title);

            m_ctrlSpansMidnight.Text = Program.ResourceLookup(ResourceKeyTypes.EditTimeOfDayRangeWindow_SpansMidnight);
        }

        /// <summary>
        /// Runs through a posted message, so the culture update happens on the dispatcher after
        /// Program raises its event.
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

        #endregion

        #region Event Handlers

        /// <summary>
        /// Program's events are only turned into queued messages here. The actual work runs later
        /// in OnPostedMessage.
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

        #endregion

        #region Window Update

        /// <summary>
        /// Copies a range into the controls. Operators map to fixed indices: index 0 is "&gt;=" or
        /// "&lt;=", anything else selects index 1.
        /// </summary>
        private void DoUpdateWindowWithRange(TimeOfDayRange range)
        {
            // Name
            m_ctrlName.Text = range.Name;
            m_ctrlName.IsReadOnly = IsNameEditable ? false : true;

            // Min Value
            m_ctrlMinRangeOp.SelectedIndex = (range.MinOperator == MinRangeOperator.GreaterThanOrEqual) ? 0 : 1;

            // Max Value
            m_ctrlMaxRangeOp.SelectedIndex = (range.MaxOperator == MaxRangeOperator.LessThanOrEqual) ? 0 : 1;

            // if using default entire day range, then show default values
            if ((range.MinTime == TimeSpan.MaxValue) && (range.MaxTime == TimeSpan.MaxValue))
            {
                // Index k (from 1) holds (k-1)*30 minutes, so 25 is 720 minutes, 12:00. It is
                // selected in both boxes when neither bound is set.
                m_ctrlMinValue.SelectedIndex = 25;
                m_ctrlMaxValue.SelectedIndex = 25;
            }
            else
            {
                // Min Value
                if (range.MinTime == TimeSpan.MaxValue)
                {
                    m_ctrlMinValue.SelectedIndex = 0;
                }
                else
                {
                    // Times are written as text. When no list item ends up selected, validation
                    // falls back to parsing this text.
                    m_ctrlMinValue.Text = TimeOfDayRange.ConvertToTimeString(range.MinTime);
                }

                // Max Value
                if (range.MaxTime == TimeSpan.MaxValue)
                {
                    m_ctrlMaxValue.SelectedIndex = 0;
                }
                else
                {
                    m_ctrlMaxValue.Text = TimeOfDayRange.ConvertToTimeString(range.MaxTime);
                }
            }
        }

        private void DoSetError(Border borderControl, ResourceKeyTypes resourceKey)
        {
            DoSetError(borderControl, Program.ResourceLookup(resourceKey));
        }

        /// <summary>
        /// An empty or null message clears the red border and tooltip. Any other text marks the
        /// border red and shows the text as its tooltip.
        /// </summary>
        private void DoSetError(Border borderControl, string error)
        {
            if (String.IsNullOrEmpty(error))
            {
                borderControl.BorderBrush = System.Windows.Media.Brushes.Transparent;
                borderControl.ToolTip = null;
            }
            else
            {
                borderControl.BorderBrush = System.Windows.Media.Brushes.Red;
                borderControl.ToolTip = error;
            }
        }

        /// <summary>
        /// Checks the name and both bounds. On success it builds m_editedRange and shows the
        /// spans-midnight notice when needed. It returns true if any error was found, and each
        /// error is attached to its field's border.
        /// </summary>
        private bool DoValidateUserInput()
        {
            bool hasErrors = false;

            // All error markers are cleared first, so only the problems found in this pass remain
            // visible.
            DoSetError(m_ctrlMinValueError, String.Empty);
            DoSetError(m_ctrlMaxValueError, String.Empty);
            DoSetError(m_ctrlNameError, String.Empty);
            m_ctrlSpansMidnight.Visibility = Visibility.Hidden;

            // Start as "not set". A bound stays at MaxValue when its box is empty, or when the
            // not-set item is chosen.
            TimeSpan minValue = TimeSpan.MaxValue;
            TimeSpan maxValue = TimeSpan.MaxValue;

            string name = String.Empty;

            // Both operator boxes always have a selection, because Loaded selects an index before
            // validation can run.
            MinRangeOperator minOperator = ((KeyValuePair<string, MinRangeOperator>)m_ctrlMinRangeOp.SelectedItem).Value;
            MaxRangeOperator maxOperator = ((KeyValuePair<string, MaxRangeOperator>)m_ctrlMaxRangeOp.SelectedItem).Value;

            name = m_ctrlName.Text.Trim();

            if (!String.IsNullOrEmpty(name))
            {
                bool nameIsTheSame = (String.Compare(name, m_originalName, StringComparison.InvariantCultureIgnoreCase) == 0);

                // A duplicate name is an error for a new range, or for an existing range that was
                // renamed.
                if ((IsNewRange || !nameIsTheSame) && !StringUtils.IsUniqueName(name, m_existingNames))
                {
                    DoSetError(m_ctrlNameError, ResourceKeyTypes.CommonMessage_NameAlreadyExists);
                    hasErrors = true;
                }
            }
            else
            {
                DoSetError(m_ctrlNameError, ResourceKeyTypes.CommonMessage_EnterName);
                hasErrors = true;
            }

            // A selected list item wins over typed text. Free text is parsed only when nothing
            // from the list is selected.
            if (m_ctrlMinValue.SelectedItem != null && m_ctrlMinValue.SelectedItem is KeyValuePair<string, TimeSpan>)
            {
                // user selected from combo box
                KeyValuePair<string, TimeSpan> sendItem = (KeyValuePair<string, TimeSpan>)m_ctrlMinValue.SelectedItem;
                minValue = sendItem.Value;
            }
            else
            {
                // user entered text, verify desired format
                string text = m_ctrlMinValue.Text.Trim();
                if (!String.IsNullOrEmpty(text))
                {
                    try
                    {
                        // DateTime.Parse uses the current culture. Its exception message becomes
                        // the field's error tooltip.
                        DateTime value = DateTime.Parse(text);
                        // Rounds the time to whole minutes, half away from zero. For example,
                        // 10:15:40 is 615.67 minutes, which becomes 616, or 10:16.
                        minValue = TimeSpan.FromMinutes((double)Math.Round(value.TimeOfDay.TotalMinutes, MidpointRounding.AwayFromZero));
                    }
                    catch (Exception ex)
                    {
                        DoSetError(m_ctrlMinValueError, ex.Message);
                        hasErrors = true;
                    }
                }
                else
                {
                    // Empty text selects the not-set item. This raises SelectionChanged, and
                    // m_inUpdate stops that from starting a nested validation.
                    m_ctrlMinValue.SelectedIndex = 0;
                }
            }

            if (m_ctrlMaxValue.SelectedItem != null && m_ctrlMaxValue.SelectedItem is KeyValuePair<string, TimeSpan>)
            {
                // user selected from combo box
                maxValue = ((KeyValuePair<string, TimeSpan>)m_ctrlMaxValue.SelectedItem).Value;
            }
            else
            {
                // user entered text, verify desired format
                string text = m_ctrlMaxValue.Text.Trim();
                if (!String.IsNullOrEmpty(text))
                {
                    try
                    {
                        DateTime value = DateTime.Parse(text);
                        maxValue = TimeSpan.FromMinutes((double)Math.Round(value.TimeOfDay.TotalMinutes, MidpointRounding.AwayFromZero));
                        // A typed end time of 00:00 becomes TimeOfDayRange.Midnight. Only the
                        // typed path does this: choosing the 00:00 list item keeps TimeSpan.Zero.
                        if (maxValue == TimeSpan.Zero)
                        {
                            maxValue = TimeOfDayRange.Midnight;
                        }
                    }
                    catch (Exception ex)
                    {
                        DoSetError(m_ctrlMaxValueError, ex.Message);
                        hasErrors = true;
                    }
                }
                else
                {
                    m_ctrlMaxValue.SelectedIndex = 0;
                }
            }

            // Also true when both bounds are not set, because MaxValue equals MaxValue.
            if (minValue == maxValue)
            {
                DoSetError(m_ctrlMaxValueError, ResourceKeyTypes.EditTimeOfDayRangeWindow_StartEndValuesCanNotBeTheSame);
                hasErrors = true;
            }

            // validate min duration
            if (!hasErrors)
            {
                TimeOfDayRange valRange = new TimeOfDayRange(name, minOperator, minValue, maxOperator, maxValue);
                // Checked only when no other error was found. With the default 30 minutes, a 09:00
                // to 09:15 range fails here.
                if (valRange.Duration < MinDuration)
                {
                    // The message format receives the minimum duration in hours, for example 0.5.
                    DoSetError(m_ctrlMaxValueError, Program.ResourceLookup(ResourceKeyTypes.EditTimeOfDayRangeWindow_RequiresMinDurationFormatString1, MinDuration.TotalHours));
                    hasErrors = true;
                }
            }

            if (!hasErrors)
            {
                // all values have been validated by here, so we can create the range object
                //   NOTE: if any validator below throws, we can't add the new range to the list
                try
                {
                    // Built a second time so that a constructor exception is shown as a message,
                    // and m_editedRange keeps its last valid value.
                    m_editedRange = new TimeOfDayRange(name, minOperator, minValue, maxOperator, maxValue);

                    if (m_editedRange.SpansMidnight)
                    {
                        m_ctrlSpansMidnight.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    hasErrors = true;

                    FireMessage("DoShowMessage", ex.Message);
                }
            }

            return hasErrors;
        }

        #endregion

        #region Control Events

        #region Controls

        /// <summary>
        /// Every edit marks the window dirty and revalidates. Validation skips this until Loaded
        /// completes.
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
        /// Typing in an editable combo box does not change its selection, so key releases are what
        /// revalidate free-text times.
        /// </summary>
        private void m_ctrlMinValue_KeyUp(object sender, KeyEventArgs e)
        {
            m_isDirty = true;
            DoUpdateWindow();
        }

        private void m_ctrlMaxValue_KeyUp(object sender, KeyEventArgs e)
        {
            m_isDirty = true;
            DoUpdateWindow();
        }
        #endregion

        #endregion
    }

    #endregion

    #region WinFormHelper_FolderBrowser

    //
    // This class is a wrapper for System.Windows.Forms.FolderBrowserDialog allowing it
    //  to be presented modally in a WPF application
    //
    public class WinFormHelper_FolderBrowser : System.Windows.Forms.Form
    {
        #region Properties

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Configured by the caller before showing this form. Its result and selected path are read
        /// afterwards.
        /// </summary>
        public System.Windows.Forms.FolderBrowserDialog FolderBrowser = new System.Windows.Forms.FolderBrowserDialog();

        #endregion

        #region Constructors

        public WinFormHelper_FolderBrowser()
        {
            InitializeComponent();

            // The dialog opens from Load, so it appears once this host form is shown.
            this.Load += new System.EventHandler(this.OnAfterFormLoaded);
        }
        #endregion

        #region Public Methods

        private void OnAfterFormLoaded(object sender, EventArgs e)
        {
            // Assigning DialogResult closes a modally shown form and returns the browser's result
            // to the caller.
            this.DialogResult = FolderBrowser.ShowDialog(this);
        }

        #endregion

        #region Designer

        /// <summary>
        /// Disposes the designer components container when it exists, then lets the base Form
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A tiny 108 by 16 host that is hidden from the taskbar and centered on its parent. It
        /// only exists to own the folder dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(108, 16);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WinFormHelper_FolderBrowser";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        #endregion
    }

    #endregion
}
