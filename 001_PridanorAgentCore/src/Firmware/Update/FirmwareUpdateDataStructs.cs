/*
 * Keeps a process-wide table of flash page indices for the special info area, chosen by flash
 * type. Configure must run before the fields are read: until then each index is zero and
 * ConfiguredFlashType holds the enum's default. Both layouts span eight consecutive pages, and the
 * processor error page shares the first page of the special info area. The Double layout is the
 * Single one shifted up by 480 pages, for example 1272 + 480 = 1752.
 */
using System;
using Pridanor.Common;

namespace Pridanor.Agent.Core.Firmware.Update
{
    class FirmwareUpdateDataStructs
    {
        #region Inner Classes
        internal static class FirmwareAppModeAddresses
        {
            public static uint SpecialInfoAreaFirstPageIndex; // page 1272 for single, page 0x6D8 for double

            public static uint ProcessorErrorPageIndex;
            public static uint ReservedPageIndex;

            public static uint FirmWareParameterPageIndex;

            public static uint PcUpdateStatePageIndex0; // page 1275 for single, page 0x6DB for double
            public static uint PcUpdateStatePageIndex1;
            public static uint PcUpdateStatePageIndex2;
            public static uint PcUpdateStatePageIndex3;

            public static uint BootModeStatusPageIndex;

            private static FirmwareUpdateEnums.FlashType configuredFlashType;
            public static FirmwareUpdateEnums.FlashType ConfiguredFlashType
            {
                get { return configuredFlashType; }
                // The setter is private, so Configure is the only way to change the recorded flash
                // type.
                private set { configuredFlashType = value; }
            }

            /// <summary>
            /// Because the fields are static, a later call with another flash type switches the
            /// layout for every caller in the process.
            /// </summary>
            public static void Configure(FirmwareUpdateEnums.FlashType flashType)
            {
                if (flashType == FirmwareUpdateEnums.FlashType.Single)
                {
                    SpecialInfoAreaFirstPageIndex = 1272;
                    ProcessorErrorPageIndex = 1272;
                    ReservedPageIndex = 1273;
                    FirmWareParameterPageIndex = 1274;
                    PcUpdateStatePageIndex0 = 1275;
                    PcUpdateStatePageIndex1 = 1276;
                    PcUpdateStatePageIndex2 = 1277;
                    PcUpdateStatePageIndex3 = 1278;
                    BootModeStatusPageIndex = 1279;
                }
                else if (flashType == FirmwareUpdateEnums.FlashType.Double)
                {
                    SpecialInfoAreaFirstPageIndex = 1752;
                    ProcessorErrorPageIndex = 1752;
                    ReservedPageIndex = 1753;
                    FirmWareParameterPageIndex = 1754;
                    PcUpdateStatePageIndex0 = 1755;
                    PcUpdateStatePageIndex1 = 1756;
                    PcUpdateStatePageIndex2 = 1757;
                    PcUpdateStatePageIndex3 = 1758;
                    BootModeStatusPageIndex = 1759;
                }
                else
                {
                    // An unknown flash type throws before any field is written, so the previous
                    // layout and ConfiguredFlashType stay as they were.
                    throw new PridaNorException("Invalid Flash Type");
                }

                // Recorded last, only after a layout has been applied.
                ConfiguredFlashType = flashType;
            }
        }
        #endregion
    }
}
