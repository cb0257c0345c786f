using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands.FetchCommands
{
    /// <summary>
    ///     Reader reset command
    /// </summary>
    [Command("reader.reset", new[] { "Discovery", "Clinic", "Anonymous" })]
    public class ReaderReset : FetchCommandBase
    {
        private string readerSerial;

        /// <inheritdoc />
        public ReaderReset(IClarityCommandExecutor executor, IFetchTaskLibrary fetchTaskLibrary) : base(executor, fetchTaskLibrary)
        {
            permissionLevel = PermissionLevel.ReadWrite;
        }

        /// <inheritdoc />
        // This is where we process arguments and check for command parameter errors.
        // This method will run on the main ws thread before the command is given a thread.
        // It is expected that ws threads will be limited, so this method should be fast
        // unless it is really needed.
        public override void OnInitialized()
        {
            readerSerial = Params.GetValue<string>(RESERIAL);
            ReadDeviceTypeAndAuth();
        }
        /// <inheritdoc/>
        public override bool IsAuthorized(in ISessionContext context)
        {
            if (!base.IsAuthorized(in context))
            {
                return false;
            }
            // authorize by midware version
            if (context.AuthType == AuthenticationType.V3 &&
                (context.AuthorizedRole == RoleNames.DataUploadProvider || context.AuthorizedRole == RoleNames.DataStorage))
            {
                return true;
            }
            if (context.AuthType == AuthenticationType.V2)
            {
                return context.AuthorizedRole == RequiredRoles.Discovery;
            }
            return false;
        }

        /// <inheritdoc/>
        protected override CommandResult RunReceiverApiCommand(in ISessionContext context, IClarityCommandExecutor executor, out bool disposeReceiverApi, out bool deviceCommunicationInProgress)
        {
            try
            {
                disposeReceiverApi = true;

                var resetStatus = executor.ResetReader(readerSerial).Result;

                if (resetStatus == FetchErrorCode.DeviceNotFound ||
                    resetStatus == FetchErrorCode.DeviceSerialDoesNotMatch)
                {
                    return CommandResult.CreateAsError(resetStatus.FailureMessage(), ResponseErrorCode.NotFound);
                }

                if (resetStatus != FetchErrorCode.Success)
                {
                    return CommandResult.CreateAsError(resetStatus.FailureMessage(), ResponseErrorCode.InternalServerError);
                }

                return CommandResult.CreateAsComplete();
            }
            finally
            {
                deviceCommunicationInProgress = false;
            }
        }
    }
}
