/*
 * Shows a dialog for choosing glucose ranges: one range, or the "All" entry, from a radio list, or
 * several from a checkbox list when multiple selection is on. The caller seeds
 * SelectedGlucoseRanges before showing the window and reads it, with DialogResult, after the
 * window closes. The range source is reached only through three replaceable delegates, which
 * default to Program's methods. UI work goes through a small message queue: FireMessage posts
 * command strings on the Dispatcher to OnPostedMessage, and only while m_isLoaded is true. Save is
 * enabled only when the selection is dirty and, in multiple mode, not empty.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for SelectGlucoseRangesWindow.xaml
    /// </summary>
    public partial class SelectGlucoseRangesWindow : Window
    {

        /// <summary>
        /// Pairs a range with its initial selection flag for list binding. Each list builds its own
        /// instances, so marking an option in one list does not mark it in the other.
        /// </summary>
        private class GlucoseRangeOption
        {
            public String Name { get { return GlucoseRange.Name; } }
            public String DisplayName { get { return GlucoseRange.Display; } }
            /// <summary>
            /// Name and DisplayName read through this property, so it must hold a range while the
            /// option is bound.
            /// </summary>
            public GlucoseRange GlucoseRange { get; set; }
            /// <summary>
            /// Set only in DoUpdateOptionsLists as the starting state. The check handlers never
            /// write it back, and RadioButton_Checked reads it to tell seeded checks from user
            /// clicks.
            /// </summary>
            public Boolean IsSelected { get; set; }

            public GlucoseRangeOption()
            {
                GlucoseRange = new GlucoseRange();
                IsSelected = false;
            }
            public GlucoseRangeOption(GlucoseRange range)
            {
                GlucoseRange = range;
                IsSelected = false;
            }

        }

        /// <summary>
        /// Written to the session log when most handlers are entered.
        /// </summary>
        private const String TraceTitle = "Trace:SelectGlucoseRangesWindow";

        /// <summary>
        /// FireMessage passes this delegate to Dispatcher.BeginInvoke. Window_Initialized attaches
        /// OnPostedMessage to it and Window_Closing detaches it.
        /// </summary>
        private event Action<String, Object> PostMessage;

        /// <summary>
        /// True from late in Window_Loaded until Window_Closing. FireMessage, DoUpdateWindow and
        /// CommandBinding_CanExecute do nothing while it is false.
        /// </summary>
        private Boolean m_isLoaded;
        /// <summary>
        /// Save can execute only while this is true. The check handlers and a radio click set it,
        /// and the DoSetDirtyFlag message posted after load resets it.
        /// </summary>
        private Boolean m_isDirty;

        #region Public Members

        /// <summary>
        /// Set to true once the customize dialog is accepted and the source list saved. Callers can
        /// read it after the window closes, whatever DialogResult is.
        /// </summary>
        public Boolean IsGlucoseRangesModified { get; set; }
        /// <summary>
        /// An empty list stands for "All" in single mode, because choosing the Guid.Empty entry
        /// clears it.
        /// </summary>
        public List<GlucoseRange> SelectedGlucoseRanges { get; set; }
        /// <summary>
        /// When false, the multiple toggle and panel are hidden and the checkbox list is never
        /// filled.
        /// </summary>
        public Boolean AllowMultipleSelect { get; set; }
        /// <summary>
        /// When true, an "All" entry is put first in the single list and is preselected if nothing
        /// else was selected.
        /// </summary>
        public Boolean AutoSelectDefault { get; set; }

        /// <summary>
        /// DefaultSourceGlucoseRanges is only handed on to the manage dialog. The fetch and save
        /// delegates are called directly by this window.
        /// </summary>
        public Func<List<GlucoseRange>> DefaultSourceGlucoseRanges { get; set; }
        public Func<List<GlucoseRange>> FetchSourceGlucoseRanges { get; set; }
        public Action<List<GlucoseRange>> SaveSourceGlucoseRanges { get; set; }

        /// <summary>
        /// Backed by a dependency property that Program owns, so bindings in the window can follow
        /// it. DoUpdateAfterCultureChanged refreshes it.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)this.GetValue(Program.CurrentCultureProperty); }
            set { this.SetValue(Program.CurrentCultureProperty, value); }
        }

        #endregion

        /// <summary>
        /// Every save flag is switched off, so this window persists no size, location or state.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();

        /// <summary>
        /// Handlers are attached before InitializeComponent, which is where WPF raises Initialized
        /// for a XAML-defined window, so Window_Initialized is not missed.
        /// </summary>
        public SelectGlucoseRangesWindow()
        {
            this.IsGlucoseRangesModified = false;
            this.SelectedGlucoseRanges = new List<GlucoseRange>();

            this.AllowMultipleSelect = true;
            this.AutoSelectDefault = true;

            this.DefaultSourceGlucoseRanges = Program.GenerateDefaultGlucoseRangeList;
            this.FetchSourceGlucoseRanges = Program.GetGlucoseRangeFilters;
            this.SaveSourceGlucoseRanges = Program.SaveGlucoseRangeList;

            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            this.Initialized += new System.EventHandler(this.Window_Initialized);
            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);

            this.InitializeComponent();
        }

        /// <summary>
        /// Subscribed in the constructor and removed in Window_Closing. It saves nothing.
        /// </summary>
        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
            //none at this time
        }

        #region Window Events

        /// <summary>
        /// Connecting PostMessage here means messages queued from Loaded onward reach
        /// OnPostedMessage.
        /// </summary>
        private void Window_Initialized(Object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            this.FontSize = Program.ApplicationFontSize;

            PostMessage += this.OnPostedMessage;
        }

        private void Window_Loaded(Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // These events are static on Program and would keep this window reachable, so
                // Window_Closing must remove both handlers.
                Program.CultureChangedEvent += new EventHandler(this.Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(this.Program_DisplayUnitsChangedEvent);

                XObject windowSettings = m_windowSettings.XWindowSettings;

                // Runs while m_isLoaded is still false. When this call checks the multiple toggle,
                // m_ctrlSelectMultiple_Checked therefore keeps SelectedGlucoseRanges instead of
                // clearing it.
                DoUpdateOptionsLists();

                if (!AllowMultipleSelect)
                {
                    m_ctrlSelectMultiple.Visibility = System.Windows.Visibility.Hidden;
                    m_ctrlMultipleSelectPanel.Visibility = System.Windows.Visibility.Hidden;
                }

                // initialize user interface
                DoApplyLanguage();

                // Set only after setup, because FireMessage drops every message before this point.
                m_isLoaded = true;

                // Queued at Render priority, below Normal and DataBind, so it runs after binding
                // work already queued. This undoes any dirty flag set by check events raised while
                // the lists first fill.
                FireMessage(System.Windows.Threading.DispatcherPriority.Render, "DoSetDirtyFlag", false);

                DoUpdateWindow();

            }
            catch (Exception ex)
            {
                // The window cannot work after a failed load, so the error is logged and shown and
                // a close is requested.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                FireMessage("DoSafeClose");
            }
        }

        /// <summary>
        /// Clearing m_isLoaded first stops new messages from being queued and turns CanExecute and
        /// DoUpdateWindow into no-ops during teardown.
        /// </summary>
        private void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            m_isLoaded = false;

            // Removing through new delegate instances works because delegates compare equal when
            // target and method match.
            this.Initialized -= new System.EventHandler(this.Window_Initialized);
            this.Loaded -= new System.Windows.RoutedEventHandler(this.Window_Loaded);
            this.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);

            PostMessage -= this.OnPostedMessage;

            Program.CultureChangedEvent -= new EventHandler(this.Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new EventHandler(this.Program_DisplayUnitsChangedEvent);

            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            m_windowSettings.HostWindow = null;
        }
        #endregion

        #region Messaging

        /// <summary>
        /// Both shorter overloads end in the priority overload, with Normal priority and a null
        /// payload when none is given.
        /// </summary>
        private void FireMessage(String command)
        {
            if (m_isLoaded == true)
            {
                FireMessage(command, null);
            }
        }

        private void FireMessage(String command, Object message)
        {
            if (m_isLoaded == true)
            {
                FireMessage(System.Windows.Threading.DispatcherPriority.Normal, command, message);
            }
        }

        private void FireMessage(System.Windows.Threading.DispatcherPriority priority, String command, Object message)
        {
            // sends message to window using its Dispatcher
            if (m_isLoaded == true)
            {
                // The payload is wrapped in an array so that a null message still arrives as the
                // second argument instead of being read as an empty params array.
                Object[] args = { message };
                this.Dispatcher.BeginInvoke(priority, this.PostMessage, command, args);
            }
        }

        private void OnPostedMessage(String command, Object message)
        {
            try
            {
                switch (command)
                {
                    /* update window */
                    case "DoUpdateWindow": DoUpdateWindow(); break;

                    /* show messages or errors */
                    case "DoShowMessage":
                        MessageWindow.Show(this, message as String, this.Title);
                        break;

                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        break;

                    /* window lifetime */
                    case "DoSafeClose": DoSafeClose((Boolean?)message); break;

                    case "DoUpdateAfterCultureChanged": DoUpdateAfterCultureChanged(); break;
                    case "DoUpdateAfterDisplayUnitsChanged": DoUpdateAfterDisplayUnitsChanged(); break;

                    /* set dirty flag */
                    case "DoSetDirtyFlag":
                        m_isDirty = (Boolean)message;
                        DoUpdateWindow();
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
        /// Owned windows such as the manage dialog are closed first. Setting DialogResult closes a
        /// window shown with ShowDialog, and WPF throws if the window was not shown that way.
        /// </summary>
        private void DoSafeClose(Boolean? result)
        {
            foreach (Window childWindow in this.OwnedWindows)
            {
                childWindow.Close();
            }

            this.DialogResult = result;
            this.Close();
        }

        private void DoUpdateWindow()
        {
            // delegates to command manager; causes all command source to redisplay ...
            // informs commands "there is a request to update everything ...".
            if (m_isLoaded == true)
            {
                // Makes WPF query CommandBinding_CanExecute again, so Save turns on or off after
                // the dirty flag or the selection changes.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region Commanding Event Handlers

        /// <summary>
        /// Close ends the dialog with false and Save with true, both through the queue. Other
        /// commands are left unhandled.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:SelectGlucoseRangesWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);

                    e.Handled = true;
                    FireMessage("DoSafeClose", false);
                    return;
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:SelectGlucoseRangesWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);

                    e.Handled = true;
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

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded == true)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                        return;
                    }

                    else if (e.Command == ApplicationCommands.Save)
                    {
                        // For example, in multiple mode with the flag dirty but no box checked,
                        // Save is off. In single mode with "All" chosen, the selection is empty
                        // and Save is still on.
                        e.CanExecute = (m_isDirty == true && (m_ctrlSelectMultiple.IsChecked != true || SelectedGlucoseRanges.Count > 0));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        private void DoApplyLanguage()
        {
        }

        /// <summary>
        /// Copies the new culture, then runs the language and command refresh.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            this.CurrentCulture = Program.CurrentCulture;
            this.DoApplyLanguage();
            this.DoUpdateWindow();
        }

        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        /// <summary>
        /// Routed through the queue so the refresh runs later on the Dispatcher instead of inside
        /// Program's event call.
        /// </summary>
        private void Program_CultureChangedEvent(Object sender, EventArgs e)
        {
            if (m_isLoaded == true)
            {
                FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        private void Program_DisplayUnitsChangedEvent(Object sender, EventArgs e)
        {
            if (m_isLoaded == true)
            {
                FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }

        /// <summary>
        /// Fetches a fresh list on every call and converts it twice, so the single and multiple
        /// lists hold separate option objects.
        /// </summary>
        private void DoUpdateOptionsLists()
        {
            List<GlucoseRange> filters = FetchSourceGlucoseRanges();

            List<GlucoseRangeOption> singleSelectableOptions = filters.ConvertAll<GlucoseRangeOption>(item => new GlucoseRangeOption(item));
            List<GlucoseRangeOption> multipleSelectableOptions = filters.ConvertAll<GlucoseRangeOption>(item => new GlucoseRangeOption(item));

            if (AutoSelectDefault == true)
            {
                // The "All" entry has Id Guid.Empty, and RadioButton_Checked maps that Id to an
                // empty selection.
                singleSelectableOptions.Insert(0, new GlucoseRangeOption(new GlucoseRange { Id = Guid.Empty, Name = Program.ResourceLookup(ResourceKeyTypes.Common_All) }));
            }

            // Options are matched by Id and unmatched Ids are skipped. With {A, B} selected and a
            // source of {A, C}, only A starts checked. With multiple selection off and more than
            // one range selected, neither branch below marks anything.
            if (SelectedGlucoseRanges.Count > 1 && AllowMultipleSelect == true)
            {
                m_ctrlSelectMultiple.IsChecked = true;

                foreach (GlucoseRange range in SelectedGlucoseRanges)
                {
                    GlucoseRangeOption selected = multipleSelectableOptions.FirstOrDefault(item => item.GlucoseRange.Id == range.Id);
                    if (selected != null)
                    {
                        selected.IsSelected = true;
                    }
                }
            }
            else
            {
                if (SelectedGlucoseRanges.Count == 1)
                {
                    GlucoseRange range = SelectedGlucoseRanges[0];
                    GlucoseRangeOption selected = singleSelectableOptions.FirstOrDefault(item => item.GlucoseRange.Id == range.Id);
                    if (selected != null)
                    {
                        selected.IsSelected = true;
                    }
                }
                else if (singleSelectableOptions.Count > 0 && AutoSelectDefault == true)
                {
                    // Here the list's first option is always the "All" entry inserted above.
                    singleSelectableOptions[0].IsSelected = true;
                }
            }

            // Replacing ItemsSource on every call is what refreshes the lists after customizing.
            m_ctrlSingleSelectOptionsList.ItemsSource = singleSelectableOptions;

            if (AllowMultipleSelect == true)
            {
                m_ctrlMultipleSelectOptionsList.ItemsSource = multipleSelectableOptions;
            }
        }

        #region Single Select Actions

        /// <summary>
        /// Clearing only after load means that switching to multiple mode by hand starts from an
        /// empty selection, while the check made during load keeps the seeded one.
        /// </summary>
        private void m_ctrlSelectMultiple_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                m_ctrlMultipleSelectPanel.Visibility = System.Windows.Visibility.Visible;
                if (m_isLoaded == true)
                {
                    SelectedGlucoseRanges.Clear();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlSelectMultiple_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Only hides the panel. Checkbox choices stay in SelectedGlucoseRanges until a
                // radio is picked, and Save then follows the single-mode rule.
                m_ctrlMultipleSelectPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                Control control = sender as Control;

                // Each control's Tag holds its option object.
                if (control != null && control.Tag is GlucoseRangeOption)
                {
                    GlucoseRangeOption option = control.Tag as GlucoseRangeOption;

                    // A real range replaces the whole selection. The Guid.Empty entry ("All")
                    // empties it.
                    if (option.GlucoseRange.Id != Guid.Empty)
                    {
                        SelectedGlucoseRanges.Clear();
                        SelectedGlucoseRanges.Add(option.GlucoseRange);
                    }
                    else
                    {
                        SelectedGlucoseRanges.Clear();
                    }

                    // In single mode, picking a radio button confirms the dialog at once through
                    // the Save command. No separate OK step is needed. A check seeded from
                    // IsSelected by the OneTime binding does not confirm the dialog.
                    if (option.IsSelected == false)
                    {
                        // The dirty flag is set first so that CanExecute allows Save, which
                        // reaches CommandBinding_Executed and closes with true.
                        m_isDirty = true;
                        ApplicationCommands.Save.Execute(null, this);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }

        }
        #endregion

        #region Multi Select Actions
        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                m_isDirty = true;

                Control control = sender as Control;

                if (control != null && control.Tag is GlucoseRangeOption)
                {
                    GlucoseRangeOption option = control.Tag as GlucoseRangeOption;

                    GlucoseRange range = option.GlucoseRange;

                    // Matching by Id means a repeated Checked event for the same range adds no
                    // duplicate.
                    Int32 pos = SelectedGlucoseRanges.FindIndex(item => item.Id == range.Id);
                    if (pos == -1)
                    {
                        SelectedGlucoseRanges.Add(range);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void CheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                m_isDirty = true;

                Control control = sender as Control;

                if (control != null && control.Tag is GlucoseRangeOption)
                {
                    GlucoseRangeOption option = control.Tag as GlucoseRangeOption;

                    GlucoseRange range = option.GlucoseRange;

                    // Removes the first range with that Id. If none is present, the selection is
                    // unchanged.
                    Int32 pos = SelectedGlucoseRanges.FindIndex(item => item.Id == range.Id);
                    if (pos >= 0)
                    {
                        SelectedGlucoseRanges.RemoveAt(pos);
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        #region Customizing Actions
        private void m_ctrlCustomize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // open the manage dialog and populate it with the current list of glucose ranges
                List<GlucoseRange> rangeList = FetchSourceGlucoseRanges().ToList();

                // The dialog receives a new list holding the same range objects that were fetched.
                ManageGlucoseRangesWindow manageGlucoseRangeDlg = new ManageGlucoseRangesWindow();
                manageGlucoseRangeDlg.Owner = this;
                manageGlucoseRangeDlg.ItemList = rangeList;

                manageGlucoseRangeDlg.DefaultSourceGlucoseRanges = DefaultSourceGlucoseRanges;

                Boolean? result = manageGlucoseRangeDlg.ShowDialog();
                // Only an accepted dialog saves the edited list through SaveSourceGlucoseRanges.
                if (result == true)
                {
                    this.IsGlucoseRangesModified = true;
                    SaveSourceGlucoseRanges(manageGlucoseRangeDlg.ItemList);

                    // Replace the selected ranges with their saved versions and drop deleted ones.
                    List<GlucoseRange> savedRanges = FetchSourceGlucoseRanges();
                    // With {A, B} selected and B deleted in the dialog, the selection becomes the
                    // refetched A alone.
                    List<GlucoseRange> currentSelection = SelectedGlucoseRanges
                        .Select(selectedRange => savedRanges.FirstOrDefault(item => item.Id == selectedRange.Id))
                        .Where(item => item != null)
                        .ToList();
                    SelectedGlucoseRanges.Clear();
                    SelectedGlucoseRanges.AddRange(currentSelection);

                    // Rebuilds both lists from the saved source, with the updated selection
                    // marked.
                    DoUpdateOptionsLists();

                    ProgramContext.Current.AddSessionLogEntry("Source Glucose Range List updated!");
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
        #endregion
    }
}
