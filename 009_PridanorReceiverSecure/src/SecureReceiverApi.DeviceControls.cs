using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Pridanor.Receiver.Secure.Schema;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Provides methods to communicate with G6 receivers.
    /// </summary>
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        private void DoDisplayLcdTestPattern(IDynamicEnumeration color, bool isSolidBlock, ushort coordinateX, ushort coordinateY, ushort blockedOutAreaWidth, ushort blockedOutAreaHeight)
        {
            var write = CreateEmptyRecord(WellKnownRecordNames.DisplayTest);
            write[WellKnownRecordNames.Color] = color;
            write[WellKnownRecordNames.AreaBlockedOut] = isSolidBlock;
            write[WellKnownRecordNames.X] = coordinateX;
            write[WellKnownRecordNames.Y] = coordinateY;
            write[WellKnownRecordNames.BlockedOutAreaWidth] = blockedOutAreaWidth;
            write[WellKnownRecordNames.BlockedOutAreaHeight] = blockedOutAreaHeight;
            WriteCommandRecord(ReceiverCommand.DisplayLcdTestPattern, write);
        }

        /// <summary>
        /// Stops a device's CGM session. 
        /// </summary>
        public void StopCgmSession()
        {
            var result = SendCommand(ReceiverCommand.StopCgmSession, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(0, result.Length);
        }

        /// <summary>
        /// Informs the device to turn off BLE.
        /// </summary>
        public void SetBleOff()
        {
            var result = SendCommand(ReceiverCommand.SetBleOff, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(0, result.Length);
        }

        /// <summary>
        /// Sets the device's BLE sleep state.
        /// </summary>
        /// <param name="sleepStateOn">Determines whether or not the device's BLE sleep state is turned on.</param>
        public void SetBleSleepState(bool sleepStateOn)
        {
            var result = SendCommand(ReceiverCommand.SetBleSleepState, Timeout, sleepStateOn ? (byte) 1 : (byte) 0);
            ReceiverApiHelpers.VerifyPayloadLength(0, result.Length);
        }

        /// <summary>
        /// Writes the given transmitter ID to the device.
        /// </summary>
        /// <param name="transmitterId">The transmitter ID to write.</param>
        public void WriteTransmitterId(string transmitterId)
        {
            if (String.IsNullOrEmpty(transmitterId))
            {
                throw new ArgumentException(Resources.FormatConvenienceFunctionCodeDataRecordNullOrEmpty(WellKnownRecordNames.TransmitterId), nameof(transmitterId));
            }

            try
            {
                // NOTE: don't pass the transmitterID to ReceiverApiHelpers.AsciiStringToBytes because
                // ReceiverApiHelpers.AsciiStringToBytes ignores characters it doesn't expect.
                if (transmitterId.Length != 6)
                {
                    throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.ExpectedTransmitterIdLength, 6), nameof(transmitterId));
                }

                var bytes = ReceiverApiHelpers.AsciiStringToBytes(transmitterId);
                if (bytes.Length != 6)
                {
                    throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.DecodedStringLengthIsUnexpected, bytes.Length), nameof(transmitterId));
                }

                ReceiverApiHelpers.VerifyPayloadLength(SendCommand(ReceiverCommand.WriteTransmitterId, Timeout, bytes).Length, 0);
            }
            catch (ArgumentException ex)
            {
                throw new PridanorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the transmitter ID written to the device.
        /// </summary>
        /// <returns>The transmitter ID read from the device.</returns>
        public string ReadTransmitterId()
        {
            var result = SendCommand(ReceiverCommand.ReadTransmitterId, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(6, result.Length);
            return ReceiverApiHelpers.BytesToAsciiString(result);
        }

        /// <summary>
        /// Writes the pairing code to the device.
        /// </summary>
        /// <param name="pairingCode">
        /// <para>The four-digit pairing code.</para>
        /// <para>The read-only <see cref="IConnectionInfo.PairingCode"/> property specifies the pairing code provided by the device.</para>
        /// </param>
        public void WritePairingCode(string pairingCode)
        {
            if (String.IsNullOrEmpty(pairingCode))
            {
                throw new ArgumentException(Resources.FormatConvenienceFunctionNullOrEmpty(nameof(WritePairingCode)), nameof(pairingCode));
            }

            try
            {
                // NOTE: don't pass the pairingCode to ReceiverApiHelpers.AsciiStringToBytes because
                // ReceiverApiHelpers.AsciiStringToBytes ignores characters it doesn't expect.
                if (pairingCode.Length != 4)
                {
                    throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.ExpectedPairingCodeLength, 4), nameof(pairingCode));
                }

                var bytes = ReceiverApiHelpers.AsciiStringToBytes(pairingCode);
                if (bytes.Length != 4)
                {
                    throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.DecodedStringLengthIsUnexpected, bytes.Length), nameof(pairingCode));
                }

                ReceiverApiHelpers.VerifyPayloadLength(SendCommand(ReceiverCommand.WriteParingCode, Timeout, bytes).Length, 0);
            }
            catch (ArgumentException ex)
            {
                throw new PridanorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the pairing code written to the device.
        /// </summary>
        /// <returns>The pairing code.</returns>
        public string ReadPairingCode()
        {
            var results = SendCommand(ReceiverCommand.ReadPairingCode, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(4, results.Length);
            return ReceiverApiHelpers.BytesToAsciiString(results);
        }

        /// <summary>
        /// Sets the USB charging state.
        /// </summary>
        /// <typeparam name="T">The enumeration type that <paramref name="stateEnum"/> must derive from.</typeparam>
        /// <param name="stateEnum">A <see cref="EnumNames.UsbChargingState"/> enumeration.</param>
        public void WriteChargerState<T>(T stateEnum) where T : Enum
        {
            var state = CreateEnumeration(EnumNames.UsbChargingState, Convert.ToInt32(stateEnum));
            WriteChargerState(state);
        }

        /// <summary>
        /// Sets the USB charging state.
        /// </summary>
        /// <param name="state">Must specify a <see cref="EnumNames.UsbChargingState"/> enumeration.</param>
        public void WriteChargerState(IDynamicEnumeration state)
        {
            VerifyCorrectEnumerationName(state, EnumNames.UsbChargingState);
            SendCommand(ReceiverCommand.WriteChargerCurrentSetting, Timeout, state.ToByte());
        }

        /// <summary>
        /// Puts the receiver's Power Mode in Storage mode and disconnects from it. 
        /// </summary>
        public void SetStorageModeAndDisconnect()
        {
            // Make a local copy of the Power Mode that tells it to put the receiver in Storage mode.
            var powerModeStorage = CreateEnumeration(EnumNames.PowerMode, EnumValueNames.PowerMode.Storage);

            // Send the command that requests the selected Power Mode.
            SendCommandNoResponse(ReceiverCommand.SetPowerMode, powerModeStorage);

            // Try to read any response in case we accidentally catch the device before it powers
            // down. If the device responds with an ACK, this means the device accidentally didn't
            // go into Storage mode.
            try
            {
                // Use a read timeout of 1 second.
                ReadGenericCommandPacket(new TimeSpan(0, 0, 1), out short _);
            }
            // The device should usually end up closing its socket before we get a chance to read
            // and verify that it failed (that it didn't enter Storage mode).
            catch (ReceiverCommunicationException ex) when (ex.Code == ReceiverErrorCode.ReadPortFailed || ex.Code == ReceiverErrorCode.Timeout)
            {
                DisconnectNoThrow();
            }
            catch (ReceiverCommunicationException ex) when (ex.Code == ReceiverErrorCode.InsufficientAuthority)
            {
                throw;
            }
            catch (PridanorException)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the Power Mode.
        /// </summary>
        /// <typeparam name="T">The enumeration type that <paramref name="modeEnum"/> must derive from.</typeparam>
        /// <param name="modeEnum">Must specify a <see cref="EnumNames.PowerMode"/> enumeration.</param>
        public void SetPowerMode<T>(T modeEnum) where T : Enum
        {
            var powerMode = CreateEnumeration(EnumNames.PowerMode, Convert.ToInt32(modeEnum));
            SetPowerMode(powerMode);
        }

        /// <summary>
        /// Sets the Power Mode. 
        /// </summary>
        /// <param name="mode">Must specify a <see cref="EnumNames.PowerMode"/> enumeration.</param>
        /// <remarks>
        /// Use the more specialized <see cref="SetStorageModeAndDisconnect"/> method to put the device
        /// in Storage mode. This method does not account for the BLE disconnect that happens in this
        /// situation.
        /// </remarks>
        public void SetPowerMode(IDynamicEnumeration mode)
        {
            VerifyCorrectEnumerationName(mode, EnumNames.PowerMode);

            if ((DynamicEnumeration) mode == EnumValueNames.PowerMode.Storage)
            {
                // Let's override the timeout behavior and give the user some indication he did this incorrectly
                // and perhaps also some instructions on how to do it correctly.
                throw new ArgumentException(Resources.DoNotSendStorageModeCommand, nameof(mode));
            }

            SendCommand(ReceiverCommand.SetPowerMode, Timeout, mode.ToByte());
        }

        /// <summary>
        /// Tests the vibrator. 
        /// </summary>
        /// <typeparam name="T">The enumeration type that <paramref name="testType"/> must derive from.</typeparam>
        /// <param name="testType">A <see cref="EnumNames.VibratorTestType"/> enumeration.</param>
        public void TestVibrator<T>(T testType) where T : Enum
        {
            TestVibrator(CreateEnumeration(EnumNames.VibratorTestType, Convert.ToInt32(testType)));
        }

        /// <summary>
        /// Tests the vibrator. 
        /// </summary>
        /// <param name="testType">Must specify a <see cref="EnumNames.VibratorTestType"/> enumeration.</param>
        public void TestVibrator(IDynamicEnumeration testType)
        {
            if (!ReceiverApiHelpers.EqualStringsIgnoreCase(testType.Name, EnumNames.VibratorTestType))
            {
                throw new ArgumentException($"{nameof(testType)} must specify a {EnumNames.VibratorTestType} enumeration.");
            }

            var result = SendCommand(ReceiverCommand.TestVibrator, Timeout, testType.ToByte());
            ReceiverApiHelpers.VerifyPayloadLength(0, result.Length);
        }

        /// <summary>
        /// Pushes the provided button, which emulates pressing down on the button. Callers
        /// can "push down" a button and then "let off" it to emulate pressing the button
        /// multiple times.
        /// </summary>
        /// <typeparam name="T">The enumeration type that <paramref name="button"/> must derive from.</typeparam>
        /// <typeparam name="V">The enumeration type that <paramref name="state"/> must derive from.</typeparam>
        /// <param name="button">A <see cref="EnumNames.ButtonId"/> enumeration.</param>
        /// <param name="state">A <see cref="EnumNames.ButtonPressState"/> enumeration.</param>
        public void PushButton<T, V>(T button, V state) where T : Enum where V : Enum
        {
            var pushButton = CreateEnumeration(EnumNames.ButtonId, Convert.ToInt32(button));
            var buttonState = CreateEnumeration(EnumNames.ButtonPressState, Convert.ToInt32(state));
            PushButton(pushButton, buttonState);
        }

        /// <summary>
        /// Pushes the provided button, which emulates pressing down on the button. Callers
        /// can "push down" a button and then "let off" it to emulate pressing the button
        /// multiple times.
        /// </summary>
        /// <param name="button">Must specify a <see cref="EnumNames.ButtonId"/> enumeration.</param>
        /// <param name="state">Must specify a <see cref="EnumNames.ButtonPressState"/> enumeration.</param>
        /// <remarks>
        /// To emulate a button push, callers should push the button down and then let it up. To specify either of
        /// these actions, callers should pass the <see cref="EnumValueNames.ButtonPressState.DownState"/> and
        /// <see cref="EnumValueNames.ButtonPressState.UpState"/> states, respectively.
        /// </remarks>
        public void PushButton(IDynamicEnumeration button, IDynamicEnumeration state)
        {
            VerifyCorrectEnumerationName(button, EnumNames.ButtonId);
            VerifyCorrectEnumerationName(state, EnumNames.ButtonPressState);

            var result = SendCommand(ReceiverCommand.PushButton, Timeout, button.ToByte(), state.ToByte());
            ReceiverApiHelpers.VerifyPayloadLength(0, result.Length);
        }

        /// <summary>
        /// Retrieves the state of the specified button.
        /// </summary>
        /// <typeparam name="T">The enumeration type that <paramref name="source"/> must derive from.</typeparam>
        /// <param name="source">A <see cref="EnumNames.ButtonStatusSource"/> enumeration.</param>
        /// <returns>A dynamic record that describes a button's status. The record's schema is "<see cref="WellKnownRecordNames.ButtonState"/>".</returns>
        public IDynamicRecord ReadButtonState<T>(T source) where T : Enum
        {
            var enumeration = CreateEnumeration(EnumNames.ButtonStatusSource, Convert.ToInt32(source));
            return ReadButtonState(enumeration);
        }

        /// <summary>
        /// Retrieves the state of the specified button.
        /// </summary>
        /// <param name="source">Must specify a <see cref="EnumNames.ButtonStatusSource"/> enumeration.</param>
        /// <returns>A dynamic record that describes a button's status. The record's schema is "<see cref="WellKnownRecordNames.ButtonState"/>".</returns>
        public IDynamicRecord ReadButtonState(IDynamicEnumeration source)
        {
            VerifyCorrectEnumerationName(source, EnumNames.ButtonStatusSource);
            var write = WellKnownRecordNames.ButtonState;
            var payload = SendCommand(ReceiverCommand.GetButtonStatus, Timeout, source.ToByte());
            ReceiverApiHelpers.DebugWriteByteArray(payload);
            ReceiverApiHelpers.VerifyPayloadLength(GetWellKnownRecordSize(WellKnownRecordNames.ButtonState), payload.Length);
            return DynamicRecord.Create(ReceiverSchema[write], payload, 0);
        }

        /// <summary>
        /// Generates an alert.
        /// </summary>
        /// <typeparam name="T">The enumeration type that <paramref name="alertEnum"/> must derive from.</typeparam>
        /// <typeparam name="V">The enumeration type that <paramref name="stateEnum"/> must derive from.</typeparam>
        /// <param name="alertEnum">An <see cref="EnumNames.AlertType"/> enumeration.</param>
        /// <param name="stateEnum">A <see cref="EnumNames.CommandState"/> enumeration.</param>
        public void GenerateAlert<T, V>(T alertEnum, V stateEnum) where T : Enum where V : Enum
        {
            var alert = CreateEnumeration(EnumNames.AlertType, Convert.ToInt32(alertEnum));

            var state = CreateEnumeration(EnumNames.CommandState, Convert.ToInt32(stateEnum));

            GenerateAlert(alert, state);
        }

        /// <summary>
        /// Generates an alert.
        /// </summary>
        /// <param name="alert">Must specify an <see cref="EnumNames.AlertType"/> enumeration.</param>
        /// <param name="state">Must specify a <see cref="EnumNames.CommandState"/> enumeration.</param>
        public void GenerateAlert(IDynamicEnumeration alert, IDynamicEnumeration state)
        {
            VerifyCorrectEnumerationName(alert, EnumNames.AlertType);
            VerifyCorrectEnumerationName(state, EnumNames.CommandState);

            var result = SendCommand(ReceiverCommand.SignalAlert, Timeout, alert.ToByte(), state.ToByte());
            ReceiverApiHelpers.VerifyPayloadLength(0, result.Length);
        }

        /// <summary>
        /// Reads the screen state from the device.
        /// </summary>
        /// <returns>A dynamic record that describes the screen state.</returns>
        public IDynamicRecord ReadScreenState()
        {
            const string recordName = WellKnownRecordNames.ScreenState;
            var payload = SendCommand(ReceiverCommand.ReadScreenState, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(GetWellKnownRecordSize(recordName), payload.Length);
            return ReceiverSchema.CreateRecordFromPayload(recordName, payload);
        }

        /// <summary>
        /// Reads and converts the pixel buffer from the device to a bitmap.
        /// </summary>
        /// <param name="rows">The number of rows that the screen has.</param>
        /// <param name="width">The width of the screen.</param>
        /// <returns>The screen state in a bitmap.</returns>
        public Bitmap DownloadScreenBuffer(int rows, int width)
        {
            var payload = SendCommand(ReceiverCommand.DownloadScreenBuffer, Timeout);

            var pixelSize = GetWellKnownRecordSize(WellKnownRecordNames.ScreenBufferPixel);
            var rowHeaderSize = GetWellKnownRecordSize(WellKnownRecordNames.ScreenBufferRowHeader);
            var expectedRowLength = rowHeaderSize + width * pixelSize;
            ReceiverApiHelpers.VerifyPayloadLength(rows * expectedRowLength, payload.Length);

            var rowRecordIndex = 0;
            var rowRecords = new List<IDynamicRecord[]>();
            for (; rowRecordIndex + expectedRowLength <= payload.Length; rowRecordIndex += expectedRowLength)
            {
                var pixelRecords = new List<IDynamicRecord>();
                for (var pixelRecordIndex = 0; pixelRecordIndex < width; ++pixelRecordIndex)
                {
                    var record = ReceiverSchema.CreateRecordFromPayload(WellKnownRecordNames.ScreenBufferPixel, payload, rowRecordIndex + rowHeaderSize + pixelRecordIndex * pixelSize);
                    pixelRecords.Add(record);
                }

                rowRecords.Add(pixelRecords.ToArray());
            }

            var rowPixels = rowRecords.ToArray();
            if (rowPixels.Length == 0)
            {
                return null;
            }

            var columns = rowPixels[0].Length;
            if (columns == 0)
            {
                return null;
            }

            var bitmap = new Bitmap(columns, rows);

            for (var row = 0; row < rows; ++row)
            {
                var rowPixels2 = rowPixels[row];
                for (var column = 0; column < columns; ++column)
                {
                    var color = ReceiverApiHelpers.GetPixelColor(Convert.ToUInt16(rowPixels2[column]["Color"]));
                    bitmap.SetPixel(column, row, color);
                }
            }

            return bitmap;
        }
    }
}
