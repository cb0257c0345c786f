using System;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Certain failures during the Tx, are stored in this enum, to record how many, and their types.
    /// </summary>
    [Flags]
    public enum RFTxBadStatus : byte
    {
        /// <summary>
        /// No Failures to Tx
        /// </summary>
        None = 0x00,


        /// <summary>
        /// CRC Error from ASIC before data was transmitted
        /// </summary>
        CrcErrorInAsicDataPriorToTransmission = 1 << 0,


        /// <summary>
        /// POR detected from microprocessor
        /// </summary>
        MicroprocessorPORDetected = 1 << 1,


        /// <summary>
        /// I2C Configuration error detected
        /// </summary>
        AsicI2CConfigErrorDetected = 1 << 2,


        /// <summary>
        /// Async ASIC Reset occurred
        /// </summary>
        AsyncAsicResetOccurred = 1 << 3,


        /// <summary>
        /// Not Used
        /// </summary>
        NotUsed = 1 << 4,


        /// <summary>
        /// ASIC->RF Timing error/Timeout
        /// </summary>
        AsicRFTimingErrorTimeout = 1 << 5,


        /// <summary>
        /// RF Time glitch inturrupt
        /// </summary>
        RFTimeGlitchInterrupt = 1 << 6,


        /// <summary>
        /// No ASIC SOF bit detected after RF Time inturrupt
        /// </summary>
        NoAsicSOFBitDetectedAfterRFTimeInterrupt = 1 << 7
    }
}
