/*
 * Runs Fetch from a caller-supplied URL query string in the args parameter. OnInitialized trims
 * args, requests the session's authenticator, reads device_family and builds a task runner for it.
 * IsAuthorized adds argument checks on top of the role check: pipe_result=true and some
 * custom_command values require particular auth type and role pairs. RunInternal runs pre-fetch
 * tasks, prefixes session_id and plugin_mode to the args, launches Fetch through FetchCommandBase
 * and registers the process. When Fetch completes, the pre-fetch tasks are disposed and post-fetch
 * tasks run, and their results are kept on the process.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Tasks;
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Util;

namespace Pridanor.Agent.Core.Commands
{
    [Command("fetch.run", RequiredRoles.Anonymous, RequiredRoles.Discovery, RequiredRoles.Clinic, RequiredRoles.Home)]
    public class LaunchFetch : FetchCommandBase<LaunchFetch>
    {
        private string commandArgs;
        private string deviceFamily;
        private IFetchHelper fetchHelper;
        private EventAggregatorManager aggregatorManager;
        private IFetchTaskLibrary fetchTaskLibrary;
        private EventTranslatorManager translatorManager;
        private FetchProcessManager fetchProcessManager;
        private FetchTaskRunner taskRunner;
        private DomainAuthenticatorManager authManager;
        private Thread launchThread = Thread.CurrentThread;

        public LaunchFetch(DomainAuthenticatorManager authManager, IFetchHelper fetchHelper, EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager, FetchProcessManager fetchProcessManager,
            IFetchTaskLibrary fetchTaskLibrary) : base(aggregatorManager, translatorManager, fetchHelper)
        {
            authManager.ThrowOnNull(() => authManager);
            fetchHelper.ThrowOnNull(() => fetchHelper);
            aggregatorManager.ThrowOnNull(() => aggregatorManager);
            fetchProcessManager.ThrowOnNull(() => fetchProcessManager);
            fetchTaskLibrary.ThrowOnNull(() => fetchTaskLibrary);

            this.authManager = authManager;
            this.fetchHelper = fetchHelper;
            this.aggregatorManager = aggregatorManager;
            this.fetchProcessManager = fetchProcessManager;
            this.fetchTaskLibrary = fetchTaskLibrary;
            this.translatorManager = translatorManager;

            requireUserSpace = true;
        }

        public override void OnInitialized()
        {
            Params.ValidateSingleNonEmptyParameter("args");
            commandArgs = Params.GetValue<string>("args").Trim();

            authManager.GetAuthenticator(SessionId);

            // The encoder is reset to the default before parsing; IsAuthorized does the same.
            HttpEncoder.Current = HttpEncoder.Default;
            var queryString = HttpUtility.ParseQueryString(commandArgs);
            // For example, args "device_family=abc&custom_command=pair" give "abc". A missing key
            // gives null, which is passed to FetchTaskRunner as is.
            deviceFamily = queryString["device_family"];
            taskRunner = new FetchTaskRunner(deviceFamily, fetchTaskLibrary);
        }

        private static bool IsAuthorizedToPipeResult(in ISessionContext context)
        {
            // Only V2 authentication with the Discovery role may pipe results.
            if (context.AuthType == AuthenticationType.V2 && context.AuthorizedRole == RequiredRoles.Discovery)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null command, or any command not listed, is allowed. "pair" needs V2 Discovery,
        /// "reset" and "blind" need V3 Clinic, and "reader.reset" accepts V3 Clinic, V3 Anonymous
        /// or V2 Discovery. For example, "reset" under V2 Discovery returns false.
        /// </summary>
        private static bool IsAuthorizedForCommand(AuthenticationType authType, string role, string command)
        {
            if (command != null)
            {
                switch (command)
                {
                    case "pair":
                        return authType == AuthenticationType.V2 && role == RequiredRoles.Discovery;
                    case "reset":
                    case "blind":
                        return authType == AuthenticationType.V3 && role == RequiredRoles.Clinic;
                    case "reader.reset":
                        return (authType == AuthenticationType.V3 && (role == RequiredRoles.Clinic || role == RequiredRoles.Anonymous))
                            || (authType == AuthenticationType.V2 && role == RequiredRoles.Discovery);
                    default:
                        return true;
                }
            }
            else
            {
                return true;
            }
        }

        public override bool IsAuthorized(in ISessionContext context)
        {
            var isAuthorized = base.IsAuthorized(context);

            // A failed base check is returned at once. With no args parsed, only the base result
            // counts.
            if(!isAuthorized || commandArgs == null)
            {
                return isAuthorized;
            }

            HttpEncoder.Current = HttpEncoder.Default;
            var argsQuery = HttpUtility.ParseQueryString(commandArgs);

            // Only the exact string "true" triggers this check; values such as "True" or "1" do
            // not.
            if(argsQuery["pipe_result"] == "true" && !IsAuthorizedToPipeResult(context))
            {
                return false;
            }

            var customCommand = argsQuery["custom_command"];
            if (!IsAuthorizedForCommand(context.AuthType, context.AuthorizedRole, customCommand))
            {
                return false;
            }

            return true;
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // Pre-fetch tasks run before the launch. Their tasks are disposed at once if the
            // launch fails; otherwise they are disposed when Fetch completes.
            var preFetchTaskResults = taskRunner.RunFetchTasks(FetchTaskType.PreFetchRunAlways);

            var commandResult = StartFetchCommand(context);

            if (!commandResult.HasErrors)
            {
                // No errors means the base Run has set FetchProcess, so it is safe to use here.
                FetchProcess.FetchTaskResults.AddRange(preFetchTaskResults);
                fetchProcessManager.AddRunningProcess(context.SessionId, FetchProcess);
                // The base class attached its own FetchCompleted handler first, so both handlers
                // run, in that order.
                FetchProcess.FetchCompleted += FetchCompleted;
                return commandResult;
            }
            else
            {
                CleanUpPreFetchTasks(preFetchTaskResults);
                return commandResult;
            }
        }

        private void FetchCompleted(object sender, System.EventArgs e)
        {
            // Only PreFetchRunAlways entries are disposed, so the post-fetch results added below
            // are left alone.
            CleanUpPreFetchTasks(FetchProcess.FetchTaskResults);

            var fetchTaskResults = taskRunner.RunFetchTasks(FetchTaskType.PostFetchRunAlways);
            FetchProcess.FetchTaskResults.AddRange(fetchTaskResults);
        }

        private static void CleanUpPreFetchTasks(System.Collections.Generic.IList<FetchTaskResult> fetchTaskResults)
        {
            if (fetchTaskResults != null)
            {
                foreach (var result in fetchTaskResults.Where(x => x.Task.Type == FetchTaskType.PreFetchRunAlways))
                {
                    result.Task.Dispose();
                }
            }
        }
        private CommandResult StartFetchCommand(ISessionContext context)
        {
            // For example, SessionId 7 and args "device_family=abc" give
            // "session_id=7&plugin_mode=true&device_family=abc". The field itself is rewritten,
            // and FetchCommandLine returns it.
            commandArgs = string.Format("session_id={0}&plugin_mode=true&{1}", SessionId, commandArgs);

            // This check is repeated in the base Run; this one fails before the event binding is
            // made.
            if (fetchHelper.IsFetchRunning)
            {
                return CommandResult.CreateAsError("Fetch is already running.", ResponseErrorCode.BadRequest);
            }

            aggregatorManager.GetEventAggregator(context.SessionId).BindCommandToFetchEvent(CommandName);
            return base.RunInternal(context);
        }

        public override string FetchCommandLine
        {
            get
            {
                return commandArgs;
            }
        }
    }
}
