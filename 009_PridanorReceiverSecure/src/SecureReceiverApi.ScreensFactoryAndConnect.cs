using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;


using Pridanor.Receiver.Secure.Schema;
using Pridanor.Receiver.Secure.Enumerations;
using System.Drawing.Imaging;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// The main class for performing remote controls of a Pridanor receiver.
    /// </summary>
    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        #region Public Methods

        /// <summary>
        /// Utility method to make it easier to subtract IRecordRange's since it can deal with wraparound.
        /// </summary>
        /// <param name="recordRange">The IRecordRange to turn into a record count</param>
        /// <returns>the record count for the record range object</returns>
        public static int RecordRangeToRecordCount(IDynamicRecord recordRange)
        {
            UInt32 firstRecord = Convert.ToUInt32(recordRange[WellKnownRecordFieldNames.RecordRangeFirstRecord]);
            UInt32 lastRecord = Convert.ToUInt32(recordRange[WellKnownRecordFieldNames.RecordRangeLastRecord]);
            if ((0 == lastRecord) && (0 == firstRecord))
            {
                return 0;
            }
            unchecked
            {
                if (lastRecord == UInt32.MaxValue)
                {
                    // a last record of all ones is treated as an empty range
                    return 0;
                }

                if (firstRecord == lastRecord)
                {
                    return 1;
                }
                else
                {
                    ReceiverApiHelpers.ReorderSmallAndLarge(ref firstRecord, ref lastRecord);

                    return 1 + (int)(lastRecord - firstRecord);
                }
            }
        }

        public void UsbEnumerationOverrideEnable(bool enableOverride)
        {
            var payload = SendCommand(
                ReceiverCommand.UsbEnumerationOverrideEnable,
                Timeout,
                enableOverride ? (byte)1 : (byte)0);

            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }

        public void OverrideBatteryLevel(bool enableOverride, int batteryLevel)
        {
            ReceiverApiHelpers.VerifyParameterRange(Resources._120_0_to_100_0, 0, 100, batteryLevel);

            var payload = SendCommand(
                ReceiverCommand.OverrideBatteryLevel,
                Timeout,
                enableOverride ? (byte)1 : (byte)0, (byte)batteryLevel);

            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }

        private IDynamicRecord[] DoGetTraceRecords(ReceiverCommand traceCommand, string headerRecordName, string traceRecordName)
        {
            byte[] payload = SendCommand(traceCommand, Timeout);

            int fixedOffset = 0;
            int headerRecordSize = this.GetWellKnownRecordSize(headerRecordName);
            var headerDefinition = ReceiverSchema[headerRecordName];

            if (null == payload || payload.Length < headerRecordSize)
            {
                throw new PridanorException(string.Format(Resources.Resource_NotEnoughDataAvailableInTheReceiver0, headerRecordSize, headerRecordName));
            }
            else
            {
                var traceHeader = DynamicRecord.Create(headerDefinition, payload, fixedOffset);

                fixedOffset += headerRecordSize;

                var numberOfTraces = Convert.ToInt32(traceHeader[WellKnownRecordFieldNames.NumberOfRecords]);
                if (0 == numberOfTraces)
                {
                    return Array.Empty<IDynamicRecord>();
                }

                var traceRecordSize = this.GetWellKnownRecordSize(traceRecordName);
                var traceExpectedRecordLength = Convert.ToInt32(traceHeader[WellKnownRecordFieldNames.RecordLength]);

                ReceiverApiHelpers.VerifyPayloadLength(numberOfTraces * traceRecordSize, traceExpectedRecordLength);

                var traces = new List<IDynamicRecord>();
                var traceDefinition = ReceiverSchema[traceRecordName];
                for (int i = 0; i < numberOfTraces; ++i)
                {
                    var trace = DynamicRecord.Create(traceDefinition, payload, fixedOffset);
                    traces.Add(trace);
                    fixedOffset += traceRecordSize;
                }

                return traces.ToArray();
            }
        }

        /// <summary>
        /// Returns an array of bluetooth trace records from the receiver. The number of records returned depends on
        /// how fast the receiver is producing the trace records. The receiver has a fixed amount of time to respond to this
        /// command. If the receiver is producing BLE trace records quickly, only so many will be returned before the receiver
        /// responds. Subsequent calls to GetBleTraceRecords will fully drain the internal bluetooth ring buffer.
        /// </summary>
        /// <returns>
        /// An array of bluetooth trace records obtained from the receiver
        /// </returns>
        public IDynamicRecord[] GetBleTraceRecords()
        {
            return DoGetTraceRecords(ReceiverCommand.GetBleTrace, WellKnownRecordNames.BleTraceHeader, WellKnownRecordNames.BleTraceRecord);
        }

        /// <summary>
        /// Returns an array of CGM trace records from the receiver. This method will return all CGM Trace records
        /// the receiver has to offer. This is unlike GetBleTraceRecords because the CGM Ring Buffer is relatively small.
        /// </summary>
        /// <returns>
        /// An array of CGM trace records obtained from the receiver
        /// </returns>
        public IDynamicRecord[] GetCgmTraceRecords()
        {
            return DoGetTraceRecords(ReceiverCommand.GetCgmTrace, WellKnownRecordNames.CgmTraceHeader, WellKnownRecordNames.CgmTraceRecord);
        }

        /// <summary>
        /// Navigates the receiver to the given screen.
        /// </summary>
        /// <param name="screenEnum">
        /// The screen to which the receiver should navigate.
        /// </param>
        public void NavigateToScreen<T>(T screenEnum)
            where T : Enum
        {
            DynamicEnumeration temp = CreateEnumeration(EnumNames.ScreenId, Convert.ToInt32(screenEnum));
            NavigateToScreen(temp);
        }

        /// <summary>
        /// Navigates the receiver to the given screen.
        /// </summary>
        /// <param name="screen">
        /// The screen to which the receiver should navigate.
        /// </param>
        public void NavigateToScreen(IDynamicEnumeration screen)
        {
            VerifyCorrectEnumerationName(screen, EnumNames.ScreenId);

            var payload = SendCommand(
                ReceiverCommand.NavigateToScreen,
                Timeout,
                (UInt16)screen.ToInt16());

            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }


        /// <summary>
        /// Navigates the receiver to the specified screen and into a specified scenario on that screen.
        /// </summary>
        /// <param name="screenEnum">The screen to navigate to.</param>
        /// <param name="scenario">The scenario on that screen to select.</param>
        /// <param name="languageIndex"> Selects the language index that the scenario should be displayed in.</param>
        public void NavigateToScreenScenario<T>(T screenEnum, byte scenario, byte languageIndex) where T : Enum
        {
            DynamicEnumeration temp = CreateEnumeration(EnumNames.ScreenId, Convert.ToInt32(screenEnum));
            NavigateToScreenScenario(temp, scenario, languageIndex);
        }


        /// <summary>
        /// Navigates the receiver to the specified screen and into a specified scenario in that screen.
        /// </summary>
        /// <param name="screen">
        /// The screen to navigate to.
        /// </param>
        /// <param name="scenario">
        /// The scenario to enter.
        /// </param>
        public void NavigateToScreenScenario(IDynamicEnumeration screen, byte scenario,byte languageIndex)
        {
            VerifyCorrectEnumerationName(screen, EnumNames.ScreenId);

            var payload = SendCommand(
                ReceiverCommand.NavigateToScreenScenario,
                Timeout,
                (UInt16)screen.ToInt16(), scenario, languageIndex);

            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }

        /// <summary>
        /// Returns the value of the current receiver glucose unit.
        /// </summary>
        /// <returns>
        /// The numeric value associated with the current glucose unit.
        /// </returns>
        public IDynamicEnumeration ReadGlucoseUnit()
        {
            byte[] payload = SendCommand(ReceiverCommand.ReadGlucoseUnit, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(1, payload.Length);

            return CreateEnumeration(EnumNames.GlucoseUnit, Convert.ToInt32(payload[0]));
        }


        /// <summary>
        /// Read the blinded mode from the receiver
        /// </summary>
        /// <returns>
        /// The Current blinded mode in the receiver
        /// </returns>
        public bool ReadBlindedMode()
        {

            byte[] payload = SendCommand(ReceiverCommand.ReadBlindedMode, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(1, payload.Length);

            return (1 == payload[0]);

        }


        /// <summary>
        /// Returns the value of the swapper.
        /// </summary>
        /// <returns>
        /// The value of the swapper.
        /// </returns>
        public int ReadSwapStatus()
        {
            byte[] payload = SendCommand(ReceiverCommand.ReadSwapStatus, Timeout);
            ReceiverApiHelpers.VerifyPayloadLength(1, payload.Length);

            return payload[0];
        }

        /// <summary>
        /// Sets the log level for a thread on the receiver.
        /// </summary>
        /// <param name="threadID">
        /// The id of the thread to whose log level should be changed.
        /// </param>
        /// <param name="logLevel">
        /// The log level to change to.
        /// </param>
        public void SetLogLevel(DynamicEnumeration threadID, DynamicEnumeration logLevel)
        {
            byte[] payload = SendCommand(
                ReceiverCommand.SetLogLevel,
                Timeout,
                threadID.ToByte(), (UInt32)logLevel.ToInt32());

            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }

        /// <summary>
        /// Sets the log level for a thread on the receiver with 
        /// </summary>
        /// <typeparam name="T"> Specific type inheriting from ReceiverThreadId </typeparam>
        /// <typeparam name="V"> Specific type inheriting from LogLevel </typeparam>
        /// <param name="threadID"> The id of the thread to whose log level should be changed.</param>
        /// <param name="logLevel"> The log level to change to.</param>
        public void SetLogLevel<T,V>(T threadID, V logLevel)
            where T : Enum
            where V : Enum
        {
            DynamicEnumeration logThreadID = CreateEnumeration(EnumNames.ThreadId, Convert.ToInt32(threadID));
            DynamicEnumeration logThreadLevel = CreateEnumeration(EnumNames.LogLevel, Convert.ToInt32(logLevel));

            SetLogLevel(logThreadID, logThreadLevel);
        }

        /// <summary>
        /// Writes the blinded mode to the receiver.
        /// </summary>
        /// <param name="mode">
        /// Whether blinded mode is enabled.
        /// </param>
        public void WriteBlindedMode(bool mode)
        {
            byte[] payload = SendCommand(
                ReceiverCommand.WriteBlindedMode,
                Timeout,
                mode ? (byte)1 : (byte)0);

            ReceiverApiHelpers.VerifyPayloadLength(0, payload.Length);
        }

        #region Factory Methods

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the first found attached Receiver.
        /// </summary>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        /// <remarks>
        /// This version of the Factory Method will return an instance of SecureReceiverApi
        /// with the default Authenticator.  If you want to use a specific Authenticator
        /// then you should use one of the other versions of this factory method that has an IAuthenticator
        /// parameter.
        /// </remarks>
        public static ISecureReceiverApi Create()
        {
            return Create(GetFirstReceiverPort(), DefaultAuthenticator, DefaultTimeout, 0, DefaultDataDecrypter);
        }


        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the given serial port name
        /// </summary>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        /// <remarks>
        /// This version of the Factory Method will return an instance of SecureReceiverApi
        /// with the default Authenticator.  If you want to use a specific Authenticator
        /// then you should use one of the other versions of this factory method that has an IAuthenticator
        /// parameter.
        /// </remarks>
        public static ISecureReceiverApi Create(string serialPortName)
        {
            return Create(serialPortName, DefaultAuthenticator, DefaultTimeout, 0, DefaultDataDecrypter);
        }

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the given serialPortName and a given 
        /// IAuthenticator.
        /// </summary>
        /// <param name="serialPortName">
        /// The serial port name that represents the attached receiver.
        /// </param>
        /// <param name="authenticator">
        /// An Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <returns>An instance of ISecureReceiverApi.</returns>
        public static ISecureReceiverApi Create(string serialPortName, IAuthenticator authenticator)
        {
            return Create(serialPortName, authenticator, DefaultTimeout, 0, DefaultDataDecrypter);
        }

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the given serialPortName and a given 
        /// IAuthenticator.
        /// </summary>
        /// <param name="serialPortName">
        /// The serial port name that represents the attached receiver.
        /// </param>
        /// <param name="authenticator">
        /// An Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <param name="timeout">
        /// TimeSpan to use when trying to check for attached receivers at the given serial port
        /// name and to also set the DefaultTimeout value for the constructed ISecureReceiverApi.  
        /// </param>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        public static ISecureReceiverApi Create(string serialPortName, IAuthenticator authenticator, TimeSpan timeout)
        {
            return Create(serialPortName, authenticator, timeout, 0, DefaultDataDecrypter);
        }

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the given serialPortName and a given
        /// IAuthenticator using the given baudrate
        /// </summary>
        /// <param name="serialPortName">
        /// The serial port name that represents the attached receiver.
        /// </param>
        /// <param name="authenticator">
        /// An Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <param name="timeout">
        /// TimeSpan to use when trying to check for attached receivers at the given serial port
        /// name and to also set the DefaultTimeout value for the constructed ISecureReceiverApi.  
        /// </param>
        /// <param name="baudRate">
        /// The baudrate to use. <b>This must be one of the following values:</b> 
        ///     <ul>
        ///         <li>115,200 (or standard speed)</li>
        ///         <li>921,600 (or high speed mode)</li>
        ///     </ul>
        ///         <b>Otherwise this method will throw</b>
        /// </param>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        public static ISecureReceiverApi Create(string serialPortName, IAuthenticator authenticator, TimeSpan timeout, int baudRate)
        {
            return Create(serialPortName, authenticator, timeout, baudRate, DefaultDataDecrypter);
        }

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the given serialPortName and a given
        /// IAuthenticator using the given baudrate
        /// </summary>
        /// <param name="serialPortName">
        /// The serial port name that represents the attached receiver.
        /// </param>
        /// <param name="authenticator">
        /// An Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <param name="timeout">
        /// TimeSpan to use when trying to check for attached receivers at the given serial port
        /// name and to also set the DefaultTimeout value for the constructed ISecureReceiverApi.  
        /// </param>
        /// <param name="baudRate">
        /// The baudrate to use. <b>This must be one of the following values:</b> 
        ///     <ul>
        ///         <li>115,200 (or standard speed)</li>
        ///         <li>921,600 (or high speed mode)</li>
        ///     </ul>
        ///         <b>Otherwise this method will throw</b>
        /// </param>
        /// <param name="decrypter">
        /// An instance of IDataDecrypter that can decrypt the Pridanor receiver database.
        /// </param>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        /// <exception cref="PridanorException">
        /// Thrown when the baudrate parameter is not one of the following:
        /// <ul>
        /// <li>115200</li>
        /// <li>921600</li>
        /// </ul>
        /// </exception>
        public static ISecureReceiverApi Create(
            string serialPortName,
            IAuthenticator authenticator,
            TimeSpan timeout,
            int baudRate,
            IDataDecrypter decrypter)
        {
            return new SecureReceiverApi(serialPortName, authenticator, timeout, baudRate, decrypter);
        }

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the first found attached Receiver
        /// using a given baudrate.
        /// </summary>
        /// <param name="authenticator">
        /// An optional Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <param name="timeout">
        /// TimeSpan to use when trying to check for attached receivers at the given serial port
        /// name and to also set the DefaultTimeout value for the constructed ISecureReceiverApi.  
        /// </param>
        /// <param name="baudRate">
        /// The baudrate to use. <b>This must be one of the following values:</b> 
        ///     <ul>
        ///         <li>115,200 (or standard speed)</li>
        ///         <li>921,600 (or high speed mode)</li>
        ///     </ul>
        /// <b>Otherwise this method will throw</b>
        /// </param>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        public static ISecureReceiverApi Create(IAuthenticator authenticator, TimeSpan timeout, int baudRate)
        {
            return Create(GetFirstReceiverPort(), authenticator, timeout, baudRate, DefaultDataDecrypter);
        }

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the first found attached Receiver.
        /// </summary>
        /// <param name="authenticator">
        /// An optional Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <param name="timeout">
        /// TimeSpan to use when trying to check for attached receivers at the given serial port
        /// name and to also set the DefaultTimeout value for the constructed ISecureReceiverApi.  
        /// </param>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        public static ISecureReceiverApi Create(IAuthenticator authenticator, TimeSpan timeout)
        {
            return Create(GetFirstReceiverPort(), authenticator, timeout);
        }

        /// <summary>
        /// Creates an instance of a SecureReceiverApi with the first found attached Receiver.
        /// </summary>
        /// <param name="authenticator">
        /// An optional Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <returns>
        /// An instance of ISecureReceiverApi.
        /// </returns>
        public static ISecureReceiverApi Create(IAuthenticator authenticator)
        {
            return Create(GetFirstReceiverPort(), authenticator, DefaultTimeout);
        }


        #endregion

        /// <summary>
        /// Constructs an instance of a SecureReceiverApi with the given serialPortName and a given
        /// IAuthenticator using the given baudrate
        /// </summary>
        /// <param name="serialPortName">
        /// The serial port name that represents the attached receiver.
        /// </param>
        /// <param name="authenticator">
        /// An Authenticator that will be used to perform challenge/response operations
        /// should the Receiver Command Serivce request these operations.
        /// </param>
        /// <param name="timeout">
        /// TimeSpan to use when trying to check for attached receivers at the given serial port
        /// name and to also set the DefaultTimeout value for the constructed ISecureReceiverApi.  
        /// </param>
        /// <param name="baudRate">
        /// The baudrate to use. <b>This must be one of the following values:</b> 
        ///     <ul>
        ///         <li>115,200 (or standard speed)</li>
        ///         <li>921,600 (or high speed mode)</li>
        ///     </ul>
        ///     <b>Otherwise the constructor will throw</b>
        /// </param>
        /// <param name="decrypter">
        /// An instance of IDataDecrypter that can decrypt the Pridanor receiver database.
        /// </param>
        /// <exception cref="PridanorException">
        /// Thrown when the baudrate parameter is not one of the following:
        /// <ul>
        /// <li>115200</li>
        /// <li>921600</li>
        /// </ul>
        /// </exception>
        public SecureReceiverApi(
            string serialPortName,
            IAuthenticator authenticator,
            TimeSpan timeout,
            int baudRate,
            IDataDecrypter decrypter
            )
        {
            Authenticator = authenticator;
            DatabaseDecrypter = decrypter;

            _baudRate = baudRate;
            Timeout = timeout;

            //Connect Normally.
            DoConnect(serialPortName, timeout, _baudRate, null, true);
        }

        private static bool IsIOError(ReceiverCommunicationException exception)
        {
            if (exception != null && (exception.Code == ReceiverErrorCode.ReadPortFailed || exception.Code == ReceiverErrorCode.WritePortFailed || exception.Code == ReceiverErrorCode.OpenPortFailed))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Connects to the receiver.
        /// </summary>
        /// <remarks>
        /// Calling this method will cause the connection to the receiver to
        /// be reestablished. The timeout and baud rate used will be the timeout
        /// and baud rate associated with the SecureReceiverApi instance.
        /// </remarks>
        public void Connect()
        {
            if (_port == null)
            {
                throw new PridanorException(Resources.Resource_NoSerialPortName);
            }

            DoConnect(_port.Name, Timeout, BaudRate, null, true);
        }

        /// <summary>
        /// Connects to the receiver.
        /// </summary>
        /// <param name="timeout">The timeout to use for the reconnect operation.</param>
        /// <remarks>
        /// Calling this method will cause the connection to the receiver to
        /// be reestablished. The baud rate used will be the baud
        /// rate associated with the SecureReceiverApi instance.
        /// </remarks>
        public void Connect(TimeSpan timeout)
        {
            if (_port == null)
            {
                throw new PridanorException(Resources.Resource_NoSerialPortName);
            }
            DoConnect(_port.Name, timeout, BaudRate, null, true);
        }

        /// <summary>
        /// Connects to the receiver.
        /// </summary>
        /// <param name="timeout">The timeout to use for the reconnect operation.</param>
        /// <param name="baudRate">The baud rate used for the reconnect operation.</param>
        /// <remarks>
        /// Calling this method will cause the connection to the receiver to
        /// be reestablished.
        /// </remarks>
        public void Connect(TimeSpan timeout, int baudRate)
        {
            if (_port == null)
            {
                throw new PridanorException(Resources.Resource_NoSerialPortName);
            }
            DoConnect(_port.Name, timeout, baudRate, null, true);
        }

        /// <summary>
        /// Connects to the receiver using the given timeout, baud rate and whileWaiting delegate.
        /// </summary>
        /// <param name="timeout">The timeout to use for the reconnection attempt.</param>
        /// <param name="baudRate">The baud rate used for the reconnection attempt.</param>
        /// <param name="whileWaiting">The delegate to invoke while waiting for a response.</param>
        /// <remarks>
        /// Calling this method will cause the connection to the receiver to
        /// be reestablished.
        /// </remarks>
        public void Connect(TimeSpan timeout, int baudRate, Action whileWaiting)
        {
            if (_port == null)
            {
                throw new PridanorException(Resources.Resource_NoSerialPortName);
            }
            if (whileWaiting == null)
            {
                throw new ArgumentNullException(Resources.whileWaiting);
            }

            DoConnect(
                _port.Name, timeout, baudRate, whileWaiting, true);
        }

        private bool UnauthenticatedMode()
        {
            return (this.Authenticator == null);
        }

        private void VerifyAuthenticatedMode()
        {
            if (UnauthenticatedMode())
            {
                throw new ReceiverCommunicationException(
                    ReceiverErrorCode.AccessDenied,
                    Resources.Resource_NotInAuthenticatedMode);
            }
        }

        private void VerifyHaveSchema()
        {
            if (_schemaInternal == null)
            {
                DoGetReceiverSchema();
            }

            if (_schemaInternal == null)
            {
                throw new ReceiverCommunicationException(
                    ReceiverErrorCode.InvalidMetadata,
                    Resources.Resource_MissingMetadata);
            }
        }
        #endregion 
    }
}
