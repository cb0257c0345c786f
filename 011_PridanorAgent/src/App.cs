/*
 * Runs a local agent that accepts WebSocket connections, turns each connection into a command
 * session and sends JSON responses back to it. The constructor validates the name and version,
 * then builds a Unity container that holds shared session managers, resources and a response
 * adapter bound to SendMessage. Start creates a certificate-backed server and a plain loopback
 * server, plus a policy server on the plain port, and routes connect, message and close events
 * into the managers by session ID. Stop tears these down in reverse and always raises
 * OnAgentStopped. Culture helpers resolve the resources manager from the same container, so they
 * work only after construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pridanor.Agent.Core.Utils;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Pridanor.Agent.Models;
using Pridanor.Common;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Models;
using SuperSocket.WebSocket;
using Pridanor.Agent.Core.Fetch;
using Unity;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using Unity.Lifetime;
using Unity.Injection;
using Newtonsoft.Json.Linq;
using Pridanor.Agent.Core.Store;

namespace Pridanor.Agent
{
    public class App : IAgentApp
    {
        /// <summary>
        /// Marks the mnemonic letter in localized menu text; LocalizedMenuValueForKey reads the
        /// letter after it and can strip it.
        /// </summary>
        public static readonly char WINDOWS_SHORTCUT_CHAR = '&';
        /// <summary>
        /// The secure server listens on 7111; the plain server uses 7110, which is also the port
        /// handed to the policy server in Start.
        /// </summary>
        public const int WSS_SECURE_PORT_NUMBER = 7111;
        public const int WS_PORT_NUMBER = 7110;
        /// <summary>
        /// Host name for the certificate-backed server; the plain server binds to the loopback
        /// address below instead.
        /// </summary>
        public const string WEBSOCKETS_HOST = "ws.uploadbridge.example";
        public const string WEBSOCKETS_IP_ADDRESS = "127.0.0.1";
        /// <summary>
        /// Resolved against AppPaths.ResourcesDirectory in Start, so AppPaths must already be set
        /// by Initialize.
        /// </summary>
        public const string SSL_CERT_FILE_NAME = "ws.uploadbridge.example-2019.pfx";
        public const string SSL_CERT_PASSWORD = null;
        public const string AGENT_PRODUCT_DISPLAY_NAME = "Pridanor Web Uploader - Agent";
        public string Name { get; private set; }
        public string Version { get; private set; }
        public string FetchVersion
        {
            // Falls back to "0.0.0" when the container is not built yet or no IFetchHelper is
            // registered, so callers always get a version string.
            get
            {
                if (container.IsNotNull() && container.IsRegistered<IFetchHelper>())
                {
                    return container.Resolve<IFetchHelper>().Version;
                }
                return "0.0.0";
            }
        }
        public bool IsRunning { get; private set; }
        public AppPaths AppPaths { get; private set; }
        private static JsonSerializerSettings serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public CultureInfo CurrentCulture
        {
            get
            {
                return container.Resolve<IResourcesManager<ResourceKeyTypes>>().CurrentCulture;
            }

            // An unsupported culture is not rejected; the manager switches to its fallback culture
            // instead.
            set
            {
                IResourcesManager<ResourceKeyTypes> resourcesManager = container.Resolve<IResourcesManager<ResourceKeyTypes>>();

                if (resourcesManager.IsSupportedCulture(value))
                {
                    resourcesManager.ChangeCulture(value);
                }
                else
                {
                    resourcesManager.ChangeCulture(resourcesManager.DefaultFallbackCulture);
                }
            }
        }

        /// <summary>
        /// Walks the preferred languages in order and stops at the first one the resources manager
        /// maps exactly or to its neutral culture, returning that target's name. Names that
        /// CultureInfo cannot parse, or that the lookup throws on, are swallowed and skipped.
        /// Returns null when nothing matches or the array is empty; e.g. ["xx-bad", "fr-CA"] skips
        /// the first and may return "fr" on a neutral match.
        /// </summary>
        public string GetBestFitLanguage(string[] preferredLanguages)
        {            
            CultureInfo cultureSelection = null;
            int i = 0;            
            IResourcesManager<ResourceKeyTypes> resourcesManager = container.Resolve<IResourcesManager<ResourceKeyTypes>>();

            while (cultureSelection == null && i < preferredLanguages.Length) 
            {
                try
                {
                    CultureInfo cultureInfo = new CultureInfo(preferredLanguages[i]);
                    MappedCultureEntry mappedCulture = resourcesManager.GetMappedCultureEntry(cultureInfo);

                    if (mappedCulture.Match == MappedCultureEntry.CultureMapType.Exact)
                    {
                        cultureSelection = mappedCulture.Target;
                    }
                    else if (mappedCulture.Match == MappedCultureEntry.CultureMapType.Neutral)
                    {
                        cultureSelection = mappedCulture.Target;
                    }
                }
                catch (Exception)
                {
                    /*NOOP*/
                }
                i++;
            }

            return cultureSelection == null ? null : cultureSelection.Name;
        }

        /// <summary>
        /// Built once in Initialize; every manager, handler and culture helper resolves its
        /// services from here.
        /// </summary>
        public UnityContainer container { get; private set; }

        /// <summary>
        /// Raised from Stop's finally block, so subscribers hear about a stop even if shutting a
        /// server down threw.
        /// </summary>
        public EventHandler<AgentStoppedEventArgs> OnAgentStopped;

        /// <summary>
        /// Static, so it is shared by all App instances and replaced by each constructor call.
        /// </summary>
        private static ILogger logger;
        private BootStrapper bootStrapper;
        private WebSocketServer secureWSServer;
        private WebSocketServer nonSecureWSServer;
        private FlashPolicyServer flashPolicyServer;
        /// <summary>
        /// Starts true; ToggleAvailability turns it off, after which new connections get no command
        /// session and messages get a 503 error.
        /// </summary>
        private bool isAvailable = true;
        private AppHelper appHelper;

        /// <summary>
        /// Rejects a null or blank name, version or bootstrapper, and a version that is not in
        /// X.X.X form, before anything is built.
        /// </summary>
        public App(string appName, string appVersion, BootStrapper bootStrapper)
        {
            appName.ThrowOnNullOrWhiteSpace(() => appName);
            appVersion.ThrowOnNullOrWhiteSpace(() => appVersion);
            bootStrapper.ThrowOnNull(() => bootStrapper);

            if (!SemanticVerParser.IsValidVersion(appVersion))
            {
                throw new ArgumentException("expected format 'X.X.X'", "appVersion");
            }

            logger = bootStrapper.GetLogger();            
            this.Name = appName;
            this.Version = appVersion;
            this.bootStrapper = bootStrapper;
            Initialize();
            logger.WriteInfo(appName + " " + appVersion + " Initialized");
        }

        /// <summary>
        /// IsRunning is set before any server starts, and any exception hands over to Stop so
        /// partly started servers are shut down. Nothing is hooked up or started unless the secure
        /// server is configured; the plain and policy servers start only inside that branch.
        /// serverStarted is overwritten at each step, so the "started" log reflects the last step
        /// checked, which is the policy server when the plain server exists.
        /// </summary>
        public void Start() 
        {
            this.IsRunning = true;
            try
            {
                logger.WriteInfo("Agent service registering for network notificiations");
                NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

                String filePathToSSLCert = Path.Combine(AppPaths.ResourcesDirectory, SSL_CERT_FILE_NAME);
                logger.WriteInfo("Agent service starting wss server");
                this.secureWSServer = appHelper.ConfigureWSServer(WEBSOCKETS_HOST, WSS_SECURE_PORT_NUMBER, filePathToSSLCert, SSL_CERT_PASSWORD, bootStrapper.GetSuperSocketLogFactory());

                //add a non ssl ws server
                this.nonSecureWSServer = appHelper.ConfigureWSServer(WEBSOCKETS_IP_ADDRESS, WS_PORT_NUMBER, null, null, null);

                if (secureWSServer != null)
                {
                    logger.WriteInfo("Agent service hooking up events to wss server");
                    HookupEvents(secureWSServer);
                    Boolean serverStarted = appHelper.StartServer(secureWSServer);

                    //start this server too, if started properly
                    if (nonSecureWSServer != null)
                    {
                        logger.WriteInfo("Agent service starting ws server");
                        serverStarted = appHelper.StartServer(nonSecureWSServer);
                        logger.WriteInfo("Agent service hooking up events to ws server");
                        HookupEvents(nonSecureWSServer);

                        logger.WriteInfo("Agent service starting flash policy server");
                        flashPolicyServer = appHelper.StartFlashPolicyServer(WS_PORT_NUMBER);
                        serverStarted = (flashPolicyServer != null);
                    }

                    if (serverStarted)
                    {
                        logger.WriteInfo("Agent service started");
                        if (Environment.UserInteractive)
                        {
                            logger.WriteInfo("Agent service started in user interactive mode");
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                logger.WriteError("Agent: unable to start, attempting to stop all services.", ex);
                Stop();
            }
        }

        /// <summary>
        /// Only logs the change; availability for clients is governed by isAvailable, not by the
        /// network state.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {            
            logger.WriteInfo(
                String.Format("Agent: Network availability changed IsAvailable:{0}",e.IsAvailable));
        }

        /// <summary>
        /// Each server is stopped before its handlers are removed, and the policy server is stopped
        /// only inside the plain server's branch, matching how Start created it. IsRunning stays
        /// true if stopping throws.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (this.secureWSServer != null)
                {
                    appHelper.StopServer(secureWSServer);
                    UnhookEvents(secureWSServer);
                }

                if (this.nonSecureWSServer != null)
                {
                    appHelper.StopServer(nonSecureWSServer);
                    UnhookEvents(nonSecureWSServer);

                    if (flashPolicyServer != null)
                    {
                        appHelper.StopFlashPolicyServer(flashPolicyServer);
                    }
                }

                logger.WriteInfo("Stopping the WS servers.");

                this.IsRunning = false;
            }
            catch (Exception ex)
            {
                logger.WriteError("Agent: Stopping services may have failed.", ex);
            }
            finally
            {
                if (this.OnAgentStopped != null)
                    this.OnAgentStopped(this, new AgentStoppedEventArgs());
            }

            return;
        }

        /// <summary>
        /// Takes effect for the next connection or message; sessions already open keep their
        /// command sessions.
        /// </summary>
        public void ToggleAvailability(bool isAvailable)
        {
            this.isAvailable = isAvailable;
        }

        #region Culture

        /// <summary>
        /// Uses the formatting lookup only when arguments are given, so keys without arguments are
        /// looked up as plain text.
        /// </summary>
        public string LocalizedValueForKey(string keyId, params string[] args)
        {
            IResourcesManager<ResourceKeyTypes> resources = container.Resolve<IResourcesManager<ResourceKeyTypes>>();

            if (args.IsNotNull() && args.Length > 0)
            {
                return resources.Lookup(keyId, args);
            }

            return resources.Lookup(keyId);
        }

        /// <summary>
        /// Returns the text and the letter after the first '&amp;' as its shortcut; a blank letter
        /// becomes "". With sanitizeText it removes every '&amp;' not followed by a space, walking
        /// segments from the end so earlier indexes stay valid. Example "Save &amp;As" splits into
        /// ["Save ", "As"], gives shortcut "A", and removes index 8-(2+1)=5 to give "Save As"; in
        /// "Fish &amp; Chips" the segment " Chips" keeps its '&amp;' and the shortcut is "".
        /// </summary>
        public Tuple<string, string> LocalizedMenuValueForKey(string keyId, bool sanitizeText = false)
        {
            string text = LocalizedValueForKey(keyId);
            string shortcutKey = "";
            
            if (text.Contains(WINDOWS_SHORTCUT_CHAR))
            {
                var windowsSplitValues = new List<string>(text.Split(WINDOWS_SHORTCUT_CHAR));
                shortcutKey = windowsSplitValues[1].Substring(0, 1);

                if (sanitizeText)
                {
                    int removedCharsCount = 0;
                    int removedChars = 0;
                    for (int i = windowsSplitValues.Count - 1; i > 0; i--)
                    {
                        if (!windowsSplitValues[i].StartsWith(" "))
                        {
                            // removedCharsCount measures the original tail already passed, and
                            // removedChars subtracts the characters taken out since, turning it
                            // into an index in the shortened text. For "A&b&c": remove index 5-2=3
                            // to get "A&bc", then 4-(1+1+2-1)=1 to get "Abc".
                            text = text.Remove(text.Length - (windowsSplitValues[i].Length + 1 + removedCharsCount - removedChars), 1);
                            removedChars++;
                        }
                        removedCharsCount += windowsSplitValues[i].Length + 1;
                    }
                }
            }

            return new Tuple<string, string>(text, shortcutKey.IsNullOrWhiteSpace() ? "" : shortcutKey);
        }
        #endregion Culture

        #region Private

        /// <summary>
        /// Order matters: the bootstrapper registers its services first, then the app registers
        /// itself and the session managers, which ContainerControlledLifetimeManager keeps as one
        /// instance per container. The response adapter wraps SendMessage so commands can reply
        /// through whichever server holds the session.
        /// </summary>
        private void Initialize()
        {
            logger = bootStrapper.GetLogger();
            appHelper = new AppHelper(logger);
            container = new UnityContainer();
            bootStrapper.InjectDependencies(container);
            container.RegisterInstance<IAgentApp>(this);
            container.RegisterType<CommandSessionManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<DomainAuthenticatorManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<EventAggregatorManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<EventTranslatorManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<FetchProcessManager>(new ContainerControlledLifetimeManager());
            UpdateServiceClientWrapper updateServelet = new UpdateServiceClientWrapper();
            updateServelet.ConfigFilePath = bootStrapper.GetConfigPath();
            updateServelet.logger = logger;
            logger.WriteInfo("initialized unbound UpdateServiceClientWrapper");
            container.RegisterInstance<UpdateServiceClientWrapper>(updateServelet);
            AppPaths = bootStrapper.GetAppPaths();
            // Needs AppPaths, so this must follow GetAppPaths.
            container.RegisterInstance<IAgentPublicKeys>(new AgentPublicKeys(AppPaths.AllUsersSharedDirectory));
            container.RegisterInstance<IResponseAdapter>(new ResponseAdapter(SendMessage));
        }

        /// <summary>
        /// Both servers share the same three handlers, so session IDs from either server land in
        /// the same managers.
        /// </summary>
        private void HookupEvents(WebSocketServer wsServer)
        {
            wsServer.ThrowOnNull(() => wsServer);
            wsServer.NewMessageReceived += NewMessageReceived;
            wsServer.NewSessionConnected += NewSessionConnected;
            wsServer.SessionClosed += SessionClosed;
            
        }

        /// <summary>
        /// Removes exactly the handlers HookupEvents added, so a stopped server can no longer reach
        /// the managers.
        /// </summary>
        private void UnhookEvents(WebSocketServer wsServer)
        {
            wsServer.ThrowOnNull(() => wsServer);
            wsServer.NewMessageReceived -= NewMessageReceived;
            wsServer.NewSessionConnected -= NewSessionConnected;
            wsServer.SessionClosed -= SessionClosed;
        }

        /// <summary>
        /// Every connection is logged, but while unavailable no command session is created, so
        /// later messages on it find none.
        /// </summary>
        private void NewSessionConnected(WebSocketSession session) 
        {
            appHelper.LogConnection(session);

            if (!this.isAvailable) 
            {
                logger.WriteInfo("New session logged, but ignored, as the service is not available.");
                return;
            }

            string sanitizedOrigin = AppHelper.SanitizeOrigin(session.Origin);

            AddCommandSession(session.SessionID, sanitizedOrigin);
        }

        /// <summary>
        /// Every manager holding per-session state is cleared by ID; a manager left out here would
        /// keep data for closed sessions.
        /// </summary>
        private void SessionClosed(WebSocketSession session, SuperSocket.SocketBase.CloseReason value)
        {
            appHelper.LogDisconnection(session);
            container.Resolve<CommandSessionManager>().CleanUpSession(session.SessionID);
            container.Resolve<EventTranslatorManager>().CleanUpSession(session.SessionID);
            container.Resolve<EventAggregatorManager>().CleanUpSession(session.SessionID);
            container.Resolve<DomainAuthenticatorManager>().CleanUpSession(session.SessionID);
            container.Resolve<FetchProcessManager>().CleanUpSession(session.SessionID);
        }

        /// <summary>
        /// The message is deserialized, then re-serialized indented without nulls for the log.
        /// While available it is passed to the session's command session by name and parameters;
        /// otherwise a 503 error is sent. Any exception, including bad JSON, is logged with the raw
        /// text and answered with a 400 error carrying an empty name.
        /// </summary>
        private void NewMessageReceived(WebSocketSession session, string value) 
        {
            string socketMessage = value;

            try
            {
                SocketMessage message = JsonConvert.DeserializeObject<SocketMessage>(socketMessage);
                string formattedMessage = JsonConvert.SerializeObject(message, Formatting.Indented, serializerSettings);
                logger.WriteInfo(
                    String.Format("Received: from session {0}{1}{2}",session.SessionID,Environment.NewLine,formattedMessage));
                
                if (this.isAvailable)
                {
                    CommandSession commandSession = container.Resolve<CommandSessionManager>().GetCommandSession(session.SessionID);

                    /* Temporary fix for Session does not exists error */
                    if (commandSession == null) 
                    {
                        // A session not yet found gets one more lookup after a one-second wait on
                        // this handler's thread before the message is logged as belonging to a
                        // closed session.
                        Thread.Sleep(1000);
                        commandSession = container.Resolve<CommandSessionManager>().GetCommandSession(session.SessionID);
                    }

                    if (commandSession != null)
                    {
                        commandSession.Start(message.name, message.parameters);
                    }
                    else
                    {
                        logger.WriteError($"New message recieved for already closed session {session.SessionID}", null);
                    }
                  
                }
                else 
                {
                    SendMessage(session.SessionID, SocketResponse.CreateError(message.name, "The service is unavailable",503));
                }
            }
            catch (Exception ex)
            {
                logger.WriteError(String.Format("Processing the following message failed: {0}",socketMessage), ex);
                SendMessage(session.SessionID, SocketResponse.CreateError(string.Empty, "The message could not be processed.", 400));
            }
        }

        /// <summary>
        /// Builds the per-connection state: a context carrying the ID, sanitized origin, app name
        /// and version, a command factory over the container, and the shared domain authenticator
        /// manager.
        /// </summary>
        private void AddCommandSession(string sessionId, string sanitizedOrigin)
        {
            SessionContext sessionContext = container.Resolve<SessionContext>();
            sessionContext.Init(sessionId, sanitizedOrigin, this.Name, this.Version);

            CommandSession commandSession = new CommandSession(
                sessionContext,
                new CommandFactory(container),
                container.Resolve<DomainAuthenticatorManager>());

            container.Resolve<CommandSessionManager>().AddCommandSession(commandSession);
        }

        /// <summary>
        /// Responses go only to sessions that still have a command session; others are dropped
        /// silently. The socket is looked up on the secure server first, then on the plain one, and
        /// a session found on neither gets nothing.
        /// </summary>
        private void SendMessage(string sessionId, SocketResponse fetchCommandRes, bool isResponseDataLogged = true)
        {
            var commandSession = container.Resolve<CommandSessionManager>().GetCommandSession(sessionId);

            if (commandSession == null)
                return;

            var formattedResponse = JsonConvert.SerializeObject(fetchCommandRes, Formatting.Indented, serializerSettings);
            if (isResponseDataLogged)
            {
                logger.WriteInfo($"Sending: to session: {sessionId}{Environment.NewLine}{formattedResponse}");
            }
            else
            {
                // Clears data only for the log copy; formattedResponse was serialized earlier, so
                // the sent message still carries the data, but the caller's object is left with
                // data cleared.
                fetchCommandRes.data = null;
                var formattedLogResponse = JsonConvert.SerializeObject(fetchCommandRes, Formatting.Indented, serializerSettings);
                logger.WriteInfo($"Sending: to session: {sessionId}{Environment.NewLine}{formattedLogResponse}");
            }          
            var socketSession = secureWSServer.GetSessionByID(sessionId);

            if(socketSession == null)
            {
                socketSession = nonSecureWSServer.GetSessionByID(sessionId);
            }

            if (socketSession != null) 
            {
                socketSession.Send(formattedResponse);
            }
        }
        #endregion
    }
}
