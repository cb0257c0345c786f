/*
 * Hosts a dialog for editing a list of glucose ranges, shown in a data grid with buttons to add,
 * edit, copy, delete, add the default set or reset to it. Every change works on ItemList, sets the
 * dirty flag and then rebuilds the grid and refreshes button states. Deferred work goes through
 * FireMessage, which queues a command string on the dispatcher for OnPostedMessage to run later on
 * the UI thread. Nothing is queued until Window_Loaded sets m_isLoaded, and nothing after
 * Window_Closing clears it. Save closes the dialog with DialogResult true and is enabled only
 * while the dirty flag is set; Close closes it with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Data;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
    public partial class ManageGlucoseRangesWindow : Window
    {
        /// <summary>
        /// Written to the session log at the start of each handler, so the log records which events
        /// ran in this window.
        /// </summary>
        private const string TraceTitle = "Trace:ManageGlucoseRangesWindow";

        /// <summary>
        /// The ranges being edited; the grid shows this list directly. Delete and Reset assign a
        /// new list to this property rather than changing the old one in place.
        /// </summary>
        public List<GlucoseRange> ItemList { get; set; }
        /// <summary>
        /// Produces the ranges used by Add Default and Reset. Each call is expected to return new
        /// objects, because Add Default changes their Ids and names and adds them to ItemList.
        /// </summary>
        public Func<List<GlucoseRange>> DefaultSourceGlucoseRanges { get; set; }

        /// <summary>
        /// Target of the dispatcher calls that FireMessage queues. Only OnPostedMessage subscribes
        /// to it, from Window_Initialized until Window_Closing.
        /// </summary>
        private event Action<string, object> PostMessage;

        private bool m_isLoaded = false;
        /// <summary>
        /// Set by any accepted change and cleared once after loading. CommandBinding_CanExecute
        /// uses it to enable Save.
        /// </summary>
        private bool m_isDirty = false;

        /// <summary>
        /// Stays false until Window_Loaded has bound the grid, so DoUpdateWindow leaves the buttons
        /// alone before then.
        /// </summary>
        private bool m_doUpdate = false;
        /// <summary>
        /// Guards against re-entry: if enabling or disabling a button raises events that call
        /// DoUpdateWindow again, the nested call skips the button block.
        /// </summary>
        private bool m_inUpdate = false;

        #region Culture

        /// <summary>
        /// Wraps the dependency property that Program owns, so bindings in this window can follow
        /// the application's culture.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        #endregion

        private WindowSettings m_windowSettings = new WindowSettings();

        public ManageGlucoseRangesWindow()
        {
            // Defaults to the program's generator; a caller may swap it before the window opens.
            this.DefaultSourceGlucoseRanges = Program.GenerateDefaultGlucoseRangeList;

            // Turns off saving of size, location, minimized and maximized state, so this dialog
            // keeps nothing between sessions.
            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            // The handlers are attached before InitializeComponent because loading the XAML
            // completes initialization and raises Initialized, which Window_Initialized must
            // catch.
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

            // Subscribing here means the dispatcher calls queued by FireMessage have a target
            // before Window_Loaded sets m_isLoaded.
            this.PostMessage += new Action<string, object>(OnPostedMessage);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // These two are static events on Program. Window_Closing detaches them so the
                // closed window is no longer reached from them.
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

                XObject xWindowSettings = m_windowSettings.XWindowSettings;
                                
                this.DoApplyLanguage();
                // The grid must be bound and populated before m_doUpdate becomes true, because
                // DoUpdateWindow reads ItemList and the grid's selection.
                this.DoUpdateItemsGrid();
                                
                m_isLoaded = true;
                m_doUpdate = true;

                // Render priority runs below Normal and DataBind, so this reset of the dirty flag
                // runs after work of those kinds already queued during loading, and the window
                // opens with Save disabled.
                this.FireMessage(System.Windows.Threading.DispatcherPriority.Render, "DoSetDirtyFlag", false);

                this.DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                this.FireMessage("DoSafeClose");
            }
        }

        /// <summary>
        /// Clearing m_isLoaded first makes every later FireMessage call do nothing. The detach
        /// calls build new delegates, which still remove the earlier ones because delegates compare
        /// by target and method.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            m_isLoaded = false;
            this.Initialized -= new EventHandler(Window_Initialized);
            this.Loaded -= new RoutedEventHandler(Window_Loaded);
            this.Closing -= new CancelEventHandler(Window_Closing);
            this.PostMessage -= new Action<string, object>(OnPostedMessage);

            Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
            Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

            m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
            this.m_windowSettings.HostWindow = null;
        }

        #region Window Message

        /// <summary>
        /// All three overloads check m_isLoaded, so a message sent before loading or after closing
        /// is dropped, not queued.
        /// </summary>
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
                // BeginInvoke returns immediately; the command and message become the two
                // arguments of PostMessage when the dispatcher reaches this item at the given
                // priority.
                this.Dispatcher.BeginInvoke(priority, PostMessage, command, new object[] { message });
            }
        }

        /// <summary>
        /// Runs queued commands on the UI thread. An unknown command throws and is caught here, so
        /// the message is logged and shown in a message box instead of leaving the dispatcher.
        /// </summary>
        private void OnPostedMessage(string command, object message)
        {
            try
            {
                switch (command)
                {
                    case "DoUpdateWindow": this.DoUpdateWindow(); break;
                    case "DoShowMessage": MessageWindow.Show(this, message as string, this.Title); break;
                    case "DoShowUnhandledException": MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None); break;
                    // The message is null for a plain DoSafeClose, true for Save and false for
                    // Close, and is passed on as the dialog result.
                    case "DoSafeClose": this.DoSafeClose((bool?)message); break;
                    case "DoUpdateAfterCultureChanged": this.DoUpdateAfterCultureChanged(); break;
                    case "DoUpdateAfterDisplayUnitsChanged": this.DoUpdateAfterDisplayUnitsChanged(); break;
                    // Sets the dirty flag from the message, then refreshes so the Save command
                    // re-queries its state.
                    case "DoSetDirtyFlag":
                        m_isDirty = (bool)message;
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
        /// Closes any owned windows, such as an open edit dialog, before setting DialogResult and
        /// closing this one.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            foreach (Window win in this.OwnedWindows)
            {
                win.Close();
            }

            this.DialogResult = result;
            this.Close();
        }

        /// <summary>
        /// Sets which buttons are enabled from the selection count and the list size. For example,
        /// one selected row enables Edit, Delete and Copy; three selected rows enable only Delete
        /// among these; with 100 or more ranges New, Copy and Add Default are disabled whatever the
        /// selection. New and Add Default are otherwise always enabled.
        /// </summary>
        private void DoUpdateWindow()
        {
            try
            {
                    if (m_isLoaded)
                    {
                        if (m_doUpdate)
                        {
                            if (m_inUpdate == false)
                            {
                                m_inUpdate = true;

                                try
                                {
                                    bool itemNewSensitive = true;
                                    bool itemEditSensitive = false;

                                    bool itemDeleteSensitive = false;

                                    bool itemCopySensitive = false;

                                    bool itemAddDefaultSensitive = true;

                                    if (m_ctrlItemsGrid.SelectedItems.Count == 1)
                                    {
                                        itemEditSensitive = true;

                                        itemDeleteSensitive = true;

                                        itemCopySensitive = true;
                                    }
                                    else if (m_ctrlItemsGrid.SelectedItems.Count > 1)
                                    {
                                        itemDeleteSensitive = true;
                                    }

                                    // Caps the list at 100 entries through the buttons. Add
                                    // Default itself adds the whole default set without checking
                                    // the count.
                                    if (this.ItemList.Count >= 100)
                                    {
                                        itemNewSensitive = false;
                                        itemCopySensitive = false;
                                        itemAddDefaultSensitive = false;
                                    }

                                    m_ctrlNew.IsEnabled = itemNewSensitive;
                                    m_ctrlEdit.IsEnabled = itemEditSensitive;
                                    m_ctrlDelete.IsEnabled = itemDeleteSensitive;
                                    m_ctrlCopy.IsEnabled = itemCopySensitive;
                                    m_ctrlAddDefault.IsEnabled = itemAddDefaultSensitive;
                                }
                                finally
                                {
                                    m_inUpdate = false;
                                }
                            }
                        }

                        // Asks WPF to run CanExecute again, so Save follows any change to
                        // m_isDirty made before this call.
                        CommandManager.InvalidateRequerySuggested();
                    }                
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }


        #endregion

        /// <summary>
        /// Marks the command handled and queues the close, not closing at once, so the close runs
        /// after this routed command finishes.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": " + "CommandBinding=" + (e.Command as RoutedUICommand).Name);

                    e.Handled = true;
                    this.FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": " + "CommandBinding=" + (e.Command as RoutedUICommand).Name);

                    e.Handled = true;
                    this.FireMessage("DoSafeClose", true);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Close is always available once loaded; Save only while there are unsaved changes. Before
        /// loading, CanExecute stays at its default, false.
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
                            e.CanExecute = m_isDirty;
                        }
                    }                
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #region Culture

        /// <summary>
        /// Column headers are set by position, so the grid must keep its Id, Name and Display
        /// columns at indexes 0 to 2.
        /// </summary>
        private void DoApplyLanguage()
        {
            Title = Program.ResourceLookup(ResourceKeyTypes.ManageGlucoseRangesWindow_Title);
                        
            m_ctrlItemsGrid.Columns[0].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Id);
            m_ctrlItemsGrid.Columns[1].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Name);
            m_ctrlItemsGrid.Columns[2].Header = Program.ResourceLookup(ResourceKeyTypes.Common_Display);
        }

        private void DoUpdateAfterCultureChanged()
        {
            // Copies the program's culture into this window's dependency property before the texts
            // are reloaded.
            this.CurrentCulture = Program.CurrentCulture;

            this.DoApplyLanguage();

            this.DoUpdateWindow();
        }

        #endregion

        private void DoUpdateAfterDisplayUnitsChanged()
        {
        }

        /// <summary>
        /// Defers the work through the dispatcher instead of running it inside Program's event.
        /// </summary>
        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                this.FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (m_isLoaded)
            {
                this.FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }
        
        /// <summary>
        /// Rebinds the grid to ItemList and keeps the user's sort. Setting ItemsSource to null and
        /// back forces a full rebuild, because changes made to a plain List are not reported to the
        /// grid. The sort descriptions of the old view are copied first, since the new view starts
        /// unsorted.
        /// </summary>
        private void DoUpdateItemsGrid()
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(m_ctrlItemsGrid.ItemsSource);

            SortDescriptionCollection savedSortDescriptionList = new SortDescriptionCollection();

            if (collectionView != null && collectionView.SortDescriptions.Count > 0)
            {
                foreach (SortDescription description in collectionView.SortDescriptions)
                {
                    savedSortDescriptionList.Add(new SortDescription(description.PropertyName, description.Direction));
                }
            }

            m_ctrlItemsGrid.ItemsSource = null;
            m_ctrlItemsGrid.ItemsSource = this.ItemList;

            ICollectionView collectionView2 = CollectionViewSource.GetDefaultView(m_ctrlItemsGrid.ItemsSource);

            if (collectionView2 != null)
            {
                collectionView2.SortDescriptions.Clear();

                foreach (SortDescription description in savedSortDescriptionList)
                {
                    collectionView2.SortDescriptions.Add(description);

                    // Finds the column whose binding path matches the sorted property so its
                    // header shows the sort arrow again. The casts assume every column is a bound
                    // column with a Binding, and First throws if no column matches.
                    DataGridColumn foundColumn = m_ctrlItemsGrid.Columns.First(column => (((column as DataGridBoundColumn).Binding as Binding).Path.Path == description.PropertyName));

                    foundColumn.SortDirection = description.Direction;
                }
            }
        }

        /// <summary>
        /// Looks up the range by Id so that selection still works after ItemList has been rebuilt
        /// or reordered. An empty Guid, or an Id not in the list, selects nothing.
        /// </summary>
        private void DoSelectItemInGrid(Guid selectedId)
        {
            if (selectedId != Guid.Empty)
            {
                GlucoseRange selectedItem = this.ItemList.FirstOrDefault(item => item.Id == selectedId);

                if (selectedItem != null)
                {
                    this.DoSelectItemInGrid(selectedItem);
                }
            }
        }

        /// <summary>
        /// First queues a scroll to the top row, then selects the item and queues a scroll to it.
        /// Both run at Background priority, after the grid has laid out its rebuilt rows, so the
        /// view ends on the selected item.
        /// </summary>
        private void DoSelectItemInGrid(Object selectedItem)
        {
            if (m_ctrlItemsGrid.Items.Count > 0)
            {
                this.Dispatcher.BeginInvoke(new Action<object>(delegate(object item)
                {
                    m_ctrlItemsGrid.ScrollIntoViewBestEffort(item);
                }),
                System.Windows.Threading.DispatcherPriority.Background, new object[] { m_ctrlItemsGrid.Items[0] });

                if (selectedItem != null && m_ctrlItemsGrid.Items.IndexOf(selectedItem) >= 0)
                {
                    m_ctrlItemsGrid.SelectedItem = selectedItem;

                    this.Dispatcher.BeginInvoke(new Action<object>(delegate(object item)
                    {
                        m_ctrlItemsGrid.ScrollIntoViewBestEffort(item);
                    }),
                    System.Windows.Threading.DispatcherPriority.Background, new object[] { selectedItem });
                }
            }
        }

        /// <summary>
        /// Selects by position in the grid's current, possibly sorted, order. An index past the end
        /// is moved to the last row: after deleting the last of five rows, index 4 with four rows
        /// left becomes 3. A negative index selects nothing, but the grid still scrolls to the top.
        /// </summary>
        private void DoSelectItemInGrid(int itemIndex)
        {
            if (m_ctrlItemsGrid.Items.Count > 0)
            {
                this.Dispatcher.BeginInvoke(new Action<object>(delegate(object item)
                    {
                        m_ctrlItemsGrid.ScrollIntoViewBestEffort(item);
                    }),
                    System.Windows.Threading.DispatcherPriority.Background, new object[] { m_ctrlItemsGrid.Items[0] });

                if (itemIndex >= 0 && itemIndex >= m_ctrlItemsGrid.Items.Count)
                {
                    itemIndex = m_ctrlItemsGrid.Items.Count - 1;
                }

                if (itemIndex >= 0 && itemIndex < m_ctrlItemsGrid.Items.Count)
                {
                    m_ctrlItemsGrid.SelectedIndex = itemIndex;

                    this.Dispatcher.BeginInvoke(new Action<object>(delegate(object item)
                    {
                        m_ctrlItemsGrid.ScrollIntoViewBestEffort(item);
                    }),
                    System.Windows.Threading.DispatcherPriority.Background, new object[] { m_ctrlItemsGrid.Items[itemIndex] });
                }
            }
        }

        /// <summary>
        /// The new range starts with an empty name. ExistingRanges lets the edit dialog compare it
        /// with the other ranges, and only an OK result adds it to the list.
        /// </summary>
        private void DoHandleNew()
        {
            EditGlucoseRangeWindow win = new EditGlucoseRangeWindow();

            win.Owner = this;
            win.IsNewRange = true;
            win.IsNameEditable = true;
            win.ExistingRanges = this.ItemList;

            win.Range = new GlucoseRange() { Name = string.Empty };

            bool? dialogResult = win.ShowDialog();

            if (dialogResult == true)
            {
                m_isDirty = true;

                // Added to the end of ItemList; the restored sort decides where it appears in the
                // grid, and DoSelectItemInGrid then finds it by Id.
                ItemList.Add(win.Range);

                this.DoUpdateItemsGrid();

                this.DoSelectItemInGrid(win.Range.Id);
            }

            this.DoUpdateWindow();
        }

        /// <summary>
        /// Works only with exactly one selected row. The selected object itself is given to the
        /// dialog, and on OK whatever object the dialog returns replaces it at the original's
        /// position in ItemList.
        /// </summary>
        private void DoHandleEdit()
        {
            if (m_ctrlItemsGrid.SelectedItems.Count == 1)
            {
                GlucoseRange selectedItem = m_ctrlItemsGrid.SelectedItems[0] as GlucoseRange;

                if (selectedItem != null)
                {
                    EditGlucoseRangeWindow win = new EditGlucoseRangeWindow();

                    win.Owner = this;
                    win.IsNewRange = false;
                    win.IsNameEditable = true;
                    win.ExistingRanges = this.ItemList;
                    win.Range = selectedItem;

                    bool? dialogResult = win.ShowDialog();

                    if (dialogResult == true)
                    {
                        m_isDirty = true;

                        // The position comes from ItemList, not from the grid, because the grid's
                        // rows may be sorted differently.
                        int index = this.ItemList.IndexOf(selectedItem);
                        this.ItemList[index] = win.Range;

                        this.DoUpdateItemsGrid();
                        this.DoSelectItemInGrid(win.Range.Id);
                    }

                    this.DoUpdateWindow();
                }
            }
        }

        /// <summary>
        /// Copies the selected range under a new Id and a name made unique against every current
        /// name, then opens it as a new range. Cancelling leaves ItemList untouched.
        /// </summary>
        private void DoHandleCopy()
        {
            if (m_ctrlItemsGrid.SelectedItems.Count == 1)
            {
                GlucoseRange selectedItem = m_ctrlItemsGrid.SelectedItems[0] as GlucoseRange;

                if (selectedItem != null)
                {
                    string[] sourceStringArray = this.ItemList.Select(item => item.Name).ToArray();

                    // The Clone result is cast with as, so a Clone that returns another type would
                    // leave newItem null.
                    GlucoseRange newItem = selectedItem.Clone() as GlucoseRange;

                    newItem.Id = Guid.NewGuid();
                    newItem.Name = StringUtils.UniqueCopyOfName(newItem.Name, sourceStringArray);

                    EditGlucoseRangeWindow win = new EditGlucoseRangeWindow();

                    win.Owner = this;
                    win.IsNewRange = true;
                    win.IsNameEditable = true;
                    win.ExistingRanges = this.ItemList;
                    win.Range = newItem;

                    bool? dialogResult = win.ShowDialog();

                    if (dialogResult == true)
                    {
                        m_isDirty = true;

                        ItemList.Add(win.Range);

                        this.DoUpdateItemsGrid();

                        this.DoSelectItemInGrid(win.Range.Id);
                    }

                    this.DoUpdateWindow();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, naming the range when one row is selected or giving the count
        /// when several are. The grid index of the first selected row is saved before deletion, so
        /// the selection can land on the row that moves into that position.
        /// </summary>
        private void DoHandleDelete()
        {
            if (m_ctrlItemsGrid.SelectedItems.Count > 0)
            {
                string message;

                if (m_ctrlItemsGrid.SelectedItems.Count == 1)
                {
                    GlucoseRange item = (m_ctrlItemsGrid.SelectedItems[0] as GlucoseRange);

                    // Assumes the selected item is a GlucoseRange; the single-row text needs its
                    // Name.
                    message = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmationDeleteSelectedItemFormatString1, item.Name);
                }
                else
                {
                    message = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmationDeleteMultipleSelectedItemsFormatString1, m_ctrlItemsGrid.SelectedItems.Count);
                }

                MessageBoxResult result = MessageWindow.Show(this,
                    message, Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmDelete),
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Exclamation,
                    MessageBoxResult.Cancel);

                if (result == MessageBoxResult.OK)
                {
                    int index = m_ctrlItemsGrid.Items.IndexOf(m_ctrlItemsGrid.SelectedItems[0]);
                    
                    m_isDirty = true;

                        // The selected ranges are removed by Except, which also drops duplicates
                        // from the list that remains, and the result replaces ItemList as a new
                        // list.
                        IEnumerable<GlucoseRange> nonselectedItemList = m_ctrlItemsGrid.SelectedItems.Cast<GlucoseRange>();

                        ItemList = ItemList.Except(nonselectedItemList).ToList();


                    this.DoUpdateItemsGrid();

                    this.DoSelectItemInGrid(index);
                }

                this.DoUpdateWindow();
            }
        }

        /// <summary>
        /// Adds a fresh default set next to the current ranges, with no confirmation. Each default
        /// gets a new Id, and a name already in use is replaced by a unique copy name. Each added
        /// name joins knownNames, so later defaults in the same batch are checked against it too.
        /// </summary>
        private void DoHandleAddDefaults()
        {
            List<string> knownNames = ItemList.Select(item => item.Name).ToList();
            List<GlucoseRange> newItems = DefaultSourceGlucoseRanges();

            foreach (GlucoseRange item in newItems)
            {
                item.Id = Guid.NewGuid();

                if (!StringUtils.IsUniqueName(item.Name, knownNames))
                {
                    item.Name = StringUtils.UniqueCopyOfName(item.Name, knownNames.ToArray());
                }

                ItemList.Add(item);
                knownNames.Add(item.Name);
            }

            m_isDirty = true;
            DoUpdateItemsGrid();
            DoUpdateWindow();
        }

        /// <summary>
        /// After confirmation, replaces all ranges with a new default set. Unlike Add Default, the
        /// items keep the Ids and names the generator gave them.
        /// </summary>
        private void DoHandleResetAll()
        {
            MessageBoxResult result = MessageWindow.Show(this,
                            Program.ResourceLookup(ResourceKeyTypes.CommonMessage_DeleteAllRanges),
                            Program.ResourceLookup(ResourceKeyTypes.CommonMessage_ConfirmReset),
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Exclamation,
                            MessageBoxResult.Cancel);

            if (result == MessageBoxResult.OK)
            {
                ItemList = DefaultSourceGlucoseRanges();

                m_isDirty = true;
                DoUpdateItemsGrid();
                DoUpdateWindow();
            }
        }

        /// <summary>
        /// Selection changes only affect which buttons are enabled, so this just refreshes the
        /// window.
        /// </summary>
        private void m_ctrlItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlItemsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                // Walks up from the clicked element to its row. Clicks on headers or empty space
                // have no row, so they do not open the editor.
                var row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;

                if (row != null)
                {
                    this.DoHandleEdit();

                    // Returns focus to the grid after the modal edit dialog, so keyboard use can
                    // continue.
                    m_ctrlItemsGrid.Focus();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                this.DoHandleNew();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                this.DoHandleEdit();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                this.DoHandleCopy();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                this.DoHandleDelete();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlAddDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                this.DoHandleAddDefaults();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        private void m_ctrlResetAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                this.DoHandleResetAll();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Delete and Enter act on the selection before the grid's own key handling. Only Enter is
        /// marked handled, so the grid does not also move to the next row.
        /// </summary>
        private void m_ctrlItemsGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    this.DoHandleDelete();

                    m_ctrlItemsGrid.Focus();
                }
                else if (e.Key == Key.Return)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                    this.DoHandleEdit();

                    m_ctrlItemsGrid.Focus();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }
    }
}
