namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// RF Window status
    /// </summary>
    public enum RFWindowStatus : byte
    {
        /// <summary>
        /// Idle is 0 here but 3 in BleSyncLevel, so these values must not be cast across.
        /// </summary>
        Idle,
        Search,
        MiniSearch,
        Locked,
        InvalidStatus,
        MaxStatus
    }
}
