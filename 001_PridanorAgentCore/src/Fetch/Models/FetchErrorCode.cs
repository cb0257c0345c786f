/*
 * Result codes for fetch operations and device commands: zero is success, every failure is
 * negative, and ClientLaunched is the only positive code.
 */
namespace Pridanor.Agent.Core.Fetch.Models
{
    public enum FetchErrorCode
    {
        ClientLaunched = 100,
        /// <summary>
        /// None, Success and ErrOk are aliases of this zero value, so comparing with any of them is
        /// the same, but ToString of zero may give any of the four names.
        /// </summary>
        NoError = 0,
        None = NoError,
        Success = NoError,
        ErrOk = NoError,
        DeviceNotFound = -1,
        DeviceCommunicationsError = -2,
        NetworkCommunicationsError = -3,
        DataFormatError = -4,
        SerialPortError = -5,
        ConfigurationError = -6,
        TimeoutError = -7,
        CancelledError = -8,
        SoftwareUpdateError = -9,
        CableNotFound = -10,
        PortEnumerationError = -11,
        DeviceSerialDoesNotMatch = -12,
        IncorrectDeviceType = -13,
        MissingParameter = -14,
        PairingError = -15,
        TransmitterDoesNotMatch = -16,
        ErrNoReceiverConnected = -17,
        ErrMultipleReceiversDetected = -18,
        ErrNoTransmittersDetected = -19,
        ErrMultipleTransmittersDetected = -20,
        ErrNoPairingDevicesDetected = -21,

        NonspecificError = -999
    }
}
