/*
 * Validates a firmware update request and runs it on one receiver at a time. OnInitialized reads
 * and checks the image URL, the checksum, the timeouts, the serial and the device type, and throws
 * CommandParameterException on the first problem it finds. RunReceiverApiCommand claims a static
 * in-progress flag under a lock and calls executor.UpdateFirmware with a StatusHandlerEx that
 * reports progress. It clears the flag in a finally block, then posts an exit message carrying the
 * version details. The command returns an async result, so the outcome reaches the client through
 * the status handler rather than through the return value.
 */
using System;
using System.Linq;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Communications;
using Pridanor.Agent.Core.Fetch.Interfaces;
using Pridanor.Agent.Core.Fetch.Models;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Commands.FetchCommands
{
    /// <summary>
    ///     Receiver update command
    /// </summary>
    [Command("receiver.update", new[] { "Home", "Anonymous" })]
    public class ReceiverUpdate : FetchCommandBase
    {
        // Parameter names looked up in Params by OnInitialized; RESERIAL comes from the base
        // class.
        public const string FIRMWARE_IMAGE_URL_PARAMETER_NAME = "firmwareImageURL";
        public const string FIRMWARE_CHECKSUM_PARAMETER_NAME = "firmwareChecksum";
        public const string APPLICATION_TIMEOUT_PARAMETER_NAME = "writingApplicationTimeout";
        public const string RESOURCES_TIMEOUT_PARAMETER_NAME = "writingResourcesTimeout";
        public const string BOOTLOADER_TIMEOUT_PARAMETER_NAME = "writingBootloaderTimeout";
        public const string FIRMWARE_UPDATE_TIMEOUT = "firmwareUpdateTimeout";

        // Static, so it is shared by every ReceiverUpdate instance. It is set to true only inside
        // receiverUpdateCheckLock and reset in the finally block of RunReceiverApiCommand.
        private static bool _receiverUpdateInProgress;
        private static readonly object receiverUpdateCheckLock = new object();
        private string firmwareImageUrl;
        private string receiverSerial;
        private string fwImageChecksum;
        private int writingApplicationTimeout;
        private int writingResourcesTimeout;
        private int writingBootloaderTimeout;
        private int firmwareUpdateTimeout;
        // The device types IsDeviceSupported accepts; any other type makes OnInitialized throw.
        private readonly PridanorDeviceType[] allowedDevices = new[] { PridanorDeviceType.G7Receiver, PridanorDeviceType.G7PlusReceiver, PridanorDeviceType.BlockchargerReceiver,
                                                                     PridanorDeviceType.ONE, PridanorDeviceType.Blast, PridanorDeviceType.BlastPlus, PridanorDeviceType.SharpEagle };

        /// <inheritdoc />
        public ReceiverUpdate(IClarityCommandExecutor executor, IFetchTaskLibrary fetchTaskLibrary) : base(executor, fetchTaskLibrary)
        {
            permissionLevel = PermissionLevel.ReadWrite;
        }

        /// <summary>
        /// Determines if a receiver update is currently in progress.
        /// </summary>
        public static bool ReceiverUpdateInProgress
        {
            get => _receiverUpdateInProgress;
            private set => _receiverUpdateInProgress = value;
        }

        /// <inheritdoc />
        // This is where we process arguments and check for command parameter errors.
        // This method will run on the main ws thread before the command is given a thread.
        // It is expected that ws threads will be limited, so this method should be fast
        // unless it is really needed.
        public override void OnInitialized()
        {
            firmwareImageUrl = Params.GetValue<string>(FIRMWARE_IMAGE_URL_PARAMETER_NAME);

            // The domain check comes first, so a rejected URL throws before the checksum, timeouts
            // or serial are read.
            if (!DomainAndSchemeVerifier.IsWhitelistedDomain(firmwareImageUrl))
            {
                throw new CommandParameterException(
                    $"{firmwareImageUrl} is not a supported {FIRMWARE_IMAGE_URL_PARAMETER_NAME} param domain");
            }

            fwImageChecksum = Params.GetValue<string>(FIRMWARE_CHECKSUM_PARAMETER_NAME);

            if (fwImageChecksum.IsNullOrWhiteSpace())
            {
                throw new CommandParameterException($"Missing {FIRMWARE_CHECKSUM_PARAMETER_NAME} param");
            }

            // Each timeout is read as a long with a fallback and narrowed with Convert.ToInt32,
            // which throws OverflowException for values outside the int range. For example, an
            // absent writingResourcesTimeout gives 300.
            writingBootloaderTimeout = Convert.ToInt32(Params.GetValue(BOOTLOADER_TIMEOUT_PARAMETER_NAME, 120L));
            writingApplicationTimeout = Convert.ToInt32(Params.GetValue(APPLICATION_TIMEOUT_PARAMETER_NAME, 120L));
            writingResourcesTimeout = Convert.ToInt32(Params.GetValue(RESOURCES_TIMEOUT_PARAMETER_NAME, 300L));
            firmwareUpdateTimeout = Convert.ToInt32(Params.GetValue(FIRMWARE_UPDATE_TIMEOUT, 1020L));

            receiverSerial = Params.GetValue<string>(RESERIAL);

            if (receiverSerial.IsNullOrWhiteSpace())
            {
                throw new CommandParameterException("Missing reserial param");
            }

            // The device type check runs after ReadDeviceTypeAndAuth and compares the deviceType
            // field against allowedDevices.
            ReadDeviceTypeAndAuth();

            if (!IsDeviceSupported())
            {
                throw new CommandParameterException("Unsupported device type");
            }
        }

        /// <inheritdoc />
        protected override CommandResult RunReceiverApiCommand(in ISessionContext context, IClarityCommandExecutor executor, out bool disposeReceiverApi, out bool deviceCommunicationInProgress)
        {
            FWUpgradeResult firmwareUpdateResult = null;

            // The test and the set happen under one lock, so two concurrent commands cannot both
            // see false and both start an update. The second one gets BadRequest without calling
            // the executor.
            lock (receiverUpdateCheckLock)
            {
                if (ReceiverUpdateInProgress)
                {
                    disposeReceiverApi = true;
                    context.Logger?.WriteError("receiver.update command is already in progress.");
                    deviceCommunicationInProgress = true;
                    return
                        CommandResult.CreateAsError(
                            "Another firmware update is currently in progress on the server",
                            ResponseErrorCode.BadRequest);
                }

                ReceiverUpdateInProgress = true;
            }

            // The handler is built only after the flag has been claimed. UpdateFirmware uses it
            // for progress, and it posts the final exit message below.
            StatusHandlerEx statusHandler = new StatusHandlerEx(this.CommandName, context.SessionId, context.Logger,
                context.ResponseAdapter);
            var logger = context.Logger;

            try
            {
                firmwareUpdateResult = executor.UpdateFirmware(receiverSerial, firmwareImageUrl, fwImageChecksum,
                    writingApplicationTimeout, writingResourcesTimeout, writingBootloaderTimeout,
                    firmwareUpdateTimeout, statusHandler);
            }
            catch (Exception ex)
            {
                // This return still runs the finally block, so a failed update clears the flag and
                // does not block later updates.
                logger.WriteError($"receiver.update command failed", ex);
                return CommandResult.CreateAsError($"Error from fetch:{ex.Message}.",
                    ResponseErrorCode.InternalServerError);
            }
            finally
            {
                // These lines run on success and on exception alike; the early BadRequest path
                // above never reaches this block.
                disposeReceiverApi = true;
                deviceCommunicationInProgress = false;
                ReceiverUpdateInProgress = false;
            }

            var (resultDict, reasonDict) = StatusHandlerEx.CreateDataDict();
            // FirmwareVersion is always added, even when it is null. The application, resource and
            // bootloader versions and the description are added only when they are non-null.
            reasonDict.Add(FirmwareUpdateExitReasonValues.FirmwareVersion, firmwareUpdateResult?.FirmwareVersion?.Version);
            if (firmwareUpdateResult?.FirmwareVersion?.ApplicationVersion != null)
            {
                reasonDict.Add(FirmwareUpdateExitReasonValues.ApplicationVersion,
                    firmwareUpdateResult.FirmwareVersion.ApplicationVersion);
            }

            if (firmwareUpdateResult?.FirmwareVersion?.ResourceVersion != null)
            {
                reasonDict.Add(FirmwareUpdateExitReasonValues.ResourceVersion,
                    firmwareUpdateResult.FirmwareVersion.ResourceVersion);
            }

            if (firmwareUpdateResult?.FirmwareVersion?.BootloaderVersion != null)
            {
                reasonDict.Add(FirmwareUpdateExitReasonValues.BootloaderVersion,
                    firmwareUpdateResult.FirmwareVersion.BootloaderVersion);
            }

            if (firmwareUpdateResult?.Description != null)
            {
                reasonDict.Add(FirmwareUpdateExitReasonValues.Description,
                    firmwareUpdateResult.Description);
            }

            // HasError chooses the exit reason: the receiver's own error code, or
            // FirmwareUpdateComplete.
            if (firmwareUpdateResult.HasError)
            {
                statusHandler.PostExitMessage(resultDict, firmwareUpdateResult.ReceiverError);
            }
            else
            {
                statusHandler.PostExitMessage(resultDict, ReceiverAction.FirmwareUpdateComplete);
            }

            // Async completion, because the success or failure was already posted through
            // statusHandler.
            return CommandResult.CreateAsAsync();
        }

        // Linear Contains over the seven allowed types; deviceType must already be set when this
        // runs.
        private bool IsDeviceSupported()
        {
            return allowedDevices.Contains(this.deviceType);
        }
    }
}
