/*
 * Shows a modal WPF message dialog with a title, a message, an optional system icon and up to
 * three buttons, and returns the pressed button as a MessageBoxResult. The static Show overloads
 * build a window, turn a MessageBoxButton value into button captions and a default-button index,
 * and pass it to DoShowWindow. DoShowWindow runs it with ShowDialog and turns the IsButtonNPressed
 * flags back into a result. After load, work is posted through FireMessage onto the window's
 * dispatcher and routed by command string in OnPostedMessage. FireMessage posts nothing unless
 * m_isLoaded is true, which is set partway through Window_Loaded and cleared in Window_Closing.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using System.Windows.Controls;

using Pridanor.Common;
using Pridanor.Client.Common;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// MessageWindow implements functionality to display messages to a user.
    /// Buttons can appear here as well, but can be overridden by the caller.
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Trace text logged on initialization, on closing, and at the start of the Close command
        /// handler and each button click handler.
        /// </summary>
        private const string TraceTitle = "Trace:MessageWindow";

        /// <summary>
        /// Settings helper hosted by this window. The constructor turns off every save option, and
        /// its SaveWindowSettings handler has an empty body.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();

        /// <summary>
        /// True from the middle of Window_Loaded until Window_Closing. Every FireMessage overload,
        /// DoUpdateWindow and CommandBinding_CanExecute check it, so commands fired before load or
        /// after closing starts are dropped without notice.
        /// </summary>
        private bool m_isLoaded;

        #region Command processing

        /// <summary>
        /// Serves as the target of the command queue. Window_Initialized attaches OnPostedMessage,
        /// and FireMessage hands this delegate to Dispatcher.BeginInvoke, so the handler runs later
        /// on the UI thread.
        /// </summary>
        private event Action<string, object> PostMessage;

        #endregion

        #region Message

        /// <summary>
        /// Index 1, 2 or 3 of the button that DoSetDefaultButton focuses after load; any other
        /// value leaves focus alone. Show derives it from the requested buttons and the default
        /// result.
        /// </summary>
        public int DefaultButton { get; set; }
        /// <summary>
        /// Each flag is set only by its button's click handler, just before the close is queued.
        /// DoShowWindow tests them in the order 1, 2, 3.
        /// </summary>
        public bool IsButton1Pressed { get; private set; }
        public bool IsButton2Pressed { get; private set; }
        public bool IsButton3Pressed { get; private set; }

        /// <summary>
        /// Resource keys for the button captions. None hides the button in DoUpdateWindow and
        /// leaves its content unchanged in DoApplyLanguage.
        /// </summary>
        public ResourceKeyTypes Button1Text { get; set; }
        public ResourceKeyTypes Button2Text { get; set; }
        public ResourceKeyTypes Button3Text { get; set; }

        /// <summary>
        /// DoApplyLanguage uses a key in preference to its string field; the string form counts
        /// only when the key is None.
        /// </summary>
        public ResourceKeyTypes MessageText { get; set; }
        public ResourceKeyTypes MessageTitle { get; set; }
        public String MessageTextString { get; set; }
        public String MessageTitleString { get; set; }

        /// <summary>
        /// Chooses both the system icon shown and the system sound played; None collapses the image
        /// and plays nothing.
        /// </summary>
        public MessageBoxImage MessageIcon { get; set; }

        /// <summary>
        /// Backed by a dependency property registered on Program. DoUpdateAfterCultureChanged sets
        /// it from Program.CurrentCulture.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        #endregion

        #region Constructor

        public MessageWindow()
        {
            // Each save option is switched off, so this helper is told to save no size, location,
            // minimized or maximized state for the dialog.
            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;

            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += m_windowSettings_SaveWindowSettings;

            // These three handlers, the PostMessage subscription and the culture subscription are
            // all detached again in Window_Closing.
            this.Closing += Window_Closing;
            this.Initialized += Window_Initialized;
            this.Loaded += Window_Loaded;

            // Set default values here for message boxes.
            Button1Text = ResourceKeyTypes.None;
            // With these defaults all three buttons stay hidden and no title is shown. Every Show
            // overload sets at least Button1Text.
            Button2Text = ResourceKeyTypes.None;
            Button3Text = ResourceKeyTypes.None;
            MessageText = ResourceKeyTypes.None;
            MessageTitle = ResourceKeyTypes.None;
            MessageIcon = MessageBoxImage.None;

            // The handlers are attached before this call because loading the markup may already
            // raise Initialized.
            InitializeComponent();
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Shows an OK-only dialog with no title and no icon by forwarding to the full resource-key
        /// overload.
        /// </summary>
        public static MessageBoxResult Show(Window owner, ResourceKeyTypes message)
        {
            return Show(owner, message, ResourceKeyTypes.None,
                MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, ResourceKeyTypes message, ResourceKeyTypes title)
        {
            return Show(owner, message, title,
                MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        /// <summary>
        /// The string overloads forward to the full string overload. A null title leaves the title
        /// border collapsed in DoApplyLanguage.
        /// </summary>
        public static MessageBoxResult Show(Window owner, String message, String title)
        {
            return Show(owner, message, title,
                MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, String message)
        {
            return Show(owner, message, null,
                MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        public static MessageBoxResult Show(Window owner, String message,
            String title, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(owner, message, title, button, image, MessageBoxResult.None);
        }

        /// <summary>
        /// Builds the dialog from resource keys, fixes the captions and default button, and shows
        /// it. For example, YesNoCancel with defaultResult No gives DefaultButton 2, while Cancel
        /// or None keeps 3.
        /// </summary>
        public static MessageBoxResult Show(Window owner, ResourceKeyTypes message,
            ResourceKeyTypes title, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            var mb = new MessageWindow();
            mb.Owner = owner;

            mb.MessageIcon = image;
            mb.MessageText = message;
            mb.MessageTitle = title;

            // Set buttons
            switch (button)
            {
                case MessageBoxButton.OK:
                    mb.Button1Text = ResourceKeyTypes.Common_OK;
                    mb.DefaultButton = 1;
                    break;
                // In two-button layouts the second button (Cancel or No) is the default unless the
                // caller asks for OK or Yes.
                case MessageBoxButton.OKCancel:
                    mb.Button1Text = ResourceKeyTypes.Common_OK;
                    mb.Button2Text = ResourceKeyTypes.Common_Cancel;
                    mb.DefaultButton = 2;
                    if (defaultResult == MessageBoxResult.OK)
                        mb.DefaultButton = 1;
                    break;
                case MessageBoxButton.YesNo:
                    mb.Button1Text = ResourceKeyTypes.Common_Yes;
                    mb.Button2Text = ResourceKeyTypes.Common_No;
                    mb.DefaultButton = 2;
                    if (defaultResult == MessageBoxResult.Yes)
                        mb.DefaultButton = 1;
                    break;
                case MessageBoxButton.YesNoCancel:
                    mb.Button1Text = ResourceKeyTypes.Common_Yes;
                    mb.Button2Text = ResourceKeyTypes.Common_No;
                    mb.Button3Text = ResourceKeyTypes.Common_Cancel;
                    mb.DefaultButton = 3;
                    if (defaultResult == MessageBoxResult.No)
                        mb.DefaultButton = 2;
                    else if (defaultResult == MessageBoxResult.Yes)
                        mb.DefaultButton = 1;
                    break;
                default:
                    // Only the four MessageBoxButton values are handled; any other value throws
                    // before a window is shown.
                    throw new PridaNorException("Unknown requested buttons.");
            }

            return DoShowWindow(mb, button);
        }

        /// <summary>
        /// Same as the resource-key overload except that the title and message come from strings;
        /// button captions are still resource keys. For example, Show(owner, "Saved", null) gives
        /// one OK button, focused, and no title.
        /// </summary>
        public static MessageBoxResult Show(Window owner, String message,
            String title, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            var mb = new MessageWindow();
            mb.Owner = owner;

            mb.MessageIcon = image;
            mb.MessageTextString = message;
            mb.MessageTitleString = title;

            // Set buttons
            switch (button)
            {
                case MessageBoxButton.OK:
                    mb.Button1Text = ResourceKeyTypes.Common_OK;
                    mb.DefaultButton = 1;
                    break;
                case MessageBoxButton.OKCancel:
                    mb.Button1Text = ResourceKeyTypes.Common_OK;
                    mb.Button2Text = ResourceKeyTypes.Common_Cancel;
                    mb.DefaultButton = 2;
                    if (defaultResult == MessageBoxResult.OK)
                        mb.DefaultButton = 1;
                    break;
                case MessageBoxButton.YesNo:
                    mb.Button1Text = ResourceKeyTypes.Common_Yes;
                    mb.Button2Text = ResourceKeyTypes.Common_No;
                    mb.DefaultButton = 2;
                    if (defaultResult == MessageBoxResult.Yes)
                        mb.DefaultButton = 1;
                    break;
                case MessageBoxButton.YesNoCancel:
                    mb.Button1Text = ResourceKeyTypes.Common_Yes;
                    mb.Button2Text = ResourceKeyTypes.Common_No;
                    mb.Button3Text = ResourceKeyTypes.Common_Cancel;
                    mb.DefaultButton = 3;
                    if (defaultResult == MessageBoxResult.No)
                        mb.DefaultButton = 2;
                    else if (defaultResult == MessageBoxResult.Yes)
                        mb.DefaultButton = 1;
                    break;
                default:
                    throw new PridaNorException("Unknown requested buttons.");
            }

            return DoShowWindow(mb, button);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs the dialog modally. ShowDialog blocks until the window closes, and the DialogResult
        /// set in DoSafeClose decides whether a button is reported.
        /// </summary>
        private static MessageBoxResult DoShowWindow(MessageWindow window, MessageBoxButton requestedButtons)
        {
            // Save the current mouse cursor. We'll restore it later.
            System.Windows.Input.Cursor currentCursor = Mouse.OverrideCursor;
            // Clears any override cursor, such as a wait cursor set by the caller, so the dialog
            // shows the normal cursor; the saved cursor is put back afterwards.
            Mouse.OverrideCursor = null;

            // Display the dialog and get the user's response.
            Nullable<bool> dialogResult = window.ShowDialog();

            // Restore the mouse cursor.
            Mouse.OverrideCursor = currentCursor;

            MessageBoxResult choice = MessageBoxResult.None;
            // Only a true dialog result maps to a button, and only the button clicks close with
            // true. The Close command (false) and a failed load (null) both return None. Example:
            // under OKCancel, clicking button 2 sets IsButton2Pressed and closes with true, which
            // gives Cancel.
            if (dialogResult == true)
            {
                switch (requestedButtons)
                {
                    case MessageBoxButton.OK:
                        choice = MessageBoxResult.OK;
                        break;
                    case MessageBoxButton.OKCancel:
                        if (window.IsButton1Pressed)
                            choice = MessageBoxResult.OK;
                        else if (window.IsButton2Pressed)
                            choice = MessageBoxResult.Cancel;
                        break;
                    case MessageBoxButton.YesNo:
                        if (window.IsButton1Pressed)
                            choice = MessageBoxResult.Yes;
                        else if (window.IsButton2Pressed)
                            choice = MessageBoxResult.No;
                        break;
                    case MessageBoxButton.YesNoCancel:
                        if (window.IsButton1Pressed)
                            choice = MessageBoxResult.Yes;
                        else if (window.IsButton2Pressed)
                            choice = MessageBoxResult.No;
                        else if (window.IsButton3Pressed)
                            choice = MessageBoxResult.Cancel;
                        break;
                    default:
                        // Show already throws for these values before the window is shown.
                        throw new PridaNorException("Unknown requested buttons.");
                }
            }

            return choice;
        }

        /// <summary>
        /// Handler with an empty body; the only link it makes to the helper lasts until
        /// Window_Closing detaches it.
        /// </summary>
        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            this.FontSize = Program.ApplicationFontSize;

            // Connects the queue to its handler. Initialized comes before Loaded, so this is in
            // place before the first FireMessage call.
            this.PostMessage += this.OnPostedMessage;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Subscribed here instead of in the constructor; Window_Closing unsubscribes it.
                Program.CultureChangedEvent += Program_CultureChangedEvent;

                var element = m_windowSettings.XWindowSettings;
                // The icon is set before m_isLoaded because DoSetMessageIcon does not check that
                // flag.
                DoSetMessageIcon();

                // Must be set before DoUpdateWindow and the FireMessage calls, which do nothing
                // while it is false.
                m_isLoaded = true;

                // Captions and button visibility are applied at once, because DoSetDefaultButton,
                // queued just below, checks each button's Visibility.
                DoApplyLanguage();
                DoUpdateWindow();
                // These three run after this handler returns. They share Normal priority, so they
                // run in the order posted: focus, then screen check, then sound.
                this.FireMessage("DoSetDefaultButton");
                this.FireMessage("DoEnsureOnScreen");
                this.FireMessage("DoPlaySound");
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and shown in a standard MessageBox, and a
                // close with no result is queued, so DoShowWindow returns None.
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                System.Windows.MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                this.FireMessage("DoSafeClose");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Clearing the flag stops new posts only. Commands already queued still run, because
            // BeginInvoke got the delegate instance when they were posted.
            m_isLoaded = false;

            this.Initialized -= Window_Initialized;
            this.Loaded -= Window_Loaded;
            this.Closing -= Window_Closing;

            this.PostMessage -= this.OnPostedMessage;
            Program.CultureChangedEvent -= Program_CultureChangedEvent;

            m_windowSettings.SaveWindowSettings -= m_windowSettings_SaveWindowSettings;
            m_windowSettings.HostWindow = null;
        }


        /// <summary>
        /// Each overload repeats the m_isLoaded check. The shorter ones pass a null message and
        /// DispatcherPriority.Normal.
        /// </summary>
        private void FireMessage(String command)
        {
            if (m_isLoaded)
            {
                this.FireMessage(command, null);
            }
        }

        private void FireMessage(String command, object message)
        {
            if (m_isLoaded)
            {
                FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        private void FireMessage(DispatcherPriority priority, String command, object message)
        {
            if (m_isLoaded)
            {
                // BeginInvoke returns at once; the command runs later on this window's UI thread,
                // after already queued items of equal or higher priority.
                this.Dispatcher.BeginInvoke(priority, PostMessage, command, message);
            }
        }

        /// <summary>
        /// Runs one queued command, chosen by its string. An unknown string throws, and that
        /// exception is caught below with any other, logged and shown in a MessageBox, so nothing
        /// escapes to the dispatcher.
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
                        System.Windows.MessageBox.Show(this, message as string, this.Title);
                        break;
                    case "DoShowUnhandledException":
                        System.Windows.MessageBox.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case "DoSafeClose":
                        // Unboxes the posted value: true from a button click, false from the Close
                        // command, null from a failed load.
                        this.DoSafeClose((Nullable<bool>)message);
                        break;
                    case "DoUpdateAfterCultureChanged":
                        this.DoUpdateAfterCultureChanged();
                        break;
                    case "DoEnsureOnScreen":
                        this.DoEnsureOnScreen();
                        break;
                    case "DoPlaySound":
                        this.DoPlaySound();
                        break;
                    case "DoSetDefaultButton":
                        this.DoSetDefaultButton();
                        break;
                    default:
                        throw new PridaNorException("Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                System.Windows.MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
            }
        }

        /// <summary>
        /// Any windows owned by the dialog are closed first. The value assigned to DialogResult is
        /// what ShowDialog returns to DoShowWindow.
        /// </summary>
        private void DoSafeClose(Nullable<bool> result)
        {
            foreach (Window child in this.OwnedWindows)
            {
                child.Close();
            }

            this.DialogResult = result;
            this.Close();
        }

        /// <summary>
        /// Shows only the buttons that have a caption key, then asks WPF to query command
        /// CanExecute again so the Close binding picks up the loaded state.
        /// </summary>
        private void DoUpdateWindow()
        {
            if (m_isLoaded == false)
                return;

            // Set Buttons
            m_ctrlButton1.Visibility = Button1Text != ResourceKeyTypes.None ? Visibility.Visible : Visibility.Collapsed;
            m_ctrlButton2.Visibility = Button2Text != ResourceKeyTypes.None ? Visibility.Visible : Visibility.Collapsed;
            m_ctrlButton3.Visibility = Button3Text != ResourceKeyTypes.None ? Visibility.Visible : Visibility.Collapsed;

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Turns the system icon into a bitmap and then into a WPF image source. The temporary
        /// bitmap is disposed once converted.
        /// </summary>
        private void DoSetMessageIcon()
        {
            switch (MessageIcon)
            {
                case MessageBoxImage.Information:
                    using (var img = SystemIcons.Information.ToBitmap())
                    {
                        m_ctrlImageBox.Source = ClientTools.ConvertBitmapToBitmapSource(img);
                    }
                    break;
                case MessageBoxImage.Error:
                    using (var img = SystemIcons.Error.ToBitmap())
                    {
                        m_ctrlImageBox.Source = ClientTools.ConvertBitmapToBitmapSource(img);
                    }
                    break;
                case MessageBoxImage.Warning:
                    using (var img = SystemIcons.Warning.ToBitmap())
                    {
                        m_ctrlImageBox.Source = ClientTools.ConvertBitmapToBitmapSource(img);
                    }
                    break;
                case MessageBoxImage.Question:
                    using (var img = SystemIcons.Question.ToBitmap())
                    {
                        m_ctrlImageBox.Source = ClientTools.ConvertBitmapToBitmapSource(img);
                    }
                    break;
                case MessageBoxImage.None:
                default:
                    m_ctrlImageBox.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Plays the system sound that matches the icon; None and unknown values stay silent.
        /// </summary>
        private void DoPlaySound()
        {
            switch (MessageIcon)
            {
                case MessageBoxImage.Information:
                    SystemSounds.Asterisk.Play();
                    break;
                case MessageBoxImage.Error:
                    SystemSounds.Hand.Play();
                    break;
                case MessageBoxImage.Warning:
                    SystemSounds.Exclamation.Play();
                    break;
                case MessageBoxImage.Question:
                    SystemSounds.Question.Play();
                    break;
                case MessageBoxImage.None:
                default:
                    break;
            }
        }

        /// <summary>
        /// Focuses the requested button only if it is visible. For example, DefaultButton 3 with
        /// only OK shown focuses nothing.
        /// </summary>
        private void DoSetDefaultButton()
        {
            if (this.DefaultButton == 1 && this.m_ctrlButton1.Visibility == Visibility.Visible)
                this.m_ctrlButton1.Focus();
            else if (this.DefaultButton == 2 && this.m_ctrlButton2.Visibility == Visibility.Visible)
                this.m_ctrlButton2.Focus();
            else if (this.DefaultButton == 3 && this.m_ctrlButton3.Visibility == Visibility.Visible)
                this.m_ctrlButton3.Focus();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the Close command by queuing a close with false, so DoShowWindow returns None.
        /// Handled stops the command from routing further.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);
                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:MessageWindow: CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", false);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Close can run only after load. Before that, and for other commands, CanExecute keeps its
        /// default of false.
        /// </summary>
        void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion

        #region Language

        private void DoApplyLanguage()
        {
            // The window caption is always the application title; the message title is a separate
            // text element inside the dialog.
            this.Title = ProgramContext.Current.ApplicationTitle;

            // Set the message title.
            if (this.MessageTitle != ResourceKeyTypes.None)
            {
                m_ctrlMessageTitle.Text = Program.ResourceLookup(this.MessageTitle);
            }
            else if (!String.IsNullOrEmpty(this.MessageTitleString))
            {
                m_ctrlMessageTitle.Text = this.MessageTitleString;
            }
            else
            {
                m_ctrlMessageTitle.Text = String.Empty;
                m_ctrlMessageTitleBorder.Visibility = Visibility.Collapsed;
            }

            // Set the message text.
            if (this.MessageText != ResourceKeyTypes.None)
            {
                m_ctrlMessageBlock.Text = Program.ResourceLookup(this.MessageText);
            }
            else if (this.MessageTextString != null)
            {
                m_ctrlMessageBlock.Text = this.MessageTextString;
            }
            else
            {
                m_ctrlMessageBlock.Text = String.Empty;
            }

            // Set Button Text.
            if (this.Button1Text != ResourceKeyTypes.None)
                m_ctrlButton1.Content = Program.ResourceLookup(this.Button1Text);
            if (this.Button2Text != ResourceKeyTypes.None)
                m_ctrlButton2.Content = Program.ResourceLookup(this.Button2Text);
            if (this.Button3Text != ResourceKeyTypes.None)
                m_ctrlButton3.Content = Program.ResourceLookup(this.Button3Text);

            // Logs the final texts as shown, including each button's content, for the session
            // trace.
            ProgramContext.Current.AddSessionLogEntry(String.Format("Message Window Displayed: Title={0}, MessageTitle={1}, Message={2}, Button1={3}, Button2={4}, Button3={5}", Title, m_ctrlMessageTitle.Text, m_ctrlMessageBlock.Text, m_ctrlButton1.Content, m_ctrlButton2.Content, m_ctrlButton3.Content));
        }

        /// <summary>
        /// Runs from the queue after a culture change. It reapplies the texts, button visibility
        /// and the left-edge check with the new culture.
        /// </summary>
        private void DoUpdateAfterCultureChanged()
        {
            this.CurrentCulture = Program.CurrentCulture;
            DoApplyLanguage();
            DoUpdateWindow();
            DoEnsureOnScreen();
        }

        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            // Posts instead of updating directly, so the update runs through this window's
            // dispatcher, and only while the dialog is loaded.
            if (m_isLoaded)
            {
                this.FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        #endregion

        /// <summary>
        /// Clamps only the left edge. For example, Left = -40 becomes 0; the top and right edges
        /// are not checked.
        /// </summary>
        private void DoEnsureOnScreen()
        {
            if (this.Left < 0d)
                this.Left = 0d;
        }

        #region UI Events

        /// <summary>
        /// Logs the caption (empty when the content is not a string), sets the button's flag and
        /// queues a close with true. The flag must be set before the close is queued, because
        /// DoShowWindow reads it once ShowDialog returns.
        /// </summary>
        private void m_ctrlButton1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                String buttonText = String.Empty;
                Button button = sender as Button;
                if (button != null)
                {
                    String text = button.Content as string;
                    if (text != null)
                    {
                        buttonText = text;
                    }
                }
                ProgramContext.Current.AddSessionLogEntry(String.Format("MessageWindow: Button1 '{0}' Pressed", buttonText));

                this.IsButton1Pressed = true;
                this.FireMessage("DoSafeClose", true);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same as button 1 but sets IsButton2Pressed, which DoShowWindow maps to Cancel or No.
        /// </summary>
        private void m_ctrlButton2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                String buttonText = String.Empty;
                Button button = sender as Button;
                if (button != null)
                {
                    String text = button.Content as string;
                    if (text != null)
                    {
                        buttonText = text;
                    }
                }
                ProgramContext.Current.AddSessionLogEntry(String.Format("MessageWindow: Button2 '{0}' Pressed", buttonText));

                this.IsButton2Pressed = true;
                this.FireMessage("DoSafeClose", true);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// Same as button 1 but sets IsButton3Pressed, which DoShowWindow maps to Cancel under
        /// YesNoCancel.
        /// </summary>
        private void m_ctrlButton3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                String buttonText = String.Empty;
                Button button = sender as Button;
                if (button != null)
                {
                    String text = button.Content as string;
                    if (text != null)
                    {
                        buttonText = text;
                    }
                }
                ProgramContext.Current.AddSessionLogEntry(String.Format("MessageWindow: Button3 '{0}' Pressed", buttonText));

                this.IsButton3Pressed = true;
                this.FireMessage("DoSafeClose", true);
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion
    }
}
