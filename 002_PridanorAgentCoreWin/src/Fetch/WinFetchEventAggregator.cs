/*
 * Listens on Windows named pipes for messages from the Fetch process and raises them as .NET
 * events. Binding a command records it in a dictionary keyed by pipe name. The first time a name
 * is seen, binding also starts a thread that opens a server pipe and waits asynchronously for a
 * client. When a client connects, the matching reader parses the text. It raises FetchEventFired
 * for the shared fetch-event pipe and ClientCallbackFired for a per-event callback pipe.
 * OnInitialized must run before any binding, since it creates the dictionary and the thread
 * manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json;

namespace Pridanor.Agent.Core.Win.Fetch
{
    public class WinFetchEventAggregator : SessionResource, IFetchEventAggregator
    {
        /// <summary>
        /// Every binding made through BindCommandToFetchEvent shares this one pipe, so each such
        /// call replaces the command that later fetch events are reported under.
        /// </summary>
        public const string FetchEventOutgoingPipeName = @"\\.\pridanor\fetch\event";
        public const string BaseCallbackPipeNameName = @"\\.\pridanor\plugin\callback\";

        private ILogger logger;
        /// <summary>
        /// Held while binding the fetch-event pipe, and for the subscription check after any pipe
        /// accepts a client.
        /// </summary>
        private readonly object fetchEventOutgoingPipeLockObject = new object();
        /// <summary>
        /// Keyed by pipe name; a pipe with no entry has its accepted connections closed unread.
        /// </summary>
        private Dictionary<string, CommandBinding> subscribedBindings;
        private NamedPipeThreadManager threadManager;

        public virtual event EventHandler<FetchEventArgs> FetchEventFired;
        public virtual event EventHandler<CallbackEventArgs> ClientCallbackFired;

        public WinFetchEventAggregator(string sessionId, ILogger logger)
            : base(sessionId)
        {
            ObjectExtensions.ThrowOnNull(logger, () => logger);
            this.logger = logger;
        }

        protected override void OnInitialized()
        {
            subscribedBindings = new Dictionary<string, CommandBinding>();
            threadManager = new NamedPipeThreadManager(SessionId);
        }

        protected override void OnDisposed()
        {
            // With the bindings cleared, any listener that accepts a client after disposal returns
            // without reading.
            subscribedBindings.Clear();
            threadManager.Dispose();
        }

        public CommandBinding BindCommandToCalback(string commandName, string eventName, int eventId, CommandResponseFormat responseFormat)
        {
            commandName.ThrowOnNullOrWhiteSpace(() => commandName);
            eventName.ThrowOnNullOrWhiteSpace(() => eventName);

            // Zero and negative ids are rejected; the id becomes the suffix of the callback pipe
            // name.
            if (eventId <= 0)
                throw new ArgumentException("must be greater than 0", "eventId");

            var pipeName = GetCallbackPipeName(eventId);

            var retVal = new FetchEventCommandBinding(SessionId, commandName, eventName, responseFormat);
            // Passing false means this pipe stops listening once its first message has been
            // handled.
            BindPipeToCommand(pipeName, retVal, ReadCallbackFromPipe, false);

            return retVal;
        }

        public CommandBinding BindCommandToFetchEvent(string commandName)
        {
            commandName.ThrowOnNullOrWhiteSpace(() => commandName);

            var retVal = new CommandBinding(SessionId, commandName, CommandResponseFormat.SingleValue);

            lock (fetchEventOutgoingPipeLockObject)
            {
                BindPipeToCommand(FetchEventOutgoingPipeName, retVal, ReadFetchEventFromPipe, true);
            }

            return retVal;
        }

        public CommandBinding GetCommandBinding(string bindingName)
        {
            // Looks up by pipe name, not command name, and returns null instead of throwing when
            // nothing is bound.
            return subscribedBindings.ContainsKey(bindingName) ? subscribedBindings[bindingName] : null;
        }

        private void BindPipeToCommand(string pipeName, CommandBinding binding, Action<string, NamedPipeServerStream> pipeStreamHandler, bool keepPipeOpen)
        {
            // A listener thread starts only for a pipe name not yet in the dictionary; rebinding a
            // known name just swaps the binding that later messages are reported under.
            if (!IsBindingSubscribed(pipeName))
            {
                // The thread only creates the server pipe and begins the asynchronous wait, then
                // ends; reading runs in the connection callback.
                var thread = new Thread(() => NamedPipeThreadListenStart(pipeName, pipeStreamHandler, keepPipeOpen));
                thread.Name = $"Listening Thread for pipe {pipeName}";
                threadManager.Start(thread);
            }

            subscribedBindings[pipeName] = binding;
        }
        

        private bool IsBindingSubscribed(string bindingKey)
        {
            return subscribedBindings.ContainsKey(bindingKey);
        }

        private PipeSecurity SetUpPipeSecurity()
        {
            var pipeSecurity = new PipeSecurity();
            // The agent's own account gets full control, and any authenticated Windows account may
            // read and write, so a client under another signed-in user can connect.
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));

            var sid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            var pipeAccessRule = new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow);
            pipeSecurity.AddAccessRule(pipeAccessRule);

            return pipeSecurity;
        }

        /// <summary>
        /// Opens one server instance, allowing up to 10 per name, and handles a single connection
        /// in its callback. When keepPipeOpen is set, the callback calls this method again before
        /// its own instance is disposed, so a new instance is waiting before the old one closes.
        /// </summary>
        private void NamedPipeThreadListenStart(string pipe, Action<string, NamedPipeServerStream> pipeStreamHandler, bool keepPipeOpen)
        {
            try
            {
                // Pipe access rules are Windows' own; other systems (Mono) take the pipe without them.
                var server = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? new NamedPipeServerStream(pipe, PipeDirection.InOut, 10, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, SetUpPipeSecurity())
                    : new NamedPipeServerStream(pipe, PipeDirection.InOut, 10, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                // The server is passed as the state object, so the callback ends and disposes
                // exactly the instance that accepted the client.
                server.BeginWaitForConnection((asyncResult) =>
                {
                    using (NamedPipeServerStream localServer = (NamedPipeServerStream)asyncResult.AsyncState)
                    {
                        try
                        {
                            localServer.EndWaitForConnection(asyncResult);
                        
                            lock (fetchEventOutgoingPipeLockObject)
                            {
                                // Returns for pipes no longer bound, and the using block then
                                // closes the connection without reading it.
                                if (!IsBindingSubscribed(pipe)) return;
                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            logger.WriteError(
                                $"In BeginWaitForConnection in NamedPipeThreadListenStart(), Thread aborting! pipe: {pipe}", ex);
                            return;
                        }
                        catch (Exception ex)
                        {
                            logger.WriteError($"In BeginWaitForConnection in  NamedPipeThreadListenStart() pipe: {pipe}", ex);
                            return;
                        }


                        // On Windows, waits until the client has read all bytes written to the
                        // pipe before the handler runs.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) localServer.WaitForPipeDrain();
                        pipeStreamHandler.Invoke(pipe, localServer);

                        if (keepPipeOpen)
                            NamedPipeThreadListenStart(pipe, pipeStreamHandler, keepPipeOpen);
                    }
                }, server);
            }
            catch (ThreadAbortException ex)
            {
                // A failure while creating the server is logged and not retried, so that pipe name
                // stops listening.
                logger.WriteError($"In NamedPipeThreadListenStart(), Thread aborting! pipe: {pipe}", ex);
            }
            catch (Exception ex)
            {
                logger.WriteError($"In NamedPipeThreadListenStart() pipe: {pipe}", ex);
            }
        }

        /// <summary>
        /// Reads until the client closes its end, then raises ClientCallbackFired with the bound
        /// command name, the payload and the event id taken from the pipe name.
        /// </summary>
        private void ReadCallbackFromPipe(string pipe, NamedPipeServerStream serverStream)
        {
            using (StreamReader sr = new StreamReader(serverStream))
            {
                string jsonString = sr.ReadToEnd();
                try
                {
                    // Takes the text after "callback\": for event id 42 the pipe is
                    // \\.\pridanor\plugin\callback\42 and eventId is the string "42".
                    var eventId =
                        pipe.Substring(pipe.IndexOf(@"callback\") + @"callback\".Length);

                    var binding = GetCommandBinding(pipe);
                    logger.WriteInfo($"pipe: {pipe}, Result: {jsonString}");

                    // With JsonAsText the text is parsed into a Json.NET object; any other format
                    // passes the raw string through.
                    var callback = binding.ResponseFormat == CommandResponseFormat.JsonAsText
                        ? JsonConvert.DeserializeObject(jsonString.ToString())
                        : jsonString;

                    if (this.ClientCallbackFired != null)
                    {
                        this.ClientCallbackFired.Invoke(this, new CallbackEventArgs
                        {
                            name = binding.CommandName,
                            data = callback,
                            eventId = eventId
                        });
                    }
                    else
                    {
                        logger.WriteWarning("eventHandler is null");
                    }


                }
                catch (Exception e)
                {
                    // Errors are logged and not rethrown, so they do not escape the pipe callback.
                    logger.WriteError("In ReadCallbackFromPipe()", e);
                }
            }

        }

        /// <summary>
        /// Parses the message into a FetchEvent and raises FetchEventFired with the bound command's
        /// session and name. A message on a pipe without a binding is logged as a warning and
        /// dropped.
        /// </summary>
        private void ReadFetchEventFromPipe(string pipe, NamedPipeServerStream serverStream)
        {
            // The pipe is closed by the caller once the next listener is up: under Mono, closing a pipe name's last
            // instance drops the connections already waiting on it (Fetch's next messages).
            using (StreamReader sr = new StreamReader(serverStream, System.Text.Encoding.UTF8, true, 1024, true))
            {
                string jsonString = sr.ReadToEnd();

                try
                {
                    // Parsing comes first, so malformed text reaches the catch below, raw JSON
                    // included, even when no binding exists.
                    FetchEvent fetchEvent = FetchEvent.CreateFromJson(jsonString);

                    var binding = GetCommandBinding(pipe);

                    if (binding == null)
                    {
                        logger.WriteWarning($"In ReadFetchEventFromPipe, unable to find binding for pipe {pipe}, session: {this.SessionId}");
                        return;
                    }

                    // Empty messages and those containing the <lordator> marker are left out of
                    // the info log but are still raised as events.
                    if (!string.IsNullOrEmpty(jsonString) && !jsonString.Contains("<lordator>"))
                    {
                    logger.WriteInfo($"In ReadFetchEventFromPipe, reading from pipe: {pipe}, command: {binding.CommandName}, message: {jsonString}, session: {this.SessionId}");
                    }

                    if (this.FetchEventFired != null)
                    {
                        var args = FetchEventArgs.Create(binding.SessionId, binding.CommandName, fetchEvent);
                        this.FetchEventFired.Invoke(this, args);
                    }
                }
                catch (Exception e)
                {
                    string msg = $"In ReadFetchEventFromPipe, unable to handle stream for pipe: {pipe}, json: {jsonString}";
                    logger.WriteError(msg, e);
                }
            }
        }

        private static string GetCallbackPipeName(int eventId)
        {
            return BaseCallbackPipeNameName + eventId;
        }
    }
}
