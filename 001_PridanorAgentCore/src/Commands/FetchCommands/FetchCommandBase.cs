/*
 * Runs receiver commands through an executor, with ReaderPair as the concrete command that pairs
 * with a transmitter by its ID. A subclass calls ReadDeviceTypeAndAuth during initialization,
 * which builds auth parameters and initializes the executor. RunInternal then runs pre-fetch
 * tasks, raises the static ReceiverCommandInProgress flag and delegates to RunReceiverApiCommand.
 * It turns not-connected, timeout and unknown-software-number exceptions into error results. Its
 * finally block disposes the executor unless the subclass opted out, and it also disposes the
 * pre-fetch tasks.
 */
using System;
using System.Linq;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Fetch.Tasks;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Pridanor.Receiver.Secure;
using Newtonsoft.Json.Linq;
using ClarityAuthenticator = Pridanor.Agent.Core.Fetch.ClarityAuthenticator;

namespace Pridanor.Agent.Core.Commands.FetchCommands
{
    public abstract class FetchCommandBase : CommandBase, ICommand
    {
        /// <summary>
        /// Initialized by ReadDeviceTypeAndAuth, handed to the subclass by RunInternal, and
        /// disposed there afterwards unless the subclass asks otherwise.
        /// </summary>
        private IClarityCommandExecutor executor;
        private IFetchTaskLibrary fetchTaskLibrary;
        /// <summary>
        /// Replaced with a new runner on every RunInternal call.
        /// </summary>
        private FetchTaskRunner taskRunner;
        public const string RECEIVER_GENERATION_PARAMETER_NAME = "receiverGeneration";
        public const string RECEIVER_AUTH_URL_PARAMETER_NAME = "receiverAuthUrl";
        public const string RECEIVER_AUTH_TOKEN_PARAMETER_NAME = "receiverAuthToken";
        public const string RESERIAL = "reserial";

        protected PridanorDeviceType deviceType;
        protected ClarityAuthenticator.ClarityAuthParameters authParameters;
        /// <summary>
        /// Set by each subclass constructor; ReadDeviceTypeAndAuth copies it into authParameters,
        /// so it must be assigned before that method runs.
        /// </summary>
        protected PermissionLevel permissionLevel;
        /// <summary>
        /// Static, so one flag is shared by every fetch command; RunInternal passes it to the
        /// subclass as an out argument, so the subclass writes straight into this field.
        /// </summary>
        internal static bool ReceiverCommandInProgress;

        /// <summary>
        /// Performs the device work; implementations must assign both outs, where
        /// disposeReceiverApi false keeps the executor alive after the call.
        /// </summary>
        protected abstract CommandResult RunReceiverApiCommand(
            in ISessionContext context,
            IClarityCommandExecutor executor,
            out bool disposeReceiverApi,
            out bool deviceCommunincationInProgress);

        protected FetchCommandBase(
            IClarityCommandExecutor executor,
            IFetchTaskLibrary fetchTaskLibrary)
        {
            {
                this.executor = executor;
                this.fetchTaskLibrary = fetchTaskLibrary;
            }
            // The null checks run on the stored fields, after both are assigned.
            this.executor.ThrowOnNull(() => this.executor);
            this.fetchTaskLibrary.ThrowOnNull(() => this.fetchTaskLibrary);
        }

