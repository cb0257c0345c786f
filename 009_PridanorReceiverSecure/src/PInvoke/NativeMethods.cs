using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Pridanor.Receiver.Secure.PInvoke
{
    internal static class NativeMethods
    {

        #region Core Function Imports

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_FreeMemory")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.LegacyBehavior)]
        static extern UInt32 Unmanaged_FreeMemory([In] IntPtr pBuffer);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_EnumerateReceivers")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.LegacyBehavior)]
        static extern UInt32 Unmanaged_EnumerateReceivers(
            [Out] out IntPtr pStringComPortPathList,
            [In] String separator);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_OpenSerialPort")]
        static extern UInt32 Unmanaged_OpenSerialPort(
            [Out] out IntPtr pBufferString,
            [In] String serialPortName,
            [In] UInt32 baudRate);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_CloseSerialPort")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.LegacyBehavior)]
        static extern UInt32 Unmanaged_CloseSerialPort(
            [In] IntPtr hSerialPort);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_GetSerialPortBaudRate")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.LegacyBehavior)]
        static extern UInt32 Unmanaged_GetSerialPortBaudRate(
            [In] IntPtr hSerialPort,
            [Out] out UInt32 baudRate);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_SetSerialPortBaudRate")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.LegacyBehavior)]
        static extern UInt32 Unmanaged_SetSerialPortBaudRate(
            [In] IntPtr hSerialPort,
            [In] UInt32 baudRate);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_SetSerialTimeoutLevel")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.LegacyBehavior)]
        static extern UInt32 Unmanaged_SetSerialTimeoutLevel(
            [In] IntPtr hSerialPort,
            [In, MarshalAs(UnmanagedType.U4)] TimeoutLevel timeoutLevel);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_AssignSessionKey")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern UInt32 Unmanaged_AssignSessionKey(
            [In] IntPtr hSerialPort,
            [In] byte[]? key,
            [In] UInt32 keyLength,
            [In] byte[]? nonce,
            [In] UInt32 nonceLength);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_WriteGenericCommandPacket_Secure")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern UInt32 Unmanaged_WriteGenericCommandPacket_Secure(
            [In] IntPtr hSerialPort,
            [In] byte[]? payload,
            [In] UInt32 payloadSize);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_ReadGenericCommandPacket_Secure")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern UInt32 Unmanaged_ReadGenericCommandPacket_Secure(
            [In] IntPtr hSerialPort,
            [In, MarshalAs(UnmanagedType.FunctionPtr)] ReportProgressDelegate? callback,
            [Out] out IntPtr ptrPayloadBytes,
            [Out] out UInt32 payloadSize,
            [In] UInt32 timeoutInSeconds,
            [Out] out UInt16 command);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_WriteGenericCommandPacket")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern UInt32 Unmanaged_WriteGenericCommandPacket(
            [In] IntPtr hSerialPort,
            [In] byte[]? payload,
            [In] UInt32 payloadSize);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_ReadGenericCommandPacket")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern UInt32 Unmanaged_ReadGenericCommandPacket(
            [In] IntPtr hSerialPort,
            [In, MarshalAs(UnmanagedType.FunctionPtr)] ReportProgressDelegate? callback,
            [Out] out IntPtr ptrPayloadBytes,
            [Out] out UInt32 payloadSize,
            [In] UInt32 timeoutInSeconds,
            [Out] out UInt16 command);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_PingReceiver")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern UInt32 Unmanaged_PingReceiver(
            [In] IntPtr hSerialPort,
            [In] UInt32 timeoutSeconds);

        [DllImport("Pridanor.Receiver.Secure.Core.dll", CharSet = CharSet.Unicode, EntryPoint = "Pridanor_ExchangeCertificates")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
        static extern UInt32 Unmanaged_ExchangeCertificates(
            [In] IntPtr hSerialPort,
            [In] byte[]? entityCert,
            [In] UInt32 entityCertLength,
            [In] byte[]? issuerCert,
            [In] UInt32 issuerCertLength,
            [In] byte[]? salt,
            [In] UInt32 saltLength,
            [Out] out IntPtr ptrPeerEntityCert,
            [Out] out UInt32 peerEntityCertLength,
            [Out] out IntPtr ptrPeerIssuerCert,
            [Out] out UInt32 peerIssuerCertLength,
            [Out] out IntPtr ptrPeerSalt,
            [Out] out UInt32 peerSaltLength,
            [In] UInt32 timeoutInSeconds);

        #endregion

        #region Public Functions

        /// <summary>
        /// Sets the serial port communication timeout modifier level, used only when communicating with a receiver which has since gone embedded secure.<br/>
        /// </summary>
        /// <param name="hSerialPort">Serial port handle (previously acquired through a successful call to <see cref="OpenSerialPort"/>, may be zero)</param>
        /// <param name="level">The new timeout modifier level.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static void SetTimeoutLevel(IntPtr hSerialPort, TimeoutLevel level)
        {
            uint retValue = Unmanaged_SetSerialTimeoutLevel(hSerialPort, level);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        /// <summary>
        /// Frees a buffer that was allocated by the unmanaged library.<br/>
        /// </summary>
        /// <param name="pBuffer">The pointer to the buffer as returned by a successful call to a PInvoke function.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static void FreeUnmanagedMemory(IntPtr pBuffer)
        {
            uint retValue = Unmanaged_FreeMemory(pBuffer);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        /// <summary>
        /// Enumerates the installed receivers, past and present.<br/>
        /// </summary>
        /// <param name="comPortPaths">The com port paths.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static void EnumerateReceivers(out string[] comPortPaths)
        {
            const string separator = "ʳᴰᶦᵒʳ"; // example: COM35ʳᴰᶦᵒʳCOM47ʳᴰᶦᵒʳCOM39ʳᴰᶦᵒʳCOM43ʳᴰᶦᵒʳCOM46ʳᴰᶦᵒʳCOM49
            uint retValue = Unmanaged_EnumerateReceivers(out IntPtr ptrPortList, separator);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    var list = PInvokeTools.MarshalPtrToString(ref ptrPortList);
                    if (string.IsNullOrEmpty(list))
                    {
                        comPortPaths = Array.Empty<string>();
                    }
                    else
                    {
                        comPortPaths = list.Split(new string[]{separator}, StringSplitOptions.None);
                    }
                    break;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        /// <summary>
        /// Opens the serial port on the specified com port path.<br/>
        /// </summary>
        /// <param name="serialPortName">Name of the serial port.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static IntPtr OpenSerialPort(string serialPortName, UInt32 baudRate)
        {
            uint retValue = Unmanaged_OpenSerialPort(out IntPtr hSerialPort, serialPortName, baudRate);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return hSerialPort;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        /// <summary>
        /// Closes the serial port.
        /// </summary>
        /// <param name="hSerialPort">Handle of the serial port, may be null</param>
        /// <param name="silent">If set to true, will silently fail if port is not already open.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static void CloseSerialPort(IntPtr hSerialPort, bool silent)
        {
            uint retValue = Unmanaged_CloseSerialPort(hSerialPort);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    break;
                default:
                    if (!silent)
                    {
                        throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the baud rate of the specified serial port.
        /// </summary>
        /// <param name="hSerialPort"></param>
        /// <param name="baudrate"></param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static void SetBaudRate(IntPtr hSerialPort, UInt32 baudrate)
        {
            uint retValue = Unmanaged_SetSerialPortBaudRate(hSerialPort, baudrate);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        /// <summary>
        /// Gets the current baud rate from the serial port.
        /// </summary>
        /// <param name="hSerialPort"></param>
        /// <returns></returns>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static UInt32 GetBaudRate(IntPtr hSerialPort)
        {
            uint retValue = Unmanaged_GetSerialPortBaudRate(hSerialPort, out uint baudrate);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return baudrate;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static byte[]? ReadGenericCommandPacket_Secure(IntPtr hSerialPort, ReportProgressDelegate? callback, uint timeoutInSeconds, out ushort command)
        {
            uint retValue = Unmanaged_ReadGenericCommandPacket_Secure(hSerialPort, callback, out IntPtr ptrPayloadBytes, out uint payloadSize, timeoutInSeconds, out command);

            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:

                    return PInvokeTools.MarshalPtrToByteArray(ref ptrPayloadBytes, (int)payloadSize);

                default:
                    throw ConvertErrorCodeToException(retValue);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static PridanorException ConvertErrorCodeToException(uint errorCode)
        {
            return DoConvertErrorCodeToException(ReceiverCommunicationException.ConvertErrorCodeFromUInt32(errorCode));
        }

        private static PridanorException DoConvertErrorCodeToException(ReceiverErrorCode errorCode)
        {
            String exceptionMessage;
            if (errorCode == ReceiverErrorCode.AccessDenied)
            {
                exceptionMessage = SecureResources.AccessDeniedMessage;
            }
            else if (errorCode == ReceiverErrorCode.CryptoDecryptFailed)
            {
                exceptionMessage = SecureResources.CryptoDecryptFailedMessage;
            }
            else if (errorCode == ReceiverErrorCode.Untrusted)
            {
                exceptionMessage = SecureResources.UntrustedMessage;
            }
            else if (errorCode == ReceiverErrorCode.UnexpectedResponseLength)
            {
                exceptionMessage = SecureResources.UnexpectedResponseLengthMessage;
            }
            else
            {
                exceptionMessage = SecureResources.OperationFailedMessage;
            }
            return new ReceiverCommunicationException(errorCode, string.Format(CultureInfo.CurrentCulture, SecureResources.OperationExceptionMessage, exceptionMessage, errorCode));
        }

        /// <summary>
        /// Reads the generic payload packet from the serial port.<br/>
        /// </summary>
        /// <param name="hSerialPort">The h serial port.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="timeoutInSeconds">The timeout in seconds.</param>
        /// <param name="command">The command.</param>
        /// <returns>System.Byte[].</returns>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static byte[]? ReadGenericCommandPacket(IntPtr hSerialPort, ReportProgressDelegate? callback, uint timeoutInSeconds, out ushort command)
        {
            uint retValue = Unmanaged_ReadGenericCommandPacket(hSerialPort, callback, out IntPtr ptrPayloadBytes, out uint payloadSize, timeoutInSeconds, out command);
            if (retValue != PridanorConstants.ErrorSuccess)
            {
                throw ConvertErrorCodeToException(retValue);
            }

            return PInvokeTools.MarshalPtrToByteArray(ref ptrPayloadBytes, (int)payloadSize);
        }

        internal static void ExchangeCertificates(IntPtr hSerialPort, byte[] entityCert, byte[] issuerCert, byte[] salt, out byte[]? peerEntityCert, out byte[]? peerIssuerCert, out byte[]? peerSalt, uint timeoutInSeconds)
        {
            uint entityCertLength = 0;
            uint issuerCertLength = 0;
            uint saltLength = 0;
            if (entityCert != null)
            {
                entityCertLength = (uint)entityCert.Length;
            }
            if (issuerCert != null)
            {
                issuerCertLength = (uint)issuerCert.Length;
            }
            if (salt != null)
            {
                saltLength = (uint)salt.Length;
            }

            uint retValue = Unmanaged_ExchangeCertificates(hSerialPort, entityCert, entityCertLength, issuerCert, issuerCertLength, salt, saltLength, out IntPtr ptrPeerEntityCert, out uint peerEntityCertLength, out IntPtr ptrPeerIssuerCert, out uint peerIssuerCertLength, out IntPtr ptrPeerSalt, out uint peerSaltLength, timeoutInSeconds);
            if (retValue != PridanorConstants.ErrorSuccess)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.Untrusted, string.Format(CultureInfo.CurrentCulture, SecureResources.CertificateExchangeFailed, retValue));
            }

            peerEntityCert = PInvokeTools.MarshalPtrToByteArray(ref ptrPeerEntityCert, (int)peerEntityCertLength);
            peerIssuerCert = PInvokeTools.MarshalPtrToByteArray(ref ptrPeerIssuerCert, (int)peerIssuerCertLength);
            peerSalt = PInvokeTools.MarshalPtrToByteArray(ref ptrPeerSalt, (int)peerSaltLength);
        }

        internal static void AssignSessionKey(IntPtr hSerialPort, byte[] key, byte[] nonce)
        {
            if (hSerialPort == PridanorConstants.InvalidHandleValue)
            {
                throw new ReceiverCommunicationException(ReceiverErrorCode.PortNotOpen, SecureResources.ErrorPortNotOpen);
            }
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (nonce == null)
            {
                throw new ArgumentNullException(nameof(nonce));
            }

            uint retValue = Unmanaged_AssignSessionKey(hSerialPort, key, (uint)key.Length, nonce, (uint)nonce.Length);

            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.GenericErrorMessage, retValue));
            }
        }
        /// <summary>
        /// Writes the generic payload packet to the serial port using the session key to encrypt the payload.<br/>
        /// The session key needs to have been previously transmitted to the receiver and accepted.<br/>
        /// </summary>
        /// <param name="hSerialPort">The h serial port.</param>
        /// <param name="payload">The payload.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static void WriteGenericCommandPacket_Secure(IntPtr hSerialPort, byte[] payload)
        {
            uint retValue = Unmanaged_WriteGenericCommandPacket_Secure(hSerialPort, payload, (uint)payload.Length);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        /// <summary>
        /// Writes the generic payload packet to the serial port.<br/>
        /// </summary>
        /// <param name="hSerialPort">The h serial port.</param>
        /// <param name="payload">The payload.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static void WriteGenericCommandPacket(IntPtr hSerialPort, byte[] payload)
        {
            uint retValue = Unmanaged_WriteGenericCommandPacket(hSerialPort, payload, (uint)payload.Length);
            switch (retValue)
            {
                case PridanorConstants.ErrorSuccess:
                    return;
                default:
                    throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        /// <summary>
        /// Pings the embedded receiver.<br/>
        /// This function raises an exception if the receiver times out, if the receiver does not send back the expected reply or if the serial port transfer times out.
        /// </summary>
        /// <param name="hSerialPort">The h serial port.</param>
        /// <param name="timeoutInMilliseconds">The timeout in milliseconds.</param>
        /// <exception cref="ReceiverCommunicationException">Thrown if this function fails:<br/>
        /// <list type="bullet">
        /// <item>To provide details about this exception, see <see cref="ReceiverCommunicationException.ConvertErrorCodeFromUInt32"/></item>
        /// </list></exception>
        internal static void Ping(IntPtr hSerialPort, uint timeoutInMilliseconds)
        {
            uint retValue = Unmanaged_PingReceiver(hSerialPort, (timeoutInMilliseconds + 999) / 1000);

            if (retValue != PridanorConstants.ErrorSuccess)
            {
                throw new ReceiverCommunicationException(retValue, string.Format(CultureInfo.CurrentCulture, SecureResources.DioReceiverOperationFailed, retValue));
            }
        }

        #endregion
    }
}
