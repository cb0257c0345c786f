/*
 * Turns a fetch error code into the text a failed receiver command reports: four codes get fixed
 * sentences and every other code gets its enum member name.
 */
using Pridanor.Agent.Core.Fetch.Models;

namespace Pridanor.Agent.Core.Extensions
{
    public static class FetchErrorCodeExtensions
    {
        /// <summary>
        /// The message a receiver command reports for a failed code.
        /// </summary>
        public static string FailureMessage(this FetchErrorCode errorCode)
        {
            switch (errorCode)
            {
                case FetchErrorCode.DeviceSerialDoesNotMatch:
                    return "Serial number does not match";
                case FetchErrorCode.IncorrectDeviceType:
                    return "Incorrect device type for this command";
                case FetchErrorCode.MissingParameter:
                    return "This command requires a parameter which was not supplied.";
                case FetchErrorCode.TransmitterDoesNotMatch:
                    return "Transmiter does not match";
                // Any other code falls back to its member name, so DeviceNotFound yields
                // "DeviceNotFound".
                default:
                    return errorCode.ToString();
            }
        }
    }
}
