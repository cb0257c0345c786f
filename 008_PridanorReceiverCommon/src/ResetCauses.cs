namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Cause of the Receiver Reset
    /// </summary>
    public enum ResetCauses : byte
    {
        /// <summary>
        /// There is no None member, so default(ResetCauses) and zero-filled data read as RTTLoss.
        /// </summary>
        RTTLoss = 0,
        PowerOn,
        Watchdog,
        SoftwareReset,
        ResetPin,
    };
}