        protected sealed override CommandResult RunInternal(in ISessionContext context)
        {
            taskRunner = new FetchTaskRunner("d6", this.fetchTaskLibrary);
            // Pre-fetch tasks run before any receiver work, and their results are kept so the
            // finally block can dispose those tasks.
            var fetchTasksResults = taskRunner.RunFetchTasks(FetchTaskType.PreFetchRunAlways);

            // Starts true so the executor is disposed even if the subclass throws before assigning
            // it.
            bool disposeReceiverApi = true;

            try
            {
                // Raised before the call so the flag is up while the subclass talks to the device.
                ReceiverCommandInProgress = true;
                return RunReceiverApiCommand(context, executor, out disposeReceiverApi, out ReceiverCommandInProgress);
            }
            catch (ReceiverNotConnectedException notFoundEx)
            {
                // A missing receiver becomes a NotFound error result rather than a thrown
                // exception.
                context?.Logger?.WriteError(notFoundEx.Message, notFoundEx);
                return CommandResult.CreateAsError(notFoundEx.Message, ResponseErrorCode.NotFound);
            }
            catch (ReceiverCommunicationException commEx)
            {
                // Only request timeouts are posted, logged and turned into a RequestTimeout
                // result; every other code is rethrown after the finally block runs.
                switch (commEx.Code)
                {
                    case ReceiverCommunicationExceptionCode.RequestTimeout:
                        DataPostHelper.SendMessage(commEx.LogParameters(), context.Domain, context.Logger);
                        context.Logger.WriteError("d6", commEx);
                        return CommandResult.CreateAsError(commEx.Message, ResponseErrorCode.RequestTimeout);
                    default:
                        throw commEx;
                }
            }
            catch (UnknownSWNumberException swVersionEx)
            {
                // The unknown software number is posted and appended to the NotFound result's
                // error text.
                DataPostHelper.SendMessage(swVersionEx.LogParameters(), context.Domain, context.Logger);
                context.Logger.WriteError("d3", swVersionEx);
                return CommandResult.CreateAsError("d7" + swVersionEx.SWNumber, ResponseErrorCode.NotFound);
            }
            finally
            {
                // Runs on success, on handled errors and on rethrow alike.
                if (disposeReceiverApi)
                {
                    executor.Dispose();
                }

                // Only PreFetchRunAlways tasks are disposed, even if the runner returned results
                // of other types.
                if (fetchTasksResults != null)
                {
                    foreach (var result in fetchTasksResults
                        .Where(x => x.Task.Type == FetchTaskType.PreFetchRunAlways))
                    {
                        result.Task.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the device type, defaulting to G5Scout, along with the access token and the
        /// refresh URL. Device types whose numeric value is 30 or more need both the token and the
        /// URL to be non-blank, or MissingCommandParameterException is thrown before the executor
        /// is touched. Lower values let nulls through into authParameters.
        /// </summary>
        protected void ReadDeviceTypeAndAuth()
        {
            deviceType = Params.GetEnumValue<PridanorDeviceType>(
                RECEIVER_GENERATION_PARAMETER_NAME,
                PridanorDeviceType.G5Scout);

            string clarityAccessToken = Params.GetValue<string>(
                RECEIVER_AUTH_TOKEN_PARAMETER_NAME,
                null);

            string clarityRefreshUrl = Params.GetValue<string>(
                RECEIVER_AUTH_URL_PARAMETER_NAME,
                null);

            if ((int)deviceType >= 30)
            {
                if (clarityAccessToken.IsNullOrWhiteSpace() || clarityRefreshUrl.IsNullOrWhiteSpace())
                {
                    throw new MissingCommandParameterException("d1" +
                        "d11" +
                        "d12" +
                        "d13" +
                        "d14");
                }
            }

            authParameters = new ClarityAuthenticator.ClarityAuthParameters(
                clarityAccessToken,
                clarityRefreshUrl,
                permissionLevel);

            executor.Initialize(deviceType, authParameters, null);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited Run.
        /// </summary>
        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(context);
        }
    }

    [Command(
        "reader.pair",
        "Discovery")]
    public class ReaderPair : FetchCommandBase
    {
        /// <summary>
        /// Read from the command parameters in OnInitialized.
        /// </summary>
        private string transmitterId;

        public ReaderPair(
            IClarityCommandExecutor executor,
            IFetchTaskLibrary fetchTaskLibrary)
            : base(
                  executor,
                  fetchTaskLibrary)
        {
            // Assigned here so it is already set when OnInitialized calls ReadDeviceTypeAndAuth.
            permissionLevel = PermissionLevel.ReadWrite;
        }

        /// <summary>
        /// Reads the transmitter ID first, then the device type and auth, which also initializes
        /// the executor.
        /// </summary>
        public override void OnInitialized()
        {
            transmitterId = Params.GetValue<string>("d16");
            ReadDeviceTypeAndAuth();
        }

        protected override CommandResult RunReceiverApiCommand(
            in ISessionContext context,
            IClarityCommandExecutor executor,
            out bool disposeReceiverApi,
            out bool deviceCommunicationInProgress)
        {
            try
            {
                // The executor is disposed after every pairing attempt.
                disposeReceiverApi = true;

                // Blocks until the asynchronous pairing call finishes.
                FetchErrorCode result = executor.PairWithTransmitter(transmitterId).Result;

                // Detection failures and cancellation map to NotFound, ErrOk maps to completion
                // and any other code maps to InternalServerError. For example,
                // ErrMultipleTransmittersDetected yields a NotFound error that carries its failure
                // message.
                switch (result)
                {
                    case FetchErrorCode.ErrNoReceiverConnected:
                    case FetchErrorCode.ErrMultipleReceiversDetected:
                    case FetchErrorCode.ErrNoTransmittersDetected:
                    case FetchErrorCode.ErrMultipleTransmittersDetected:
                    case FetchErrorCode.ErrNoPairingDevicesDetected:
                    case FetchErrorCode.CancelledError:
                        return CommandResult.CreateAsError(
                            result.FailureMessage(),
                            ResponseErrorCode.NotFound);
                    case FetchErrorCode.ErrOk:
                        return CommandResult.CreateAsComplete();
                    default:
                        return CommandResult.CreateAsError(
                            result.FailureMessage(),
                            ResponseErrorCode.InternalServerError);
                }
            }
            finally
            {
                // Because the caller binds this out to the static ReceiverCommandInProgress, the
                // flag is cleared whether pairing returns or throws.
                deviceCommunicationInProgress = false;
            }
        }
    }
}
