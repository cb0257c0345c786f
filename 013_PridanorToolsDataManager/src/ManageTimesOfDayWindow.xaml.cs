/*
 * Lets the user maintain a list of TimeOfDayRange items shown in a DataGrid: adding, editing and
 * copying through EditTimeOfDayRangeWindow, deleting, appending the generated defaults and
 * resetting to them. The owner supplies ItemList before the window loads and reads it back
 * afterwards; Save closes the dialog with DialogResult true and Close with false. Commands such as
 * closing, showing errors and reacting to culture changes are posted as strings through
 * FireMessage onto the dispatcher and carried out later by OnPostedMessage. Each change to the
 * list sets m_isDirty, which is what enables Save, and DoUpdateWindow recomputes the button states
 * from the selection and a limit of 100 items.
 */
namespace Pridanor.Tools.DataManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Pridanor.Client.Common;
    using Pridanor.Common;
    using Pridanor.Common.Data;
    using Pridanor.Tools.DataManager;

    /// <summary>
    /// Interaction logic for ManageTimesOfDayWindow.xaml
    /// </summary>
    public partial class ManageTimesOfDayWindow : Window
    {
        /// <summary>
        /// Text written to the session log at the start of the handlers, so the log shows which
        /// window handled each event.
        /// </summary>
        private const string TraceTitle = "Trace:ManageTimesOfDayWindow";

        /// <summary>
        /// FireMessage hands this event to Dispatcher.BeginInvoke; OnPostedMessage is subscribed to
        /// it in Window_Initialized and removed in Window_Closing.
        /// </summary>
        private event Action<string, object> PostMessage;
        /// <summary>
        /// True from the end of a successful load until closing begins; while false, FireMessage
        /// drops messages, DoUpdateWindow does nothing and CanExecute leaves both commands
        /// disabled.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Set by new, edit, copy, delete, add defaults and reset, and cleared once after loading
        /// through DoSetDirtyFlag; CommandBinding_CanExecute enables Save only while it is true.
        /// </summary>
        private bool m_isDirty;
        /// <summary>
        /// DoUpdateWindow touches the buttons only when this is true, and it stays false until
        /// Window_Loaded has filled the grid.
        /// </summary>
        private bool m_doUpdate;
        /// <summary>
        /// Guard that stops DoUpdateWindow from running again inside itself if setting a button
        /// state leads back into an update.
        /// </summary>
        private bool m_inUpdate;
        /// <summary>
        /// Settings helper for this window; the constructor turns off saving of its size, location
        /// and minimized or maximized state.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();

        /// <summary>
        /// Ranges being edited. It must be set before the window loads, because DoUpdateWindow
        /// reads its Count. New, edit, copy and add defaults change this list in place, while
        /// delete and reset assign a new list, so the owner has to read the property after the
        /// dialog closes rather than rely on the list it passed in.
        /// </summary>
        public List<TimeOfDayRange> ItemList { get; set; }

        /// <summary>
        /// Stored in the shared Program.CurrentCultureProperty dependency property, so assigning it
        /// in DoUpdateAfterCultureChanged notifies anything bound to that property.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ManageTimesOfDayWindow()
        {
            // None of the window's size, location or state is persisted for this dialog.
            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;

            m_windowSettings.HostWindow = this;
            // Removed again in Window_Closing together with HostWindow, so the helper no longer
            // refers to the window after it closes.
            m_windowSettings.SaveWindowSettings += m_windowSettings_SaveWindowSettings;

            // Attached before InitializeComponent because WPF raises Initialized while the XAML is
            // being loaded; attaching afterwards would miss it.
            this.Closing += Window_Closing;
            this.Initialized += Window_Initialized;
            this.Loaded += Window_Loaded;

            this.InitializeComponent();
        }

        /// <summary>
        /// Handle adding string data to the saved window settings while saving.
        /// </summary>
        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }

        /// <summary>
        /// Handle window initialized.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            this.FontSize = Program.ApplicationFontSize;
            // Subscribing here, before Loaded, means the messages posted from Window_Loaded
            // already have a handler when the dispatcher runs them.
            this.PostMessage += OnPostedMessage;
        }

        /// <summary>
        /// Handle window loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // These are events on the Program type rather than on this window, so
                // Window_Closing removes the handlers again; otherwise Program would keep calling
                // into the closed window.
                Program.CultureChangedEvent += Program_CultureChangedEvent;
                Program.DisplayUnitsChangedEvent += Program_DisplayUnitsChangedEvent;

                XObject xWindowSettings = m_windowSettings.XWindowSettings;

                // Headers and title are localized before the grid is filled, so the first display
                // already shows the current language.
                this.DoApplyLanguage();
                this.DoUpdateItemsGrid();

                // From here on FireMessage and DoUpdateWindow are active; a culture or display
                // units change raised before this line is ignored by the handlers subscribed
                // above, because they check this flag.
                m_isLoaded = true;
                m_doUpdate = true;
                // Render priority is lower than Normal and DataBind, so this runs after the work
                // queued during loading and the initial binding, leaving the window clean with
                // Save disabled.
                this.FireMessage(DispatcherPriority.Render, "DoSetDirtyFlag", false);
                // Runs once immediately so the buttons match the empty selection without waiting
                // for the posted dirty flag.
                this.DoUpdateWindow();
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log synchronously, while the user sees only
                // its message.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                // FireMessage posts only while m_isLoaded is true, so this close request is queued
                // only when the failure happened after the flag was set.
                this.FireMessage("DoSafeClose");
            }
        }

        /// <summary>
        /// Handle window closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            // Cleared first, so from now on nothing new is posted and DoUpdateWindow and
            // CanExecute do nothing while the window closes.
            m_isLoaded = false;

            // Each subscription made in the constructor, Window_Initialized and Window_Loaded is
            // undone here.
            this.Initialized -= Window_Initialized;
            this.Loaded -= Window_Loaded;
            this.Closing -= Window_Closing;
            this.PostMessage -= OnPostedMessage;
            Program.CultureChangedEvent -= Program_CultureChangedEvent;
            Program.DisplayUnitsChangedEvent -= Program_DisplayUnitsChangedEvent;

            m_windowSettings.SaveWindowSettings -= m_windowSettings_SaveWindowSettings;
            m_windowSettings.HostWindow = null;
        }

        /// <summary>
        /// Post a message to this form instance.
        /// </summary>
        private void FireMessage(string command)
        {
            // Shorthand for a command without argument; the null message becomes a null
            // DialogResult when the command is DoSafeClose.
            if (m_isLoaded)
            {
                this.FireMessage(command, null);
            }
        }

        /// <summary>
        /// Post a message to this form instance (with a parameter).
        /// </summary>
        private void FireMessage(string command, object message)
        {
            // Posts at Normal priority.
            if (m_isLoaded)
            {
                this.FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        /// <summary>
        /// Post a message to this form instance (with a parameter).
        /// </summary>
        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            if (m_isLoaded)
            {
                // BeginInvoke returns at once; PostMessage runs later on this window's dispatcher
                // with command and message as its two arguments, after the current handler has
                // finished.
                this.Dispatcher.BeginInvoke(priority, this.PostMessage, command, new object[] { message });
            }
        }

        /// <summary>
        /// Handle message posted to this form instance (with a parameter).
        /// </summary>
        private void OnPostedMessage(string command, object message)
        {
            // Any exception from a command, including the one thrown for an unknown string, is
            // logged and shown in a MessageBox instead of leaving the dispatcher callback.
            try
            {
                switch (command)
                {
                    case "DoUpdateWindow":
                        this.DoUpdateWindow();
                        break;

                    case "DoShowMessage":
                        MessageWindow.Show(this, message as string, this.Title);
                        break;

                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        break;

                    case "DoSafeClose":
                        // Save posts true, Close posts false, and a parameterless post gives null;
                        // "as bool?" turns any other argument into null.
                        this.DoSafeClose(message as bool?);
                        break;

                    case "DoUpdateAfterCultureChanged":
                        this.DoUpdateAfterCultureChanged();
                        break;

                    case "DoUpdateAfterDisplayUnitsChanged":
                        this.DoUpdateAfterDisplayUnitsChanged();
                        break;

                    case "DoSetDirtyFlag":
                        // Unboxes a bool; Window_Loaded posts false here so the window starts
                        // clean, and the update refreshes Save.
                        m_isDirty = (bool)message;
                        this.DoUpdateWindow();
                        break;

                    default:
                        // A new command string needs its own case here; otherwise this throw
                        // reaches the catch below and the user sees an error.
                        throw new PridaNorException("Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
            }
        }

        /// <summary>
        /// Safely close the window.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            // Owned windows, such as an open EditTimeOfDayRangeWindow, are closed first so none
            // stays open after this one.
            foreach (Window ownedWindow in OwnedWindows)
            {
                ownedWindow.Close();
            }

            // The owner's ShowDialog call returns this value: true after Save, false after Close.
            this.DialogResult = result;
            this.Close();
        }

        /// <summary>
        /// Update the window.
        /// </summary>
        private void DoUpdateWindow()
        {
            try
            {
                if (m_isLoaded)
                {
                    // m_doUpdate holds updates back until loading is done, and m_inUpdate prevents
                    // nested runs.
                    if (m_doUpdate && !m_inUpdate)
                    {
                        m_inUpdate = true;
                        try
                        {
                            bool canAdd = true;
                            bool canEdit = false;
                            bool canDelete = false;
                            bool canCopy = false;
                            bool canAddDefault = true;
                            // Example: one selected row enables edit, delete and copy; three
                            // selected rows enable only delete; with no selection only new and add
                            // default stay enabled.
                            if (m_ctrlItemsGrid.SelectedItems.Count == 1)
                            {
                                canEdit = true;
                                canDelete = true;
                                canCopy = true;
                            }
                            else if (m_ctrlItemsGrid.SelectedItems.Count > 1)
                            {
                                canDelete = true;
                            }

                            // At 100 or more ranges every button that adds a range is off: new,
                            // copy and add default, while edit and delete still follow the
                            // selection.
                            if (ItemList.Count >= 100)
                            {
                                canAdd = false;
                                canCopy = false;
                                canAddDefault = false;
                            }

                            m_ctrlNew.IsEnabled = canAdd;
                            m_ctrlEdit.IsEnabled = canEdit;
                            m_ctrlDelete.IsEnabled = canDelete;
                            m_ctrlCopy.IsEnabled = canCopy;
                            m_ctrlAddDefault.IsEnabled = canAddDefault;
                        }
                        finally
                        {
                            // Reset in finally so an exception while setting the buttons cannot
                            // leave the guard stuck and block all later updates.
                            m_inUpdate = false;
                        }
                    }

                    // Makes WPF re-run CanExecute, which picks up the current m_isDirty for Save;
                    // this runs even when the button update itself was skipped.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                // The error is shown through a posted message, so the box appears after this
                // handler returns, and only while the window is loaded.
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle CommandBinding_Executed events.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Neither command acts directly; each posts DoSafeClose so the window closes after
                // command routing has completed.
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry(string.Format("{0}: CommandBinding={1}", TraceTitle, (e.Command as RoutedUICommand).Name));
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry(string.Format("{0}: CommandBinding={1}", TraceTitle, (e.Command as RoutedUICommand).Name));
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle CommandBinding_CanExecute events.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Before loading and once closing starts, CanExecute keeps its default of false,
                // so both commands are disabled.
                if (m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        // Save is enabled only after a change has been made in this window.
                        e.CanExecute = m_isDirty;
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Apply loaded culture language.
        /// </summary>
        private void DoApplyLanguage()
        {
            // Columns are addressed by position, so the XAML must define at least three columns in
            // the order Id, Name, Display.
            this.Title = Program.ResourceLookup(ResourceKeyTypes.ManageTimesOfTheDayWindow_Title);

            this.m_ctrlItemsGrid.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Id);
            this.m_ctrlItemsGrid.Columns[1].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Name);
            this.m_ctrlItemsGrid.Columns[2].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Display);
        }

        /// <summary>
        /// Update window after culture changed event.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            // The culture property is updated before the labels are reapplied, then the buttons
            // and commands are refreshed.
            this.CurrentCulture = Program.CurrentCulture;
            this.DoApplyLanguage();
            this.DoUpdateWindow();
        }

        /// <summary>
        /// Update window after display units changed event.
        /// </summary>
        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        /// <summary>
        /// Handle culture changed events.
        /// </summary>
        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                // Posting rather than updating here moves the work onto the window's dispatcher,
                // after the event has finished.
                this.FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        /// <summary>
        /// Handle display units changed events.
        /// </summary>
        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                this.FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }

        /// <summary>
        /// Update the grid content.
        /// </summary>
        private void DoUpdateItemsGrid()
        {
            // List does not raise change notifications, so the grid is refreshed by resetting
            // ItemsSource; the user's current sort is captured first so it can be put back
            // afterwards.
            ICollectionView view = CollectionViewSource.GetDefaultView(m_ctrlItemsGrid.ItemsSource);
            SortDescriptionCollection items = new SortDescriptionCollection();
            if ((view != null) && (view.SortDescriptions.Count > 0))
            {
                foreach (SortDescription sort in view.SortDescriptions)
                {
                    // Copies are taken before ItemsSource changes and restored afterwards.
                    items.Add(new SortDescription(sort.PropertyName, sort.Direction));
                }
            }

            // Setting null first forces the grid to rebuild its rows even when ItemList is the
            // same list object as before.
            m_ctrlItemsGrid.ItemsSource = null;
            m_ctrlItemsGrid.ItemsSource = this.ItemList;
            view = CollectionViewSource.GetDefaultView(m_ctrlItemsGrid.ItemsSource);

            if (view != null)
            {
                // Cleared before restoring so no sort description is added twice.
                view.SortDescriptions.Clear();

                foreach (SortDescription sort in items)
                {
                    view.SortDescriptions.Add(sort);
                    // Finds the column whose binding path equals the sort property so its header
                    // shows the sort arrow again; First throws when no column matches, so sortable
                    // columns must be bound columns whose binding path is the property name.
                    DataGridColumn column = m_ctrlItemsGrid.Columns.First(gridColumn => ((gridColumn as DataGridBoundColumn).Binding as Binding).Path.Path == sort.PropertyName);
                    column.SortDirection = sort.Direction;
                }
            }
        }

        /// <summary>
        /// Item a specific Id in the Data Grid
        /// </summary>
        private void DoSelectItemInGrid(Guid selectedId)
        {
            TimeOfDayRange range = null;
            // Guid.Empty, or an Id not found in ItemList, selects nothing.
            if (selectedId != Guid.Empty)
            {
                range = ItemList.FirstOrDefault(item => item.Id == selectedId);
                if (range != null)
                {
                    // The cast to object picks the overload that selects by item.
                    this.DoSelectItemInGrid((object)range);
                }
            }
        }

        /// <summary>
        /// Item a specific item in the Data Grid
        /// </summary>
        private void DoSelectItemInGrid(object selectedItem)
        {
            if (m_ctrlItemsGrid.Items.Count > 0)
            {
                // Both scrolls are queued at Background priority, after the grid has regenerated
                // its rows; the jump to the first row runs first and the scroll to the selected
                // item second, so the final position shows that item.
                this.Dispatcher.BeginInvoke(new Action<object>(item => m_ctrlItemsGrid.ScrollIntoViewBestEffort(item)), DispatcherPriority.Background, m_ctrlItemsGrid.Items[0]);
                if (selectedItem != null && m_ctrlItemsGrid.Items.IndexOf(selectedItem) >= 0)
                {
                    m_ctrlItemsGrid.SelectedItem = selectedItem;
                    this.Dispatcher.BeginInvoke(new Action<object>(item => m_ctrlItemsGrid.ScrollIntoViewBestEffort(item)), DispatcherPriority.Background, selectedItem);
                }
            }
        }

        /// <summary>
        /// Item a specific item in the Data Grid
        /// </summary>
        private void DoSelectItemInGrid(int itemIndex)
        {
            if (m_ctrlItemsGrid.Items.Count > 0)
            {
                this.Dispatcher.BeginInvoke(new Action<object>(item => m_ctrlItemsGrid.ScrollIntoViewBestEffort(item)), DispatcherPriority.Background, m_ctrlItemsGrid.Items[0]);
                // An index past the end is clamped to the last row. Example: with 3 rows left
                // after a delete, index 3 becomes 2; a negative index selects nothing.
                if (itemIndex >= 0 && itemIndex >= m_ctrlItemsGrid.Items.Count)
                {
                    itemIndex = m_ctrlItemsGrid.Items.Count - 1;
                }

                if (itemIndex >= 0 && itemIndex < m_ctrlItemsGrid.Items.Count)
                {
                    m_ctrlItemsGrid.SelectedIndex = itemIndex;
                    this.Dispatcher.BeginInvoke(new Action<object>(item => m_ctrlItemsGrid.ScrollIntoViewBestEffort(item)), DispatcherPriority.Background, m_ctrlItemsGrid.Items[itemIndex]);
                }
            }
        }

        /// <summary>
        /// Handle the new action.
        /// </summary>
        private void DoHandleNew()
        {
            EditTimeOfDayRangeWindow editWindow = new EditTimeOfDayRangeWindow();
            editWindow.Owner = this;
            editWindow.IsNewRange = true;
            editWindow.IsNameEditable = true;
            editWindow.ExistingRanges = this.ItemList;
            editWindow.Range = new TimeOfDayRange { Name = string.Empty };
            bool? result = editWindow.ShowDialog();
            // ShowDialog returns false or null when cancelled; only true adds the range, rebinds
            // the grid and selects the new row by its Id.
            if (result ?? false)
            {
                m_isDirty = true;
                ItemList.Add(editWindow.Range);
                this.DoUpdateItemsGrid();
                this.DoSelectItemInGrid(editWindow.Range.Id);
            }

            // Runs whether or not the dialog was accepted, so the buttons are refreshed after the
            // modal dialog.
            this.DoUpdateWindow();
        }

        /// <summary>
        /// Handle the edit action.
        /// </summary>
        private void DoHandleEdit()
        {
            if (m_ctrlItemsGrid.SelectedItems.Count == 1)
            {
                TimeOfDayRange item = m_ctrlItemsGrid.SelectedItems[0] as TimeOfDayRange;
                if (item != null)
                {
                    // The default nighttime range, recognised by its fixed Id, gets a read-only
                    // name; every other range's name stays editable.
                    bool editingRestoredDay = item.Id != TimeOfDayRange.DefaultNighttimeRangeId;
                    bool editingNighttime = item.Id == TimeOfDayRange.DefaultNighttimeRangeId;

                    EditTimeOfDayRangeWindow editWindow = new EditTimeOfDayRangeWindow();
                    editWindow.Owner = this;
                    editWindow.IsNewRange = false;
                    editWindow.IsNameEditable = editingRestoredDay;
                    editWindow.ExistingRanges = this.ItemList;
                    editWindow.Range = item;
                    bool? result = editWindow.ShowDialog();
                    if (result ?? false)
                    {
                        m_isDirty = true;
                        // The index comes from the original object, so the edited result goes back
                        // into the same position.
                        int index = ItemList.IndexOf(item);
                        TimeOfDayRange badge = editWindow.Range;
                        // For the nighttime range the fixed Id and the localized nighttime name
                        // are put back, whatever the dialog returned.
                        if (editingNighttime)
                        {
                            badge.Id = item.Id;
                            if (item.Id == TimeOfDayRange.DefaultNighttimeRangeId)
                            {
                                badge.Name = Program.ResourceLookup(ResourceKeyTypes.Common_Nighttime);
                            }
                        }

                        // Replacing in place keeps the list order; the grid is then rebound and
                        // the edited range selected again by Id.
                        ItemList[index] = badge;
                        this.DoUpdateItemsGrid();
                        this.DoSelectItemInGrid(badge.Id);
                    }

                    this.DoUpdateWindow();
                }
            }
        }

        /// <summary>
        /// Create a copy of the range and add it to the list.
        /// </summary>
        private void DoHandleCopy()
        {
            if (m_ctrlItemsGrid.SelectedItems.Count == 1)
            {
                TimeOfDayRange item = m_ctrlItemsGrid.SelectedItems[0] as TimeOfDayRange;
                if (item != null)
                {
                    // Names are collected before the copy is added, so the copy's name is made
                    // unique against all existing ranges.
                    IEnumerable<string> names = ItemList.Select(existing => existing.Name);

                    TimeOfDayRange range = item.Clone() as TimeOfDayRange;
                    // A fresh Guid keeps the copy's Id distinct from the original's, so selecting
                    // by Id afterwards finds the copy.
                    range.Id = Guid.NewGuid();
                    range.Name = StringUtils.UniqueCopyOfName(range.Name, names.ToArray());

                    EditTimeOfDayRangeWindow editWindow = new EditTimeOfDayRangeWindow();
                    editWindow.Owner = this;
                    editWindow.IsNewRange = true;
                    editWindow.IsNameEditable = true;
                    editWindow.ExistingRanges = this.ItemList;
                    editWindow.Range = range;
                    // The copy is offered as a new range; cancelling discards it and leaves
                    // ItemList unchanged.
                    bool? result = editWindow.ShowDialog();
                    if (result ?? false)
                    {
                        m_isDirty = true;
                        ItemList.Add(editWindow.Range);
                        this.DoUpdateItemsGrid();
                        this.DoSelectItemInGrid(editWindow.Range.Id);
                    }

                    this.DoUpdateWindow();
                }
            }
        }

        /// <summary>
        /// Handle the delete action.
        /// </summary>
        private void DoHandleDelete()
        {
            if (m_ctrlItemsGrid.SelectedItems.Count > 0)
            {
                string message;
                if (m_ctrlItemsGrid.SelectedItems.Count == 1)
                {
                    var item = m_ctrlItemsGrid.SelectedItems[0] as TimeOfDayRange;
                    // A single selection names the item in the prompt; several selections show
                    // their count instead.
                    message = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmationDeleteSelectedItemFormatString1, item.Name);
                }
                else
                {
                    message = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmationDeleteMultipleSelectedItemsFormatString1, m_ctrlItemsGrid.SelectedItems.Count);
                }

                // Cancel is the default button, so only an explicit OK deletes.
                MessageBoxResult result = MessageWindow.Show(this, message, Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmDelete), MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.OK)
                {
                    // Position of the first selected item in the grid's current, possibly sorted,
                    // order; after the rebuild the same index is selected, clamped to the last
                    // row, so the selection lands next to where the removed rows were.
                    int removeIndex = m_ctrlItemsGrid.Items.IndexOf(m_ctrlItemsGrid.SelectedItems[0]);
                    m_isDirty = true;
                    IEnumerable<TimeOfDayRange> list = m_ctrlItemsGrid.SelectedItems.Cast<TimeOfDayRange>();
                    // Except builds a new list without the selected ranges, so ItemList now refers
                    // to a different list object from the one the owner supplied.
                    ItemList = ItemList.Except(list).ToList();
                    this.DoUpdateItemsGrid();
                    this.DoSelectItemInGrid(removeIndex);
                }

                this.DoUpdateWindow();
            }
        }

        /// <summary>
        /// Handle the add default action.
        /// </summary>
        private void DoHandleAddDefaults()
        {
            // Names are added as defaults are appended, so later defaults in the same batch are
            // checked against earlier ones too.
            List<string> existingRangeNames = ItemList.Select(item => item.Name).ToList();
            List<TimeOfDayRange> defaultItemList = Program.GenerateDefaultTimesOfDayList();
            foreach (TimeOfDayRange range in defaultItemList)
            {
                // A default whose name is already taken gets a fresh Id and a unique copy name;
                // one whose name is free but whose Id is already in the list gets only a fresh Id.
                if (StringUtils.IsUniqueName(range.Name, existingRangeNames) == false)
                {
                    range.Id = Guid.NewGuid();
                    range.Name = StringUtils.UniqueCopyOfName(range.Name, existingRangeNames.ToArray());
                }
                else if (ItemList.Exists(item => item.Id == range.Id))
                {
                    range.Id = Guid.NewGuid();
                }

                ItemList.Add(range);
                existingRangeNames.Add(range.Name);
            }

            // No confirmation is asked, and each click appends the whole default set again.
            m_isDirty = true;
            this.DoUpdateItemsGrid();
            this.DoUpdateWindow();
        }

        /// <summary>
        /// Handle the reset action.
        /// </summary>
        private void DoHandleResetAll()
        {
            MessageBoxResult result = MessageWindow.Show(this, Program.ResourceLookup(ResourceKeyTypes.CommonMessage_DeleteAllRanges), Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmReset), MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.OK)
            {
                // After OK the entire list, including all user-made ranges, is replaced by freshly
                // generated defaults.
                ItemList = Program.GenerateDefaultTimesOfDayList();
                m_isDirty = true;
                this.DoUpdateItemsGrid();
                this.DoUpdateWindow();
            }
        }

        /// <summary>
        /// Handle data grid selection changed events.
        /// </summary>
        private void m_ctrlItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // Selection changes decide which of edit, delete and copy are enabled.
                this.DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle data grid double click events.
        /// </summary>
        private void m_ctrlItemsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                // ContainerFromElement returns the row that contains the clicked element, or null
                // for headers and empty space, so only a double-click on a row opens the editor.
                DataGridRow dataGridRow = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                if (dataGridRow != null)
                {
                    this.DoHandleEdit();
                    // Focus goes back to the grid after the modal editor so keyboard use continues
                    // there.
                    m_ctrlItemsGrid.Focus();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle new button click events.
        /// </summary>
        private void m_ctrlNew_Click(object sender, RoutedEventArgs e)
        {
            // The button handlers share this pattern: log, run the action, and report any
            // exception through a posted message.
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.DoHandleNew();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle edit button click events.
        /// </summary>
        private void m_ctrlEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.DoHandleEdit();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle copy button click events.
        /// </summary>
        private void m_ctrlCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.DoHandleCopy();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle delete button click events.
        /// </summary>
        private void m_ctrlDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.DoHandleDelete();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle add default button click events.
        /// </summary>
        private void m_ctrlAddDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.DoHandleAddDefaults();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Handle reset all button click events.
        /// </summary>
        private void m_ctrlResetAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                this.DoHandleResetAll();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Delete the selected ranges if the delete key is pressed, edit the selected range on enter.
        /// </summary>
        private void m_ctrlItemsGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Delete is not marked handled, so the grid still receives the key after the
                // prompt.
                if (e.Key == System.Windows.Input.Key.Delete)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    this.DoHandleDelete();
                    m_ctrlItemsGrid.Focus();
                }
                else if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                    this.DoHandleEdit();
                    m_ctrlItemsGrid.Focus();
                    // Marked handled so the grid does not also run its own Enter handling, such as
                    // moving to the next row.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Exception, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
    }
}
