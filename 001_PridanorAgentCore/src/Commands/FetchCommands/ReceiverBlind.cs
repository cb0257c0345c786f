/*
 * Implements the "receiver.blind" command. OnInitialized reads the receiver serial and must run
 * before RunReceiverApiCommand, which passes that serial to the executor's Blind call and turns
 * the returned fetch error code into a command result.
 */
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands.FetchCommands
{
    [Command("receiver.blind", "Clinic")]
    public class ReceiverBlind : FetchCommandBase
    {
        private string receiverSerial;

        public ReceiverBlind(IClarityCommandExecutor executor, IFetchTaskLibrary fetchTaskLibrary)
            : base(executor, fetchTaskLibrary)
        {
            // Blinding a receiver needs read-write permission.
            this.permissionLevel = PermissionLevel.ReadWrite;
        }

        public override void OnInitialized()
        {
            receiverSerial = Params.GetValue<string>(RESERIAL);

            ReadDeviceTypeAndAuth();
        }

        protected override CommandResult RunReceiverApiCommand(in ISessionContext context, IClarityCommandExecutor executor, out bool disposeReceiverApi, out bool deviceCommunicationInProgress)
        {
            try
            {
                // Set before the call, so disposal is requested whether Blind succeeds or fails.
                disposeReceiverApi = true;
                var errorCode = executor.Blind(receiverSerial);

                // Every code other than None becomes NotFound, using that code's failure message.
                return errorCode switch
                {
                    Fetch.Models.FetchErrorCode.None => CommandResult.CreateAsComplete(),
                    _ => CommandResult.CreateAsError(errorCode.FailureMessage(), ResponseErrorCode.NotFound)
                };
            }
            finally
            {
                // The finally block clears this flag even when Blind throws.
                deviceCommunicationInProgress = false;
            }
        }
    }
}
