namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Enables / Disables Discreet Alert use
    /// </summary>
    public enum DiscreetAlertMode : byte
    {
        /// <summary>
        /// The Receiver will not use Discreet Alerts
        /// </summary>
        DiscreetAlertOff = 0,

        /// <summary>
        /// The Receiver will use Discreet Alerts
        /// </summary>
        DiscreetAlertOn = 1
    }
}
