/*
 * Names three firmware assembly kinds as int values from 0 to 2.
 */
namespace Pridanor.Receiver.Secure.FirmwareUpdate
{
    #region Enumerations

    public enum FirmwareAssemblyType
    {
        PrimaryApplicationAssembly = 0,
        PrimaryResourceAssembly = 1,
        MCUBootAssembly = 2
    }

    #endregion
}
