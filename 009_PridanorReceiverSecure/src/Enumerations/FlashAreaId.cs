/*
 * Numbers the flash areas from 0 to 15 without gaps, stored in a byte, and unlike most
 * enumerations here carries no Obsolete attribute.
 */
#pragma warning disable 1591


namespace Pridanor.Receiver.Secure.Enumerations
{
    #region Enumerations

    public enum FlashAreaId : byte
    {
        McuBoot = 0,
        ImagePrimary = 1,
        ImageSecondary = 2,
        ImageScratch = 3,
        ResourcePrimary = 4,
        ResourceSecondary = 5,
        Database = 6,
        Assert = 7,
        BootloaderStatus = 8,
        PkiUpdate = 9,
        Storage = 10,
        RtcFlag = 11,
        Extra2 = 12,
        Extra3 = 13,
        Extra4 = 14,
        McuBootSecondary = 15
    }

    #endregion
}

#pragma warning restore 1591
