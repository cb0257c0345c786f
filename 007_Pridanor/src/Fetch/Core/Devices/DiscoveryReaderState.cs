namespace Pridanor.Fetch.Core.Devices
{
    /// <summary>
    /// The Discovery reader's state, the status byte of ReceiverCommands.GetReaderStatus/SetReaderStatus. The
    /// numbers are those ProReaderState gives the same states (Scanning: not paired yet, looking for the
    /// transmitter).
    /// </summary>
    public enum DiscoveryReaderState : byte
    {
        Undefined = 0,
        Scanning = 1,
        Pairing = 2,
        AppPaired = 3,
        Extract = 5,
        Completed = 6
    }
}
