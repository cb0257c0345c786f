namespace Pridanor.Agent.Core.Firmware.Update
{
    /// <summary>
    /// The current boot mode of the receiver.
    /// </summary>
    public enum BootModeStatus : byte
    {
        /// <summary>
        /// Byte-sized to match the receiver's boot mode value; complete is 0xFF, not 0x02.
        /// </summary>
        None = 0x00,
        FirmwareUpdateInProgress = 0x01,
        FirmwareUpdateComplete = 0xFF
    }
}
