using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Xml;
using Pridanor.Receiver.Secure.Enumerations;
using Pridanor.Receiver.Secure.PInvoke;
using Pridanor.Receiver.Secure.Schema;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Provides the base API to communicate with a Pridanor receiver device.
    /// </summary>
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        #region --------------------------connect/disconnect--------------------------
        /// <summary>
        /// Start connection process.
        /// </summary>
        /// <param name="serialPortName">The windows name for the serial port that a Pridanor receiver is plugged into.</param>
        /// <param name="timeout">The maximum amount of time that the command is allowed to execute for.</param>
        /// <param name="baudRate">The baud rate to use to communicate with the receiver.</param>
        /// <param name="whileWaiting">If specified, this method will get called periodically while waiting for a receiver to connect.</param>
        /// <param name="waitForFirmwareApplication">If true then this method will wait for the firmware application to start.</param>
        private void DoConnect(string serialPortName, TimeSpan timeout, int baudRate, Action whileWaiting, bool waitForFirmwareApplication)
        {
            if (Connected)
            {
                throw new PridanorException(Resources.AlreadyConnectedException);
            }
            var start = DateTime.Now;
            bool connectDone = false;
            // wait for the receiver to show up on the port
            if (!WaitForReceiverOnPort(serialPortName, timeout, whileWaiting))
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.Timeout);
            }
            start = DateTime.Now;
            while (!connectDone)
            {
                try
                {
                    if (whileWaiting != null)
                    {
                        whileWaiting();
                    }
                    if (_port == null)
                    {
                        _port = new UsbSerialPort(serialPortName, baudRate);
                    }
                    else
                    {
                        _port.Connect(baudRate);
                    }
                    if (whileWaiting != null)
                    {
                        whileWaiting();
                    }
                    Ping(DefaultTimeout);
                    connectDone = true;
                }
                catch (ReceiverCommunicationException ex)
                {
                    ReleasePortAndCleanup();
                    if (IsIOError(ex))
                    {
                        // the receiver must have been unplugged while connecting
                        if (ReceiverApiHelpers.TimeoutReached(start, timeout) == false)
                        {
                            int sleepTime = 500;
                            double loopCount = PridanorConstants.TenSecondDelay.TotalMilliseconds / sleepTime;
                            for (int i = 0; i < loopCount; i++)
                            {
                                if (whileWaiting != null)
                                {
                                    whileWaiting();
                                }
                                Thread.Sleep(new TimeSpan(0, 0, 0, 0, sleepTime));
                            }
                            // try again
                            continue;
                        }
                    }
                    // we won't call DoDisconnect here since the port is probably already busted, just throw the exception up
                    throw;
                }
                try
                {
                    VerifyDeviceApiVersion();
                    VerifyReceiverPki();
                    // if this device does not support authentication then bail out now
                    if (!UnauthenticatedMode())
                    {
                        DoAuthentication(DefaultTimeout);
                        CachedFirmwareStatus = ReadFirmwareStatus();
                        if (CachedFirmwareStatus == FirmwareStatus.BootloaderRunning)
                        {
                            // we are going to wait for firmware app to be running
                            if (waitForFirmwareApplication)
                            {
                                try
                                {
                                    ReceiverApiHelpers.WriteDebugMessage("waiting for firmware application to start");
                                    DoWaitForFirmwareApplicationToRun(timeout, whileWaiting);
                                    ReceiverApiHelpers.WriteDebugMessage("firmware application is running");
                                }
                                catch (ReceiverCommunicationException e)
                                {
                                    if (e.Code == ReceiverErrorCode.TimeoutWaitingForFirmwareApplicationToStart)
                                    {
                                        // we timed out, don't fail the connect, the device will
                                        // have to be reconnected
                                        ReceiverApiHelpers.WriteDebugMessage("timed out waiting for firmware application to start");
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        ReceiverApiHelpers.WriteDebugMessage("reading firmware status");
                        CachedFirmwareStatus = ReadFirmwareStatus();
                        if (CachedFirmwareStatus == FirmwareStatus.ApplicationRunning)
                        {
                            ReceiverApiHelpers.WriteDebugMessage("firmware application is running");
                            _schemaInternal = GetReceiverSchema() as ReceiverSchema;
                        }
                        ReceiverApiHelpers.WriteDebugMessage("Is firmware app running:");
                        if (IsFirmwareApplicationRunning())
                        {
                            ReceiverApiHelpers.WriteDebugMessage("firmware application is running");
                            // get this so we can fail early if there was a problem
                            ReadPartitionInformation();
                            ReceiverApiHelpers.WriteDebugMessage("read partition information from receiver");
                        }
                    }
                }
                catch
                {
                    ReleasePortAndCleanup();
                    throw;
                }
                connectDone = true;
            }
        }
        #endregion

        #region --------------------------public methods--------------------------
        /// <summary>
        /// See <see cref="ISecureReceiverApi.GetReceiverSchema"/>.
        /// </summary>
        /// <returns>See <see cref="ISecureReceiverApi.GetReceiverSchema"/>.</returns>
        public IReceiverSchema GetReceiverSchema()
        {
            return DoGetReceiverSchema();
        }

        private IReceiverSchema DoGetReceiverSchema()
        {
            if (_schemaInternal != null)
            {
                return _schemaInternal;
            }
            return IsConnected() ? ReadDatabaseSchema() : throw new PridanorException(Resources.GeneralFailureException);
        }

        /// <summary>
        /// See <see cref="ISecureReceiverApi.ReadDatabaseSchema"/>.
        /// </summary>
        /// <returns>See <see cref="ISecureReceiverApi.ReadDatabaseSchema"/>.</returns>
        public IReceiverSchema ReadDatabaseSchema()
        {
            VerifyAuthenticatedMode();
            return IsFirmwareApplicationRunning() ? DoReadReceiverSchema() : null;
        }

        /// <summary>
        /// This method reads the database schema from the receiver.
        /// </summary>
        /// <returns>The <see cref="ReceiverSchema"/> that was read from the receiver.</returns>
        private ReceiverSchema DoReadReceiverSchema()
        {
            string schemaId = null;
            if (!HaveCachedFirmwareHeader)
            {
                ReadFirmwareHeader();
            }
            if (HaveCachedFirmwareHeader)
            {
                schemaId = (string)CachedFirmwareHeader[WellKnownRecordFieldNames.FirmwareHeaderSchemaID];
                if (IsSchemaInCache(schemaId))
                {
                    return GetSchemaFromCache(schemaId);
                }
            }
            if (!IsConnected())
            {
                throw new PridanorException(Resources.GeneralFailureException);
            }
            schemaId = (string)CachedFirmwareHeader[WellKnownRecordFieldNames.FirmwareHeaderSchemaID];
            var schema = new ReceiverSchema(ReadDatabaseSchemaXml());
            AddSchemaToCache(schemaId, schema);
            return schema;
        }

        /// <summary>
        /// This method waits for the firmware application to start on the receiver.
        /// </summary>
        /// <param name="timeout">The maximum amount of time to wait for.</param>
        /// <param name="whileWaiting">If specified, this action will be run while waiting for the application to start.</param>
        private void DoWaitForFirmwareApplicationToRun(TimeSpan timeout, Action whileWaiting)
        {
            if (UnauthenticatedMode())
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.AccessDenied);
            }
            DateTime startTime=DateTime.Now;
            TimeSpan sleepTime = new TimeSpan(0, 0, 1);
            // read the firmware status until we see the firmware application running
            // if we timeout then bail out
            CachedFirmwareStatus = ReadFirmwareStatus();
            while (CachedFirmwareStatus != FirmwareStatus.ApplicationRunning)
            {
                ReceiverApiHelpers.WriteDebugMessage("firmware application is now running");
                if (whileWaiting != null)
                {
                    whileWaiting();
                }
                if (ReceiverApiHelpers.TimeoutReached(startTime, timeout))
                {
                    throw new ReceiverCommunicationException(ReceiverErrorCode.TimeoutWaitingForFirmwareApplicationToStart);
                }
                Thread.Sleep(sleepTime);

                try
                {
                    CachedFirmwareStatus = ReadFirmwareStatus();
                }
                catch (ReceiverCommunicationException)
                {
                    // let it sleep a little bit just to see if that helps
                    Thread.Sleep(new TimeSpan(0, 0, 3));
                    // do an auth here to reset the connection
                    DoAuthentication(timeout);
                    // try again
                    CachedFirmwareStatus = ReadFirmwareStatus();
                }
            }
        }

        /// <summary>
        /// See <see cref="ISecureReceiverApi.Disconnect"/>.
        /// </summary>
        public void Disconnect()
        {
            DoDisconnect(false);
        }

        /// <summary>
        /// Disconnect from the device, doesn't throw.
        /// </summary>
        internal void DisconnectNoThrow()
        {
            DoDisconnect(true);
        }

        /// <summary>
        /// Disconnect from the device.
        /// </summary>
        /// <param name="silent">A value indicating whether exceptions should be suppressed during disconnect.</param>
        private void DoDisconnect(bool silent)
        {
            CachedFirmwareHeader = null;
            if (Connected)
            {
                _port.DoDisconnect(silent);
            }
        }

        /// <summary>
        /// See <see cref="ISecureReceiverApi.Ping"/>.
        /// </summary>
        /// <param name="timeout">See <see cref="ISecureReceiverApi.Ping"/>.</param>
        public void Ping(TimeSpan timeout)
        {
            var response = SendCommand(ReceiverCommand.Ping, timeout);
            ReceiverApiHelpers.VerifyPayloadLength(0, response.Length);
        }

        /// <summary>
        /// This method writes a command packet to the receiver.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="payload">An array of parameters to send in the command.</param>
        public void WriteGenericCommandPacket(ReceiverCommand command, params object[] payload)
        {
            var securityLevel = ReceiverApiHelpers.GetCommandSecurityLevel(command);
            DoWriteGenericCommandPacket(securityLevel, command, payload);
        }
        #endregion

        #region --------------------------support methods--------------------------
        /// <summary>
        /// Is the firmware application running. The cached firmware status is used when it shows the
        /// firmware application running, otherwise the status is read from the receiver again.
        /// </summary>
        /// <returns>True if the firmware app is running.</returns>
        private bool IsFirmwareApplicationRunning()
        {
            ReceiverApiHelpers.WriteDebugMessage("Is firmware app running");
            FirmwareStatus status = FirmwareStatus.Unknown;
            try
            {
                status = CachedFirmwareStatus;
                if (status != FirmwareStatus.ApplicationRunning)
                {
                    CachedFirmwareStatus = ReadFirmwareStatus();
                    status = CachedFirmwareStatus;
                }
            }
            finally
            {
                ReceiverApiHelpers.WriteDebugMessage("returning firmware app running");
            }
            return (status == FirmwareStatus.ApplicationRunning);
        }

        /// <summary>
        /// This method allows bootloader commands through but checks all other commands
        /// to ensure that the firmware application is running on the receiver.
        /// </summary>
        /// <param name="command">The command that is about to be sent to the receiver.</param>
        private void DoBootloaderCommandCheck(ReceiverCommand command)
        {
            // commands that are only weird boot commands are allowed through
            if (ReceiverApiHelpers.IsBootloaderCommand(command))
            {
                return;
            }
            // otherwise ensure the firmware application is running before sending the command
            DoFirmwareApplicationRunningCheck();
        }

        /// <summary>
        /// This method checks to ensure that the firmware application is running on the receiver.
        /// </summary>
        private void DoFirmwareApplicationRunningCheck()
        {
            if (!IsFirmwareApplicationRunning())
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.CommandNotAvailableInBootloaderMode);
            }
        }

        /// <summary>
        /// See <see cref="ISecureReceiverApi.SendCommand"/>.
        /// </summary>
        /// <param name="command">See <see cref="ISecureReceiverApi.SendCommand"/>.</param>
        /// <param name="maxWait">See <see cref="ISecureReceiverApi.SendCommand"/>.</param>
        /// <param name="parameters">See <see cref="ISecureReceiverApi.SendCommand"/>.</param>
        /// <returns>See <see cref="ISecureReceiverApi.SendCommand"/>.</returns>
        public byte[] SendCommand(ReceiverCommand command, TimeSpan maxWait, params object[] parameters)
        {
            return SendCommand(command, null, maxWait, parameters);
        }

        /// <summary>
        /// This method sends a command to the receiver.
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        /// <param name="worker">The background worker for this command, allows the user
        /// to cancel the execution of a command if it is long running.</param>
        /// <param name="maxWait">The amount of time to wait before giving up.</param>
        /// <param name="parameters">The command's parameters.</param>
        /// <returns>The response payload read from the receiver.</returns>
        public byte[] SendCommand(ReceiverCommand command, BackgroundWorker worker, TimeSpan maxWait, params object[] parameters)
        {
            var securityLevel = ReceiverApiHelpers.GetCommandSecurityLevel(command);
            return DoSendCommand(securityLevel, command, worker, maxWait, parameters);
        }

        /// <summary>
        /// This method sends a command to the receiver.
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        /// <param name="worker">The background worker for this command, allows the user
        /// to cancel the execution of a command if it is long running.</param>
        /// <param name="maxWait">The amount of time to wait before giving up.</param>
        /// <param name="parameters">The command's parameters.</param>
        /// <returns>The response payload read from the receiver.</returns>
        private byte[] DoSendCommand(SecurityLevel securityLevel, ReceiverCommand command, BackgroundWorker worker, TimeSpan maxWait, params object[] parameters)
        {
            if (worker != null)
            {
                AddCommandWorker(worker);
            }
            try
            {
                // write command packet
                DoWriteGenericCommandPacket(securityLevel, command, parameters);

                byte[] response;
                short echoedCommand;
                try
                {
                    // read response packet
                    response = DoReadGenericCommandPacket(securityLevel, maxWait, out echoedCommand);
                }
                catch (ReceiverCommunicationException e)
                {
                    // this means we lost synchronization somewhere, 99% of the time this is because the packets
                    // that we are sending are occasionally processed twice on the radio side because the retry timer
                    // on the radio side (1 second) is quicker than the checksum fail retry timer on the receiver side (3 seconds),
                    // the authentication is now out of sync here so we need to handle that.
                    if (e.Code == ReceiverErrorCode.ReauthenticateRequired)
                    {
                        // reauthenticate, if this fails then we will throw normally
                        DoAuthentication(Timeout);

                        // just try again, the next response sent from this point will be in the proper sync
                        DoWriteGenericCommandPacket(securityLevel, command, parameters);

                        // just try again, the next response sent from this point will be in the proper sync
                        response = DoReadGenericCommandPacket(securityLevel, maxWait, out echoedCommand);
                    }
                    else if (e.Code == ReceiverErrorCode.ConnectionReauthenticated)
                    {
                        // just try again, the next response sent from this point will be in the proper sync
                        DoWriteGenericCommandPacket(securityLevel, command, parameters);

                        // just try again, the next response sent from this point will be in the proper sync
                        response = DoReadGenericCommandPacket(securityLevel, maxWait, out echoedCommand);
                    }
                    else
                    {
                        throw;
                    }
                }
                ReceiverApiHelpers.VerifyResponseCommand(echoedCommand, response);
                return response;

            }
            finally
            {
                if (worker != null)
                {
                    RemoveCommandWorker();
                }
            }
        }

        /// <summary>
        /// This method sends a command to the receiver.  This
        /// should only be used for commands that have no
        /// response.
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        /// <param name="parameters">The command's parameters.</param>
        public void SendCommandNoResponse(ReceiverCommand command,params object[] parameters)
        {
            var securityLevel = ReceiverApiHelpers.GetCommandSecurityLevel(command);
            DoWriteGenericCommandPacket(securityLevel, command, parameters);
        }

        /// <summary>
        /// This method writes a command packet to the device, it will perform the authentication
        /// if required.
        /// </summary>
        /// <param name="securityLevel">The security level required for the specified command.</param>
        /// <param name="command">The command to be written.</param>
        /// <param name="payload">Any parameters to be sent along with the command.</param>
        private void DoWriteGenericCommandPacket(SecurityLevel securityLevel, ReceiverCommand command, params object[] payload)
        {
            // an unauthenticated connection only allows unauthenticated commands
            if (UnauthenticatedMode() && securityLevel != SecurityLevel.NotAuthenticated)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.AccessDenied);
            }

            // weird bootloader commands are exempted from this check
            DoBootloaderCommandCheck(command);

            // create packet
            var packet = CreatePacket();
            packet.ComposePacket(securityLevel, command, payload);

            ReceiverApiHelpers.DebugWriteByteArray(packet.GetPacket());

            // if command is not to be authenticated then just write
            // and be done with it
            if (securityLevel == SecurityLevel.NotAuthenticated)
            {
                NativeMethods.WriteGenericCommandPacket(_port.Handle, packet.GetPacket());
                return;
            }

            // write and automatically reauthenticate if required
            try
            {
                NativeMethods.WriteGenericCommandPacket_Secure(_port.Handle, packet.GetPacket());
                return;
            }
            catch (ReceiverCommunicationException e)
            {
                if (e.Code != ReceiverErrorCode.ReauthenticateRequired)
                {
                    throw;
                }
                // reauthenticate and if we still had an error then throw it
                DoAuthentication(Timeout);
            }
            // try again
            NativeMethods.WriteGenericCommandPacket_Secure(_port.Handle, packet.GetPacket());
        }

        /// <summary>
        /// Gets the size of the wellknown record from the schema.
        /// </summary>
        /// <param name="recordName">The name of the well known record.</param>
        /// <returns>The size of the record in bytes.</returns>
        public int GetWellKnownRecordSize(string recordName)
        {
            return GetWellKnownRecordSize(recordName, ReceiverSchema);
        }

        /// <summary>
        /// Gets the size of the wellknown record from the schema.
        /// </summary>
        /// <param name="recordName">The name of the well known record.</param>
        /// <param name="schema">The schema that describes the record.</param>
        /// <returns>The size of the record in bytes.</returns>
        public static int GetWellKnownRecordSize(string recordName, ReceiverSchema schema)
        {
            // normalize to lower
            recordName = recordName.ToLower();
            return schema[recordName].ByteLength;
        }

        /// <summary>
        /// Gets the size of the wellknown record from the schema.
        /// </summary>
        /// <param name="recordName">The name of the well known record.</param>
        /// <param name="xmlSchema">The schema document that describes the record.</param>
        /// <returns>The size of the record in bytes.</returns>
        public static int GetWellKnownRecordSize(string recordName, XmlDocument xmlSchema)
        {
            var schema = new ReceiverSchema(xmlSchema);
            // normalize to lower
            recordName = recordName.ToLower();
            return schema[recordName].ByteLength;
        }
        #endregion
    }
}
