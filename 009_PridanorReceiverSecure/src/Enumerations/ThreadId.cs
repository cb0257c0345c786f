/*
 * Numbers the receiver's threads, drivers and modules in one byte, from AllModules at 0 up to
 * LogUtilityModule at 24.
 */
#pragma warning disable 1591

namespace Pridanor.Receiver.Secure.Enumerations
{
    using System;

    #region Enumerations

    [Obsolete("Hard-coded enumerations are not recommended. For better future compatibility, use Dynamic Enumerations instead.")]
    public enum ThreadId : byte
    {
        AllModules = 0,
        SystemMain = 1,
        SupervisorThread = 2,
        DatabaseThread = 3,
        BLEThread = 4,
        AudioThread = 5,
        PCCOMMThread = 6,
        CgmThread = 7,
        AlertThread = 8,
        RtcThread = 9,
        UpdateThread = 10,
        UIThread = 11,
        PowerThread = 12,
        SecurityModule = 13,
        SoundDriver = 14,
        DatabaseInternal = 15,
        DatabaseStorage = 16,
        DatabaseFlash = 17,
        ExternalFlashInterface = 18,
        DisplayDriver = 19,
        ExternalFlash = 20,
        /// <summary>
        /// Value 21 is skipped, so RealtimeClock follows ExternalFlash at 22 and a cast from 21
        /// gives an unnamed ThreadId.
        /// </summary>
        RealtimeClock = 22,
        ReceiverTimeModule = 23,
        LogUtilityModule = 24
    }

    #endregion
}

#pragma warning restore 1591
