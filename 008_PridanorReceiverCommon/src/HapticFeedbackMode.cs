namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Enables/Disables Haptic Feedback
    /// </summary>
    public enum HapticFeedbackMode : byte
    {
        /// <summary>
        /// The Receiver will not use Haptic Feedback
        /// </summary>
        HapticFeedbackOff = 0,

        /// <summary>
        /// The Receiver will use Haptic feedback
        /// </summary>
        HapticFeedbackOn = 1
    }
}
