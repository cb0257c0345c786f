/*
 * Result codes for a fetch. Zero means no error and negative values name failure causes.
 * NonspecificError, at -999, is the code PostException attaches to reported exceptions.
 * ClientLaunched, at 100, is the only positive value.
 */
namespace Pridanor.Fetch.Core.Models
{
    public enum FetchErrorCode
    {
        ClientLaunched = 100,
        NoError = 0,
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
        NonspecificError = -999
    }
}
