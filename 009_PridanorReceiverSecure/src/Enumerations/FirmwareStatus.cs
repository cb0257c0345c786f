/*
 * Maps firmware status codes to names: -1 for unknown, 0 and 1 for the running image, and the rest
 * for boot failures.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    #region Enumerations

    public enum FirmwareStatus
    {
        Unknown = -1,
        ApplicationRunning = 0,
        BootloaderRunning = 1,
        FailedBootReadSectors = 2,
        FailedBootSwapApp = 3,
        FailedBootReadAppImageHeaders = 4,
        FailedBootSwapTypePanicApp = 5,
        FailBootValidateApp = 6,
        FailBootValidateVersion = 7,
        /// <summary>
        /// Values 8 through 12 have no name, so casting such a number gives an unnamed
        /// FirmwareStatus.
        /// </summary>
        FailBootSwapResource = 13,
        FailBootReadResourceImageHeaders = 14,
        FailBootSwapTypePanicResource = 15,
        FailBootValidateResource = 16
    }

    #endregion
}

#pragma warning restore 1591
