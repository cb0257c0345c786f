using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands.FetchCommands
{
    /// <summary>
    ///     Receiver reset command
    /// </summary>
    [Command("receiver.reset", new[] { "Clinic" })]
    public class ReceiverReset : FetchCommandBase
    {
        private string receiverSerial;

        /// <inheritdoc />
        public ReceiverReset(IClarityCommandExecutor executor, IFetchTaskLibrary fetchTaskLibrary) : base(executor, fetchTaskLibrary)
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
            receiverSerial = Params.GetValue<string>(RESERIAL);
            ReadDeviceTypeAndAuth();
        }

        /// <inheritdoc/>
        protected override CommandResult RunReceiverApiCommand(in ISessionContext context, IClarityCommandExecutor executor, out bool disposeReceiverApi, out bool deviceCommunicationInProgress)
        {
            try
            {
                disposeReceiverApi = true;

                var resetStatus = executor.Reset(receiverSerial);

                if (resetStatus == FetchErrorCode.Success)
                {
                    return CommandResult.CreateAsComplete();
                }

                if (resetStatus == FetchErrorCode.DeviceSerialDoesNotMatch)
                {
                    return CommandResult.CreateAsError(resetStatus.FailureMessage(), ResponseErrorCode.NotFound);
                }

                return CommandResult.CreateAsError(resetStatus.FailureMessage(), ResponseErrorCode.InternalServerError);
            }
            finally
            {
                deviceCommunicationInProgress = false;
            }
        }
    }
}
