/*
 * A WPF dialog that fetches a support agreement as RTF from the support web service, shows it, and
 * records whether the user chose to accept it. The constructor wires the window events.
 * Window_Initialized resets the flags and hooks PostMessage. Window_Loaded subscribes to
 * program-wide culture and unit events, preselects acceptance when HasAlreadyAccepted is set,
 * marks the window loaded, and applies language, which also loads the agreement text. Later work
 * is queued through FireMessage onto the dispatcher and handled in OnPostedMessage. Save records
 * the choice and closes with DialogResult true, Close closes with false, and Window_Closing undoes
 * every subscription.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.ComponentModel;
using System.Globalization;
using Pridanor.Common;
using Pridanor.Client.Common;


namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// Interaction logic for SupportAgreementWindow.xaml
    /// </summary>
    public partial class SupportAgreementWindow : Window
    {
        /// <summary>
        /// Written to the session log on initialize, on closing and on every executed command
        /// binding.
        /// </summary>
        private const string TraceTitle = "Trace:SupportAgreementWindow";
        /// <summary>
        /// Gate for FireMessage, DoUpdateWindow, CanExecute and the program event handlers. It is
        /// true from partway through Window_Loaded until Window_Closing.
        /// </summary>
        private bool m_isLoaded = false;
        /// <summary>
        /// Private delegate target that FireMessage hands to the dispatcher. It is subscribed in
        /// Window_Initialized and removed in Window_Closing.
        /// </summary>
        private event Action<string, object> PostMessage;
        /// <summary>
        /// Window_Initialized sets this to false while InitializeComponent runs, so a caller must
        /// set it after construction and before the window loads for it to take effect.
        /// </summary>
        public bool HasAlreadyAccepted { get; set; }
        /// <summary>
        /// Set to true on load when HasAlreadyAccepted is set, and overwritten only by Save from
        /// the accept option. Closing through Close keeps whatever value it already had.
        /// </summary>
        public bool DidAcceptAgreement { get; private set; } 

        /// <summary>
        /// Backed by a dependency property registered on Program. DoUpdateAfterCultureChanged
        /// refreshes it after a culture change.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)GetValue(Program.CurrentCultureProperty); }
            set { SetValue(Program.CurrentCultureProperty, value); }
        }

        /// <summary>
        /// Only hosts the window and raises SaveWindowSettings. Its handler does nothing, and the
        /// constructor turns every Save flag off.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();

        public SupportAgreementWindow()
        {
            // Initialize these values so that when configuration data is
            // loaded from program control information no re-sizeing, re-locating etc. is performed.
            //
            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;

            // Cleared again in Window_Closing so the settings object no longer refers to this
            // window.
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += m_windowSettings_SaveWindowSettings;

            // These handlers are attached before InitializeComponent because the Initialized event
            // fires during that call.
            this.Closing += this.Window_Closing;
            this.Initialized += this.Window_Initialized;
            this.Loaded += this.Window_Loaded;
			this.InitializeComponent();
        }

        #region m_windowSettings

        // We don't save window settings in the xml anymore so we just do nothing here.
        //
        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }

        #endregion m_windowSettings
        
        #region Window

        private void Window_Initialized(object sender, System.EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            FontSize = Program.ApplicationFontSize;
            HasAlreadyAccepted = false;
            DidAcceptAgreement = false;
            // The handler must be present before any FireMessage call, because BeginInvoke is
            // given this event's delegate.
            this.PostMessage += this.OnPostedMessage;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Program.CultureChangedEvent += this.Program_CultureChangedEvent;
                Program.DisplayUnitsChangedEvent += this.Program_DisplayUnitsChangedEvent;

                XObject xWindowSettings = this.m_windowSettings.XWindowSettings;

                // Preselects the accept option. This also lets CanExecute enable Save straight
                // away.
                if (this.HasAlreadyAccepted == true)
                {
                    this.m_ctrlAcceptOption.IsChecked = true;
                    this.DidAcceptAgreement = true;
                }

                // This is set before DoApplyLanguage on purpose. If loading the agreement throws,
                // the catch block's FireMessage would otherwise be dropped and the window would
                // not close. DoUpdateWindow also needs the flag to do anything.
                this.m_isLoaded = true;
                
                this.DoApplyLanguage();
                this.DoUpdateWindow();
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, this.Title);
                // No message is passed, so DoSafeClose receives null and DialogResult is set to
                // null.
                this.FireMessage("DoSafeClose");							// do safe close.
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Clearing the flag stops new messages from being queued. Messages already queued on
            // the dispatcher still run.
            this.m_isLoaded = false;
            this.Initialized -= this.Window_Initialized;
            this.Loaded -= this.Window_Loaded;
            this.Closing -= this.Window_Closing;
            this.PostMessage -= this.OnPostedMessage;
            Program.CultureChangedEvent -= this.Program_CultureChangedEvent;
            Program.DisplayUnitsChangedEvent -= this.Program_DisplayUnitsChangedEvent;
            this.m_windowSettings.SaveWindowSettings -= m_windowSettings_SaveWindowSettings;
            this.m_windowSettings.HostWindow = null;
        }

        #endregion Window

        #region Window messages

        /// <summary>
        /// The overload chain fills in a null message and then Normal priority. Each level repeats
        /// the loaded check.
        /// </summary>
        private void FireMessage(string command)
        {
            if (this.m_isLoaded == true)
            {
                this.FireMessage(command, null);
            }
        }

        private void FireMessage(string command, object message)
        {
            if (this.m_isLoaded == true)
            {
                this.FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            if (this.m_isLoaded == true)
            {
                // The call is asynchronous, so the command runs after the current handler returns.
                // For example, Save stores DidAcceptAgreement first, and the close happens later.
                this.Dispatcher.BeginInvoke(priority, this.PostMessage, command, message);
            }
        }

        /// <summary>
        /// Runs commands queued by FireMessage. An unknown command throws, and the catch below logs
        /// the exception and shows it to the user.
        /// </summary>
        private void OnPostedMessage(string command, object message)
        {
            try
            {
                switch (command)
                {
                    case "DoUpdateWindow":
                        this.DoUpdateWindow();
                        break;

                    case "DoShowMessage":
                        MessageWindow.Show(this, message as string, Title);
                        break;

                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        break;

                    case "DoSafeClose":
                        // The message is the bool passed by the command bindings, or null when
                        // loading failed.
                        this.DoSafeClose((bool?)message);						// Perform a safe close: show a finish message and execute a close.
                        break;

                    case "DoUpdateAfterCultureChanged":
                        this.DoUpdateAfterCultureChanged();
                        break;

                    case "DoUpdateAfterDisplayUnitsChanged":
                        this.DoUpdateAfterDisplayUnitsChanged();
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
        /// Owned windows are closed first, then DialogResult is set, then this window is closed,
        /// which raises Window_Closing.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            //
            // first close owned windows
            //
            foreach (Window ownedWindow in this.OwnedWindows)
            {
                ownedWindow.Close();
            }

            this.DialogResult = result;

            //
            // close this window;
            //
            this.Close();                                                                           // fire close event.
        }

        private void DoUpdateWindow()
        {
            if (this.m_isLoaded == true)
            {
                // Forces WPF to requery CanExecute so the Save button's enabled state follows the
                // accept option.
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
                    ProgramContext.Current.AddSessionLogEntry("Trace:SupportAgreementWindow: CommandBinding=" + ((e.Command as RoutedUICommand).Name));
                    e.Handled = true;
                    this.FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry("Trace:SupportAgreementWindow: CommandBinding=" + ((e.Command as RoutedUICommand).Name));
                    e.Handled = true;
                    // An indeterminate (null) check state counts as not accepted.
                    this.DidAcceptAgreement =  this.m_ctrlAcceptOption.IsChecked ?? false;  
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
        /// CanExecute stays false unless it is set here, so neither command is available before the
        /// window has loaded. Save requires either a prior acceptance or the accept option being
        /// checked.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (this.m_isLoaded == true)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        e.CanExecute = (true);
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        if (this.HasAlreadyAccepted == false && this.m_ctrlAcceptOption.IsChecked != true)
                        {
                            // Can't save unless the user has explicitly chosen accept at this point.
                        }
                        else
                        {
                            e.CanExecute = (true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                this.FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        #endregion Window messages

        #region Language

        /// <summary>
        /// Sets the localized captions and then reloads the agreement. As a result, every culture
        /// change downloads the text again in the new culture.
        /// </summary>
        private void DoApplyLanguage()
        {
            this.Title = Program.ResourceLookup(ResourceKeyTypes.SupportAgreementWindow_Title);
            this.m_ctrlOK.Content = Program.ResourceLookup(ResourceKeyTypes.Common_OK);
            this.m_ctrlCancel.Content = Program.ResourceLookup(ResourceKeyTypes.Common_Cancel);
            this.m_ctrlRejectOptionLabel.Text = Program.ResourceLookup(ResourceKeyTypes.SupportAgreementWindow_NoAuthorize);
            this.m_ctrlAcceptOptionLabel.Text = Program.ResourceLookup(ResourceKeyTypes.SupportAgreementWindow_YesAuthorize);
            this.DoUpdateSupportAgreement();
        }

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
        /// Handlers for program-wide events only queue a command, so the update runs later through
        /// the dispatcher inside OnPostedMessage's exception handling.
        /// </summary>
        private void Program_CultureChangedEvent(object sender, EventArgs e)
        {
            if (this.m_isLoaded == true)
            {
                this.FireMessage("DoUpdateAfterCultureChanged");
            }
        }

        private void Program_DisplayUnitsChangedEvent(object sender, EventArgs e)
        {
            if (this.m_isLoaded == true)
            {
                this.FireMessage("DoUpdateAfterDisplayUnitsChanged");
            }
        }

        #endregion Language

        private void DoUpdateSupportAgreement()
        {
            // The accept option stays disabled while the text loads. If fetching or parsing
            // throws, the enable step below is never reached and the option stays disabled.
            this.m_ctrlAcceptOption.IsEnabled = false;
            using (System.IO.Stream rtfStream = DoGetSupportAgreementText())
            {
                FlowDocument doc = new FlowDocument();
                TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
                // Parses the RTF stream into the new document, replacing the empty range.
                range.Load(rtfStream, DataFormats.Rtf);
                this.m_ctrlMessage.Document = doc;
            }
            this.m_ctrlAcceptOption.IsEnabled = true;
        }

        /// <summary>
        /// Requires a support server session and throws a localized exception without one. The wait
        /// cursor is reset in finally on both the success and the failure path. The caller owns the
        /// returned stream and disposes it.
        /// </summary>
        private System.IO.Stream DoGetSupportAgreementText()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if(Program.SupportServerContext != null)
                {
                    var client = new StudioWebServicesProxy.StudioWebServiceProxyClient();
                    String rtfText = client.GetSupportAgreement(Program.SupportServerContext, Program.CurrentCulture.Name);
                    // The returned RTF string is encoded as UTF-8 bytes for TextRange.Load.
                    var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(rtfText));
                    return ms;
                }

                throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_NotLoggedInToPridanorSupportServer));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

    }
}
