namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Host-side error codes, numbered from 1001, with 0 meaning no error.
    /// </summary>
    public enum ReceiverErrorCode
    {
        /// <summary>
        /// Zero means no error.
        /// </summary>
        Null = 0,
        /// <summary>
        /// A NULL pointer was provided to a function requiring that it not be NULL.
        /// </summary>
        NullPointer = 1001,
        /// <summary>
        /// Insufficient buffer size available to complete the requested operation.
        /// </summary>
        InsufficientBuffer = 1002,
        /// <summary>
        /// Unable to open a specified registry key for reading or writing.
        /// </summary>
        UnableToOpenRegistryKey = 1003,
        /// <summary>
        /// A parameter provided to a function was invalid.
        /// </summary>
        InvalidParameter = 1004,
        /// <summary>
        /// Unable to read a registry value.
        /// </summary>
        UnableToReadRegistryValue = 1005,
        /// <summary>
        /// Unable to query registry key information.
        /// </summary>
        UnableToQueryKeyInfo = 1006,
        /// <summary>
        /// Communications port is not opened.
        /// </summary>
        PortNotOpen = 1007,
        /// <summary>
        /// The communications port open attempt has failed.
        /// </summary>
        OpenPortFailed = 1008,
        /// <summary>
        /// System ran out of memory.
        /// </summary>
        OutOfMemory = 1009,
        /// <summary>
        /// An attempt was made to open a port which was determined to be invalid.
        /// </summary>
        InvalidPortName = 1010,
        /// <summary>
        /// An attempted communication port read has failed.
        /// </summary>
        ReadPortFailed = 1011,
        /// <summary>
        /// An attempted communication port write has failed.
        /// </summary>
        WritePortFailed = 1012,
        /// <summary>
        /// Packet that was either written to or received from the communications port was determined to be invalid.
        /// </summary>
        InvalidPacketLength = 1013,
        /// <summary>
        /// The response received from the receiver was larger than expected.
        /// </summary>
        UnexpectedResponseLength = 1014,
        /// <summary>
        /// Unable to retrieve the current serial port settings.
        /// </summary>
        GetCommStateFailed = 1015,
        /// <summary>
        /// Unable to set the current serial port settings.
        /// </summary>
        SetCommStateFailed = 1016,
        /// <summary>
        /// Function not yet implemented.
        /// </summary>
        NotYetImplemented = 1017,
        /// <summary>
        /// The size of the received packet is larger than expected.
        /// </summary>
        UnexpectedPacketSize = 1018,
        /// <summary>
        /// Unable to close the communications port.
        /// </summary>
        ClosePortFailed = 1019,
        /// <summary>
        /// GetDeviceInformation failed.
        /// </summary>
        GetDeviceInformation = 1020,
        /// <summary>
        /// Unable to set the communications port timeout settings.
        /// </summary>
        SetCommTimeoutsFailed = 1021,
        /// <summary>
        /// Response from receiver did not arrive in the expected time.
        /// </summary>
        Timeout = 1022,
        /// <summary>
        /// The request failed because the receiver is not recognized/trusted.
        /// </summary>
        Untrusted = 1023,
        /// <summary>
        /// No receiver was detected on any serial port.
        /// </summary>
        NoReceiverFound = 1024,
        /// <summary>
        /// The receiver denied permission to complete the requested activity.
        /// </summary>
        AccessDenied = 1025,
        /// <summary>
        /// Received data did not match the receiver's expected CRC value
        /// </summary>
        BadCrc = 1026,
        /// <summary>
        /// A PAKE-derived session key could not be calculated.
        /// </summary>
        AuthenticatorKey = 1027,
        /// <summary>
        /// Unexpected authentication response from receiver.
        /// </summary>
        BadAuthenticateResponse = 1028,
        /// <summary>
        /// Unable to perform PKI certificate exchange with the receiver.
        /// </summary>
        CertificateExchange = 1029,
        /// <summary>
        /// The DotSecureReceiver class could not cast a Session object to a SessionObject type.
        /// </summary>
        SessionObjectNotFound = 1030,
        /// <summary>
        /// The DotSecureReceiver class was unable to encrypt a data buffer using AES-CCM.
        /// </summary>
        CryptoEncryptFailed = 1031,
        /// <summary>
        /// The DotSecureReceiver class was unable to decrypt a data buffer using AES-CCM.
        /// </summary>
        CryptoDecryptFailed = 1032,
        /// <summary>
        /// This command cannot be executed because the connection with the receiver must be re-authenticated.
        /// </summary>
        ReauthenticateRequired = 1033,
        /// <summary>
        /// The receiver reported that is detected a BadCounter.
        /// </summary>
        BugCheckBadCounterReported = 1034,
        /// <summary>
        /// The receiver reported that it received an incomplete packet (timed-out waiting for all packet data).
        /// </summary>
        IncompletePacketReported = 1035,
        /// <summary>
        /// The receiver reported that it was sent an invalid command (possibly when it was expecting an encrypted version of the command).
        /// </summary>
        InvalidCommandReported = 1036,
        /// <summary>
        /// All commands sent to the receiver must be encrypted and all inner headers must be encrypted and a NAK was received.
        /// </summary>
        EncryptedHeaderNakReceived = 1037,
        /// <summary>
        /// The receiver did not recoginize it's own USB interface resulting in it not automatically rebooting after an erase database operation.
        /// </summary>
        FailedToReconnectAfterEraseDatabase = 1038,
        /// <summary>
        /// Command requested is not available in the receiver's boot loader.
        /// </summary>
        CommandNotAvailableInBootloaderMode = 1039,
        /// <summary>
        /// The version of the API being used by the client is incompatible with the receiver's
        /// </summary>
        IncompatibleApiVersion = 1040,
        /// <summary>
        /// Authentication failed and the receiver is not accepting new connections.
        /// </summary>
        InsufficientAuthority = 1041,
        /// <summary>
        /// The receiver appears to be in the process of updating it's firmware and the verify operation did not start after more than the permitted wait period.
        /// </summary>
        /// <remarks>
        /// After a database erase operation the receiver will first reset it's self, open up access to flash then verify firmware before updating the firmware.
        /// </remarks>
        TimeoutWaitingForFirmwareApplicationToStart = 1042,
        /// <summary>
        /// The rules for the Dynamic Recrods (well-known records) did not match the schema reported by the receiver.
        /// </summary>
        InvalidMetadata = 1043,
        /// <summary>
        /// Command not supported in this mode.
        /// </summary>
        InvalidMode = 1044,
        /// <summary>
        /// Ping was sent but comm port not responding.
        /// </summary>
        PingFailed = 1045,
        /// <summary>
        /// The receiver is not able to process the requested command because it is busy handling another command.
        /// </summary>
        ReceiverBusy = 1046,
        /// <summary>
        /// The receiver disconnected the session due to not receiving communications for at least 15 seconds.
        /// </summary>
        UsbSessionExpired = 1047,
        /// <summary>
        /// A NAK was received in response to the Nak command...
        /// </summary>
        OuterHeaderNakReceived = 1048,
        /// <summary>
        /// The connection state of the reciever is: Authenticated.  This usually occurs when a host is connected, the receiver is reset and upon responding the state is reporeted to be Authenticated.
        /// </summary>
        ConnectionReauthenticated = 1049
    }
}
