/*
 * Holds data flash byte addresses for tiny booter mode, with one set chosen by flash type. The
 * fields are shared static state and stay zero until Configure runs, so Configure must be called
 * before any field is read. A later call overwrites every field.
 */
using Pridanor.Common;

namespace Pridanor.Agent.Core.Firmware.Update
{
    internal static class TinyBooterModeAddresses
    {
        public static uint ProcessorErrorPageByteAddress;
        public static uint ReservedPageByteAddress;
        public static uint FirmwareParametersByteAddress;
        public static uint PcUpdateStatePageByteAddress0;
        public static uint PcUpdateStatePageByteAddress1;
        public static uint PcUpdateStatePageByteAddress2;
        public static uint PcUpdateStatePageByteAddress3;
        public static uint SpecialDatabaseEraseEndingBlockByteAddress;
        public static uint BootModeStatusByteAddress;
        public static uint FileSystemStartByteAddress;
        public static uint TotalDataFlashSizeBytes;

        public static void Configure(FirmwareUpdateEnums.FlashType flashType)
        {
            if (flashType == FirmwareUpdateEnums.FlashType.Single)
            {
                // From here to BootModeStatusByteAddress the addresses step by 528 (4321152,
                // 4321680, …, 4324848), and 4324848 + 528 = 4325376, the total size.
                ProcessorErrorPageByteAddress = 4321152u;
                ReservedPageByteAddress = 4321680u;
                FirmwareParametersByteAddress = 4322208u;
                PcUpdateStatePageByteAddress0 = 4322736u;
                PcUpdateStatePageByteAddress1 = 4323264u;
                PcUpdateStatePageByteAddress2 = 4323792u;
                PcUpdateStatePageByteAddress3 = 4324320u;
                SpecialDatabaseEraseEndingBlockByteAddress = 4312704u;
                BootModeStatusByteAddress = 4324848u;
                FileSystemStartByteAddress = 3649536u;
                TotalDataFlashSizeBytes = 4325376u;
            }
            else
            {
                // Reached for every value except Single, so it throws before any field is written,
                // and the fields keep what an earlier call set.
                if (flashType != FirmwareUpdateEnums.FlashType.Double)
                {
                    throw new PridaNorException("Tiny Booter Mode Update Addresses not implemented for Flash type Unknown");
                }

                // Each address except FileSystemStartByteAddress is its Single value plus 4325376,
                // e.g. 4321152 + 4325376 = 8646528.
                ProcessorErrorPageByteAddress = 8646528u;
                ReservedPageByteAddress = 8647056u;
                FirmwareParametersByteAddress = 8647584u;
                PcUpdateStatePageByteAddress0 = 8648112u;
                PcUpdateStatePageByteAddress1 = 8648640u;
                PcUpdateStatePageByteAddress2 = 8649168u;
                PcUpdateStatePageByteAddress3 = 8649696u;
                SpecialDatabaseEraseEndingBlockByteAddress = 8638080u;
                BootModeStatusByteAddress = 8650224u;
                FileSystemStartByteAddress = 7721472u;
                TotalDataFlashSizeBytes = 8650752u;
            }
        }
    }
}
