/*
 * Lets the user upload a prepared support file to the support server and then turn it into a
 * support record. UI work is funneled through FireMessage, which queues a command string on the
 * window's dispatcher, where OnPostedMessage runs the matching step; the background upload thread
 * reports progress and completion this way. m_isLoaded gates that queue. m_isSendingToSupport is
 * raised in DoSendToSupport and cleared again when the upload fails or the record step ends; while
 * it is set, the window stays open and Save and Close are disabled. The order is: prepare the
 * transfer to get m_transferId, upload on a pool thread through TransferWorker and
 * FileTransferServiceWrapper, then create the record with that id and close.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Pridanor.Client.Common;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.FileTransfer;
using Pridanor.Tools.DataManager.StudioWebServicesProxy;

namespace Pridanor.Tools.DataManager
{
    public partial class SupportToolWindow : Window
    {
        /// <summary>
        /// Every Save flag is turned off in the constructor, so no size, location or window state
        /// is persisted for this dialog. The object is kept for HostWindow and the
        /// SaveWindowSettings hookup, whose handler does nothing.
        /// </summary>
        private WindowSettings m_windowSettings = new WindowSettings();

        /// <summary>
        /// Text written to the session log on initialize, close, each command and each send, and
        /// used as the prefix for command log entries.
        /// </summary>
        private const string TraceTitle = "Trace:SupportToolWindow";

        /// <summary>
        /// Single target of every FireMessage post. OnPostedMessage is attached in
        /// Window_Initialized and detached in Window_Closing.
        /// </summary>
        private event Action<string, object> PostMessage;

        #region Public Properties

        /// <summary>
        /// File to upload. While it is null, Save is disabled. DoCreateSupportRecord clears it
        /// after a record is created, so the same file cannot be sent again from this window.
        /// </summary>
        public XFileInfo PatientSupportFile { get; set; }

        #endregion // Public Properties

        /// <summary>
        /// Id returned by PrepareSupportFileTransferToServer. The same id is handed to
        /// TransferWorker and then to CreateSupportRecord, so all three server steps refer to one
        /// transfer. It is Guid.Empty until a send is prepared.
        /// </summary>
        private Guid m_transferId = Guid.Empty;

        public SupportToolWindow()
        {
            m_windowSettings.SaveSize = false;
            m_windowSettings.SaveLocation = false;
            m_windowSettings.SaveMinimized = false;
            m_windowSettings.SaveMaximized = false;
            m_windowSettings.HostWindow = this;
            m_windowSettings.SaveWindowSettings += new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);

            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            this.Initialized += new System.EventHandler(Window_Initialized);
            this.Loaded += new RoutedEventHandler(Window_Loaded);

            // Handlers are attached before InitializeComponent so Window_Initialized is already in
            // place when loading the XAML raises Initialized.
            InitializeComponent();
        }

        private void m_windowSettings_SaveWindowSettings(WindowSettings sender, XObject xWindowSettings)
        {
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);
            this.FontSize = Program.ApplicationFontSize;

            // From here on, FireMessage posts have a handler to run; it stays attached until
            // Window_Closing.
            PostMessage += OnPostedMessage;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both subscriptions are removed in Window_Closing.
                Program.CultureChangedEvent += new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent += new EventHandler(Program_DisplayUnitsChangedEvent);

                XObject supportApplicatonSettings = m_windowSettings.XWindowSettings;

                m_ctrlStatusMessage.Text = string.Empty;

                // Set before DoApplyLanguage and DoUpdateWindow, since DoUpdateWindow and every
                // FireMessage overload do nothing while it is false.
                m_isLoaded = true;

                DoApplyLanguage();

                DoUpdateWindow();

            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, Title);
                // The close request is queued only if the failure came after m_isLoaded was set;
                // before that, FireMessage drops it.
                FireMessage("DoSafeClose");
            }
        }

        /// <summary>
        /// A normal close detaches every handler attached in the constructor, Window_Initialized
        /// and Window_Loaded, and clears m_isLoaded so later posts from the upload thread are
        /// dropped. The -= lines remove the earlier subscriptions because delegates to the same
        /// method on the same instance compare equal.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!m_isSendingToSupport)
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                m_isLoaded = false;

                this.Initialized -= new EventHandler(Window_Initialized);
                this.Loaded -= new RoutedEventHandler(Window_Loaded);
                this.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);
                PostMessage -= OnPostedMessage;
                Program.CultureChangedEvent -= new EventHandler(Program_CultureChangedEvent);
                Program.DisplayUnitsChangedEvent -= new EventHandler(Program_DisplayUnitsChangedEvent);

                m_windowSettings.SaveWindowSettings -= new WindowSettings.SaveWindowSettingsDelegate(m_windowSettings_SaveWindowSettings);
                m_windowSettings.HostWindow = null;
            }
            else
            {
                // Don't close because we're sending support file.
                e.Cancel = true;
                // The message is queued rather than shown here, so it appears after the close
                // attempt has been cancelled.
                FireMessage("DoShowMessage", Program.ResourceLookup(ResourceKeyTypes.CommonMessage_PleaseWaitUntilOperationHasFinished));
            }
        }

        #region Message Passing

        /// <summary>
        /// All three overloads check m_isLoaded, so nothing is queued before Window_Loaded or after
        /// Window_Closing has run.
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
                FireMessage(DispatcherPriority.Normal, command, message);
            }
        }

        private void FireMessage(DispatcherPriority priority, string command, object message)
        {
            if (m_isLoaded)
            {
                // BeginInvoke returns at once and raises PostMessage on the dispatcher's thread,
                // which lets callbacks from the upload thread reach the controls. Posts at the
                // same priority run in the order they were queued.
                this.Dispatcher.BeginInvoke(priority,
                    PostMessage,
                    command,
                    message);
            }
        }

        /// <summary>
        /// Runs on the dispatcher's thread for each queued command. An unknown command string
        /// throws into the catch below, so a misspelled command shows as an error box rather than
        /// being silently ignored.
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
                        MessageWindow.Show(this, message as string, Title);
                        break;

                    case "DoShowUnhandledException":
                        MessageWindow.Show(this, ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + message, Title,
                            MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        break;

                    case "DoSafeClose":
                        // The message is cast to bool?, so a plain FireMessage("DoSafeClose")
                        // gives a null DialogResult, while the Close command passes false.
                        DoSafeClose(message as bool?);
                        break;


                    case "DoUpdateAfterCultureChanged":
                        DoUpdateAfterCultureChanged();
                        break;

                    case "DoUpdateAfterDisplayUnitsChanged":
                        DoUpdateAfterDisplayUnitsChanged();
                        break;

                    case "DoCreateSupportRecord":
                        DoCreateSupportRecord();
                        break;

                    case "DoUpdateStatusMessage":
                        m_ctrlStatusMessage.Text = message as string;
                        break;

                    default:
                        throw new PridaNorException("Unknown command string in OnPostedMessage: " + command);
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageBox.Show(ProgramContext.TryResourceLookup("Common_UnhandledExceptionPrefix", "Unhandled Exception: ") + ex.Message, Title);
            }
        }

        /// <summary>
        /// Closes every owned window first, then sets DialogResult and closes this one.
        /// Window_Closing still cancels the close if a transfer is running.
        /// </summary>
        private void DoSafeClose(bool? result)
        {
            foreach (Window ownedWindow in this.OwnedWindows)
            {
                ownedWindow.Close();
            }

            this.DialogResult = result;
            this.Close();
        }

        #endregion Message Passing

        /// <summary>
        /// Derives the Send button and state text from the two flags and PatientSupportFile.
        /// Sending shows the in-progress text; a prepared file shows the ready texts and enables
        /// Send; otherwise Send is disabled and the texts are left as they were.
        /// </summary>
        private void DoUpdateWindow()
        {
            if (m_isLoaded)
            {
                bool isSendEnabled = false;
                if (m_isSendingToSupport)
                {
                    m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_TransferInProgress);
                }
                else if (PatientSupportFile != null)
                {
                    m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_SupportFilePrepared);
                    m_ctrlCurrentState.Text = Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_ReadyToTransfer);
                    isSendEnabled = true;
                }

                m_ctrlSendToSupport.IsEnabled = isSendEnabled;

                // Makes WPF ask CommandBinding_CanExecute again, since flag changes made by posted
                // messages do not by themselves refresh the state of the Save and Close commands.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Close is marked handled and queued as DoSafeClose with false. Save runs DoSendToSupport
        /// at once on this thread. Errors are logged and then shown through the queue.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgramContext.Current.AddSessionLogEntry(TraceTitle);

                if (e.Command == ApplicationCommands.Close)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    
                    e.Handled = true;
                    FireMessage("DoSafeClose", false);
                }
                else if (e.Command == ApplicationCommands.Save)
                {
                    ProgramContext.Current.AddSessionLogEntry(TraceTitle + ": CommandBinding=" + (e.Command as RoutedUICommand).Name);
                    DoSendToSupport();
                }
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                FireMessage("DoShowUnhandledException", ex.Message);
            }
        }

        /// <summary>
        /// CanExecute starts false and is only ever set true. Before loading, nothing can run;
        /// Close is allowed only while no transfer runs, and Save also needs a PatientSupportFile.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                if (m_isLoaded)
                {
                    if (e.Command == ApplicationCommands.Close)
                    {
                        if (!m_isSendingToSupport)
                        {
                            e.CanExecute = true;
                        }
                    }
                    else if (e.Command == ApplicationCommands.Save)
                    {
                        if (PatientSupportFile != null && !m_isSendingToSupport)
                        {
                            e.CanExecute = true;
                        }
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
        /// Stored in the dependency property Program.CurrentCultureProperty on this window;
        /// DoUpdateAfterCultureChanged copies Program.CurrentCulture into it.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return (CultureInfo)this.GetValue(Program.CurrentCultureProperty); }
            set { this.SetValue(Program.CurrentCultureProperty, value); }
        }

        /// <summary>
        /// Set in Window_Loaded and cleared in Window_Closing; it gates FireMessage, DoUpdateWindow
        /// and command CanExecute.
        /// </summary>
        private bool m_isLoaded = false;
        /// <summary>
        /// True from just before the upload starts until the upload fails or DoCreateSupportRecord
        /// ends.
        /// </summary>
        private bool m_isSendingToSupport = false;

        #region Language and UOM
        private void DoApplyLanguage()
        {
            Title = Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_Title);
        }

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
        /// Posts rather than updating here, so the refresh runs on this window's dispatcher and
        /// only while the window is loaded.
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
        #endregion Language and UOM

        /// <summary>
        /// Start the upload process.
        /// </summary>
        private void DoSendToSupport()
        {
            // Runs on the UI thread from the Save command. The wait cursor covers only the session
            // check, the agreement and the transfer preparation; the upload keeps running after
            // the finally block resets the cursor.
            ProgramContext.Current.AddSessionLogEntry(TraceTitle);

            // Clear all the uploading result feedback.
            m_ctrlStatusMessage.Text = string.Empty;

            // Both checks must pass; otherwise only the status is cleared and the window
            // refreshed.
            if (PatientSupportFile != null && PatientSupportFile.IsNotNull())
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    Program.SupportServerCheckSession();
                    // A null SupportServerContext after the session check is reported as a
                    // communication failure.
                    if (Program.SupportServerContext != null)
                    {
                        // The agreement is acknowledged before preparation, and preparation must
                        // succeed before the upload, because the upload and the record both use
                        // the id it returns.
                        StudioWebServiceProxyClient webServiceClient = new StudioWebServiceProxyClient();

                        // Declare Customer Support Responsibility
                        webServiceClient.AcknowledgeSupportAgreement(Program.SupportServerContext);

                        // Notify Support server of the upcoming file transfer
                        string serialNumber = PatientSupportFile.GetAttribute<string>("SerialNumber");
                        // The serial number is read from the file's SerialNumber attribute and
                        // sent along with the file.
                        m_transferId = webServiceClient.PrepareSupportFileTransferToServer(Program.SupportServerContext, PatientSupportFile, serialNumber);

                        // The flag is raised before the upload is handed to a background thread,
                        // so a transfer that fails at once is cleared by its completion handler.
                        // Window_Closing and CommandBinding_CanExecute both read it to keep the
                        // dialog open and the Close button disabled for as long as the transfer runs.
                        m_isSendingToSupport = true;

                        // Start Sending file
                        DoStartTransferToServer();

                        // At this point, success messages will be handled through Transfer Progress events and HTTP thread
                        ProgramContext.Current.AddSessionLogEntry("DoStartTransferToServer() called.");
                    }
                    else
                    {
                        ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Warning, "Failed to check session or re-connect to server."));
                        MessageWindow.Show(this,
                            ResourceKeyTypes.SupportToolWindow_CommunicationErrorMessage,
                            ResourceKeyTypes.SupportToolWindow_FailedPreparingSupportFileTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.None);
                    }
                }
                catch (FaultException faultEx)
                {
                    // Code and SubCode can be null on a fault, so each falls back to an empty
                    // string.
                    string faultCode = faultEx.Code != null ? faultEx.Code.Name : string.Empty;
                    string subFaultCode = faultEx.Code != null && faultEx.Code.SubCode != null ? faultEx.Code.SubCode.Name : string.Empty;

                    // Index 1 is reused for both line breaks, so Message=A, Code=B, SubCode=C logs
                    // as three lines: "WebService Fault: Message=A", "Code=B", "SubCode=C".
                    string traceMessage = string.Format("WebService Fault: Message={0}{1}Code={2}{1}SubCode={3}",
                        faultEx.Message,
                        "\r\n",
                        faultCode,
                        subFaultCode);

                    ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, traceMessage));

                    ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, faultEx.ToString()));
                    // An ObjectAlreadyExists fault code gets its own localized message. Any other fault
                    // shows the server's text.
                    if (!string.IsNullOrEmpty(faultCode) && faultCode == ExceptionType.ObjectAlreadyExists.ToString())
                    {
                        MessageWindow.Show(this,
                            Program.ResourceLookup(ResourceKeyTypes.Exception_SupportRecordAlreadyExists),
                            Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_FailedPreparingSupportFileTitle),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.None);
                    }
                    else
                    {
                        MessageWindow.Show(this,
                            faultEx.Message,
                            Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_FailedPreparingSupportFileTitle),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.None);
                    }
                }
                catch (Exception ex)
                {
                    // Cleared here because the failure may come after the flag was raised, for
                    // example from DoStartTransferToServer.
                    m_isSendingToSupport = false;
                    ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                    MessageWindow.Show(this,
                        ex.Message,
                        Program.ResourceLookup(ResourceKeyTypes.SupportToolWindow_FailedPreparingSupportFileTitle),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.None);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }

            // Runs on every path, so the Send button and state text match whatever the flags and
            // file now are.
            DoUpdateWindow();
        }

        private void DoStartTransferToServer()
        {
            // A fresh proxy and worker are built for each send. The worker gets the id from
            // preparation and the direction Out.
            StudioWebServiceProxyClient webServiceClient = new StudioWebServiceProxyClient();

            FileTransferServiceWrapper fileTransferWrapper = new FileTransferServiceWrapper() { WebService = webServiceClient };
            TransferWorker transferWorker = new TransferWorker(Program.SupportServerContext, m_transferId, PatientSupportFile, TransferDirection.Out);

            // Attach a method to be called for progress values.
            transferWorker.TransferProgress += OnTransferProgress;

            // Send is wrapped in the ExecuteTransferWorker delegate so BeginInvoke can run it on a
            // thread-pool thread. OnTransferComplete is called on that thread when Send returns or
            // throws.
            ExecuteTransferWorker executeTransferWorker = transferWorker.Send;

            // Start sending asynchronously via HTTP Transfer
            executeTransferWorker.BeginInvoke(fileTransferWrapper, OnTransferComplete, null);

            // m_isSendingToSupport is already true, so this shows the in-progress text and
            // disables Send.
            DoUpdateWindow();
        }

        /// <summary>
        /// Has the same shape as TransferWorker.Send, so Send can be invoked asynchronously through
        /// it.
        /// </summary>
        private delegate void ExecuteTransferWorker(IFileTransferService fileTransferService);

        /// <summary>
        /// Runs on the thread that ran Send, so all UI work goes through FireMessage. EndInvoke
        /// rethrows any exception from Send. On success, record creation is queued; on failure, the
        /// flag is cleared and the message is kept for later.
        /// </summary>
        private void OnTransferComplete(IAsyncResult asyncResult)
        {
            string exceptionMessage = null;

            try
            {
                System.Runtime.Remoting.Messaging.AsyncResult result =
                    (System.Runtime.Remoting.Messaging.AsyncResult)asyncResult;

                ExecuteTransferWorker transferWorker =
                    (ExecuteTransferWorker)result.AsyncDelegate;

                transferWorker.EndInvoke(asyncResult);

                FireMessage("DoCreateSupportRecord");
            }
            catch (Exception ex)
            {
                m_isSendingToSupport = false;
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                exceptionMessage = ex.Message;
            }

            // Queued after DoCreateSupportRecord on success and ahead of DoShowMessage on failure,
            // all at Normal priority, so they run in that order.
            FireMessage("DoUpdateWindow");

            if (exceptionMessage != null)
            {
                FireMessage("DoShowMessage", exceptionMessage);
            }
        }

        /// <summary>
        /// Called for each progress update.
        /// </summary>
        /// <param name="sender">The Transfer Worker</param>
        /// <param name="e">Percentage completed and status</param>
        private void OnTransferProgress(object sender, TransferProgressEventArgs e)
        {
            // Events whose sender is not a TransferWorker are ignored.
            TransferWorker transferWorker = sender as TransferWorker;
            if (transferWorker != null)
            {
                // The Complete state shows the percentage format; any other state shows the
                // state's name in the status format.
                if (e.State == TransferState.Complete)
                {
                    // If we were at 100% , the Uploading is done and now we have to create a support record.
                    FireMessage("DoUpdateStatusMessage",
                        Program.ResourceLookup(ResourceKeyTypes.CommonMessage_TransferProgressPercentageStatusFormatString1, e.Percentage.ToString()));
                }
                else
                {
                    FireMessage("DoUpdateStatusMessage",
                        Program.ResourceLookup(ResourceKeyTypes.CommonMessage_TransferProgressStatusFormatString1, e.State.ToString()));
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread from the queue after a successful upload and identifies the upload
        /// by m_transferId. On success it clears the flag and PatientSupportFile, shows the done
        /// text and a confirmation, then queues a close with a null result.
        /// </summary>
        private void DoCreateSupportRecord()
        {
            try
            {
                m_ctrlStatusMessage.Text = Program.ResourceLookup(ResourceKeyTypes.CommonMessage_CreatingSupportRecordStatus);

                // Create the support record with the transferred file.
                StudioWebServiceProxyClient webServiceClient = new StudioWebServiceProxyClient();
                Guid supportId = webServiceClient.CreateSupportRecord(Program.SupportServerContext, m_transferId, PatientSupportFile);

                m_isSendingToSupport = false;
                // Cleared so Send stays disabled once the record exists. On any failure below, the
                // file stays set, so DoUpdateWindow enables Send again.
                PatientSupportFile = null;

                ProgramContext.Current.AddSessionLogEntry("Support record created. Id = " + CommonTools.ConvertToString(supportId));

                // Done is displayed only when this routine is all of the below has successfully run.
                m_ctrlStatusMessage.Text = string.Format("{0}{1}",
                    Program.ResourceLookup(ResourceKeyTypes.CommonMessage_CreatingSupportRecordStatus),
                    Program.ResourceLookup(ResourceKeyTypes.Common_Done));

                MessageWindow.Show(this,
                            ResourceKeyTypes.SupportToolWindow_ProductSupportRecordCreatedMessage,
                            ResourceKeyTypes.SupportToolWindow_ProductSupportRecordCreatedTitle);

                // Queued, so it runs only after this method's finally block and DoUpdateWindow.
                FireMessage("DoSafeClose");
            }
            catch (FaultException faultEx)
            {
                string faultCode = faultEx.Code != null ? faultEx.Code.Name : string.Empty;
                string subFaultCode = faultEx.Code != null && faultEx.Code.SubCode != null ? faultEx.Code.SubCode.Name : string.Empty;

                string traceMessage = string.Format("WebService Fault: Message={0}{1}Code={2}{1}SubCode={3}",
                    faultEx.Message, 
                    "\r\n", 
                    faultCode,
                    subFaultCode);

                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, traceMessage));

                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, faultEx.ToString()));
                // Failure messages put the localized failure text before the server's message and
                // show no title.
                MessageWindow.Show(this,
                    Program.ResourceLookup(ResourceKeyTypes.CommonMessage_SupportRecordCreationFailureMessage) + " : " + faultEx.Message,
                    null,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.None);
                    
            }
            catch (Exception ex)
            {
                ProgramContext.Current.AddSessionLogEntrySync(new LogEntry(LogEntryCategory.Error, ex.ToString()));
                MessageWindow.Show(this,
                    Program.ResourceLookup(ResourceKeyTypes.CommonMessage_SupportRecordCreationFailureMessage) + " : " + ex.Message,
                    null,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.None);
                    
            }
            finally
            {
                // Cleared on every path, so after a failed record step the window can be closed
                // and the Close command is enabled again.
                m_isSendingToSupport = false;
            }

            DoUpdateWindow();
        }

        /// <summary>
        /// Adapts the web service proxy to IFileTransferService for TransferWorker. Each
        /// server-bound call wraps the given XOnlineContext in a new Context and passes the
        /// transfer through unchanged. The client-bound calls throw NotSupportedException, because
        /// this window only uploads.
        /// </summary>
        private class FileTransferServiceWrapper : IFileTransferService
        {
            public StudioWebServiceProxyClient WebService { get; set; }

            public XFileTransfer BeginFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                return WebService.BeginFileTransferToServer(new Context(context), xFileTransfer);
            }

            public XFileTransfer SendFileToServer(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                return WebService.SendFileToServer(new Context(context), xFileTransfer);
            }

            public XFileTransfer EndFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                return WebService.EndFileTransferToServer(new Context(context), xFileTransfer);
            }

            public XFileTransfer AbortFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                return WebService.AbortFileTransferToServer(new Context(context), xFileTransfer);
            }

            public XFileTransfer BeginFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                throw new NotSupportedException();
            }

            public XFileTransfer SendFileToClient(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                throw new NotSupportedException();
            }

            public XFileTransfer EndFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                throw new NotSupportedException();
            }

            public XFileTransfer AbortFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
